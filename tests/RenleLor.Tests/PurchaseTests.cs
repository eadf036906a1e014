using System.Globalization;
using Accounts;
using App.Metadata;
using App.Serialization;
using RenleLor.Core.ViewModels;
using Xunit;

namespace RenleLor.Tests;

public class PurchaseTests
{
    [Fact]
    public async Task Plans_LoadFromTheCatalogWithTheirPricesAndTheCurrentOnePreselected()
    {
        await using var app = await ShellHarness.StartAsync();
        await app.SignedInAsync("pia");
        var purchase = app.Shell.Purchase;

        app.Shell.MainViewModel.NavigateCommand.Execute(null);
        await LinkHarness.WaitUntil(() => purchase.IsListShown);

        Assert.Equal(RenleLor.Core.Services.PageKind.Purchase, app.Shell.CurrentPage);
        // Plans keep the catalog's order rather than being sorted by price or length.
        Assert.Equal(new[] { "month-1", "month-12", "day-7" }, purchase.Items.Select(offer => offer.Id));
        var culture = CultureInfo.InvariantCulture;
        string usd = Currencies.Codes()[0];
        var yearly = purchase.Items[1];
        Assert.Equal("12 Months", yearly.GetPlanName);
        // Prices are in minor units. For example, 5988 against 11988 is a 50% saving, and 5988 /
        // 12 = 499 per month.
        Assert.Equal(LocationException.FormatPrice(5988, usd, culture), yearly.GetPrice);
        Assert.Equal(LocationException.FormatPrice(11988, usd, culture), yearly.OriginalPrice);
        Assert.True(yearly.HasPerMonthText);
        Assert.True(yearly.HasSavingText);
        // A plan without an original price shows no saving or per-month text.
        Assert.False(purchase.Items[0].HasOriginalPrice);
        Assert.False(purchase.Items[0].HasPerMonthText);
        // Index 1 is the 12-month plan.
        Assert.Equal(1, purchase.SelectedIndex);
        Assert.True(purchase.PurchaseCommand.CanExecute(null));
    }

    [Fact]
    public async Task Plans_ACatalogErrorShowsItsMessage()
    {
        await using var app = await ShellHarness.StartAsync();
        await app.SignedInAsync("quin");
        app.Service.OutageCode = StringResources.CachedString142();

        await app.Shell.Purchase.LoadAsync();

        Assert.True(app.Shell.Purchase.HasError);
        Assert.Equal(LocalizerExtensions.LocalizeKey(Core.Localizer.Instance, StringResources.CachedString142()), app.Shell.Purchase.StatusMessage);
        Assert.Empty(app.Shell.Purchase.Items);
    }

    [Fact]
    public async Task Plans_WithoutAnAccountAskForSignIn()
    {
        // Not signed in, so the load asks for sign-in instead of reaching the catalog.
        await using var app = await ShellHarness.StartAsync();

        await app.Shell.Purchase.LoadAsync();

        Assert.Equal(LocalizerExtensions.LocalizeKey(Core.Localizer.Instance, StringResources.CachedString241()), app.Shell.Purchase.StatusMessage);
    }

    [Fact]
    public async Task Renewal_ShowsOnlyOnceTheServiceHasTheAccountPaid()
    {
        await using var app = await ShellHarness.StartAsync();
        long id = await app.SignedInAsync("rex");
        var purchase = app.Shell.Purchase;
        Assert.False(purchase.IsSubscriptionActive);

        // A startup pass alone does not mark the account paid. It must be paid at the service when
        // the pass runs.
        await app.Shell.Startup.StartAsync();
        Assert.False(purchase.IsSubscriptionActive);

        app.Service.MarkPaid(id, TimeSpan.FromDays(30));
        await app.Shell.Startup.StartAsync();
        Assert.True(purchase.IsSubscriptionActive);
    }

    [Theory]
    [InlineData(750, 1000, 25L)]
    [InlineData(999, 1000, null)]
    [InlineData(500, 0, null)]
    [InlineData(1000, 1000, null)]
    public void DiscountPercent_TruncatesAndSkipsNoReduction(long price, long original, long? percent)
    {
        Assert.Equal(percent, LocationException.DiscountPercent(price, original));
    }

    [Fact]
    public void PricePerUnit_RoundsHalvesUpAndRejectsNoUnits()
    {
        // 5/2 = 2.5 rounds up to 3, 7/3 ≈ 2.33 rounds down to 2, and 5988/12 = 499 exactly. Zero
        // units throws.
        Assert.Equal(3, LocationException.DivideRounded(5, 2));
        Assert.Equal(2, LocationException.DivideRounded(7, 3));
        Assert.Equal(499, LocationException.DivideRounded(5988, 12));
        Assert.Throws<ArgumentOutOfRangeException>(() => LocationException.DivideRounded(5, 0));
    }

    [Fact]
    public void FormatPrice_TakesItsPrefixFromTheCurrency()
    {
        var culture = CultureInfo.InvariantCulture;
        Assert.StartsWith(StringResources.CachedString205(), LocationException.FormatPrice(100, StringResources.CachedString203(), culture));
        Assert.StartsWith(StringResources.CachedString204(), LocationException.FormatPrice(100, StringResources.CachedString721(), culture));
    }
}
