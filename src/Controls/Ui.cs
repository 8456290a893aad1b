using Weldefen.Core;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using FontWeight = Windows.UI.Text.FontWeight;

namespace Weldefen.Controls;

/// <summary>
/// A small set of programmatic factories, styled by the app theme, so every page reads the same.
/// </summary>
public static class Ui
{
    // MARK: - Styling

    /// <summary>A themed brush by name.</summary>
    public static Brush Brush(string key) => (Brush)Application.Current.Resources[key];

    /// <summary>A themed value by key.</summary>
    public static T Res<T>(string key) => (T)Application.Current.Resources[key];

    // MARK: - Brushes

    public static Brush TextPrimary => Brush("TextFillColorPrimaryBrush");
    public static Brush TextSecondary => Brush("TextFillColorSecondaryBrush");
    public static Brush TextTertiary => Brush("TextFillColorTertiaryBrush");

    /// <summary>
    /// These getters look up the resource on every read, so a change to the theme dictionary is
    /// picked up by elements built later.
    /// </summary>
    public static Brush CardFill => Brush("CardBackgroundFillColorDefaultBrush");
    public static Brush CardStroke => Brush("CardStrokeColorDefaultBrush");
    public static Brush Divider => Brush("DividerStrokeColorDefaultBrush");

    public static Brush Up => Brush("PriceUpBrush");
    public static Brush Down => Brush("PriceDownBrush");
    public static Brush AccentInk => Brush("AccentInkBrush");

    // MARK: - Fonts

    /// <summary>The serif headline family.</summary>
    public static FontFamily Serif => Res<FontFamily>("DisplaySerif");

    /// <summary>Tabular digits for every number.</summary>
    public static FontFamily Figures => Res<FontFamily>("Figures");

    /// <summary>Fluent's icon font, or the MDL2 fallback on older systems.</summary>
    public static FontFamily Icons => new("Segoe Fluent Icons, Segoe MDL2 Assets");

    // MARK: - Text

    /// <summary>Plain text that wraps or trims by default.</summary>
    public static TextBlock Text(
        string? text,
        double size = 14,
        FontWeight? weight = null,
        Brush? brush = null,
        bool wrap = true,
        bool selectable = false)
    {
        // With wrapping on there is no trimming, and with wrapping off the text ends in an
        // ellipsis. The two settings are always paired.
        var block = new TextBlock
        {
            Text = text ?? "",
            FontSize = size,
            FontWeight = weight ?? FontWeights.Normal,
            TextWrapping = wrap ? TextWrapping.WrapWholeWords : TextWrapping.NoWrap,
            TextTrimming = wrap ? TextTrimming.None : TextTrimming.CharacterEllipsis,
            IsTextSelectionEnabled = selectable,
        };

        if (brush is not null) block.Foreground = brush;

        return block;
    }

    public static TextBlock Caption(string? text, Brush? brush = null, bool wrap = true, bool bold = false) =>
        Text(text, 12, bold ? FontWeights.SemiBold : null, brush ?? TextSecondary, wrap);

    public static TextBlock Body(string? text, Brush? brush = null, bool wrap = true, bool selectable = false) =>
        Text(text, 14, brush: brush, wrap: wrap, selectable: selectable);

    /// <summary>Semibold already; bold takes it one step heavier, for a heading inside a card.</summary>
    public static TextBlock Strong(string? text, double size = 14, bool wrap = true, bool bold = false) =>
        Text(text, size, bold ? FontWeights.Bold : FontWeights.SemiBold, null, wrap);

    /// <summary>A quiet line in place of a section's content, such as why it couldn't load.</summary>
    public static TextBlock Message(string? text) => Body(text, TextSecondary);

    public static TextBlock Subtitle(string? text) => Text(text, 20, FontWeights.SemiBold);

    public static TextBlock Title(string? text) => Text(text, 28, FontWeights.SemiBold);

    /// <summary>A headline in the serif family.</summary>
    public static TextBlock SerifTitle(string? text, double size = 20)
    {
        var block = Text(text, size, FontWeights.SemiBold);
        block.FontFamily = Serif;
        return block;
    }

    /// <summary>Tabular figures, for numbers that are compared and should not jitter.</summary>
    public static TextBlock Figure(string? text, double size = 14, Brush? brush = null, FontWeight? weight = null)
    {
        // Figures never wrap, so a number is cut off with an ellipsis rather than broken across
        // lines.
        var block = Text(text, size, weight, brush, wrap: false);
        block.FontFamily = Figures;
        return block;
    }

