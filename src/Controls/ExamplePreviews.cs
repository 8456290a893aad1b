namespace Weldefen.Controls;

using Windows.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Weldefen.Shell;

/// <summary>
/// Faked-up previews of the empty inbox and notification screens - a made-up investor relations team,
/// dimmed, beside a short explanation - so a fresh install shows what the screen looks like fed rather
/// than a blank page. None of it is data: nothing here comes from the server, the feeds, or the files,
/// and nothing in it goes anywhere.
/// </summary>
public static class ExamplePreviews
{
    private const string Company = "Example Minerals";

    /// <summary>The inbox example's thread, oldest first: (whether it's the investor's side, the message).</summary>
    private static readonly (bool mine, string text)[] Thread =
    [
        (true, "The half-year results mention a second processing line. Is it still on track to start next year?"),
        (false, "Thanks for the question. Construction is on schedule and first production is still "
            + "expected in the second half of next year. Slide 12 of the results presentation has the timeline."),
        (true, "That's helpful, thank you."),
    ];

    /// <summary>Four mocked alerts, one per kind: (kind, price sensitive, text, when).</summary>
    private static readonly (string kind, bool priceSensitive, string text, string when)[] Alerts =
    [
        ("Announcement", true, "Half-year results and dividend", "9:42am"),
        ("Reply from IR", false, "Thanks for the question. Construction is on schedule…", "11:05am"),
        ("Price alert", false, "Up 5.2% today, past your ±5% alert", "2:30pm"),
        ("Reminder", false, "Annual general meeting is tomorrow at 10:00am", "Yesterday"),
    ];

    /// <summary>
    /// The inbox's example, full page size: the empty-state message and one mocked conversation in a
    /// 320-pixel column on the left where real ones would be, and the mocked thread in a card on the right.
    /// </summary>
    public static UIElement Inbox(NavigationModel nav, Action newMessage)
    {
        // The empty-state message and actions come first, then the hairline and a dimmed example
        // row, so the real guidance stays above the fake preview.
        StackPanel column = Ui.V(12,
            Ui.Strong("No conversations yet", 16, true),
            Ui.Body("Ask a company's investor relations team a question and their replies land here.", Ui.TextSecondary),
            Ui.H(8,
                Ui.Button("New message…", newMessage, accent: true),
                Ui.Button("Browse Discover", () => nav.Select(Surface.Discover))),
            Ui.Hairline(),
            Dim(Ui.Card(Ui.Row("Auto,*,Auto", 10, Logo(), Ui.V(2,
                Ui.Strong("Example Minerals Investor Relations"),
                Ui.Caption("You: That's helpful, thank you.")), Ui.ExampleBadge()), 10),
                "Example conversation with Example Minerals Investor Relations. Not a real conversation."));
        // A fixed 320-pixel width matches the list column real conversations use; the right
        // padding keeps it 16 pixels off the card beside it.
        column.Width = 320;
        column.Padding = new Thickness(0, 0, 16, 0);

        // The investor's messages in the accent fill on the right, the replies in the quiet
        // fill with who they're from on the left.
        StackPanel messages = new() { Spacing = 10, Padding = new Thickness(20) };
        // Thread order is oldest first, so messages stack top to bottom in reading order; "mine"
        // picks both the side and the fill.
        foreach ((bool mine, string text) in Thread)
            messages.Children.Add(new Border
            {
                CornerRadius = new CornerRadius(14),
                Padding = new Thickness(12, 8, 12, 8),
                MaxWidth = 440,
                HorizontalAlignment = mine ? HorizontalAlignment.Right : HorizontalAlignment.Left,
                Background = mine ? Ui.Brush("AccentFillColorDefaultBrush") : Ui.Brush("SkeletonBrush"),
                Child = Ui.V(4,
                    Ui.Body(text, mine ? Ui.Brush("TextOnAccentFillColorPrimaryBrush") : null),
                    mine ? null : Ui.Caption("Example Minerals Investor Relations")),
            });

        StackPanel card = Ui.V(0,
            Ui.Row("Auto,*,Auto", 10, Logo(), Ui.V(1,
                Ui.Strong("Example Minerals Investor Relations", 14, true),
                Ui.Caption("An example of a conversation with an IR team. Nothing here was sent.")), Ui.ExampleBadge()),
            Dim(messages, "Example thread: you ask about a project timeline, the IR team replies with the expected date and where it's documented. Not a real conversation."),
            Ui.Row("*,Auto", 8,
                Ui.Caption("Your own conversations appear here once you send a message."),
                Ui.Button("New message…", newMessage)));

        // "Auto,*" lets the fixed-width column take its 320 pixels and gives the thread card all
        // remaining width.
        return Ui.Row("Auto,*", 0, column, Ui.Card(card, 16));
    }

    /// <summary>
    /// The notifications example: a short list of the kinds of alerts a followed company produces,
    /// under a short explanation.
    /// </summary>
    public static UIElement Notifications(NavigationModel nav)
    {
        StackPanel rows = new() { Spacing = 2 };
        // One row per entry in Alerts, so its four kinds match the count named in the spoken
        // summary below; changing the array means changing that text too.
        foreach ((string kind, bool priceSensitive, string text, string when) in Alerts)
            rows.Children.Add(new Border
            {
                Padding = new Thickness(12, 10, 12, 10),
                Child = Ui.Row("Auto,*,Auto", 10, Logo(28), Ui.V(2,
                    Ui.H(6, Ui.Strong(Company), Ui.Caption("· " + kind), priceSensitive ? Ui.PriceSensitive() : null, Ui.ExampleBadge()),
                    Ui.Body(text, Ui.TextSecondary)), Ui.Caption(when)),
            });

        return Ui.V(14,
            Ui.Strong("Nothing yet", 16, true),
            Ui.Body("Alerts from companies you follow land here - announcements, replies from IR teams, price alerts and reminders. This is what they'll look like:", Ui.TextSecondary),
            Dim(Ui.Card(rows, 0), "Four example notifications from Example Minerals. Not real notifications."),
            Ui.Button("Follow companies…", () => nav.Select(Surface.Discover), accent: true));
    }

    /// <summary>The faked content, at reduced opacity and excluded from hit-testing, so it reads as
    /// decoration and can't be mistaken for - or visited as - a real item.</summary>
    private static FrameworkElement Dim(FrameworkElement element, string spoken)
    {
        // 0.8 fades the decoration into the page without risking the contrast the app works to keep
        // (theme text colours at this opacity still clear WCAG AA over every theme's background).
        element.Opacity = 0.8;
        // With hit-testing off, clicks and hover fall through, so the fake rows and badges can't
        // be pressed or focused by pointer.
        element.IsHitTestVisible = false;
        // A screen reader skips the blurb and gets a line naming what's on screen: without this a
        // blind user reads the faked rows as if they were real (an alert card announced as the
        // reminder without its kind, say). The disclosure text alongside still explains it.
        AutomationProperties.SetName(element, spoken);
        // The Content view keeps the element in the reader's content tree under the name set just
        // above it.
        AutomationProperties.SetAccessibilityView(element, AccessibilityView.Content);
        return element;
    }

    /// <summary>The faked companies' "EX" mark, drawn in code so nothing's shipped as an asset.</summary>
    private static Border Logo(double size = 32) => new()
    {
        Width = size, Height = size,
        CornerRadius = new CornerRadius(size * 0.2),
        Background = new SolidColorBrush(Color.FromArgb(255, 91, 100, 114)),
        Child = new TextBlock
        {
            Text = "EX", FontSize = size * 0.36, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Microsoft.UI.Colors.White),
            HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
        },
    };
}
