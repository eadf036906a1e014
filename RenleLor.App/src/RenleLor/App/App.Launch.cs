using AppHelpers;
using Caching;
using CommunityToolkit.Mvvm.ComponentModel;
using RenleLor.Core.ViewModels;

namespace RenleLor.App;

public partial class App
{
    private TrayViewModel? trayViewModel;
    private IDisposable? activationListener;

    /// <summary>
    /// Runs on the UI thread once the single-instance lock is held: the service link, then the
    /// shell (before any page reads it), the window and the tray. Started with the hidden flag,
    /// the app stays in the tray.
    /// </summary>
    private void ContinueLaunch()
    {
        var client = new global::App.Models.IpcClient(
            new global::App.Models.PipeServiceClient(), global::App.Models.PipeServiceClient.PipeName, global::App.Models.SystemDelay.Instance);
        // The service host's stop closes the link on quit, after the shell has disconnected the
        // tunnel; connectionService stays null, so the stop at session end leaves the link open
        // for the tunnel's disconnect.
        serviceHost = client;
        client.Start();

        var shell = new ShellViewModel(
            client,
            new BrowserLauncher(),
            new ExpiryDialog(() => mainWindow?.Content?.XamlRoot),
            new ToastFilter(),
            new StartupRegistry(),
            this,
            null,
            Environment.ProcessPath);
        SetShellViewModel(shell);
        tunnelService = shell.Tunnel;
        shell.PropertyChanged += (_, _) => RequestWindowUpdate();
        shell.Session.PropertyChanged += (_, _) => RequestWindowUpdate();

        var window = new MainWindow(shell);
        mainWindow = window;
        window.AppWindow.Closing += OnMainWindowClosing;
        // Attached before any notice is shown, so a click on one comes to this copy.
        activationListener = new ActivationListener(() => window.DispatcherQueue.TryEnqueue(window.ShowWindow));

        trayViewModel = shell.Tray;
        ((ObservableObject)trayViewModel).PropertyChanged += OnTrayViewModelPropertyChanged;
        trayViewModel.WindowRequested += (_, _) => window.ShowWindow();
        trayIconController = new TrayIconController(window.DispatcherQueue, UpdateTrayIcon);
        trayIconHost = new TrayIconHost();
        trayIconHost.RightActivate += OnTrayMenuRequested;
        trayIconHost.SessionEnding += OnSystemShutdownRequested;
        trayIconHost.AddClicked((_, _) => window.ShowWindow());
        // Without a tray icon the window is the only way back into the app.
        trayIconHost.AddFailed((_, _) => window.DispatcherQueue.TryEnqueue(window.ShowWindow));
        TryShowTrayIcon();

        if (!StartupRegistration.HasHiddenFlagIn(Environment.CommandLine))
            window.Activate();
        _ = shell.StartAsync();
    }
}
