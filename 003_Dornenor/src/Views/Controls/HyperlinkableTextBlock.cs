using System.Text.RegularExpressions;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;

namespace Dornenor.Views.Controls;

/// <summary>
/// A wrapping text block that shows its text with the web addresses in it as clickable hyperlinks.
/// </summary>
public sealed partial class HyperlinkableTextBlock : UserControl
{
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text), typeof(string), typeof(HyperlinkableTextBlock),
        new PropertyMetadata(null, (d, e) => ((HyperlinkableTextBlock)d).ShowText(e.NewValue as string)));

    private readonly TextBlock textBlock = new() { TextWrapping = TextWrapping.Wrap };

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public HyperlinkableTextBlock()
    {
        Content = textBlock;
    }

    private void ShowText(string? text)
    {
        // Clearing first makes a new value replace the old inlines rather than add to them, and
        // leaves the block blank for null or empty text.
        textBlock.Inlines.Clear();
        if (string.IsNullOrEmpty(text)) return;

        var start = 0;
        foreach (Match match in WebAddressRegex().Matches(text))
        {
            // A match that fails to parse is skipped without moving start, so its characters fall
            // into the next plain Run.
            if (!Uri.TryCreate(match.Value, UriKind.Absolute, out var uri)) continue;

            if (match.Index > start)
            {
                textBlock.Inlines.Add(new Run { Text = text[start..match.Index] });
            }

            var hyperlink = new Hyperlink { NavigateUri = uri };
            hyperlink.Inlines.Add(new Run { Text = match.Value });
            textBlock.Inlines.Add(hyperlink);
            start = match.Index + match.Length;
        }

        // Whatever follows the last link, or the whole text when nothing matched, goes out as one
        // final Run.
        if (start < text.Length)
        {
            textBlock.Inlines.Add(new Run { Text = text[start..] });
        }
    }

    // An address ends before whitespace and before punctuation that closes the sentence around it.
    [GeneratedRegex(@"https?://[^\s]+?(?=[.,;:!?)]*(\s|$))")]
    private static partial Regex WebAddressRegex();
}
