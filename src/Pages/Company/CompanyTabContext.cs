/*
 * Carries what every company tab needs: services, navigation, the window, the company model, a
 * Life token that is cancelled when the page goes, and callbacks for filings.
 */
using System.Threading;
using Weldefen.Core;
using Weldefen.Shell;

namespace Weldefen.Pages.Company;

public sealed record CompanyTabContext(AppServices Services, NavigationModel Nav, MainWindow Window, CompanyModel Model, CancellationToken Life, Action<string> OpenFiling, Action<string> AskAboutFiling)
{
    /// <summary>Run a member-only action.</summary>
    public void Member(Action action) => Nav.RequireMember(Services.Session.IsMember, action);

    public GraphQLClient GraphQL => Services.GraphQL;
    public string? ExchangeCode => Model.Exchange;
    public string? TickerCode => Model.Ticker;
}
