/*
 * This request body names the protocol number and app version, and want_protocol_modes is omitted
 * on write unless it is true.
 */
namespace App.Serialization;

using System.Text.Json.Serialization;

public sealed record TransferRequest
{
    [JsonPropertyName("protocol")]
    public required int ProtocolVersion { get; init; }

    [JsonPropertyName("app_version")]
    public required string AppVersion { get; init; }

    [JsonPropertyName("want_protocol_modes")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool WantProtocolModes { get; init; }
}
