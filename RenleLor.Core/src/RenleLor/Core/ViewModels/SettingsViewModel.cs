/*
 * Presents the application's settings as bindable properties and commands over the state held by
 * the session view model. Each setter checks its range and ignores no-op values, writes a modified
 * copy of the state through _session.Update, then raises change notifications for itself and any
 * dependent properties. Changes that affect connection settings go through
 * UpdateAndScheduleSnapshot, which waits ApplyDelay and then rebuilds a ProtocolSettings snapshot,
 * raising SnapshotChanged only when the rebuilt one differs. A protocol that needs an activation
 * code is applied only by the activate command, once the typed code parses. Host and port edits
 * are validated and saved through the endpoint data source, and account-related labels are
 * re-raised whenever the session or feature access reports certain changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Accounts;
using App.Metadata;
using App.Serialization;
using Caching;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenleLor.Core.Storage;

namespace RenleLor.Core.ViewModels;

public sealed class SettingsViewModel : ObservableObject
{
    private readonly SessionViewModel _session;
    private readonly ILocalizer _localizer;
    private readonly ILease _lease;
    private readonly FeatureAccess _features;
    private readonly IToggleable _startup;
    private readonly IDataSource _endpoints;
    private string _host = StringResources.CachedString23();
    private string _port = StringResources.CachedString23();
    private string? _hostError;
    private string? _portError;
    private string? _statusMessage;
    private int _protocolIndex;
    private string _activationCode;
    /// <summary>
    /// Last ProtocolSettings built from the session state; RefreshSnapshot compares each new one
    /// against it to decide whether SnapshotChanged fires.
    /// </summary>
    private ProtocolSettings _snapshot;
    /// <summary>
    /// Counter for the delayed snapshot refresh. Each scheduled or direct refresh bumps it, so only
    /// the latest scheduled refresh still matches when its delay ends.
    /// </summary>
    private int _version;
    /// <summary>
    /// Cached startup registration state. It is changed only by the LaunchAtStartup setter and
    /// RefreshLaunchAtStartup, each after calling _startup.Probe.
    /// </summary>
    private bool _launchAtStartup;
    private bool _restartRequired;
    private SettingsSection _section;
    private readonly IRelayCommand _activateCommand;
    private readonly IRelayCommand _resetCommand;
    /// <summary>
    /// Starts as a no-op handler, so the Visit calls in ApplyActivation, SaveEndpoint and
    /// ResetEndpoint work before a notifier is assigned.
    /// </summary>
    private IVisitor _statusNotifier = NoOpCommandHandler.Instance;
    private readonly IRelayCommand _saveEndpointCommand;
    private readonly IRelayCommand _resetEndpointCommand;
    private readonly IRelayCommand _navigateCommand;

    /// <summary>
    /// Delay used to group rapid setting changes into one snapshot rebuild.
    /// </summary>
    internal static readonly TimeSpan ApplyDelay = TimeSpan.FromMilliseconds(600);

    /// <summary>
    /// Forwards with no navigation target and no endpoint source. Unlike the other constructor, it
    /// takes the startup registration as a required argument.
    /// </summary>
    public SettingsViewModel(SessionViewModel session, ILocalizer localizer, ILease lease, FeatureAccess features, IToggleable startup)
        : this(session, localizer, lease, features, navigation: null, startup)
    {
    }

    public SettingsViewModel(
        SessionViewModel session,
        ILocalizer localizer,
        ILease lease,
        FeatureAccess features,
        ISettingsView? navigation = null,
        IToggleable? startup = null,
        IDataSource? endpoints = null)
    {
        _session = session;
        _localizer = localizer;
        _lease = lease;
        _features = features;
        // With no endpoint source given, a DefaultAccountService is created here.
        _endpoints = endpoints ?? new DefaultAccountService(null);
        _saveEndpointCommand = new RelayCommand(SaveEndpoint);
        _resetEndpointCommand = new RelayCommand(ResetEndpoint);
        _navigateCommand = new RelayCommand(() => navigation?.Dismiss());
        _startup = startup ?? NullStartupRegistration.Instance;
        // Array.IndexOf returns -1 for a protocol not in the list, and Math.Max turns that into 0.
        // So an unknown stored protocol shows as the first entry without changing the state.
        _protocolIndex = Math.Max(0, Array.IndexOf(ProtocolSettings.Protocols, session.State.Protocol));
        _activationCode = session.State.ActivationCode;
        _snapshot = ProtocolSettings.Create(session.State, (Credentials?)null);
        _activateCommand = new RelayCommand(ApplyActivation, CanApplyActivation);
        _resetCommand = new RelayCommand(Reset);

        // Only two session property names trigger a refresh of the session-derived labels. Other
        // session changes are ignored here.
        session.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == StringResources.CachedString1() || e.PropertyName == StringResources.CachedString2())
            {
                RaiseSessionChanged();
            }
        };
        // Only one feature property name re-raises the mode availability flags.
        features.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == StringResources.CachedString588())
            {
                RaiseModeAvailabilityChanged();
            }
        };
    }

    public SettingsSection Section
    {
        get => _section;
        set => _section = value;
    }

    public event EventHandler? SnapshotChanged;

    public IReadOnlyList<string> LanguageNames => CultureCatalog.DisplayNames;

    public int LanguageIndex
    {
        // Returns -1 when the localizer's label is not one of the supported tags.
        get => CultureCatalog.SupportedTags.ToList().IndexOf(_localizer.Label);
        set
        {
            // Rejects out-of-range indexes and reselection of the current language, so picking the
            // same entry does no work.
            if (value < 0 || value >= CultureCatalog.SupportedTags.Count || value == LanguageIndex)
            {
                return;
            }

            var locale = CultureCatalog.SupportedTags[value];
            // The localizer is switched before the session is updated and before
            // RaiseSessionChanged runs, so the re-raised session labels are read with the new
            // locale.
            _localizer.Label = locale;
            _session.Update(state => state with { Locale = locale });
            RaiseSessionChanged();
            OnPropertyChanged(StringResources.CachedString242());
        }
    }

    public int WindowThemeIndex
    {
        get => (int)_session.State.WindowTheme;
        set
        {
            // Only indexes 0 to 2 are accepted before the cast to WindowTheme.
            if (value < 0 || value > 2 || value == WindowThemeIndex)
            {
                return;
            }

            var theme = (WindowTheme)value;
            _session.Update(state => state with { WindowTheme = theme });
            OnPropertyChanged(StringResources.CachedString243());
        }
    }

    public bool OptionOne
    {
        get => _session.State.OptionOne;
        set
        {
            if (value == OptionOne)
                return;

            _session.Update(state => state with { OptionOne = value });
            OnPropertyChanged(StringResources.CachedString244());
        }
    }

    public bool IsStartupSupported => _startup.IsEnabled;

    public bool LaunchAtStartup
    {
        get => _launchAtStartup;
        set
        {
            // Does nothing when the platform reports startup registration as unavailable.
            if (value == _launchAtStartup || !_startup.IsEnabled)
                return;

            // The cached value comes from probing after the change, not from the request. For
            // example, if true is requested and SetEnabled returns true but Probe returns false,
            // _launchAtStartup stays false and RestartRequired becomes true.
            var applied = _startup.SetEnabled(value);
            _launchAtStartup = _startup.Probe();
            RestartRequired = !applied || _launchAtStartup != value;
            OnPropertyChanged(StringResources.CachedString245());
        }
    }

    public bool RestartRequired
    {
        get => _restartRequired;
        private set => SetProperty(ref _restartRequired, value, StringResources.CachedString246());
    }

    /// <summary>
    /// Clears any pending restart flag, re-reads the registration, and raises a notification only
    /// if the probed value differs from the cached one.
    /// </summary>
    public void RefreshLaunchAtStartup()
    {
        RestartRequired = false;
        var enabled = _startup.Probe();
        if (enabled != _launchAtStartup)
        {
            _launchAtStartup = enabled;
            OnPropertyChanged(StringResources.CachedString245());
        }
    }

    public bool OptionTwo
    {
        get => _session.State.OptionTwo;
        set
        {
            if (value == OptionTwo)
                return;

            _session.Update(state => state with { OptionTwo = value });
            OnPropertyChanged(StringResources.CachedString247());
        }
    }

    public int ModeIndex
    {
        get => Array.IndexOf(OptionLists.Modes, _session.State.Mode);
        set
        {
            // Modes that IsModeAvailable rejects cannot be selected, so a mode missing from the
            // feature set leaves the current mode unchanged.
            if (value < 0 || value >= OptionLists.Modes.Length || value == ModeIndex || !IsModeAvailable(OptionLists.Modes[value]))
                return;

            var mode = OptionLists.Modes[value];
            UpdateAndScheduleSnapshot(state => state with { Mode = mode });
            OnPropertyChanged(StringResources.CachedString248());
            OnPropertyChanged(StringResources.CachedString249());
            OnPropertyChanged(StringResources.CachedString250());
            OnPropertyChanged(StringResources.CachedString251());
            OnPropertyChanged(StringResources.CachedString252());
            // Mode is part of IsCustomRegionSelected, so the protocol-related properties must be
            // re-raised too.
            RaiseProtocolChanged();
        }
    }

    public bool IsFirstModeSelected => _session.State.Mode == StringResources.CachedString172();

    public bool IsSecondModeSelected => _session.State.Mode == StringResources.CachedString164();

    public string ModeLabel => _localizer.Localize(ResourceKeys.MapStatusDetail(_session.State.Mode));

    public bool IsDefaultModeAvailable => IsModeAvailable(StringResources.CachedString163());

    public bool IsSecondModeAvailable => IsModeAvailable(StringResources.CachedString164());

    public bool IsThirdModeAvailable => IsModeAvailable(StringResources.CachedString172());

    public bool IsFourthModeAvailable => IsModeAvailable(StringResources.CachedString155());

    public bool IsFifthModeAvailable => IsModeAvailable(StringResources.CachedString156());

    public bool HasAnyModeAvailable => OptionLists.Modes.Any(IsModeUnavailable);

    /// <summary>
    /// One mode is accepted whatever the feature set contains. Every other mode must appear in
    /// _features.SupportedModes.
    /// </summary>
    private bool IsModeAvailable(string mode)
        => mode == StringResources.CachedString172()
            || _features.SupportedModes.Contains(mode);

    private bool IsModeUnavailable(string mode) => !IsModeAvailable(mode);

    private void RaiseModeAvailabilityChanged()
    {
        OnPropertyChanged(StringResources.CachedString253());
        OnPropertyChanged(StringResources.CachedString254());
        OnPropertyChanged(StringResources.CachedString255());
        OnPropertyChanged(StringResources.CachedString256());
        OnPropertyChanged(StringResources.CachedString257());
        OnPropertyChanged(StringResources.CachedString258());
    }

    public int TunnelModeIndex
    {
        // The stored tunnel mode is normalized before the lookup, so the index is found for the
        // normalized value rather than the raw one.
        get => Array.IndexOf(ProtocolSettings.TunnelModes, ProtocolSettings.NormalizeTunnelMode(_session.State.TunnelMode));
        set
        {
            if (value < 0 || value >= ProtocolSettings.TunnelModes.Length || value == TunnelModeIndex)
                return;

            var tunnelMode = ProtocolSettings.TunnelModes[value];
            UpdateAndScheduleSnapshot(state => state with { TunnelMode = tunnelMode });
            OnPropertyChanged(StringResources.CachedString259());
        }
    }

    public int RegionIndex
    {
        get => OptionLists.Regions.ToList().IndexOf(_session.State.Region);
        set
        {
            if (value < 0 || value >= OptionLists.Regions.Count || value == RegionIndex)
                return;

            var region = OptionLists.Regions[value];
            UpdateAndScheduleSnapshot(state => state with { Region = region });
            OnPropertyChanged(StringResources.CachedString260());
            OnPropertyChanged(StringResources.CachedString251());
            RaiseProtocolChanged();
        }
    }

    /// <summary>
    /// True only when the mode checked by IsFirstModeSelected is active and the region equals one
    /// specific value.
    /// </summary>
    public bool IsCustomRegionSelected => IsFirstModeSelected && _session.State.Region == StringResources.CachedString151();

    /// <summary>
    /// Protocol choice is blocked only when both the special region and the secure protocol are
    /// active together.
    /// </summary>
    public bool IsProtocolEditable => !IsCustomRegionSelected || !IsSecureProtocol;

    public bool IsProtocolLocked => !IsProtocolEditable;

    public string ProtocolLabel
    {
        // When the protocol is locked, a fixed localized label is shown. Otherwise each known
        // protocol maps to a fixed string, the code-based protocol shows the stored activation
        // code, and anything else falls back to a localized label.
        get
        {
            if (IsProtocolLocked)
            {
                return _localizer.Localize(StringResources.CachedString261());
            }

            var protocol = _session.State.Protocol;
            if (protocol == StringResources.CachedString262())
            {
                return StringResources.CachedString266();
            }

            if (protocol == StringResources.CachedString263())
            {
                return StringResources.CachedString267();
            }

            if (protocol == StringResources.CachedString264())
            {
                return StringResources.CachedString268();
            }

            if (protocol == StringResources.CachedString265())
            {
                return _session.State.ActivationCode;
            }

            return _localizer.Localize(StringResources.CachedString269());
        }
    }

    public string FormattedProtocolLabel => _localizer.Format(StringResources.CachedString270(), new object[] { ProtocolLabel });

    public bool IsSecureProtocol
    {
        get => _session.State.SecureProtocol;
        set
        {
            // The secure flag can be changed only while the special region is selected.
            if (value == IsSecureProtocol || !IsCustomRegionSelected)
                return;

            UpdateAndScheduleSnapshot(state => state with { SecureProtocol = value });
            OnPropertyChanged(StringResources.CachedString271());
            RaiseProtocolChanged();
        }
    }

    public int DnsProviderIndex
    {
        get => Array.IndexOf(OptionLists.DnsProviders, _session.State.Dns);
        set
        {
            if (value < 0 || value >= OptionLists.DnsProviders.Length || value == DnsProviderIndex)
                return;

            var dns = OptionLists.DnsProviders[value];
            UpdateAndScheduleSnapshot(state => state with { Dns = dns });
            OnPropertyChanged(StringResources.CachedString272());
        }
    }

    public int ProxyIndex
    {
        get => Array.IndexOf(OptionLists.Proxies, _session.State.Proxy);
        set
        {
            if (value < 0 || value >= OptionLists.Proxies.Length || value == ProxyIndex)
                return;

            var proxy = OptionLists.Proxies[value];
            UpdateAndScheduleSnapshot(state => state with { Proxy = proxy });
            OnPropertyChanged(StringResources.CachedString273());
        }
    }

    public int ProtocolIndex
    {
        get => _protocolIndex;
        set
        {
            // _protocolIndex tracks the selection in the picker, which can differ from the
            // protocol stored in the session.
            if (!IsProtocolEditable || value < 0 || value >= ProtocolSettings.Protocols.Length || value == _protocolIndex)
                return;

            _protocolIndex = value;
            var protocol = ProtocolSettings.Protocols[value];
            // Choosing the code-based protocol only records the index. The session switches to it
            // in ApplyActivation, after a code has parsed. Any other protocol is written at once
            // if it differs from the stored one.
            if (protocol != StringResources.CachedString265() && protocol != _session.State.Protocol)
            {
                UpdateAndScheduleSnapshot(state => state with { Protocol = protocol });
            }

            // Discards any typed but unapplied code by reloading the stored one, which also
            // re-evaluates the activate command.
            ActivationCode = _session.State.ActivationCode;
            OnPropertyChanged(StringResources.CachedString274());
            RaiseProtocolChanged();
        }
    }

    public bool IsCustomProtocolSelected => IsProtocolEditable && ProtocolSettings.Protocols[_protocolIndex] == StringResources.CachedString265();

    public string ActivationCode
    {
        get => _activationCode;
        set
        {
            // Null becomes the shared default string. A notification and a command re-check follow
            // only when the value actually changed.
            if (SetProperty(ref _activationCode, value ?? StringResources.CachedString23(), StringResources.CachedString275()))
            {
                OnPropertyChanged(StringResources.CachedString276());
                ActivateCommand.NotifyCanExecuteChanged();
            }
        }
    }

    public bool CanActivate
        => IsCustomProtocolSelected
            && !string.IsNullOrWhiteSpace(ActivationCode)
            && !ProtocolSettings.TryParse(ActivationCode, out _);

    public IRelayCommand ActivateCommand => _activateCommand;

    public IRelayCommand ResetCommand => _resetCommand;

    /// <summary>
    /// Requires the code-based protocol to be selected and the typed code to parse. When the
    /// session already uses that protocol, the parsed code must also differ from the stored one, so
    /// reapplying an identical code is blocked.
    /// </summary>
    private bool CanApplyActivation()
    {
        return IsCustomProtocolSelected
            && ProtocolSettings.TryParse(ActivationCode, out var code)
            && (_session.State.Protocol != StringResources.CachedString265() || code != _session.State.ActivationCode);
    }

    private void ApplyActivation()
    {
        // The checks are repeated because the command can run without a prior CanExecute query,
        // and the parsed code is needed for the update.
        if (!CanApplyActivation() || !ProtocolSettings.TryParse(ActivationCode, out var code))
        {
            return;
        }

        UpdateAndScheduleSnapshot(state => state with
        {
            ActivationCode = code,
            Protocol = StringResources.CachedString265(),
        });
        // Rebuilding the snapshot right away also bumps _version, so the delayed refresh just
        // scheduled by UpdateAndScheduleSnapshot finds a stale version and skips.
        RefreshSnapshot();
        // Reset realigns the picker index and the code field with the state that was just written.
        Reset();
        StatusNotifier.Visit(ExecutableCommand.Literal(StringResources.CachedString270(), new[] { ProtocolLabel }));
    }

    public string StoredActivationCode => _session.State.ActivationCode;

    public IVisitor StatusNotifier
    {
        get => _statusNotifier;
        set => _statusNotifier = value;
    }

    public void Reset()
    {
        // The index is taken again from the session state, not from the last picker choice, and
        // unknown protocols fall back to 0 as in the constructor.
        _protocolIndex = Math.Max(0, Array.IndexOf(ProtocolSettings.Protocols, _session.State.Protocol));
        ActivationCode = _session.State.ActivationCode;
        OnPropertyChanged(StringResources.CachedString274());
        RaiseProtocolChanged();
    }

    private void RaiseProtocolChanged()
    {
        OnPropertyChanged(StringResources.CachedString277());
        OnPropertyChanged(StringResources.CachedString278());
        OnPropertyChanged(StringResources.CachedString279());
        OnPropertyChanged(StringResources.CachedString280());
        OnPropertyChanged(StringResources.CachedString281());
        OnPropertyChanged(StringResources.CachedString276());
        // CanApplyActivation reads the protocol state, so the command must be re-checked each time
        // that state is re-raised.
        ActivateCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Every change that should reach the snapshot passes through here. The state is updated at
    /// once, while the snapshot is rebuilt only after the delay.
    /// </summary>
    private void UpdateAndScheduleSnapshot(Func<AccountState, AccountState> update)
    {
        _session.Update(update);
        var version = ++_version;
        // The task is intentionally not awaited, so the setter returns immediately. If changes
        // come at versions 1 and 2 within the delay, the version 1 refresh wakes, sees _version is
        // 2, and skips, and only the version 2 refresh rebuilds.
        _ = RefreshSnapshotLaterAsync(version);
    }

    private async Task RefreshSnapshotLaterAsync(int version)
    {
        await _lease.DelayAsync(ApplyDelay);
        if (version == _version)
        {
            RefreshSnapshot();
        }
    }

    /// <summary>
    /// Bumping _version first cancels any delayed refresh still waiting. SnapshotChanged is raised
    /// only when the new snapshot is not == to the previous one.
    /// </summary>
    public void RefreshSnapshot()
    {
        _version++;
        var snapshot = ProtocolSettings.Create(_session.State, (Credentials?)null);
        if (snapshot == _snapshot)
        {
            return;
        }

        _snapshot = snapshot;
        SnapshotChanged?.Invoke(this, EventArgs.Empty);
    }

    public string Host
    {
        get => _host;
        set
        {
            // Any edit to the host clears the status message left by a save or reset.
            if (SetProperty(ref _host, value ?? StringResources.CachedString23(), StringResources.CachedString282()))
            {
                StatusMessage = null;
            }
        }
    }

    public string Port
    {
        get => _port;
        set
        {
            // Any edit to the port clears the status message left by a save or reset.
            if (SetProperty(ref _port, value ?? StringResources.CachedString23(), StringResources.CachedString283()))
            {
                StatusMessage = null;
            }
        }
    }

    public string? HostError
    {
        get => _hostError;
        private set
        {
            // The paired Has flag is re-raised only when the error text actually changes.
            if (SetProperty(ref _hostError, value, StringResources.CachedString284()))
            {
                OnPropertyChanged(StringResources.CachedString285());
            }
        }
    }

    public bool HasHostError => _hostError is not null;

    public string? PortError
    {
        get => _portError;
        private set
        {
            if (SetProperty(ref _portError, value, StringResources.CachedString286()))
            {
                OnPropertyChanged(StringResources.CachedString287());
            }
        }
    }

    public bool HasPortError => _portError is not null;

    public string? StatusMessage
    {
        get => _statusMessage;
        private set
        {
            if (SetProperty(ref _statusMessage, value, StringResources.CachedString288()))
            {
                OnPropertyChanged(StringResources.CachedString289());
            }
        }
    }

    public bool HasStatusMessage => _statusMessage is not null;

    public bool HasEndpointConfig => _endpoints.Current is not null;

    public IRelayCommand SaveEndpointCommand => _saveEndpointCommand;

    public IRelayCommand ResetEndpointCommand => _resetEndpointCommand;

    public async Task LoadAccountAsync()
    {
        var credentials = await _endpoints.FetchAsync();
        // The backing fields are written directly, so the setters do not run per field. Errors and
        // status are then cleared explicitly below.
        _host = credentials?.Host ?? StringResources.CachedString23();
        // A missing port shows the shared default string. A present port is formatted with the
        // invariant culture, so it reads the same in every locale.
        _port = credentials?.Port?.ToString(CultureInfo.InvariantCulture) ?? StringResources.CachedString23();
        OnPropertyChanged(StringResources.CachedString282());
        OnPropertyChanged(StringResources.CachedString283());
        HostError = null;
        PortError = null;
        StatusMessage = null;
        OnPropertyChanged(StringResources.CachedString293());
    }

    private void SaveEndpoint()
    {
        // Both fields are validated before either error is set, so host and port errors appear
        // together.
        var hostValid = AddressValidator.TryNormalizeAddress(Host, out var host);
        var portValid = AddressValidator.TryParsePort(Port, out var port);
        HostError = hostValid ? null : _localizer.Localize(StringResources.CachedString290());
        PortError = portValid ? null : _localizer.Localize(StringResources.CachedString291());

        if (!hostValid || !portValid)
        {
            StatusMessage = null;
            // When both fields are invalid, hostValid is false, so the host error key is the one
            // sent to the notifier.
            StatusNotifier.Visit(ExecutableCommand.Expanded(
                hostValid ? StringResources.CachedString291() : StringResources.CachedString290(),
                Array.Empty<string>()));
            return;
        }

        // The normalized values are saved, not the raw input.
        _endpoints.Save(new Credentials(host, port));
        // The normalized values are written back before StatusMessage is set. Otherwise the Host
        // and Port setters would clear the success message again.
        Host = host;
        Port = port?.ToString(CultureInfo.InvariantCulture) ?? StringResources.CachedString23();
        StatusMessage = _localizer.Localize(StringResources.CachedString292());
        OnPropertyChanged(StringResources.CachedString293());
        StatusNotifier.Visit(ExecutableCommand.Literal(StringResources.CachedString292(), Array.Empty<string>()));
    }

    private void ResetEndpoint()
    {
        // The fields are cleared through their setters first and the status message is set last,
        // for the same ordering reason as in SaveEndpoint.
        _endpoints.Refresh();
        Host = StringResources.CachedString23();
        Port = StringResources.CachedString23();
        HostError = null;
        PortError = null;
        StatusMessage = _localizer.Localize(StringResources.CachedString294());
        OnPropertyChanged(StringResources.CachedString293());
        StatusNotifier.Visit(ExecutableCommand.Literal(StringResources.CachedString294(), Array.Empty<string>()));
    }

    public string SessionUserId => _session.Profile?.Id.ToString(CultureInfo.InvariantCulture) ?? StringResources.CachedString23();

    public string SessionDisplayName
    {
        get
        {
            // Guest profiles never show a display name. Other profiles show the session email if
            // there is one.
            if (_session.Profile?.Kind == SessionKind.Guest)
            {
                return StringResources.CachedString23();
            }

            return _session.SessionInfo?.Email ?? StringResources.CachedString23();
        }
    }

    public bool HasSessionDisplayName => SessionDisplayName.Length > 0;

    /// <summary>
    /// With session info present, one of two localized keys is chosen by whether the token is valid
    /// at the lease's current time. Without session info, the shared default string is returned.
    /// </summary>
    public string SessionPlanLabel => _session.SessionInfo is not null
        ? _localizer.Localize(TokenValidator.IsValid(_session.SessionInfo, _lease.Now)
            ? StringResources.CachedString128()
            : StringResources.CachedString127())
        : StringResources.CachedString23();

    public bool HasSession => _session.SessionInfo is not null;

    public string SessionExpiryText
    {
        get
        {
            long? unix = _session.SessionInfo?.ExpiresAt;
            // Zero and negative values are treated as having no expiry. The upper bound is the
            // largest value DateTimeOffset.FromUnixTimeSeconds accepts, so larger values are
            // rejected here instead of throwing.
            if (!unix.HasValue || unix.Value <= 0 || unix.Value > 253_402_300_799L)
            {
                return StringResources.CachedString23();
            }

            // The expiry is converted to local time and formatted with the culture matching the
            // localizer's current label.
            return _localizer.Format(StringResources.CachedString214(), new object[]
            {
                DateTimeOffset.FromUnixTimeSeconds(_session.SessionInfo!.ExpiresAt)
                    .ToLocalTime()
                    .ToString(StringResources.CachedString215(), MainViewModel.GetCultureOrInvariant(_localizer.Label)),
            });
        }
    }

    public bool HasSessionExpiry => SessionExpiryText.Length > 0;

    /// <summary>
    /// A profile with a token that is no longer valid at the lease's Now.
    /// </summary>
    public bool IsOtherSession => _session.Profile is not null
        && _session.SessionInfo is not null
        && !TokenValidator.IsValid(_session.SessionInfo, _lease.Now);

    /// <summary>
    /// Needs a profile and a token that is valid now. Unlike IsOtherSession, it does not check
    /// SessionInfo for null before the validator call.
    /// </summary>
    public bool IsCurrentSessionActive => _session.Profile is not null
        && TokenValidator.IsValid(_session.SessionInfo, _lease.Now);

    public IRelayCommand NavigateCommand => _navigateCommand;

    public bool HasGuestSessionCode
    {
        get
        {
            var profile = _session.Profile;
            return profile is not null && profile.Kind == SessionKind.Guest && !string.IsNullOrEmpty(profile.GuestCode);
        }
    }

    public string GetGuestSessionCode()
    {
        if (!HasGuestSessionCode)
        {
            return StringResources.CachedString23();
        }

        // The ! operators rely on the HasGuestSessionCode check above, which has already ensured a
        // guest profile with a non-empty code.
        return _session.Profile!.GuestCode!;
    }

    /// <summary>
    /// Runs on the two watched session changes and after a language change. It re-raises the
    /// session- and account-derived properties that the view binds to.
    /// </summary>
    private void RaiseSessionChanged()
    {
        OnPropertyChanged(StringResources.CachedString295());
        OnPropertyChanged(StringResources.CachedString296());
        OnPropertyChanged(StringResources.CachedString297());
        OnPropertyChanged(StringResources.CachedString298());
        OnPropertyChanged(StringResources.CachedString299());
        OnPropertyChanged(StringResources.CachedString300());
        OnPropertyChanged(StringResources.CachedString238());
        OnPropertyChanged(StringResources.CachedString107());
        OnPropertyChanged(StringResources.CachedString301());
        OnPropertyChanged(StringResources.CachedString302());
    }
}
