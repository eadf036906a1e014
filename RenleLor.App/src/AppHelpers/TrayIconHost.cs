/*
 * Owns a notification-area icon through a hidden message window. Show registers a window class,
 * creates the window, loads one icon per connection state and adds the icon. Update swaps the icon
 * and tooltip, and Dispose tears everything down in reverse order. Native callbacks reach the
 * instance through one static pointer and the window procedure. That procedure forwards tray
 * clicks to events, re-adds the icon when the taskbar is recreated and drives a one-second retry
 * timer. If the timer cannot start, or the icon still cannot be added after twenty ticks, the
 * failed handlers run once.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace AppHelpers;

internal sealed class TrayIconHost : IDisposable
{
    private const string TrayWindowClass = "RenleLor.TrayOwner";
    private const uint TrayIconId = 1;
    private const uint TrayCallbackMessage = 0x00008001;
    private const uint RetryTimerId = 1;
    private const uint TaskbarCreatedMessageRetryMs = 1000;
    private const int TaskbarCreatedRetryAttempts = 20;
    private const int ERROR_CLASS_ALREADY_EXISTS = 1410;
    /// <summary>
    /// Held in a static field so the delegate whose function pointer is given to the window class
    /// stays reachable for the whole process.
    /// </summary>
    private static readonly NativeMethods.WndProcDelegate windowProcedureDelegate = WindowProcedure;
    /// <summary>
    /// Single routing target for the static window procedure. It is set just before the window is
    /// created and cleared on failure or disposal, and messages for any other window get default
    /// processing.
    /// </summary>
    private static TrayIconHost? hookedInstance;

    /// <summary>
    /// Maps each tray state to the handle shown for it; several states may share one fallback
    /// handle.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<global::RenleLor.Core.ViewModels.TrayIconState, nint> iconHandles = [];
    /// <summary>
    /// Handles this instance created and must destroy; a shared fallback appears here only once.
    /// </summary>
    private readonly System.Collections.Generic.List<nint> loadedIconHandles = [];
    private nint hwnd;
    private nint moduleHandle;
    /// <summary>
    /// Zero until Show registers the TaskbarCreated message; HandleMessage tests for zero so no
    /// message is mistaken for it before then.
    /// </summary>
    private uint taskbarCreatedMessage;
    /// <summary>
    /// Result of NIM_SETVERSION; it selects how HandleTrayMessage decodes the callback parameters.
    /// </summary>
    private bool notifyIconVersion4;
    private global::RenleLor.Core.ViewModels.TrayIconState currentState =
        global::RenleLor.Core.ViewModels.TrayIconState.Disconnected;
    private string currentTooltip = "RenleLor";
    /// <summary>
    /// Failed timer ticks since the last schedule, compared against TaskbarCreatedRetryAttempts.
    /// </summary>
    private int taskbarCreatedCheckCount;
    /// <summary>
    /// True while the retry timer is running; Show counts a pending retry as success.
    /// </summary>
    private bool taskbarCreatedRetryAllowed;
    private bool iconVisible;
    private bool disposed;
    /// <summary>
    /// Latches after the first failure report, so the failed handlers run at most once per
    /// instance.
    /// </summary>
    private bool exitRequested;

    private event EventHandler? clicked;
    public event EventHandler<(int X, int Y)>? RightActivate;
    private event EventHandler? failed;
    public event EventHandler<bool>? SessionEnding;

    public void AddClicked(EventHandler handler)
    {
        clicked += handler;
    }

    public void RemoveClicked(EventHandler handler)
    {
        clicked -= handler;
    }

    public void AddFailed(EventHandler handler)
    {
        failed += handler;
    }

    public void RemoveFailed(EventHandler handler)
    {
        failed -= handler;
    }

    public bool IsIconVisible()
    {
        return iconVisible;
    }

    /// <summary>
    /// Zero before Show creates the window and after Dispose.
    /// </summary>
    public nint GetWindowHandle()
    {
        return hwnd;
    }

    /// <summary>
    /// Returns true when the icon is on the taskbar or a retry is still pending. A second call
    /// while the window exists only reports that status and ignores its arguments; use Update to
    /// change state and tooltip afterwards.
    /// </summary>
    public bool Show(global::RenleLor.Core.ViewModels.TrayIconState state, string tooltip)
    {
        ObjectDisposedException.ThrowIf(disposed, this);
        if (hwnd != nint.Zero)
        {
            return taskbarCreatedRetryAllowed || IsIconVisible();
        }

        currentState = state;
        currentTooltip = tooltip;
        moduleHandle = NativeMethods.GetModuleHandleW(null);

        NativeMethods.WndClassEx windowClass = new()
        {
            Size = (uint)Marshal.SizeOf<NativeMethods.WndClassEx>(),
            WindowProcedure = Marshal.GetFunctionPointerForDelegate(windowProcedureDelegate),
            Instance = moduleHandle,
            ClassName = TrayWindowClass,
        };
        // An existing registration of the class is reused; any other registration error fails Show
        // with nothing created.
        if (NativeMethods.RegisterClassExW(ref windowClass) == 0 &&
            Marshal.GetLastWin32Error() != ERROR_CLASS_ALREADY_EXISTS)
        {
            return false;
        }

        // Set before creation, but hwnd is still zero while CreateWindowExW runs, so messages sent
        // during creation fall through to default processing.
        hookedInstance = this;
        // A zero-sized popup tool window created without a visible style; it only owns the icon
        // and receives callback, timer and broadcast messages.
        hwnd = NativeMethods.CreateWindowExW(
            0x00000080u, // WS_EX_TOOLWINDOW
            TrayWindowClass,
            "RenleLor",
            0x80000000u, // WS_POPUP
            0,
            0,
            0,
            0,
            nint.Zero,
            nint.Zero,
            moduleHandle,
            nint.Zero);
        if (hwnd == nint.Zero)
        {
            // Undo the hook and the class registration before reporting failure.
            hookedInstance = null;
            NativeMethods.UnregisterClassW(TrayWindowClass, moduleHandle);
            return false;
        }

        // The shell broadcasts this registered message when the taskbar is created again, and
        // HandleMessage re-adds the icon on it.
        taskbarCreatedMessage = NativeMethods.RegisterWindowMessageW("TaskbarCreated");
        // Icons must be loaded before AddIcon, which reads the handle for currentState.
        LoadTrayIcons();
        // A failed add starts the retry timer instead of failing Show.
        if (!AddIcon())
        {
            ScheduleTaskbarCreatedRetry();
        }

        return IsIconVisible() || taskbarCreatedRetryAllowed;
    }

    /// <summary>
    /// State and tooltip are always stored, so a later AddIcon after a retry or taskbar restart
    /// shows the newest values; the shell is told only while the icon is visible.
    /// </summary>
    public void Update(global::RenleLor.Core.ViewModels.TrayIconState state, string tooltip)
    {
        currentState = state;
        currentTooltip = tooltip;
        if (!IsIconVisible() || disposed)
        {
            return;
        }

        NativeMethods.NotifyIconData updateData = BaseData(0x00000086u); // NIF_ICON | NIF_TIP | NIF_SHOWTIP
        updateData.Icon = IconHandle(currentState);
        updateData.Tooltip = tooltip;
        _ = NativeMethods.Shell_NotifyIconW(1u, ref updateData); // NIM_MODIFY
    }

    /// <summary>
    /// Repeat calls do nothing. The timer and icon are removed while hwnd is still valid, then the
    /// window, class and icon handles go. The static hook is cleared only if it still points here.
    /// </summary>
    public void Dispose()
    {
        if (disposed)
        {
            return;
        }

        disposed = true;
        StopTaskbarCreatedRetry();
        RemoveIcon();

        if (hwnd != nint.Zero)
        {
            _ = NativeMethods.DestroyWindow(hwnd);
            hwnd = nint.Zero;
        }

        _ = NativeMethods.UnregisterClassW(TrayWindowClass, moduleHandle);

        // Only handles created from files or bytes are destroyed; the stock icon from LoadIconW is
        // never added to this list.
        foreach (nint iconHandle in loadedIconHandles)
        {
            _ = NativeMethods.DestroyIcon(iconHandle);
        }

        loadedIconHandles.Clear();
        iconHandles.Clear();

        if (hookedInstance == this)
        {
            hookedInstance = null;
        }
    }

    /// <summary>
    /// Needs both a visible icon and a live window, since the delete request is addressed by hwnd
    /// and id.
    /// </summary>
    private void RemoveIcon()
    {
        if (!IsIconVisible() || hwnd == nint.Zero)
        {
            return;
        }

        NativeMethods.NotifyIconData deleteData = BaseData(0);
        _ = NativeMethods.Shell_NotifyIconW(2u, ref deleteData); // NIM_DELETE
        iconVisible = false;
    }

    /// <summary>
    /// NIM_ADD is tried first; if the shell refuses, NIM_MODIFY covers an icon that already exists
    /// for this window and id. Success also stops any retry timer.
    /// </summary>
    private bool AddIcon()
    {
        NativeMethods.NotifyIconData addData = BaseData(0x00000087u); // NIF_MESSAGE | NIF_ICON | NIF_TIP | NIF_SHOWTIP
        addData.CallbackMessage = TrayCallbackMessage;
        addData.Icon = IconHandle(currentState);
        addData.Tooltip = currentTooltip;
        if (!NativeMethods.Shell_NotifyIconW(0u, ref addData) && // NIM_ADD
            !NativeMethods.Shell_NotifyIconW(1u, ref addData)) // NIM_MODIFY
        {
            return false;
        }

        addData.Version = 4u; // NOTIFYICON_VERSION_4
        // If the version request fails, the icon still counts as added and callbacks are decoded
        // in the older format.
        notifyIconVersion4 = NativeMethods.Shell_NotifyIconW(4u, ref addData); // NIM_SETVERSION
        iconVisible = true;
        StopTaskbarCreatedRetry();
        return true;
    }

    /// <summary>
    /// Every call resets the failure count, so a fresh failure grants another full twenty ticks
    /// even while the timer is already running; the timer itself is started only once. A timer that
    /// cannot start requests exit at once.
    /// </summary>
    private void ScheduleTaskbarCreatedRetry()
    {
        taskbarCreatedCheckCount = 0;
        if (taskbarCreatedRetryAllowed)
        {
            return;
        }

        if (NativeMethods.SetTimer(hwnd, (nuint)RetryTimerId, TaskbarCreatedMessageRetryMs, nint.Zero) == nuint.Zero)
        {
            RequestExitFromTray();
            return;
        }

        taskbarCreatedRetryAllowed = true;
    }

    private void StopTaskbarCreatedRetry()
    {
        if (taskbarCreatedRetryAllowed && hwnd != nint.Zero)
        {
            _ = NativeMethods.KillTimer(hwnd, (nuint)RetryTimerId);
        }

        taskbarCreatedRetryAllowed = false;
    }

    /// <summary>
    /// Runs on each retry timer tick. With a 1000 ms period and twenty attempts, the failed
    /// handlers run about twenty seconds after the last schedule if every add fails.
    /// </summary>
    private void RetryTaskbarCreatedCheck()
    {
        if (AddIcon())
        {
            return;
        }

        taskbarCreatedCheckCount += 1;
        if (taskbarCreatedCheckCount >= TaskbarCreatedRetryAttempts)
        {
            StopTaskbarCreatedRetry();
            RequestExitFromTray();
        }
    }

    private void RequestExitFromTray()
    {
        if (exitRequested)
        {
            return;
        }

        exitRequested = true;
        failed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Every request shares this window and id, so add, modify, version and delete all address the
    /// same icon. Text fields start empty, and callers fill in what their flags use.
    /// </summary>
    private NativeMethods.NotifyIconData BaseData(uint flags)
    {
        NativeMethods.NotifyIconData data = new();
        data.Size = (uint)Marshal.SizeOf<NativeMethods.NotifyIconData>();
        data.Window = hwnd;
        data.Id = TrayIconId;
        data.Flags = flags;
        data.Tooltip = string.Empty;
        data.Info = string.Empty;
        data.InfoTitle = string.Empty;
        return data;
    }

    /// <summary>
    /// Zero for a state with no loaded icon, as before LoadTrayIcons runs or after Dispose clears
    /// the map.
    /// </summary>
    private nint IconHandle(global::RenleLor.Core.ViewModels.TrayIconState state) =>
        iconHandles.TryGetValue(state, out var iconHandle)
            ? iconHandle
            : nint.Zero;

    private void LoadTrayIcons()
    {
        var width = NativeMethods.GetSystemMetrics(49); // SM_CXSMICON
        var height = NativeMethods.GetSystemMetrics(50); // SM_CYSMICON
        // A system that reports no small-icon size gets 16 by 16.
        if (width <= 0 || height <= 0)
        {
            width = height = 16;
        }

        nint fallback = nint.Zero;
        foreach (var assetState in new[]
        {
            (Resources.ResourceStrings.DisconnectedTrayIconName(), global::RenleLor.Core.ViewModels.TrayIconState.Disconnected),
            (Resources.ResourceStrings.ConnectingTrayIconName(), global::RenleLor.Core.ViewModels.TrayIconState.Connecting),
            (Resources.ResourceStrings.ConnectedTrayIconName(), global::RenleLor.Core.ViewModels.TrayIconState.Connected),
        })
        {
            (string Name, global::RenleLor.Core.ViewModels.TrayIconState State) icon = assetState;
            var path = Path.Combine(AppContext.BaseDirectory, Resources.ResourceStrings.BrandingDirectoryName(), Resources.ResourceStrings.TrayIconDirectoryName(), $"{icon.Name}.ico");
            nint loaded = NativeMethods.LoadImageW(
                nint.Zero,
                path,
                1u, // IMAGE_ICON
                width,
                height,
                0x00000010u); // LR_LOADFROMFILE
            if (loaded != nint.Zero)
            {
                loadedIconHandles.Add(loaded);
            }

            // A missing file uses a shared fallback, built at most once and reused for later
            // states; if building it returns zero, the next missing state tries again.
            if (loaded == nint.Zero)
            {
                fallback = fallback == nint.Zero
                    ? LoadMaterialIconFallback(width, height)
                    : fallback;
                loaded = fallback;
            }

            iconHandles[icon.State] = loaded;
        }
    }

    /// <summary>
    /// Tries the fallback icon file's bytes first. A read error of the two caught kinds, or a zero
    /// handle, ends at the system application icon, which is not tracked for destruction.
    /// </summary>
    private nint LoadMaterialIconFallback(int width, int height)
    {
        try
        {
            byte[] icoBytes = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, Resources.ResourceStrings.BrandingDirectoryName(), Resources.ResourceStrings.TrayFallbackIconName()));
            if (NativeMethods.CreateIconFromResourceEx(
                    icoBytes,
                    (uint)icoBytes.Length,
                    true,
                    0x00030000u,
                    width,
                    height,
                    0u) is var resourceIcon &&
                resourceIcon != nint.Zero)
            {
                loadedIconHandles.Add(resourceIcon);
                return resourceIcon;
            }
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }

        return NativeMethods.LoadIconW(nint.Zero, (nint)32512); // IDI_APPLICATION
    }

    /// <summary>
    /// When HandleMessage returns true the message counts as handled and zero is returned.
    /// Otherwise, or when it throws, the message goes to DefWindowProcW, so no exception escapes
    /// into native code.
    /// </summary>
    private static nint WindowProcedure(nint window, uint message, nint wParam, nint lParam)
    {
        try
        {
            var instance = hookedInstance;
            if (instance is not null && instance.hwnd == window && instance.HandleMessage(message, wParam, lParam))
            {
                return nint.Zero;
            }
        }
        catch (Exception)
        {
        }

        return NativeMethods.DefWindowProcW(window, message, wParam, lParam);
    }

    private bool HandleMessage(uint message, nint wParam, nint lParam)
    {
        if (message == TrayCallbackMessage)
        {
            HandleTrayMessage(wParam, lParam);
            return true;
        }

        // The taskbar was rebuilt and the old icon is gone, so it is marked hidden and added
        // again, with retries scheduled if that fails. A disposed host only marks it hidden.
        if (taskbarCreatedMessage != 0 && message == taskbarCreatedMessage)
        {
            iconVisible = false;
            if (!disposed && !AddIcon())
            {
                ScheduleTaskbarCreatedRetry();
            }

            return true;
        }

        // wParam 1 is RetryTimerId, the timer started by ScheduleTaskbarCreatedRetry.
        if (message == 0x0113 && wParam == 1) // WM_TIMER
        {
            RetryTaskbarCreatedCheck();
            return true;
        }

        // Listeners get false for the query; returning false lets default processing answer it.
        if (message == 0x0011) // WM_QUERYENDSESSION
        {
            SessionEnding?.Invoke(this, false);
            return false;
        }

        // A nonzero wParam means the session is really ending; the icon is removed even if a
        // listener throws.
        if (message == 0x0016 && wParam != nint.Zero) // WM_ENDSESSION
        {
            try
            {
                SessionEnding?.Invoke(this, true);
            }
            finally
            {
                RemoveIcon();
            }
        }

        return false;
    }

    private void HandleTrayMessage(nint wParam, nint lParam)
    {
        // The low word of lParam carries the event code in both formats.
        uint eventCode = (uint)(lParam.ToInt64() & 0xffff);
        // In version 4 the shell packs the screen point into wParam, and the short casts
        // sign-extend each half so points left of or above the primary monitor stay negative.
        // Example: wParam 0xFFF60064 gives X 100 and Y -10.
        if (notifyIconVersion4)
        {
            long position = wParam.ToInt64();
            int pointX = (short)(position & 0xffff);
            int pointY = (short)((position >> 16) & 0xffff);
            switch (eventCode)
            {
                case 0x007B: // WM_CONTEXTMENU
                    RightActivate?.Invoke(this, (pointX, pointY));
                    break;
                case 0x0400: // NIN_SELECT
                case 0x0401: // NIN_KEYSELECT
                case 0x0405: // NIN_BALLOONUSERCLICK
                    clicked?.Invoke(this, EventArgs.Empty);
                    break;
            }

            return;
        }

        // The older format carries no point, so the cursor position is read instead; if that read
        // fails, the right-click is dropped.
        switch (eventCode)
        {
            case 0x007B: // WM_CONTEXTMENU
            case 0x0205: // WM_RBUTTONUP
                if (NativeMethods.GetCursorPos(out var legacyPoint))
                {
                    RightActivate?.Invoke(this, (legacyPoint.X, legacyPoint.Y));
                }

                break;
            case 0x0202: // WM_LBUTTONUP
            case 0x0405: // NIN_BALLOONUSERCLICK
                clicked?.Invoke(this, EventArgs.Empty);
                break;
        }
    }
}
