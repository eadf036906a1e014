using Accounts;
using App.Metadata;
using App.Serialization;
using Caching;
using RenleLor.Core.Storage;
using Xunit;

namespace RenleLor.Tests;

public class SettingsTests
{
    [Fact]
    public async Task ConnectionSettings_AreSavedAndReachTheNextConnectRequest()
    {
        await using var app = await ShellHarness.StartAsync();
        await app.SignedInAsync("ana");
        var settings = app.Shell.Settings;

        // Each index selects from a fixed option list. Protocol 3 is the choice the activation
        // code applies to.
        settings.ModeIndex = 1;
        settings.TunnelModeIndex = 2;
        settings.RegionIndex = 2;
        settings.DnsProviderIndex = 3;
        settings.ProxyIndex = 1;
        settings.ProtocolIndex = 3;
        settings.ActivationCode = "KEY-2026";
        settings.ActivateCommand.Execute(null);
        app.Choose(301, "us", "New York");
        await app.Shell.MainViewModel.ConnectCommand.ExecuteAsync(null);
        await LinkHarness.WaitUntil(() => app.Service.TunnelRequest is not null);

        var state = new AccountStateStore(app.Directory).GetValue();
        // The state stores the chosen option values, not their indices.
        Assert.Equal((OptionLists.Modes[1], ProtocolSettings.TunnelModes[2], OptionLists.Regions[2]), (state.Mode, state.TunnelMode, state.Region));
        Assert.Equal((StringResources.CachedString265(), "KEY-2026"), (state.Protocol, state.ActivationCode));
        var request = app.Service.TunnelRequest!;
        Assert.Equal(OptionLists.Modes[1], request.Protocol);
        Assert.Equal(ProtocolSettings.TunnelModes[2], request.Transport);
        Assert.Equal(OptionLists.Proxies[1], request.Obfuscation);
        Assert.Equal("KEY-2026", request.Cipher);
        Assert.Equal(new[] { OptionLists.DnsProviders[3] }, request.DnsServers);
    }

    [Fact]
    public async Task ConnectionSettings_ChangedWhileConnectedReconnectTheTunnel()
    {
        await using var app = await ShellHarness.StartAsync();
        await app.SignedInAsync("ben");
        app.Choose(301, "us", "New York");
        await app.Shell.MainViewModel.ConnectCommand.ExecuteAsync(null);
        await app.WaitForStateAsync(StringResources.CachedString8());

        // Changing only the proxy while connected is enough to reconnect, and to the same server.
        app.Shell.Settings.ProxyIndex = 2;

        await LinkHarness.WaitUntil(() => app.Service.TunnelRequest?.Obfuscation == OptionLists.Proxies[2]);
        await app.WaitForStateAsync(StringResources.CachedString8());
        Assert.Equal(301, app.Client.CurrentSnapshot.Line);
    }

    [Fact]
    public async Task Modes_TheServiceDoesNotOfferAreNotAvailable()
    {
        await using var app = await ShellHarness.StartAsync();
        var settings = app.Shell.Settings;

        // The fifth mode is not offered by the service, so selecting it leaves the stored mode
        // unchanged. An offered mode is applied.
        Assert.False(settings.IsFifthModeAvailable);
        settings.ModeIndex = 4;
        Assert.NotEqual(OptionLists.Modes[4], app.Shell.Session.State.Mode);
        settings.ModeIndex = 3;
        Assert.Equal(OptionLists.Modes[3], app.Shell.Session.State.Mode);
    }

    [Fact]
    public async Task ActivationCode_IsAppliedOnlyWhenItParses()
    {
        await using var app = await ShellHarness.StartAsync();
        var settings = app.Shell.Settings;
        settings.ProtocolIndex = 3;

        settings.ActivationCode = "no good!";
        // CanActivate is true, yet the command stays disabled because the code does not parse.
        // Executing it anyway changes nothing.
        Assert.True(settings.CanActivate);
        Assert.False(settings.ActivateCommand.CanExecute(null));
        settings.ActivateCommand.Execute(null);
        Assert.NotEqual(StringResources.CachedString265(), app.Shell.Session.State.Protocol);

        // Surrounding spaces are trimmed before the code is stored.
        settings.ActivationCode = "  GOOD-CODE ";
        Assert.True(settings.ActivateCommand.CanExecute(null));
        settings.ActivateCommand.Execute(null);
        Assert.Equal("GOOD-CODE", app.Shell.Session.State.ActivationCode);
    }

