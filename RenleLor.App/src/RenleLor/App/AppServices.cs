using Accounts;
using Microsoft.UI.Dispatching;

namespace RenleLor.App;

/// <summary>
/// Holds the per-user mutex that lets one copy of the app run per Windows user. A copy that is
/// closing is waited for up to the timeout.
/// </summary>
internal static class SingleInstanceGate
{
    public static async Task<Mutex> AcquireAsync(string name, TimeSpan timeout, CancellationToken cancellationToken)
    {
        var mutex = new Mutex(true, name, out bool createdNew);
        if (createdNew)
        {
            return mutex;
        }

        // The wait runs off the UI thread; the mutex stays owned by that thread until the process
        // ends, which is how long the app holds it.
        bool acquired;
        try
        {
            acquired = await Task.Run(() => mutex.WaitOne(timeout), cancellationToken);
        }
        catch (AbandonedMutexException)
        {
            acquired = true;
        }

        if (!acquired)
        {
            mutex.Dispose();
            throw new TimeoutException(name);
        }

        return mutex;
    }
}

/// <summary>Marks the start of shutdown, so that late work can tell the app is closing.</summary>
internal static class Diagnostics
{
    public static DateTimeOffset? ShutdownStartedAt { get; private set; }

    public static void MarkShutdown() => ShutdownStartedAt ??= DateTimeOffset.UtcNow;
}

/// <summary>
/// Coalesces tray icon updates: any number of requests between two dispatcher turns give one
/// update, run on the UI thread.
/// </summary>
internal sealed class TrayIconController(DispatcherQueue dispatcher, Action update)
{
    private int pending;

    public void ScheduleUpdate()
    {
        if (Interlocked.Exchange(ref pending, 1) == 0)
        {
            dispatcher.TryEnqueue(() =>
            {
                Interlocked.Exchange(ref pending, 0);
                update();
            });
        }
    }
}

/// <summary>
/// The stop steps of shutdown for the services the app runs: the tunnel (a disconnect bounded by
/// the grace time, which needs the link open) and the service connection (the link closes; the
/// app leaves that field null and closes the link through the service host's stop instead).
/// </summary>
internal static class ServiceStops
{
    private static readonly TimeSpan Grace = TimeSpan.FromMilliseconds(1500);

    public static Task StopAsync(this TunnelController tunnel) => tunnel.DisconnectWithTimeoutAsync(Grace);

    public static Task StopAsync(this global::App.Models.IpcClient client)
    {
        client.CancelConnection();
        return Task.CompletedTask;
    }
}

/// <summary>
/// The app runs no route or proxy service of its own: these types only give the shutdown's stop
/// steps their shape, and their fields stay null, which counts as stopped.
/// </summary>
internal abstract class RouteService
{
    public abstract Task StopAsync();
}

/// <inheritdoc cref="RouteService"/>
internal abstract class ProxyService
{
    public abstract Task StopAsync();
}
