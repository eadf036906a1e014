using Accounts;
using App.Serialization;
using RenleLor.Core.ViewModels;

namespace RenleLor.Core;

/// <summary>
/// The app's localizer. No translations ship, so no key has a resource: Translate finds nothing,
/// Localize gives the key back as it is and Format fills the values into the key.
/// </summary>
public sealed class Localizer : ILocalizer
{
    public static Localizer Instance { get; } = new Localizer();

    public string Label { get; set; } = LanguageCodes.AllLanguages[0];

    public string? Translate(string key) => null;

    public string Format(string key, params object[] values)
    {
        string template = this.Localize(key);
        try
        {
            return string.Format(MainViewModel.GetCultureOrInvariant(this.Label), template, values);
        }
        catch (FormatException)
        {
            return template;
        }
    }
}
