using App.Metadata;
using App.Models;
using RenleLor.Core.Ipc;
using Xunit;

namespace RenleLor.Tests;

public class LinkTests
{
    /// <summary>
    /// Back-off unit. The missing-service test expects delays of 1s, 2s and 4s, then steady at 10s.
    /// </summary>
    private static readonly TimeSpan Second = TimeSpan.FromSeconds(1);

    [Fact]
    public async Task Start_ReachesReadyThenServesRequestsAndAppliesPushes()
    {
        await using var link = new LinkHarness();
        var client = await link.ReadyAsync();

        Assert.Equal(link.Service.OfferedModes, client.SupportedModes);
        Assert.Equal(link.Service.Status, client.CurrentSnapshot);
        long account = link.Service.AddAccount("ann@example.com", "secret");
        var login = await client.SignInAsync("ann@example.com", "secret");
        Assert.Equal(account, login.Session.UserId);

        var reply = await client.ConnectAsync(new ConfigRecord { AccountId = account, ServerId = 101 });
        // The connect reply carries the snapshot version the client holds once the request is
        // answered.
        Assert.Equal(client.Version, reply.SnapshotVersion);
        // The new state comes by push after the reply, so it is waited for rather than asserted at
        // once.
        await LinkHarness.WaitUntil(() => client.CurrentSnapshot.State == StringResources.CachedString8());
        Assert.Equal(101, client.CurrentSnapshot.Line);
        Assert.Equal(reply.Generation, client.CurrentSnapshot.Generation);

        link.Service.PushCounters();
        link.Service.PushCounters();
        // The byte count is only waited for because each push is applied asynchronously. The
        // expected total is what both pushes together leave on the active session.
        await LinkHarness.WaitUntil(() => client.ActiveSession?.BytesReceived == 8192);
    }

    [Fact]
    public async Task Start_AskedForModesByAnOlderServiceRetriesWithoutThem()
    {
        // With modes unsupported, the client drops them and asks again. An empty delay list shows
        // this retry skips the reconnect back-off.
        await using var link = new LinkHarness(service => service.SupportsModes = false);
        var client = await link.ReadyAsync();

        Assert.Empty(client.SupportedModes);
        Assert.Empty(link.Delay.Delays);
    }

    [Fact]
    public async Task Start_ReconnectsWithBackOffAfterTheConnectionDrops()
    {
        await using var link = new LinkHarness();
        var client = await link.ReadyAsync();
        long first = client.Version;

        link.Service.CloseConnections();

        // The version rises on each new connection, so a higher one marks a fresh link rather than
        // the dropped one.
        await LinkHarness.WaitUntil(() => client.State == ClientState.Ready && client.Version > first);
        Assert.Contains(ClientState.Reconnecting, link.States);
        Assert.Equal(Second, link.Delay.Delays[0]);
    }

    [Fact]
    public async Task Start_ClosesTheConnectionOnAPushSequenceGap()
    {
        await using var link = new LinkHarness();
        var client = await link.ReadyAsync();
        long first = client.Version;
        long account = link.Service.AddAccount("bob", "pw");
        await client.SignInAsync("bob", "pw");

        // The next push, caused by the connect below, then arrives with a sequence gap. The client
        // must close and reconnect rather than apply it.
        link.Service.SkipPushSequence();
        await client.ConnectAsync(new ConfigRecord { AccountId = account, ServerId = 301 });

        await LinkHarness.WaitUntil(() => client.State == ClientState.Ready && client.Version > first);
        Assert.Contains(ClientState.Reconnecting, link.States);
        // The reconnect starts from the service's current status, not from the pushes it missed.
        Assert.Equal(link.Service.Status, client.CurrentSnapshot);
    }

    [Fact]
    public async Task Start_StopsRetryingOnAVersionMismatch()
    {
        // One above the client's protocol version, which cannot be retried away.
        await using var link = new LinkHarness(service => service.ProtocolVersion = IpcClient.ProtocolVersion + 1);
        link.Client.Start();

        await LinkHarness.WaitUntil(() => link.Client.State == ClientState.VersionMismatch);
        // Gives the client time to schedule a retry if it were going to. The empty delay list then
        // shows it did not.
        await Task.Delay(100);
        Assert.Empty(link.Delay.Delays);
    }

    [Fact]
    public async Task Start_RefusesAServerOwnedByAnotherAccount()
    {
        await using var link = new LinkHarness(foreignOwner: 1);
        link.Client.Start();

        await LinkHarness.WaitUntil(() => link.Client.State == ClientState.NotTrusted);
        // Ready is never reached, so the owner check runs before the link is usable.
        Assert.DoesNotContain(ClientState.Ready, link.States);
    }

    [Fact]
    public async Task Start_ReportsAMissingServiceAndBacksOff()
    {
        await using var link = new LinkHarness(start: false);
        link.Client.Start();

        // Waits on the delay count, since the state stays ServiceMissing across every attempt.
        await LinkHarness.WaitUntil(() => link.Delay.Delays.Count >= 5);
        Assert.Equal(ClientState.ServiceMissing, link.Client.State);
        Assert.Equal(new[] { Second, 2 * Second, 4 * Second, 10 * Second, 10 * Second }, link.Delay.Delays.Take(5));
    }
}
