using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace App.Models;

/// <summary>
/// The kernel32 and advapi32 calls PipeServiceClient makes to open the service pipe and check its
/// server. Windows only.
/// </summary>
internal static class NativeMethods
{
    /// <summary>
    /// CreateFile signals failure with -1, not 0, so compare its result with this value rather than
    /// with zero.
    /// </summary>
    public static readonly nint InvalidHandleValue = -1;

    [DllImport("kernel32.dll", EntryPoint = "CreateFileW", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern nint CreateFile(string fileName, uint desiredAccess, uint shareMode, nint securityAttributes, uint creationDisposition, uint flagsAndAttributes, nint templateFile);

    [DllImport("kernel32.dll", EntryPoint = "WaitNamedPipeW", CharSet = CharSet.Unicode, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool WaitNamedPipe(string name, uint timeout);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool GetNamedPipeServerSessionId(SafePipeHandle pipe, out uint sessionId);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool GetNamedPipeServerProcessId(SafePipeHandle pipe, out uint processId);

    [DllImport("kernel32.dll")]
    public static extern nint LocalFree(nint memory);

    /// <summary>
    /// Returns a Win32 error code directly, 0 on success, instead of setting the last error. The
    /// descriptor must be released with LocalFree, and owner points into it, so read owner before
    /// freeing.
    /// </summary>
    [DllImport("advapi32.dll")]
    public static extern uint GetSecurityInfo(SafePipeHandle handle, uint objectType, uint securityInfo, out nint owner, nint group, nint dacl, nint sacl, out nint securityDescriptor);

    [DllImport("advapi32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool IsWellKnownSid(nint sid, uint wellKnownSidType);

    /// <summary>
    /// OpenSCManager and OpenService both return 0 on failure. Every nonzero handle from them is
    /// closed with CloseServiceHandle.
    /// </summary>
    [DllImport("advapi32.dll", EntryPoint = "OpenSCManagerW", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern nint OpenSCManager(string? machineName, string? databaseName, uint desiredAccess);

    [DllImport("advapi32.dll", EntryPoint = "OpenServiceW", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern nint OpenService(nint manager, string serviceName, uint desiredAccess);

    /// <summary>
    /// bufferSize is the marshalled size of ServiceStatusProcess.
    /// </summary>
    [DllImport("advapi32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool QueryServiceStatusEx(nint service, int infoLevel, out ServiceStatusProcess status, int bufferSize, out uint bytesNeeded);

    [DllImport("advapi32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool CloseServiceHandle(nint handle);

    /// <summary>SERVICE_STATUS_PROCESS.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ServiceStatusProcess
    {
        /// <summary>
        /// Nine 4-byte fields in SERVICE_STATUS_PROCESS order, 36 bytes in all. The native call
        /// fills them by position.
        /// </summary>
        public uint ServiceType;
        public uint CurrentState;
        public uint ControlsAccepted;
        public uint Win32ExitCode;
        public uint ServiceSpecificExitCode;
        public uint CheckPoint;
        public uint WaitHint;
        public uint ProcessId;
        public uint ServiceFlags;
    }
}
