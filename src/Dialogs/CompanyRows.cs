/*
 * Builds a company's identity row, a logo beside its name and listing code, and fetches companies
 * that match search text through a GraphQL query.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Core.Api;
using Microsoft.UI.Xaml;

namespace Weldefen.Dialogs;

public static class CompanyRows
{
    public static FrameworkElement Identity(ICompanyIdentity company, double logoSize = 28)
    {
        // A missing ticker is passed as empty, and a null result becomes an empty string, so the
        // code caption never gets null text.
        var code = Formatters.Listing(company.ExchangeCode, company.TickerCode ?? "") ?? "";
        return Ui.Row("Auto,*", 10,
            Ui.Logo(company.LogoUri, company.Name, logoSize),
            Ui.V(0, Ui.Body(company.Name), Ui.Figure(code, 12, Ui.TextSecondary)));
    }

    public static async Task<List<FlowCompanyRow>> Search(GraphQLClient graphQL, string text, int limit) =>
        (await graphQL.Query<GetCompaniesData>(
            new { search = text, limit })).Companies.Companies;
}
