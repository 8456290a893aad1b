/*
 * Shows the followed companies' result dates, AGMs and dividends for the next 90 days, and lets
 * the user send them to a calendar app. LoadMember builds the heading and a split layout, loads
 * the dated items, groups them into month cards, and wires each row to the company preview pane
 * and to a per-row export button. The rows and their company ids are kept in a list that the local
 * SelectRow function walks to move the highlight. Add turns rows into an .ics file through a
 * GraphQL mutation and opens it. Subscribe and ResetLink manage a standing feed link that calendar
 * apps can follow.
 */
using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.System;
using Microsoft.UI.Xaml.Automation.Peers;

namespace Weldefen.Pages;

/// <summary>Every result date, AGM and dividend across the follow list, with one-click calendar export.</summary>
public sealed class CalendarPage : MemberPage
{
    public CalendarPage(AppServices services, NavigationModel nav, MainWindow window) : base(services, nav, window) { }

    protected override string Title => "Reporting calendar";

    protected override string Glyph => "\uE787";

    protected override string GuestMessage =>
        "Results, AGMs and dividend dates for the companies you follow, ready to add to your calendar.";

    /// <summary>
    /// Builds the whole layout before any data arrives, so the heading and the Subscribe and Reset
    /// buttons work while the list is still loading. Guard then runs the load, and its error
    /// callback replaces the list body on failure.
    /// </summary>
    protected override async Task LoadMember()
    {
        var body = new StackPanel { Spacing = 16 };
        // The task is discarded. Subscribe reports a failed link query itself through a
        // confirmation message.
        var subscribe = Ui.Button("Subscribe in calendar…", () => _ = Subscribe(), glyph: "\uE787");
        ToolTipService.SetToolTip(subscribe, "Your calendar keeps every date of the companies you follow, and adds new ones as they're announced.");
        var reset = Ui.Button("Reset calendar link…", () => _ = ResetLink());
        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, VerticalAlignment = VerticalAlignment.Center };
        actions.Children.Add(subscribe);
        actions.Children.Add(reset);
        var subtitle = Ui.Caption("Next 90 days · companies you follow", wrap: true);
        var heading = Ui.Row("*,Auto", 16, Ui.V(2, Ui.Subtitle("Reporting calendar"), subtitle), actions);
        body.Padding = new Thickness(16, 0, 16, 16);
        // The right half of the scroller hosts the company card while something is picked.
        var rowPanels = new List<(string Id, Panel Panel)>();
        // SelectRow fills this pane through ShowCompanyPreview. It stays empty until a row is
        // picked.
        var preview = new ContentControl
        {
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch
        };
        Content = HeaderAndBody(heading,
            Split(new ScrollViewer { Content = body, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled },
                preview, 420));
        // The placeholder stays until Guard finishes. Both the success path and the error path
        // clear the body first, so it never sits next to real content.
        body.Children.Add(Ui.Skeleton(double.NaN, 200));

