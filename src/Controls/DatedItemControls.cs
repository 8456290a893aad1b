namespace Weldefen.Controls;

using Windows.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Weldefen.Core;
using Weldefen.Shell;
using Weldefen;

/// <summary>
/// The small pieces shared by the dated-item rows on the Calendar page, in the Following page's "Coming up"
/// and in the tray: the item's name, the tick that marks it done (the list row's), and the
/// "source document" button that opens the release an item was read from.
/// </summary>
public static class DatedItemControls
{
    /// <summary>The item's name, struck through once it's done so done and not-done read apart at a glance.</summary>
    public static TextBlock Name(DatedItem item)
    {
        var name = Ui.Strong(item.Name, 14);
        Strike(name, item.Done);
        return name;
    }

    /// <summary>
    /// The tick that marks the item done - in a list it leads the row. It's a real control, a toggle
    /// button carrying the row's name and the item's name, so the keyboard reaches it and a screen
    /// reader says what it does rather than reading a bare tick.
    /// Toggling is optimistic: the tick and the struck-through name change at once, the write goes to
    /// the server, and if it fails the change is undone and the message is shown.
    /// </summary>
    public static ToggleButton Tick(DatedItem item, GraphQLClient graphQL, MainWindow window, TextBlock name)
    {
        // Equal width and height with a corner radius of half that (14 of 28) draw a circle;
        // MinWidth 0 stops the default minimum from stretching it wide.
        ToggleButton tick = new()
        {
            Width = 28, Height = 28,
            MinWidth = 0, Padding = new Thickness(0),
            CornerRadius = new CornerRadius(14),
            VerticalAlignment = VerticalAlignment.Center,
            IsChecked = item.Done,
            BorderThickness = new Thickness(1.5),
        };

        // The toggle's styling resolves the theme's control-fill and accent brushes, which are only
        // there once the window's resources are merged, so each one is written the instant this is
        // built rather than left to the control's implicit default style (which paints the checked
        // state the fixed accent blue in every theme).
        static object Theme(string key) => Application.Current.Resources[key];
        // Unchecked and at rest the ring has no fill, so only the stroke shows until the item is
        // done.
        SolidColorBrush clear = new(Microsoft.UI.Colors.Transparent);
        (string key, object value)[] brushes =
        [
            ("ToggleButtonBackground", clear),
            ("ToggleButtonBackgroundPointerOver", Theme("SubtleFillColorSecondaryBrush")),
            ("ToggleButtonBackgroundPressed", Theme("SubtleFillColorTertiaryBrush")),
            ("ToggleButtonBorderBrush", Theme("ControlStrongStrokeColorDefaultBrush")),
            ("ToggleButtonBorderBrushPointerOver", Theme("ControlStrongStrokeColorDefaultBrush")),
            ("ToggleButtonBorderBrushPressed", Theme("ControlStrongStrokeColorDefaultBrush")),
            ("ToggleButtonBorderBrushChecked", Theme("AccentFillColorDefaultBrush")),
            ("ToggleButtonBorderBrushCheckedPointerOver", Theme("AccentFillColorSecondaryBrush")),
            ("ToggleButtonBorderBrushCheckedPressed", Theme("AccentFillColorTertiaryBrush")),
        ];
        // These keys are set on the button's own Resources, so they override the theme lookups
        // only for this tick and leave every other toggle button untouched.
        foreach ((string key, object value) in brushes) tick.Resources[key] = value;

        void Style(bool done)
        {
            tick.IsChecked = done;
            // A check mark on the accent fill once the item is done - it reads as done at a glance rather
            // than as a hollow outline - and an empty ring before that.
            tick.Content = done ? Ui.Icon("\uE73E", 12, null) : null;
            ToolTipService.SetToolTip(tick, done ? "Mark as not done" : "Mark as done");
            Strike(name, done);
        }
        // Run once at build time so the glyph, tooltip and strike match the item before any click;
        // the name passed in is restyled too, so the caller's name block and this tick stay in
        // step.
        Style(item.Done);

        // The accessible name joins the item's name and its label with a comma, for example
        // "Dividend, Payment date".
        AutomationProperties.SetName(tick, item.Name + ", " + item.Label);
        tick.Click += async (_, _) =>
        {
            // The next state is read from the item rather than from the button's own IsChecked, so
            // the tick and the item can't drift apart; Style then forces IsChecked back to match.
            bool next = !item.Done;
            item.Done = next;
            Style(next);
            try
            {
                await DatedItems.SetDone(graphQL, item.ItemKey, next);
            }
            catch (Exception e)
            {
                // Rollback restores the opposite of what this click set, not a value captured
                // earlier, so the item returns to the state it had before the click.
                item.Done = !next;
                Style(!next);
                // The message names which way the change failed: "next" true means a mark-as-done
                // didn't stick, false means an undo didn't.
                window.ShowConfirmation((next ? "Couldn't mark that as done. " : "Couldn't undo that. ") + ErrorText.UserMessage(e));
            }
        };
        return tick;
    }

