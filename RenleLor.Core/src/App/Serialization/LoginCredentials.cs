/*
 * This login body carries account and password as JSON fields, and ToString returns one fixed
 * cached string, so neither value shows.
 */
namespace App.Serialization;

using System.Text.Json.Serialization;
using App.Metadata;

public sealed record LoginCredentials
{
    [JsonPropertyName("account")]
    public required string Account { get; init; }

    [JsonPropertyName("password")]
    public required string Password { get; init; }

    public override string ToString()
    {
        return StringResources.CachedString706();
    }
}
