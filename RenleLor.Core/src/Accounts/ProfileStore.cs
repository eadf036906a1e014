using App.Models;
using Caching;

namespace Accounts;

/// <summary>
/// The saved profile of the signed-in account.
/// </summary>
public sealed class ProfileStore
{
    private readonly string path;

    public ProfileStore(string? directory = null)
    {
        // The file is always profile.json inside the folder DataFolder resolves for directory,
        // which may be null.
        this.path = DataFolder.PathOf(directory, "profile.json");
    }

    public AccountInfo? Load() => DataFolder.Read<AccountInfo>(this.path);

    public void Save(AccountInfo profile)
    {
        // A null profile throws before anything is written.
        ArgumentNullException.ThrowIfNull(profile);
        DataFolder.Write(this.path, profile);
    }

    public void Clear() => DataFolder.Delete(this.path);
}
