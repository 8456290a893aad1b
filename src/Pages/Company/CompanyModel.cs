/*
 * Holds the data behind a company page and fetches it over GraphQL in four independent parts:
 * profile, financials, filings and price history. Load starts all four together. Each loader
 * catches its own exceptions and stores a readable message in its matching error property instead
 * of throwing, so one failed part leaves the others usable. Price history follows the settable
 * Range index. FilingsInRange combines history with filings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weldefen.Core;
using Weldefen.Core.Api;

namespace Weldefen.Pages.Company;

public sealed class CompanyModel
{
    private readonly GraphQLClient _graphQL;

    public CompanyModel(GraphQLClient graphQL, string companyId)
    {
        _graphQL = graphQL;
        Id = companyId;
    }

    public string Id { get; }

    public FlowCompanyHero? Hero { get; private set; }
    public string? HeroError { get; private set; }

    public FlowCompanyFinancials? Financials { get; private set; }
    public string? FinancialsError { get; private set; }

    public List<Filing> Filings { get; private set; } = new();
    public bool FilingsLoaded { get; private set; }
    public string? FilingsError { get; private set; }

    /// <summary>Index into Ranges: 1W, 1M, 3M, 6M, 1Y, 5Y.</summary>
    public int Range { get; set; } = 1;

    public List<(DateTimeOffset Date, double Price)> History { get; private set; } = new();
    public bool HistoryLoaded { get; private set; }
    public string? HistoryError { get; private set; }

    public bool FromCache { get; private set; }
    public DateTimeOffset? CachedAt { get; private set; }

    public string Name => Hero?.Name ?? "This company";
    public string? Ticker => Hero?.TickerCode;
    public string? Exchange => Hero?.ExchangeCode;
    public FlowCompanyFinancials.CompanyPrice? Price => Financials?.Price;

    /// <summary>
    /// Range indexes this array. The middle field is the value sent as priceRange by LoadHistory,
    /// and the default Range of 1 selects the one-month entry.
    /// </summary>
    public static readonly (string Label, string Range, string Word)[] Ranges =
    [
        ("1W", "WEEK", "one week"),
        ("1M", "MONTH", "one month"),
        ("3M", "THREE_MONTHS", "three months"),
        ("6M", "SIX_MONTHS", "six months"),
        ("1Y", "YEAR", "one year"),
        ("5Y", "FIVE_YEARS", "five years")
    ];

    /// <summary>
    /// The four loads run concurrently, and each loader handles its own errors. The returned task
    /// completes when the slowest one finishes.
    /// </summary>
    public System.Threading.Tasks.Task Load() => System.Threading.Tasks.Task.WhenAll(LoadHero(), LoadFinancials(), LoadFilings(), LoadHistory());

    public async System.Threading.Tasks.Task LoadHero()
    {
        try
        {
            var result = await _graphQL.QueryResult<GetCompanyData>(new { id = Id });
            Hero = result.Data.Company;
            // Only the profile query reports cache status, so FromCache and CachedAt describe that
            // result alone.
            FromCache = result.FromCache;
            CachedAt = result.CachedAt;
            // A successful query that returns no company counts as "not listed" rather than as a
            // failure.
            HeroError = Hero is null ? "This company isn't listed on Weldefen." : null;
        }
        catch (Exception ex) { HeroError = ErrorText.UserMessage(ex); }
    }

    public async System.Threading.Tasks.Task LoadFinancials()
    {
        try
        {
            var data = await _graphQL.Query<GetCompanyFinancialsData>(new { id = Id });
            Financials = data.Company;
            FinancialsError = null;
        }
        catch (Exception ex) { FinancialsError = ErrorText.UserMessage(ex); }
    }

    public async System.Threading.Tasks.Task LoadFilings()
    {
        try
        {
            var data = await _graphQL.Query<GetCompanyFilingsData>(new { id = Id, limit = 200 });
            // Newest first. Filings whose date cannot be parsed sort as MinValue and end up last.
            Filings = data.CompanyFilings.OrderByDescending(f => Formatters.Date(f.PublishedAt) ?? DateTimeOffset.MinValue).ToList();
            FilingsError = null;
        }
        catch (Exception ex) { FilingsError = ErrorText.UserMessage(ex); }
        // This is set after both success and failure, so it means an attempt finished, not that it
        // succeeded.
        FilingsLoaded = true;
    }

    public async System.Threading.Tasks.Task LoadHistory()
    {
        // Range is captured before the await so that a response for an old range can be dropped at
        // the check below. For example, if range 1 is requested and Range becomes 4 before the
        // reply, the one-month data is discarded and a newer request's result is not overwritten.
        var requested = Range;
        List<(DateTimeOffset Date, double Price)> history;
        string? error;
        try
        {
            var data = await _graphQL.Query<GetCompanyPriceHistoryData>(new { id = Id, priceRange = Ranges[requested].Range });
            // Points with unparseable dates are dropped, and the rest are sorted oldest first.
            // FilingsInRange relies on this order when it reads History[0] as the window start.
            history = (data.Company?.PriceHistory ?? new List<GetCompanyPriceHistoryData.CompanyData.PricePoint>())
                .Select(p => (Date: Formatters.Date(p.Date), p.Price))
                .Where(p => p.Date is not null)
                .Select(p => (Date: p.Date!.Value, p.Price))
                .OrderBy(p => p.Date)
                .ToList();
            // An empty but successful result gets the same message as a failed request.
            error = history.Count == 0 ? "Prices are unavailable right now." : null;
        }
        catch (Exception)
        {
            // Unlike the other loaders, the exception text is not shown here.
            history = new();
            error = "Prices are unavailable right now.";
        }
        if (requested != Range) return;
        History = history;
        HistoryError = error;
        HistoryLoaded = true;
    }

    /// <summary>Filings published within the loaded price range.</summary>
    public List<Filing> FilingsInRange
    {
        get
        {
            // Without history there is no window, so no filings are returned.
            if (History.Count == 0) return new();
            // trading day strings are yyyy-MM-dd and sort lexically
            var first = History[0].Date.UtcDateTime.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            // Filings without a trading day are excluded. Only the lower bound is checked, so
            // filings after the last price point still pass.
            return Filings.Where(f => f.TradingDay is { } day && string.CompareOrdinal(day, first) >= 0).ToList();
        }
    }
}
