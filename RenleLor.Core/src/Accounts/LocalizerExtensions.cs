using System.Globalization;
using App.Serialization;

namespace Accounts;

/// <summary>
/// Lookups on an ILocalizer. A key with no resource comes back as it is.
/// </summary>
public static class LocalizerExtensions
{
    public static string Localize(this ILocalizer localizer, string key) => localizer.Translate(key) ?? key;

    /// <summary>Localizes the resource of an error code.</summary>
    public static string LocalizeKey(ILocalizer localizer, string code) => Localize(localizer, ResourceKeys.ToResourceKey(code));

    /// <summary>Localizes a code, such as a country code, by its upper-case form.</summary>
    public static string LocalizeUpper(ILocalizer localizer, string code) => Localize(localizer, code.ToUpperInvariant());
}

/// <summary>
/// Resource keys of codes: dots become underscores, so "net.tls" has the key "net_tls".
/// </summary>
public static class ResourceKeys
{
    public static string ToResourceKey(string code) => code.Replace('.', '_');

    public static string MapStatusTitle(string mode) => ToResourceKey(mode) + "_title";

    public static string MapStatusDetail(string mode) => ToResourceKey(mode) + "_detail";
}

/// <summary>
/// The languages the app offers, and their names in their own language.
/// </summary>
public static class CultureCatalog
{
    public static IReadOnlyList<string> SupportedTags => LanguageCodes.AllLanguages;

    public static IReadOnlyList<string> DisplayNames { get; } = SupportedTags.Select(NativeName).ToArray();

    /// <summary>
    /// Chinese tags for the simplified script (zh, zh-CN, zh-SG, zh-Hans-...) become zh-Hans;
    /// every other tag is returned as it is.
    /// </summary>
    public static string NormalizeChineseVariant(string tag)
    {
        if (string.Equals(tag, "zh", StringComparison.OrdinalIgnoreCase)
            || string.Equals(tag, "zh-CN", StringComparison.OrdinalIgnoreCase)
            || string.Equals(tag, "zh-SG", StringComparison.OrdinalIgnoreCase)
            || tag.StartsWith(LanguageCodes.SimplifiedChinese, StringComparison.OrdinalIgnoreCase))
        {
            return LanguageCodes.SimplifiedChinese;
        }

        return tag;
    }

    private static string NativeName(string tag)
    {
        try
        {
            return CultureInfo.GetCultureInfo(tag).NativeName;
        }
        catch (CultureNotFoundException)
        {
            return tag;
        }
    }
}
