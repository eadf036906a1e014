using System.Text.Json.Serialization;
using App.Models;

namespace App.Serialization
{
    /// <summary>
    /// A request that carries only the session, as sent for the account status and logout
    /// operations.
    /// </summary>
    public sealed record ServerResponse
    {
        [JsonPropertyName("session")] public required SessionToken Session { get; init; }

        /// <summary>
        /// The token is left out.
        /// </summary>
        public override string ToString() => Session?.ToString() ?? string.Empty;
    }

    /// <summary>
    /// The tunnel operation's reply: the service's generation stamp for the operation and the
    /// client's snapshot version at the time it was sent.
    /// </summary>
    public sealed record ConnectResponse(long Generation, long SnapshotVersion);
}

/// <summary>
/// The region list request. Strict is omitted from the JSON when false.
/// </summary>
public sealed record BatchSummary
{
    [JsonPropertyName("session")] public required SessionToken Session { get; init; }

    [JsonPropertyName("language")] public required string Language { get; init; }

    [JsonPropertyName("strict")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool Strict { get; init; }

    public override string ToString() => Language;
}

/// <summary>
/// The tunnel connect request. Settings left null take the service's defaults and are omitted
/// from the JSON.
/// </summary>
public sealed record ConfigRecord
{
    [JsonPropertyName("account_id")] public long AccountId { get; init; }

    [JsonPropertyName("server_id")] public int ServerId { get; init; }

    [JsonPropertyName("server_name")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ServerName { get; init; }

    [JsonPropertyName("protocol")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Protocol { get; init; }

    [JsonPropertyName("port")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Port { get; init; }

    [JsonPropertyName("transport")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Transport { get; init; }

    [JsonPropertyName("sni")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Sni { get; init; }

    [JsonPropertyName("obfuscation")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Obfuscation { get; init; }

    [JsonPropertyName("cipher")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Cipher { get; init; }

    [JsonPropertyName("dns_servers")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string[]? DnsServers { get; init; }

    [JsonPropertyName("log_directory")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? LogDirectory { get; init; }

    [JsonPropertyName("kill_switch")] public bool KillSwitch { get; init; }

    /// <summary>
    /// A chosen protocol must be honoured exactly; a service that cannot do so is too old.
    /// </summary>
    [JsonIgnore] public bool RequiresMatch => Protocol is not null;
}
