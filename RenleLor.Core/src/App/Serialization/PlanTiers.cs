/*
 * Plan tier names, as two constants for use in source and as AllTiers, which is read from
 * StringResources when the class initializes.
 */
using System.Collections.Generic;
using App.Metadata;

namespace App.Serialization;

public static class PlanTiers
{
    public const string FreeTier = "free";
    public const string PremiumTier = "premium";

    private static readonly IReadOnlyList<string> allTiers = [StringResources.CachedString701(), StringResources.CachedString56()];

    public static IReadOnlyList<string> AllTiers => allTiers;
}
