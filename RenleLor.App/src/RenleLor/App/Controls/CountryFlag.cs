using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace RenleLor.App.Controls;

/// <summary>
/// A country's flag for a two-letter country code, drawn as the pair of regional indicator
/// symbols that the system's emoji font shows as a flag; any other code shows nothing.
/// </summary>
public sealed class CountryFlag : ContentControl
{
    public static readonly DependencyProperty CountryCodeProperty = DependencyProperty.Register(
        nameof(CountryCode), typeof(string), typeof(CountryFlag), new PropertyMetadata(null, OnCountryCodeChanged));

    public string? CountryCode
    {
        get => (string?)GetValue(CountryCodeProperty);
        set => SetValue(CountryCodeProperty, value);
    }

    private static void OnCountryCodeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        string? code = (e.NewValue as string)?.ToUpperInvariant();
        ((CountryFlag)sender).Content = code is { Length: 2 } && code.All(char.IsAsciiLetterUpper)
            ? char.ConvertFromUtf32(0x1F1E6 + code[0] - 'A') + char.ConvertFromUtf32(0x1F1E6 + code[1] - 'A')
            : null;
    }
}
