using System.Text.Json.Serialization;
using App.Metadata;
using App.Serialization;

namespace App.Models;

/// <summary>
/// The service's reply to the hello: its current status and, when asked for, the protocol modes
/// it offers. Modes is omitted when empty.
/// </summary>
public sealed class Manifest : IShutdown
{
    [JsonPropertyName("snapshot")]
    public required ClientStatus Snapshot { get; init; }

    [JsonPropertyName("modes")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public IReadOnlyList<string> Modes { get; init; } = [];

    public void Validate()
    {
        Validators.RequireNotNull(Snapshot, StringResources.CachedString193()).Validate();
        if (Modes is null || Modes.Count > OptionLists.MaxSlots) throw new ParseException(StringResources.CachedString588());
        foreach (string mode in Modes) Validators.RequireLengthInRange(mode, 1, 64, StringResources.CachedString588());
    }
}
