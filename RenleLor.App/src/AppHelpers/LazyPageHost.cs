/*
 * Page host whose content comes from a factory passed in at construction; CreatePage runs that
 * factory and returns whatever element it builds.
 */
using System;

namespace AppHelpers;

internal sealed class LazyPageHost : NavigablePage
{
    private const string StateTab = "RenleLor.State";
    private const string ErrorTab = "RenleLor.Error";

    private readonly Func<Microsoft.UI.Xaml.UIElement> page;

    public LazyPageHost(Func<Microsoft.UI.Xaml.UIElement> page)
    {
        this.page = page;
    }

    protected override Microsoft.UI.Xaml.UIElement CreatePage() => page();
}
