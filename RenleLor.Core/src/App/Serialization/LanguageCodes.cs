/*
 * Supported language codes, as two constants for use in source and as AllLanguages, which is read
 * from StringResources when the class initializes.
 */
using System.Collections.Generic;
using App.Metadata;

namespace App.Serialization;

public static class LanguageCodes
{
    public const string English = "en";
    public const string SimplifiedChinese = "zh-Hans";

    private static readonly IReadOnlyList<string> allLanguages = [
        StringResources.CachedString410(),
        StringResources.CachedString407(),
        ];

    public static IReadOnlyList<string> AllLanguages => allLanguages;
}
