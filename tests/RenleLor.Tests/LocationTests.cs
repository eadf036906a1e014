using Accounts;
using App.Metadata;
using Caching;
using RenleLor.Core.Services;
using Xunit;

namespace RenleLor.Tests;

public class LocationTests
{
    /// <summary>
    /// The cache is read with the same normalized locale the app uses, so a Chinese-variant label
    /// still finds the saved entry.
    /// </summary>
    private static string Locale => CultureCatalog.NormalizeChineseVariant(Core.Localizer.Instance.Label);

    private static async Task<ShellHarness> WithListAsync(string name, string? directory = null, bool paid = false)
    {
        var app = await ShellHarness.StartAsync(directory: directory);
        await app.SignedInAsync(name, paid);
        // The returned harness always shows the loaded list, so tests can read countries without
        // waiting again.
        app.Shell.Reset();
        await LinkHarness.WaitUntil(() => app.Shell.Locations.IsShowingList);
        return app;
    }

    [Fact]
    public async Task List_ComesFromTheServiceGroupedByCountryAndIsCached()
    {
        await using var app = await WithListAsync("ada");
        var locations = app.Shell.Locations;

        Assert.True(locations.IsShowingList);
        // Countries keep the service's order, not alphabetical order.
        Assert.Equal(new[] { "de", "jp", "br", "us" }, locations.GetVisibleCountries().Select(group => group.GetCountryCode()));
        var us = locations.GetVisibleCountries().Single(group => group.GetCountryCode() == "us");
        Assert.Equal(new[] { 301, 302, 303 }, us.GetLocations().Select(line => line.GetServerId()));
        // Cache entries are keyed by account id and locale; the test reads the file directly to
        // show the fetch was persisted.
        var cached = await new LocationCache(app.Directory).LoadAsync(app.Shell.Session.Profile!.Id, Locale);
        Assert.Equal(4, cached!.Countries.Count);
    }

    [Fact]
    public async Task List_IsReadBackFromTheCacheOnTheNextStart()
    {
        await using var first = await WithListAsync("bo");
        // The next run's service cannot reach its servers, so only the cache can give the list.
        await using var next = await ShellHarness.StartAsync(setup: service => service.OutageCode = StringResources.CachedString142(), directory: first.Directory);

        // Clearing the search makes the list load, which here can only come from the cache because
        // of the outage.
        await next.Shell.Locations.ClearSearchAsync();

        Assert.True(next.Shell.Locations.IsShowingList);
        Assert.Equal(4, next.Shell.Locations.GetVisibleCountries().Count);
    }

    /// <summary>
    /// Rows cover a lower-case word, a country code with extra spaces, an accent-free spelling, and
    /// a bare country code that keeps all of its servers.
    /// </summary>
    [Theory]
    [InlineData("york", "us", new[] { 301 })]
    [InlineData("US  chicago", "us", new[] { 303 })]
    [InlineData("sao", "br", new[] { 401 })]
    [InlineData("jp", "jp", new[] { 201, 202 })]
    public async Task Search_MatchesEveryWordIgnoringCaseAndAccents(string text, string country, int[] lines)
    {
        await using var app = await WithListAsync("cy");

        app.Shell.Locations.SetSearchText(text);

        var group = Assert.Single(app.Shell.Locations.GetVisibleCountries());
        Assert.Equal(country, group.GetCountryCode());
        Assert.Equal(lines, group.GetLocations().Select(line => line.GetServerId()));
    }

    [Fact]
    public async Task Search_WithNoMatchShowsTheEmptyMessage()
    {
        await using var app = await WithListAsync("di");

        app.Shell.Locations.SetSearchText("atlantis");

        Assert.Empty(app.Shell.Locations.GetVisibleCountries());
        Assert.Equal(LocalizerExtensions.Localize(Core.Localizer.Instance, StringResources.CachedString49()), app.Shell.Locations.EmptyMessage);
    }

