/*
 * Turns answer text into a selectable RichTextBlock, one Paragraph per non-empty line. A line is
 * styled as a heading, a bullet or numbered item, or plain prose, based on regexes tried in that
 * order. Inline content is split by InvestorCoreMethods.AnswerParts into text, citation and market
 * parts. Text goes through AddBold, and citations become superscript numbers, which are hyperlinks
 * only when an openSource callback is supplied.
 */
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using uniffi.investor_core;

namespace Weldefen.Controls;

/// <summary>
/// Renders the assistant's answer. It is plain prose with superscript citation
/// markers, so only the markdown shapes it actually uses are styled: headings,
/// bullets, numbered steps, bold spans and the citation markers themselves.
/// </summary>
public static partial class Markdown
{
    public static RichTextBlock Render(string text, double size = 14, Action<int>? openSource = null)
    {
        var block = new RichTextBlock
        {
            IsTextSelectionEnabled = true,
            TextWrapping = TextWrapping.WrapWholeWords,
            FontSize = size,
            LineHeight = size * 1.45,
        };
        // Carriage returns are removed so CRLF text splits the same as LF. Blank lines are
        // dropped, so spacing between paragraphs comes only from paragraph margins.
        foreach (var raw in text.Replace("\r", "").Split("\n"))
        {
            var line = raw.TrimEnd();
            if (line.Length == 0) continue;
            var paragraph = new Paragraph { Margin = new Thickness(0, 0, 0, 8) };

            var heading = HeadingPattern().Match(line);
            var bullet = BulletPattern().Match(line);
            var numbered = NumberedPattern().Match(line);
            if (heading.Success)
            {
                // The heading text is added as one plain run rather than through AddInline, so
                // bold markers and citation parts inside a heading are not interpreted.
                paragraph.Inlines.Add(new Run { Text = heading.Groups[2].Value, FontWeight = FontWeights.SemiBold });
            }
            else if (bullet.Success || numbered.Success)
            {
                // A negative first-line indent against a 14-unit left margin gives a hanging
                // indent: the marker sits in the margin and wrapped lines align under the item
                // text.
                paragraph.TextIndent = -14;
                paragraph.Margin = new Thickness(14, 0, 0, 4);
                // Group 1 keeps the number with its punctuation, so "2) Buy" shows "2)" followed
                // by two spaces and then "Buy".
                paragraph.Inlines.Add(new Run { Text = (bullet.Success ? "•  " : numbered.Groups[1].Value + "  ") });
                AddInline(paragraph, bullet.Success ? bullet.Groups[1].Value : numbered.Groups[2].Value, openSource);
            }
            else
            {
                AddInline(paragraph, line, openSource);
            }
            block.Blocks.Add(paragraph);
        }
        return block;
    }

    private static void AddInline(Paragraph paragraph, string text, Action<int>? openSource)
    {
        var parts = InvestorCoreMethods.AnswerParts(text);
        for (var position = 0; position < parts.Length; position++)
        {
            switch (parts[position])
            {
                case AnswerPart.Text t:
                    // A space right before a citation marker would leave the marker
                    // standing apart from the words it cites.
                    var prose = t.TextValue;
                    // Only one trailing space is removed, and only when the next part is a
                    // citation.
                    if (position + 1 < parts.Length && parts[position + 1] is AnswerPart.Cite && prose.EndsWith(' '))
                    {
                        prose = prose[..^1];
                    }
                    AddBold(paragraph, prose);
                    break;
                case AnswerPart.Cite c:
                    for (var index = 0; index < c.Refs.Length; index++)
                    {
                        var number = (int)c.Refs[index];
                        // Markers tucked together are spaced a hair apart.
                        var marker = (index > 0 ? "\u2009" : "") + Superscript(number);
                        if (openSource is null)
                        {
                            paragraph.Inlines.Add(new Run { Text = marker });
                        }
                        else
                        {
                            // The answer is prose, so an inline link keeps it from turning
                            // into a strip of card chrome down the side of every answer.
                            var link = new Hyperlink();
                            link.Inlines.Add(new Run { Text = marker });
                            AutomationProperties.SetName(link, $"Source {number}");
                            // The lambda captures the per-iteration number, so each link opens its
                            // own source.
                            link.Click += (_, _) => openSource(number);
                            paragraph.Inlines.Add(link);
                        }
                    }
                    break;
                case AnswerPart.Market m:
                    // Market parts show only a secondary-coloured italic placeholder, naming the
                    // subject when there is one.
                    paragraph.Inlines.Add(new Run
                    {
                        Text = m.Subject is null ? "(market data)" : $"(market data · {m.Subject})",
                        FontStyle = Windows.UI.Text.FontStyle.Italic,
                        Foreground = Ui.Brush("TextFillColorSecondaryBrush"),
                    });
                    break;
            }
        }
    }

    private static string Superscript(int n)
    {
        const string digits = "⁰¹²³⁴⁵⁶⁷⁸⁹";
        // Each character of the invariant-culture number indexes the superscript table by its
        // offset from '0', so 12 becomes "¹²".
        return new string(n.ToString(System.Globalization.CultureInfo.InvariantCulture).Select(d => digits[d - '0']).ToArray());
    }

    private static void AddBold(Paragraph paragraph, string text)
    {
        // Regex.Split keeps the captured group, so bold contents land at odd indices: "a **b** c"
        // gives ["a ", "b", " c"], and only "b" is semibold. Text that starts with bold yields a
        // leading empty segment, which is skipped. An unmatched "**" stays literal.
        var segments = BoldPattern().Split(text);
        for (var index = 0; index < segments.Length; index++)
        {
            var segment = segments[index];
            if (segment.Length == 0) continue;
            paragraph.Inlines.Add(new Run
            {
                Text = segment,
                FontWeight = index % 2 == 1 ? FontWeights.SemiBold : FontWeights.Normal,
            });
        }
    }

    /// <summary>
    /// Headings need one to four hashes followed by whitespace, so "##### x" or "#x" fall through
    /// to prose with the hashes shown.
    /// </summary>
    [GeneratedRegex(@"^(#{1,4})\s+(.*)$")]
    private static partial Regex HeadingPattern();

    /// <summary>
    /// The marker must be followed by whitespace, so a line starting with "**bold**" is not taken
    /// as a bullet.
    /// </summary>
    [GeneratedRegex(@"^\s*[-*•]\s+(.*)$")]
    private static partial Regex BulletPattern();

    [GeneratedRegex(@"^\s*(\d+[.)])\s+(.*)$")]
    private static partial Regex NumberedPattern();

    /// <summary>
    /// The lazy match keeps two bold spans on one line separate instead of merging everything
    /// between the first and last "**".
    /// </summary>
    [GeneratedRegex(@"\*\*(.+?)\*\*")]
    private static partial Regex BoldPattern();
}
