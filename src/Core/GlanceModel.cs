using Weldefen.Core.Api;

namespace Weldefen.Core;

/// <summary>
/// What the tray shows at a glance: the companies the person follows with their prices, and
/// their dates coming up. The tray's tip, the Settings preview and the flyout all read this one
/// copy, so they never disagree.
/// </summary>
public sealed class GlanceModel
{
    /// <summary>Raised after each refresh that loaded; may come off the UI thread.</summary>
    public event Action? Changed;

    /// <summary>The followed companies, which Settings offers as company pieces.</summary>
    public List<FlowCompanyRow> Companies { get; internal set; } = [];

    /// <summary>Prices by company id; a company without a price has no key.</summary>
    public Dictionary<string, FlowCompanyQuote.CompanyPrice> Prices { get; internal set; } = [];

    /// <summary>The followed companies' dated items, as the calendar has them.</summary>
    public List<DatedItem> Dates { get; internal set; } = [];

    /// <summary>
    /// Loads the followed companies, their prices and their dates. Signed out there is nothing of
    /// one's own to show, so the glance empties. A failed load keeps the last good glance, and
    /// never throws: the tray's loop awaits this and would stop at the first error.
    /// </summary>
    public async Task Refresh(
        GraphQLClient graphQL,
        bool isMember,
        Func<GraphQLClient, IEnumerable<string>, Task<Dictionary<string, FlowCompanyQuote.CompanyPrice>>> quotes,
        CancellationToken ct)
    {
        if (!isMember)
        {
            (Companies, Prices, Dates) = ([], [], []);
            Changed?.Invoke();
            return;
        }
        try
        {
            // Dates start with the companies, so the glance waits for the slower of the two.
            var dates = DatedItems.Load(graphQL, ct);
            var companies = (await graphQL.Query<GetFavouritedCompaniesData>(null, ct)).FavouritedCompanies;
            var prices = await quotes(graphQL, companies.Select(c => c.Id));
            (Companies, Prices, Dates) = (companies, prices, await dates);
        }
        catch (Exception) { return; }
        Changed?.Invoke();
    }

    /// <summary>
    /// The tip's text: each piece that has something to say, in the person's order, joined by
    /// " · ", e.g. "BHP AGM 14 Nov · 2 unread replies · CBA +1.20%". Null when no piece has
    /// anything, so the tip is just the app's name.
    /// </summary>
    public string? Label(List<GlancePiece> pieces, int inboxBadge, DateTime now)
    {
        var parts = pieces.Select(p => Part(p, inboxBadge, now)).OfType<string>().ToList();
        return parts.Count == 0 ? null : string.Join(" · ", parts);
    }

    string? Part(GlancePiece piece, int inboxBadge, DateTime now)
    {
        switch (piece.Kind)
        {
            case GlancePiece.Kinds.NextDate:
                // The first of what the Following page lists as coming up, so both agree.
                if (DatedItems.ComingUp(Dates, now).FirstOrDefault() is not { } item) return null;
                var when = Formatters.Date(item.Date) is { } d ? " " + Formatters.ShortDate(d, now) : "";
                return $"{Short(item.CompanyId) ?? item.Name} {item.Label}{when}";
            case GlancePiece.Kinds.UnreadReplies:
                return inboxBadge > 0 ? $"{inboxBadge} unread {(inboxBadge == 1 ? "reply" : "replies")}" : null;
            case GlancePiece.Kinds.TopMover:
                // The biggest move either way, as the Following page's Movers order ranks them.
                var top = Companies.Where(c => Prices.ContainsKey(c.Id)).MaxBy(c => Math.Abs(Prices[c.Id].DeltaPercent));
                return top is null ? null : $"{top.TickerCode ?? top.Name} {Formatters.Percent(Prices[top.Id].DeltaPercent)}";
            case GlancePiece.Kinds.Company:
                return Prices.GetValueOrDefault(piece.Id) is { } price
                    ? $"{piece.Title} {price.Value} {Formatters.Percent(price.DeltaPercent)}" : null;
            default:
                return null;
        }
    }

    /// <summary>A followed company's ticker, which reads shorter than its name in a tip.</summary>
    string? Short(string companyId) => Companies.FirstOrDefault(c => c.Id == companyId)?.TickerCode;
}
