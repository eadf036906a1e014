/*
 * Keeps a client connection to a named local service open in the background, sends requests over
 * it and mirrors the service's pushed status as observable properties. Start runs a single
 * reconnect loop that opens a connection, publishes it under connectionLock, waits for its reader
 * to end, then records a state and backs off before trying again. Incoming frames either complete
 * pending requests or carry snapshot and session pushes, which are applied only while their
 * version stamp matches the last applied one. Every property update goes through Dispatch, which
 * posts to the synchronization context captured at construction, or runs under callbackLock when
 * there is none.
 */
using System.ComponentModel;
using App.Metadata;
using App.Serialization;
using RenleLor.Core.Ipc;

namespace App.Models;

public sealed partial class IpcClient : FeatureAccess, INotifyPropertyChanged, IAsyncDisposable
{
    public const int ProtocolVersion = 1;
    private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(10);

    private readonly IStreamOpener connector;
    private readonly string pipeName;
    private readonly IDelayer retryDelay;
    /// <summary>
    /// Captured once in the constructor, so PropertyChanged is raised on the thread of the context
    /// current at construction; with none, handlers run on whatever thread calls Dispatch.
    /// </summary>
    private readonly SynchronizationContext? syncContext;
    private readonly CancellationTokenSource shutdownSource = new();
    /// <summary>
    /// Guards connection, connectTask, requestId, snapshotVersion and pendingState, which the run
    /// loop, the reader and callers touch from different threads.
    /// </summary>
    private readonly object connectionLock = new();
    private readonly object callbackLock = new();

    private IpcConnection? connection;
    private Task? connectTask;
    private int requestId;
    /// <summary>
    /// Counter that stamps each handshake snapshot; appliedVersion holds the stamp last applied on
    /// the dispatch side, and pushes carrying any other stamp are dropped.
    /// </summary>
    private long snapshotVersion;
    /// <summary>
    /// Written under connectionLock the moment a state is chosen, so GetConnection can report it at
    /// once, while state changes only later, inside a dispatched callback.
    /// </summary>
    private ClientState pendingState;
    private volatile ClientState state;
    private volatile ClientStatus snapshot = ClientStatus.Default;
    private ActiveSession? activeSession;
    private volatile IReadOnlyList<string> supportedModes = [];
    private long appliedVersion;
    private PropertyChangedEventHandler? propertyChanged;
    private TimeSpan reconnectDelay = TimeSpan.FromSeconds(5);

    public IpcClient(IStreamOpener connector, string pipeName, IDelayer? delay = null)
    {
        this.connector = connector ?? throw new ArgumentNullException(StringResources.CachedString564());
        this.pipeName = pipeName ?? throw new ArgumentNullException(StringResources.CachedString840());
        retryDelay = delay ?? SystemDelay.Instance;
        syncContext = SynchronizationContext.Current;
    }

    public event PropertyChangedEventHandler? PropertyChanged
    {
        add
        {
            // Lock-free add: the combined delegate is swapped in only if the field still holds the
            // value it was built from; otherwise the loop retries with the newer value.
            var current = propertyChanged;
            PropertyChangedEventHandler? update;
            do
            {
                update = current;
                var final = (PropertyChangedEventHandler?)Delegate.Combine(update, value);
                current = Interlocked.CompareExchange(ref propertyChanged, final, update);
            }
            while (!ReferenceEquals(current, update));
        }
        remove
        {
            var current = propertyChanged;
            PropertyChangedEventHandler? update;
            do
            {
                update = current;
                var final = (PropertyChangedEventHandler?)Delegate.Remove(update, value);
                current = Interlocked.CompareExchange(ref propertyChanged, final, update);
            }
            while (!ReferenceEquals(current, update));
        }
    }

    public ClientState GetState()
    {
        return state;
    }

    public ClientStatus GetSnapshot()
    {
        return snapshot;
    }

    public long GetAppliedVersion()
    {
        // appliedVersion is written inside dispatched callbacks, so a volatile read is needed to
        // see the latest stamp from another thread.
        return Volatile.Read(ref appliedVersion);
    }

    public ActiveSession? ActiveSession { get => activeSession; }

    public IReadOnlyList<string> GetSupportedModes()
    {
        return supportedModes;
    }

    internal TimeSpan GetReconnectDelay()
    {
        return reconnectDelay;
    }

