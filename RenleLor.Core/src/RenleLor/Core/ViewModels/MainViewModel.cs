/*
 * Presents the client's connection state to the main window as bindable text and flags, recomputed
 * from three sources: the client's status snapshot, the session view model and the tunnel
 * controller. A property change on any of those sources runs RefreshStatus, which derives the
 * display values, the error panel and its action, and then announces a state change.
 * TrackConnectionState then runs and decides whether an account sync is due. Account syncs share
 * the fields syncedGeneration, lastSyncAt, pendingRefresh and refreshGeneration, which throttle
 * calls and drop results or retries once the client version or session changes. Commands route the
 * toggle, error-action and restart flows to the tunnel, the settings view and the startup
 * coordinator.
 */
namespace RenleLor.Core.ViewModels;

using System.ComponentModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using global::Accounts;
using global::App.Metadata;
using global::App.Models;
using global::App.Serialization;
using global::Caching;
using global::RenleLor.Core.Ipc;
using global::RenleLor.Core.Services;
using global::RenleLor.Core.Storage;

/// <summary>
/// Drives the main client window: status, timers, traffic, location and account lines,
/// the connect toggle and the error panel with its action.
/// </summary>
public sealed class MainViewModel : ObservableObject
{
    /// <summary>
    /// Minimum gap between two account syncs started by ScheduleCacheRefresh; a request arriving
    /// sooner is deferred until lastSyncAt plus this delay.
    /// </summary>
    internal static readonly TimeSpan expiryWarningDelay = TimeSpan.FromSeconds(3);
    /// <summary>
    /// Age lastSyncAt must reach before TryScheduleExpiry starts another sync for a client version
    /// that is already synced.
    /// </summary>
    internal static readonly TimeSpan expiryRetryDelay = TimeSpan.FromSeconds(30);

    private readonly FeatureAccess client;
    private readonly SessionViewModel session;
    private readonly ILocalizer localizer;
    private readonly IExpiryChecker expiryChecker;
    private readonly ILease lease;
    private readonly StartupCoordinator startup;
    private readonly TunnelController tunnel;
    private readonly ISettingsView settingsView;

    private string statusTitle = StringResources.CachedString23();
    private string statusDetail = StringResources.CachedString23();
    private string? serverLabel;
    private string locationText = StringResources.CachedString23();
    private string? statusMessage;
    private bool hasLocation;
    private bool hasCustomEndpoint;
    private string primaryActionText = StringResources.CachedString23();
    private string? secondaryText;
    private bool isIdle = true;
    private bool isBusy;
    private bool isConnected;
    private string toggleText = StringResources.CachedString23();
    private string? footerText;
    private bool isPaused;
    private bool canToggle;
    private string promptText = StringResources.CachedString23();
    private string uploadText = StringResources.CachedString23();
    private string sessionText = StringResources.CachedString23();
    private string dataText = StringResources.CachedString23();
    private string timeText = StringResources.CachedString23();
    private string hintText = StringResources.CachedString23();
    private bool isOnline;
    private string? errorTitle;
    private string? errorMessage;
    private string? errorButtonText;
    /// <summary>
    /// Action the error button runs; UpdateError sets it and forces None whenever no error message
    /// is shown.
    /// </summary>
    private ErrorAction pendingAction;

    /// <summary>
    /// Last server id for which GetLocationText started a country list load, so an unresolved id
    /// triggers at most one load until a different id is requested.
    /// </summary>
    private int lastRequestedServerId;
    /// <summary>
    /// Client version that StartRefresh last synced for; -1 means none, and it is restored after a
    /// failed sync or a session change so the next StartRefresh tries again.
    /// </summary>
    private long syncedGeneration = -1;
    /// <summary>
    /// Start time of the latest account sync, read by both throttles; cleared when that sync fails
    /// so the next attempt is not delayed.
    /// </summary>
    private DateTimeOffset? lastSyncAt;
    /// <summary>
    /// Client version seen by TrackConnectionState; a different Version resets all transition
    /// tracking.
    /// </summary>
    private long observedGeneration;
    /// <summary>
    /// Previous snapshot state, or null when the client was not ready or tracking was just reset.
    /// </summary>
    private string? lastState;
    /// <summary>
    /// Set when the state returns to the idle value from another state; cleared when a sync starts,
    /// when the state is not idle, or when a tunnel connect is requested.
    /// </summary>
    private bool pendingRefresh;
    /// <summary>
    /// True while a WaitAndRetryAsync delay is outstanding, so ScheduleCacheRefresh starts at most
    /// one.
    /// </summary>
    private bool refreshScheduled;
    /// <summary>
    /// Incremented on each reset; a delayed retry compares its captured value with this one and
    /// does nothing if they differ.
    /// </summary>
    private int refreshGeneration;
    /// <summary>
    /// Whether a connect is in progress (tunnel starting, or a connect requested while ready). It
    /// is an input of IsConnectPromptVisible and makes the toggle choose disconnect.
    /// </summary>
    private bool connectPending;
    /// <summary>
    /// State and error text last passed to the announcer; a null announcedState means nothing has
    /// been announced yet, so the first call only records a baseline.
    /// </summary>
    private string? announcedState;
    private string? announcedCommandText;
    /// <summary>
    /// Announcement command for the current error; UpdateError rebuilds it and AnnounceTransition
    /// compares it by text.
    /// </summary>
    private ExecutableCommand? errorCommand;
    /// <summary>
    /// Starts as a no-op handler so Visit calls have a target before a real announcer is assigned.
    /// </summary>
    private IVisitor announcer = NoOpCommandHandler.Instance;

    private readonly IRelayCommand navigateCommand;
    private readonly IAsyncRelayCommand connectCommand;
    private readonly IAsyncRelayCommand resetCommand;
    private readonly IAsyncRelayCommand renewCommand;
    private readonly IRelayCommand chooseLocationCommand;
    private readonly IAsyncRelayCommand retryCommand;

    /// <summary>
    /// Bound on EndSessionAsync in RestartSessionAsync; 15 seconds unless SetConnectTimeout changes
    /// it.
    /// </summary>
    private TimeSpan connectTimeout = TimeSpan.FromSeconds(15);

