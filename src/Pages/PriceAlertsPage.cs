using System;
using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.Dialogs;
using Weldefen.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Weldefen.Pages;

public sealed class PriceAlertsPage(AppServices services, NavigationModel nav, MainWindow window) : MemberPage(services, nav, window)
{
    protected override string Title => "Price alerts";
    protected override string Glyph => "\uE9D2";
    protected override string GuestMessage => "Get told when a company you follow crosses a price, or moves more than you'd expect in a day.";

    protected override async Task LoadMember()
    {
        var add = Ui.Button("Add alert…", () => NewPriceAlertDialog.Present(Window, () => Load()), glyph: "\uE710");
        ToolTipService.SetToolTip(add, "Choose a company and set the prices to alert you at");
        var body = new StackPanel { Spacing = 12 };
        var intro = Ui.Body("Weldefen tells you when a company's price crosses a level you set, or when a company you follow moves sharply in a day or reaches a new 52-week high or low.", Ui.TextSecondary, true);
        intro.Margin = new Thickness(0, 0, 0, 12);
        Content = Scroll(Ui.V(0, Header("Price alerts", null, add), intro, body), 1000);
        // A placeholder is shown while loading; both the success path and the error path clear it
        // before adding their own content.
        body.Children.Add(Ui.Skeleton(double.NaN, 120));
        await Guard(async () =>
        {
            // Preferences without a company id are left out, so every row below can safely use
            // CompanyId.
            var alerts = Session.User?.CompanyAlertPreferences.Where(p => p.CompanyId != null).ToList();
            var configured = Session.User?.PortfolioAlertConfig;
            // The config stores a company's id, not its name, so resolve the few that have an alert.
            var names = new Dictionary<string, string>();
            // Distinct makes one query per company, even when it has both an upper and a lower
            // level.
            foreach (var id in alerts!.Select(a => a.CompanyId!).Distinct())
            {
                // A failed or empty lookup falls back to a generic label, so one company's name
                // cannot fail the whole list.
                try { var data = await GraphQL.Query<GetCompanyData>(new { id }, Life); names[id] = data?.Company?.Name ?? "Company"; }
                catch { names[id] = "Company"; }
            }
            // This clears only after all name lookups finish, so the placeholder stays up for the
            // whole wait.
            body.Children.Clear();

            var rows = new List<(string Company, string Field, string Value, Func<Task> Remove)>();
            foreach (var p in alerts)
            {
                var id = p.CompanyId!;
                // Removing the upper level sends null for it and keeps the lower one as read when
                // the list was built; undo sends both original levels back.
                if (p?.PriceAbove is var above && above is not null) rows.Add((names[id], "Price above", Formatters.Price(above, "A$"),
                    async () => await SetAlert(id, null, p?.PriceBelow, above, p?.PriceBelow)));
                // The mirror case: clear the lower level, keep the upper, and undo with both
                // original values.
                if (p?.PriceBelow is var below && below is not null) rows.Add((names[id], "Price below", Formatters.Price(below, "A$"),
                    async () => await SetAlert(id, p?.PriceAbove, null, p?.PriceAbove, below)));
            }

            // Stored as the input that produced the alert, so an undo can restore it by setting it again.
            if (configured?.DailyMovePct is double daily && daily > 0)
                rows.Add(("All followed companies", "Daily move, every company you follow", $"±{daily:0.#}%", () =>
                    SetPortfolio(new { dailyMovePct = (double?)null }, new { dailyMovePct = (double?)daily })));
            // Only an explicit true adds a row. A null config or false shows nothing.
            if (configured?.FiftyTwoWeekExtremes == true)
                rows.Add(("All followed companies", "New 52-week high or low, every company you follow", "-", () => SetPortfolio(new { fiftyTwoWeekExtremes = false }, new { fiftyTwoWeekExtremes = true })));

            if (rows.Count == 0)
            {
                // The header button is hidden here because the empty state offers its own, more
                // prominent button.
                add.Visibility = Visibility.Collapsed;
                // Showing the layout rather than denying it exists: the columns and one row, so the screen reads as
                // what it becomes, with a button that actually opens the dialog.
                var sample = Ui.Row("Auto,140,*,Auto", 12, Ui.ExampleBadge(), Ui.Body("Telstra"), Ui.Body("Price rises above", null, true), Ui.Figure("A$5.00", 12, null));
                body.Children.Add(Ui.Card(sample));
                body.Children.Add(Ui.Body("Get a push and an email when a company's price crosses a level you choose, or moves by more than a set amount in a day.", null, true));
                var create = Ui.Button("Add alert…", () => NewPriceAlertDialog.Present(Window, () => Load()), accent: true);
                create.HorizontalAlignment = HorizontalAlignment.Left;
                body.Children.Add(create);
            }
            else
            {
                var list = new StackPanel { Padding = new Thickness(4) };
                foreach (var r in rows)
                {
                    var line = Ui.Row("220,*,100,Auto", 12, Ui.Body(r.Company), Ui.Body(r.Field, null, true), Ui.Figure(r.Value), Ui.Button("Remove", () => r.Remove()));
                    line.Padding = new Thickness(12, 8, 12, 8);
                    list.Children.Add(line);
                }
                body.Children.Add(Ui.Card(list, 0));
                body.Children.Add(Ui.Caption("Alerts go by push and email, as set in Settings › Notifications."));
            }
        }, error => { body.Children.Clear(); body.Children.Add(Ui.Empty("\uE783", "Couldn't load your alerts", ErrorText.UserMessage(error), "Try again", Nav.Refresh)); });
    }