    // MARK: - Icons

    public static FontIcon Icon(string glyph, double size = 16, Brush? brush = null)
    {
        var icon = new FontIcon { Glyph = glyph, FontSize = size, FontFamily = Icons };

        if (brush is not null) icon.Foreground = brush;

        return icon;
    }

    // MARK: - Layout

    public static StackPanel V(double spacing, params UIElement?[] children)
    {
        var panel = new StackPanel { Spacing = spacing };

        foreach (var child in children)
        {
            // Null children are skipped, so callers can pass conditional parts inline.
            if (child is not null) panel.Children.Add(child);
        }

        return panel;
    }

    public static StackPanel H(double spacing, params UIElement?[] children)
    {
        var panel = new StackPanel { Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal, Spacing = spacing };

        foreach (var child in children)
        {
            if (child is not null) panel.Children.Add(child);
        }

        return panel;
    }

    /// <summary>A grid whose columns take the widths given as "Auto,*,72", in order.</summary>
    public static Grid Row(string columns, double spacing, params UIElement?[] children)
    {
        var grid = new Grid { ColumnSpacing = spacing };

        // The spec is split on commas and each part is trimmed, so "Auto, *" also parses.
        foreach (var spec in columns.Split(','))
        {
            grid.ColumnDefinitions.Add(new() { Width = Length(spec.Trim()) });
        }

        var column = 0;

        foreach (var child in children)
        {
            if (child is not null)
            {
                // The cast assumes every child is a FrameworkElement. Any other UIElement would
                // throw here.
                Grid.SetColumn((FrameworkElement)child, column);
                grid.Children.Add(child);
            }

            // The column advances even for a null child, so a null leaves its column empty and the
            // later children keep their places. For "Auto,*,72" with (a, null, c), c lands in
            // column 2.
            column++;
        }

        // A FrameworkElement stretches over the whole row's height by default.
        foreach (var element in grid.Children.OfType<FrameworkElement>())
        {
            // Only the default Stretch is changed to Center. An alignment the caller chose
            // explicitly is kept.
            element.VerticalAlignment = element.VerticalAlignment is VerticalAlignment.Stretch
                ? VerticalAlignment.Center
                : element.VerticalAlignment;
        }

        return grid;
    }

    /// <summary>Parses an Auto/* value for a column width.</summary>
    public static GridLength Length(string s) => s switch
    {
        "Auto" => GridLength.Auto,
        "*" => new(1, GridUnitType.Star),
        _ when s.EndsWith('*') => new(double.Parse(s[..^1]), GridUnitType.Star),
        _ => new(double.Parse(s)),
    };

    /// <summary>A padded, bordered surface for content that is grouped with a heading or action.</summary>
    public static Border Card(UIElement? child, double padding = 16) => new()
    {
        Background = CardFill,
        BorderBrush = CardStroke,
        BorderThickness = new(1),
        CornerRadius = new(8),
        Padding = new(padding),
        Child = child,
    };

    /// <summary>A small coloured tag, centred so it sits with a headline.</summary>
    public static Border Pill(string text, Brush fill, Brush ink) => new()
    {
        Background = fill,
        CornerRadius = new(4),
        Padding = new(6, 1, 6, 2),
        VerticalAlignment = VerticalAlignment.Center,
        Child = Text(text, 12, FontWeights.SemiBold, ink, wrap: false),
    };

    public static Border PriceSensitive() => Pill("Price sensitive", Brush("PriceSensitiveSoftBrush"), Brush("PriceSensitiveBrush"));

    public static Border ExampleBadge() => Pill("Example", Brush("WarnSoftBrush"), Brush("WarnBrush"));

    /// <summary>Whether change hints include a direction glyph; starts from the saved preferences.</summary>
    public static bool ShowArrows { get; set; } = Preferences.Load().ShowArrows;

    /// <summary>
    /// One segment in a switch between a few views of the same data.
    /// </summary>
    public static SelectorBarItem Selector(string text, object tag, double fontSize = 14)
    {
        var item = new SelectorBarItem { Text = text, Tag = tag, FontSize = fontSize };

        AutomationProperties.SetName(item, text);

        return item;
    }

