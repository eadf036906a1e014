// Stand-in for the RenleLor Windows service, which runs as LocalSystem, answers the client over a
// named pipe and drives the VPN tunnel. It serves the client's protocol over any duplex stream:
// frames through FrameReader, envelopes as JsonCodec reads them, the core's wire models. State is
// real: accounts with passwords, guest accounts, sessions with an expiry, the catalog and a tunnel
// state machine. No account is ever paid unless a test calls MarkPaid.
using System.Buffers;
using System.Security.Cryptography;
using System.Text.Json;
using App.Metadata;
using App.Models;
using App.Serialization;

namespace ServiceStandIn;

public sealed class StandInService
{
    private readonly object gate = new();
    private readonly StandInCatalog catalog;
    private readonly TimeProvider clock;
    private readonly Dictionary<long, Account> accounts = new();
    private readonly Dictionary<string, Session> sessions = new(StringComparer.Ordinal);
    private readonly List<Connection> connections = new();
    private readonly List<(Connection, int, Tunnel)> held = new();
    private long nextAccountId = 1000;
    private long generation;
    private ClientStatus status = ClientStatus.Default;
    private Tunnel? tunnel;

    public StandInService(StandInCatalog? catalog = null, TimeProvider? clock = null)
    {
        this.catalog = catalog ?? StandInCatalog.Load();
        this.clock = clock ?? TimeProvider.System;
    }

    /// <summary>The protocol modes the service offers in its hello reply; the last mode is left out.</summary>
    public IReadOnlyList<string> OfferedModes { get; set; } = OptionLists.Modes[..^1];

    /// <summary>False makes the service answer a hello that asks for modes, and a strict region request, as unsupported.</summary>
    public bool SupportsModes { get; set; } = true;

    public bool SupportsStrictRegions { get; set; } = true;

    public int ProtocolVersion { get; set; } = IpcClient.ProtocolVersion;

    public TimeSpan SessionLifetime { get; set; } = TimeSpan.FromDays(1);

    /// <summary>How long the tunnel stays in its starting states before it is connected.</summary>
    public TimeSpan ConnectDuration { get; set; } = TimeSpan.Zero;

    /// <summary>How often a connected tunnel pushes its rising counters; infinite turns the pushes off.</summary>
    public TimeSpan CounterInterval { get; set; } = TimeSpan.FromSeconds(1);

    /// <summary>While set, connect replies are held back, as by a slow service, until ReleaseConnectReplies.</summary>
    public bool HoldConnectReplies { get; set; }

    public void ReleaseConnectReplies()
    {
        lock (gate)
        {
            HoldConnectReplies = false;
            foreach (var (connection, id, started) in held)
            {
                Send(connection, Response(id, new GenerationRequest { Generation = started.Generation }));
                if (ReferenceEquals(tunnel, started))
                {
                    StartTunnel(started);
                }
            }

            held.Clear();
        }
    }

    /// <summary>While set, account and catalog requests fail with this code, as when the service cannot reach its servers.</summary>
    public string? OutageCode { get; set; }

    /// <summary>The connect request the running tunnel was started with.</summary>
    public ConfigRecord? TunnelRequest
    {
        get { lock (gate) return tunnel?.Request; }
    }

    public ClientStatus Status
    {
        get { lock (gate) return status; }
    }

    public long AddAccount(string name, string password)
    {
        lock (gate)
        {
            var account = new Account(++nextAccountId, name, password);
            accounts.Add(account.Id, account);
            return account.Id;
        }
    }

    public bool IsPaid(long accountId)
    {
        lock (gate) return accounts[accountId].PaidUntil > Now;
    }

    /// <summary>Only a test marks an account paid, as a completed purchase would.</summary>
    public void MarkPaid(long accountId, TimeSpan period)
    {
        lock (gate) accounts[accountId].PaidUntil = Now + (long)period.TotalSeconds;
    }

    /// <summary>Ends the account's paid time; a tunnel it holds stops with the expiry code.</summary>
    public void ExpireAccount(long accountId)
    {
        lock (gate)
        {
            accounts[accountId].PaidUntil = Now - 1;
            if (tunnel is not null && tunnel.AccountId == accountId)
            {
                StopTunnel(StringResources.CachedString18());
            }
        }
    }

    /// <summary>Forgets the account's sessions, as after a restart of the service's account store.</summary>
    public void EndSessions(long accountId)
    {
        lock (gate)
        {
            foreach (var token in sessions.Where(pair => pair.Value.AccountId == accountId).Select(pair => pair.Key).ToArray())
            {
                sessions.Remove(token);
            }
        }
    }

