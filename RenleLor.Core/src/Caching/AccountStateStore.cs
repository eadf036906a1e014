using Accounts;

namespace Caching;

/// <summary>
/// Keeps the settings record in a file; with no file the defaults apply.
/// </summary>
public sealed class AccountStateStore : IValueHolder
{
    private readonly string path;

    public AccountStateStore(string? directory = null)
    {
        this.path = DataFolder.PathOf(directory, "settings.json");
    }

    public AccountState GetValue() => DataFolder.Read<AccountState>(this.path) ?? new AccountState();

    public void SetValue(AccountState value) => DataFolder.Write(this.path, value);
}