    [Fact]
    public async Task Refresh_ThatFailsKeepsTheListAndShowsItsMessage()
    {
        await using var app = await WithListAsync("ed");
        // The outage starts only after the list has loaded, so the refresh fails against an
        // existing list.
        app.Service.OutageCode = StringResources.CachedString142();

        await app.Shell.Locations.RefreshAsync();

        Assert.True(app.Shell.Locations.IsShowingList);
        Assert.Equal(4, app.Shell.Locations.GetVisibleCountries().Count);
        // The failure shows in the subtitle, while the previously loaded countries stay visible.
        Assert.Equal(LocalizerExtensions.Localize(Core.Localizer.Instance, StringResources.CachedString724()), app.Shell.Locations.Subtitle);
    }

    [Fact]
    public async Task Load_ThatFailsShowsTheServiceError()
    {
        await using var app = await ShellHarness.StartAsync();
        // No list was loaded for this account, so there is nothing to fall back to and the load
        // shows an error.
        await app.SignedInAsync("eli2");
        app.Service.OutageCode = StringResources.CachedString142();

        await app.Shell.Locations.ClearSearchAsync();

        Assert.True(app.Shell.Locations.HasError);
        Assert.Equal(LocalizerExtensions.LocalizeKey(Core.Localizer.Instance, StringResources.CachedString142()), app.Shell.Locations.ErrorMessage);
    }

    [Fact]
    public async Task SignOut_ClearsTheCache()
    {
        await using var app = await WithListAsync("fe");
        long id = app.Shell.Session.Profile!.Id;

        // In this shell the retry command signs out.
        await app.Shell.MainViewModel.RetryCommand.ExecuteAsync(null);

        Assert.Null(await new LocationCache(app.Directory).LoadAsync(id, Locale));
    }

    [Fact]
    public async Task List_CachedForAnotherAccountIsFetchedAfresh()
    {
        string directory = Path.Combine(Path.GetTempPath(), "renlelor-tests-" + Guid.NewGuid().ToString("N"));
        // This entry has no countries and belongs to account 5. Seeing four countries later proves
        // it was not used for the signed-in account.
        new LocationCache(directory).Save(new CachedLocations { AccountId = 5, Locale = Locale, CachedAt = DateTimeOffset.UnixEpoch, Countries = [] });

        await using var app = await WithListAsync("gus", directory);

        Assert.Equal(4, app.Shell.Locations.GetVisibleCountries().Count);
    }

    [Fact]
    public async Task Pick_SavesTheChoiceAndReconnectsAWorkingTunnel()
    {
        await using var app = await WithListAsync("gi");
        var locations = app.Shell.Locations;
        var us = locations.GetVisibleCountries().Single(group => group.GetCountryCode() == "us");
        us.GetLocations()[0].GetConnectCommand().Execute(null);
        Assert.Equal(301, app.Shell.Session.State.SelectedEntry!.Id);
        await app.Shell.MainViewModel.ConnectCommand.ExecuteAsync(null);
        await app.WaitForStateAsync(StringResources.CachedString8());

        // Picking another location while the tunnel is up reconnects the tunnel to 302 without a
        // second connect command.
        locations.GetVisibleCountries().Single(group => group.GetCountryCode() == "us").GetLocations()[1].GetConnectCommand().Execute(null);

        Assert.Equal(302, app.Shell.Session.State.SelectedEntry!.Id);
        await LinkHarness.WaitUntil(() => app.Service.TunnelRequest?.ServerId == 302 && app.Client.CurrentSnapshot.Line == 302);
        await LinkHarness.WaitUntil(() => app.Shell.Session.State.RecentConnections.Count == 2);
        locations.SetSelectedTab(1);
        await LinkHarness.WaitUntil(() => locations.GetVisibleServers().Count == 2);
        // The recent list is newest first: 302, then 301.
        Assert.Equal(new[] { 302, 301 }, locations.GetVisibleServers().Select(line => line.GetServerId()));
    }
}
