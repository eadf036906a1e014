using System.Text.Json.Serialization;
using App.Metadata;
using App.Serialization;

namespace App.Models;

/// <summary>
/// Status snapshot received from the service. Validate checks each field in turn and throws at the
/// first invalid one.
/// </summary>
public sealed record ClientStatus : IShutdown
{
    private static readonly ClientStatus defaultStatus = new()
    {
        State = StringResources.CachedString17(),
        Generation = 0,
        Line = 0,
        Protocol = StringResources.CachedString23(),
        Since = 0,
        Error = StringResources.CachedString23(),
    };

    public static ClientStatus Default => defaultStatus;

    /// <summary>
    /// Fixed JSON names keep the wire format stable if the properties are renamed.
    /// </summary>
    [JsonPropertyName("state")]
    public required string State { get; init; }

    [JsonPropertyName("generation")]
    public required long Generation { get; init; }

    [JsonPropertyName("line")]
    public required int Line { get; init; }

    [JsonPropertyName("protocol")]
    public required string Protocol { get; init; }

    [JsonPropertyName("since")]
    public required long Since { get; init; }

    [JsonPropertyName("error")]
    public required string Error { get; init; }

    /// <summary>
    /// The names the view models read: the state, the line (a server id), the generation that
    /// stamps the session and each tunnel operation, the connect time and the error code.
    /// </summary>
    [JsonIgnore] public string Status => State;

    [JsonIgnore] public int ServerId => Line;

    [JsonIgnore] public int SelectedServerId => Line;

    [JsonIgnore] public long SessionId => Generation;

    [JsonIgnore] public long ConnectedAt => Since;

    [JsonIgnore] public string Reason => Error;

    public void Validate()
    {
        global::App.Serialization.Validators.RequireOneOf(this.State, global::App.Serialization.ConnectionStates.AllStates, StringResources.CachedString179());
        // MaxSafeInteger is 2^53 − 1, the largest integer a double holds exactly, so the value
        // survives readers that parse JSON numbers as doubles.
        global::App.Serialization.Validators.RequireInRange(this.Generation, 0, global::App.Serialization.Validators.MaxSafeInteger, StringResources.CachedString577());
        // The upper bound equals int.MaxValue, so in practice only negative lines fail.
        global::App.Serialization.Validators.RequireInRange(this.Line, 0, int.MaxValue, StringResources.CachedString52());
        global::App.Serialization.Validators.RequireOneOf(this.Protocol, global::App.Serialization.OptionLists.ProtocolNames, StringResources.CachedString581());
        global::App.Serialization.Validators.RequireInRange(this.Since, 0, global::App.Serialization.Validators.MaxSafeInteger, StringResources.CachedString626());
        // An empty Error is accepted; a non-empty one must pass IsWellFormedCode. Null is rejected
        // explicitly, because required only ensures the property is present in the JSON.
        if (Error is null || (Error.Length != 0 && !global::App.Serialization.AccountErrorChecker.IsWellFormedCode(Error))) throw new global::App.Serialization.ParseException(StringResources.CachedString628());
    }
}
