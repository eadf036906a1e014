/*
 * Provides two ListBox event handlers. The first keeps the user from emptying the selection. The
 * second moves the selection with the arrow, Home and End keys and skips items whose containers
 * are disabled controls. Grid.FindNextSet searches a per-item enabled mask, and the switch uses -2
 * for keys it does not handle.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace AppHelpers;

internal static class KeyboardSelection
{
    public static void RestoreEmptiedSelection(object? sender, SelectionChangedEventArgs e)
    {
        // When a change leaves nothing selected, the first removed item is selected again.
        if (sender is ListBox listBox && listBox.SelectedIndex < 0 && e.RemovedItems.Count > 0)
        {
            listBox.SelectedItem = e.RemovedItems[0];
        }
    }

    public static void HandleArrowKeys(object? sender, KeyRoutedEventArgs e)
    {
        if (sender is not ListBox { Items.Count: > 0 } listBox)
        {
            return;
        }

        // In right-to-left layout, Left and Right swap directions; Up and Down are unaffected.
        var rightToLeft = listBox.FlowDirection == FlowDirection.RightToLeft;
        // With no selection, the search starts from index 0.
        var current = Math.Max(0, listBox.SelectedIndex);
        // Items without a realized Control container count as enabled.
        var isEnabled = Enumerable.Range(0, listBox.Items.Count).Select(index => listBox.ContainerFromIndex(index) is not Control control || control.IsEnabled).ToArray();
        // Home and End start just outside the array, at -1 and at its length, and search inward.
        var candidate = e.Key switch
        {
            Windows.System.VirtualKey.Left => global::App.Serialization.Grid.FindNextSet(current, rightToLeft ? 1 : -1, isEnabled),
            Windows.System.VirtualKey.Right => global::App.Serialization.Grid.FindNextSet(current, rightToLeft ? -1 : 1, isEnabled),
            Windows.System.VirtualKey.Up => global::App.Serialization.Grid.FindNextSet(current, -1, isEnabled),
            Windows.System.VirtualKey.Down => global::App.Serialization.Grid.FindNextSet(current, 1, isEnabled),
            Windows.System.VirtualKey.Home => global::App.Serialization.Grid.FindNextSet(-1, 1, isEnabled),
            Windows.System.VirtualKey.End => global::App.Serialization.Grid.FindNextSet(isEnabled.Length, -1, isEnabled),
            _ => -2
        };

        if (candidate == -2)
        {
            return;
        }

        // The key counts as handled even when no target is found, which stops the ListBox's own
        // handling of that key.
        e.Handled = true;
        if (candidate < 0 || candidate >= listBox.Items.Count)
        {
            return;
        }

        listBox.SelectedIndex = candidate;
        (listBox.ContainerFromIndex(candidate) as Control)?.Focus(FocusState.Keyboard);
    }
}