    internal void SetReconnectDelay(TimeSpan value)
    {
        reconnectDelay = value;
    }

    public void Start()
    {
        lock (connectionLock)
        {
            // The ??= under the lock means repeated calls share one background loop instead of
            // starting a second one.
            connectTask ??= Task.Run(RunInBackground);
        }
    }

    public Task<LoginResult> SignInAsync(
        string account,
        string password,
        CancellationToken cancellationToken = default)
    {
        return RequestAsync<LoginResult>(
            StringResources.CachedString683(),
            new ConnectPayload { Account = account, Password = password },
            cancellationToken);
    }

    public Task<AuthResult> SignInAsGuestAsync(CancellationToken cancellationToken = default)
    {
        return RequestAsync<AuthResult>(StringResources.CachedString684(), EmptyPayload.Instance, cancellationToken);
    }

    public async Task<SessionInfo> RefreshSessionAsync(SessionToken session, CancellationToken cancellationToken = default)
    {
        var response = await RequestAsync<ExecuteResponse>(
                StringResources.CachedString685(),
                new CachePayload { Session = session },
                cancellationToken)
            .ConfigureAwait(false);
        return response.Account;
    }

    public async Task EndSessionAsync(SessionToken session, CancellationToken cancellationToken = default)
    {
        await RequestAsync<EmptyPayload>(
                StringResources.CachedString686(),
                new CachePayload { Session = session },
                cancellationToken)
            .ConfigureAwait(false);
    }

    public Task SyncAccountAsync(SessionToken session, string language, CancellationToken cancellationToken = default)
    {
        // Sends the same request name as GetCountriesAsync with Strict not set and discards the
        // returned page list.
        return RequestAsync<PageListResponse>(
            StringResources.CachedString687(),
            new PagePayload { Session = session, Language = language },
            cancellationToken);
    }

    public async Task<IReadOnlyList<Country>> GetCountriesAsync(
        SessionToken session,
        string language,
        CancellationToken cancellationToken = default)
    {
        // A strict request is tried first. If the service rejects it with that code, the request
        // is resent non-strict and every returned item is marked IsRecommended.
        var payload = new PagePayload { Session = session, Language = language, Strict = true };
        try
        {
            var response = await RequestAsync<PageListResponse>(StringResources.CachedString687(), payload, cancellationToken)
                .ConfigureAwait(false);
            return response.Countries;
        }
        catch (IpcException exception) when (exception.Code == StringResources.CachedString653())
        {
            var response = await RequestAsync<PageListResponse>(
                    StringResources.CachedString687(),
                    payload with { Strict = false },
                    cancellationToken)
                .ConfigureAwait(false);
            return response.Countries.Select(country => country with { IsRecommended = true }).ToArray();
        }
    }

    public Task<ProductCatalog> GetCatalogAsync(SessionToken session, string language, CancellationToken cancellationToken = default)
    {
        return RequestAsync<ProductCatalog>(
            StringResources.CachedString688(),
            new QueryPayload { Session = session, Language = language },
            cancellationToken);
    }

    public Task<ClientStatus> GetSnapshotAsync(CancellationToken cancellationToken = default)
    {
        return RequestAsync<ClientStatus>(StringResources.CachedString689(), EmptyPayload.Instance, cancellationToken);
    }

    public Task<ConnectResponse> ConnectAsync(SessionToken session, int serverId, CancellationToken cancellationToken = default)
    {
        // The session's UserId becomes AccountId, and the overload below does the work.
        return ConnectAsync(new ConnectRequest { AccountId = session.UserId, ServerId = serverId }, cancellationToken);
    }

    public async Task<ConnectResponse> ConnectAsync(ConnectRequest payload, CancellationToken cancellationToken = default)
    {
        try
        {
            // The ack's Generation and the version returned with it are combined, so callers can
            // relate the result to snapshot versions.
            var (accepted, version) = await RequestVersionedAsync<AckAccepted>(
                    StringResources.CachedString690(), payload, cancellationToken)
                .ConfigureAwait(false);
            return new ConnectResponse(accepted.Generation, version);
        }
        catch (IpcException exception) when (exception.Code == StringResources.CachedString653() && payload.RequiresMatch)
        {
            throw new IpcException(StringResources.CachedString171());
        }
    }