    public MainViewModel(
        FeatureAccess client,
        SessionViewModel session,
        ILocalizer localizer,
        IExpiryChecker expiryChecker,
        ILease lease,
        StartupCoordinator startup,
        ISettingsView settingsView,
        TunnelController tunnel)
    {
        this.client = client;
        this.session = session;
        this.localizer = localizer;
        this.expiryChecker = expiryChecker;
        this.lease = lease;
        this.startup = startup;
        this.settingsView = settingsView;
        this.tunnel = tunnel;

        // AllowConcurrentExecutions lets a second press run while an earlier ConnectAsync is still
        // awaited. With connectPending set, that press takes the disconnect branch of
        // ToggleConnectionAsync.
        this.connectCommand = new AsyncRelayCommand(this.ToggleConnectionAsync, this.CanToggleConnection, AsyncRelayCommandOptions.AllowConcurrentExecutions);
        // ResetCommand disconnects directly; ChooseLocationCommand resets the settings view and
        // NavigateCommand dismisses it.
        this.resetCommand = new AsyncRelayCommand(tunnel.DisconnectAsync);
        this.renewCommand = new AsyncRelayCommand(this.RunErrorActionAsync);
        this.chooseLocationCommand = new RelayCommand(settingsView.Reset);
        this.retryCommand = new AsyncRelayCommand(this.RestartSessionAsync);
        this.navigateCommand = new RelayCommand(settingsView.Dismiss);

        // Every property change on the three sources goes to OnSourcePropertyChanged, while the
        // tunnel's StateChanged opens the expiry prompt instead.
        client.PropertyChanged += this.OnSourcePropertyChanged;
        session.PropertyChanged += this.OnSourcePropertyChanged;
        tunnel.PropertyChanged += this.OnSourcePropertyChanged;
        tunnel.StateChanged += this.OnTunnelExpired;

        // Seeds the tracking fields from the current client, so the first TrackConnectionState
        // compares against the real starting state rather than seeing a version change or a
        // transition.
        this.observedGeneration = client.Version;
        this.lastState = client.State == ClientState.Ready ? client.CurrentSnapshot.State : null;
        this.RefreshStatus();
        // Fire-and-forget: the endpoint load refreshes the status again only if it finishes later.
        _ = this.RefreshLocationsAsync();
    }

    public string StatusTitle
    {
        get => this.statusTitle;
        private set => this.SetProperty(ref this.statusTitle, value, StringResources.CachedString81());
    }

    public string StatusDetail
    {
        get => this.statusDetail;
        private set => this.SetProperty(ref this.statusDetail, value, StringResources.CachedString82());
    }

    public string? ServerLabel
    {
        get => this.serverLabel;
        private set
        {
            // SetProperty returns true only when the value actually changes, so the second
            // notification, named by CachedString84, is raised only then.
            if (this.SetProperty(ref this.serverLabel, value, StringResources.CachedString83()))
            {
                this.OnPropertyChanged(StringResources.CachedString84());
            }
        }
    }

    public bool HasServerLabel => this.serverLabel != null;

    public string LocationText
    {
        get => this.locationText;
        private set => this.SetProperty(ref this.locationText, value, StringResources.CachedString85());
    }

    public bool IsLocationHintVisible => !this.HasLocation;

    public bool HasLocation
    {
        get => this.hasLocation;
        private set
        {
            if (this.SetProperty(ref this.hasLocation, value, StringResources.CachedString86()))
            {
                // IsLocationHintVisible is derived from this field, so its change is raised alongside.
                this.OnPropertyChanged(nameof(this.IsLocationHintVisible));
            }
        }
    }

    public string? StatusMessage
    {
        get => this.statusMessage;
        private set => this.SetProperty(ref this.statusMessage, value, StringResources.CachedString87());
    }

    public bool HasCustomEndpoint
    {
        get => this.hasCustomEndpoint;
        private set => this.SetProperty(ref this.hasCustomEndpoint, value, StringResources.CachedString88());
    }

    public string GetPrimaryActionText
    {
        get => this.primaryActionText;
        private set => this.SetProperty(ref this.primaryActionText, value, StringResources.CachedString89());
    }

    public string? SecondaryText
    {
        get => this.secondaryText;
        private set
        {
            if (this.SetProperty(ref this.secondaryText, value, StringResources.CachedString90()))
            {
                this.OnPropertyChanged(StringResources.CachedString91());
            }
        }
    }

    public bool HasSecondaryText => this.secondaryText != null;

    public bool IsIdle
    {
        get => this.isIdle;
        private set => this.SetProperty(ref this.isIdle, value, StringResources.CachedString92());
    }

    public bool IsBusy
    {
        get => this.isBusy;
        private set => this.SetProperty(ref this.isBusy, value, StringResources.CachedString93());
    }

    public bool IsConnected
    {
        get => this.isConnected;
        private set
        {
            // CachedString95 is also raised by the CanToggle setter and by the connectPending
            // change in RefreshStatus. isConnected, canToggle and connectPending are the three
            // inputs of IsConnectPromptVisible.
            if (this.SetProperty(ref this.isConnected, value, StringResources.CachedString94()))
            {
                this.OnPropertyChanged(StringResources.CachedString95());
            }
        }
    }

    public string ToggleText
    {
        get => this.toggleText;
        private set => this.SetProperty(ref this.toggleText, value, StringResources.CachedString96());
    }

    public string? FooterText
    {
        get => this.footerText;
        private set
        {
            if (this.SetProperty(ref this.footerText, value, StringResources.CachedString97()))
            {
                this.OnPropertyChanged(StringResources.CachedString98());
            }
        }
    }

    public bool HasFooterText => this.footerText != null;

    public bool GetIsPaused
    {
        get => this.isPaused;
        private set => this.SetProperty(ref this.isPaused, value, StringResources.CachedString99());
    }

