using Accounts;
using App.Metadata;
using App.Models;
using RenleLor.Core.Services;
using RenleLor.Core.ViewModels;
using Xunit;

namespace RenleLor.Tests;

public class TunnelTests
{
    private static readonly string Connected = StringResources.CachedString8();
    private static readonly string Idle = StringResources.CachedString17();

    [Fact]
    public async Task Toggle_ConnectsToTheChosenLocationWithTheSavedSettingsThenDisconnects()
    {
        await using var app = await ShellHarness.StartAsync();
        await app.SignedInAsync("ann");
        app.Shell.Settings.Host = "8.8.4.4";
        app.Shell.Settings.Port = "8443";
        app.Shell.Settings.SaveEndpointCommand.Execute(null);
        app.Choose(301, "us", "New York");
        var toggle = app.Shell.MainViewModel.ConnectCommand;

        await toggle.ExecuteAsync(null);
        await app.WaitForStateAsync(Connected);
        await LinkHarness.WaitUntil(() => app.Shell.MainViewModel.IsConnected);

        var request = app.Service.TunnelRequest!;
        Assert.Equal(301, request.ServerId);
        Assert.Equal(app.Shell.Session.Profile!.Id, request.AccountId);
        Assert.Equal("8.8.4.4", request.Sni);
        Assert.Equal(8443, request.Port);
        // The transport is compared after normalising, as ProtocolSettings.Create does with
        // unknown modes.
        Assert.Equal(ProtocolSettings.NormalizeTunnelMode(app.Shell.Session.State.TunnelMode), request.Transport);
        Assert.Equal(301, app.Client.CurrentSnapshot.Line);
        Assert.Equal(301, app.Shell.Session.State.RecentConnections[0].Id);

        await toggle.ExecuteAsync(null);
        await app.WaitForStateAsync(Idle);
        await LinkHarness.WaitUntil(() => !app.Shell.MainViewModel.IsConnected);
    }

    [Fact]
    public async Task Quit_DisconnectsARunningTunnelWhileTheLinkIsOpen()
    {
        await using var app = await ShellHarness.StartAsync();
        await app.SignedInAsync("ari");
        app.Choose(301, "us", "New York");
        await app.Shell.MainViewModel.ConnectCommand.ExecuteAsync(null);
        await app.WaitForStateAsync(Connected);

        // Shutdown runs here while the link is still open. DisposeAsync runs it again later, so a
        // second call must not fail.
        await app.Shell.ShutdownAsync();

        Assert.Equal(Idle, app.Service.Status.State);
    }

    [Fact]
    public async Task Toggle_WhileConnectingCancelsTheConnect()
    {
        await using var app = await ShellHarness.StartAsync(service => service.ConnectDuration = TimeSpan.FromSeconds(30));
        await app.SignedInAsync("bea");
        app.Choose(101, "de", "Frankfurt");
        var toggle = app.Shell.MainViewModel.ConnectCommand;

        await toggle.ExecuteAsync(null);
        // Waits until the snapshot shows a system tunnel name, so the connect is under way.
        // RefreshStatus lets the toggle see Connecting and cancel rather than start another
        // connect.
        await LinkHarness.WaitUntil(() => TunnelController.IsSystemTunnelName(app.Client.CurrentSnapshot.State));
        app.Shell.MainViewModel.RefreshStatus();
        await toggle.ExecuteAsync(null);

        await app.WaitForStateAsync(Idle);
        // After a cancel, the service holds no tunnel request.
        Assert.Null(app.Service.TunnelRequest);
    }

    [Fact]
    public async Task Toggle_WithNoLocationOpensTheLocationChoice()
    {
        await using var app = await ShellHarness.StartAsync();
        await app.SignedInAsync("cal");

        await app.Shell.MainViewModel.ConnectCommand.ExecuteAsync(null);

        Assert.Equal(PageKind.Locations, app.Shell.CurrentPage);
        Assert.Null(app.Service.TunnelRequest);
    }

