using Accounts;
using App.Metadata;
using App.Models;
using App.Serialization;
using RenleLor.Core.ViewModels;
using Xunit;

namespace RenleLor.Tests;

public class TunnelRuleTests
{
    private static ClientStatus Status(string state, int line = 0, string error = "") =>
        ClientStatus.Default with { State = state, Line = line, Error = error };

    private static readonly NoticeSnapshot ConnectedTo7 = new(true, true, 7, false);

    [Fact]
    public void Classify_TakesTheFirstStatusAsABaselineOnly()
    {
        // A default snapshot has no baseline. The first status is recorded but announces nothing,
        // so a tunnel already running at start-up raises no notice.
        var (kind, next) = NoticeClassifier.Classify(default, Status(StringResources.CachedString8(), 7), TunnelCommand.None, false);

        Assert.Equal(NoticeKind.None, kind);
        Assert.Equal(ConnectedTo7, next);
    }

    [Fact]
    public void Classify_AnnouncesANewConnectionAndALineChange()
    {
        var idle = new NoticeSnapshot(true, false, 0, false);
        Assert.Equal(NoticeKind.Connected, NoticeClassifier.Classify(idle, Status(StringResources.CachedString8(), 7), TunnelCommand.None, false).Item1);
        // The same state on another line (7 to 9) counts as a new connection; the same line again
        // announces nothing.
        Assert.Equal(NoticeKind.Connected, NoticeClassifier.Classify(ConnectedTo7, Status(StringResources.CachedString8(), 9), TunnelCommand.None, false).Item1);
        Assert.Equal(NoticeKind.None, NoticeClassifier.Classify(ConnectedTo7, Status(StringResources.CachedString8(), 7), TunnelCommand.None, false).Item1);
    }

    [Fact]
    public void Classify_TellsALossOnceAndNotDuringAUserDisconnect()
    {
        // LossShown is set, so the stop that follows a loss is not announced a second time. A
        // later reconnect still announces Connected.
        var (kind, next) = NoticeClassifier.Classify(ConnectedTo7, Status(StringResources.CachedString112(), 7), TunnelCommand.None, false);
        Assert.Equal(NoticeKind.Lost, kind);
        Assert.True(next.LossShown);
        Assert.Equal(NoticeKind.None, NoticeClassifier.Classify(next, Status(StringResources.CachedString17(), 0, StringResources.CachedString142()), TunnelCommand.None, false).Item1);
        // A loss while the user's Disconnect command is pending is not reported.
        Assert.Equal(NoticeKind.None, NoticeClassifier.Classify(ConnectedTo7, Status(StringResources.CachedString112(), 7), TunnelCommand.Disconnect, false).Item1);
        Assert.Equal(NoticeKind.Connected, NoticeClassifier.Classify(next, Status(StringResources.CachedString8(), 7), TunnelCommand.None, false).Item1);
    }

    [Fact]
    public void Classify_AStopIsALossWithAnErrorAndADisconnectOtherwise()
    {
        var stopped = Status(StringResources.CachedString17(), 0, StringResources.CachedString142());
        // A stop with an error and no command is a loss; the same stop during a Disconnect, or a
        // stop with no error, is a plain disconnect.
        Assert.Equal(NoticeKind.Lost, NoticeClassifier.Classify(ConnectedTo7, stopped, TunnelCommand.None, false).Item1);
        Assert.Equal(NoticeKind.Disconnected, NoticeClassifier.Classify(ConnectedTo7, stopped, TunnelCommand.Disconnect, false).Item1);
        Assert.Equal(NoticeKind.Disconnected, NoticeClassifier.Classify(ConnectedTo7, Status(StringResources.CachedString17()), TunnelCommand.None, false).Item1);
    }

    [Fact]
    public void Classify_SuppressedAdvancesWithoutANotice()
    {
        // Suppressed, the snapshot still advances, so the next status is compared with the new
        // state and not the stale one.
        var (kind, next) = NoticeClassifier.Classify(ConnectedTo7, Status(StringResources.CachedString17()), TunnelCommand.None, true);

        Assert.Equal(NoticeKind.None, kind);
        Assert.False(next.IsConnected);
    }