    public bool CanToggle
    {
        get => this.canToggle;
        private set
        {
            if (this.SetProperty(ref this.canToggle, value, StringResources.CachedString100()))
            {
                this.OnPropertyChanged(StringResources.CachedString95());
                // Re-evaluates CanToggleConnection so the bound toggle is enabled or disabled
                // along with this value.
                this.ConnectCommand.NotifyCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Example: ready and idle with toggling allowed gives true; once a connect is pending or the
    /// state is connected, it becomes false.
    /// </summary>
    public bool IsConnectPromptVisible => this.canToggle && !this.isConnected && !this.connectPending;

    public IVisitor Announcer
    {
        get => this.announcer;
        set => this.announcer = value;
    }

    public string PromptText
    {
        get => this.promptText;
        private set => this.SetProperty(ref this.promptText, value, StringResources.CachedString101());
    }

    public string GetUploadText
    {
        get => this.uploadText;
        private set => this.SetProperty(ref this.uploadText, value, StringResources.CachedString102());
    }

    public string GetSessionText
    {
        get => this.sessionText;
        private set => this.SetProperty(ref this.sessionText, value, StringResources.CachedString103());
    }

    public string GetDataText
    {
        get => this.dataText;
        private set => this.SetProperty(ref this.dataText, value, StringResources.CachedString104());
    }

    public string GetTimeText
    {
        get => this.timeText;
        private set => this.SetProperty(ref this.timeText, value, StringResources.CachedString105());
    }

    public string GetHintText
    {
        get => this.hintText;
        private set => this.SetProperty(ref this.hintText, value, StringResources.CachedString106());
    }

    public bool GetIsOnline
    {
        get => this.isOnline;
        private set => this.SetProperty(ref this.isOnline, value, StringResources.CachedString107());
    }

    public IRelayCommand NavigateCommand => this.navigateCommand;

    public string? ErrorTitle
    {
        get => this.errorTitle;
        private set
        {
            if (this.SetProperty(ref this.errorTitle, value, StringResources.CachedString108()))
            {
                this.OnPropertyChanged(StringResources.CachedString109());
            }
        }
    }

    public bool HasErrorTitle => this.errorTitle != null;

    public string? ErrorMessage
    {
        get => this.errorMessage;
        private set
        {
            if (this.SetProperty(ref this.errorMessage, value, StringResources.CachedString36()))
            {
                this.OnPropertyChanged(StringResources.CachedString79());
            }
        }
    }

    public bool HasErrorMessage => this.errorMessage != null;

    public string? ErrorButtonText
    {
        get => this.errorButtonText;
        private set
        {
            if (this.SetProperty(ref this.errorButtonText, value, StringResources.CachedString110()))
            {
                this.OnPropertyChanged(StringResources.CachedString111());
            }
        }
    }

    public bool HasErrorButtonText => this.errorButtonText != null;

    public ErrorAction PendingAction => this.pendingAction;

    public IAsyncRelayCommand ConnectCommand => this.connectCommand;

    public IAsyncRelayCommand ResetCommand => this.resetCommand;

    public IAsyncRelayCommand RenewCommand => this.renewCommand;

    public IRelayCommand ChooseLocationCommand => this.chooseLocationCommand;

    public IAsyncRelayCommand RetryCommand => this.retryCommand;

    /// <summary>
    /// Internal accessors for the restart timeout used by RestartSessionAsync.
    /// </summary>
    internal TimeSpan GetConnectTimeout() => this.connectTimeout;

    internal void SetConnectTimeout(TimeSpan value) => this.connectTimeout = value;

    /// <summary>
    /// Recomputes the display properties from one client snapshot, the session and the tunnel, in a
    /// fixed order. It sets status and toggle, then footer and prompt, timer and traffic, location
    /// and endpoint, and account lines. The error panel and the announcement come last, because the
    /// announcement reads the FooterText and errorCommand set before it.
    /// </summary>
    public void RefreshStatus()
    {
        bool ready = this.client.State == ClientState.Ready;
        ClientStatus status = this.client.CurrentSnapshot;
        // When the client is not ready, the state falls back to the idle value CachedString17, so
        // every derived flag below reads as idle.
        string state = ready ? status.State : StringResources.CachedString17();
        bool tunnelStarting = TunnelController.IsSystemTunnelName(state);
        bool connected = state == StringResources.CachedString8();
        bool disconnecting = state == StringResources.CachedString12() || state == StringResources.CachedString112();
        // A request counts only while ready and only when the tunnel reports it can act:
        // connectRequested needs the idle state and disconnectRequested needs the connected one.
        bool connectRequested = ready && this.tunnel.CanConnect && state == StringResources.CachedString17();
        bool disconnectRequested = ready && this.tunnel.CanDisconnect && connected;

        (string titleKey, string detailKey) = GetLocationPair(state);
        this.StatusTitle = LocalizerExtensions.Localize(this.localizer, titleKey);
        this.StatusDetail = LocalizerExtensions.Localize(this.localizer, detailKey);
        this.ServerLabel = connected ? this.GetProtocolLabel(status.Protocol) : null;
        // A requested disconnect clears the connected flag before the snapshot leaves the
        // connected state.
        this.IsConnected = connected && !disconnectRequested;
        // Busy and idle are not exact opposites: a connected state with no pending request is
        // neither busy nor idle.
        this.IsBusy = tunnelStarting || disconnecting || connectRequested || disconnectRequested;
        this.IsIdle = !connected && !tunnelStarting && !disconnecting && !connectRequested;

        // Checked top-down, so a requested disconnect wins over connected, and both
        // disconnectRequested and disconnecting map to CachedString114. Example: connected with
        // tunnel.CanDisconnect gives CachedString114, not CachedString116.
        string toggleKey = disconnectRequested ? StringResources.CachedString114()
            : connected ? StringResources.CachedString116()
            : tunnelStarting || connectRequested ? StringResources.CachedString115()
            : disconnecting ? StringResources.CachedString114()
            : StringResources.CachedString113();
        this.ToggleText = LocalizerExtensions.Localize(this.localizer, toggleKey);

        // The connected state shows the server's location; idle without a pending connect shows
        // the CachedString117 text; every other state clears the footer, which also makes
        // HasFooterText false.
        this.FooterText = connected
            ? this.GetLocationText(status.ServerId)
            : state == StringResources.CachedString17() && !connectRequested
                ? LocalizerExtensions.Localize(this.localizer, StringResources.CachedString117())
                : null;
        this.GetIsPaused = tunnelStarting;

        // pending reflects tunnelStarting or connectRequested only while ready. Its notification
        // is raised by hand because connectPending has no property setter.
        bool pending = ready && (tunnelStarting || connectRequested);
        if (pending != this.connectPending)
        {
            this.connectPending = pending;
            this.OnPropertyChanged(StringResources.CachedString95());
        }

        string promptKey = pending ? StringResources.CachedString120()
            : connected || disconnecting ? StringResources.CachedString119()
            : StringResources.CachedString118();
        this.PromptText = LocalizerExtensions.Localize(this.localizer, promptKey);
        // Precedence is pending || (!CanConnectOrDisconnect && (connected || idle)). A pending
        // connect can therefore always be cancelled. Otherwise the toggle is enabled only in the
        // connected or idle state, and only while the tunnel reports CanConnectOrDisconnect as
        // false.
        this.CanToggle = ready && (pending || !this.tunnel.CanConnectOrDisconnect && (connected || state == StringResources.CachedString17()));

        // Elapsed time is lease.Now minus ConnectedAt in Unix seconds; FormatDuration clamps a
        // negative result to zero.
        this.GetUploadText = connected
            ? FormatDuration(this.lease.Now.ToUnixTimeSeconds() - status.ConnectedAt)
            : StringResources.CachedString23();

        // RefreshTraffic checks the snapshot itself, so status ticks can call it alone.
        this.RefreshTraffic();

        ProfileEntry? entry = this.session.State.SelectedEntry;
        // With no selected entry, the location text falls back to the CachedString122 text and
        // StatusMessage becomes null.
        this.HasLocation = entry is not null;
        this.StatusMessage = entry?.Name;
        this.LocationText = entry is null
            ? LocalizerExtensions.Localize(this.localizer, StringResources.CachedString122())
            : this.localizer.Format(StringResources.CachedString121(), new object[] { LocalizerExtensions.LocalizeUpper(this.localizer, entry.Name), entry.Country });
        // A non-null current endpoint switches the primary action key, and UpdateError later uses
        // it to send connect failures to connection settings.
        this.HasCustomEndpoint = this.tunnel.Endpoints.Current != null;
        this.GetPrimaryActionText = LocalizerExtensions.Localize(
            this.localizer,
            this.HasCustomEndpoint ? StringResources.CachedString124() : StringResources.CachedString123());

        AccountInfo? profile = this.session.Profile;
        // The session info is read only when a profile exists; without one, the online flag is
        // false.
        SessionInfo? token = profile is not null ? this.session.SessionInfo : null;
        // True only when a token exists and TokenValidator rejects it against lease.Now.
        this.GetIsOnline = token is not null && !TokenValidator.IsValid(token, this.lease.Now);

        if (profile is null)
        {
            this.GetTimeText = StringResources.CachedString23();
            this.GetHintText = StringResources.CachedString23();
        }
        else
        {
            // Guest profiles and profiles with an empty display name get the localized
            // CachedString125 text instead of the name.
            this.GetTimeText = profile.Kind == SessionKind.Guest || profile.DisplayName.Length == 0
                ? LocalizerExtensions.Localize(this.localizer, StringResources.CachedString125())
                : profile.DisplayName;
            // Formatted with the invariant culture, so the account number does not vary with the
            // thread culture.
            string accountNumber = profile.Id.ToString(CultureInfo.InvariantCulture);
            SessionInfo? current = this.session.SessionInfo;
            // Without session info, the hint uses CachedString129 with the number alone. Otherwise
            // CachedString126 receives a validity text followed by the number. The validity text
            // is CachedString128 when TokenValidator accepts the session at lease.Now, else
            // CachedString127.
            this.GetHintText = current is null
                ? this.localizer.Format(StringResources.CachedString129(), new object[] { accountNumber })
                : this.localizer.Format(
                    StringResources.CachedString126(),
                    new object[]
                    {
                        LocalizerExtensions.Localize(
                            this.localizer,
                            TokenValidator.IsValid(current, this.lease.Now) ? StringResources.CachedString128() : StringResources.CachedString127()),
                        accountNumber,
                    });
        }

        // UpdateError must run before the announcement, because AnnounceTransition reads the
        // errorCommand it sets.
        this.UpdateError(ready, status, state);
        // The announced state collapses to four values. States matched by disconnecting, including
        // CachedString112, are announced as CachedString12, and anything not connected, starting
        // or disconnecting is announced as idle.
        this.AnnounceTransition(
            connected ? StringResources.CachedString8()
            : tunnelStarting ? StringResources.CachedString10()
            : disconnecting ? StringResources.CachedString12()
            : StringResources.CachedString17());
    }

    /// <summary>
    /// Sends at most one announcement per change, and none on the first call. A changed error takes
    /// priority over a state change; errors are compared as their key and arguments joined with
    /// CachedString50. Otherwise a changed state is announced with a literal command for that
    /// state. Both values are recorded afterwards, even when nothing was announced.
    /// </summary>
    private void AnnounceTransition(string state)
    {
        ExecutableCommand? command = this.errorCommand;
        string separator = StringResources.CachedString50();
        string? commandText = command is not null
            ? command.Key + separator + string.Join(separator, command.Arguments)
            : null;

        // announcedState is null only before the first call, which records the baseline without
        // announcing.
        if (this.announcedState != null)
        {
            // An error whose key and arguments match the last announced text is not repeated on
            // later refreshes.
            if (this.errorCommand is not null && commandText != this.announcedCommandText)
            {
                this.Announcer.Visit(this.errorCommand);
            }
            else if (state != this.announcedState)
            {
                ExecutableCommand announcement;
                if (state == StringResources.CachedString8())
                {
                    // The connected announcement carries the footer location text, or
                    // CachedString23 when there is none.
                    announcement = ExecutableCommand.Literal(StringResources.CachedString130(), new[] { this.FooterText ?? StringResources.CachedString23() });
                }
                else if (state == StringResources.CachedString10())
                {
                    announcement = ExecutableCommand.Literal(StringResources.CachedString115(), Array.Empty<string>());
                }
                else if (state == StringResources.CachedString12())
                {
                    announcement = ExecutableCommand.Literal(StringResources.CachedString114(), Array.Empty<string>());
                }
                else
                {
                    announcement = ExecutableCommand.Literal(StringResources.CachedString113(), Array.Empty<string>());
                }

                this.Announcer.Visit(announcement);
            }
        }

        this.announcedState = state;
        this.announcedCommandText = commandText;
    }

    /// <summary>
    /// Outside the ready connected state, both lines are reset to CachedString23. Otherwise the
    /// counters come from client.ActiveSession, but only when its Id matches the snapshot's
    /// SessionId; a stale or missing session shows the CachedString131 text instead of numbers.
    /// GetSessionText shows received bytes and GetDataText shows sent bytes.
    /// </summary>
    private void RefreshTraffic()
    {
        ClientStatus status = this.client.CurrentSnapshot;
        if (this.client.State != ClientState.Ready || status.State != StringResources.CachedString8())
        {
            this.GetSessionText = StringResources.CachedString23();
            this.GetDataText = StringResources.CachedString23();
            return;
        }

        // The number format follows the localizer's label, falling back to the invariant culture
        // when that name is unknown.
        CultureInfo culture = GetCultureOrInvariant(this.localizer.Label);
        ActiveSession? active = this.client.ActiveSession;
        ActiveSession? current = active is not null && active.Id == status.SessionId ? active : null;
        this.GetSessionText = current is null
            ? LocalizerExtensions.Localize(this.localizer, StringResources.CachedString131())
            : FormatDataSize(current.BytesReceived, culture);
        this.GetDataText = current is null
            ? LocalizerExtensions.Localize(this.localizer, StringResources.CachedString131())
            : FormatDataSize(current.BytesSent, culture);
    }

    /// <summary>
    /// Called separately to advance the timer text; outside the ready connected state it leaves the
    /// text unchanged.
    /// </summary>
    public void UpdateExpiryLabel()
    {
        ClientStatus status = this.client.CurrentSnapshot;
        if (this.client.State == ClientState.Ready && status.State == StringResources.CachedString8())
        {
            this.GetUploadText = FormatDuration(this.lease.Now.ToUnixTimeSeconds() - status.ConnectedAt);
        }
    }

    /// <summary>
    /// Maps a state to a pair of localizer keys for title and detail. Three states share the first
    /// pair, and any unmatched state, including the idle value, gets the last pair.
    /// </summary>
    internal static (string, string) GetLocationPair(string state)
    {
        if (state == StringResources.CachedString9() || state == StringResources.CachedString10() || state == StringResources.CachedString11())
        {
            return (StringResources.CachedString132(), StringResources.CachedString133());
        }

        if (state == StringResources.CachedString8())
        {
            return (StringResources.CachedString134(), StringResources.CachedString135());
        }

        if (state == StringResources.CachedString112())
        {
            return (StringResources.CachedString136(), StringResources.CachedString137());
        }

        if (state == StringResources.CachedString12())
        {
            return (StringResources.CachedString138(), StringResources.CachedString139());
        }

        return (StringResources.CachedString140(), StringResources.CachedString141());
    }

    /// <summary>
    /// Chooses the error button's action from a client error code. CachedString142 retries
    /// whichever direction was running, and three codes ask for another location. CachedString145
    /// offers no action, codes that AccountErrorChecker recognises retry the account, and every
    /// other code retries the connect.
    /// </summary>
    internal static ErrorAction GetErrorAction(string error, bool disconnecting)
    {
        if (error == StringResources.CachedString142())
        {
            return disconnecting ? ErrorAction.RetryDisconnect : ErrorAction.RetryConnect;
        }

        if (error == StringResources.CachedString143() || error == StringResources.CachedString144() || error == StringResources.CachedString18())
        {
            return ErrorAction.ChooseLocation;
        }

        if (error == StringResources.CachedString145())
        {
            return ErrorAction.None;
        }

        return AccountErrorChecker.IsErrorCode(error) ? ErrorAction.RetryAccount : ErrorAction.RetryConnect;
    }

    /// <summary>
    /// Splits non-negative seconds into hours, minutes and seconds, each formatted with
    /// CachedString146 and joined by CachedString147. Example: 3725 gives 1, 2 and 5. Hours are not
    /// wrapped, so 90000 gives 25, 0 and 0, and any negative input gives three zeros.
    /// </summary>
    public static string FormatDuration(long seconds)
    {
        long total = Math.Max(0L, seconds);
        long hours = total / 3600;
        long minutes = total % 3600 / 60;
        long rest = total % 60;
        string format = StringResources.CachedString146();
        string separator = StringResources.CachedString147();
        return hours.ToString(format, CultureInfo.InvariantCulture) + separator +
            minutes.ToString(format, CultureInfo.InvariantCulture) + separator +
            rest.ToString(format, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// From 999,950,000 bytes upward the value is scaled by 1e9 with suffix CachedString149; below
    /// that it is scaled by 1e6 with suffix CachedString150. Both use format CachedString148 and
    /// the given culture. Example: 1,500,000,000 bytes becomes 1.5 before formatting and 250,000
    /// bytes becomes 0.25; negative counts are treated as zero.
    /// </summary>
    public static string FormatDataSize(long bytes, CultureInfo culture)
    {
        double value = Math.Max(0L, bytes);
        if (!(value < 9.9995e8))
        {
            return (value / 1e9).ToString(StringResources.CachedString148(), culture) + StringResources.CachedString149();
        }

        return (value / 1e6).ToString(StringResources.CachedString148(), culture) + StringResources.CachedString150();
    }

    /// <summary>
    /// Returns the culture with this name, or the invariant culture when .NET does not recognise
    /// the name.
    /// </summary>
    internal static CultureInfo GetCultureOrInvariant(string name)
    {
        try
        {
            return CultureInfo.GetCultureInfo(name);
        }
        catch (CultureNotFoundException)
        {
            return CultureInfo.InvariantCulture;
        }
    }

    /// <summary>
    /// Maps six protocol values to localized labels. Any other value gives null, which clears
    /// ServerLabel and therefore HasServerLabel.
    /// </summary>
    private string? GetProtocolLabel(string protocol)
    {
        if (protocol == StringResources.CachedString151())
        {
            return LocalizerExtensions.Localize(this.localizer, StringResources.CachedString157());
        }

        if (protocol == StringResources.CachedString152())
        {
            return LocalizerExtensions.Localize(this.localizer, StringResources.CachedString158());
        }

        if (protocol == StringResources.CachedString153())
        {
            return LocalizerExtensions.Localize(this.localizer, StringResources.CachedString159());
        }

        if (protocol == StringResources.CachedString154())
        {
            return LocalizerExtensions.Localize(this.localizer, StringResources.CachedString160());
        }

        if (protocol == StringResources.CachedString155())
        {
            return LocalizerExtensions.Localize(this.localizer, StringResources.CachedString161());
        }

        if (protocol == StringResources.CachedString156())
        {
            return LocalizerExtensions.Localize(this.localizer, StringResources.CachedString162());
        }

        return null;
    }

    /// <summary>
    /// Decides which mode to name in the CachedString168 error. The session's mode is returned as
    /// is when it equals CachedString163, or when the client does not list CachedString163 in
    /// SupportedModes. Otherwise only three known modes are returned, and any other mode gives
    /// null, which keeps the generic message.
    /// </summary>
    private string? GetUnavailableMode()
    {
        string mode = this.session.State.Mode;
        if (mode == StringResources.CachedString163() || !this.client.SupportedModes.Contains(StringResources.CachedString163()))
        {
            return mode;
        }

        bool known = mode == StringResources.CachedString164() || mode == StringResources.CachedString155() || mode == StringResources.CachedString156();
        return known ? mode : null;
    }

    /// <summary>
    /// Formats the location of a connected server id. An id the tunnel cannot resolve starts one
    /// country list load per id, only with a profile and a positive id, and the lookup is then
    /// repeated. If the id is still unresolved, the CachedString165 text is shown until a later
    /// refresh finds it.
    /// </summary>
    private string GetLocationText(int serverId)
    {
        ProfileEntry? entry = this.tunnel.FindConnectionById(serverId);
        if (entry is null && serverId > 0 && this.lastRequestedServerId != serverId)
        {
            AccountInfo? profile = this.session.Profile;
            if (profile is not null)
            {
                this.lastRequestedServerId = serverId;
                _ = this.LoadServerListAsync(profile);
                entry = this.tunnel.FindConnectionById(serverId);
            }
        }

        if (entry is not null)
        {
            return this.localizer.Format(StringResources.CachedString121(), new object[] { LocalizerExtensions.LocalizeUpper(this.localizer, entry.Name), entry.Country });
        }

        return LocalizerExtensions.Localize(this.localizer, StringResources.CachedString165());
    }

    /// <summary>
    /// Starts at most one account sync per client version. It returns early when there is no
    /// profile, no selected or recent connection, or when this version is already synced. The
    /// version and start time are recorded before the await, so overlapping calls return early.
    /// </summary>
    internal async Task StartRefresh()
    {
        // A non-null AccountError stops the sync, and none is attempted while it is
        // set.
        if (this.client.State != ClientState.Ready || this.session.AccountError != null)
        {
            return;
        }

        AccountInfo? profile = this.session.Profile;
        if (profile is null ||
            (this.session.State.SelectedEntry is null && this.session.State.RecentConnections.Count == 0) ||
            this.syncedGeneration == this.client.Version)
        {
            return;
        }

        // On the very first sync, countries already loaded by LoadServerListAsync count as the
        // sync: the version and time are recorded without calling the client.
        bool alreadyCached = this.syncedGeneration < 0 && this.session.Countries != null && this.session.CountriesLoaded;
        long generation = this.client.Version;
        this.syncedGeneration = generation;
        DateTimeOffset startedAt = this.lease.Now;
        this.lastSyncAt = startedAt;
        if (alreadyCached)
        {
            return;
        }

        try
        {
            await this.client.SyncAccountAsync(profile.Credentials, CultureCatalog.NormalizeChineseVariant(this.localizer.Label), CancellationToken.None);
        }
        catch (Exception)
        {
            // A failure rolls back the bookkeeping only if the version and profile are unchanged,
            // and lastSyncAt is cleared only if no later sync has replaced this call's stamp.
            // Example: a sync stamped 10:00 fails after another sync stamped 10:01, so the 10:01
            // stamp stays.
            if (this.client.Version == generation && ReferenceEquals(this.session.Profile, profile))
            {
                this.syncedGeneration = -1;
                if (this.lastSyncAt == startedAt)
                {
                    this.lastSyncAt = null;
                }
            }
        }
    }

    /// <summary>
    /// Starts a session cache refresh when this client version has been synced and refreshing is
    /// allowed. It also needs either no recorded sync or a last sync at least 30 seconds old.
    /// Example: a last sync 29 s ago returns without a refresh; 30 s ago refreshes.
    /// </summary>
    public void TryScheduleExpiry()
    {
        if (this.syncedGeneration != this.client.Version || !this.CanRefreshSession())
        {
            return;
        }

        if (!this.lastSyncAt.HasValue || this.lease.Now - this.lastSyncAt.Value >= expiryRetryDelay)
        {
            _ = this.RefreshSessionCacheAsync();
        }
    }

    /// <summary>
    /// Detects a return to the idle state and schedules a sync for it. A new client version only
    /// resets tracking and bumps refreshGeneration, abandoning pending retries, and the state is
    /// read on the next call. A move into idle from another recorded state sets pendingRefresh; a
    /// non-idle state or a requested tunnel connect clears it.
    /// </summary>
    private void TrackConnectionState()
    {
        if (this.client.Version != this.observedGeneration)
        {
            this.observedGeneration = this.client.Version;
            this.lastState = null;
            this.pendingRefresh = false;
            this.refreshScheduled = false;
            this.refreshGeneration++;
            return;
        }

        string? state = this.client.State == ClientState.Ready ? this.client.CurrentSnapshot.State : null;
        if (this.lastState != null && this.lastState != StringResources.CachedString17() && state == StringResources.CachedString17())
        {
            this.pendingRefresh = true;
        }
        else if (state != null && state != StringResources.CachedString17())
        {
            this.pendingRefresh = false;
        }

        this.lastState = state;
        if (this.tunnel.IsConnectRequested)
        {
            this.pendingRefresh = false;
        }

        if (this.pendingRefresh)
        {
            this.ScheduleCacheRefresh();
        }
    }

    /// <summary>
    /// Starts a sync now or, if the last one began less than 3 seconds ago, waits out the
    /// remainder. Example: last sync at 12.0 s and now 13.5 s gives a 1.5 s wait. A second call
    /// during that wait does nothing, because refreshScheduled is set.
    /// </summary>
    private void ScheduleCacheRefresh()
    {
        if (!this.CanRefreshSession())
        {
            return;
        }

        DateTimeOffset now = this.lease.Now;
        if (this.lastSyncAt is { } last && now - last < expiryWarningDelay)
        {
            if (!this.refreshScheduled)
            {
                this.refreshScheduled = true;
                _ = this.WaitAndRetryAsync(this.refreshGeneration, last + expiryWarningDelay - now);
            }

            return;
        }

        _ = this.RefreshSessionCacheAsync();
    }

    private async Task WaitAndRetryAsync(int generation, TimeSpan delay)
    {
        try
        {
            // The wait goes through lease.DelayAsync; if it throws, the retry is dropped.
            await this.lease.DelayAsync(delay);
        }
        catch (Exception)
        {
            return;
        }
        finally
        {
            // Only the current generation owns refreshScheduled; after a reset the flag has
            // already been cleared and may belong to a newer wait.
            if (generation == this.refreshGeneration)
            {
                this.refreshScheduled = false;
            }
        }

        // Retries only if no reset has happened and the refresh is still wanted;
        // ScheduleCacheRefresh re-checks the conditions and the throttle.
        if (generation == this.refreshGeneration && this.pendingRefresh)
        {
            this.ScheduleCacheRefresh();
        }
    }

    /// <summary>
    /// Refreshing is allowed only while ready and idle, with no requested tunnel command, no
    /// account error, a profile, and a selected or recent connection. StartRefresh checks the same
    /// account and connection conditions but not the state or the tunnel command.
    /// </summary>
    private bool CanRefreshSession()
    {
        return this.client.State == ClientState.Ready &&
            this.client.CurrentSnapshot.State == StringResources.CachedString17() &&
            !this.tunnel.HasRequestedCommand &&
            this.session.AccountError == null &&
            this.session.Profile is not null &&
            (this.session.State.SelectedEntry is not null || this.session.State.RecentConnections.Count > 0);
    }

    /// <summary>
    /// Clears pendingRefresh and stamps lastSyncAt before awaiting, so TrackConnectionState and the
    /// throttles do not start a second sync in the meantime. On failure the stamp is cleared if it
    /// is still this call's and the profile is unchanged, which lets the next attempt run without
    /// delay.
    /// </summary>
    private async Task RefreshSessionCacheAsync()
    {
        AccountInfo? profile = this.session.Profile;
        if (profile is null)
        {
            return;
        }

        this.pendingRefresh = false;
        DateTimeOffset startedAt = this.lease.Now;
        this.lastSyncAt = startedAt;
        try
        {
            await this.client.SyncAccountAsync(profile.Credentials, CultureCatalog.NormalizeChineseVariant(this.localizer.Label), CancellationToken.None);
        }
        catch (Exception)
        {
            if (this.lastSyncAt == startedAt && ReferenceEquals(this.session.Profile, profile))
            {
                this.lastSyncAt = null;
            }
        }
    }

    /// <summary>
    /// Loads the country list and stores it only if, after the await, nothing has changed. The
    /// client must still be ready at the same version, the profile and the previous country list
    /// must be the same objects, and the language must match. Otherwise, or on any exception, the
    /// result is dropped.
    /// </summary>
    private async Task LoadServerListAsync(AccountInfo profile)
    {
        try
        {
            long generation = this.client.Version;
            IReadOnlyList<Country> previous = this.session.Countries;
            string language = CultureCatalog.NormalizeChineseVariant(this.localizer.Label);
            IReadOnlyList<Country> countries = await this.client.GetCountriesAsync(profile.Credentials, language, CancellationToken.None);
            if (this.client.State == ClientState.Ready &&
                this.client.Version == generation &&
                ReferenceEquals(this.session.Profile, profile) &&
                ReferenceEquals(this.session.Countries, previous) &&
                CultureCatalog.NormalizeChineseVariant(this.localizer.Label) == language)
            {
                this.session.Countries = countries;
                // Setting CountriesLoaded here is what StartRefresh's alreadyCached check reads on a
                // first sync.
                this.session.CountriesLoaded = true;
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Builds the error panel from the first available source, then may redirect connect failures
    /// to connection settings. A title is set only for client errors, so a tunnel or account error
    /// shows a message without a title.
    /// </summary>
    private void UpdateError(bool ready, ClientStatus status, string state)
    {
        string? title = null;
        string? message = null;
        ExecutableCommand? command = null;
        ErrorAction action = ErrorAction.None;
        bool disconnecting = state == StringResources.CachedString12();

        // Client errors are shown only when idle or disconnecting. Otherwise a tunnel error from
        // the controller comes next, and then the session's AccountError.
        if (ready && status.Error.Length > 0 && (state == StringResources.CachedString17() || disconnecting))
        {
            title = LocalizerExtensions.Localize(this.localizer, disconnecting ? StringResources.CachedString167() : StringResources.CachedString166());
            message = LocalizerExtensions.LocalizeKey(this.localizer, status.Error);
            command = ExecutableCommand.FromHostEntry(this.localizer, status.Error);
            action = GetErrorAction(status.Error, disconnecting);
            // For the CachedString168 error while idle, a mode from GetUnavailableMode replaces
            // the message with the CachedString169 text naming that mode and points the button to
            // connection settings.
            if (!disconnecting && status.Error == StringResources.CachedString168())
            {
                string? mode = this.GetUnavailableMode();
                if (mode != null)
                {
                    string modeName = LocalizerExtensions.Localize(this.localizer, ResourceKeys.MapStatusTitle(mode));
                    message = this.localizer.Format(StringResources.CachedString169(), new object[] { modeName });
                    command = ExecutableCommand.Expanded(StringResources.CachedString169(), new[] { modeName });
                    action = ErrorAction.OpenConnectionSettings;
                }
            }
        }
        else
        {
            string? tunnelError = ready ? this.tunnel.StatusText : null;
            if (tunnelError != null)
            {
                message = LocalizerExtensions.LocalizeKey(this.localizer, tunnelError);
                command = ExecutableCommand.FromHostEntry(this.localizer, tunnelError);
                // Checked top-down: CachedString170 gets no action, and a tunnel error during a
                // requested disconnect retries the disconnect. CachedString171 opens settings
                // unless the mode is CachedString172, and anything else retries the connect.
                action = tunnelError == StringResources.CachedString170() ? ErrorAction.None
                    : this.tunnel.RequestedCommand == TunnelCommand.Disconnect ? ErrorAction.RetryDisconnect
                    : tunnelError == StringResources.CachedString171() && this.session.State.Mode != StringResources.CachedString172() ? ErrorAction.OpenConnectionSettings
                    : ErrorAction.RetryConnect;
            }
            else
            {
                string? accountError = this.session.AccountError;
                if (accountError != null)
                {
                    message = LocalizerExtensions.LocalizeKey(this.localizer, accountError);
                    command = ExecutableCommand.FromHostEntry(this.localizer, accountError);
                    action = ErrorAction.RetryAccount;
                }
            }
        }

        // A connect failure is either a client error outside the disconnecting state, or a tunnel
        // error while a connect is requested.
        bool connectFailure = title != null && !disconnecting ||
            title == null && this.tunnel.StatusText != null && this.tunnel.RequestedCommand == TunnelCommand.Connect;
        // With a custom endpoint, a connect failure whose action would retry the connect or open
        // settings is sent to connection settings, and SecondaryText is shown alongside.
        bool suggestSettings = message != null && connectFailure && this.HasCustomEndpoint &&
            (action == ErrorAction.RetryConnect || action == ErrorAction.OpenConnectionSettings);
        if (suggestSettings)
        {
            action = ErrorAction.OpenConnectionSettings;
        }

        this.SecondaryText = suggestSettings ? LocalizerExtensions.Localize(this.localizer, StringResources.CachedString173()) : null;
        this.errorCommand = command;
        // Without a message there is nothing to act on, so the action is None and ErrorButtonText
        // becomes null.
        this.pendingAction = message == null ? ErrorAction.None : action;
        this.ErrorTitle = title;
        this.ErrorMessage = message;
        this.ErrorButtonText = this.pendingAction switch
        {
            ErrorAction.RetryConnect or ErrorAction.RetryAccount => LocalizerExtensions.Localize(this.localizer, StringResources.CachedString174()),
            ErrorAction.RetryDisconnect => LocalizerExtensions.Localize(this.localizer, StringResources.CachedString175()),
            ErrorAction.ChooseLocation => LocalizerExtensions.Localize(this.localizer, StringResources.CachedString122()),
            ErrorAction.OpenConnectionSettings => LocalizerExtensions.Localize(this.localizer, StringResources.CachedString176()),
            _ => null,
        };
        // One extra notification, named by CachedString177, is raised after all error properties
        // are set.
        this.OnPropertyChanged(StringResources.CachedString177());
    }

    /// <summary>
    /// Change handler shared by the client, session and tunnel. A change to the session's
    /// CachedString1 property resets all sync bookkeeping and bumps refreshGeneration before the
    /// refresh, so syncs and retries from the previous session are not carried over.
    /// </summary>
    private void OnSourcePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Status ticks only move the traffic counters.
        if (ReferenceEquals(sender, this.client) && e.PropertyName == StringResources.CachedString14())
        {
            this.RefreshTraffic();
            return;
        }

        if (ReferenceEquals(sender, this.session) && e.PropertyName == StringResources.CachedString1())
        {
            this.syncedGeneration = -1;
            this.lastSyncAt = null;
            this.pendingRefresh = false;
            this.refreshScheduled = false;
            this.refreshGeneration++;
        }

        // RefreshStatus runs first so the display is current before TrackConnectionState may start
        // a sync.
        this.RefreshStatus();
        this.TrackConnectionState();
    }

    /// <summary>
    /// Waits for the tunnel's endpoint fetch and refreshes the status once it completes, updating
    /// HasCustomEndpoint and the primary action text. A task that is already complete when returned
    /// is not awaited and triggers no refresh.
    /// </summary>
    private async Task RefreshLocationsAsync()
    {
        Task<Credentials?> loading = this.tunnel.Endpoints.FetchAsync();
        if (loading.IsCompleted)
        {
            return;
        }

        await loading;
        this.RefreshStatus();
    }

    /// <summary>
    /// Does nothing when the client is not ready. Disconnects when connected or when a connect is
    /// pending, and connects to the selected entry only from the idle state. Opens the settings
    /// view through Reset when no entry is selected; any other state does nothing.
    /// </summary>
    private async Task ToggleConnectionAsync()
    {
        if (this.client.State != ClientState.Ready)
        {
            return;
        }

        string state = this.client.CurrentSnapshot.State;
        if (state == StringResources.CachedString8() || this.connectPending)
        {
            await this.tunnel.DisconnectAsync();
            return;
        }

        if (state != StringResources.CachedString17())
        {
            return;
        }

        ProfileEntry? entry = this.session.State.SelectedEntry;
        if (entry is null)
        {
            this.settingsView.Reset();
            return;
        }

        await this.tunnel.ConnectAsync(entry.Id);
    }

    /// <summary>
    /// Runs the action UpdateError chose. RetryConnect uses the tunnel's resolved target and opens
    /// the settings view through Reset when that id is not positive; None does nothing.
    /// </summary>
    private async Task RunErrorActionAsync()
    {
        switch (this.pendingAction)
        {
            case ErrorAction.RetryConnect:
                int targetId = this.tunnel.ResolveTargetId();
                if (targetId <= 0)
                {
                    this.settingsView.Reset();
                    break;
                }

                await this.tunnel.ConnectAsync(targetId);
                break;
            case ErrorAction.RetryDisconnect:
                await this.tunnel.DisconnectAsync();
                break;
            case ErrorAction.ChooseLocation:
                this.settingsView.Reset();
                break;
            case ErrorAction.RetryAccount:
                await this.startup.StartAsync();
                break;
            case ErrorAction.OpenConnectionSettings:
                this.settingsView.NavigateTo(SettingsSection.Connection);
                break;
        }
    }

    /// <summary>
    /// Fire-and-forget from the event; HandleExpiredAsync catches its own exceptions.
    /// </summary>
    private void OnTunnelExpired(object? sender, EventArgs e)
    {
        _ = this.HandleExpiredAsync();
    }

    /// <summary>
    /// Asks the expiry checker for a choice: ChooseLocation resets the settings view, Renew
    /// dismisses it, and any other choice does nothing. Exceptions are swallowed because nothing
    /// awaits this task.
    /// </summary>
    private async Task HandleExpiredAsync()
    {
        try
        {
            ExpiredChoice choice = await this.expiryChecker.GetExpiredChoiceAsync();
            if (choice == ExpiredChoice.ChooseLocation)
            {
                this.settingsView.Reset();
            }
            else if (choice == ExpiredChoice.Renew)
            {
                this.settingsView.Dismiss();
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Runs only if CanRenewAsync allows it. The profile is read before ResetConnection, and its
    /// session is ended within GetConnectTimeout. Afterwards the tunnel restart, session clearing,
    /// settings view and pending status fetch run in that order, whether or not the session ended.
    /// </summary>
    private async Task RestartSessionAsync()
    {
        if (!await this.expiryChecker.CanRenewAsync())
        {
            return;
        }

        AccountInfo? profile = this.session.Profile;
        this.tunnel.ResetConnection();
        if (profile is not null)
        {
            using (var timeout = new CancellationTokenSource(this.GetConnectTimeout()))
            {
                try
                {
                    await this.client.EndSessionAsync(profile.Credentials, timeout.Token);
                }
                catch (OperationCanceledException)
                {
                    // On cancellation, including the timeout, the client's pending connection is
                    // cancelled before the restart continues; other failures are ignored.
                    this.client.CancelConnection();
                }
                catch (Exception)
                {
                }
            }
        }

        this.tunnel.Restart();
        this.startup.ClearSession();
        this.settingsView.Show();
        await this.tunnel.FetchPendingStatusAsync();
    }

    /// <summary>
    /// Can-execute predicate of ConnectCommand; the CanToggle setter calls NotifyCanExecuteChanged
    /// so this is read again.
    /// </summary>
    private bool CanToggleConnection()
    {
        return this.CanToggle;
    }
}