    [Fact]
    public async Task Connect_ThatTimesOutCancelsThePendingOperationAndShowsItsStatus()
    {
        await using var app = await ShellHarness.StartAsync(service => service.HoldConnectReplies = true);
        await app.SignedInAsync("dan");
        app.Choose(101, "de", "Frankfurt");
        // 200 ms against held replies guarantees the timeout. The version is read first, so a link
        // that came back is told apart from one that never dropped.
        app.Shell.Tunnel.ConnectTimeout = TimeSpan.FromMilliseconds(200);
        long version = app.Client.Version;

        await app.Shell.MainViewModel.ConnectCommand.ExecuteAsync(null);

        Assert.Equal(StringResources.CachedString13(), app.Shell.Tunnel.StatusText);
        // Cancelling drops the link, which then comes back.
        await LinkHarness.WaitUntil(() => app.Client.State == RenleLor.Core.Ipc.ClientState.Ready && app.Client.Version > version);
    }

    [Fact]
    public async Task Recent_KeepsTheLastFiveLocationsNewestFirst()
    {
        await using var app = await ShellHarness.StartAsync();
        await app.SignedInAsync("eli", paid: true);
        // Six lines into a list of five: 101, the oldest, falls out.
        int[] lines = [101, 102, 201, 202, 301, 302];

        foreach (int line in lines)
        {
            await app.Shell.Tunnel.ConnectAsync(line);
            // Each connect must be recorded before the next is issued; otherwise the
            // last-request-wins queue would drop the ones in between.
            await LinkHarness.WaitUntil(() => app.Shell.Session.State.RecentConnections.FirstOrDefault()?.Id == line);
        }

        Assert.Equal(new[] { 302, 301, 202, 201, 102 }, app.Shell.Session.State.RecentConnections.Select(entry => entry.Id));
    }

    [Fact]
    public async Task Status_ShowsTheLineTimeTrafficAndTokenOfTheRunningSession()
    {
        await using var app = await ShellHarness.StartAsync();
        await app.SignedInAsync("fox", paid: true);
        app.Choose(102, "de", "Berlin");
        var main = app.Shell.MainViewModel;
        await main.ConnectCommand.ExecuteAsync(null);
        await app.WaitForStateAsync(Connected);

        // Counters are pushed and the session must arrive before RefreshStatus reads them.
        app.Service.PushCounters();
        await LinkHarness.WaitUntil(() => app.Client.ActiveSession is not null);
        main.RefreshStatus();

        Assert.Equal(LocalizerExtensions.Localize(Core.Localizer.Instance, StringResources.CachedString134()), main.StatusTitle);
        Assert.Equal(MainViewModel.FormatDataSize(4096, System.Globalization.CultureInfo.InvariantCulture), main.GetSessionText);
        Assert.Equal(MainViewModel.FormatDataSize(1024, System.Globalization.CultureInfo.InvariantCulture), main.GetDataText);
        Assert.Equal(MainViewModel.FormatDuration(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - app.Client.CurrentSnapshot.Since), main.GetUploadText);
        Assert.NotNull(main.ServerLabel);
        // A paid account's token is valid, so no renewal hint.
        Assert.False(main.GetIsOnline);
        Assert.Null(main.ErrorMessage);
    }

    [Theory]
    [InlineData(142, ErrorAction.RetryConnect)]
    [InlineData(143, ErrorAction.ChooseLocation)]
    [InlineData(145, ErrorAction.None)]
    public async Task ErrorPanel_ShowsTheTunnelErrorAndItsAction(int code, ErrorAction action)
    {
        // Error strings are fetched by code through reflection, so the inline data can hold plain
        // numbers; an unknown code throws here.
        string error = (string)typeof(StringResources).GetMethod("CachedString" + code)!.Invoke(null, null)!;
        await using var app = await ShellHarness.StartAsync();
        await app.SignedInAsync("gus");
        app.Choose(301, "us", "New York");
        await app.Shell.MainViewModel.ConnectCommand.ExecuteAsync(null);
        await app.WaitForStateAsync(Connected);

        app.Service.DropTunnel(error);
        await app.WaitForStateAsync(Idle);
        var main = app.Shell.MainViewModel;
        main.RefreshStatus();

        Assert.Equal(LocalizerExtensions.LocalizeKey(Core.Localizer.Instance, error), main.ErrorMessage);
        Assert.Equal(action, main.PendingAction);
        // RenewCommand runs the pending action; for ErrorAction.None nothing follows to check.
        await main.RenewCommand.ExecuteAsync(null);
        if (action == ErrorAction.RetryConnect)
        {
            await app.WaitForStateAsync(Connected);
        }
        else if (action == ErrorAction.ChooseLocation)
        {
            Assert.Equal(PageKind.Locations, app.Shell.CurrentPage);
        }
    }