    /// <summary>
    /// The "where is this from?" button on a dated-item list row's action line: a small text button
    /// reading "Source" that opens, in the reader, the release or article the item (or the event or
    /// reminder that placed it) was read from. Null when the item isn't linked to a source - user-added
    /// items usually aren't - so there is no button at all for those.
    /// </summary>
    public static Button? Source(DatedItem item)
    {
        string? id = item.SourceId;
        // No source id means no button at all, so callers must handle null and leave the slot
        // empty.
        if (id is null) return null;
        // The id is captured in the lambda after the null check, so the click handler always opens
        // with a non-null source id.
        Button button = Ui.Button("Source", () => SecondaryWindows.ReaderWindow.Open(item.CompanyId, id), glyph: "\uE8A5");
        ToolTipService.SetToolTip(button, item.SourceTitle);
        AutomationProperties.SetName(button, "Source: " + item.SourceTitle);
        button.VerticalAlignment = VerticalAlignment.Center;
        return button;
    }

    /// <summary>
    /// The source button in its icon form - used at narrow widths, where the word version won't fit:
    /// a document glyph in a 32-pixel target, no visible padding at rest and a
    /// hover fill behind it (the same treatment as the item list's other action icons). The tooltip
    /// carries the source title the text button carries; the name says what the button does either way.
    /// </summary>
    public static Button? SourceIcon(DatedItem item)
    {
        string? id = item.SourceId;
        if (id is null) return null;
        // The icon form has no visible word, so the accessible name carries "Source:" plus the
        // title; the tooltip is then set again to the same text.
        Button button = IconButton("\uE8A5", "Source: " + item.SourceTitle,
            () => SecondaryWindows.ReaderWindow.Open(item.CompanyId, id));
        ToolTipService.SetToolTip(button, "Source: " + item.SourceTitle);
        return button;
    }

    /// <summary>
    /// A bare icon button for item rows: the glyph itself, no frame at rest (a transparent fill with a
    /// hover fill behind it), and a 32-pixel target. <paramref name="name"/> is what a screen reader
    /// says for it - an icon alone would be announced as "button" - and doubles as its tooltip.
    /// </summary>
    public static Button IconButton(string glyph, string name, Action onClick)
    {
        Button button = new()
        {
            Content = Ui.Icon(glyph, 16, Ui.TextSecondary),
            Width = 32, Height = 32, MinWidth = 0,
            Padding = new Thickness(0),
            Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent),
            BorderThickness = new Thickness(0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        button.Click += (_, _) => onClick();
        AutomationProperties.SetName(button, name);
        ToolTipService.SetToolTip(button, name);
        return button;
    }

    /// <summary>
    /// Strike is the one place done-ness is drawn on the name, used both at build time and on every
    /// toggle and rollback.
    /// </summary>
    private static void Strike(TextBlock name, bool done)
    {
        // Done items are struck through and dimmed to the secondary text colour; not-done items
        // get both reset, so toggling back fully restores the look.
        name.TextDecorations = done ? TextDecorations.Strikethrough : TextDecorations.None;
        name.Foreground = done ? Ui.TextSecondary : Ui.TextPrimary;
    }
}
