using Accounts;

namespace Caching;

/// <summary>
/// The saved custom server endpoint, read from its file once and kept in memory.
/// </summary>
public sealed class DefaultAccountService : IDataSource
{
    private readonly string path;
    private bool loaded;
    private Credentials? current;

    public DefaultAccountService(string? directory)
    {
        this.path = DataFolder.PathOf(directory, "endpoint.json");
    }

    public Credentials? Current => this.current;

    public Task<Credentials?> FetchAsync()
    {
        if (!this.loaded)
        {
            this.current = DataFolder.Read<Credentials>(this.path);
            this.loaded = true;
        }

        return Task.FromResult(this.current);
    }

    public void Save(Credentials credentials)
    {
        ArgumentNullException.ThrowIfNull(credentials);
        DataFolder.Write(this.path, credentials);
        this.current = credentials;
        this.loaded = true;
    }

    /// <summary>
    /// Removes the saved endpoint, so connections use the service's own addresses again.
    /// </summary>
    public void Refresh()
    {
        DataFolder.Delete(this.path);
        this.current = null;
        this.loaded = true;
    }
}
