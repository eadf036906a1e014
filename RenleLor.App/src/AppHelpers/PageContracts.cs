using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AppHelpers;

/// <summary>A page whose side column the window widens or collapses.</summary>
internal interface IAnimatedPage
{
    void ApplyColumnWidth(double width, bool isCollapsed);
}

/// <summary>A page with a search box that the Escape key clears.</summary>
internal interface ISearchHost
{
    bool TryClearSearch();
}

/// <summary>A slot of the main window that builds its page the first time it is shown.</summary>
internal abstract class NavigablePage : ContentControl
{
    protected abstract UIElement CreatePage();

    public UIElement Page => (UIElement)(Content ??= CreatePage());
}
