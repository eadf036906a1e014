using System.ComponentModel;
using App.Metadata;
using App.Models;
using App.Serialization;
using RenleLor.Core.Ipc;
using ServiceStandIn;

namespace RenleLor.Tests;

/// <summary>
/// The service stand-in on its socket host, and the client built as the app builds it.
/// </summary>
internal sealed class LinkHarness : IAsyncDisposable
{
    private readonly List<ClientState> states = new();

    public LinkHarness(Action<StandInService>? setup = null, bool start = true, uint? foreignOwner = null)
    {
        // The tests push the counters themselves, so the values they expect are exact.
        Service = new StandInService { CounterInterval = Timeout.InfiniteTimeSpan };
        setup?.Invoke(Service);
        Host = new StandInHost(Service);
        if (start)
        {
            Host.Start();
        }

        var opener = new StandInPipeOpener(Host) { ReportedOwner = foreignOwner is null ? null : Host.SystemAccount + foreignOwner };
        // Without a synchronization context the client applies its updates inline, in order.
        var saved = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(null);
        try
        {
            Client = new IpcClient(opener, PipeServiceClient.PipeName, Delay);
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(saved);
        }

        Client.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == StringResources.CachedString15())
            {
                lock (states) states.Add(Client.State);
            }
        };
    }

    public StandInService Service { get; }

    public StandInHost Host { get; }

    public RecordingDelay Delay { get; } = new();

    public IpcClient Client { get; }

    public IReadOnlyList<ClientState> States
    {
        get { lock (states) return states.ToArray(); }
    }

    public async Task<IpcClient> ReadyAsync()
    {
        Client.Start();
        await WaitUntil(() => Client.State == ClientState.Ready);
        return Client;
    }

    public static async Task WaitUntil(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (!condition())
        {
            if (DateTime.UtcNow > deadline)
            {
                throw new TimeoutException("The condition did not hold in time.");
            }

            await Task.Delay(10);
        }
    }

    public async ValueTask DisposeAsync()
    {
        await Client.DisposeAsync();
        await Host.DisposeAsync();
    }
}

/// <summary>
/// Records each back-off the client asks for and waits only a moment instead.
/// </summary>
internal sealed class RecordingDelay : IDelayer
{
    private readonly List<TimeSpan> delays = new();

    public IReadOnlyList<TimeSpan> Delays
    {
        get { lock (delays) return delays.ToArray(); }
    }

    public Task DelayAsync(TimeSpan delay, CancellationToken cancellationToken)
    {
        lock (delays) delays.Add(delay);
        return Task.Delay(5, cancellationToken);
    }
}
