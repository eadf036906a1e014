/*
 * These session records are read from and written to JSON under short keys, and each has a
 * Validate method that throws on out-of-range or malformed fields. Identifiers must be at least 1,
 * while counters and timestamps may be 0. SessionToken pairs a user id with its token, SessionInfo
 * describes the signed-in account, and EmptyMessage stands for a body with no fields.
 */
namespace App.Models;

using System.Text.Json.Serialization;
using App.Metadata;
using App.Serialization;

/// <summary>
/// Counters for the active session. Validate rejects any value outside 0 to 2^53 - 1.
/// </summary>
public sealed record ActiveSession : IShutdown
{
    [JsonPropertyName("generation")]
    public required long Generation { get; init; }

    [JsonPropertyName("rx")]
    public required long BytesReceived { get; init; }

    [JsonPropertyName("tx")]
    public required long BytesSent { get; init; }

    /// <summary>
    /// This alias of Generation is marked JsonIgnore, so the value is not written twice.
    /// </summary>
    [JsonIgnore] public long Id => Generation;

    public void Validate()
    {
        // MaxSafeInteger is 2^53 - 1, the largest integer a double holds exactly, so values stay
        // exact for JSON readers that parse numbers as doubles.
        Validators.RequireInRange(Generation, 0L, Validators.MaxSafeInteger, StringResources.CachedString577());
        Validators.RequireInRange(BytesReceived, 0L, Validators.MaxSafeInteger, StringResources.CachedString622());
        Validators.RequireInRange(BytesSent, 0L, Validators.MaxSafeInteger, StringResources.CachedString624());
    }
}

public sealed record SessionToken : IShutdown
{
    [JsonPropertyName("uid")]
    public required long UserId { get; init; }

    [JsonPropertyName("token")]
    public required string Token { get; init; }

    public void Validate()
    {
        Validators.RequireInRange(UserId, 1L, Validators.MaxSafeInteger, StringResources.CachedString533());
        Validators.RequireVisibleAsciiText(Token, StringResources.CachedString620());
    }

    /// <summary>
    /// The string is built from two cached strings placed around UserId alone, so Token never
    /// appears in it.
    /// </summary>
    public override string ToString()
    {
        return StringResources.CachedString802() + UserId.ToString() + StringResources.CachedString445();
    }
}

public sealed record SessionInfo : IShutdown
{
    [JsonPropertyName("uid")]
    public required long UserId { get; init; }

    [JsonPropertyName("email")]
    public required string Email { get; init; }

    [JsonPropertyName("user_status")]
    public required string UserStatus { get; init; }

    [JsonPropertyName("expires_at")]
    public required long ExpiresAt { get; init; }

    [JsonPropertyName("gift_minutes")]
    public required int GiftMinutes { get; init; }

    /// <summary>The session format version the service writes; TokenValidator accepts "2.0" only.</summary>
    [JsonPropertyName("v")]
    public required string FormatVersion { get; init; }

    public void Validate()
    {
        Validators.RequireInRange(UserId, 1L, Validators.MaxSafeInteger, StringResources.CachedString533());
        // The lower bound of 0 accepts an empty email, and 320 is the longest length allowed.
        Validators.RequireLengthInRange(Email, 0, 320, StringResources.CachedString542());
        Validators.RequireOneOf(UserStatus, AccountStatuses.AllStatuses, StringResources.CachedString544());
        Validators.RequireInRange(ExpiresAt, 0L, Validators.MaxSafeInteger, StringResources.CachedString546());
        // GiftMinutes is an int, so the int.MaxValue cap cannot fail and only negative values are
        // rejected.
        Validators.RequireInRange(GiftMinutes, 0L, int.MaxValue, StringResources.CachedString548());
    }
}

public sealed record EmptyMessage : IShutdown
{
    /// <summary>
    /// One shared instance serves every empty body, and its Validate has nothing to check.
    /// </summary>
    public static EmptyMessage Instance { get; } = new EmptyMessage();

    public void Validate()
    {
    }
}
