using System;
using System.Collections.Generic;
using RenleLor.Core.Storage;
using RenleLor.Core.ViewModels;

namespace AppHelpers;

internal static class WindowThemeHelper
{
    private const int MinimumSystemBackdropSupportedBuild = 18362;
    private static bool unavailable;
    private static nint lastWindowHandle;

    /// <summary>
    /// Doubles "&amp;" so native menus show it literally instead of as an accelerator mark, and
    /// turns tabs into spaces.
    /// </summary>
    internal static string SanitizeText(string? value) => (value ?? string.Empty)
        .Replace("&", "&&", StringComparison.Ordinal)
        .Replace('\t', ' ');

    private static void ApplyTheme(nint windowHandle, WindowTheme requestedTheme)
    {
        // Once an entry point or DLL is missing, later calls return at once.
        if (unavailable || Environment.OSVersion.Version.Build < MinimumSystemBackdropSupportedBuild)
        {
            return;
        }

        int pref = requestedTheme switch
        {
            WindowTheme.Light => 3, // ForceLight
            WindowTheme.Dark => 2, // ForceDark
            _ => 1, // AllowDark
        };
        try
        {
            // Dark mode is allowed once per window handle; a new handle repeats the call.
            if (lastWindowHandle != windowHandle)
            {
                NativeMethods.AllowDarkModeForWindow(windowHandle, true);
                lastWindowHandle = windowHandle;
            }
            // The app mode and menu theme flush run only when the requested mode changes; -1
            // forces the first call.
            if (pref != lastAppTheme)
            {
                NativeMethods.SetPreferredAppMode(pref);
                NativeMethods.FlushMenuThemes();
                lastAppTheme = pref;
            }
        }
        catch (EntryPointNotFoundException)
        {
            unavailable = true;
        }
        catch (DllNotFoundException)
        {
            unavailable = true;
        }
    }

    private static int lastAppTheme = -1;

    /// <summary>Command ids from this value up name a recent line by its index.</summary>
    private const uint FirstLineId = 1000;

    /// <summary>
    /// Shows the tray menu at the given screen point, themed like the app, and returns the chosen
    /// action with the recent line's index, or None when the menu closed without a choice.
    /// </summary>
    internal static (TrayAction, int) ShowTrayMenu(nint owner, IReadOnlyList<TrayMenuItem> items, int x, int y, IReadOnlyList<string> servers, int selectedIndex)
    {
        ApplyTheme(owner, RenleLor.App.App.GetShellViewModel().Session.State.WindowTheme);
        nint menu = NativeMethods.CreatePopupMenu();
        try
        {
            foreach (TrayMenuItem item in items)
            {
                switch (item.Kind)
                {
                    case TrayItemKind.Status:
                        NativeMethods.AppendMenuW(menu, 0x00000003u, 0, SanitizeText(item.Text)); // MF_GRAYED | MF_DISABLED
                        break;
                    case TrayItemKind.Command:
                        NativeMethods.AppendMenuW(menu, 0, (nuint)item.Action, SanitizeText(item.Text));
                        break;
                    case TrayItemKind.Separator:
                        NativeMethods.AppendMenuW(menu, 0x00000800u, 0, null); // MF_SEPARATOR
                        break;
                    case TrayItemKind.Submenu:
                        // The submenu is destroyed with the menu that owns it.
                        nint lines = NativeMethods.CreatePopupMenu();
                        for (int index = 0; index < servers.Count; index++)
                            NativeMethods.AppendMenuW(lines, index == selectedIndex ? 0x00000008u : 0, FirstLineId + (uint)index, SanitizeText(servers[index])); // MF_CHECKED
                        NativeMethods.AppendMenuW(menu, 0x00000010u, (nuint)lines, SanitizeText(item.Text)); // MF_POPUP
                        break;
                }
            }

            // The owner must be in the foreground, or the menu does not close when the user clicks
            // elsewhere.
            NativeMethods.SetForegroundWindow(owner);
            uint chosen = NativeMethods.TrackPopupMenuEx(menu, 0x0100u | 0x0080u | 0x0002u, x, y, owner, nint.Zero); // TPM_RETURNCMD | TPM_NONOTIFY | TPM_RIGHTBUTTON
            return chosen >= FirstLineId ? (TrayAction.ConnectLine, (int)(chosen - FirstLineId)) : ((TrayAction)chosen, 0);
        }
        finally
        {
            NativeMethods.DestroyMenu(menu);
        }
    }
}
