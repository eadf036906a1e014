using Microsoft.UI.Xaml.Markup;

namespace RenleLor.App.Services;

/// <summary>
/// Markup extension that yields the string held in text, which starts as an empty string and is set
/// from markup through Text.
/// </summary>
[MarkupExtensionReturnType(ReturnType = typeof(string))]
public sealed class TextExtension : MarkupExtension
{
    private string text = string.Empty;

    public string Text
    {
        get => GetText();
        set => SetText(value);
    }

    public string GetText()
    {
        return text;
    }

    public void SetText(string value)
    {
        text = value;
    }

    protected override object ProvideValue()
    {
        return text;
    }
}
