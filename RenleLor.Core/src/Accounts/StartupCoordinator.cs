/*
 * Runs the startup sign-in check for a saved account profile. With no profile it shows settings;
 * otherwise it fetches the tunnel's pending status, invokes the optional catalog delegate and
 * refreshes the session with the stored credentials. A failed refresh yields an error code that
 * picks the next step. Only the code from CachedString241 leads to recovery, and every other code
 * is stored on auth. Recovery signs a guest profile in again with its saved guest code, or else
 * clears the stored profile and the auth state.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using App.Metadata;
using App.Models;
using App.Serialization;
using RenleLor.Core.Storage;

namespace Accounts;

public sealed class StartupCoordinator
{
    private readonly FeatureAccess api;
    private readonly ProfileStore profiles;
    private readonly SessionViewModel auth;
    private readonly ISettingsView settingsView;
    private readonly TunnelController tunnel;
    private readonly Func<Task>? prepareCatalog;

    public StartupCoordinator(FeatureAccess api, ProfileStore profiles, SessionViewModel auth, ISettingsView settingsView, TunnelController tunnel, Func<Task>? prepareCatalog = null)
    {
        this.api = api;
        this.profiles = profiles;
        this.auth = auth;
        this.settingsView = settingsView;
        this.tunnel = tunnel;
        this.prepareCatalog = prepareCatalog;
    }

    /// <summary>
    /// Every path ends by calling either settingsView.Show or settingsView.Refresh, so the view
    /// always reflects the outcome.
    /// </summary>
    public async Task StartAsync()
    {
        AccountInfo? profile = auth.Profile;
        if (profile is null)
        {
            settingsView.Show();
            return;
        }

        string? error;
        try
        {
            await tunnel.FetchPendingStatusAsync();
            prepareCatalog?.Invoke();
            SessionInfo token = await api.RefreshSessionAsync(profile.Credentials, default);
            auth.SessionInfo = token;
            // AccountError holds the error code; clearing it after a successful
            // refresh removes a stale error.
            auth.AccountError = null;
            settingsView.Refresh();
            return;
        }
        catch (IpcException ex)
        {
            error = ex.Code;
        }
        catch (Exception)
        {
            // Non-IPC failures map to the fallback code from CachedString637, which then takes the
            // error-display branch below.
            error = StringResources.CachedString637();
        }

        // Any code other than this one is shown as an account error and keeps the saved profile.
        if (error != StringResources.CachedString241())
        {
            auth.AccountError = error;
            settingsView.Refresh();
            return;
        }

        // Only guest sessions that have a saved guest code are signed in again; every other session
        // is cleared and the user is sent to settings.
        if (profile.Kind == SessionKind.Guest && profile.GuestCode is { Length: > 0 } guestCode)
        {
            await SignInAsync(profile, guestCode);
            return;
        }

        ClearSession();
        settingsView.Show();
    }

    public void ClearSession()
    {
        profiles.Clear();
        auth.Reset();
    }

    /// <summary>
    /// Matches three codes, including the one that StartAsync treats as recoverable.
    /// </summary>
    internal static bool IsSessionMissing(string code) =>
        code == StringResources.CachedString239() || code == StringResources.CachedString240() || code == StringResources.CachedString241();

    /// <summary>
    /// Swallows only these four exception types, so a failed write leaves the in-memory sign-in
    /// intact; any other exception propagates to the caller.
    /// </summary>
    internal static void TrySaveProfile(ProfileStore store, AccountInfo profile)
    {
        try
        {
            store.Save(profile);
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
        catch (CryptographicException)
        {
        }
        catch (ArgumentException)
        {
        }
    }

    private async Task SignInAsync(AccountInfo account, string guestCode)
    {
        LoginResult result;
        try
        {
            // The numeric account id is sent as an invariant-culture string, so it does not depend
            // on the user's locale.
            result = await api.SignInAsync(account.Id.ToString(CultureInfo.InvariantCulture), guestCode, default);
        }
        catch (IpcException ex) when (IsSessionMissing(ex.Code))
        {
            ClearSession();
            settingsView.Show();
            return;
        }
        catch (IpcException ex)
        {
            auth.AccountError = ex.Code;
            settingsView.Refresh();
            return;
        }
        catch (Exception)
        {
            auth.AccountError = StringResources.CachedString637();
            settingsView.Refresh();
            return;
        }

        // Makes a non-destructive copy that takes Id and Key from the new session and keeps the
        // other fields of the old profile.
        AccountInfo updated = account with { Id = result.Session.UserId, Key = result.Session.Token };
        // Saving happens before auth.Profile changes, and because save errors are ignored the new
        // profile is used even if persisting it fails.
        TrySaveProfile(profiles, updated);
        auth.Profile = updated;
        auth.SessionInfo = result.Account;
        auth.AccountError = null;
        settingsView.Refresh();
    }
}