    [Fact]
    public async Task ErrorPanel_OffersConnectionSettingsForAModeTheServiceLacks()
    {
        await using var app = await ShellHarness.StartAsync();
        await app.SignedInAsync("hap");
        app.Choose(301, "us", "New York");
        // A mode the hello listed is chosen, then the service stops offering it.
        app.Shell.Session.Update(state => state with { Mode = StringResources.CachedString164() });
        app.Service.OfferedModes = [StringResources.CachedString163()];

        await app.Shell.MainViewModel.ConnectCommand.ExecuteAsync(null);
        await LinkHarness.WaitUntil(() => app.Client.CurrentSnapshot.Error == StringResources.CachedString168());
        var main = app.Shell.MainViewModel;
        main.RefreshStatus();

        Assert.Equal(ErrorAction.OpenConnectionSettings, main.PendingAction);
        await main.RenewCommand.ExecuteAsync(null);
        Assert.Equal(PageKind.Settings, app.Shell.CurrentPage);
        Assert.Equal(SettingsSection.Connection, app.Shell.Section);
    }

    [Fact]
    public async Task Notices_TellOfConnectDisconnectAndLossWhenSwitchedOn()
    {
        await using var app = await ShellHarness.StartAsync();
        await app.SignedInAsync("ida");
        app.Choose(301, "us", "New York");
        var toggle = app.Shell.MainViewModel.ConnectCommand;

        await toggle.ExecuteAsync(null);
        await app.WaitForStateAsync(Connected);
        await toggle.ExecuteAsync(null);
        await app.WaitForStateAsync(Idle);
        await app.Shell.Tunnel.ConnectAsync(302);
        await app.WaitForStateAsync(Connected);
        app.Service.DropTunnel(StringResources.CachedString142());
        await app.WaitForStateAsync(Idle);

        // A user toggle gives Disconnected, while a drop with an error gives Lost, following the
        // classifier's rules.
        await LinkHarness.WaitUntil(() => app.Notices.Shown.Count == 4);
        Assert.Equal(new[] { NoticeKind.Connected, NoticeKind.Disconnected, NoticeKind.Connected, NoticeKind.Lost }, app.Notices.Shown.Select(notice => notice.Kind));
    }

    [Fact]
    public async Task Notices_StayQuietWhenSwitchedOff()
    {
        await using var app = await ShellHarness.StartAsync();
        await app.SignedInAsync("jon");
        // OptionTwo switched off silences every notice; the delay below gives any stray notice
        // time to arrive.
        app.Shell.Settings.OptionTwo = false;
        app.Choose(301, "us", "New York");

        await app.Shell.MainViewModel.ConnectCommand.ExecuteAsync(null);
        await app.WaitForStateAsync(Connected);
        app.Service.DropTunnel(StringResources.CachedString142());
        await app.WaitForStateAsync(Idle);

        await Task.Delay(100);
        Assert.Empty(app.Notices.Shown);
    }

    [Fact]
    public async Task Expiry_AsksTheExpiryCheckerAndOpensThePlans()
    {
        await using var app = await ShellHarness.StartAsync();
        long id = await app.SignedInAsync("kim", paid: true);
        app.Choose(102, "de", "Berlin");
        // Expired is set before connecting, so when the service expires the account the shell's
        // single query gets true and the plans page opens.
        app.Expiry.Expired = true;
        await app.Shell.MainViewModel.ConnectCommand.ExecuteAsync(null);
        await app.WaitForStateAsync(Connected);

        app.Service.ExpireAccount(id);

        await LinkHarness.WaitUntil(() => app.Shell.CurrentPage == PageKind.Purchase);
        Assert.Equal(1, app.Expiry.Asked);
    }
}
