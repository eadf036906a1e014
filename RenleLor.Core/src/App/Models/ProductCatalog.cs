/*
 * Checks a catalog read from JSON before use: the product list must be present, hold at most 64
 * products with distinct ids, and the purchase URL must be empty or an absolute HTTPS address.
 */
using System.Text.Json.Serialization;
using App.Metadata;
using App.Serialization;

namespace App.Models;

/// <summary>
/// Catalog of purchasable products together with the HTTPS page where they are bought.
/// </summary>
public sealed record ProductCatalog : IShutdown
{
    /// <summary>Maximum length of the purchase URL.</summary>
    public const int MaxPurchaseUrlLength = 2048;

    [JsonPropertyName("products")]
    public required IReadOnlyList<Product> Products
    {
        get; init;
    }

    [JsonPropertyName("purchase_url")]
    public required string PurchaseUrl
    {
        get; init;
    }

    public void Validate()
    {
        if (this.Products == null || this.Products.Count > 64)
        {
            throw new ParseException(StringResources.CachedString613());
        }

        // Ordinal comparison, so ids that differ only in letter case count as distinct.
        HashSet<string> seenIds = new(StringComparer.Ordinal);
        foreach (Product product in this.Products)
        {
            // A null entry throws here, before its id is read.
            Validators.RequireNotNull(product, StringResources.CachedString613()).Validate();
            if (!seenIds.Add(product.Id))
            {
                throw new ParseException(StringResources.CachedString613());
            }
        }

        if (this.PurchaseUrl == null || this.PurchaseUrl.Length > MaxPurchaseUrlLength)
        {
            throw new ParseException(StringResources.CachedString615());
        }

        if (this.PurchaseUrl.Length > 0 && (!Uri.TryCreate(this.PurchaseUrl, UriKind.Absolute, out Uri? uri)
            || uri.Scheme != Uri.UriSchemeHttps || uri.UserInfo.Length != 0))
        {
            throw new ParseException(StringResources.CachedString615());
        }
    }

    public override string ToString()
    {
        // The null-conditional count lets ToString run on an unvalidated catalog, printing nothing
        // for a null list.
        return StringResources.CachedString834() + this.Products?.Count + StringResources.CachedString445();
    }
}
