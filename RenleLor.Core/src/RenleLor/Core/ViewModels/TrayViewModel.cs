using System.ComponentModel;
using Accounts;
using App.Metadata;
using App.Serialization;
using Caching;
using CommunityToolkit.Mvvm.ComponentModel;
using RenleLor.Core.Ipc;

namespace RenleLor.Core.ViewModels;

/// <summary>The host's shutdown, which the tray's exit runs.</summary>
public interface IShutdownHandler
{
    Task ShutdownAsync();
}

/// <summary>One line of the tray menu: a status text, a command, a separator or the recent-lines submenu.</summary>
public sealed record TrayMenuItem(TrayItemKind Kind, string Text, TrayAction Action);

/// <summary>
/// The notification-area icon and its menu: the icon state and tooltip follow the connection,
/// the menu offers the tunnel command for the current state, the recent lines and the app's
/// pages. Menu texts without a core resource are localization keys.
/// </summary>
public sealed class TrayViewModel : ObservableObject
{
    private readonly ShellViewModel shell;
    private readonly FeatureAccess client;
    private readonly ILocalizer localizer;
    private readonly IShutdownHandler shutdownHandler;
    private TrayIconState trayState;
    /// <summary>
    /// Shown until the first Refresh builds the full tooltip.
    /// </summary>
    private string toolTip = StartupRegistration.AppName;

    public TrayViewModel(ShellViewModel shell, FeatureAccess client, ILocalizer localizer, IShutdownHandler shutdownHandler)
    {
        this.shell = shell;
        this.client = client;
        this.localizer = localizer;
        this.shutdownHandler = shutdownHandler;
        // One handler serves all three sources. Any property change on the client, the tunnel or
        // the session recomputes the icon state and tooltip.
        PropertyChangedEventHandler refresh = (_, _) => this.Refresh();
        client.PropertyChanged += refresh;
        shell.Tunnel.PropertyChanged += refresh;
        shell.Session.PropertyChanged += refresh;
        // Runs once here so state and tooltip are current before any change event arrives. A state
        // notification is raised only if the state differs from the enum's default.
        this.Refresh();
    }

    /// <summary>Raised when a menu choice needs the main window on screen.</summary>
    public event EventHandler? WindowRequested;

    public TrayIconState GetTrayState() => this.trayState;

    public string GetTrayToolTip() => this.toolTip;

    public IReadOnlyList<TrayMenuItem> GetMenuStatus()
    {
        var main = this.shell.MainViewModel;
        var items = new List<TrayMenuItem> { new(TrayItemKind.Status, main.StatusTitle, TrayAction.None) };
        // The tunnel command and recent lines appear only when the client is ready and a profile
        // is loaded. The status line and the fixed commands always appear.
        if (this.client.State == ClientState.Ready && this.shell.Session.Profile is not null)
        {
            // Connected offers Disconnect, Connecting offers Cancel, and any other state offers
            // Connect.
            TrayAction command = this.trayState switch
            {
                TrayIconState.Connected => TrayAction.Disconnect,
                TrayIconState.Connecting => TrayAction.Cancel,
                _ => TrayAction.Connect,
            };
            items.Add(new(TrayItemKind.Command, main.ToggleText, command));
            if (this.shell.Session.State.RecentConnections.Count > 0)
            {
                // Listed only when there is at least one recent line. The chosen line's index
                // comes back through ExecuteTrayActionAsync.
                items.Add(new(TrayItemKind.Submenu, this.localizer.Localize("TrayRecentLocations"), TrayAction.ConnectLine));
            }
        }

        items.Add(new(TrayItemKind.Separator, string.Empty, TrayAction.None));
        items.Add(new(TrayItemKind.Command, this.localizer.Localize("TrayOpen"), TrayAction.Open));
        items.Add(new(TrayItemKind.Command, this.localizer.Localize("TrayAllLocations"), TrayAction.AllLocations));
        items.Add(new(TrayItemKind.Command, this.localizer.Localize("TraySettings"), TrayAction.Settings));
        items.Add(new(TrayItemKind.Separator, string.Empty, TrayAction.None));
        items.Add(new(TrayItemKind.Command, this.localizer.Localize("TrayExit"), TrayAction.Exit));
        return items;
    }