    /// <summary>A signed "+x.xx%" in the price colours; a dash when there is no number.</summary>
    public static TextBlock Change(double? percent, double size = 14, int digits = 2)
    {
        // A missing value shows a grey dash, which is different from a real 0, shown as a
        // percentage.
        if (percent is not double value) return Figure("-", size, TextSecondary);

        // Colour is not the only signal: the optional glyph shows the direction, and a screen
        // reader hears the change in words.
        var glyph = !ShowArrows || value == 0 ? "" : value > 0 ? "▲ " : "▼ ";

        // Zero uses the secondary colour and gets no arrow, so only strictly positive or negative
        // values are coloured.
        var block = Figure(glyph + Formatters.Percent(value, digits), size, value > 0 ? Up : value < 0 ? Down : TextSecondary);
        // The accessible name replaces the visible glyph and symbols with spoken words.
        AutomationProperties.SetName(block, Formatters.SpokenChange(value));
        return block;
    }

    /// <summary>
    /// The company logo, or a monogram tile when none is available.
    ///
    /// The logo URL comes from the network, so it is only used once `TrustedLogo` accepts it;
    /// the tile turns white behind the logo.
    /// </summary>
    public static FrameworkElement Logo(string? logoUrl, string name, double size = 32)
    {
        // Larger tiles get a larger corner radius. The inner logo border uses one less so it sits
        // inside the 1px stroke.
        var radius = size >= 40 ? 8 : 6;

        var tile = new Border
        {
            Width = size,
            Height = size,
            CornerRadius = new(radius),
            Background = Brush("AccentSoftBrush"),
            BorderBrush = CardStroke,
            BorderThickness = new(1),
        };

        if (Formatters.TrustedLogo(logoUrl) is { } url)
        {
            // A white backing keeps transparent logos readable on any theme.
            tile.Background = new SolidColorBrush(Colors.White);
            tile.Child = new Border
            {
                CornerRadius = new(radius - 1),
                Background = new ImageBrush
                {
                    ImageSource = new BitmapImage(url) { DecodePixelWidth = (int)(size * 2) },
                    Stretch = Stretch.Uniform,
                },
            };
        }
        else
        {
            var monogram = Text(
                Formatters.Monogram(name),
                size * 0.4,
                FontWeights.SemiBold,
                Brush("AccentSoftInkBrush"),
                wrap: false);
            monogram.HorizontalAlignment = HorizontalAlignment.Center;
            monogram.VerticalAlignment = VerticalAlignment.Center;
            tile.Child = monogram;
        }

        return tile;
    }

    // MARK: - Controls

    public static Button Button(string label, Action onClick, bool accent = false, string? glyph = null)
    {
        var button = new Button
        {
            Content = glyph is null
                ? label
                : H(8, Icon(glyph, 14), Text(label, 14, wrap: false)),
        };

        // The accent style replaces any other style the button had.
        if (accent) button.Style = Res<Style>("AccentButtonStyle");

        button.Click += (_, __) => onClick();

        // The name is always the label, so a button that shows an icon still has a spoken name.
        AutomationProperties.SetName(button, label);

        return button;
    }

    /// <summary>A borderless text button, for secondary actions such as a retry or a clear.</summary>
    public static HyperlinkButton Link(string label, Action onClick)
    {
        var button = new HyperlinkButton { Content = label, Padding = new(0) };
        button.Click += (_, __) => onClick();
        return button;
    }

    /// <summary>A borderless button whose whole area is the hit target, for rows and tiles.</summary>
    public static Button RowButton(UIElement? content, Action onClick, string? accessibleName = null)
    {
        var button = new Button
        {
            Content = content,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Padding = new(12, 8, 12, 8),
            Background = new SolidColorBrush(Colors.Transparent),
            BorderThickness = new(0),
            CornerRadius = new(4),
        };

        button.Click += (_, __) => onClick();

        // Without a name, narration falls back to what the content provides.
        if (accessibleName is not null) AutomationProperties.SetName(button, accessibleName);

        return button;
    }

    /// <summary>A grey placeholder block shown while content loads.</summary>
    /// <remarks>
    /// Without a width it fills its slot (up to maxWidth); without a height it is one line of text.
    /// </remarks>
    public static Rectangle Skeleton(double width = double.NaN, double height = 16, double maxWidth = double.PositiveInfinity) => new()
    {
        Width = width,
        Height = height,
        MaxWidth = maxWidth,
        RadiusX = 4,
        RadiusY = 4,
        Fill = Brush("SkeletonBrush"),
    };

