using System.Linq;
using App.Metadata;

namespace Accounts;

/// <summary>
/// The price block for one plan row: a primary price string, optional
/// original price, optional saving badge and optional per-month reference.
/// </summary>
public sealed class PriceOffer
{
    internal PriceOffer(string id, string planName, string price, string discountText,
        string? originalPriceText, string? savingText,
        string? perMonthText, string periodText, bool isPopular)
    {
        this.Id = id;
        this.GetPlanName = planName;
        this.GetPrice = price;
        this.GetDiscountText = discountText;
        this.OriginalPrice = originalPriceText;
        this.SavingText = savingText;
        this.PerMonthText = perMonthText;
        this.GetPeriodText = periodText;
        this.IsPopular = isPopular;

        // Only these four parts go into the summary. The original price and the period text are
        // never included, and null or empty parts are skipped so no separator is doubled.
        string[] parts = [price, discountText, savingText, perMonthText];
        this.GetSummary = string.Join(StringResources.CachedString201(), parts.Where(static s => !string.IsNullOrEmpty(s)));
    }

    public string Id { get; }

    public string GetPlanName { get; }

    public string GetPrice { get; }

    public bool HasPrice => this.GetPrice.Length > 0;

    public string GetDiscountText { get; }

    /// <summary>
    /// The Has* flags below test only for null. An empty string therefore counts as given here but
    /// is still left out of GetSummary.
    /// </summary>
    public string? OriginalPrice { get; }
    /// <summary>Whether an original price is given.</summary>
    public bool HasOriginalPrice => this.OriginalPrice != null;

    public string? SavingText { get; }
    /// <summary>Whether a saving badge is given.</summary>
    public bool HasSavingText => this.SavingText != null;

    public string? PerMonthText { get; }
    /// <summary>Whether a per-month reference is given.</summary>
    public bool HasPerMonthText => PerMonthText != null;

    public string GetPeriodText { get; }

    /// <summary>
    /// Unlike the other flags, this reads Length, so the period text must not be null. An empty
    /// text means no period.
    /// </summary>
    public bool HasPeriod => GetPeriodText.Length > 0;

    public bool IsPopular { get; }

    /// <summary>The non-empty price parts, already joined.</summary>
    public string GetSummary { get; }
}
