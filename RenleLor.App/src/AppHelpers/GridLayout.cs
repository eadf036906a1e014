/*
 * Collapses or expands a grid column: collapsed sets its width to zero and moves that same width
 * into the host's left padding instead.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AppHelpers;

internal static class GridLayout
{
    public static void SetColumnWidth(
        Grid host,
        ColumnDefinition column,
        double expandedWidth,
        bool isCollapsed)
    {
        column.Width = new GridLength(isCollapsed ? 0 : expandedWidth);
        host.Padding = new Thickness(isCollapsed ? expandedWidth : 0, 0, 0, 0);
    }
}
