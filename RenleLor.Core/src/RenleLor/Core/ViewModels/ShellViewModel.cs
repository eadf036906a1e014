using System.ComponentModel;
using Accounts;
using App.Serialization;
using Caching;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenleLor.Core.Ipc;
using RenleLor.Core.Services;

namespace RenleLor.Core.ViewModels;

/// <summary>
/// The app's composition of the core: it creates the session, the tunnel, the coordinators and
/// the page and tray view models from what only the host can hand in, and it is the navigation
/// surface (ISettingsView) they all take. The current page and settings section are raised as
/// property changes.
/// </summary>
public sealed class ShellViewModel : ObservableObject, ISettingsView
{
    private readonly FeatureAccess client;
    private PageKind currentPage;

    public ShellViewModel(
        FeatureAccess client,
        INavigator navigator,
        IExpiryChecker expiryChecker,
        IFilter filter,
        ISecureStore startupStore,
        IShutdownHandler shutdownHandler,
        string? dataDirectory = null,
        string? executable = null)
    {
        this.client = client;
        var profiles = new ProfileStore(dataDirectory);
        this.Session = new SessionViewModel(new AccountStateStore(dataDirectory)) { Profile = profiles.Load() };
        ILocalizer localizer = Localizer.Instance;
        localizer.Label = this.Session.State.Locale;
        ILease lease = new SystemClock();
        this.Tunnel = new TunnelController(client, this.Session, new DefaultAccountService(dataDirectory));
        this.Startup = new StartupCoordinator(client, profiles, this.Session, this, this.Tunnel);
        this.Notices = new NoticeCoordinator(client, this.Session, localizer, lease, this.Tunnel, filter, static () => false);
        this.Login = new LoginViewModel(client, profiles, this.Session, localizer, navigator, this, this.Tunnel);
        this.MainViewModel = new MainViewModel(client, this.Session, localizer, expiryChecker, lease, this.Startup, this, this.Tunnel);
        this.Locations = new LocationsViewModel(client, this.Session, localizer, lease, this, this.Tunnel, new LocationCache(dataDirectory));
        this.Purchase = new PurchaseViewModel(client, this.Session, localizer, navigator, lease);
        this.Settings = new SettingsViewModel(this.Session, localizer, lease, client, this, new StartupRegistration(startupStore, executable), this.Tunnel.Endpoints);
        // Changed connection settings reach a running tunnel by reconnecting it.
        this.Settings.SnapshotChanged += (_, _) => _ = this.Tunnel.Refresh();
        this.GoBackCommand = new RelayCommand(this.Hide);
        this.Tray = new TrayViewModel(this, client, localizer, shutdownHandler);
    }

    public SessionViewModel Session { get; }

    public TunnelController Tunnel { get; }

    public StartupCoordinator Startup { get; }

    public NoticeCoordinator Notices { get; }

    public LoginViewModel Login { get; }

    public MainViewModel MainViewModel { get; }

    public LocationsViewModel Locations { get; }

    public PurchaseViewModel Purchase { get; }

    public SettingsViewModel Settings { get; }

    public TrayViewModel Tray { get; }

    public IRelayCommand GoBackCommand { get; }

    public PageKind CurrentPage
    {
        get => this.currentPage;
        private set
        {
            this.currentPage = value;
            // Raised on every navigation, so a refresh of the same page also redraws it.
            this.OnPropertyChanged(nameof(this.CurrentPage));
        }
    }

    public SettingsSection Section => this.Settings.Section;

    /// <summary>
    /// Restores the saved session once the service link is ready; with no saved profile the
    /// sign-in page is shown at once.
    /// </summary>
    public async Task StartAsync()
    {
        if (this.Session.Profile is not null)
        {
            this.CurrentPage = PageKind.Main;
            await this.WhenReadyAsync();
        }

        await this.Startup.StartAsync();
    }

    public void OpenSettings(SettingsSection value) => this.NavigateTo(value);

    public void Show() => this.CurrentPage = PageKind.Login;

    /// <summary>Leaves the page on top: back to the main page, or to sign-in when signed out.</summary>
    public void Hide() => this.CurrentPage = this.Session.Profile is null ? PageKind.Login : PageKind.Main;

    public void Refresh() => this.CurrentPage = this.Session.Profile is null
        ? PageKind.Login
        : this.currentPage is PageKind.None or PageKind.Login ? PageKind.Main : this.currentPage;

    /// <summary>Opens the location choice, which loads its list.</summary>
    public void Reset()
    {
        this.CurrentPage = PageKind.Locations;
        _ = this.Locations.ClearSearchAsync();
    }

    /// <summary>A location was chosen: back to the main page.</summary>
    public void Save() => this.Hide();

    /// <summary>Renewing the account opens the plans, which load the catalog.</summary>
    public void Dismiss()
    {
        this.CurrentPage = PageKind.Purchase;
        _ = this.Purchase.LoadAsync();
    }

    public void NavigateTo(SettingsSection value)
    {
        this.Settings.Section = value;
        this.OnPropertyChanged(nameof(this.Section));
        this.CurrentPage = PageKind.Settings;
    }

    /// <summary>
    /// The first step of quitting: the notices stop, and a running tunnel is disconnected within
    /// the 1.5 s grace while the service link is still open; the host closes the link after this.
    /// </summary>
    public Task ShutdownAsync()
    {
        this.Notices.Dispose();
        return this.Tunnel.DisconnectWithTimeoutAsync(TimeSpan.FromMilliseconds(1500));
    }

    private async Task WhenReadyAsync()
    {
        var ready = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        PropertyChangedEventHandler handler = (_, _) =>
        {
            if (this.client.State == ClientState.Ready)
            {
                ready.TrySetResult();
            }
        };
        this.client.PropertyChanged += handler;
        if (this.client.State == ClientState.Ready)
        {
            ready.TrySetResult();
        }

        try
        {
            await ready.Task;
        }
        finally
        {
            this.client.PropertyChanged -= handler;
        }
    }
}
