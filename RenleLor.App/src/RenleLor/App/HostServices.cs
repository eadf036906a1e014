using Accounts;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Windows.AppNotifications;
using Microsoft.Windows.AppNotifications.Builder;
using RenleLor.Core;

namespace RenleLor.App;

/// <summary>
/// Asks the user in a dialog: before signing out, and whether to renew an account whose time ran
/// out. With no window to show it in, the answer is no.
/// </summary>
internal sealed class ExpiryDialog(Func<XamlRoot?> root) : IExpiryChecker
{
    public Task<bool> CanRenewAsync() => AskAsync("SignOutTitle", "SignOutMessage");

    public Task<bool> IsExpiredAsync() => AskAsync("AccountExpiredTitle", "AccountExpiredMessage");

    private async Task<bool> AskAsync(string title, string message)
    {
        if (root() is not { } xamlRoot)
            return false;
        var dialog = new ContentDialog
        {
            XamlRoot = xamlRoot,
            Title = Localizer.Instance.Localize(title),
            Content = Localizer.Instance.Localize(message),
            PrimaryButtonText = Localizer.Instance.Localize("DialogYes"),
            CloseButtonText = Localizer.Instance.Localize("DialogNo"),
            DefaultButton = ContentDialogButton.Primary,
        };
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }
}

/// <summary>Shows a connection notice as a Windows notification; a notice that cannot be shown counts as not delivered.</summary>
internal sealed class ToastFilter : IFilter
{
    private bool registered;

    public bool Matches(Notice notice)
    {
        try
        {
            if (!registered)
            {
                AppNotificationManager.Default.Register();
                registered = true;
            }

            AppNotificationManager.Default.Show(new AppNotificationBuilder().AddText(notice.Title).AddText(notice.Message).BuildNotification());
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}

/// <summary>
/// Shows the running copy's window when one of its notices is clicked. It is attached before
/// ToastFilter registers the app, as Windows otherwise starts a new copy for the click.
/// </summary>
internal sealed class ActivationListener : IDisposable
{
    private readonly Action activate;

    public ActivationListener(Action activate)
    {
        this.activate = activate;
        AppNotificationManager.Default.NotificationInvoked += OnNotificationInvoked;
    }

    public void Dispose()
    {
        AppNotificationManager.Default.NotificationInvoked -= OnNotificationInvoked;
        try
        {
            AppNotificationManager.Default.Unregister();
        }
        catch (Exception)
        {
        }
    }

    private void OnNotificationInvoked(AppNotificationManager sender, AppNotificationActivatedEventArgs args) => activate();
}
