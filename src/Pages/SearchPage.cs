using Weldefen.Controls;
using Weldefen.Core.Api;
using Weldefen.Core;
using Weldefen.SecondaryWindows;
using Weldefen.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Weldefen.Pages;

/// <summary>
/// The results of the app bar's search, grouped by kind. Companies come first, then filings, people
/// and events. Anything that fails is left out, with one line saying so, so a flaky endpoint doesn't
/// blank the whole page.
/// </summary>
public sealed class SearchPage(AppServices services, NavigationModel nav, MainWindow window, string text) : WeldefenPage(services, nav, window)
{
    private readonly StackPanel _body = new() { Spacing = 20 };

    public override async Task Load()
    {
        Content = Scroll(_body, 960);
        _body.Children.Add(Header($"Results for “{text}”"));
        // Six placeholder rows of height 36 fill the page until the queries return.
        var loading = Ui.V(8, Enumerable.Range(0, 6).Select(_ => Ui.Skeleton(double.NaN, 36)).ToArray());
        _body.Children.Add(loading);

        // One request per group, started together so the page is as slow as its slowest query, not the
        // sum of them. The screener's companies are merged into the companies group.
        var companies = Run(GraphQL.Query<GetCompaniesData>(new { search = text, limit = 20 }, Life));
        var announcements = Run(GraphQL.Query<SearchAnnouncementsData>(new { query = text, first = 20 }, Life));
        var people = Run(GraphQL.Query<SearchPeopleData>(new { query = text, first = 10 }, Life));
        var events = Run(GraphQL.Query<SearchEventsData>(new { query = text, days = 90 }, Life));
        var screener = Run(GraphQL.Query<CompanyScreenerData>(new { query = text }, Life));
        var interpretation = Run(GraphQL.Query<InterpretSearchData>(new { query = text }, Life));
        // Every task is wrapped by Run, so this await completes only once all six have settled,
        // whether they succeeded or failed.
        await Task.WhenAll(companies, announcements, people, events, screener, interpretation);
        // The page's lifetime ended while the queries were in flight, so the visual tree is left
        // alone.
        if (Life.IsCancellationRequested)
        {
            return;
        }

        // The skeleton is removed only after every query has settled, so partial results never
        // appear alongside it.
        _body.Children.Remove(loading);

        if (interpretation.Result.Data?.InterpretSearch is { } interpreted && interpreted.Restatement is { Length: > 0 } restatement)
        {
            _body.Children.Add(Ui.Card(Ui.V(4,
                Ui.Caption("Interpreted your search"),
                Ui.Body(restatement),
                interpreted.LowConfidence ? Ui.Caption("Weldefen isn't sure it understood. Try naming a company or a sector.", Ui.Brush("WarnBrush")) : null), 12));
        }

        // Counted after the interpretation card, so the empty and error states below still show
        // when only that card was added.
        var beforeResults = _body.Children.Count;
        var seen = new HashSet<string>();
        // Search hits come before screener hits, and HashSet.Add returns false for an Id it
        // already holds. A company found by both lookups is therefore listed once, in its search
        // position, and the count in the heading counts it once.
        var companyHits = (companies.Result.Data?.Companies.Companies ?? []).Concat(screener.Result.Data?.CompanyScreener.Companies ?? [])
            .Where(c => seen.Add(c.Id)).Cast<ICompanyIdentity>().ToList();
        if (companyHits.Count > 0)
        {
            // Quotes are fetched only after the merged list is known, so each company is priced
            // once.
            _body.Children.Add(Section($"Companies ({companyHits.Count})",
                CompanyTable.Build(await Quotes.Rows(GraphQL, companyHits),
                    id => Nav.OpenCompany(id, CompanyTab.Overview), null, null)));
        }

        var filings = announcements.Result.Data?.SearchAnnouncements ?? [];
        if (filings.Count > 0)
        {
            _body.Children.Add(Section($"Announcements ({filings.Count})", List(filings.Select(f => Ui.RowButton(Ui.V(2,
                Ui.Row("*,Auto", 8, Ui.SerifTitle(f.Title), f.IsPriceSensitive ? Ui.PriceSensitive() : null),
                Ui.Caption($"{f.CompanyName} · {(Formatters.Date(f.PublishedAt) is { } d ? Formatters.ShortDate(d) : "")}" + (FilingCategory.Label(f.Category) is { } c ? $" · {c}" : "")),
                f.Snippet is { Length: > 0 } s ? Ui.Body(s, Ui.TextSecondary) : null), () => ReaderWindow.Open(f.CompanyId, f.Id), f.Title)))));
        }

        var peopleHits = people.Result.Data?.SearchPeople ?? [];
        if (peopleHits.Count > 0)
        {
            _body.Children.Add(Section($"People ({peopleHits.Count})", List(peopleHits.Select(p => Ui.RowButton(Ui.Row("Auto,*", 10,
                Ui.Logo(p.LogoUri, p.CompanyName, 28),
                Ui.V(0, Ui.H(6, Ui.Strong(p.Name), Ui.Caption("· " + (p.Title ?? p.Role), null, false)), Ui.Caption(p.CompanyName + " · " + p.Ticker, null, false))),
                () => Nav.OpenCompany(p.CompanyId, CompanyTab.People), p.Name)))));
        }

        var eventHits = events.Result.Data?.SearchEvents ?? [];
        if (eventHits.Count > 0)
        {
            _body.Children.Add(Section($"Events ({eventHits.Count})", List(eventHits.Select(e => Ui.RowButton(Ui.Row("*,Auto", 10,
                Ui.H(6, Ui.Strong(e.Name), Ui.Caption("· " + DatedItems.EventLabel(e.EventType), null, false)),
                Ui.Figure(Formatters.Date(e.Date) is { } d ? Formatters.FullDate(d) : "-", 12, Ui.TextSecondary)),
                () => Nav.OpenCompany(e.CompanyId, CompanyTab.Overview), e.Name)))));
        }

        // Only the four list lookups are counted here. A screener or interpretation failure never
        // produces a banner or the error state.
        var failures = new[] { companies.Result.Error, announcements.Result.Error, people.Result.Error, events.Result.Error }.OfType<Exception>().ToList();
        // The skeleton has already been removed, so an unchanged count means no section was added
        // after the header and the interpretation card.
        if (_body.Children.Count == beforeResults) // no sections: every group came back empty
        {
            // The error state is shown only when all four lookups threw. It shows the first
            // failure's message, since one retry reloads them all.
            _body.Children.Add(failures.Count == 4
                ? Ui.Empty("\uE783", "Search didn't work", ErrorText.UserMessage(failures[0]), "Try again", Nav.Refresh)
                : Ui.Empty("\uE721", $"Nothing matches “{text}”", "Try a company name, an ASX code, a person or a phrase like “lithium producers”."));
        }
        else if (failures.Count > 0)
        {
            // Index 1 places the banner directly under the header, above whichever sections did
            // load.
            _body.Children.Insert(1, Ui.Banner("Some results couldn't load.", ErrorText.UserMessage(failures[0]), InfoBarSeverity.Warning, Nav.Refresh));
        }
    }

    /// <summary>
    /// Turns a fault into a value so that Task.WhenAll above never throws and each group can be
    /// judged on its own. Data is null exactly when Error holds the exception; cancellation
    /// arrives here as an exception too.
    /// </summary>
    private static async Task<(T? Data, Exception? Error)> Run<T>(Task<T> task) where T : class
    {
        try
        {
            return (await task, null);
        }
        catch (Exception e)
        {
            return (null, e);
        }
    }

    /// <summary>A section is a caption over a card; the row handlers do the navigating.</summary>
    private static StackPanel Section(string title, UIElement content) => Ui.V(8, Ui.SectionHeader(title), content);

    /// <summary>
    /// Rows are stacked in their given order inside a single card with no inner padding.
    /// </summary>
    private static Border List(IEnumerable<Button> rows)
    {
        var stack = new StackPanel { Padding = new(4) };
        foreach (var r in rows)
        {
            stack.Children.Add(r);
        }

        return Ui.Card(stack, 0);
    }
}
