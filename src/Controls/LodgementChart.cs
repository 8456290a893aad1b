/*
 * Draws a closing-price line with a faded fill, five date labels and one round button per trading
 * day that has filings, all placed on a Canvas through Position. The constructor matches each
 * filing to a close with CloseAfter.Sorted(...).Find on its trading day, drops unmatched filings
 * and groups the rest by matched date into Dot records. Each resize rebuilds every child except
 * the shared hover card _peek, which stays the last and topmost child. Hovering a mark fills and
 * places the card, and a 450 ms timer hides it unless the pointer has moved onto the card.
 */
namespace Weldefen.Controls;

using Weldefen.Core;
using Weldefen.Core.Api;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Shapes;
using Windows.Foundation;

/// A price line drawn on a <see cref="Canvas"/>, with a clickable mark on each trading day
/// that has filings and a hover card describing them.
public sealed class LodgementChart : UserControl
{
    /// <summary>
    /// Close and Change come from the first filing's matched close in the group, since every filing
    /// in a Dot shares that date.
    /// </summary>
    private sealed record Dot(DateTimeOffset Date, double Close, double? Change, List<Filing> Filings)
    {
        /// <summary>
        /// True when any grouped filing is price sensitive; it picks the mark colour and prefixes
        /// the mark's accessible name.
        /// </summary>
        public bool Sensitive => Filings.Any(f => f.IsPriceSensitive);
    }

    /// <summary>
    /// Position and Draw treat the first and last entries as the two ends of the time axis.
    /// </summary>
    private readonly List<(DateTimeOffset Date, double Close)> _history;
    private readonly List<Dot> _dots;
    private readonly Action<Filing> _open, _ask;

    private const double PadY = 12, AxisHeight = 22, PadX = 7;

    private readonly Canvas _canvas = new();
    private readonly Border _peek = new() { Visibility = Visibility.Collapsed, Width = 300 };
    private bool _overPeek;
    /// <summary>
    /// Gives the pointer time to travel from a mark onto the card before the card hides.
    /// </summary>
    private readonly DispatcherTimer _grace = new() { Interval = TimeSpan.FromMilliseconds(450) };

    public LodgementChart(List<(DateTimeOffset Date, double Close)> history,
                          IEnumerable<Filing> filings, Action<Filing> open, Action<Filing> ask,
                          double height = 200)
    {
        (_history, _open, _ask) = (history, open, ask);
        var series = CloseAfter.Sorted(history);
        // Two filings whose Find returns the same date become one Dot holding both, while a filing
        // with no match is dropped and is left out of the accessible filing count.
        _dots = filings.Select(f => (f, close: series.Find(f.TradingDay)))
                       .Where(x => x.close is not null)
                       .GroupBy(x => x.close!.Date)
                       .Select(g => new Dot(
                            g.Key,
                            g.First().close!.Close,
                            g.First().close!.Change,
                            g.Select(x => x.f).ToList()))
                       .OrderBy(d => d.Date).ToList();

        Height = height;

        _peek.Background = Ui.Brush("AcrylicInAppFillColorDefaultBrush");
        _peek.BorderBrush = Ui.Brush("SurfaceStrokeColorFlyoutBrush");
        _peek.BorderThickness = new Thickness(1);
        _peek.CornerRadius = new CornerRadius(8);
        _peek.Padding = new Thickness(12);
        // Entering the card cancels a pending hide, and leaving it restarts the countdown.
        _peek.PointerEntered += (_, _) => { _overPeek = true; _grace.Stop(); };
        _peek.PointerExited += (_, _) => { _overPeek = false; _grace.Start(); };
        _grace.Tick += (_, _) =>
        {
            // Stopping inside Tick makes each Start fire at most once.
            _grace.Stop();
            if (!_overPeek)
                _peek.Visibility = Visibility.Collapsed;
        };
        _canvas.Children.Add(_peek);

        Content = _canvas;
        // Nothing is drawn until the first layout raises SizeChanged.
        SizeChanged += (_, _) => Draw();
        AutomationProperties.SetName(this,
            $"Price chart with {_dots.Sum(d => d.Filings.Count)} filings marked");
    }

