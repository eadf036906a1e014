using System.Text.Json.Serialization;

namespace Accounts;

/// <summary>
/// A chosen server line: its id, the country code (Name) and the region name (Country).
/// </summary>
public sealed record ProfileEntry(int Id, string Name, string Country)
{
    [JsonIgnore] public string DisplayName => Country;

    public int GetServerId() => Id;
}
