/*
 * Builds the pieces of a chat screen: a composer card around a caller-supplied text box, round
 * send and stop buttons, message bubbles whose corners depend on their place in a run, the
 * assistant mark, day dividers and numbered source chips. Composer restyles the given input in
 * place and wires its focus events to the card's border. SendButton and StopButton both go through
 * Round, which fixes the size, accessible name and tooltip.
 */
using System;
using Weldefen.Core;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;

namespace Weldefen.Controls;

public static class ChatParts
{
    // The composer strip: a wrapping prompt input with its tools and the send/stop
    // stack in a row below it, so a long prompt grows the panel without sliding the
    // buttons sideways.
    public static Border Composer(TextBox input, UIElement tools, UIElement send, UIElement stop = null)
    {
        // Composer changes the caller's TextBox directly rather than wrapping a copy; MinHeight 0
        // lets it collapse to a single line until text wraps.
        input.AcceptsReturn = true;
        input.TextWrapping = TextWrapping.Wrap;
        input.MinHeight = 0;
        input.Padding = new Thickness(6, 4, 6, 4);
        input.FontSize = 14;
        input.BorderThickness = new Thickness(0);
        var clear = new SolidColorBrush(Colors.Transparent);
        // Overriding these theme keys in the box's own resources keeps it transparent and
        // borderless in every visual state, so the card border alone shows the frame.
        string[] stateKeys =
        {
            "TextControlBackground", "TextControlBackgroundPointerOver",
            "TextControlBackgroundFocused", "TextControlBackgroundDisabled",
            "TextControlBorderBrush", "TextControlBorderBrushPointerOver",
            "TextControlBorderBrushFocused", "TextControlBorderBrushDisabled",
        };
        foreach (var key in stateKeys) input.Resources[key] = clear;
        // The thickness resources are zeroed alongside the property so states that look up these
        // keys draw no border either.
        input.Resources["TextControlBorderThemeThickness"] = new Thickness(0);
        input.Resources["TextControlBorderThemeThicknessFocused"] = new Thickness(0);

        // The send/stop stack sits at the end of the row below the input.
        var actions = new Grid { VerticalAlignment = VerticalAlignment.Bottom };
        // Both buttons share the grid's single cell, so stop, added last, is drawn over send in
        // the same spot.
        actions.Children.Add(send);
        if (stop is not null) actions.Children.Add(stop);

        // The null fills the star column between tools and actions, pushing the actions to the
        // right edge whatever width the tools take.
        var layout = Ui.Row("Auto,*,Auto", 4, tools, null, actions);
        // ThemeShadow only casts when the element is raised, which the Z translation of 8
        // supplies.
        var card = new Border
        {
            Background = Ui.CardFill,
            BorderBrush = Ui.CardStroke,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(8),
            Child = Ui.V(4, input, layout),
            Shadow = new ThemeShadow(),
            Translation = new System.Numerics.Vector3(0, 0, 8),
        };
        // The whole card carries the focus cue.
        input.GotFocus += (_, _) =>
        {
            // On focus the border turns accent and grows from 1 to 1.5; LostFocus below restores
            // the resting stroke and width.
            card.BorderBrush = Ui.Brush("AccentFillColorDefaultBrush");
            card.BorderThickness = new Thickness(1.5);
        };
        input.LostFocus += (_, _) =>
        {
            card.BorderBrush = Ui.CardStroke;
            card.BorderThickness = new Thickness(1);
        };
        // Taps on the card's padding or tool row gap move focus into the input.
        card.Tapped += (_, _) => input.Focus(FocusState.Programmatic);
        return card;
    }

    // The round send button: filled, pressed state tints its own glyph to match.
    public static Button SendButton(Action onClick, string name = "Send")
    {
        // The glyph is white on the accent fill, and the overrides below keep hover, pressed and
        // disabled states in the accent family instead of the default button colours.
        var send = Round(
            "\uE724", Ui.Brush("AccentFillColorDefaultBrush"),
            new SolidColorBrush(Colors.White), name, onClick);
        send.Resources["ButtonBackgroundPointerOver"] = Ui.Brush("AccentFillColorSecondaryBrush");
        send.Resources["ButtonBackgroundPressed"] = Ui.Brush("AccentFillColorTertiaryBrush");
        send.Resources["ButtonBackgroundDisabled"] = Ui.Brush("AccentFillColorDisabledBrush");
        send.Resources["ButtonForegroundPointerOver"] = new SolidColorBrush(Colors.White);
        send.Resources["ButtonForegroundPressed"] = new SolidColorBrush(Colors.White);
        return send;
    }

    public static Button StopButton(Action onClick) =>
        Round("\uE71A", Ui.Brush("SubtleFillColorSecondaryBrush"), Ui.TextPrimary, "Stop", onClick);

