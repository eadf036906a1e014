namespace Accounts;

public static class TimeBudget
{
    /// <summary>True when the spent and pending time fit the budget; an infinite or NaN budget always fits.</summary>
    public static bool FitsWithinBudget(double elapsed, double pending, double extra, double budget)
    {
        // The half-unit slack lets totals up to 0.5 over budget still fit; negative extra counts
        // as zero.
        return double.IsInfinity(budget) || double.IsNaN(budget) || elapsed + Math.Max(0d, extra) + pending <= budget + 0.5;
    }
}
