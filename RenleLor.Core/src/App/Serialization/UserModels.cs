/*
 * Defines JSON request and product records whose properties map to snake_case names through
 * JsonPropertyName, plus fixed lists of allowed duration units and currency codes. Each record in
 * App.Models has a Validate method that checks its fields through Validators and raises an error
 * at the first bad field. Validate also calls Validate on nested session, account and country
 * objects, so one call covers the whole object. Product checks its unit and currency against the
 * lists from DurationUnits.Units and Currencies.Codes. Validate does the checks that required
 * cannot: required makes the JSON carry each property but still lets it be null or out of range.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using App.Metadata;
using App.Models;
using App.Serialization;

namespace App.Serialization
{
    public static class DurationUnits
    {
        public const string Hour = "hour", Day = "day", Month = "month";
        /// <summary>
        /// Built once in the static initializer, so Units returns the same three-entry list on
        /// every call, handed out as IReadOnlyList.
        /// </summary>
        private static readonly IReadOnlyList<string> units = new[]{StringResources.CachedString218(),StringResources.CachedString220(),StringResources.CachedString221()};
        public static IReadOnlyList<string> Units() => units;
    }

    public static class Currencies
    {
        public const string UsdCode = "USD", CnyCode = "CNY";
        /// <summary>
        /// The two allowed values for Product.Currency; built once and shared like the unit list.
        /// </summary>
        private static readonly IReadOnlyList<string> codes = new[]{StringResources.CachedString721(),StringResources.CachedString203()};
        public static IReadOnlyList<string> Codes() => codes;
    }

    public sealed record SessionLanguageRequest
    {
        [JsonPropertyName("session")] public required SessionToken Session { get; init; }
        [JsonPropertyName("language")] public required string Language { get; init; }
        /// <summary>
        /// Only Language goes between the two resource strings, so the session token does not
        /// appear in the text, unlike the default record ToString, which prints every property.
        /// </summary>
        public override string ToString() => StringResources.CachedString722() + Language + StringResources.CachedString445();
    }
}

namespace App.Models
{
    public sealed record GenerationRequest : IShutdown
    {
        [JsonPropertyName("generation")] public required long Generation { get; init; }
        /// <summary>
        /// MaxSafeInteger is 2^53−1, the largest integer a double holds exactly.
        /// </summary>
        public void Validate() => Validators.RequireInRange(Generation, 0L, Validators.MaxSafeInteger, StringResources.CachedString577());
    }

    public sealed record SessionAccountRequest : IShutdown
    {
        [JsonPropertyName("session")] public required SessionToken Session { get; init; }
        [JsonPropertyName("account")] public required SessionInfo Account { get; init; }
        /// <summary>
        /// RequireNotNull hands back its argument, which lets Validate chain on it; Session is
        /// checked before Account, so a request missing both reports the session error.
        /// </summary>
        public void Validate() { Validators.RequireNotNull(Session, StringResources.CachedString550()).Validate(); Validators.RequireNotNull(Account, StringResources.CachedString549()).Validate(); }
    }

    public sealed record GuestLoginRequest : IShutdown
    {
        [JsonPropertyName("session")] public required SessionToken Session { get; init; }
        [JsonPropertyName("account")] public required SessionInfo Account { get; init; }
        [JsonPropertyName("guest_password")] public required string GuestPassword { get; init; }
        /// <summary>
        /// GuestPassword must pass RequireLengthInRange with bounds 1 and 4096; its characters are
        /// not otherwise checked.
        /// </summary>
        public void Validate() { Validators.RequireNotNull(Session, StringResources.CachedString550()).Validate(); Validators.RequireNotNull(Account, StringResources.CachedString549()).Validate(); Validators.RequireLengthInRange(GuestPassword,1,4096,StringResources.CachedString579()); }
        /// <summary>
        /// Only the session's UserId goes into the text; GuestPassword is left out.
        /// </summary>
        public override string ToString() => StringResources.CachedString822() + (Session?.UserId).ToString() + StringResources.CachedString445();
    }

    public sealed record AccountRequest : IShutdown
    {
        [JsonPropertyName("account")] public required SessionInfo Account { get; init; }
        public void Validate() => Validators.RequireNotNull(Account, StringResources.CachedString549()).Validate();
    }

    public sealed record CountryListRequest : IShutdown
    {
        [JsonPropertyName("countries")] public required IReadOnlyList<Country> Countries { get; init; }
        public void Validate()
        {
            // Checked by hand because the foreach below would otherwise throw
            // NullReferenceException on a null list instead of ParseException.
            if (Countries is null) throw new ParseException(StringResources.CachedString618());
            // One set for the whole request, so region Ids must be unique across all countries,
            // not only within one; Id 5 under two different countries fails.
            var ids = new HashSet<int>();
            foreach (Country country in Countries)
            {
                Validators.RequireNotNull(country, StringResources.CachedString618()).Validate();
                // HashSet.Add returns false on a repeat, turning the second occurrence into an
                // error; this runs after country.Validate, so a country's own checks fail first.
                foreach (Region region in country.Lines) if (!ids.Add(region.Id)) throw new ParseException(StringResources.CachedString379());
            }
        }
    }

    public sealed record Product : IShutdown
    {
        [JsonPropertyName("id")] public required string Id { get; init; }
        [JsonPropertyName("name")] public required string Name { get; init; }
        [JsonPropertyName("description")] public required string Description { get; init; }
        [JsonPropertyName("duration")] public required int Duration { get; init; }
        [JsonPropertyName("duration_unit")] public required string DurationUnit { get; init; }
        [JsonPropertyName("price_minor")] public required long PriceMinor { get; init; }
        [JsonPropertyName("original_price_minor")] public required long OriginalPriceMinor { get; init; }
        [JsonPropertyName("currency")] public required string Currency { get; init; }
        [JsonPropertyName("hot")] public required bool IsHot { get; init; }
        public void Validate()
        {
            // Id must be 1 to 64 characters, each from 0x21 to 0x7e, printable ASCII without
            // space; the null test comes first so Length is never read on null.
            if (Id is null || Id.Length < 1 || Id.Length > 64 || Id.Any(c => c < 0x21 || c > 0x7e)) throw new ParseException(StringResources.CachedString379());
            Validators.RequireLengthInRange(Name,0,128,StringResources.CachedString592());
            Validators.RequireLengthInRange(Description,0,512,StringResources.CachedString597());
            // Duration is widened to long to match the long bounds 1 and 3650.
            Validators.RequireInRange(Duration,1L,3650L,StringResources.CachedString599());
            Validators.RequireOneOf(DurationUnit,DurationUnits.Units(),StringResources.CachedString601());
            Validators.RequireInRange(PriceMinor,1L,100000000L,StringResources.CachedString603());
            // Zero skips the check entirely; otherwise the lower bound is PriceMinor+1, so with
            // PriceMinor 999 the bound is 1000 and an OriginalPriceMinor equal to PriceMinor is
            // out of range.
            if (OriginalPriceMinor != 0) Validators.RequireInRange(OriginalPriceMinor,PriceMinor+1,100000000L,StringResources.CachedString605());
            // Currency must match one entry of Currencies.Codes; the check runs last, after all
            // price checks.
            Validators.RequireOneOf(Currency,Currencies.Codes(),StringResources.CachedString607());
        }
    }
}
