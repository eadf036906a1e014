using AppHelpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace RenleLor.App.Pages;

public sealed partial class PurchasePage : Page, IAnimatedPage
{
    private readonly Microsoft.UI.Dispatching.DispatcherQueueTimer pendingCheck;

    /// <summary>
    /// While the page is shown, a pending purchase is checked every second; the view model lets
    /// a check through only as often as it allows.
    /// </summary>
    public PurchasePage()
    {
        InitializeComponent();
        pendingCheck = DispatcherQueue.CreateTimer();
        pendingCheck.Interval = TimeSpan.FromSeconds(1);
        pendingCheck.Tick += (_, _) => Purchase.RetryPendingPurchase();
        Loaded += (_, _) => pendingCheck.Start();
        Unloaded += (_, _) => pendingCheck.Stop();
    }

    public Core.ViewModels.ShellViewModel Shell => App.GetShellViewModel();
    /// <summary>
    /// Re-read from the shell on each access.
    /// </summary>
    public Core.ViewModels.PurchaseViewModel Purchase => Shell.Purchase;

    /// <summary>
    /// Hides Page.Content so callers get ContentBorder, not the LayoutRoot grid; the close and
    /// status column stays outside this element.
    /// </summary>
    public new UIElement Content => ContentBorder;

    public void SetColumnLayout(double width, bool isCollapsed)
        => GridLayout.SetColumnWidth(LayoutRoot, ContentColumn, width, isCollapsed);

    void IAnimatedPage.ApplyColumnWidth(double width, bool isCollapsed) => SetColumnLayout(width, isCollapsed);
}
