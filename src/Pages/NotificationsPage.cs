using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;

namespace Weldefen.Pages;

/// <summary>
/// Announcements, replies from a company, price alerts and reminders. On a wide window, tapping an item keeps this
/// list and puts the source company's public page beside it instead of navigating away.
/// </summary>
public sealed class NotificationsPage : MemberPage
{
    protected override string Title => "Notifications";
    protected override string Glyph => "\uEA8F";
    protected override string GuestMessage => "Announcements, replies from IR teams, price alerts and reminders for the companies you follow arrive here.";

    private readonly ContentControl _preview = new()
    {
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        VerticalContentAlignment = VerticalAlignment.Stretch,
    };

    private readonly Dictionary<string, Button> _cards = new();
    private string? _selectedId;

    public NotificationsPage(AppServices services, NavigationModel nav, MainWindow window) : base(services, nav, window) { }

    protected override async Task LoadMember()
    {
        // The click handler needs the local Load function, which is declared below, so it is
        // attached after the layout is built.
        var markAll = Ui.Button("Mark all as read", () => { /* wired below once the body exists */ }, false, "\uE73E");
        var settings = new Button { Content = Ui.Icon("\uE713"), Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent), BorderThickness = new Thickness(0) };
        settings.Click += (_, _) => Nav.Go(new Route.Settings("notifications"));
        ToolTipService.SetToolTip(settings, "Notification settings");
        AutomationProperties.SetName(settings, "Notification settings");

        var unread = Ui.Caption("");
        var body = new StackPanel { Spacing = 8, Padding = new Thickness(16, 0, 16, 16) };
        var header = Ui.Row("*,Auto", 16, Ui.V(2, Ui.Subtitle("Notifications"), unread), Ui.H(8, markAll, settings));
        var feed = new ScrollViewer { Content = body, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled };
        Content = HeaderAndBody(header, Split(feed, _preview, 400));
        body.Children.Add(Ui.Skeleton(maxWidth: 200));

        // Badges are refreshed before the list reloads, so the shell counts and the page agree
        // once the reload finishes. Any failure leaves the list as it was and only shows a
        // message.
        markAll.Click += async (_, _) =>
        {
            try
            {
                await GraphQL.Mutate<MarkAllNotificationsReadData>(null);
                await Services.RefreshBadges();
                await Load();
            }
            catch (Exception error) { Window.ShowConfirmation("Couldn't mark them read. " + ErrorText.UserMessage(error)); }
        };

        await Load();

