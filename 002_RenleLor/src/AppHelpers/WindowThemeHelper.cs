using System;
using RenleLor.Core.Storage;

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
}
