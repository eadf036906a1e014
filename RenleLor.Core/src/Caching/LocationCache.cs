using App.Models;

namespace Caching;

public interface ILocationCache
{
    Task<CachedLocations?> LoadAsync(long accountId, string locale);

    void Save(CachedLocations locations);

    void Clear();
}

/// <summary>
/// A country list as fetched for one account and language.
/// </summary>
public sealed record CachedLocations
{
    public long AccountId { get; init; }

    public string Locale { get; init; } = string.Empty;

    public DateTimeOffset CachedAt { get; init; }

    public IReadOnlyList<Country> Countries { get; init; } = [];
}

/// <summary>
/// The last fetched country list on disk, handed back as it was read; the caller checks its
/// account and language.
/// </summary>
public sealed class LocationCache : ILocationCache
{
    private readonly string path;

    public LocationCache(string? directory)
    {
        this.path = DataFolder.PathOf(directory, "locations.json");
    }

    public Task<CachedLocations?> LoadAsync(long accountId, string locale)
    {
        return Task.FromResult(DataFolder.Read<CachedLocations>(this.path));
    }

    public void Save(CachedLocations locations)
    {
        ArgumentNullException.ThrowIfNull(locations);
        DataFolder.Write(this.path, locations);
    }

    public void Clear() => DataFolder.Delete(this.path);
}