    // A small, quiet icon-only action for a composer's tool row.
    public static Button ToolButton(string glyph, string name, Action onClick) =>
        DatedItemControls.IconButton(glyph, name, onClick);

    /// <summary>
    /// Width and height 32 with a radius of 16 make a circle; MinWidth and Padding are zeroed so
    /// the default button minimums do not stretch it. The name serves as both the accessible name
    /// and the tooltip.
    /// </summary>
    private static Button Round(string glyph, Brush fill, Brush ink, string name, Action onClick)
    {
        var button = new Button
        {
            Width = 32,
            Height = 32,
            MinWidth = 0,
            Padding = new Thickness(0),
            CornerRadius = new CornerRadius(16),
            Background = fill,
            BorderThickness = new Thickness(0),
            Content = new FontIcon { Glyph = glyph, FontSize = 14, Foreground = ink },
        };
        button.Click += (_, _) => onClick();
        AutomationProperties.SetName(button, name);
        ToolTipService.SetToolTip(button, name);
        return button;
    }

    // ---- Conversation -----------------------------------------------------------

    // Bubble corners flattened where messages stack, so a run reads as one block.
    public static CornerRadius BubbleCorners(bool mine, BubbleRun run)
    {
        // First gives top 18, bottom 5, so for mine the result is (18, 18, 5, 18) with the flat
        // corner bottom-right; a middle bubble gets 5 on both sender-side corners, while the far
        // side always stays 18.
        double top = run is BubbleRun.Only or BubbleRun.First ? 18 : 5;
        double bottom = run is BubbleRun.Only or BubbleRun.Last ? 18 : 5;
        return mine
            ? new CornerRadius(18, top, bottom, 18)
            : new CornerRadius(top, 18, 18, bottom);
    }

    /// <summary>
    /// Own messages sit right in accent fill, others left in a subtle fill; MaxWidth 520 caps a
    /// bubble so long text wraps.
    /// </summary>
    public static Border Bubble(UIElement content, bool mine, BubbleRun run, double opacity = 1) =>
        new()
        {
            Background = mine ? Ui.Brush("AccentFillColorDefaultBrush") : Ui.Brush("SubtleFillColorSecondaryBrush"),
            CornerRadius = BubbleCorners(mine, run),
            Padding = new Thickness(14, 9, 14, 9),
            HorizontalAlignment = mine ? HorizontalAlignment.Right : HorizontalAlignment.Left,
            MaxWidth = 520,
            Opacity = opacity,
            Child = content,
        };

    // The assistant's small sparkle mark beside its reply.
    public static Border AskMark() =>
        new()
        {
            Width = 28,
            Height = 28,
            CornerRadius = new CornerRadius(14),
            VerticalAlignment = VerticalAlignment.Top,
            Background = Ui.Brush("AccentSoftBrush"),
            Child = new FontIcon
            {
                Glyph = "\uE945",
                FontSize = 13,
                Foreground = Ui.AccentInk,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            },
        };

    // A dividing label between days in the timeline.
    public static Grid DayDivider(string label)
    {
        // The hairlines sit in the two star columns, so they share the leftover width equally and
        // centre the caption between them.
        var left = Ui.Hairline();
        var right = Ui.Hairline();
        left.VerticalAlignment = right.VerticalAlignment = VerticalAlignment.Center;
        var row = Ui.Row("*,Auto,*", 10, left, Ui.Caption(label, null, false), right);
        row.Margin = new Thickness(0, 14, 0, 4);
        return row;
    }

    // A source citation chip: a numbered badge + the document title.
    public static Button SourceChip(int number, string title, Action onClick)
    {
        // An 18-pixel square with radius 9 makes the badge a circle.
        var badge = new Border
        {
            Width = 18,
            Height = 18,
            CornerRadius = new CornerRadius(9),
            Background = Ui.Brush("AccentSoftBrush"),
            Child = new TextBlock
            {
                Text = number.ToString(),
                FontSize = 11,
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                Foreground = Ui.AccentInk,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            },
        };
        var label = Ui.Text(title, 12, null, null, false);
        label.TextTrimming = TextTrimming.CharacterEllipsis;
        label.MaxWidth = 360;
        // MinHeight 0 lets the chip stay as short as its 18-pixel badge plus padding.
        var chip = new Button
        {
            Content = Ui.H(6, badge, label),
            Padding = new Thickness(4, 3, 10, 3),
            CornerRadius = new CornerRadius(13),
            MinHeight = 0,
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        chip.Click += (_, _) => onClick();
        // The accessible name includes the number as well as the title, while the tooltip shows
        // the title alone.
        AutomationProperties.SetName(chip, $"Source {number}: {title}");
        ToolTipService.SetToolTip(chip, title);
        return chip;
    }
}