        await Guard(async () =>
        {
            // GroupBy keeps keys in the order they first appear. Sorting here therefore sets both
            // the order of the month sections and the order of rows within each section.
            var rows = (await DatedItems.Load(GraphQL, Life)).OrderBy(r => r.Date).ToList();
            body.Children.Clear();
            // For example, one row gives "1 event in the next 90 days", and three give "3 events
            // …".
            subtitle.Text = $"{rows.Count} {(rows.Count == 1 ? "event" : "events")} in the next 90 days · companies you follow";
            // With no rows, SelectRow is never called, so the preview pane stays blank beside the
            // empty state.
            if (rows.Count == 0)
            {
                body.Children.Add(Ui.Empty("\uE787", "Nothing in the next 90 days",
                    "Reporting dates, AGMs and dividends for the companies you follow appear here.", "Browse Discover",
                    () => Nav.Select(Surface.Discover)));
                return;
            }
            // Flat rows per "Month year", like the company Events tab, with one calendar
            // button per row.
            foreach (var month in rows.GroupBy(r => Formatters.Date(r.Date) is { } d ? Formatters.MonthYear(d) : "Undated"))
            {
                // The group is copied into a list so that the index can tell the first and last
                // rows apart for rounded corners and hairlines.
                var listed = month.ToList();
                var group = new StackPanel();
                for (var i = 0; i < listed.Count; i++)
                {
                    var r = listed[i];
                    var at = Formatters.Date(r.Date);
                    // When Formatters.Date can't read the date, the weekday gets null text and the
                    // day is empty. Such rows also fall under the "Undated" section key.
                    var dow = Ui.Caption(at is { } d ? d.UtcDateTime.ToString("ddd", System.Globalization.CultureInfo.GetCultureInfo("en-AU")) : null, wrap: true);
                    dow.HorizontalAlignment = HorizontalAlignment.Center;
                    var day = Ui.Figure(at is { } x ? x.UtcDateTime.Day.ToString() : "", 17);
                    day.HorizontalAlignment = HorizontalAlignment.Center;
                    var dateCol = Ui.V(0, dow, day);
                    dateCol.Width = 34;
                    dateCol.VerticalAlignment = VerticalAlignment.Center;
                    AutomationProperties.SetAccessibilityView(dateCol, AccessibilityView.Raw);
                    // The variable is declared first so the click lambda can refer to the button
                    // it belongs to. The lambda only runs on click, after the assignment.
                    Button add = null!;
                    add = DatedItemControls.IconButton("\uE787", "Add to calendar", async () =>
                    {
                        // Disabling the button stops a second click from sending a duplicate
                        // export. The original content is kept in idle so it can be restored.
                        add.IsEnabled = false;
                        var idle = add.Content;
                        add.Content = new ProgressRing { Width = 16, Height = 16, IsActive = true };
                        // The export covers just this row. Add has already told the user about any
                        // failure by the time it returns false.
                        var added = await Add(new[] { r });
                        add.IsEnabled = true;
                        // A failed export puts the previous icon back, so the button never claims an
                        // event that wasn't added.
                        if (!added) { add.Content = idle; return; }
                        // After success the button is enabled again but shows the added state, so
                        // the same event can be exported a second time.
                        add.Content = Ui.Icon("\uE73E", 16, Ui.Brush("AccentTextFillColorPrimaryBrush"));
                        ToolTipService.SetToolTip(add, "Added to your calendar. Add it again if you removed it.");
                        AutomationProperties.SetName(add, "Added to calendar. Add again");
                    });
                    var name = DatedItemControls.Name(r);
                    var sub = Ui.Caption(r.Label, wrap: false);
                    sub.TextTrimming = TextTrimming.CharacterEllipsis;
                    name.TextTrimming = TextTrimming.CharacterEllipsis;
                    var logo = Ui.Logo(r.LogoUri, r.Name, 28);
                    logo.VerticalAlignment = VerticalAlignment.Center;
                    var text = Ui.V(2, name, sub);
                    text.VerticalAlignment = VerticalAlignment.Center;
                    var evt = Ui.Row("Auto,Auto,*", 12, dateCol, logo, text);
                    var trailing = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
                    var sourceIcon = DatedItemControls.SourceIcon(r);
                    if (sourceIcon is not null) trailing.Children.Add(sourceIcon);
                    trailing.Children.Add(add);
                    // Clicking anywhere in the row selects its company. The accessible name joins
                    // the company name, the label and a long date. When the date can't be read,
                    // the interpolated null leaves the date part blank.
                    var row = Ui.RowButton(evt, () => SelectRow(r.CompanyId), $"{r.Name}, {r.Label}, {at?.UtcDateTime.ToString("dddd d MMMM", System.Globalization.CultureInfo.GetCultureInfo("en-AU"))}");
                    row.Padding = new Thickness(4, 2, 4, 2);
                    var tick = DatedItemControls.Tick(r, GraphQL, Window, name);
                    var grid = Ui.Row("Auto,*,Auto", 8, tick, row, trailing);
                    grid.Padding = new Thickness(12, 6, 10, 6);
                    var first = i == 0;
                    var last = i == listed.Count - 1;
                    // The arguments run top-left, top-right, bottom-right, bottom-left. In a
                    // three-row month, row 0 gets (7,7,0,0), row 1 gets no rounding and row 2 gets
                    // (0,0,7,7). A single row is rounded on all four corners.
                    grid.CornerRadius = new CornerRadius(first ? 7 : 0, first ? 7 : 0, last ? 7 : 0, last ? 7 : 0);
                    // A company with several events has several entries here, and SelectRow
                    // highlights all of them together.
                    rowPanels.Add((r.CompanyId, grid));
                    group.Children.Add(grid);
                    // Hairlines go only between rows, never after the last one, so the card's
                    // bottom edge stays clean.
                    if (!last)
                    {
                        var hairline = Ui.Hairline();
                        hairline.Margin = new Thickness(48, 0, 0, 0);
                        group.Children.Add(hairline);
                    }
                }
                body.Children.Add(Ui.V(8, Ui.SectionHeader(month.Key), Ui.Card(group, 0)));
            }
            body.Children.Add(Ui.Caption("ASX results dates appear once the company announces them. Past results are in each company's Events tab. Market data is delayed by at least 20 minutes and is provided for information only - not financial advice.", wrap: true));
            // Fill the pane with the first date's company.
            var firstCompany = rows.FirstOrDefault()?.CompanyId;
            // Selecting the company of the earliest row fills the preview pane as soon as the list
            // appears.
            if (firstCompany is not null) SelectRow(firstCompany);
        }, error =>
        {
            // Fail loud: an empty calendar with a retry button, not a silent blank page.
            body.Children.Clear();
            // The retry button calls Nav.Refresh.
            body.Children.Add(Ui.Empty("\uE783", "Couldn't load the calendar", ErrorText.UserMessage(error),
                "Try again", Nav.Refresh));
        });

