/*
 * Region and Country are immutable records bound to JSON by fixed property names, and each has a
 * Validate method that throws on bad data. Country.Validate checks the code and the region list,
 * then runs Region.Validate on every entry, so one bad region fails the whole country. Id, Type
 * and Regions are aliases of Code, Level and Lines that are not serialized.
 */
namespace App.Models;

using System.Collections.Generic;
using System.Text.Json.Serialization;
using App.Metadata;
using App.Serialization;

public sealed record Region : IShutdown
{
    [JsonPropertyName("id")]
    public required int Id { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("level")]
    public required string Level { get; init; }

    [JsonIgnore] public string Type => Level;

    public void Validate()
    {
        // The lower bound 1 rejects 0 and negative ids.
        Validators.RequireInRange(Id, 1L, int.MaxValue, StringResources.CachedString379());
        Validators.RequireLengthInRange(Name, 1, 128, StringResources.CachedString592());
        Validators.RequireOneOf(Level, PlanTiers.AllTiers, StringResources.CachedString594());
    }
}

public sealed record Country : IShutdown
{
    [JsonPropertyName("code")]
    public required string Code { get; init; }

    [JsonPropertyName("lines")]
    public required IReadOnlyList<Region> Lines { get; init; }

    [JsonPropertyName("partial")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool IsPartial { get; init; }

    [JsonIgnore] public string Id => Code;

    [JsonIgnore] public IReadOnlyList<Region> Regions => Lines;

    /// <summary>
    /// Set by the client, never sent: the service answered a non-strict region request, so every
    /// country it listed is shown as recommended.
    /// </summary>
    [JsonIgnore] public bool IsRecommended { get; init; }

    public void Validate()
    {
        Validators.RequireTwoLetterCode(Code, StringResources.CachedString404());
        // Because && binds tighter than ||, a null list always throws, while an empty list throws
        // only when IsPartial is false, so a partial country may list no regions.
        if (Lines == null || Lines.Count == 0 && !IsPartial)
        {
            throw new ParseException(StringResources.CachedString573());
        }
        foreach (Region line in Lines)
        {
            Validators.RequireNotNull(line, StringResources.CachedString573()).Validate();
        }
    }
}