    public async Task<ConnectResponse> DisconnectAsync(CancellationToken cancellationToken = default)
    {
        var (accepted, version) = await RequestVersionedAsync<AckAccepted>(
                StringResources.CachedString691(), EmptyPayload.Instance, cancellationToken)
            .ConfigureAwait(false);
        return new ConnectResponse(accepted.Generation, version);
    }

    public void CancelConnection()
    {
        IpcConnection? current;
        lock (connectionLock)
        {
            current = connection;
        }

        // The connection is read under the lock but closed outside it. Close cancels the
        // connection's token, which ends the frame read in ReceiveMessagesAsync.
        if (current is not null)
        {
            FailConnection(current, StringResources.CachedString13());
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Cancelling first stops the run loop's connect and backoff delay, so the loop cannot open
        // a new connection after the current one is failed.
        shutdownSource.Cancel();

        IpcConnection? current;
        Task? task;
        lock (connectionLock)
        {
            current = connection;
            task = connectTask;
        }

        if (current is not null)
        {
            FailConnection(current, StringResources.CachedString13());
        }

        // The loop's own exceptions are swallowed here, so disposal always completes.
        if (task is not null)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Example: three failures in a row wait 1, 2 and 4 seconds, and every failure after that waits
    /// 10 seconds.
    /// </summary>
    internal static TimeSpan GetBackoff(int attempt) => attempt switch
    {
        0 => TimeSpan.FromSeconds(1),
        1 => TimeSpan.FromSeconds(2),
        2 => TimeSpan.FromSeconds(4),
        _ => TimeSpan.FromSeconds(10)
    };

    /// <summary>
    /// Each pass connects, waits for the reader, chooses the next state, clears the connection and
    /// backs off; only shutdown or a version mismatch ends the loop.
    /// </summary>
    private async Task RunLoopAsync()
    {
        var cancellation = shutdownSource.Token;
        var attempt = 0;
        while (!cancellation.IsCancellationRequested)
        {
            ClientState nextState;
            try
            {
                var connected = await ConnectAsync(cancellation).ConfigureAwait(false);
                // A successful connect resets the backoff, so the next failure waits 1 second
                // again.
                attempt = 0;
                lock (connectionLock)
                {
                    // Publishing the connection under the lock makes it visible to GetConnection
                    // and CancelConnection.
                    connection = connected;
                }

                SetSupportedModes(connected.GetKnownModes());
                SetState(ClientState.Ready);
                // Blocks until the reader task ends; the close reason stored by Close then decides
                // whether a reconnect is attempted normally.
                await connected.GetReaderTask().ConfigureAwait(false);
                nextState = connected.GetCloseReason() == StringResources.CachedString676()
                    ? ClientState.NotTrusted
                    : ClientState.Reconnecting;
            }
            catch (IpcException exception) when (exception.Code == StringResources.CachedString171())
            {
                ClearConnection();
                SetState(ClientState.VersionMismatch);
                // A version mismatch ends the loop for good, with no backoff or retry.
                return;
            }
            catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
            {
                return;
            }
            catch (IpcException exception)
            {
                var code = exception.Code;
                if (code == StringResources.CachedString675())
                {
                    nextState = ClientState.ServiceMissing;
                }
                else if (code == StringResources.CachedString676())
                {
                    nextState = ClientState.NotTrusted;
                }
                else
                {
                    nextState = ClientState.Reconnecting;
                }
            }
            catch (Exception)
            {
                nextState = ClientState.Reconnecting;
            }

            // Clearing comes before SetState, so callers stop getting the old connection before
            // the new state is reported.
            ClearConnection();
            SetState(nextState);

            try
            {
                await retryDelay.DelayAsync(GetBackoff(attempt), cancellation).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            // attempt is increased only after a full backoff, so it counts consecutive failures
            // since the last successful connect.
            attempt++;
        }
    }

    /// <summary>
    /// The first try passes true to OpenConnectionAsync. If that fails with the same code
    /// GetCountriesAsync treats as unsupported, it is retried once with false.
    /// </summary>
    private async Task<IpcConnection> ConnectAsync(CancellationToken cancellationToken)
    {
        try
        {
            var result = await OpenConnectionAsync(cancellationToken, true).ConfigureAwait(false);
            return result.Item1;
        }
        catch (IpcException exception) when (exception.Code == StringResources.CachedString653())
        {
            // Retried once with false; a second failure of any kind goes to the caller unchanged.
            var result = await OpenConnectionAsync(cancellationToken, false).ConfigureAwait(false);
            return result.Item1;
        }
    }

    private IpcConnection GetConnection()
    {
        lock (connectionLock)
        {
            var current = connection;
            // A connection can be closed but still published until the loop clears it, so IsClosed
            // is checked as well.
            if (current is not null && !current.IsClosed())
            {
                return current;
            }

            // Callers get an error describing the latest chosen state, or the default reason when
            // Describe returns null.
            throw new IpcException(ClientStateMessages.Describe(pendingState) ?? StringResources.CachedString13());
        }
    }

    private async Task ReceiveMessagesAsync(IpcConnection connection)
    {
        try
        {
            while (true)
            {
                // Reads are bounded by MaxPayloadSize and stop when the connection's token is
                // cancelled by Close; a null frame ends the loop.
                var frame = await FrameReader.ReadFrameAsync(connection.GetTransport().Content, FrameReader.MaxPayloadSize, connection.GetToken())
                    .ConfigureAwait(false);
                if (frame is null)
                {
                    return;
                }

                var envelope = JsonCodec.Deserialize(frame);
                if (envelope is SnapshotPush snapshotPush)
                {
                    // Pushes are accepted only after a handshake snapshot has stamped the
                    // connection (lastReceived not 0) and only in strict order. Example: after
                    // sequence 4, only 5 is accepted; a gap or repeat returns, and the finally
                    // block closes the connection.
                    if (connection.GetLastReceived() == 0 || snapshotPush.Sequence != connection.GetReceivedSequence() + 1)
                    {
                        return;
                    }

                    connection.SetReceivedSequence(snapshotPush.Sequence);
                    ApplySnapshotIfCurrent(connection.GetLastReceived(), snapshotPush.Snapshot);
                    continue;
                }

                if (envelope is SessionPush sessionPush)
                {
                    if (connection.GetLastReceived() == 0 || sessionPush.Sequence != connection.GetReceivedSequence() + 1)
                    {
                        return;
                    }

                    connection.SetReceivedSequence(sessionPush.Sequence);
                    ApplyActiveSessionIfCurrent(connection.GetLastReceived(), sessionPush.Session);
                    continue;
                }

                if (envelope is TransferResult response)
                {
                    // The first success response to the recorded request id, while no snapshot is
                    // stamped, carries the handshake manifest. A request id of 0 means none was
                    // recorded, which is why NextRequestId never returns 0.
                    if (connection.GetLastReceived() == 0
                        && connection.GetLastRequestId() != 0
                        && response.Id == connection.GetLastRequestId())
                    {
                        var manifest = ParseResponse(response);
                        if (manifest is not null)
                        {
                            ApplySnapshot(connection, manifest.Snapshot);
                        }
                    }

                    // A response with no matching pending request ends the reader and closes the
                    // connection.
                    if (!connection.TryComplete(response))
                    {
                        return;
                    }
                }
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            // Whatever ends the loop (end of stream, bad order, an exception), the connection is
            // closed, its waiters are failed and its transport is released.
            FailConnection(connection, StringResources.CachedString13());
        }
    }

    private void FailConnection(IpcConnection connection, string reason)
    {
        // Close returns true only the first time, so the transport is disposed once, even if
        // several paths fail the same connection.
        if (connection.Close(reason))
        {
            _ = DisposeConnectionAsync(connection.GetTransport());
        }
    }

    /// <summary>
    /// Run without being awaited, so any disposal error is swallowed here instead of going
    /// unobserved.
    /// </summary>
    private static async Task DisposeConnectionAsync(IStreamHandle transport)
    {
        try
        {
            await transport.DisposeAsync().ConfigureAwait(false);
        }
        catch (Exception)
        {
        }
    }

    private void ClearConnection()
    {
        lock (connectionLock)
        {
            connection = null;
        }
    }

    private int NextRequestId()
    {
        lock (connectionLock)
        {
            // Wraps from int.MaxValue back to 1, so ids stay positive and never equal the 0 that
            // means no request.
            requestId = requestId == int.MaxValue ? 1 : requestId + 1;
            return requestId;
        }
    }

    private void SetState(ClientState value)
    {
        lock (connectionLock)
        {
            pendingState = value;
        }

        // Only an actual change updates state and raises the event, so repeated Reconnecting
        // results after failures notify once.
        Dispatch(() =>
        {
            if (state != value)
            {
                state = value;
                RaisePropertyChanged(StringResources.CachedString15());
            }
        });
    }

    private static Manifest? ParseResponse(TransferResult response)
    {
        // A failed response or one whose result does not parse gives null. No snapshot is applied
        // then, lastReceived stays 0, and any later push closes the connection.
        if (!response.IsSuccess)
        {
            return null;
        }

        try
        {
            return JsonCodec.DeserializeElement<Manifest>(response.Result);
        }
        catch (ParseException)
        {
            return null;
        }
    }

    /// <summary>
    /// The version is taken under connectionLock so that each connection gets a unique, rising
    /// stamp. Example: two handshakes in turn get 1 and 2, and pushes still queued with 1 are then
    /// ignored. The active session is reset because a new snapshot starts a new session view.
    /// </summary>
    private void ApplySnapshot(IpcConnection connection, ClientStatus newSnapshot)
    {
        long version;
        lock (connectionLock)
        {
            version = ++snapshotVersion;
        }

        // Stamped on the reader thread before dispatch, so pushes read right after this already
        // see a non-zero stamp for this connection.
        connection.SetLastReceived(version);
        Dispatch(() =>
        {
            Volatile.Write(ref appliedVersion, version);
            activeSession = null;
            snapshot = newSnapshot;
            RaisePropertyChanged(StringResources.CachedString842());
            RaisePropertyChanged(StringResources.CachedString193());
            RaisePropertyChanged(StringResources.CachedString14());
        });
    }

    private void ApplySnapshotIfCurrent(long expectedVersion, ClientStatus newSnapshot)
    {
        Dispatch(() =>
        {
            // Drops pushes stamped by a superseded handshake, and skips the event when the
            // snapshot equals the current one.
            if (expectedVersion != Volatile.Read(ref appliedVersion) || newSnapshot.Equals(snapshot))
            {
                return;
            }

            snapshot = newSnapshot;
            RaisePropertyChanged(StringResources.CachedString193());
        });
    }

    private void ApplyActiveSessionIfCurrent(long expectedVersion, ActiveSession newSession)
    {
        Dispatch(() =>
        {
            // Same version gate as ApplySnapshotIfCurrent. A session reset to null by a newer
            // handshake is not restored by a push from the older connection.
            if (expectedVersion != Volatile.Read(ref appliedVersion) || newSession.Equals(activeSession))
            {
                return;
            }

            activeSession = newSession;
            RaisePropertyChanged(StringResources.CachedString14());
        });
    }

    private void SetSupportedModes(IReadOnlyList<string> modes)
    {
        Dispatch(() =>
        {
            // A copy is stored so later changes to the caller's list cannot alter supportedModes.
            // The event is raised only when the sequence actually differs.
            if (!supportedModes.SequenceEqual(modes))
            {
                // Stores a copy made with ToArray; the comparison uses SequenceEqual, so order
                // matters.
                supportedModes = modes.ToArray();
                RaisePropertyChanged(StringResources.CachedString588());
            }
        });
    }

    private void RaisePropertyChanged(string propertyName)
    {
        // Reads the field once, so a handler removed concurrently cannot cause a null call;
        // handlers run on the dispatching thread.
        propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private void Dispatch(Action callback)
    {
        if (syncContext is null)
        {
            // Without a context, callbacks from the reader and the run loop could overlap;
            // callbackLock makes them run one at a time, in call order.
            lock (callbackLock)
            {
                callback();
            }
            return;
        }

        // The callback is passed as the state argument, so the static lambda captures nothing.
        syncContext.Post(static state => ((Action)state!).Invoke(), callback);
    }

    private Task RunInBackground()
    {
        return RunLoopAsync();
    }

    /// <summary>
    /// Per-connection state: the transport, a single-permit send gate, the pending request table,
    /// the receive sequence and the snapshot stamp. It stays closed once closed, and its close
    /// reason is what waiting requests see.
    /// </summary>
    private sealed class IpcConnection
    {
        private readonly object stateLock;
        private readonly Dictionary<int, TaskCompletionSource<TransferResult>> pending;
        private readonly CancellationTokenSource cancelSource;
        private bool isClosed;
        private string closeReason;
        private long lastReceived;
        private readonly IStreamHandle transport;
        private readonly SemaphoreSlim sendGate;
        /// <summary>
        /// Starts as a completed task, so waiting on a connection that never had a reader set
        /// returns at once.
        /// </summary>
        private Task readerTask;
        private long receivedSequence;
        private int lastRequestId;
        private IReadOnlyList<string> knownModes;

        public IpcConnection(IStreamHandle transport)
        {
            stateLock = new object();
            pending = new Dictionary<int, TaskCompletionSource<TransferResult>>();
            cancelSource = new CancellationTokenSource();
            closeReason = StringResources.CachedString13();
            // One permit: at most one writer holds the gate at a time.
            sendGate = new SemaphoreSlim(1, 1);
            readerTask = Task.CompletedTask;
            knownModes = [];
            this.transport = transport;
        }

        public IStreamHandle GetTransport()
        {
            return transport;
        }

        public SemaphoreSlim GetSendGate()
        {
            return sendGate;
        }

        public CancellationToken GetToken()
        {
            return cancelSource.Token;
        }

        public Task GetReaderTask()
        {
            return readerTask;
        }

        public void SetReaderTask(Task task)
        {
            readerTask = task;
        }

        public long GetReceivedSequence()
        {
            return receivedSequence;
        }

        public void SetReceivedSequence(long value)
        {
            receivedSequence = value;
        }

        public int GetLastRequestId()
        {
            return lastRequestId;
        }

        public void SetLastRequestId(int value)
        {
            lastRequestId = value;
        }

        public IReadOnlyList<string> GetKnownModes()
        {
            return knownModes;
        }

        public void SetKnownModes(IReadOnlyList<string> modes)
        {
            knownModes = modes;
        }

        public long GetLastReceived()
        {
            return Volatile.Read(ref lastReceived);
        }

        public void SetLastReceived(long value)
        {
            Volatile.Write(ref lastReceived, value);
        }

        public bool IsClosed()
        {
            lock (stateLock)
            {
                return isClosed;
            }
        }

        public string GetCloseReason()
        {
            lock (stateLock)
            {
                return closeReason;
            }
        }

        public Task<TransferResult> RegisterRequest(int id)
        {
            // RunContinuationsAsynchronously keeps a caller's continuation from running inline on
            // the reader thread when TryComplete sets the result.
            var source = new TaskCompletionSource<TransferResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (stateLock)
            {
                if (isClosed)
                {
                    // Registering after Close fails at once with the stored reason instead of
                    // waiting for a reply that cannot come.
                    throw new IpcException(closeReason);
                }

                // Dictionary.Add throws on a duplicate id, so ids must be unique among pending
                // requests.
                pending.Add(id, source);
            }

            return source.Task;
        }

        public void UnregisterRequest(int id)
        {
            lock (stateLock)
            {
                // Removing an id that is not present is a no-op, so this is harmless after
                // TryComplete or Close has already removed it.
                pending.Remove(id);
            }
        }

        public bool TryComplete(TransferResult response)
        {
            TaskCompletionSource<TransferResult>? source;
            lock (stateLock)
            {
                // Removing under the lock and completing outside it lets a response finish exactly
                // one waiter, and an unknown id reports false.
                if (!pending.Remove(response.Id, out source))
                {
                    return false;
                }
            }

            source.TrySetResult(response);
            return true;
        }

        public bool Close(string reason)
        {
            List<TaskCompletionSource<TransferResult>> waiters;
            lock (stateLock)
            {
                // A second Close changes nothing, and the first close reason is kept.
                if (isClosed)
                {
                    return false;
                }

                isClosed = true;
                closeReason = reason;
                // Waiters are copied and cleared under the lock but faulted outside it, so their
                // continuations never run while stateLock is held.
                waiters = new List<TaskCompletionSource<TransferResult>>(pending.Values);
                pending.Clear();
            }

            // Cancelling the token ends any read blocked in ReceiveMessagesAsync for this
            // connection.
            cancelSource.Cancel();
            foreach (var waiter in waiters)
            {
                waiter.TrySetException(new IpcException(reason));
            }

            return true;
        }
    }
}
