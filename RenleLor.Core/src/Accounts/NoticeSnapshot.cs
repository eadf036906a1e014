/*
 * Immutable state that NoticeClassifier carries between statuses for NoticeCoordinator.
 */
namespace Accounts;

public readonly record struct NoticeSnapshot(bool HasSnapshot, bool IsConnected, int SessionId, bool LossShown);
