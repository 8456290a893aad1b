/*
 * Three pages fill the shared MarketGroupPage with groups of listed companies: sectors, exchanges
 * and indices. Each page builds its list of Items from GraphQL queries in LoadItems and fetches
 * the companies under a chosen item in LoadCompanies. The base class receives the titles, a glyph
 * and the key of the item to open first (sector name, exchange code or index symbol). The sector
 * and index pages start a second query before awaiting the main one so both run together, and fall
 * back to empty data if that second query fails, so the list still shows without change or count
 * figures.
 */
using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.Shell;

namespace Weldefen.Pages;

/// <summary>Sectors — GICS sectors with their listed companies.</summary>
public sealed class SectorsPage(AppServices services, NavigationModel nav, MainWindow window, string sector)
    : MarketGroupPage(services, nav, window,
        "Sectors", "GICS · ASX · 20 min delayed",
        "sectors", "a sector", "\uEB05", sector)
{
    protected override bool SortsByChange => true;

    protected override async Task<List<Item>> LoadItems()
    {
        // Started here but awaited only after the sector list arrives; a failure is caught below,
        // which leaves every change null instead of failing the page.
        var perf = GraphQL.Query<SectorPerformanceData>(null, Life);
        var sectors = (await GraphQL.Query<CompanySectorsData>(new { region = "ASX" }, Life)).CompanySectors;
        List<MarketIndexQuote> changes;
        try { changes = (await perf).SectorPerformance; }
        catch (System.Exception) { changes = []; }
        return sectors.Select(s =>
        {
            var name = s.Name;
            // Name serves as both id and title; the change is matched ignoring case, so "energy"
            // in the performance feed pairs with sector "Energy", and no match gives a null
            // change.
            return new Item(name, name, $"{s.CompanyCount} listed companies",
                changes.FirstOrDefault(c => string.Equals(c.Name, name, System.StringComparison.OrdinalIgnoreCase))?.ChangePercent,
                new Route.Sector(name));
        }).ToList();
    }

    protected override Task<List<FlowCompanyRow>> LoadCompanies(Item item)
        => Companies(GraphQL, item.Id);
}

/// <summary>Exchanges — the venues Weldefen covers.</summary>
public sealed class ExchangesPage(AppServices services, NavigationModel nav, MainWindow window, Route.Exchange? exchange)
    : MarketGroupPage(services, nav, window,
        "Exchanges", "Venues Weldefen covers",
        "exchanges", "an exchange", "\uE825", exchange?.Code)
{
    protected override async Task<List<Item>> LoadItems()
    {
        List<CompanyExchangesData.ExchangeSummary> exchanges = (await GraphQL.Query<CompanyExchangesData>(null, Life)).CompanyExchanges;
        // Exchanges carry no change figure; the code becomes the Id that LoadCompanies passes as
        // the exchange filter.
        return exchanges.Select(e => new Item(e.Code, e.Name, $"{e.Code} · {e.CompanyCount} companies", null,
            new Route.Exchange(e.Code, e.Name))).ToList();
    }

    protected override Task<List<FlowCompanyRow>> LoadCompanies(Item item)
        => Companies(GraphQL, exchange: item.Id);
}

/// <summary>Indices — the domestic ASX 200 set plus the GICS sector indices.</summary>
public sealed class IndicesPage(AppServices services, NavigationModel nav, MainWindow window, Route.Index? index)
    : MarketGroupPage(services, nav, window,
        "Indices", "ASX indices · 20 min delayed",
        "indices", "an index", "\uE8FD", index?.Symbol)
{
    protected override bool SortsByChange => true;

    /// <summary>
    /// The set, order and titles of listed indices come only from this table; the feed supplies
    /// just levels, changes and counts.
    /// </summary>
    private static readonly (string Title, string Symbol)[] BrowseIndices =
    [
        ("S&P/ASX 200", "XJO"), ("S&P/ASX All Ordinaries", "XAO"), ("S&P/ASX 50", "XFL"),
        ("S&P/ASX 200 Financials", "XFJ"), ("S&P/ASX 200 Resources", "XJR"),
        ("Energy", "XEJ"), ("Materials", "XMJ"), ("Industrials", "XNJ"), ("Consumer Discretionary", "XDJ"),
        ("Consumer Staples", "XSJ"), ("Health Care", "XHJ"), ("Information Technology", "XIJ"),
        ("Communication Services", "XTJ"), ("Utilities", "XUJ"), ("Real Estate", "XPJ")
    ];

    protected override async Task<List<Item>> LoadItems()
    {
        var counts = GraphQL.Query<IndexConstituentCountsData>(null, Life);
        var indices = (await GraphQL.Query<MarketIndicesData>(null, Life)).MarketIndices;
        Dictionary<string, int> countMap;
        // GroupBy keeps the first count when a symbol repeats; a failed count query leaves the map
        // empty.
        try { countMap = (await counts).IndexConstituentCounts.GroupBy(x => x.Symbol).ToDictionary(g => g.Key, g => g.First().ConstituentCount); }
        catch (System.Exception) { countMap = []; }
        // Grouped by symbol so a symbol the feed returns twice doesn't throw on a bare Dictionary.
        Dictionary<string, MarketIndexQuote> levels = indices.GroupBy(i => i.Symbol).ToDictionary(g => g.Key, g => g.First());
        // An index is hidden only when the feed reports exactly zero constituents; a symbol
        // missing from the map is kept, since no count is known.
        return BrowseIndices
            .Where(i => !countMap.TryGetValue(i.Symbol, out var n) || n != 0)
            .Select(i =>
            {
                // n stays 0 when the symbol has no count, which drops the company part of the
                // subtitle.
                countMap.TryGetValue(i.Symbol, out var n);
                levels.TryGetValue(i.Symbol, out var q);
                // With a level and 200 constituents this gives "level · 200 companies"; with
                // neither, the subtitle falls back to the symbol.
                var sub = string.Join(" · ", new[] { q is not null ? Formatters.Level(q.Level) : null, n > 0 ? $"{n} companies" : null }
                    .Where(x => x is not null));
                return new Item(i.Symbol, i.Title, sub.Length > 0 ? sub : i.Symbol, q?.ChangePercent, new Route.Index(i.Symbol, i.Title));
            })
            .ToList();
    }

    protected override async Task<List<FlowCompanyRow>> LoadCompanies(Item item)
    {
        return (await GraphQL.Query<IndexConstituentsData>(new { index = item.Id }, Life)).IndexConstituents;
    }

    protected override string OrderNote => "";
    /// <summary>
    /// Shown when an index's constituent query returns no rows, while its level and change still
    /// come from the item.
    /// </summary>
    protected override string EmptyMessage(Item item) =>
        $"Weldefen doesn't have the companies in {item.Title} yet. Its level and move are shown above.";
}