    private async Task SetAlert(string companyId, double? above, double? below, double? undoAbove, double? undoBelow)
    {
        try
        {
            await GraphQL.Mutate<SetCompanyAlertPreferenceData>(new { input = new { companyId, priceAbove = above, priceBelow = below } });
            // Undo is passed as a plain Action, so the quiet restore's task is discarded rather
            // than awaited; the restore tells its own failure.
            await After("Alert removed.", () => _ = SetAlertQuiet(companyId, undoAbove, undoBelow));
        }
        catch (Exception error) { Window.ShowConfirmation("Couldn't remove the alert. " + ErrorText.UserMessage(error)); }
    }

    /// <summary>
    /// Used only for undo. It shows no confirmation, so it cannot offer another undo; its task is
    /// discarded, so a failed restore is told here, as the alert then stays removed. As in After, a
    /// failed user refresh once the restore has gone through is not reported as a failed restore.
    /// </summary>
    private async Task SetAlertQuiet(string companyId, double? above, double? below)
    {
        try
        {
            await GraphQL.Mutate<SetCompanyAlertPreferenceData>(new { input = new { companyId, priceAbove = above, priceBelow = below } });
            try { await Session.RefreshUser(); } catch { }
            Nav.Refresh();
        }
        catch (Exception error) { Window.ShowConfirmation("Couldn't restore the alert. " + ErrorText.UserMessage(error)); }
    }

    private async Task SetPortfolio(object input, object undo)
    {
        try
        {
            // The anonymous object sets only the field it names, so removing one portfolio alert
            // leaves the other alone.
            await GraphQL.Mutate<SetPortfolioAlertConfigData>(new { input });
            // The undo runs as an async Action, where an escaping exception would crash the app,
            // so a failed restore is caught and told; a failed user refresh after it is not, as in
            // After.
            await After("Alert removed.", async () =>
            {
                try
                {
                    await GraphQL.Mutate<SetPortfolioAlertConfigData>(new { input = undo });
                    try { await Session.RefreshUser(); } catch { }
                    Nav.Refresh();
                }
                catch (Exception error) { Window.ShowConfirmation("Couldn't restore the alert. " + ErrorText.UserMessage(error)); }
            });
        }
        catch (Exception error) { Window.ShowConfirmation("Couldn't remove the alert. " + ErrorText.UserMessage(error)); }
    }

    /// <summary>
    /// The user is refreshed and the page reloaded before the confirmation appears, so the removed
    /// row is already gone when Undo is offered, unless that refresh fails: the removal has gone
    /// through by then, so the failure is not reported as a failed removal, and the page reloads
    /// from the user it had.
    /// </summary>
    private async Task After(string message, Action undo)
    {
        try { await Session.RefreshUser(); } catch { }
        await Services.RefreshBadges();
        Nav.Refresh();
        Window.ShowConfirmation(message, "Undo", undo);
    }
}
