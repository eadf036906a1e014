using AppHelpers;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using RenleLor.App.Pages;
using RenleLor.Core.Services;
using RenleLor.Core.Storage;
using RenleLor.Core.ViewModels;
using TileSizing = App.Serialization.TileSizing;

namespace RenleLor.App;

/// <summary>
/// The app's window: it shows the page the shell names, builds each page the first time it is
/// shown, follows the saved theme, hides to the tray and lets Escape clear a page's search. Its
/// size and place come from TileSizing.
/// </summary>
public sealed class MainWindow : Window
{
    private const double SideColumnWidth = 360;

    private readonly ShellViewModel shell;
    private readonly Grid root = new();
    private readonly Dictionary<PageKind, NavigablePage> pages;
    private NavigablePage? shown;

    public MainWindow(ShellViewModel shell)
    {
        this.shell = shell;
        Title = Caching.StartupRegistration.AppName;
        pages = new()
        {
            [PageKind.Login] = new LazyPageHost(() => new LoginPage()),
            [PageKind.Main] = new LazyPageHost(() => new MainPage()),
            [PageKind.Locations] = new LazyPageHost(() => new LocationsPage()),
            [PageKind.Purchase] = new LazyPageHost(() => new PurchasePage()),
            [PageKind.Settings] = new LazyPageHost(() => new SettingsPage()),
        };
        root.AddHandler(UIElement.KeyDownEvent, new KeyEventHandler(OnKeyDown), true);
        Content = root;
        PlaceWindow();
        RefreshContent();
    }

    public void RefreshContent()
    {
        root.RequestedTheme = shell.Session.State.WindowTheme switch
        {
            WindowTheme.Light => ElementTheme.Light,
            WindowTheme.Dark => ElementTheme.Dark,
            _ => ElementTheme.Default,
        };
        NavigablePage? next = pages.GetValueOrDefault(shell.CurrentPage);
        if (!ReferenceEquals(next, shown))
        {
            root.Children.Clear();
            if (next is not null)
            {
                _ = next.Page;
                root.Children.Add(next);
            }

            shown = next;
        }

        ApplyLayout();
    }

    public void ShowWindow()
    {
        AppWindow.Show();
        Activate();
    }

    public void HideWindow() => AppWindow.Hide();

    /// <summary>The page's content column keeps its width; it is never collapsed.</summary>
    private void ApplyLayout()
    {
        if (shown?.Page is IAnimatedPage page)
        {
            page.ApplyColumnWidth(SideColumnWidth, false);
        }
    }

    /// <summary>The default tile size scaled by the display, fitted into the work area and kept on screen.</summary>
    private void PlaceWindow()
    {
        var area = DisplayArea.GetFromWindowId(AppWindow.Id, DisplayAreaFallback.Primary).WorkArea;
        double scale = NativeMethods.GetDpiForWindow(Win32Interop.GetWindowFromWindowId(AppWindow.Id)) / 96.0;
        var (width, height) = TileSizing.ComputeTileSize(area.Width, area.Height, scale);
        var position = AppWindow.Position;
        AppWindow.MoveAndResize(new Windows.Graphics.RectInt32(
            TileSizing.ClampOffset(position.X, width, area.X, area.Width),
            TileSizing.ClampOffset(position.Y, height, area.Y, area.Height),
            width,
            height));
    }

    private void OnKeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == Windows.System.VirtualKey.Escape && shown?.Page is ISearchHost host && host.TryClearSearch())
        {
            e.Handled = true;
        }
    }
}