    /// <summary>
    /// An in-page status message that stays open, with an optional retry action.
    /// </summary>
    public static InfoBar Banner(string title, string? message, InfoBarSeverity severity = InfoBarSeverity.Error, Action? retry = null)
    {
        var bar = new InfoBar
        {
            Title = title,
            Message = message ?? "",
            Severity = severity,
            IsOpen = true,
            IsClosable = false,
        };

        // The retry button is added only when an action is given, and the bar cannot be closed by
        // the user.
        if (retry is not null) bar.ActionButton = Button("Try again", retry);

        return bar;
    }

    /// <summary>The welcoming empty state: what is missing and what to do next.</summary>
    public static FrameworkElement Empty(string? glyph, string? title, string message, string? actionLabel = null, Action? action = null)
    {
        var panel = V(
            8,
            glyph is null ? null : Icon(glyph, 32, TextTertiary),
            title is null ? null : Strong(title, 16),
            Body(message, TextSecondary),
            actionLabel is null ? null : Button(actionLabel, action!, accent: true));

        panel.HorizontalAlignment = HorizontalAlignment.Center;
        // A maximum width keeps long messages at a readable line length.
        panel.MaxWidth = 420;
        panel.Margin = new(24, 48, 24, 48);

        // Centered rows read better than left-over-centered mixed text.
        foreach (var element in panel.Children.OfType<FrameworkElement>()) element.HorizontalAlignment = HorizontalAlignment.Center;
        // TextAlignment is set as well, because a wrapped line stays left-aligned inside a centred
        // block.
        foreach (var block in panel.Children.OfType<TextBlock>()) block.TextAlignment = TextAlignment.Center;

        return panel;
    }

    /// <summary>The empty state as a single line, for a section inside a page.</summary>
    public static FrameworkElement Empty(string message) => Empty(null, null, message);

    /// <summary>A panel in place of content only members see: a lock and what it takes to open it.</summary>
    public static Border Locked(string message) => Card(Row("Auto,*", 12, Icon("\uE72E", 20, TextSecondary), Message(message)));

    // MARK: - Market data

    /// <summary>An ASX listing has a delayed trading feed, so its day's figures lead the reported ones.</summary>
    public static UIElement AsxMarketTiles(Core.Api.GetCompanyMarketDataData.CompanyData? company) => V(10,
        Pages.Company.TabKit.Tiles(
            ("Last price", company?.Price?.Value ?? ""),
            ("Today", company?.Price?.DeltaLabel ?? ""),
            ("Volume", Formatters.Compact(company?.Stats?.Volume)),
            ("52-week range", company?.Stats?.PriceRange52w ?? "")),
        ReportedMarketTiles(company));

    /// <summary>The figures a company reports, which every listing has.</summary>
    public static UIElement ReportedMarketTiles(Core.Api.GetCompanyMarketDataData.CompanyData? company) => Pages.Company.TabKit.Tiles(
        ("Market cap", company?.Stats?.MarketCap ?? ""),
        ("Shares on issue", Formatters.Compact(company?.Stats?.SharesOutstanding)),
        ("P/E ratio", company?.Stats?.PeRatio ?? ""),
        ("EPS", company?.Stats?.Eps is { } eps ? Formatters.Price(eps) : ""),
        ("Dividend yield", string.Join(" ", new[] { company?.Stats?.DividendYield, company?.Stats?.DividendYieldPeriod }.Where(s => !string.IsNullOrEmpty(s)))));

    // MARK: - Structure

    public static Rectangle Hairline() => new() { Height = 1, Fill = Divider, HorizontalAlignment = HorizontalAlignment.Stretch };

    /// <summary>A small heading above a section's rows.</summary>
    public static TextBlock SectionHeader(string text) => Strong(text, 14);

    /// <summary>
    /// A follow affordance's content: the plus glyph paired with its verb, and a star with "Following".
    /// </summary>
    public static UIElement FollowContent(bool following)
    {
        // Following shows a plain label. Not following shows an accent-coloured, semibold verb to
        // draw the eye.
        return following
            ? H(6, Icon("\uE735", 12, AccentInk), Text("Following", 13, null, null, wrap: false))
            : H(6, Icon("\uE710", 12, AccentInk), Text("Follow", 13, FontWeights.SemiBold, AccentInk, wrap: false));
    }
}
