using App.Metadata;

namespace App.Serialization;

/// <summary>
/// Checks the process at the other end of a service pipe before any command is exchanged.
/// A failed or throwing check always rejects the connection.
/// </summary>
public static class ArgumentValidator
{
    /// <summary>
    /// Rejects the connection unless the pipe is owned by the local system account, is served from
    /// session 0 and is served by the running service's process.
    /// </summary>
    public static void VerifyServer(IStreamCounters pipe)
    {
        ArgumentNullException.ThrowIfNull(pipe, StringResources.CachedString723());
        // Checks run in this order and stop at the first false, so the session and process are
        // queried only for a pipe owned by the local system account.
        Require(() => pipe.IsOwnedBySystem() && pipe.GetServerSessionId() == 0 && IsServiceProcess(pipe));
    }

    /// <summary>Rejects the connection unless the pipe is served by the running service's process.</summary>
    public static void VerifyClient(IStreamCounters pipe)
    {
        ArgumentNullException.ThrowIfNull(pipe, StringResources.CachedString723());
        Require(() => IsServiceProcess(pipe));
    }

    private static bool IsServiceProcess(IStreamCounters pipe)
    {
        uint processId = pipe.GetServerProcessId();
        // A zero id never passes, and the server's id must match both the id recorded at open and
        // the id the service reports now.
        return processId != 0 && processId == pipe.ServiceProcessId && pipe.GetRunningServiceProcessId() == processId;
    }

    private static void Require(Func<bool> check)
    {
        bool passed;

        try
        {
            passed = check.Invoke();
        }
        catch (Exception)
        {
            // Any exception, such as a failed Win32 query, counts as a failed check.
            passed = false;
        }

        if (!passed)
        {
            throw new IpcException(StringResources.CachedString676());
        }
    }
}
