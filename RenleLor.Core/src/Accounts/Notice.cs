using RenleLor.Core.ViewModels;

namespace Accounts;

/// <summary>
/// Immutable notice with value equality from the record.
/// </summary>
public sealed record Notice(NoticeKind Kind, string Title, string Message);