        async Task Load()
        {
            await Guard(async () =>
            {
                // A reply with no list reads as an empty feed, not a load error.
                var notifications = (await GraphQL.Query<GetMyNotificationsData>(new { limit = 100 }, Life))?.MyNotifications ?? [];

                // The body and the card map are cleared together, because Highlight walks _cards
                // and a stale entry would point at a card no longer on screen.
                body.Children.Clear();
                _cards.Clear();
                // The unread count drives both the caption and whether mark-all is enabled, so a
                // fully read list disables the button rather than sending a no-op mutation.
                var unreadCount = notifications.Count(n => n?.ReadAt == null);
                unread.Text = unreadCount > 0 ? $"{unreadCount} unread" : "";
                markAll.IsEnabled = unreadCount > 0;

                // An empty feed shows example previews and clears the side pane, so a company
                // chosen on an earlier load doesn't linger.
                if (notifications.Count == 0)
                {
                    body.Children.Add(ExamplePreviews.Notifications(Nav));
                    _preview.Content = null;
                    return;
                }

                // Resolve the company behind each notification once, so the card leads with who it is about rather than
                // with a raw title. The list is small enough that a sequential lookup per company is fine, and a company
                // that has since been delisted simply falls back to the notification's own title.
                var companies = new Dictionary<string, FlowCompanyHero>();
                foreach (var companyId in notifications.Select(n => n?.CompanyId).OfType<string>().Distinct())
                {
                    try
                    {
                        // A lookup that fails or returns nothing leaves that id out of the map,
                        // and the card falls back to the title text.
                        var company = (await GraphQL.Query<GetCompanyData>(new { id = companyId }, Life))?.Company;
                        if (company != null) companies[companyId] = company;
                    }
                    catch (Exception) { }
                }

                // The grouping headings follow the viewer's own local date.
                foreach (var group in notifications.GroupBy(n => Formatters.Date(n?.CreatedAt)?.ToLocalTime().Date))
                {
                    // The group key is a local calendar date. Items whose date can't be parsed get
                    // a null key and fall under "Earlier", wherever they sit in the feed order.
                    body.Children.Add(Ui.SectionHeader(Formatters.DayHeading(group.Key, DateTime.Today)));
                    foreach (var notification in group)
                        body.Children.Add(Card(notification!, companies.GetValueOrDefault(notification?.CompanyId ?? ""), Load));
                }

                // Preview the first openable item if nothing is selected yet, so the wide layout never opens empty when
                // there is something to read.
                if (_selectedId is null || !notifications.Any(n => n?.Id == _selectedId))
                    if (notifications.FirstOrDefault(OpensBeside) is { } first) Select(first);

                Highlight();
            }, error =>
            {
                body.Children.Clear();
                body.Children.Add(Ui.Empty("\uE783", "Couldn't load notifications", ErrorText.UserMessage(error), "Try again", () => _ = Load()));
            });
        }
    }

    /// <summary>
    /// A notification about a company acts in place on a wide window: the company's public page goes into the
    /// detail column and the list stays. Verification results, company replies and company messages still
    /// navigate, because a message thread prompts and uploads and wants the whole page.
    /// </summary>
    private static bool OpensBeside(GetMyNotificationsData.InAppNotification? n) =>
        n?.CompanyId is not null &&
        n.Type is not ("verification_approved" or "verification_rejected" or "company_reply" or "company_message");

    private void Select(GetMyNotificationsData.InAppNotification n)
    {
        // The id is stored before highlighting, so the next reload can keep the same item selected
        // if it is still in the list.
        _selectedId = n.Id;
        Highlight();
        ShowCompanyPreview(_preview, n.CompanyId);
    }

    private void Highlight()
    {
        foreach (var (id, card) in _cards)
            card.Background = id == _selectedId ? Ui.Brush("SubtleFillColorSecondaryBrush") : null;
    }

    private UIElement Card(GetMyNotificationsData.InAppNotification n, FlowCompanyHero? company, Func<Task> reload)
    {
        // A null ReadAt means unread; the flag is captured when the card is built, so a tap after
        // mark-all still sends a per-item mark until the list reloads.
        var unread = n?.ReadAt is null;
        // The type label rides in the second half of a "Company • Type" title.
        var parts = (n?.Title ?? "").Split(" • ", 2);
        // A title without the separator yields one part: there is no type pill and the whole title
        // becomes the issuer. Splitting at most once keeps any later separators inside the type.
        var type = parts.Length == 2 ? parts[1] : null;
        var issuer = company?.Name ?? (parts.Length == 2 ? parts[0] : n?.Title ?? "");
        var sent = Formatters.Date(n?.CreatedAt);

        // Types mentioning "price sensitive", in any case, get the dedicated marker rather than a
        // plain pill.
        var pill = type is null ? null : type.Contains("price sensitive", StringComparison.OrdinalIgnoreCase)
            ? Ui.PriceSensitive()
            : Ui.Pill(type, Ui.Brush("SubtleFillColorSecondaryBrush"), Ui.TextSecondary);
        var dot = new Ellipse { Width = 8, Height = 8, Fill = unread ? Ui.AccentInk : null };

        // Lead with the company, not the message: it is what the reader scans for.
        var row = Ui.Row("Auto,*,Auto", 12,
            Ui.Logo(company?.LogoUri, issuer, 36),
            Ui.V(2, Ui.H(8, Ui.Strong(issuer), pill), Ui.Body(n?.Body, Ui.TextSecondary)),
            Ui.V(8, Ui.Caption(sent is { } at ? (at.ToLocalTime().Date == DateTime.Today ? Formatters.Recency(at) : Formatters.Clock(at)) : ""), dot));
        // The row cells are pinned to the top so the logo and the time stay level with the first
        // line of a multi-line body.
        foreach (var child in row.Children.OfType<FrameworkElement>())
            child.VerticalAlignment = VerticalAlignment.Top;

        var card = Ui.Card(row, 12);
        var button = Ui.RowButton(card, async () =>
        {
            // A failed mark-read is swallowed so the tap still opens the item. The dot stays
            // filled until the next reload.
            if (unread)
                try { await GraphQL.Mutate<MarkNotificationReadData>(new { id = n?.Id }); await Services.RefreshBadges(); } catch (Exception) { }

            // Items that can open beside the list act where the reader is looking, so the second pane stays next to
            // the item they just tapped. Anything else still navigates, because a message thread prompts and uploads
            // and wants the whole page rather than a strip beside the list.
            if (OpensBeside(n))
                Select(n!);
            else if (n?.CompanyId is { } companyId)
                Nav.OpenCompany(companyId, CompanyTab.Announcements);
            else await reload();
        }, $"{(unread ? "Unread, " : "")}{issuer}, {type}, {n?.Body}");
        // Padding is zeroed so the card's own padding alone sets the spacing.
        button.Padding = new Thickness(0);
        // Only cards with an id are registered, so cards without one can never be highlighted.
        if (n?.Id is { } id) _cards[id] = button;
        return button;
    }
}
