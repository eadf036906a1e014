using System.Runtime.InteropServices;

namespace AppHelpers;

/// <summary>
/// The user32, shell32, kernel32 and uxtheme calls behind the tray icon, its menu, the window
/// theme and the window's display scale.
/// </summary>
internal static class NativeMethods
{
    /// <summary>
    /// The runtime frees a delegate's native thunk once the delegate is collected. An instance
    /// handed to Windows as a window procedure must stay referenced for as long as the window can
    /// receive messages.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate nint WndProcDelegate(nint window, uint message, nint wParam, nint lParam);

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WndClassEx
    {
        /// <summary>
        /// Set this to Marshal.SizeOf&lt;WndClassEx&gt;() before calling RegisterClassExW. The
        /// field order and types follow WNDCLASSEXW, so reordering them breaks registration.
        /// </summary>
        public uint Size;
        public uint Style;
        public nint WindowProcedure;
        public int ClassExtra;
        public int WindowExtra;
        public nint Instance;
        public nint Icon;
        public nint Cursor;
        public nint Background;
        public string? MenuName;
        public string ClassName;
        public nint SmallIcon;
    }

    /// <summary>NOTIFYICONDATAW.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct NotifyIconData
    {
        /// <summary>
        /// Set this to the marshalled size of this struct. The field order and the fixed lengths
        /// 128, 256 and 64 must match NOTIFYICONDATAW, or every later field lands at the wrong
        /// offset.
        /// </summary>
        public uint Size;
        public nint Window;
        public uint Id;
        public uint Flags;
        public uint CallbackMessage;
        public nint Icon;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Tooltip;
        public uint State;
        public uint StateMask;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Info;
        public uint Version;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string InfoTitle;
        public uint InfoFlags;
        public Guid Item;
        public nint BalloonIcon;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;
    }

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    public static extern nint GetModuleHandleW(string? moduleName);

    /// <summary>
    /// Returns 0 on failure. SetLastError lets Marshal.GetLastWin32Error report the reason.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern ushort RegisterClassExW(ref WndClassEx windowClass);

    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool UnregisterClassW(string className, nint instance);

    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern nint CreateWindowExW(uint exStyle, string className, string windowName, uint style, int x, int y, int width, int height, nint parent, nint menu, nint instance, nint param);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern bool DestroyWindow(nint window);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern uint RegisterWindowMessageW(string message);

    [DllImport("user32.dll")]
    public static extern nint DefWindowProcW(nint window, uint message, nint wParam, nint lParam);

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    public static extern bool Shell_NotifyIconW(uint message, ref NotifyIconData data);

    [DllImport("user32.dll")]
    public static extern bool DestroyIcon(nint icon);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern nuint SetTimer(nint window, nuint id, uint elapse, nint timerProc);

    [DllImport("user32.dll")]
    public static extern bool KillTimer(nint window, nuint id);

    [DllImport("user32.dll")]
    public static extern int GetSystemMetrics(int index);

    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern nint LoadImageW(nint instance, string name, uint type, int width, int height, uint load);

    /// <summary>
    /// size must equal the number of bytes in resource.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern nint CreateIconFromResourceEx(byte[] resource, uint size, bool icon, uint version, int width, int height, uint flags);

    [DllImport("user32.dll")]
    public static extern nint LoadIconW(nint instance, nint name);

    [DllImport("user32.dll")]
    public static extern bool GetCursorPos(out POINT point);

    [DllImport("user32.dll")]
    public static extern nint CreatePopupMenu();

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern bool AppendMenuW(nint menu, uint flags, nuint id, string? text);

    /// <summary>
    /// The return value is the chosen item id only when flags include TPM_RETURNCMD. Otherwise it
    /// is nonzero on success.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern uint TrackPopupMenuEx(nint menu, uint flags, int x, int y, nint window, nint parameters);

    [DllImport("user32.dll")]
    public static extern bool DestroyMenu(nint menu);

    [DllImport("user32.dll")]
    public static extern bool SetForegroundWindow(nint window);

    [DllImport("user32.dll")]
    public static extern uint GetDpiForWindow(nint window);

    /// <summary>
    /// These three are imported by ordinal, not by name. The EntryPoint number decides which export
    /// is called, not the C# method name.
    /// </summary>
    [DllImport("uxtheme.dll", EntryPoint = "#133")]
    public static extern bool AllowDarkModeForWindow(nint window, bool allow);

    [DllImport("uxtheme.dll", EntryPoint = "#135")]
    public static extern int SetPreferredAppMode(int mode);

    [DllImport("uxtheme.dll", EntryPoint = "#136")]
    public static extern void FlushMenuThemes();
}
