/*
 * Builds a new page object for a navigation route, giving every page the same services, navigation
 * model and main window. Surface routes choose a page by their Surface value alone. Detail routes
 * also pass their own data into the page. The Sectors, Exchanges and Indices surfaces reuse the
 * pages of their detail routes, with null as the last argument where the detail route passes its
 * own value.
 */
using Weldefen.Shell;

namespace Weldefen.Pages;

/// <summary>
/// Maps a Route to its <see cref="WeldefenPage"/>.
/// </summary>
public static class PageFactory
{
    /// <summary>
    /// Each call builds a new page, with nothing cached. A SurfaceRoute whose Surface matches no
    /// arm, or any route type not listed, falls to the final arm and throws
    /// ArgumentOutOfRangeException. Sector passes only its Name, while Exchange and Index pass the
    /// whole route object.
    /// </summary>
    public static WeldefenPage Create(Route route, AppServices services, NavigationModel nav, MainWindow window) => route switch
    {
        Route.SurfaceRoute { Surface: Surface.Discover } => new DiscoverPage(services, nav, window),
        Route.SurfaceRoute { Surface: Surface.Following } => new FollowingPage(services, nav, window),
        Route.SurfaceRoute { Surface: Surface.Inbox } => new InboxPage(services, nav, window),
        Route.SurfaceRoute { Surface: Surface.Notifications } => new NotificationsPage(services, nav, window),
        Route.SurfaceRoute { Surface: Surface.Ask } => new AskPage(services, nav, window),
        Route.SurfaceRoute { Surface: Surface.Holdings } => new HoldingsPage(services, nav, window),
        Route.SurfaceRoute { Surface: Surface.PriceAlerts } => new PriceAlertsPage(services, nav, window),
        Route.SurfaceRoute { Surface: Surface.Calendar } => new CalendarPage(services, nav, window),
        Route.SurfaceRoute { Surface: Surface.Movers } => new MoversPage(services, nav, window),
        Route.SurfaceRoute { Surface: Surface.Sectors } => new SectorsPage(services, nav, window, null),
        Route.SurfaceRoute { Surface: Surface.Exchanges } => new ExchangesPage(services, nav, window, null),
        Route.SurfaceRoute { Surface: Surface.Indices } => new IndicesPage(services, nav, window, null),
        Route.SurfaceRoute { Surface: Surface.Learn } => new LearnPage(services, nav, window),
        Route.Sector s => new SectorsPage(services, nav, window, s.Name),
        Route.Exchange x => new ExchangesPage(services, nav, window, x),
        Route.Index i => new IndicesPage(services, nav, window, i),
        Route.Article a => new ArticlePage(services, nav, window, a.Id),
        Route.Search se => new SearchPage(services, nav, window, se.Text),
        Route.Company c => new CompanyPage(services, nav, window, c.Id, c.Tab),
        Route.Settings se => new SettingsPage(services, nav, window, se.Section),
        _ => throw new ArgumentOutOfRangeException(nameof(route), route, "No page for this route.")
    };
}
