using App.Metadata;

namespace Accounts;

/// <summary>A localizable command: a resource key with its arguments.</summary>
public sealed record ExecutableCommand(string Key, IReadOnlyList<string> Arguments, bool ExpandArguments)
{
    public static ExecutableCommand Literal(string key, params string[] values)
    {
        return new ExecutableCommand(key, values, false);
    }

    public static ExecutableCommand Expanded(string key, params string[] values)
    {
        return new ExecutableCommand(key, values, true);
    }

    /// <summary>
    /// Uses the resource key for the value when the localizer knows it; otherwise falls back to a
    /// fixed key with the raw value as argument.
    /// </summary>
    public static ExecutableCommand FromHostEntry(ILocalizer localizer, string value)
    {
        ArgumentNullException.ThrowIfNull(localizer, StringResources.CachedString180());
        string key = ResourceKeys.ToResourceKey(value);
        if (localizer.Translate(key) == null)
        {
            return Expanded(StringResources.CachedString329(), new[] { value });
        }
        return Expanded(key, Array.Empty<string>());
    }

    public string Resolve(ILocalizer localizer)
    {
        ArgumentNullException.ThrowIfNull(localizer, StringResources.CachedString180());
        // With no arguments the key is localized directly instead of formatted, so braces in the
        // text are not treated as placeholders.
        if (Arguments.Count != 0)
        {
            return localizer.Format(Key, Arguments.Cast<object>().ToArray());
        }
        return LocalizerExtensions.Localize(localizer, Key);
    }
}
