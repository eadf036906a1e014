using App.Metadata;
using RenleLor.Core.Services;
using RenleLor.Core.ViewModels;
using Xunit;

namespace RenleLor.Tests;

public class TrayTests
{
    [Fact]
    public async Task Tray_FollowsTheConnectionAndRunsItsMenu()
    {
        await using var app = await ShellHarness.StartAsync();
        await app.SignedInAsync("tia");
        var tray = app.Shell.Tray;
        var changed = new List<string?>();
        // Property changes may be raised off the test thread, so adding and the later Contains
        // check both take the lock.
        tray.PropertyChanged += (_, e) => { lock (changed) changed.Add(e.PropertyName); };
        int shown = 0;
        tray.WindowRequested += (_, _) => shown++;
        Assert.Equal(TrayIconState.Disconnected, tray.GetTrayState());
        Assert.Contains(tray.GetMenuStatus(), item => item.Action == TrayAction.Connect);

        // With no location chosen, connecting opens the location choice.
        await tray.ExecuteTrayActionAsync(TrayAction.Connect, 0);
        Assert.Equal(PageKind.Locations, app.Shell.CurrentPage);
        app.Choose(301, "us", "New York");
        await tray.ExecuteTrayActionAsync(TrayAction.Connect, 0);
        await LinkHarness.WaitUntil(() => tray.GetTrayState() == TrayIconState.Connected);
        lock (changed) Assert.Contains(nameof(TrayViewModel.GetTrayState), changed);
        Assert.Contains(tray.GetMenuStatus(), item => item.Action == TrayAction.Disconnect);
        Assert.Contains(app.Shell.MainViewModel.FooterText!, tray.GetTrayToolTip());

        await tray.ExecuteTrayActionAsync(TrayAction.Disconnect, 0);
        await LinkHarness.WaitUntil(() => tray.GetTrayState() == TrayIconState.Disconnected);
        await app.Shell.Tunnel.ConnectAsync(302);
        // Two recents by now: 301 from the menu connect, then 302.
        await LinkHarness.WaitUntil(() => app.Shell.Session.State.RecentConnections.Count == 2);
        await tray.ExecuteTrayActionAsync(TrayAction.Disconnect, 0);
        await LinkHarness.WaitUntil(() => tray.GetTrayState() == TrayIconState.Disconnected);

        // Recents are newest first, [302, 301]. Index 1 is 301, the location still chosen, and
        // ConnectLine 1 connects to it.
        Assert.Equal(2, tray.GetMenuServers().Count);
        Assert.Equal(1, tray.GetSelectedServerIndex());
        await tray.ExecuteTrayActionAsync(TrayAction.ConnectLine, 1);
        await LinkHarness.WaitUntil(() => app.Client.CurrentSnapshot.Line == 301 && tray.GetTrayState() == TrayIconState.Connected);

        await tray.ExecuteTrayActionAsync(TrayAction.Settings, 0);
        Assert.Equal(PageKind.Settings, app.Shell.CurrentPage);
        await tray.ExecuteTrayActionAsync(TrayAction.Exit, 0);
        Assert.Equal(1, app.Exit.Calls);
        Assert.Equal(2, shown);
    }

    [Fact]
    public async Task Tray_ShowsConnectingWhileTheTunnelStartsAndCancelStopsIt()
    {
        // A 30-second connect holds the tunnel in Connecting long enough to see it and cancel it.
        await using var app = await ShellHarness.StartAsync(service => service.ConnectDuration = TimeSpan.FromSeconds(30));
        await app.SignedInAsync("ugo");
        var tray = app.Shell.Tray;
        app.Choose(101, "de", "Frankfurt");

        await tray.ExecuteTrayActionAsync(TrayAction.Connect, 0);
        await LinkHarness.WaitUntil(() => tray.GetTrayState() == TrayIconState.Connecting);
        Assert.Contains(tray.GetMenuStatus(), item => item.Action == TrayAction.Cancel);

        await tray.ExecuteTrayActionAsync(TrayAction.Cancel, 0);
        await LinkHarness.WaitUntil(() => tray.GetTrayState() == TrayIconState.Disconnected);
        // After a cancel, the service rests in the same state the tunnel tests call Idle.
        Assert.Equal(StringResources.CachedString17(), app.Service.Status.State);
    }
}
