using Accounts;
using App.Metadata;
using App.Models;
using RenleLor.Core.Services;
using RenleLor.Core.Storage;
using Xunit;

namespace RenleLor.Tests;

public class SessionTests
{
    /// <summary>Signs in at the service and saves the profile as a previous run would have.</summary>
    private static Func<LinkHarness, string, Task> SavedProfile(string name, bool guest = false) => async (link, directory) =>
    {
        AccountInfo profile;
        if (guest)
        {
            var created = await link.Client.SignInAsGuestAsync();
            profile = new AccountInfo { Id = created.Session.UserId, Key = created.Session.Token, Kind = SessionKind.Guest, GuestCode = created.GuestPassword };
        }
        else
        {
            link.Service.AddAccount(name, "pw");
            var login = await link.Client.SignInAsync(name, "pw");
            profile = new AccountInfo { Id = login.Session.UserId, Key = login.Session.Token, Kind = SessionKind.Id, DisplayName = name };
        }

        // Saved before the shell starts, so the start has to restore it from disk.
        new ProfileStore(directory).Save(profile);
    };

    [Fact]
    public async Task Start_RestoresTheSavedSession()
    {
        await using var app = await ShellHarness.StartAsync(before: SavedProfile("ann"));

        Assert.Equal(PageKind.Main, app.Shell.CurrentPage);
        Assert.NotNull(app.Shell.Session.SessionInfo);
        Assert.Equal(app.Shell.Session.Profile!.Id, app.Shell.Session.SessionInfo!.UserId);
        Assert.Null(app.Shell.Session.AccountError);
    }

    [Fact]
    public async Task Start_SignsAGuestInAgainWithItsCodeWhenTheServiceForgotTheSession()
    {
        await using var app = await ShellHarness.StartAsync(before: async (link, directory) =>
        {
            await SavedProfile("", guest: true)(link, directory);
            // The service forgets the session, so the restore must sign the guest in again with
            // the saved code.
            link.Service.EndSessions(new ProfileStore(directory).Load()!.Id);
        });

        // Loaded after start. Equality with the in-memory profile shows the file was kept in step
        // with the new sign-in.
        var saved = new ProfileStore(app.Directory).Load()!;
        Assert.Equal(PageKind.Main, app.Shell.CurrentPage);
        Assert.Equal(saved, app.Shell.Session.Profile);
        Assert.NotNull(app.Shell.Session.SessionInfo);
        // The new key works at the service.
        await app.Client.RefreshSessionAsync(saved.Credentials);
    }

    [Fact]
    public async Task Start_SendsAnAccountWhoseSessionIsGoneToSignIn()
    {
        await using var app = await ShellHarness.StartAsync(before: async (link, directory) =>
        {
            await SavedProfile("bob")(link, directory);
            link.Service.EndSessions(new ProfileStore(directory).Load()!.Id);
        });

        // For a non-guest there is no code to sign in with, so the profile is deleted and the
        // login page shows.
        Assert.Equal(PageKind.Login, app.Shell.CurrentPage);
        Assert.Null(app.Shell.Session.Profile);
        Assert.Null(new ProfileStore(app.Directory).Load());
    }

    [Fact]
    public async Task Start_ShowsAnotherErrorAndKeepsTheSession()
    {
        // The outage is on when the service starts. The setup step turns it off only long enough
        // to save a profile, so the restore at start meets it.
        await using var app = await ShellHarness.StartAsync(
            setup: service => service.OutageCode = StringResources.CachedString142(),
            before: async (link, directory) =>
            {
                link.Service.OutageCode = null;
                await SavedProfile("cat")(link, directory);
                link.Service.OutageCode = StringResources.CachedString142();
            });

        Assert.Equal(PageKind.Main, app.Shell.CurrentPage);
        // The raw code is kept, not a localized message, and the profile survives because the
        // error is not a lost session.
        Assert.Equal(StringResources.CachedString142(), app.Shell.Session.AccountError);
        Assert.NotNull(app.Shell.Session.Profile);
        Assert.NotNull(new ProfileStore(app.Directory).Load());
    }

    [Fact]
    public async Task Login_SavesTheProfileAndShowsTheMainPage()
    {
        await using var app = await ShellHarness.StartAsync();
        Assert.Equal(PageKind.Login, app.Shell.CurrentPage);
        long id = app.Service.AddAccount("dee@example.com", "right");

        await app.SignInAsync("dee@example.com", "right");

        Assert.Equal(PageKind.Main, app.Shell.CurrentPage);
        var saved = new ProfileStore(app.Directory).Load()!;
        Assert.Equal(id, saved.Id);
        Assert.Equal(SessionKind.Email, saved.Kind);
        Assert.Equal(saved, app.Shell.Session.Profile);
        // The password field is reset after success, to the same value as after a failed sign-in.
        Assert.Equal(StringResources.CachedString23(), app.Shell.Login.GetPassword());
        Assert.Equal("dee@example.com", app.Shell.Session.State.RememberedAccount);
    }

