// Stand-in data: the country/region and product catalog the RenleLor service would fetch from its
// servers. It is read from catalog.json (or handed in by the caller). The file names tiers and
// currencies by the core's literal constants, which map onto the core's lists in order, and a
// duration unit by its index in DurationUnits.Units(), whose order the core does not tie to its
// constants.
using System.Text.Json;
using App.Models;
using App.Serialization;

namespace ServiceStandIn;

public sealed record StandInCatalog(IReadOnlyList<Country> Countries, IReadOnlyList<Product> Products, string PurchaseUrl)
{
    public static StandInCatalog Load(string? path = null)
    {
        path ??= Path.Combine(AppContext.BaseDirectory, "catalog.json");
        using var document = JsonDocument.Parse(File.ReadAllBytes(path));
        var root = document.RootElement;
        var countries = root.GetProperty("countries").EnumerateArray().Select(country => new Country
        {
            Code = country.GetProperty("code").GetString()!,
            Lines = country.GetProperty("lines").EnumerateArray().Select(line => new Region
            {
                Id = line.GetProperty("id").GetInt32(),
                Name = line.GetProperty("name").GetString()!,
                Level = Map(line.GetProperty("level").GetString(), [PlanTiers.FreeTier, PlanTiers.PremiumTier], PlanTiers.AllTiers),
            }).ToArray(),
        }).ToArray();
        var products = root.GetProperty("products").EnumerateArray().Select(product => new Product
        {
            Id = product.GetProperty("id").GetString()!,
            Name = product.GetProperty("name").GetString()!,
            Description = product.GetProperty("description").GetString()!,
            Duration = product.GetProperty("duration").GetInt32(),
            DurationUnit = DurationUnits.Units()[product.GetProperty("duration_unit").GetInt32()],
            PriceMinor = product.GetProperty("price_minor").GetInt64(),
            OriginalPriceMinor = product.GetProperty("original_price_minor").GetInt64(),
            Currency = Map(product.GetProperty("currency").GetString(), [Currencies.UsdCode, Currencies.CnyCode], Currencies.Codes()),
            IsHot = product.GetProperty("hot").GetBoolean(),
        }).ToArray();
        return new StandInCatalog(countries, products, root.GetProperty("purchase_url").GetString()!);
    }

    public Region? FindLine(int id) => Countries.SelectMany(country => country.Lines).FirstOrDefault(line => line.Id == id);

    private static string Map(string? name, string[] constants, IReadOnlyList<string> values)
    {
        int index = Array.IndexOf(constants, name);
        return index >= 0 ? values[index] : throw new InvalidDataException(name);
    }
}
