using System.ComponentModel;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using App.Metadata;
using App.Serialization;
using Microsoft.Win32.SafeHandles;

namespace App.Models;

/// <summary>
/// Opens a connection to the local service's named pipe and records the running service's
/// process so that the server at the other end can be verified.
/// </summary>
public sealed class PipeServiceClient : IStreamOpener
{
    /// <summary>Full path of the service's named pipe.</summary>
    public const string PipeName = @"\\.\pipe\RenleLor.Service";

    /// <summary>Name of the service registered with the service control manager.</summary>
    public const string ServiceName = "RenleLorService";

    /// <summary>Generic read and write access to the pipe, without the right to create pipe instances.</summary>
    public const uint PipeDesiredAccess = 1180059;

    /// <summary>Maximum time to wait while every instance of the service pipe is busy.</summary>
    private const int ConnectTimeoutMilliseconds = 2000;

    private const int ErrorFileNotFound = 2;

    private const int ErrorAccessDenied = 5;

    private const int ErrorPipeBusy = 231;

    /// <summary>Opens the service pipe on a worker thread.</summary>
    /// <exception cref="IpcException">
    /// Thrown when the service is not running or the pipe is missing, or when access to the pipe is denied.
    /// </exception>
    public Task<IStreamHandle> OpenAsync(CancellationToken cancellationToken)
    {
        // A token cancelled before the task starts cancels it without running Connect.
        return Task.Run(() => Connect(cancellationToken), cancellationToken);
    }

    private static IStreamHandle Connect(CancellationToken cancellationToken)
    {
        uint serviceProcessId;

        try
        {
            // The service's process id is taken before the pipe is opened and is later compared
            // with the pipe server's process id.
            serviceProcessId = PipeServerInfo.QueryServiceProcessId();
        }
        catch (Win32Exception)
        {
            // A failed service query is reported with the same message as a service that is not
            // running.
            throw new IpcException(StringResources.CachedString675());
        }

        // A service that is missing or not running has no process to bind the connection to.
        if (serviceProcessId == 0)
        {
            throw new IpcException(StringResources.CachedString675());
        }

        SafePipeHandle handle = OpenPipeHandle(cancellationToken);
        // If building the connection throws, the handle is released below; once built, the stream
        // owns it.
        try
        {
            PipeServerInfo serverInfo = new(handle, serviceProcessId);
            NamedPipeClientStream stream = new(PipeDirection.InOut, isAsync: true, isConnected: true, handle);
            return new PipeConnection(stream, serverInfo);
        }
        catch
        {
            handle.Dispose();
            throw;
        }
    }

    private static SafePipeHandle OpenPipeHandle(CancellationToken cancellationToken)
    {
        // TickCount64 is monotonic and 64-bit, so the deadline does not wrap.
        long deadline = Environment.TickCount64 + ConnectTimeoutMilliseconds;
        nint handle;
        int error;

        while (true)
        {
            // Cancellation is checked only between attempts, so a pending wait is not interrupted.
            cancellationToken.ThrowIfCancellationRequested();

            handle = NativeMethods.CreateFile(StringResources.CachedString837(), PipeDesiredAccess, 0, nint.Zero, 3, 0x40110000, nint.Zero);
            if (handle != NativeMethods.InvalidHandleValue)
            {
                return new SafePipeHandle(handle, true);
            }

            // Error codes are captured immediately after each call; the wait call below may overwrite them.
            error = Marshal.GetLastWin32Error();
            switch (error)
            {
                // A missing pipe is reported like a stopped service, and access denied uses the
                // same message as a failed server check.
                case ErrorFileNotFound:
                    throw new IpcException(StringResources.CachedString675());
                case ErrorAccessDenied:
                    throw new IpcException(StringResources.CachedString676());
                // When every instance is busy, wait for one and retry until the deadline.
                case ErrorPipeBusy:
                    break;
                default:
                    throw new Win32Exception(error);
            }

            // Remaining is positive and at most 2000 past this check, so the cast to uint below
            // loses nothing.
            long remaining = deadline - Environment.TickCount64;
            if (remaining <= 0)
            {
                throw new IOException(StringResources.CachedString838());
            }

            // The result is ignored because CreateFile is retried either way, and another client
            // can take a freed instance first.
            NativeMethods.WaitNamedPipe(StringResources.CachedString837(), (uint)remaining);
        }
    }

