using Accounts;

namespace AppHelpers;

/// <summary>
/// A per-user start-up entry as start-up registration stores it; clearing the approval makes a new
/// entry take effect.
/// </summary>
internal interface StartupEntryBase : ISecureStore
{
}
