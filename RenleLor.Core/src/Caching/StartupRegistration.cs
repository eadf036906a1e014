using System.Security;
using System.Text;
using Accounts;
using App.Metadata;

namespace Caching;

/// <summary>Registers the executable to start hidden when the user logs in.</summary>
public sealed class StartupRegistration : IToggleable
{
    public const string AppName = "RenleLor";
    public const string HiddenArgument = "--hidden";

    private readonly ISecureStore store;
    private readonly string executable;

    public StartupRegistration(ISecureStore store, string? executable)
    {
        // A null store is rejected; a null executable falls back to a resource string and is then
        // judged by IsEnabled.
        this.store = store ?? throw new ArgumentNullException(StringResources.CachedString779());
        this.executable = executable ?? StringResources.CachedString23();
    }

    /// <summary>True when the executable path is usable for registration.</summary>
    public bool IsEnabled => executable.Length > 0 && Path.IsPathFullyQualified(executable) && !executable.Contains('"', StringComparison.Ordinal);

    /// <summary>
    /// Wraps the path in resource-defined delimiters; IsEnabled rejects paths containing a double
    /// quote.
    /// </summary>
    public static string Quote(string value)
    {
        return StringResources.CachedString780() + value + StringResources.CachedString781();
    }

    public static string? ExtractExecutable(string? commandLine)
    {
        if (string.IsNullOrWhiteSpace(commandLine))
        {
            return null;
        }
        string trimmed = commandLine.TrimStart();
        // A quoted path ends at the next quote; an empty pair or missing close quote gives null.
        // Example: "\"C:\\a b\\x.exe\" --hidden" gives "C:\\a b\\x.exe".
        if (trimmed[0] == '"')
        {
            int end = trimmed.IndexOf('"', 1);
            if (end <= 1)
            {
                return null;
            }
            return trimmed.Substring(1, end - 1);
        }
        // Unquoted input stops at the first space, so an unquoted path with spaces is cut short.
        int space = trimmed.IndexOf(' ');
        if (space >= 0)
        {
            return trimmed.Substring(0, space);
        }
        return trimmed;
    }

    /// <summary>True when the low bit of the first approval byte is set.</summary>
    public static bool HasApprovalFlag(byte[]? value)
    {
        // Null or empty data counts as not approved.
        return value != null && value.Length > 0 && (value[0] & 1) == 1;
    }

    public static bool HasHiddenFlag(IEnumerable<string>? arguments)
    {
        if (arguments != null)
        {
            // Arguments are trimmed and compared case-insensitively; null entries never match.
            return arguments.Any(argument => string.Equals(argument?.Trim(), StringResources.CachedString841(), StringComparison.OrdinalIgnoreCase));
        }
        return false;
    }

    public static bool HasHiddenFlagIn(string? commandLine)
    {
        return HasHiddenFlag(SplitCommandLine(commandLine));
    }

    public static IEnumerable<string> SplitCommandLine(string? commandLine)
    {
        if (string.IsNullOrEmpty(commandLine))
        {
            yield break;
        }
        var current = new StringBuilder();
        bool inQuotes = false;
        bool hasToken = false;
        foreach (char ch in commandLine)
        {
            // Quotes toggle grouping and are dropped; a bare "" still yields an empty token.
            // Example: a "b c" gives a and b c.
            if (ch == '"')
            {
                inQuotes = !inQuotes;
                hasToken = true;
            }
            else if (char.IsWhiteSpace(ch) && !inQuotes)
            {
                if (hasToken)
                {
                    yield return current.ToString();
                    current.Clear();
                    hasToken = false;
                }
            }
            else
            {
                current.Append(ch);
                hasToken = true;
            }
        }
        if (hasToken)
        {
            yield return current.ToString();
        }
    }

    public bool Probe()
    {
        if (!IsEnabled)
        {
            return false;
        }
        try
        {
            // Enabled only when a command is stored and the approval bit is clear; expected I/O or
            // permission errors read as disabled.
            return ExtractExecutable(store.GetLauncherPath()) != null && !HasApprovalFlag(store.GetApprovalState());
        }
        catch (Exception ex) when (IsExpected(ex))
        {
            return false;
        }
    }

    public bool SetEnabled(bool enabled)
    {
        if (!IsEnabled)
        {
            return false;
        }
        try
        {
            if (enabled)
            {
                // ClearApprovalState follows the write, so Probe reads the new entry back as enabled.
                store.SetLauncherPath(Quote(executable));
                store.ClearApprovalState();
            }
            else
            {
                store.RemoveLauncherPath();
            }
        }
        catch (Exception ex) when (IsExpected(ex))
        {
            return false;
        }
        // Success means the stored state now matches the request, not just that the write went
        // through.
        return Probe() == enabled;
    }

    public void Reset()
    {
        if (!IsEnabled)
        {
            return;
        }
        try
        {
            string? current = store.GetLauncherPath();
            // Only rewrites an existing entry whose path differs, ignoring case; a missing entry
            // is left absent.
            if (current != null && !string.Equals(current, Quote(executable), StringComparison.OrdinalIgnoreCase))
            {
                store.SetLauncherPath(Quote(executable));
            }
        }
        catch (Exception ex) when (IsExpected(ex))
        {
        }
    }

    /// <summary>
    /// Only I/O, access and security errors are absorbed; anything else propagates.
    /// </summary>
    private static bool IsExpected(Exception ex)
    {
        return ex is IOException || ex is UnauthorizedAccessException || ex is SecurityException;
    }
}
