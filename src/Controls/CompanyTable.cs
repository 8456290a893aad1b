using Microsoft.UI.Xaml;
using Weldefen.Core;

namespace Weldefen.Controls;

/// <summary>Companies as rows of a price table: who, last price and today's move; a row opens its company.</summary>
public static class CompanyTable
{
    public static UIElement Build(List<CompanyQuoteRow> rows, Action<string> open, string? emptyText, Func<CompanyQuoteRow, UIElement>? trailing)
    {
        // With no rows the table gives way to the caller's line, which may be empty.
        if (rows.Count == 0) return Ui.Message(emptyText);
        var list = Ui.V(0);
        foreach (var row in rows)
        {
            var c = row.Company;
            var line = Ui.Row("Auto,*,100,90", 12,
                Ui.Logo(c.LogoUri, c.Name, 28),
                Ui.V(0, Ui.Body(c.Name, wrap: false), ListingCode(c.TickerCode, c.ExchangeCode)),
                Ui.Figure(row.Quote?.Value ?? "-"),
                Ui.Change(row.DeltaPercent));
            var button = Ui.RowButton(line, () => open(row.Id), c.Name);
            list.Children.Add(trailing is null ? button : Ui.Row("*,Auto", 4, button, trailing(row)));
        }
        return Ui.Card(list, 4);
    }

    /// <summary>The listing, "ASX: BHP", in muted figures; blank when there is no ticker.</summary>
    public static UIElement ListingCode(string? ticker, string? exchange) =>
        Ui.Figure(ticker is null ? "" : Formatters.Listing(exchange, ticker), 12, Ui.TextSecondary);
}