    /// <summary>The tunnel is lost: it recovers first, then stops with the error.</summary>
    public void DropTunnel(string error)
    {
        lock (gate)
        {
            if (tunnel is null)
            {
                return;
            }

            SetStatus(StringResources.CachedString112(), tunnel.Generation, tunnel.ServerId, status.Since, string.Empty);
            StopTunnel(error);
        }
    }

    /// <summary>Pushes the traffic counters of a connected tunnel, which rise with every push.</summary>
    public void PushCounters()
    {
        lock (gate)
        {
            if (tunnel is null || status.State != StringResources.CachedString8())
            {
                return;
            }

            tunnel.Received += 4096;
            tunnel.Sent += 1024;
            Broadcast(StringResources.CachedString647(), new ActiveSession { Generation = tunnel.Generation, BytesReceived = tunnel.Received, BytesSent = tunnel.Sent });
        }
    }

    /// <summary>Makes the next push on every connection skip a sequence number.</summary>
    public void SkipPushSequence()
    {
        lock (gate)
        {
            foreach (var connection in connections)
            {
                connection.Sequence++;
            }
        }
    }

    public void CloseConnections()
    {
        lock (gate)
        {
            foreach (var connection in connections)
            {
                connection.Stream.Dispose();
            }
        }
    }

    /// <summary>Serves one client until its stream ends or breaks.</summary>
    public async Task ServeAsync(Stream stream, CancellationToken cancellationToken = default)
    {
        var connection = new Connection(stream);
        lock (gate) connections.Add(connection);
        try
        {
            while (await FrameReader.ReadFrameAsync(stream, FrameReader.MaxPayloadSize, cancellationToken).ConfigureAwait(false) is { } frame)
            {
                Handle(connection, frame);
            }
        }
        catch (Exception exception) when (exception is IOException or ObjectDisposedException or OperationCanceledException or InvalidDataException)
        {
        }
        finally
        {
            lock (gate) connections.Remove(connection);
            await stream.DisposeAsync().ConfigureAwait(false);
        }
    }

    private long Now => clock.GetUtcNow().ToUnixTimeSeconds();

    private void Handle(Connection connection, byte[] frame)
    {
        int id = 0;
        try
        {
            using var document = JsonDocument.Parse(frame);
            var root = document.RootElement;
            id = root.GetProperty(StringResources.CachedString379()).GetInt32();
            string type = root.GetProperty(StringResources.CachedString633()).GetString()!;
            var payload = root.GetProperty(StringResources.CachedString634());
            lock (gate)
            {
                if (type != StringResources.CachedString682() && !connection.HelloDone)
                {
                    throw new IpcException(StringResources.CachedString655());
                }

                object reply = Dispatch(connection, type, payload);
                if (type == StringResources.CachedString690() && HoldConnectReplies)
                {
                    held.Add((connection, id, tunnel!));
                    return;
                }

                Send(connection, Response(id, reply));
                if (type == StringResources.CachedString682())
                {
                    connection.HelloDone = true;
                }
                else if (type == StringResources.CachedString690())
                {
                    StartTunnel(tunnel!);
                }
                else if (type == StringResources.CachedString691() && reply is GenerationRequest stopped)
                {
                    SetStatus(StringResources.CachedString12(), stopped.Generation, status.Line, status.Since, string.Empty);
                    SetStatus(StringResources.CachedString17(), stopped.Generation, 0, 0, string.Empty);
                }
            }
        }
        catch (Exception exception)
        {
            // No exception filter here: a Release build left gate held when Dispatch threw inside it.
            if (exception is not (IpcException or JsonException or InvalidOperationException or KeyNotFoundException or FormatException))
            {
                throw;
            }

            lock (gate) Send(connection, Failure(id, exception is IpcException failure ? failure.Code : StringResources.CachedString652()));
        }
    }

    private object Dispatch(Connection connection, string type, JsonElement payload)
    {
        if (type == StringResources.CachedString682())
        {
            var hello = Read<TransferRequest>(payload);
            if (hello.ProtocolVersion != ProtocolVersion)
            {
                throw new IpcException(StringResources.CachedString171());
            }

            if (hello.WantProtocolModes && !SupportsModes)
            {
                throw new IpcException(StringResources.CachedString653());
            }

            return new Manifest { Snapshot = status, Modes = hello.WantProtocolModes ? OfferedModes.ToArray() : [] };
        }

        if (OutageCode is { } outage && OperationNames.AllOperations.Take(7).Skip(1).Contains(type))
        {
            throw new IpcException(outage);
        }