    [Fact]
    public void ProtocolSettings_CreateMapsTheSavedChoicesAndTheEndpoint()
    {
        var state = new AccountState
        {
            Mode = StringResources.CachedString164(),
            Protocol = StringResources.CachedString263(),
            Dns = OptionLists.DnsProviders[1],
            Proxy = OptionLists.Proxies[2],
            TunnelMode = "unknown",
            OptionOne = true,
        };

        // The saved Mode becomes Protocol and the saved Protocol becomes Cipher; OptionOne becomes
        // KillSwitch; the credentials' host and port become Sni and Port.
        var settings = ProtocolSettings.Create(state, new Credentials("9.9.9.9", 443));

        Assert.Equal(StringResources.CachedString164(), settings.Protocol);
        Assert.Equal(StringResources.CachedString263(), settings.Cipher);
        Assert.Equal(OptionLists.DnsProviders[1], settings.DnsServers);
        Assert.Equal(OptionLists.Proxies[2], settings.Obfuscation);
        Assert.Equal(ProtocolSettings.TunnelModes[0], settings.Transport);
        Assert.Equal(("9.9.9.9", 443), (settings.Sni, settings.Port));
        Assert.True(settings.KillSwitch);
        // Equal inputs give equal settings, so Create depends on nothing but its arguments.
        Assert.Equal(settings, ProtocolSettings.Create(state, new Credentials("9.9.9.9", 443)));
    }

    [Fact]
    public void ProtocolSettings_CustomProtocolSendsItsCodeAndTheSecureRegionLocksTheCipher()
    {
        var custom = new AccountState { Protocol = StringResources.CachedString265(), ActivationCode = "ABCD-1234" };
        // With the custom protocol, the activation code is sent as the cipher; null credentials
        // are accepted.
        Assert.Equal("ABCD-1234", ProtocolSettings.Create(custom, null).Cipher);

        var secure = custom with { Mode = StringResources.CachedString172(), Region = StringResources.CachedString151(), SecureProtocol = true };
        // This mode, region and SecureProtocol together force the cipher, overriding the custom
        // code.
        Assert.Equal(StringResources.CachedString163(), ProtocolSettings.Create(secure, null).Cipher);
        // This Dns value maps to an empty server list.
        Assert.Equal(string.Empty, ProtocolSettings.Create(new AccountState { Dns = StringResources.CachedString163() }, null).DnsServers);
    }

    [Fact]
    public async Task Tunnel_ARequestDuringAConnectIsQueuedAndTheLastOneWins()
    {
        // Held replies keep the first connect pending, so later calls arrive mid-connect.
        await using var app = await ShellHarness.StartAsync(service => service.HoldConnectReplies = true);
        await app.SignedInAsync("lou");
        var tunnel = app.Shell.Tunnel;

        var first = tunnel.ConnectAsync(301);
        await LinkHarness.WaitUntil(() => app.Service.TunnelRequest is not null);
        // Calls made during a connect return without reaching the service, which still holds 301.
        await tunnel.ConnectAsync(302);
        await tunnel.ConnectAsync(101);
        Assert.Equal(301, app.Service.TunnelRequest!.ServerId);

        app.Service.ReleaseConnectReplies();
        await first;

        // Once released, only the last queued line (101) is sent; 302 is dropped.
        Assert.Equal(101, app.Service.TunnelRequest!.ServerId);
        await LinkHarness.WaitUntil(() => app.Shell.Session.State.RecentConnections.FirstOrDefault()?.Id == 101);
    }

    [Fact]
    public async Task Tunnel_DropsAReplyThatArrivesAfterAReset()
    {
        await using var app = await ShellHarness.StartAsync(service => service.HoldConnectReplies = true);
        await app.SignedInAsync("max");
        var tunnel = app.Shell.Tunnel;

        var pending = tunnel.ConnectAsync(301);
        await LinkHarness.WaitUntil(() => app.Service.TunnelRequest is not null);
        // A reset between request and reply makes the reply stale.
        tunnel.Restart();
        app.Service.ReleaseConnectReplies();
        await pending;
        await app.WaitForStateAsync(StringResources.CachedString8());

        // The stale reply is not taken as this tunnel's connect, so the line is not recorded.
        await Task.Delay(100);
        Assert.Empty(app.Shell.Session.State.RecentConnections);
    }
}