        // Highlights the row and opens the company card beside the list.
        void SelectRow(string companyId)
        {
            // Every other row's background is reset to null, so only the chosen company stays
            // highlighted.
            foreach (var item in rowPanels)
                item.Panel.Background = item.Id == companyId
                    ? Ui.Brush("SubtleFillColorSecondaryBrush")
                    : null;
            ShowCompanyPreview(preview, companyId);
        }
    }

    /// <summary>Subscribes the user's calendar to their follow list through webcal, or offers the link to paste when nothing opens it.</summary>
    private async Task Subscribe()
    {
        Uri http;
        try
        {
            // The server returns a path, and Uri resolves it against the API base address.
            var path = (await GraphQL.Query<CalendarFeedPathData>()).CalendarFeedPath;
            http = new Uri(AppConfig.ApiBaseUrl, path);
        }
        catch (Exception error)
        {
            Window.ShowConfirmation("Couldn't get your calendar link. " + ErrorText.UserMessage(error));
            return;
        }
        // Only the scheme changes, so host, path and query stay the same as in the http link.
        var webcal = new UriBuilder(http) { Scheme = "webcals" }.Uri;
        // If the scheme has no handler, the || skips the launch. A launch that returns false also
        // falls through to the manual dialog.
        if (await Launcher.QueryUriSupportAsync(webcal, LaunchQuerySupportType.Uri) != LaunchQuerySupportStatus.Available
            || !await Launcher.LaunchUriAsync(webcal))
        {
            // The dialog offers the http form of the link, not the webcals one, for pasting into a
            // web subscription.
            var box = new TextBox { Text = http.ToString(), IsReadOnly = true, TextWrapping = TextWrapping.Wrap };
            AutomationProperties.SetName(box, "Your calendar link");
            var dialog = new ContentDialog
            {
                XamlRoot = Window.Content.XamlRoot,
                Title = "Subscribe from your calendar",
                Content = Ui.V(12,
                    Ui.Body("No calendar app on this PC opens subscription links. In Outlook, choose Add calendar, then Subscribe from web, and paste this link. Keep it private: anyone with it can see your dates.", wrap: true),
                    box),
                PrimaryButtonText = "Copy link",
                CloseButtonText = "Close",
                DefaultButton = ContentDialogButton.Primary
            };
            // Only the primary button copies the link. Closing the dialog does nothing more.
            if (await dialog.ShowAsync() == ContentDialogResult.Primary)
            {
                var copied = new DataPackage();
                copied.SetText(http.ToString());
                Clipboard.SetContent(copied);
                Window.ShowConfirmation("Calendar link copied.");
            }
        }
    }

    /// <summary>After confirmation, invalidates the current link so calendars subscribed to it stop getting new dates.</summary>
    private async Task ResetLink()
    {
        // The default button is Cancel, so pressing Enter doesn't reset the link by accident.
        var confirm = new ContentDialog
        {
            XamlRoot = Window.Content.XamlRoot,
            Title = "Reset your calendar link?",
            Content = Ui.Body("Calendars subscribed to your current link stop getting new dates. Subscribe again afterwards.", wrap: true),
            PrimaryButtonText = "Reset link",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };
        if (await confirm.ShowAsync() != ContentDialogResult.Primary) return;
        try
        {
            // The mutation's result isn't read. Reaching the next line without an exception counts
            // as success.
            await GraphQL.Mutate<ResetCalendarFeedData>();
            Window.ShowConfirmation("Calendar link reset. Subscribe again to keep getting dates.");
        }
        catch (Exception error)
        {
            Window.ShowConfirmation("Couldn't reset your calendar link. " + ErrorText.UserMessage(error));
        }
    }

    /// <summary>
    /// Writes the dates to an .ics file in the temp folder and opens it in the calendar app; false, after
    /// telling the user, when the export failed or came back empty.
    /// </summary>
    private async Task<bool> Add(IEnumerable<DatedItem> rows)
    {
        try
        {
            // Each title joins the company name and the event label with " - ", for example "Name
            // - Final results".
            var items = rows.Select(r => new { r.CompanyId, r.Date, r.EventType, Title = r.Name + " - " + r.Label }).ToArray();
            var result = await GraphQL.Mutate<AddToCalendarData>(new { items });
            var export = result?.AddToCalendar;
            // A missing export has nothing to open, so it is reported as a failure rather than an
            // empty file announced as sent.
            if (export?.Ics is not { Length: > 0 } ics)
            {
                Window.ShowConfirmation("Couldn't add to your calendar. The server sent an empty answer.");
                return false;
            }
            // The Unix-seconds suffix separates the files. Two exports in the same second share a
            // name, and the second write overwrites the first.
            var path = Path.Combine(Path.GetTempPath(), $"weldefen-calendar-{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}.ics");
            await File.WriteAllTextAsync(path, ics);
            var file = await StorageFile.GetFileFromPathAsync(path);
            await Launcher.LaunchFileAsync(file);
            // When EventCount is null, the count falls back to the number of rows sent. For
            // example, a single row gives "1 event sent to your calendar."
            Window.ShowConfirmation($"{export?.EventCount ?? items.Length} {((export?.EventCount ?? items.Length) == 1 ? "event" : "events")} sent to your calendar.");
            return true;
        }
        catch (Exception error)
        {
            // Failures in the mutation, the file write, the file lookup or the launch all end
            // here, report the failure to the user and return false.
            Window.ShowConfirmation("Couldn't add to your calendar. " + ErrorText.UserMessage(error));
            return false;
        }
    }
}