        if (type == StringResources.CachedString683())
        {
            var credentials = Read<LoginCredentials>(payload);
            var account = accounts.Values.FirstOrDefault(candidate =>
                (candidate.Name.Length > 0 && string.Equals(candidate.Name, credentials.Account, StringComparison.OrdinalIgnoreCase))
                || candidate.Id.ToString(System.Globalization.CultureInfo.InvariantCulture) == credentials.Account);
            if (account is null || !CryptographicOperations.FixedTimeEquals(System.Text.Encoding.UTF8.GetBytes(account.Password), System.Text.Encoding.UTF8.GetBytes(credentials.Password)))
            {
                throw new IpcException(StringResources.CachedString239());
            }

            return new SessionAccountRequest { Session = OpenSession(account), Account = Describe(account) };
        }

        if (type == StringResources.CachedString684())
        {
            Read<EmptyMessage>(payload);
            var guest = new Account(++nextAccountId, string.Empty, Convert.ToHexString(RandomNumberGenerator.GetBytes(8)));
            accounts.Add(guest.Id, guest);
            return new GuestLoginRequest { Session = OpenSession(guest), Account = Describe(guest), GuestPassword = guest.Password };
        }

        if (type == StringResources.CachedString685())
        {
            return new AccountRequest { Account = Describe(Authorize(Read<ServerResponse>(payload).Session)) };
        }

        if (type == StringResources.CachedString686())
        {
            var session = Read<ServerResponse>(payload).Session;
            Authorize(session);
            sessions.Remove(session.Token);
            return EmptyMessage.Instance;
        }

        if (type == StringResources.CachedString687())
        {
            var request = Read<BatchSummary>(payload);
            Authorize(request.Session);
            if (request.Strict && !SupportsStrictRegions)
            {
                throw new IpcException(StringResources.CachedString653());
            }

            return new CountryListRequest { Countries = catalog.Countries };
        }

        if (type == StringResources.CachedString688())
        {
            Authorize(Read<SessionLanguageRequest>(payload).Session);
            return new ProductCatalog { Products = catalog.Products, PurchaseUrl = catalog.PurchaseUrl };
        }

        if (type == StringResources.CachedString689())
        {
            Read<EmptyMessage>(payload);
            return status;
        }

        if (type == StringResources.CachedString690())
        {
            return Connect(Read<ConfigRecord>(payload));
        }

        if (type == StringResources.CachedString691())
        {
            Read<EmptyMessage>(payload);
            if (tunnel is null)
            {
                throw new IpcException(StringResources.CachedString170());
            }

            tunnel = null;
            return new GenerationRequest { Generation = ++generation };
        }

        throw new IpcException(StringResources.CachedString653());
    }

    private GenerationRequest Connect(ConfigRecord request)
    {
        var account = accounts.GetValueOrDefault(request.AccountId);
        if (account is null || !sessions.Values.Any(session => session.AccountId == account.Id && session.ExpiresAt > Now))
        {
            throw new IpcException(StringResources.CachedString241());
        }

        var line = catalog.FindLine(request.ServerId) ?? throw new IpcException(StringResources.CachedString143());
        if (line.Level == PlanTiers.AllTiers[1] && account.PaidUntil <= Now)
        {
            throw new IpcException(StringResources.CachedString144());
        }

        tunnel = new Tunnel(++generation, account.Id, line.Id, request);
        return new GenerationRequest { Generation = tunnel.Generation };
    }

    /// <summary>
    /// The starting states are pushed at once; the connected state after ConnectDuration. A mode the
    /// service does not offer stops the tunnel while it starts.
    /// </summary>
    private void StartTunnel(Tunnel started)
    {
        SetStatus(StringResources.CachedString9(), started.Generation, started.ServerId, 0, string.Empty);
        SetStatus(StringResources.CachedString10(), started.Generation, started.ServerId, 0, string.Empty);
        SetStatus(StringResources.CachedString11(), started.Generation, started.ServerId, 0, string.Empty);
        if (started.Request.Protocol is { } mode && !OfferedModes.Contains(mode))
        {
            StopTunnel(StringResources.CachedString168());
            return;
        }

        if (ConnectDuration <= TimeSpan.Zero)
        {
            SetConnected(started);
            return;
        }

        _ = Task.Delay(ConnectDuration).ContinueWith(_ =>
        {
            lock (gate)
            {
                if (ReferenceEquals(tunnel, started))
                {
                    SetConnected(started);
                }
            }
        }, TaskScheduler.Default);
    }

    private void SetConnected(Tunnel started)
    {
        string protocol = started.Request.Protocol is { } mode && OptionLists.ProtocolNames.Contains(mode) ? mode : OptionLists.ProtocolNames[1];
        status = status with { Protocol = protocol };
        SetStatus(StringResources.CachedString8(), started.Generation, started.ServerId, Now, string.Empty);
        if (CounterInterval != Timeout.InfiniteTimeSpan)
        {
            _ = CountAsync(started, CounterInterval);
        }
    }

