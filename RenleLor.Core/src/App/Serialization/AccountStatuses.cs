/*
 * Account status names, as three constants for use in source and as AllStatuses, which holds three
 * values read from StringResources when the class initializes.
 */
using System.Collections.Generic;
using App.Metadata;

namespace App.Serialization;

public static class AccountStatuses
{
    public const string NormalStatus = "normal";
    public const string ExpiredStatus = "expired";
    public const string UnknownStatus = "unknown";

    private static readonly IReadOnlyList<string> allStatuses = [
        StringResources.CachedString7(),
        StringResources.CachedString699(),
        StringResources.CachedString700(),
        ];

    public static IReadOnlyList<string> AllStatuses => allStatuses;
}
