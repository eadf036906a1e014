using Accounts;

namespace AppHelpers;

/// <summary>
/// A per-user start-up entry as start-up registration stores it: the launch command is the stored
/// token, the approval value its snapshot, and clearing the approval makes a new entry take
/// effect.
/// </summary>
internal interface StartupEntryBase : ISecureStore
{
    string? GetLauncherPath();

    void SetLauncherPath(string command);

    void RemoveLauncherPath();

    byte[]? GetApprovalState();

    void ClearApprovalState();

    string ISecureStore.ReadToken() => GetLauncherPath() ?? string.Empty;

    void ISecureStore.WriteToken(string token) => SetLauncherPath(token);

    void ISecureStore.Clear() => RemoveLauncherPath();

    byte[] ISecureStore.Snapshot() => GetApprovalState() ?? [];

    void ISecureStore.Flush() => ClearApprovalState();
}
