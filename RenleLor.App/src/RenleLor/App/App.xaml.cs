/*
 * Drives the application's lifetime. At launch it waits for a per-user named mutex before
 * continuing. Closing the main window either hides it to the tray or starts shutdown. Shutdown
 * runs a fixed sequence: the shell view model shuts down first, then the service host is disposed,
 * then the four background services stop concurrently, and finally the window closes and the app
 * exits. Tray state and tooltip changes schedule icon updates, and once isShuttingDown is set most
 * handlers stop touching the window and tray.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RenleLor.Core.ViewModels;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using System;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using AppHelpers;
using ConnectionService = global::App.Models.IpcClient;
using ServiceHost = global::App.Models.IpcClient;
using TunnelService = Accounts.TunnelController;
using ResourceStrings = Resources.ResourceStrings;

namespace RenleLor.App;

/// <summary>
/// Application entry: holds the per-user single-instance lock, keeps the app in the tray when the
/// main window is closed while the tray icon is visible, and runs the ordered shutdown of the
/// background services.
/// </summary>
public partial class App : Application, IShutdownHandler
{
    /// <summary>
    /// Upper bound that a system-shutdown handler blocks while services stop; if they take longer,
    /// the wait simply ends and shutdown proceeds.
    /// </summary>
    private static readonly TimeSpan PipeGrace = TimeSpan.FromMilliseconds(1500);
    /// <summary>
    /// Passed to the single-instance gate as its timeout when acquiring the mutex.
    /// </summary>
    private static readonly TimeSpan MoveCheckTimeout = TimeSpan.FromSeconds(15);
    /// <summary>
    /// Held in a static field so the mutex stays owned for the process lifetime; ExitApplication
    /// calls GC.KeepAlive on it so it is not collected before Exit.
    /// </summary>
    private static Mutex? singleInstanceMutex;
    private static ShellViewModel? shellViewModel;

    private MainWindow? mainWindow;
    private TrayIconController? trayIconController;
    /// <summary>
    /// Holds 1 while a window refresh is requested but not yet processed; it is swapped atomically,
    /// so bursts of requests collapse into one refresh.
    /// </summary>
    private int windowUpdatePending;
    private ConnectionService? connectionService;
    private RouteService? routeService;
    private ProxyService? proxyService;
    private TunnelService? tunnelService;
    private ServiceHost? serviceHost;
    private TrayIconHost? trayIconHost;
    private bool trayIconShown;
    /// <summary>
    /// Set once by ShutdownAsync and never cleared; it blocks a second shutdown and suppresses UI
    /// work during teardown.
    /// </summary>
    private bool isShuttingDown;
    /// <summary>
    /// Blocks reentry so a second tray menu cannot open while one is being shown.
    /// </summary>
    private bool trayMenuOpen;

    /// <summary>
    /// The value is null-forgiven, so callers must only use it after the shell view model has been
    /// set.
    /// </summary>
    internal static ShellViewModel GetShellViewModel() => shellViewModel!;

    private static void SetShellViewModel(ShellViewModel value) => shellViewModel = value;

    public App() => InitializeComponent();

    /// <summary>App version shown in UI copy, taken from the assembly version.</summary>
    internal static string GetAppVersion() =>
        (typeof(App).Assembly.GetName().Version ?? new Version(4, 0, 1)).ToString(3);

    protected override void OnLaunched(LaunchActivatedEventArgs args)
    {
        // Keeps the dispatcher running when the last window closes, so hiding to the tray does not
        // end the process; Exit must then be called explicitly.
        DispatcherShutdownMode = DispatcherShutdownMode.OnExplicitShutdown;
        // Fire-and-forget; failures are handled inside the method by rethrowing them on the
        // dispatcher.
        _ = AcquireSingleInstanceLockAsync();
    }

    private async Task AcquireSingleInstanceLockAsync()
    {
        try
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                // Appending the user's SID to the mutex name makes the lock per user, so each
                // signed-in user can run one instance.
                string sid = identity.User!.Value;
                singleInstanceMutex = await SingleInstanceGate.AcquireAsync(
                    string.Concat(ResourceStrings.SingleInstanceMutexName(), sid), MoveCheckTimeout, default);
                ContinueLaunch();
            }
        }
        catch (Exception ex)
        {
            // Capturing keeps the original stack trace. Rethrowing on the UI dispatcher surfaces
            // the error instead of losing it in the discarded task. If enqueueing fails, the app
            // exits.
            ExceptionDispatchInfo info = ExceptionDispatchInfo.Capture(ex);
            if (!DispatcherQueue.GetForCurrentThread().TryEnqueue(info.Throw))
                Exit();
        }
    }

    private void TryShowTrayIcon()
    {
        if (isShuttingDown)
            return;
        ShowTrayIcon();
    }

    private void ShowTrayIcon()
    {
        if (trayIconShown || trayIconHost == null || trayViewModel is null || isShuttingDown)
            return;
        // Stores whether Show succeeded, so a failed attempt can be retried by a later call.
        trayIconShown = trayIconHost.Show(trayViewModel.GetTrayState(), trayViewModel.GetTrayToolTip());
    }

    internal void RequestWindowUpdate()
    {
        // The flag is set before enqueueing so the queued callback sees it. Interlocked and
        // Volatile allow calls from any thread. If no window exists yet, the flag stays set for a
        // later request.
        Interlocked.Exchange(ref windowUpdatePending, 1);
        Volatile.Read(ref mainWindow)?.DispatcherQueue.TryEnqueue(ProcessWindowUpdate);
    }

    private void ProcessWindowUpdate()
    {
        // Example: three requests before the dispatcher runs enqueue three callbacks. The first
        // swaps 1 to 0 and refreshes; the other two read 0 and do nothing.
        if (Interlocked.Exchange(ref windowUpdatePending, 0) == 1)
            RefreshMainWindow();
    }

    public void RefreshMainWindow()
    {
        if (!isShuttingDown)
            mainWindow?.RefreshContent();
    }

    public async Task ShutdownAsync()
    {
        if (isShuttingDown)
            return;
        isShuttingDown = true;
        Diagnostics.MarkShutdown();
        // A failure while hiding is ignored so the rest of shutdown still runs.
        try
        {
            mainWindow?.HideWindow();
        }
        catch (Exception)
        {
        }
        activationListener?.Dispose();
        if (trayViewModel is not null)
            ((ObservableObject)trayViewModel).PropertyChanged -= OnTrayViewModelPropertyChanged;
        trayIconHost?.Dispose();
        // The steps run in the listed order under the timeout policy.
        await new Accounts.TimeoutPolicy().RunSequence(
            () => GetShellViewModel().ShutdownAsync(),
            StopServiceHostAsync,
            StopServicesAsync,
            ExitApplication);
    }

    private Task StopServicesAsync()
    {
        // The services stop concurrently; a null service contributes an already completed task.
        return Task.WhenAll(
            connectionService?.StopAsync() ?? Task.CompletedTask,
            routeService?.StopAsync() ?? Task.CompletedTask,
            proxyService?.StopAsync() ?? Task.CompletedTask,
            tunnelService?.StopAsync() ?? Task.CompletedTask);
    }

    private void ExitApplication()
    {
        try
        {
            mainWindow?.Close();
        }
        catch (Exception)
        {
        }
        Exit();
        GC.KeepAlive(singleInstanceMutex);
    }

    /// <summary>
    /// Handles system shutdown: it starts stopping the services, and only when waitForServices is
    /// true does it block this thread for up to PipeGrace. If starting the stop throws
    /// synchronously, nothing is awaited.
    /// </summary>
    private void OnSystemShutdownRequested(object? sender, bool waitForServices)
    {
        Task stopTask;
        try
        {
            stopTask = StopServicesAsync();
        }
        catch (Exception)
        {
            return;
        }
        if (!waitForServices)
            return;
        try
        {
            stopTask.Wait(PipeGrace);
        }
        catch (Exception)
        {
        }
    }

    private void OnMainWindowClosing(AppWindow sender, AppWindowClosingEventArgs args)
    {
        if (isShuttingDown)
            return;
        // Closing is always cancelled here. The window is hidden when the tray icon is visible;
        // otherwise shutdown runs and closes the window itself after isShuttingDown is set, so
        // that close passes the check above.
        args.Cancel = true;
        TrayIconHost? host = trayIconHost;
        if (host != null && host.IsIconVisible())
        {
            mainWindow?.HideWindow();
            return;
        }
        _ = ShutdownAsync();
    }

    private void OnTrayViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (trayViewModel is not null &&
            (e.PropertyName == ResourceStrings.TrayStatePropertyName() || e.PropertyName == ResourceStrings.TrayToolTipPropertyName()))
        {
            // Only state and tooltip changes schedule an update; other property changes are
            // ignored.
            trayIconController?.ScheduleUpdate();
        }
    }

    private void UpdateTrayIcon()
    {
        if (isShuttingDown || trayViewModel is null)
            return;
        trayIconHost?.Update(trayViewModel.GetTrayState(), trayViewModel.GetTrayToolTip());
    }

    /// <summary>
    /// Fire-and-forget; errors from the menu or from the chosen action are swallowed inside.
    /// </summary>
    private void OnTrayMenuRequested(object? sender, (int X, int Y) point) => _ = HandleTrayMenuAsync(point);

    private async Task HandleTrayMenuAsync((int X, int Y) point)
    {
        if (trayIconHost == null || trayViewModel is null || isShuttingDown || trayMenuOpen)
            return;
        TrayAction action = TrayAction.None;
        int index = 0;
        trayMenuOpen = true;
        try
        {
            (action, index) = WindowThemeHelper.ShowTrayMenu(
                trayIconHost.GetWindowHandle(),
                trayViewModel.GetMenuStatus(),
                point.X,
                point.Y,
                trayViewModel.GetMenuServers(),
                trayViewModel.GetSelectedServerIndex());
        }
        catch (Exception)
        {
            // If showing the menu throws, no action runs; finally still clears the open flag.
            return;
        }
        finally
        {
            trayMenuOpen = false;
        }
        // With no action chosen, there is nothing to execute.
        if (action == TrayAction.None)
            return;
        try
        {
            await trayViewModel.ExecuteTrayActionAsync(action, index);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// A missing host counts as already stopped, so the shutdown sequence still moves on.
    /// </summary>
    private Task StopServiceHostAsync()
    {
        if (serviceHost is not null)
            return serviceHost.DisposeAsync().AsTask();
        return Task.CompletedTask;
    }
}
