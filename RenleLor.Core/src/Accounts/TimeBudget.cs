namespace Accounts;

public static class TimeBudget
{
    /// <summary>True when two lengths and the gap between them fit the available length; an infinite or NaN limit always fits.</summary>
    public static bool FitsWithinBudget(double first, double second, double gap, double available)
    {
        // The half-unit slack lets totals up to 0.5 over the limit still fit; a negative gap counts
        // as zero.
        return double.IsInfinity(available) || double.IsNaN(available) || first + Math.Max(0d, gap) + second <= available + 0.5;
    }
}
