/*
 * Runs tunnel connect and disconnect commands through a FeatureAccess client and records the
 * generation stamped on each reply, so that stale replies and repeated status outcomes are
 * ignored. ConnectAsync and DisconnectAsync claim a single running-command slot through
 * SetPendingCommand. A request that arrives while the slot is taken is stored in _queuedServerId
 * or _disconnectQueued, and ProcessQueuedCommandAsync replays it once the slot frees. ResetState
 * bumps _activeGeneration on Restart and whenever the client's Version changes, so any command
 * still awaiting a reply from before is discarded when it returns. While the session's
 * IsDisconnectPending flag is set, a separate silent disconnect runs, guarded by _syncTask and
 * _pendingDisconnectGeneration.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Metadata;
using App.Serialization;
using Caching;
using CommunityToolkit.Mvvm.ComponentModel;
using RenleLor.Core.Ipc;
using RenleLor.Core.ViewModels;

namespace Accounts;

public sealed class TunnelController : ObservableObject
{
    private readonly FeatureAccess _client;
    private readonly SessionViewModel _session;
    /// <summary>
    /// Client Version seen at construction or at the last change; replies whose SnapshotVersion
    /// differs from it are dropped.
    /// </summary>
    private long _knownClientVersion;
    /// <summary>
    /// Changed only by ResetState; each command captures it at the start and compares it after
    /// awaits, so results from before a reset are ignored.
    /// </summary>
    private int _activeGeneration;
    /// <summary>
    /// The command currently holding the slot, as opposed to ActiveCommand, which is the last one
    /// requested; it is changed only through SetPendingCommand.
    /// </summary>
    private TunnelCommand _activeAction = TunnelCommand.None;
    /// <summary>
    /// Target of the running or last started connect; a new request's tuple is compared with it to
    /// decide whether a repeat connect needs queueing.
    /// </summary>
    private (int Id, ProtocolSettings? Settings) _activeLaunchConfiguration;
    private int? _queuedServerId;
    private bool _disconnectQueued;
    private int _activeServerId;
    private Task? _syncTask;
    private string? _progressText;
    private TunnelCommand _progressDirection;
    private int _progressTargetServerId;
    /// <summary>
    /// Bumped by each DisconnectAsync, so a ConnectAsync that sees it change while fetching
    /// credentials abandons itself.
    /// </summary>
    private int _commandVersion;
    private readonly IDataSource _endpoints;
    /// <summary>
    /// This and the following generation fields use -1 to mean that no reply has been recorded.
    /// </summary>
    private long _lastConnectedStateGeneration = -1;
    private long _lastDisconnectedStateGeneration = -1;
    private long _lastHandledConnectedStateGeneration = -1;
    private long _lastHandledFailureGeneration = -1;
    private long _pendingDisconnectGeneration = -1;
    /// <summary>
    /// Applied separately to each connect or disconnect reply wait.
    /// </summary>
    private TimeSpan _connectTimeout = TimeSpan.FromSeconds(10);

    public TunnelController(FeatureAccess client, SessionViewModel session, IDataSource? endpoints = null)
    {
        _client = client;
        _session = session;
        // Falls back to a DefaultAccountService when no data source is given.
        _endpoints = endpoints ?? new DefaultAccountService(null);
        _knownClientVersion = client.Version;
        client.PropertyChanged += this.OnClientPropertyChanged;
    }

    public event EventHandler? StateChanged;

    public IDataSource Endpoints => _endpoints;

    /// <summary>
    /// Set as soon as a command is requested, even if it is then queued or dropped;
    /// HasRequestedCommand reflects only the running command.
    /// </summary>
    public TunnelCommand ActiveCommand { get; private set; }

    public bool HasRequestedCommand => _activeAction != TunnelCommand.None;

    public bool IsConnectRequested => _activeAction == TunnelCommand.Connect;

    public bool IsDisconnectRequested => _activeAction == TunnelCommand.Disconnect;

    /// <summary>
    /// Outside an in-flight command, connecting is allowed only when the last connect reply is
    /// newer than both the session status and the last disconnect reply. For example, with connect
    /// generation 50, status 40 and disconnect generation 30, this is true.
    /// </summary>
    public bool CanConnect => _activeAction == TunnelCommand.Connect || (_activeAction != TunnelCommand.Disconnect && _client.State == ClientState.Ready && _lastConnectedStateGeneration > _client.CurrentSnapshot.Generation && _lastConnectedStateGeneration > _lastDisconnectedStateGeneration);

    /// <summary>
    /// Mirror of CanConnect: with disconnect generation 60, status 55 and connect generation 50,
    /// this is true.
    /// </summary>
    public bool CanDisconnect => _activeAction == TunnelCommand.Disconnect || (_activeAction != TunnelCommand.Connect && _client.State == ClientState.Ready && _lastDisconnectedStateGeneration > _client.CurrentSnapshot.Generation && _lastDisconnectedStateGeneration > _lastConnectedStateGeneration);

    public bool CanConnectOrDisconnect => this.CanConnect || this.CanDisconnect;

    /// <summary>
    /// Read at the start of each run, so a new value affects only later commands.
    /// </summary>
    internal TimeSpan ConnectTimeout
    {
        get => _connectTimeout;
        set => _connectTimeout = value;
    }

    /// <summary>
    /// A running connect counts as active before any status arrives.
    /// </summary>
    public bool IsActive => _client.State == ClientState.Ready && (_activeAction == TunnelCommand.Connect || IsSystemTunnelName(_client.CurrentSnapshot.Status) || _client.CurrentSnapshot.Status == StringResources.CachedString8());

    public string? StatusText => _progressText;

    /// <summary>
    /// Direction of the current status text, not of ActiveCommand.
    /// </summary>
    public TunnelCommand RequestedCommand => _progressDirection;

    /// <summary>
    /// Order of preference: the target of a connect that has a status message, then the last server
    /// connected, then the session's current connection, and finally 0.
    /// </summary>
    public int ResolveTargetId()
    {
        if (_progressDirection == TunnelCommand.Connect && _progressTargetServerId > 0)
        {
            return _progressTargetServerId;
        }

        if (_activeServerId > 0)
        {
            return _activeServerId;
        }

        return _session.State.SelectedEntry?.Id ?? 0;
    }

    /// <summary>
    /// Matches the status against three fixed resource strings.
    /// </summary>
    public static bool IsSystemTunnelName(string status) =>
        status == StringResources.CachedString9() || status == StringResources.CachedString10() || status == StringResources.CachedString11();

    public async Task ConnectAsync(int serverId)
    {
        // Server ids below 1 are ignored, which covers the 0 fallbacks that SyncTunnelAsync may
        // pass in.
        if (_client.State != ClientState.Ready || _session.Profile is null || serverId < 1)
        {
            return;
        }

        var version = _commandVersion;
        var credentials = await this.Endpoints.FetchAsync();
        // State is rechecked after the await, because the client, the profile or a DisconnectAsync
        // (via _commandVersion) may have changed during the fetch.
        if (_client.State != ClientState.Ready || _session.Profile is null || _commandVersion != version)
        {
            return;
        }

        // Tuple equality compares both the id and the settings, so the same server with new
        // credentials counts as a different target.
        var target = (Id: serverId, Settings: ProtocolSettings.Create(_session.State, credentials));
        this.ActiveCommand = TunnelCommand.Connect;
        this.SetStatusText(null, TunnelCommand.None, 0);
        // While another command runs, a connect identical to the running one is dropped; any other
        // id replaces an earlier queued id and cancels a queued disconnect.
        if (_activeAction != TunnelCommand.None)
        {
            _queuedServerId = _activeAction == TunnelCommand.Connect && target == _activeLaunchConfiguration ? null : serverId;
            _disconnectQueued = false;
            return;
        }

        var generation = _activeGeneration;
        _activeLaunchConfiguration = target;
        this.SetPendingCommand(TunnelCommand.Connect);
        try
        {
            // An outstanding background disconnect is awaited first, so its reply precedes the
            // connect.
            await this.FetchPendingStatusAsync();
            await this.RunConnectAsync(serverId, target.Settings, generation);
        }
        finally
        {
            // Releases the slot however the run ends, so that queued commands can start.
            this.SetPendingCommand(TunnelCommand.None);
        }

        // Replays whatever was queued while the slot was held.
        await this.ProcessQueuedCommandAsync(generation);
    }

    public Task Refresh() => this.SyncTunnelAsync();

    public Task SyncTunnelAsync()
    {
        var status = _client.CurrentSnapshot;
        // Nothing is resynced when a disconnect is queued, running or pending, or when the last
        // disconnect reply is newer than the snapshot and not older than the last connect; for
        // example, disconnect 70, connect 60, status 65 means skip.
        if (_client.State != ClientState.Ready || _disconnectQueued || _activeAction == TunnelCommand.Disconnect || _session.State.IsDisconnectPending || (_lastDisconnectedStateGeneration > status.Generation && _lastDisconnectedStateGeneration >= _lastConnectedStateGeneration))
        {
            return Task.CompletedTask;
        }

        // Re-requesting during a connect goes through ConnectAsync's queueing, which drops it when
        // the target is unchanged.
        if (_activeAction == TunnelCommand.Connect)
        {
            var queued = _queuedServerId;
            return this.ConnectAsync(queued ?? _activeLaunchConfiguration.Id);
        }

        // Reconnects the last server when its connect reply is newer than the snapshot, or equals
        // it with a CachedString12 status and an empty reason.
        if (_lastConnectedStateGeneration > status.Generation || (_lastConnectedStateGeneration == status.Generation && status.Status == StringResources.CachedString12() && status.Reason.Length == 0))
        {
            return this.ConnectAsync(_activeServerId);
        }

        if (!this.IsActive)
        {
            return Task.CompletedTask;
        }

        // When nothing else applies and the tunnel is active, reconnects the server the snapshot
        // reports.
        return this.ConnectAsync(status.SelectedServerId);
    }

    public async Task DisconnectAsync()
    {
        if (_client.State != ClientState.Ready)
        {
            return;
        }

        // Invalidates any ConnectAsync still awaiting credentials.
        _commandVersion++;
        this.ActiveCommand = TunnelCommand.Disconnect;
        this.SetStatusText(null, TunnelCommand.None, 0);
        // A disconnect request overrides any queued connect.
        _queuedServerId = null;
        // During a running connect the disconnect is only queued, and it runs after the connect
        // finishes.
        if (_activeAction == TunnelCommand.Connect)
        {
            _disconnectQueued = true;
            return;
        }

        if (_activeAction == TunnelCommand.Disconnect)
        {
            return;
        }

        var generation = _activeGeneration;
        this.SetPendingCommand(TunnelCommand.Disconnect);
        try
        {
            // Not silent, so failures and timeouts set status text.
            await this.RunDisconnectAsync(generation, false);
        }
        finally
        {
            this.SetPendingCommand(TunnelCommand.None);
        }

        await this.ProcessQueuedCommandAsync(generation);
    }

    public void ResetConnection()
    {
        this.ActiveCommand = TunnelCommand.Disconnect;
        // Clearing the answered generation and the sync task lets the next FetchPendingStatusAsync
        // send a fresh background disconnect; nothing is sent here.
        _pendingDisconnectGeneration = -1;
        _syncTask = null;
        if (!_session.State.IsDisconnectPending)
        {
            _session.Update(static state => state with { IsDisconnectPending = true });
        }
    }

    /// <summary>
    /// Invalidates in-flight replies but keeps _knownClientVersion and the pending-disconnect
    /// tracking.
    /// </summary>
    public void Restart() => this.ResetState();

    /// <summary>
    /// Sends at most one background disconnect while IsDisconnectPending is set. A running
    /// _syncTask is shared, and _pendingDisconnectGeneration &gt;= 0 means one has already been
    /// answered.
    /// </summary>
    public Task FetchPendingStatusAsync()
    {
        if (!_session.State.IsDisconnectPending || _client.State != ClientState.Ready)
        {
            return Task.CompletedTask;
        }

        // Callers arriving while a background disconnect runs share the same task.
        var currentTask = _syncTask;
        if (currentTask is not null && !currentTask.IsCompleted)
        {
            return currentTask;
        }

        if (_pendingDisconnectGeneration >= 0)
        {
            return Task.CompletedTask;
        }

        // Silent, so failures never show status text.
        var task = this.RunDisconnectAsync(_activeGeneration, true);
        _syncTask = task;
        return task;
    }

    public async Task DisconnectWithTimeoutAsync(TimeSpan timeout)
    {
        // Set even when the client is not Ready and nothing is sent.
        this.ActiveCommand = TunnelCommand.Disconnect;
        if (_client.State != ClientState.Ready)
        {
            return;
        }

        var status = _client.CurrentSnapshot;
        // Skips the call when the snapshot already shows the CachedString17 status, no connect is
        // running and no connect reply is newer than the snapshot.
        if (status.Status == StringResources.CachedString17() && _activeAction != TunnelCommand.Connect && _lastConnectedStateGeneration <= status.Generation)
        {
            return;
        }

        using var cancellationSource = new CancellationTokenSource(timeout);
        try
        {
            // Any exception, including cancellation at the timeout, is ignored; this path leaves
            // status text and generation fields untouched.
            await _client.DisconnectAsync(cancellationSource.Token);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Looks in _session.Countries first, then the current connection, then the recent list. Returns
    /// null when the id is found in none of them.
    /// </summary>
    public ProfileEntry? FindConnectionById(int id)
    {
        var countries = _session.Countries;
        if (countries != null)
        {
            foreach (var country in countries)
            {
                foreach (var region in country.Regions)
                {
                    if (region.Id == id)
                    {
                        // A fresh ProfileEntry is built from the region and its country code.
                        return new ProfileEntry(region.Id, country.Code, region.Name);
                    }
                }
            }
        }

        var state = _session.State;
        var current = state.SelectedEntry;
        if (current is not null && current.Id == id)
        {
            return current;
        }

        return state.RecentConnections.FirstOrDefault(connection => connection.Id == id);
    }

    private async Task RunConnectAsync(int serverId, ProtocolSettings settings, int generation)
    {
        // The profile is re-read because it may have been cleared since ConnectAsync checked it.
        var profile = _session.Profile;
        if (profile is null)
        {
            return;
        }

        try
        {
            // CachedString172 and CachedString163 setting values are sent as null; empty DNS text
            // becomes null, and otherwise it is split on single spaces keeping empty entries.
            var request = new ConnectRequest
            {
                AccountId = profile.Id,
                ServerId = serverId,
                ServerName = this.FindConnectionById(serverId)?.DisplayName,
                Protocol = settings.Protocol == StringResources.CachedString172() ? null : settings.Protocol,
                Port = settings.Port,
                Transport = settings.Transport,
                Sni = settings.Sni,
                Obfuscation = settings.Obfuscation == StringResources.CachedString163() ? null : settings.Obfuscation,
                Cipher = settings.Cipher == StringResources.CachedString163() ? null : settings.Cipher,
                DnsServers = settings.DnsServers.Length == 0 ? null : settings.DnsServers.Split(' ', StringSplitOptions.None),
                LogDirectory = null,
                KillSwitch = settings.KillSwitch,
            };

            ConnectResponse response;
            using (var cancellationSource = new CancellationTokenSource(this.ConnectTimeout))
            {
                try
                {
                    // WaitAsync stops waiting at the token even if the returned task does not
                    // observe it.
                    response = await _client.ConnectAsync(request, cancellationSource.Token).WaitAsync(cancellationSource.Token);
                }
                catch (OperationCanceledException) when (cancellationSource.IsCancellationRequested)
                {
                    // Only this source's timeout lands here; other cancellations fall to the
                    // generic catch and report CachedString637.
                    this.HandleTimeout(generation, TunnelCommand.Connect, serverId, false);
                    return;
                }
            }

            // Replies from before a reset or from an older client version are discarded without
            // touching state.
            if (generation != _activeGeneration || response.SnapshotVersion != _knownClientVersion)
            {
                return;
            }

            // _activeServerId becomes the fallback for ResolveTargetId and SyncTunnelAsync.
            _lastConnectedStateGeneration = response.Generation;
            _activeServerId = serverId;
            // A connect reply newer than the answered background disconnect ends the pending
            // state; for example, pending 40 and reply 41 clear it.
            if (_pendingDisconnectGeneration >= 0 && response.Generation > _pendingDisconnectGeneration)
            {
                this.ClearDisconnectPending();
            }

            // The snapshot may already carry this generation, so the outcome is checked now and
            // not only on the next property change.
            this.ApplyStatus();
        }
        catch (IpcException exception)
        {
            this.HandleFailure(generation, TunnelCommand.Connect, serverId, exception.Code);
        }
        catch (Exception)
        {
            this.HandleFailure(generation, TunnelCommand.Connect, serverId, StringResources.CachedString637());
        }
    }

    private async Task RunDisconnectAsync(int generation, bool silent)
    {
        try
        {
            ConnectResponse response;
            using (var cancellationSource = new CancellationTokenSource(this.ConnectTimeout))
            {
                try
                {
                    response = await _client.DisconnectAsync(cancellationSource.Token).WaitAsync(cancellationSource.Token);
                }
                catch (OperationCanceledException) when (cancellationSource.IsCancellationRequested)
                {
                    this.HandleTimeout(generation, TunnelCommand.Disconnect, 0, silent);
                    return;
                }
            }

            // Recorded only for current replies; CanConnect, CanDisconnect and SyncTunnelAsync
            // compare against this generation.
            if (generation == _activeGeneration && response.SnapshotVersion == _knownClientVersion)
            {
                _lastDisconnectedStateGeneration = response.Generation;
                if (_session.State.IsDisconnectPending)
                {
                    // Marks the background disconnect as answered; ApplyStatus clears the flag
                    // once the snapshot reaches this generation with the CachedString17 status.
                    _pendingDisconnectGeneration = response.Generation;
                    this.ApplyStatus();
                }
            }
        }
        catch (IpcException exception)
        {
            // A CachedString170 error ends the pending state even for a silent call.
            if (exception.Code == StringResources.CachedString170() && generation == _activeGeneration)
            {
                this.ClearDisconnectPending();
            }

            if (!silent)
            {
                this.HandleFailure(generation, TunnelCommand.Disconnect, 0, exception.Code);
            }
        }
        catch (Exception)
        {
            if (!silent)
            {
                this.HandleFailure(generation, TunnelCommand.Disconnect, 0, StringResources.CachedString637());
            }
        }
    }

    private void HandleTimeout(int generation, TunnelCommand direction, int targetServerId, bool silent)
    {
        // Queued commands are dropped on every timeout, including stale ones.
        _disconnectQueued = false;
        _queuedServerId = null;
        if (generation != _activeGeneration)
        {
            return;
        }

        // The connection is cancelled only for the current generation.
        _client.CancelConnection();
        if (!silent)
        {
            this.SetStatusText(StringResources.CachedString13(), direction, targetServerId);
        }
    }

    private void HandleFailure(int generation, TunnelCommand direction, int targetServerId, string message)
    {
        // As with timeouts, a failure discards both queued commands before the stale check.
        _disconnectQueued = false;
        _queuedServerId = null;
        // Failures from a stale generation, a client that is not Ready, or codes in ClientErrorCodes
        // show no message.
        if (generation != _activeGeneration || _client.State != ClientState.Ready || AccountErrorChecker.ClientErrorCodes.Contains(message))
        {
            return;
        }

        this.SetStatusText(message, direction, targetServerId);
    }

    private async Task ProcessQueuedCommandAsync(int generation)
    {
        // After a reset, queued work is dropped instead of replayed.
        if (generation != _activeGeneration)
        {
            _disconnectQueued = false;
            _queuedServerId = null;
            return;
        }

        // A queued disconnect takes precedence over a queued connect.
        if (_disconnectQueued)
        {
            _disconnectQueued = false;
            _queuedServerId = null;
            await this.DisconnectAsync();
            return;
        }

        if (_queuedServerId is int serverId)
        {
            _queuedServerId = null;
            // ConnectAsync ends by processing its own queue, so a chain of queued requests drains
            // one at a time.
            await this.ConnectAsync(serverId);
        }
    }

    private void OnClientPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A new client version invalidates all generation bookkeeping and any disconnect sync task,
        // so everything is reset before the event is handled.
        if (_client.Version != _knownClientVersion)
        {
            _knownClientVersion = _client.Version;
            _pendingDisconnectGeneration = -1;
            _syncTask = null;
            this.ResetState();
        }

        // CachedString14 changes still trigger the version reset above, but do not re-apply status
        // or raise notifications.
        if (e.PropertyName == StringResources.CachedString14())
        {
            return;
        }

        if (e.PropertyName == StringResources.CachedString15() && _client.State == ClientState.Ready)
        {
            // Fire-and-forget: when the CachedString15 property changes on a Ready client, a
            // pending background disconnect is started.
            _ = this.FetchPendingStatusAsync();
        }

        this.ApplyStatus();
        // Also raised by SetPendingCommand.
        this.OnPropertyChanged(StringResources.CachedString16());
    }

    /// <summary>
    /// Only a status stamped with exactly the last connect reply's generation is acted on. The
    /// handled-generation fields make each outcome fire once per connect.
    /// </summary>
    private void ApplyStatus()
    {
        if (_client.State != ClientState.Ready)
        {
            return;
        }

        var status = _client.CurrentSnapshot;
        // A pending disconnect is finished once the snapshot reaches its reply generation with the
        // CachedString17 status, whether or not a connect matches.
        if (_pendingDisconnectGeneration >= 0 && status.Generation >= _pendingDisconnectGeneration && status.Status == StringResources.CachedString17())
        {
            this.ClearDisconnectPending();
        }

        // For example, a connect reply of 52 with a snapshot of 51 waits for a later change.
        if (_lastConnectedStateGeneration < 0 || status.Generation != _lastConnectedStateGeneration)
        {
            return;
        }

        // A success status records the server in the recent list once per connect generation.
        if (status.Status == StringResources.CachedString8() && _lastHandledConnectedStateGeneration != _lastConnectedStateGeneration)
        {
            _lastHandledConnectedStateGeneration = _lastConnectedStateGeneration;
            this.UpdateRecentConnection(status.SelectedServerId);
            return;
        }

        // A CachedString17 status with reason CachedString18 raises StateChanged once per connect
        // generation.
        if (status.Status == StringResources.CachedString17() && status.Reason == StringResources.CachedString18() && _lastHandledFailureGeneration != _lastConnectedStateGeneration)
        {
            _lastHandledFailureGeneration = _lastConnectedStateGeneration;
            this.StateChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    private void UpdateRecentConnection(int serverId)
    {
        var connection = this.FindConnectionById(serverId);
        if (connection is null)
        {
            return;
        }

        // The connection moves to the front without duplicates and the list keeps 5; for example,
        // [3,7,9,2,4] plus 9 gives [9,3,7,2,4], and plus 8 gives [8,3,7,9,2].
        _session.Update(state => state with
        {
            RecentConnections = new[] { connection }
                .Concat(state.RecentConnections.Where(other => other.Id != connection.Id))
                .Take(5)
                .ToArray(),
        });
    }

    private void ClearDisconnectPending()
    {
        _pendingDisconnectGeneration = -1;
        if (_session.State.IsDisconnectPending)
        {
            _session.Update(static state => state with { IsDisconnectPending = false });
        }
    }

    private void ResetState()
    {
        // _activeAction is left alone, so a running command still frees the slot through its own
        // finally.
        _activeGeneration++;
        _lastConnectedStateGeneration = -1;
        _lastDisconnectedStateGeneration = -1;
        _activeServerId = 0;
        _lastHandledConnectedStateGeneration = -1;
        _lastHandledFailureGeneration = -1;
        _queuedServerId = null;
        _disconnectQueued = false;
        this.SetStatusText(null, TunnelCommand.None, 0);
    }

    private void SetPendingCommand(TunnelCommand value)
    {
        // Repeating the same value raises no notifications.
        if (_activeAction == value)
        {
            return;
        }

        _activeAction = value;
        this.OnPropertyChanged(StringResources.CachedString19());
        this.OnPropertyChanged(StringResources.CachedString20());
        this.OnPropertyChanged(StringResources.CachedString21());
        this.OnPropertyChanged(StringResources.CachedString16());
    }

    private void SetStatusText(string? text, TunnelCommand direction, int targetServerId)
    {
        // Direction and target are updated even when the text is unchanged, without a
        // notification.
        _progressDirection = direction;
        _progressTargetServerId = targetServerId;
        if (_progressText == text)
        {
            return;
        }

        _progressText = text;
        this.OnPropertyChanged(StringResources.CachedString22());
    }
}
