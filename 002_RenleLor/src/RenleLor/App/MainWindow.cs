using AppHelpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using RenleLor.App.Pages;
using RenleLor.Core.Services;
using RenleLor.Core.Storage;
using RenleLor.Core.ViewModels;

namespace RenleLor.App;

/// <summary>
/// The app's window: it shows the page the shell names, builds each page the first time it is
/// shown, follows the saved theme, hides to the tray and lets Escape clear a page's search.
/// </summary>
public sealed class MainWindow : Window
{
    private const double SideColumnWidth = 360;
    private const double CompactWidth = 720;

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
        root.SizeChanged += (_, _) => ApplyLayout();
        Content = root;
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

    /// <summary>A narrow window collapses the page's side column.</summary>
    private void ApplyLayout()
    {
        if (shown?.Page is IAnimatedPage page)
        {
            page.ApplyColumnWidth(SideColumnWidth, root.ActualWidth > 0 && root.ActualWidth < CompactWidth);
        }
    }

    private void OnKeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == Windows.System.VirtualKey.Escape && shown?.Page is ISearchHost host && host.TryClearSearch())
        {
            e.Handled = true;
        }
    }
}
