// Stand-in for the Windows side of the service link: the named pipe the service listens on and
// the checks PipeServiceClient makes through CreateFile, GetSecurityInfo,
// GetNamedPipeServerSessionId/ProcessId and the service manager. The host listens on a Unix domain
// socket; the opener connects to it and reports the server's real process id and owner, read from
// the socket's peer credentials.
using System.Net.Sockets;
using System.Runtime.InteropServices;
using App.Metadata;
using App.Serialization;

namespace ServiceStandIn;

/// <summary>
/// Hosts a StandInService on a socket, as the service process hosts its pipe. The account it runs
/// under stands for LocalSystem.
/// </summary>
public sealed class StandInHost : IAsyncDisposable
{
    private readonly StandInService service;
    private readonly CancellationTokenSource stopping = new();
    private Socket? listener;
    private Task accepting = Task.CompletedTask;

    public StandInHost(StandInService service, string? socketPath = null)
    {
        this.service = service;
        SocketPath = socketPath ?? Path.Combine(Path.GetTempPath(), "renlelor-" + Guid.NewGuid().ToString("N") + ".sock");
    }

    public string SocketPath { get; }

    /// <summary>The service's process id as the service manager reports it: 0 while stopped.</summary>
    public uint ProcessId => listener is null ? 0 : (uint)Environment.ProcessId;

    /// <summary>The Windows session the service runs in; services run in session 0.</summary>
    public uint SessionId { get; set; }

    /// <summary>The account the service runs as, standing for LocalSystem.</summary>
    public uint SystemAccount { get; } = geteuid();

    public void Start()
    {
        var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        socket.Bind(new UnixDomainSocketEndPoint(SocketPath));
        socket.Listen(16);
        listener = socket;
        accepting = AcceptAsync(socket);
    }

    public async ValueTask DisposeAsync()
    {
        var socket = listener;
        listener = null;
        stopping.Cancel();
        socket?.Dispose();
        service.CloseConnections();
        try
        {
            await accepting.ConfigureAwait(false);
        }
        catch (Exception)
        {
        }

        File.Delete(SocketPath);
    }

    private async Task AcceptAsync(Socket socket)
    {
        while (!stopping.IsCancellationRequested)
        {
            var client = await socket.AcceptAsync(stopping.Token).ConfigureAwait(false);
            _ = service.ServeAsync(new NetworkStream(client, true), stopping.Token);
        }
    }

    [DllImport("libc")]
    private static extern uint geteuid();
}

/// <summary>
/// Opens the client's end of the link, in the role PipeServiceClient has on Windows. A stopped or
/// missing service is reported with the code for a missing service. ReportedOwner makes the
/// opener report another owner for the server, as for a pipe some other account created.
/// </summary>
public sealed class StandInPipeOpener(StandInHost host) : IStreamOpener
{
    public uint? ReportedOwner { get; init; }

    public async Task<IStreamHandle> OpenAsync(CancellationToken cancellationToken)
    {
        uint serviceProcess = host.ProcessId;
        if (serviceProcess == 0)
        {
            throw new IpcException(StringResources.CachedString675());
        }

        var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        try
        {
            await socket.ConnectAsync(new UnixDomainSocketEndPoint(host.SocketPath), cancellationToken).ConfigureAwait(false);
        }
        catch (SocketException)
        {
            socket.Dispose();
            throw new IpcException(StringResources.CachedString675());
        }

        return new Handle(new NetworkStream(socket, true), new PeerServerInfo(socket, serviceProcess, host, ReportedOwner));
    }

    private sealed class Handle(Stream content, IStreamCounters serverInfo) : IStreamHandle
    {
        public Stream Content => content;

        public IStreamCounters ServerInfo => serverInfo;

        public ValueTask DisposeAsync() => content.DisposeAsync();
    }

    /// <summary>The same checks as PipeServerInfo, read from the socket's peer credentials.</summary>
    private sealed class PeerServerInfo(Socket socket, uint serviceProcess, StandInHost host, uint? reportedOwner) : IStreamCounters
    {
        public uint ServiceProcessId => serviceProcess;

        public bool IsOwnedBySystem() => (reportedOwner ?? Peer().Uid) == host.SystemAccount;

        public uint GetServerSessionId() => host.SessionId;

        public uint GetServerProcessId() => Peer().Pid;

        public uint GetRunningServiceProcessId() => host.ProcessId;

        /// <summary>SO_PEERCRED: the process id, user id and group id of the server end.</summary>
        private (uint Pid, uint Uid) Peer()
        {
            Span<byte> credentials = stackalloc byte[12];
            socket.GetRawSocketOption(1, 17, credentials);
            return (BitConverter.ToUInt32(credentials[..4]), BitConverter.ToUInt32(credentials[4..8]));
        }
    }
}