    [Fact]
    public async Task Login_WithWrongCredentialsShowsTheServiceErrorAndClearsThePassword()
    {
        await using var app = await ShellHarness.StartAsync();
        app.Service.AddAccount("eve", "right");

        await app.SignInAsync("eve", "wrong");

        Assert.Equal(LocalizerExtensions.LocalizeKey(Core.Localizer.Instance, StringResources.CachedString239()), app.Shell.Login.ServerError);
        Assert.Equal(StringResources.CachedString23(), app.Shell.Login.GetPassword());
        Assert.Null(app.Shell.Session.Profile);
        Assert.Equal(PageKind.Login, app.Shell.CurrentPage);

        // The service goes on answering after the error: the right password signs in.
        await app.SignInAsync("eve", "right");
        Assert.Equal(PageKind.Main, app.Shell.CurrentPage);
    }

    [Theory]
    [InlineData("", "pw", true)]
    [InlineData("fay", "", false)]
    public async Task Login_WithAnEmptyFieldShowsItsErrorAndSendsNothing(string account, string password, bool accountEmpty)
    {
        // The outage is set so that any request that did go out would surface as a server error.
        await using var app = await ShellHarness.StartAsync(setup: service => service.OutageCode = StringResources.CachedString142());

        await app.SignInAsync(account, password);

        Assert.Equal(accountEmpty, app.Shell.Login.EmailError is not null);
        Assert.Equal(!accountEmpty, app.Shell.Login.PasswordError is not null);
        // Had a request gone out, the outage would show as a server error.
        Assert.Null(app.Shell.Login.ServerError);
        Assert.Null(app.Shell.Session.Profile);
    }

    [Theory]
    [InlineData("bad\u0001name", "pw")]
    [InlineData("long", null)]
    public async Task Login_RejectsMalformedInputWithoutSendingIt(string account, string? password)
    {
        await using var app = await ShellHarness.StartAsync(setup: service => service.OutageCode = StringResources.CachedString142());
        // A 4097-character password cannot be written as an attribute argument, so null stands for
        // it here.
        password ??= new string('p', 4097);

        await app.SignInAsync(account, password);

        // Malformed input gets the same message as a wrong password, without a request being made.
        Assert.Equal(LocalizerExtensions.LocalizeKey(Core.Localizer.Instance, StringResources.CachedString239()), app.Shell.Login.ServerError);
        Assert.Equal(StringResources.CachedString23(), app.Shell.Login.GetPassword());
        Assert.Null(app.Shell.Session.Profile);
    }

    [Fact]
    public async Task GuestLogin_KeepsTheGuestCodeAndSettingsShowIt()
    {
        await using var app = await ShellHarness.StartAsync();

        await app.Shell.Login.GuestLoginCommand().ExecuteAsync(null);

        var saved = new ProfileStore(app.Directory).Load()!;
        Assert.Equal(SessionKind.Guest, saved.Kind);
        Assert.False(string.IsNullOrEmpty(saved.GuestCode));
        Assert.True(app.Shell.Settings.HasGuestSessionCode);
        Assert.Equal(saved.GuestCode, app.Shell.Settings.GetGuestSessionCode());
        Assert.Equal(PageKind.Main, app.Shell.CurrentPage);
        // The code signs the guest in.
        await app.Client.SignInAsync(saved.Id.ToString(), saved.GuestCode!);
    }

    [Fact]
    public async Task SignOut_EndsTheSessionRemovesTheProfileAndShowsSignIn()
    {
        await using var app = await ShellHarness.StartAsync();
        app.Service.AddAccount("gil", "pw");
        await app.SignInAsync("gil", "pw");
        var profile = app.Shell.Session.Profile!;

        await app.Shell.MainViewModel.RetryCommand.ExecuteAsync(null);

        Assert.Equal(PageKind.Login, app.Shell.CurrentPage);
        Assert.Null(app.Shell.Session.Profile);
        Assert.Null(new ProfileStore(app.Directory).Load());
        // The ended session is refused with the same code a load without an account reports.
        var ended = await Assert.ThrowsAsync<App.Serialization.IpcException>(() => app.Client.RefreshSessionAsync(profile.Credentials));
        Assert.Equal(StringResources.CachedString241(), ended.Code);
    }

    [Fact]
    public async Task SignOut_DoesNothingWhenTheExpiryCheckerRefuses()
    {
        await using var app = await ShellHarness.StartAsync();
        app.Service.AddAccount("hal", "pw");
        await app.SignInAsync("hal", "pw");
        // With renewal refused, the retry command leaves the session, the page and the saved
        // profile as they were.
        app.Expiry.CanRenew = false;

        await app.Shell.MainViewModel.RetryCommand.ExecuteAsync(null);

        Assert.Equal(PageKind.Main, app.Shell.CurrentPage);
        Assert.NotNull(new ProfileStore(app.Directory).Load());
    }

    [Fact]
    public async Task Start_ClearsAGuestWhoseCodeTheServiceNoLongerTakes()
    {
        await using var app = await ShellHarness.StartAsync(before: async (link, directory) =>
        {
            await SavedProfile("", guest: true)(link, directory);
            var store = new ProfileStore(directory);
            var saved = store.Load()!;
            link.Service.EndSessions(saved.Id);
            // A code the service rejects makes the guest re-sign-in fail, so the profile is
            // removed.
            store.Save(saved with { GuestCode = "not-the-code" });
        });

        Assert.Equal(PageKind.Login, app.Shell.CurrentPage);
        Assert.Null(new ProfileStore(app.Directory).Load());
    }
}