    private async Task CountAsync(Tunnel counted, TimeSpan interval)
    {
        while (true)
        {
            await Task.Delay(interval).ConfigureAwait(false);
            lock (gate)
            {
                if (!ReferenceEquals(tunnel, counted))
                {
                    return;
                }
            }

            PushCounters();
        }
    }

    private void StopTunnel(string error)
    {
        var stopped = tunnel!;
        tunnel = null;
        SetStatus(StringResources.CachedString17(), stopped.Generation, 0, 0, error);
    }

    private void SetStatus(string state, long stamp, int line, long since, string error)
    {
        status = new ClientStatus
        {
            State = state,
            Generation = stamp,
            Line = line,
            Protocol = state == StringResources.CachedString17() ? StringResources.CachedString23() : status.Protocol,
            Since = since,
            Error = error,
        };
        Broadcast(StringResources.CachedString200(), status);
    }

    private SessionToken OpenSession(Account account)
    {
        var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(24));
        sessions[token] = new Session(account.Id, Now + (long)SessionLifetime.TotalSeconds);
        return new SessionToken { UserId = account.Id, Token = token };
    }

    private Account Authorize(SessionToken token)
    {
        if (!sessions.TryGetValue(token.Token, out var session) || session.AccountId != token.UserId || session.ExpiresAt <= Now)
        {
            throw new IpcException(StringResources.CachedString241());
        }

        return accounts[session.AccountId];
    }

    private SessionInfo Describe(Account account) => new()
    {
        UserId = account.Id,
        Email = account.Name.Contains('@') ? account.Name : string.Empty,
        UserStatus = account.PaidUntil > Now ? AccountStatuses.AllStatuses[0] : account.PaidUntil == 0 ? AccountStatuses.AllStatuses[2] : AccountStatuses.AllStatuses[1],
        ExpiresAt = Math.Max(0, account.PaidUntil),
        GiftMinutes = 0,
        FormatVersion = "2.0",
    };

    private static T Read<T>(JsonElement payload) => JsonSerializer.Deserialize<T>(payload, JsonCodec.Options) ?? throw new JsonException();

    private void Broadcast(string type, object payload)
    {
        foreach (var connection in connections.Where(connection => connection.HelloDone))
        {
            long sequence = ++connection.Sequence;
            Send(connection, Write(writer =>
            {
                writer.WriteString(StringResources.CachedString635(), type);
                writer.WriteNumber(StringResources.CachedString646(), sequence);
                writer.WritePropertyName(StringResources.CachedString463());
                JsonSerializer.Serialize(writer, payload, payload.GetType(), JsonCodec.Options);
            }));
        }
    }

    private static byte[] Response(int id, object payload) => Write(writer =>
    {
        writer.WriteNumber(StringResources.CachedString379(), id);
        writer.WriteBoolean(StringResources.CachedString648(), true);
        writer.WritePropertyName(StringResources.CachedString649());
        JsonSerializer.Serialize(writer, payload, payload.GetType(), JsonCodec.Options);
    });

    private static byte[] Failure(int id, string code) => Write(writer =>
    {
        writer.WriteNumber(StringResources.CachedString379(), id);
        writer.WriteBoolean(StringResources.CachedString648(), false);
        writer.WriteStartObject(StringResources.CachedString628());
        writer.WriteString(StringResources.CachedString404(), code);
        writer.WriteString(StringResources.CachedString650(), code);
        writer.WriteEndObject();
    });

    private static byte[] Write(Action<Utf8JsonWriter> body)
    {
        var buffer = new ArrayBufferWriter<byte>();
        using (var writer = new Utf8JsonWriter(buffer))
        {
            writer.WriteStartObject();
            body(writer);
            writer.WriteEndObject();
        }

        return buffer.WrittenSpan.ToArray();
    }

    /// <summary>Frames are written in the order they are made: each connection has one writer queue.</summary>
    private static void Send(Connection connection, byte[] frame)
    {
        connection.Writes = connection.Writes.ContinueWith(
            _ => FrameReader.WriteFrameAsync(connection.Stream, frame, FrameReader.MaxPayloadSize, CancellationToken.None),
            TaskScheduler.Default).Unwrap();
    }

    private sealed class Connection(Stream stream)
    {
        public Stream Stream { get; } = stream;

        public bool HelloDone { get; set; }

        public long Sequence { get; set; }

        public Task Writes { get; set; } = Task.CompletedTask;
    }

    private sealed record Account(long Id, string Name, string Password)
    {
        public long PaidUntil { get; set; }
    }

    private sealed record Session(long AccountId, long ExpiresAt);

    private sealed record Tunnel(long Generation, long AccountId, int ServerId, ConfigRecord Request)
    {
        public long Received { get; set; }

        public long Sent { get; set; }
    }
}