    [Fact]
    public async Task SecureToggle_ChangesOnlyOnTheCustomRegionInTheFirstMode()
    {
        await using var app = await ShellHarness.StartAsync();
        var settings = app.Shell.Settings;

        // The toggle is ignored until mode index 2 and the region looked up here are both set.
        // Once set, the protocol is locked.
        settings.IsSecureProtocol = true;
        Assert.False(app.Shell.Session.State.SecureProtocol);

        settings.ModeIndex = 2;
        settings.RegionIndex = OptionLists.Regions.ToList().IndexOf(StringResources.CachedString151());
        settings.IsSecureProtocol = true;
        Assert.True(app.Shell.Session.State.SecureProtocol);
        Assert.True(settings.IsProtocolLocked);
    }

    [Theory]
    [InlineData("70000")]
    [InlineData("0443")]
    [InlineData("44x")]
    public async Task CustomServer_WithAWrongPortShowsItsErrorAndSavesNothing(string port)
    {
        await using var app = await ShellHarness.StartAsync();
        var settings = app.Shell.Settings;

        settings.Host = "10.2.3.4";
        settings.Port = port;
        settings.SaveEndpointCommand.Execute(null);

        Assert.True(settings.HasPortError);
        Assert.False(settings.HasHostError);
        Assert.Null(app.Shell.Tunnel.Endpoints.Current);
    }

    [Theory]
    [InlineData("10.2.3.4", true)]
    [InlineData("", false)]
    [InlineData("10.0.0.300", false)]
    [InlineData("10.1", false)]
    [InlineData("127.0.0.1", false)]
    [InlineData("169.254.1.1", false)]
    [InlineData("224.0.0.1", false)]
    public void CustomServer_HostMustBeARoutableIPv4Address(string host, bool valid)
    {
        Assert.Equal(valid, AddressValidator.IsRoutableIPv4(host));
        // The port is fixed at 443, so only the host decides the endpoint check. Both checks must
        // agree.
        Assert.Equal(valid, AddressValidator.IsValidEndpoint(new Credentials(host, 443)));
    }

    [Fact]
    public async Task CustomServer_IsSavedAndCleared()
    {
        await using var app = await ShellHarness.StartAsync();
        var settings = app.Shell.Settings;

        // Surrounding spaces are trimmed before the endpoint is stored.
        settings.Host = " 10.2.3.4 ";
        settings.Port = "8443";
        settings.SaveEndpointCommand.Execute(null);

        Assert.Equal(new Credentials("10.2.3.4", 8443), app.Shell.Tunnel.Endpoints.Current);
        // Read back from disk to show the endpoint was persisted, not only held in memory.
        Assert.Equal(new Credentials("10.2.3.4", 8443), await new DefaultAccountService(app.Directory).FetchAsync());
        settings.ResetEndpointCommand.Execute(null);
        Assert.Null(app.Shell.Tunnel.Endpoints.Current);
        Assert.Null(await new DefaultAccountService(app.Directory).FetchAsync());
    }

    [Fact]
    public async Task LanguageAndTheme_AreSavedAndTheLocalizerFollows()
    {
        await using var app = await ShellHarness.StartAsync();
        var settings = app.Shell.Settings;
        // The localizer is shared by all tests, so its label is put back even if an assertion
        // fails.
        try
        {
            settings.LanguageIndex = 1;
            settings.WindowThemeIndex = (int)WindowTheme.Dark;

            Assert.Equal(CultureCatalog.SupportedTags[1], Core.Localizer.Instance.Label);
            var saved = new AccountStateStore(app.Directory).GetValue();
            Assert.Equal((CultureCatalog.SupportedTags[1], WindowTheme.Dark), (saved.Locale, saved.WindowTheme));
        }
        finally
        {
            Core.Localizer.Instance.Label = CultureCatalog.SupportedTags[0];
        }
    }

    [Fact]
    public async Task LaunchAtStartup_GoesThroughStartupRegistrationToItsStore()
    {
        await using var app = await ShellHarness.StartAsync();
        var settings = app.Shell.Settings;

        settings.LaunchAtStartup = true;
        // Enabling writes the quoted executable path to the store. Disabling writes an empty
        // string.
        Assert.Equal(StartupRegistration.Quote("/opt/renlelor/RenleLor"), app.StartupStore.Token);
        Assert.True(settings.LaunchAtStartup);
        Assert.False(settings.RestartRequired);

        settings.LaunchAtStartup = false;
        Assert.Equal(string.Empty, app.StartupStore.Token);
        Assert.False(settings.LaunchAtStartup);
    }

    [Fact]
    public async Task LaunchAtStartup_ThatTheSystemDisabledAsksForARestart()
    {
        await using var app = await ShellHarness.StartAsync();
        // The system refuses the entry, so the setting reads back false and a restart is requested
        // instead.
        app.StartupStore.Approved = false;

        app.Shell.Settings.LaunchAtStartup = true;

        Assert.False(app.Shell.Settings.LaunchAtStartup);
        Assert.True(app.Shell.Settings.RestartRequired);
    }
}
