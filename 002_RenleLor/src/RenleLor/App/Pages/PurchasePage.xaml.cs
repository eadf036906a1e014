using AppHelpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace RenleLor.App.Pages;

public sealed partial class PurchasePage : Page, IAnimatedPage
{
    public PurchasePage()
    {
        InitializeComponent();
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

    public void SetColumnLayout(double width, bool isCompact)
        => GridLayout.SetColumnWidth(LayoutRoot, ContentColumn, width, isCompact);

    void IAnimatedPage.ApplyColumnWidth(double width, bool isCollapsed) => SetColumnLayout(width, isCollapsed);
}
