using Weldefen.Core;
using Weldefen.Core.Api;

namespace Weldefen.Controls;

/// <summary>Latest prices for a set of companies, fetched in batches, and price-table rows paired with them.</summary>
public static class Quotes
{
    // `Load` chunks requests into batches of this many IDs.
    const int BatchSize = 50;

    /// <summary>
    /// Prices keyed by id, plus whether every part of the request was answered from cache (offline).
    /// </summary>
    public static async Task<(Dictionary<string, FlowCompanyQuote.CompanyPrice> Prices, bool Offline)> Load(
        GraphQLClient graphQL,
        IEnumerable<string> ids)
    {
        // Duplicate ids are dropped so one company is never requested twice or spread over two
        // batches.
        var unique = ids.Distinct().ToList();

        // No ids means no request at all, and an empty answer is not treated as offline.
        if (unique.Count == 0) return (new(), false);

        try
        {
            // Batches run at the same time, and the whole load waits for all of them. If one
            // fails, the catch below discards the others too.
            var parts = await Task.WhenAll(unique.Chunk(BatchSize).Select(batch => graphQL.QueryResult<GetCompanyQuotesData>(
                new { Ids = batch })));

            var prices = new Dictionary<string, FlowCompanyQuote.CompanyPrice>();

            foreach (var result in parts)
            {
                foreach (var quote in result.Data.CompanyQuotes)
                {
                    // Quotes without a price are left out, so callers see a missing key rather
                    // than a null value.
                    if (quote.Price is { } price) prices[quote.Id] = price;
                }
            }

            // Offline only when every batch came from cache. One live batch makes the result count
            // as online.
            return (prices, parts.All(p => p.FromCache));
        }
        catch (Exception)
        {
            // Any failure gives an empty result and never throws, so callers show dashes instead
            // of an error.
            return (new(), false);
        }
    }

    /// <summary>Prices each row's own company and pairs them back in row order.</summary>
    public static async Task<List<CompanyQuoteRow>> Rows(
        GraphQLClient graphQL,
        IEnumerable<ICompanyIdentity> companies)
    {
        // The input is enumerated once here, so the ids and the rows come from the same sequence.
        var rows = companies.ToList();
        var (quotes, _) = await Load(graphQL, rows.Select(c => c.Id));

        // Rows keep input order. A company without a price gets the default value and still
        // produces a row.
        return rows.Select(c => new CompanyQuoteRow(c, quotes.GetValueOrDefault(c.Id))).ToList();
    }
}
