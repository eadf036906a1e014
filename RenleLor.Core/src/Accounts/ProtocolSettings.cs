using App.Metadata;
using App.Serialization;

namespace Accounts;

/// <summary>
/// The connection settings a connect request is built from: the saved choices and the custom
/// endpoint. Two snapshots are equal when every derived value is.
/// </summary>
public sealed record ProtocolSettings
{
    /// <summary>
    /// The last entry is the custom protocol, which needs an activation code.
    /// </summary>
    public static string[] Protocols { get; } = [StringResources.CachedString262(), StringResources.CachedString263(), StringResources.CachedString264(), StringResources.CachedString265()];

    public static string[] TunnelModes => OptionLists.AutomaticArguments;

    public required string Protocol { get; init; }

    public int? Port { get; init; }

    public string? Transport { get; init; }

    public string? Sni { get; init; }

    public required string Obfuscation { get; init; }

    public required string Cipher { get; init; }

    /// <summary>Space-separated; empty for the default resolvers.</summary>
    public required string DnsServers { get; init; }

    public bool KillSwitch { get; init; }

    public static string NormalizeTunnelMode(string? mode) => mode is not null && TunnelModes.Contains(mode) ? mode : TunnelModes[0];

    /// <summary>
    /// An activation code is 4 to 128 ASCII letters, digits or dashes; surrounding spaces are
    /// dropped.
    /// </summary>
    public static bool TryParse(string? text, out string code)
    {
        code = text?.Trim() ?? string.Empty;
        if (code.Length is >= 4 and <= 128 && code.All(static c => char.IsAsciiLetterOrDigit(c) || c == '-'))
        {
            return true;
        }

        code = string.Empty;
        return false;
    }

    /// <summary>
    /// The mode picks the protocol family, the saved protocol (or its activation code) the cipher,
    /// the tunnel mode the transport and the proxy the obfuscation. The secure option on the
    /// custom region in the first mode locks the cipher to the default. A custom endpoint gives
    /// the server name and port.
    /// </summary>
    public static ProtocolSettings Create(AccountState state, Credentials? endpoint)
    {
        ArgumentNullException.ThrowIfNull(state);
        bool locked = state.SecureProtocol && state.Mode == StringResources.CachedString172() && state.Region == StringResources.CachedString151();
        string cipher = state.Protocol == StringResources.CachedString265() ? state.ActivationCode : state.Protocol;
        return new ProtocolSettings
        {
            Protocol = state.Mode,
            Port = endpoint?.Port,
            Transport = NormalizeTunnelMode(state.TunnelMode),
            Sni = endpoint?.Host,
            Obfuscation = state.Proxy,
            Cipher = locked ? StringResources.CachedString163() : cipher,
            DnsServers = state.Dns == StringResources.CachedString163() ? string.Empty : state.Dns,
            KillSwitch = state.OptionOne,
        };
    }
}