    /// <summary>
    /// With a width of 414 and a height of 200, the plot is 400 by 154; a close of 15 between 10
    /// and 20 gives range 0.5 and y = 12 + 154 × 0.5 = 89, and a date halfway along gives x = 207.
    /// Flat prices sit mid-height, and the one-second floor avoids dividing by zero when all dates
    /// match.
    /// </summary>
    private Point Position(DateTimeOffset date, double close)
    {
        var plotW = ActualWidth - 2 * PadX;
        var plotH = ActualHeight - 2 * PadY - AxisHeight;
        var t0 = _history[0].Date;
        var span = Math.Max(1, (_history[^1].Date - t0).TotalSeconds);
        var min = _history.Min(p => p.Close);
        var max = _history.Max(p => p.Close);
        var range = max == min ? 0.5 : (close - min) / (max - min);
        return new Point(PadX + plotW * (date - t0).TotalSeconds / span,
                         PadY + plotH * (1 - range));
    }

    private void Draw()
    {
        // ToList copies the children first because the collection is changed while looping.
        foreach (var child in _canvas.Children.Where(c => c != _peek).ToList())
            _canvas.Children.Remove(child);
        // With fewer than two points or no width, only the card remains.
        if (_history.Count < 2 || ActualWidth <= 0) return;

        var accent = Ui.AccentInk;
        // Falls back to SteelBlue when the accent brush isn't a solid colour.
        var tint = (accent as Microsoft.UI.Xaml.Media.SolidColorBrush)?.Color
                   ?? Microsoft.UI.Colors.SteelBlue;

        var line = new Polyline
        {
            Stroke = accent,
            StrokeThickness = 2,
            StrokeLineJoin = Microsoft.UI.Xaml.Media.PenLineJoin.Round,
        };
        foreach (var (date, close) in _history)
            line.Points.Add(Position(date, close));

        var bottom = ActualHeight - AxisHeight;
        var fill = new Polygon
        {
            Fill = new Microsoft.UI.Xaml.Media.LinearGradientBrush
            {
                StartPoint = new Point(0, 0), EndPoint = new Point(0, 1),
                GradientStops =
                {
                    new Microsoft.UI.Xaml.Media.GradientStop
                        { Color = Windows.UI.Color.FromArgb(70, tint.R, tint.G, tint.B), Offset = 0 },
                    new Microsoft.UI.Xaml.Media.GradientStop
                        { Color = Windows.UI.Color.FromArgb(0, tint.R, tint.G, tint.B), Offset = 1 },
                },
            },
        };
        foreach (var p in line.Points) fill.Points.Add(p);
        // Closes the shape down to bottom, which lies PadY below the lowest possible plot point.
        fill.Points.Add(new Point(line.Points[^1].X, bottom));
        fill.Points.Add(new Point(line.Points[0].X, bottom));
        // Index 0 and 1 keep the fill under the line.
        _canvas.Children.Insert(0, fill);
        _canvas.Children.Insert(1, line);

        var t0 = _history[0].Date;
        var t1 = _history[^1].Date;
        for (var i = 0; i < 5; i++)
        {
            // With i = 2 the label shows the date halfway between t0 and t1.
            var tick = Ui.Caption(Formatters.ShortDate(t0 + TimeSpan.FromTicks((t1 - t0).Ticks * i / 4)));
            tick.FontFamily = Ui.Figures;
            tick.FontSize = 11;
            tick.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // The first label is left-aligned at 0, the last is right-aligned to the edge, and the
            // rest are centred on their quarter mark.
            var x = ActualWidth * i / 4 - (i == 0 ? 0 : i == 4 ? tick.DesiredSize.Width : tick.DesiredSize.Width / 2);
            Canvas.SetLeft(tick, x);
            Canvas.SetTop(tick, bottom + 4);
            // Each tick goes in after the fill and line, ahead of earlier ticks.
            _canvas.Children.Insert(2, tick);
        }

        foreach (var dot in _dots)
        {
            var p = Position(dot.Date, dot.Close);
            const double diameter = 12;
            var shape = new Ellipse
            {
                Width = diameter, Height = diameter, StrokeThickness = 1.5,
                Fill = dot.Sensitive ? Ui.Brush("PriceSensitiveBrush")
                                     : Ui.Brush("SolidBackgroundFillColorBaseBrush"),
                Stroke = dot.Sensitive ? Ui.Brush("PriceSensitiveBrush") : Ui.TextPrimary,
            };
            // The 24-pixel transparent button gives a larger hit area than the 12-pixel dot, and
            // the offsets of 12 centre it on the point.
            var mark = new Button
            {
                Width = 24, Height = 24, Padding = new Thickness(0), BorderThickness = new Thickness(0),
                Content = shape,
                Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent),
                CornerRadius = new CornerRadius(12),
            };
            // Overriding these resources keeps the button background transparent on hover and
            // press.
            foreach (var state in new[] { "ButtonBackgroundPointerOver", "ButtonBackgroundPressed" })
                mark.Resources[state] = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                    Microsoft.UI.Colors.Transparent);
            shape.HorizontalAlignment = HorizontalAlignment.Center;
            shape.VerticalAlignment = VerticalAlignment.Center;
            Canvas.SetLeft(mark, p.X - 12);
            Canvas.SetTop(mark, p.Y - 12);
            mark.PointerEntered += (_, _) => ShowPeek(dot, p);
            mark.PointerExited += (_, _) => _grace.Start();
            // A click opens only the first grouped filing.
            mark.Click += (_, _) => _open(dot.Filings[0]);
            AutomationProperties.SetName(mark,
                (dot.Sensitive ? "Price sensitive, " : "") +
                string.Join("; ", dot.Filings.Select(f => f.Title)) + ", " +
                Formatters.ShortDate(dot.Date));
            // Inserting before the last child keeps _peek above every mark.
            _canvas.Children.Insert(_canvas.Children.Count - 1, mark);
        }
    }

    private void ShowPeek(Dot dot, Point at)
    {
        _grace.Stop();
        const double space = 6;
        // The percentage appears only when Change has a value.
        var close = dot.Change is { } c
            ? $" · close {Formatters.Price(dot.Close)} ({Formatters.Percent(c, 1)})"
            : " · close " + Formatters.Price(dot.Close);
        var panel = Ui.V(space, [Ui.Caption(Formatters.FullDate(dot.Date) + close, bold: true)]);
        foreach (var f in dot.Filings.Take(3))
        {
            var title = Ui.SerifTitle(f.Title, 14);
            title.MaxLines = 2;
            panel.Children.Add(Ui.V(2, [f.IsPriceSensitive ? Ui.PriceSensitive() : null, title]));
        }
        if (dot.Filings.Count > 3)
            panel.Children.Add(Ui.Caption($"and {dot.Filings.Count - 3} more", bold: true));
        var first = dot.Filings[0];
        panel.Children.Add(Ui.H(8, [
            Ui.Button("Open", () => _open(first), accent: true),
            Ui.Button("Ask about this", () => _ask(first)),
        ]));
        _peek.Child = panel;
        _peek.Visibility = Visibility.Visible;
        // Forces layout so ActualHeight reflects the new content before y is computed.
        _peek.UpdateLayout();
        // For at.X = 40 the left edge would be −110, so it clamps to 0; when the control is
        // narrower than 300 the upper bound falls to 0.
        var x = Math.Clamp(at.X - _peek.Width / 2, 0, Math.Max(0, ActualWidth - _peek.Width));
        // A point in the lower half puts the card 14 pixels above it, and otherwise the card goes
        // 14 pixels below.
        var y = at.Y > ActualHeight / 2 ? at.Y - _peek.ActualHeight - 14 : at.Y + 14;
        Canvas.SetLeft(_peek, x);
        Canvas.SetTop(_peek, y);
    }
}
