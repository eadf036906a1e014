/*
 * Static price helpers: a whole-number discount percentage, integer division rounded to nearest,
 * and cents formatted as a decimal amount with a currency-dependent prefix in a given culture.
 */
using System;
using System.Globalization;
using App.Metadata;

namespace Accounts;

public static class LocationException
{
    public static long? DiscountPercent(long price, long originalPrice)
    {
        if (originalPrice <= 0L || price < 0L || price >= originalPrice)
        {
            return null;
        }
        // Truncates toward zero: 750 against 1000 gives 25. A saving under one percent becomes 0
        // and is then returned as null.
        long percent = (originalPrice - price) * 100L / originalPrice;
        if (percent < 1L)
        {
            return null;
        }
        return percent;
    }

    public static long DivideRounded(long value, int divisor)
    {
        if (divisor < 1)
        {
            throw new ArgumentOutOfRangeException(StringResources.CachedString202());
        }
        // Adds half the divisor before dividing: 5 over 2 gives (10+2)/4 = 3.
        return (value * 2L + divisor) / (2L * divisor);
    }

    public static string FormatPrice(long cents, string currency, CultureInfo culture)
    {
        string prefix = currency == StringResources.CachedString203()
            ? StringResources.CachedString205()
            : StringResources.CachedString204();
        return prefix + ((decimal)cents / 100m).ToString(StringResources.CachedString206(), culture);
    }
}