    // Disposal releases the named pipe stream, which owns the pipe handle.
    private sealed class PipeConnection : IStreamHandle, System.IAsyncDisposable
    {
        private readonly Stream stream;
        private readonly IStreamCounters serverInfo;

        public PipeConnection(NamedPipeClientStream stream, IStreamCounters serverInfo)
        {
            this.stream = stream;
            // The server info shares the stream's handle without owning it, so they work only until
            // the stream is disposed.
            this.serverInfo = serverInfo;
        }

        public Stream Content => this.stream;

        public IStreamCounters ServerInfo => this.serverInfo;

        public ValueTask DisposeAsync()
        {
            return this.Content.DisposeAsync();
        }
    }
}

/// <summary>
/// Win32-backed view of the server end of a connected service pipe and of the running service.
/// </summary>
internal sealed class PipeServerInfo : IStreamCounters
{
    private const int ErrorServiceDoesNotExist = 1060;

    private const uint ServiceRunning = 4;

    private readonly SafePipeHandle pipeHandle;
    private readonly uint serviceProcessId;

    public PipeServerInfo(SafePipeHandle pipeHandle, uint serviceProcessId)
    {
        this.pipeHandle = pipeHandle;
        this.serviceProcessId = serviceProcessId;
    }

    /// <summary>The service's process id recorded when the connection was opened.</summary>
    public uint ServiceProcessId => this.serviceProcessId;

    /// <summary>Reports whether the pipe is owned by the local system account.</summary>
    public bool IsOwnedBySystem()
    {
        // The owner SID points into the returned descriptor, so it is checked before the
        // descriptor is freed.
        uint result = NativeMethods.GetSecurityInfo(this.pipeHandle, 6, 1, out nint ownerSid, nint.Zero, nint.Zero, nint.Zero, out nint securityDescriptor);
        if (result != 0)
        {
            throw new Win32Exception((int)result);
        }

        try
        {
            return ownerSid != nint.Zero && NativeMethods.IsWellKnownSid(ownerSid, 22);
        }
        finally
        {
            // This runs even when the SID check throws.
            NativeMethods.LocalFree(securityDescriptor);
        }
    }

    /// <summary>The session id of the pipe's server process.</summary>
    public uint GetServerSessionId()
    {
        if (!NativeMethods.GetNamedPipeServerSessionId(this.pipeHandle, out uint sessionId))
        {
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        return sessionId;
    }

    /// <summary>The process id of the pipe's server process.</summary>
    public uint GetServerProcessId()
    {
        if (!NativeMethods.GetNamedPipeServerProcessId(this.pipeHandle, out uint processId))
        {
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        return processId;
    }

    public uint GetRunningServiceProcessId()
    {
        // The id is queried afresh, so a service restarted since the connection opened reports an
        // id that differs from ServiceProcessId.
        return QueryServiceProcessId();
    }

    /// <summary>The process id of the running service, or 0 when it is not installed or not running.</summary>
    internal static uint QueryServiceProcessId()
    {
        nint manager = NativeMethods.OpenSCManager(null, null, 1);
        if (manager == nint.Zero)
        {
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        try
        {
            nint service = NativeMethods.OpenService(manager, StringResources.CachedString839(), 4);
            if (service == nint.Zero)
            {
                // A service that is not installed has no process to report.
                int error = Marshal.GetLastWin32Error();
                // A service that is not installed yields 0 like a stopped one, while any other
                // open failure throws.
                if (error == ErrorServiceDoesNotExist)
                {
                    return 0;
                }

                throw new Win32Exception(error);
            }

            try
            {
                if (!NativeMethods.QueryServiceStatusEx(service, 0, out NativeMethods.ServiceStatusProcess status, Marshal.SizeOf<NativeMethods.ServiceStatusProcess>(), out _))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                // Any state other than running, such as start pending, yields 0.
                return status.CurrentState == ServiceRunning ? status.ProcessId : 0;
            }
            finally
            {
                // The service handle is closed before the manager handle.
                NativeMethods.CloseServiceHandle(service);
            }
        }
        finally
        {
            NativeMethods.CloseServiceHandle(manager);
        }
    }
}
