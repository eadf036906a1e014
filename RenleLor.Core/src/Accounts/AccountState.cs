using System.Text.Json.Serialization;
using App.Serialization;
using RenleLor.Core.Storage;

namespace Accounts;

/// <summary>
/// The user's saved settings, replaced as a whole through SessionViewModel.Update. Each choice
/// starts at the first entry of its list, except Mode, which starts at Modes[2]; the first mode is
/// the one every service offers.
/// </summary>
public sealed record AccountState
{
    public string Locale { get; init; } = LanguageCodes.AllLanguages[0];

    public WindowTheme WindowTheme { get; init; }

    public bool OptionOne { get; init; }

    /// <summary>The settings' second switch turns the connection notices on and off.</summary>
    public bool OptionTwo { get; init; } = true;

    [JsonIgnore] public bool NotificationsEnabled => OptionTwo;

    public string Mode { get; init; } = OptionLists.Modes[2];

    public string TunnelMode { get; init; } = ProtocolSettings.TunnelModes[0];

    public string Region { get; init; } = OptionLists.Regions[0];

    public string Protocol { get; init; } = ProtocolSettings.Protocols[0];

    public string ActivationCode { get; init; } = string.Empty;

    public bool SecureProtocol { get; init; }

    public string Dns { get; init; } = OptionLists.DnsProviders[0];

    public string Proxy { get; init; } = OptionLists.Proxies[0];

    /// <summary>
    /// Whether the account name is remembered on the sign-in page, and the name remembered.
    /// </summary>
    public bool RememberAccount { get; init; } = true;

    public string RememberedAccount { get; init; } = string.Empty;

    /// <summary>
    /// Set while a disconnect must still reach the service, for example after sign-out.
    /// </summary>
    public bool IsDisconnectPending { get; init; }

    public ProfileEntry? SelectedEntry { get; init; }

    /// <summary>
    /// The last five lines connected to, newest first.
    /// </summary>
    public IReadOnlyList<ProfileEntry> RecentConnections { get; init; } = [];
}