    /// <summary>The recent lines, newest first, as the main page names a location.</summary>
    public IReadOnlyList<string> GetMenuServers() => this.shell.Session.State.RecentConnections
        .Select(entry => this.localizer.Format(StringResources.CachedString121(), new object[] { LocalizerExtensions.LocalizeUpper(this.localizer, entry.Name), entry.Country }))
        .ToArray();

    /// <summary>The chosen location's place in the recent lines, or -1.</summary>
    public int GetSelectedServerIndex()
    {
        var selected = this.shell.Session.State.SelectedEntry;
        var recent = this.shell.Session.State.RecentConnections;
        // The first recent line with the selected Id wins, and with no selection the result is -1.
        // Indices line up with GetMenuServers, which keeps the recent lines' order.
        for (int index = 0; index < recent.Count; index++)
        {
            if (selected is not null && recent[index].Id == selected.Id)
            {
                return index;
            }
        }

        return -1;
    }

    public async Task ExecuteTrayActionAsync(TrayAction action, int index)
    {
        var tunnel = this.shell.Tunnel;
        switch (action)
        {
            case TrayAction.Connect:
                var entry = this.shell.Session.State.SelectedEntry;
                // Without a selected location, the window opens on the location list instead of
                // connecting.
                if (entry is null)
                {
                    this.Show(this.shell.Reset);
                    break;
                }

                await tunnel.ConnectAsync(entry.Id);
                break;
            case TrayAction.Disconnect:
            // Cancel stops a pending connection the same way as disconnecting.
            case TrayAction.Cancel:
                await tunnel.DisconnectAsync();
                break;
            case TrayAction.ConnectLine:
                var recent = this.shell.Session.State.RecentConnections;
                // An index outside the current list, such as one from a menu built before the list
                // shrank, does nothing.
                if (index < 0 || index >= recent.Count)
                {
                    break;
                }

                var line = recent[index];
                // The selection is updated before connecting, so the session shows the line being
                // connected.
                this.shell.Session.Update(state => state with { SelectedEntry = line });
                await tunnel.ConnectAsync(line.Id);
                break;
            case TrayAction.Open:
                this.Show(() => { });
                break;
            case TrayAction.AllLocations:
                this.Show(this.shell.Reset);
                break;
            case TrayAction.Settings:
                this.Show(() => this.shell.NavigateTo(SettingsSection.General));
                break;
            case TrayAction.Exit:
                await this.shutdownHandler.ShutdownAsync();
                break;
        }
    }

    private void Show(Action navigate)
    {
        // Navigation runs before WindowRequested, so the window comes up on the target page.
        navigate();
        this.WindowRequested?.Invoke(this, EventArgs.Empty);
    }

    private void Refresh()
    {
        // While the client is not ready, its snapshot is ignored and a fixed state string is used.
        string state = this.client.State == ClientState.Ready ? this.client.CurrentSnapshot.State : StringResources.CachedString17();
        // The connected state is checked first. A system tunnel name, two other state strings, or
        // a pending connect request on the tunnel all show as connecting. Anything else is
        // disconnected.
        TrayIconState next = state == StringResources.CachedString8() ? TrayIconState.Connected
            : TunnelController.IsSystemTunnelName(state) || state == StringResources.CachedString112() || state == StringResources.CachedString12() || this.shell.Tunnel.IsConnectRequested
                ? TrayIconState.Connecting
                : TrayIconState.Disconnected;
        // The location line is added only while connected.
        string location = next == TrayIconState.Connected ? Environment.NewLine + this.shell.MainViewModel.FooterText : string.Empty;
        string tip = StartupRegistration.AppName + Environment.NewLine + this.shell.MainViewModel.StatusTitle + location;
        // Change events are raised only when a value actually changes.
        if (this.trayState != next)
        {
            this.trayState = next;
            // The raised property name is the getter method's name, so listeners must match on
            // GetTrayState and GetTrayToolTip.
            this.OnPropertyChanged(nameof(this.GetTrayState));
        }

        if (this.toolTip != tip)
        {
            this.toolTip = tip;
            this.OnPropertyChanged(nameof(this.GetTrayToolTip));
        }
    }
}
