using System;
using System.Runtime.CompilerServices;

namespace Weldefen.Shell;

/// <summary>
/// Top, Portfolio and Markets together list all thirteen surfaces once each; the arrays are shared
/// and writable, so a change to an element alters pane order for every caller.
/// </summary>
public static class SurfaceInfo
{
    /// <summary>Top-level surfaces shown in the nav pane, in display order.</summary>
    public static readonly Surface[] Top =
        [Surface.Discover, Surface.Following, Surface.Inbox, Surface.Notifications, Surface.Ask];
    /// <summary>Portfolio workflow surfaces in pane order.</summary>
    public static readonly Surface[] Portfolio =
        [Surface.Holdings, Surface.PriceAlerts, Surface.Calendar];
    /// <summary>Market browse surfaces in pane order.</summary>
    public static readonly Surface[] Markets =
        [Surface.Movers, Surface.Sectors, Surface.Exchanges, Surface.Indices, Surface.Learn];

    /// <summary>
    /// The discard arm returns "Learn" for Surface.Learn and also for any surface without its own
    /// arm, so a new Surface member shows as "Learn" until it is added here.
    /// </summary>
    public static string Title(this Surface s) => s switch
    {
        Surface.Discover => "Discover",
        Surface.Following => "Following",
        Surface.Inbox => "Inbox",
        Surface.Notifications => "Notifications",
        Surface.Ask => "Ask Weldefen",
        Surface.Holdings => "Holdings",
        Surface.PriceAlerts => "Price alerts",
        Surface.Calendar => "Reporting calendar",
        Surface.Movers => "Movers",
        Surface.Sectors => "Sectors",
        Surface.Exchanges => "Exchanges",
        Surface.Indices => "Indices",
        _ => "Learn",
    };

    /// <summary>
    /// As with Title, the discard arm supplies the Learn icon to every surface not listed, so a new
    /// member needs its own arm.
    /// </summary>
    public static string Glyph(this Surface s) => s switch
    {
        Surface.Discover => "\uE7B3",
        Surface.Following => "\uE734",
        Surface.Inbox => "\uE715",
        Surface.Notifications => "\uEA8F",
        Surface.Ask => "\uE945",
        Surface.Holdings => "\uE821",
        Surface.PriceAlerts => "\uE9D2",
        Surface.Calendar => "\uE787",
        Surface.Movers => "\uE8CB",
        Surface.Sectors => "\uEB05",
        Surface.Exchanges => "\uE825",
        Surface.Indices => "\uE8FD",
        _ => "\uE82D",
    };

    /// <summary>Surfaces that require a connected account.</summary>
    public static bool IsMemberOnly(this Surface s) =>
        s is Surface.Holdings or Surface.PriceAlerts or Surface.Following or Surface.Inbox or Surface.Notifications;
}

/// <summary>What a navigation target resolves to.</summary>
public abstract record Route
{
    /// <summary>One of the top-level surfaces.</summary>
    public sealed record SurfaceRoute(Surface Surface) : Route;
    /// <summary>A company page: a company id plus the tab to show.</summary>
    public sealed record Company(string Id, CompanyTab Tab = CompanyTab.Overview) : Route;
    /// <summary>A Learn article by its id.</summary>
    public sealed record Article(string Id) : Route;
    /// <summary>A sector page.</summary>
    public sealed record Sector(string Name) : Route;
    /// <summary>An exchange page by code.</summary>
    public sealed record Exchange(string Code, string Name) : Route;
    /// <summary>An index page by symbol.</summary>
    public sealed record Index(string Symbol, string Name) : Route;
    /// <summary>Search results.</summary>
    public sealed record Search(string Text) : Route;
    /// <summary>The settings page. <c>Section</c> selects the initial section.</summary>
    public sealed record Settings(string Section = "general") : Route;
}

/// <summary>Screen name reported to analytics for a route.</summary>
public static class RouteAnalytics
{
    /// <summary>
    /// Three surfaces get hand-written names here; every other surface falls through to its
    /// lowercased enum name, so renaming a Surface member changes the reported screen name. The
    /// Company arms rely on order: the bare Route.Company arm catches every tab not matched above,
    /// including Overview, reporting "company". The People tab reports as "company/board".
    /// </summary>
    public static string ScreenName(this Route route) => route switch
    {
        Route.SurfaceRoute { Surface: Surface.Ask } => "ask-ai",
        Route.SurfaceRoute { Surface: Surface.PriceAlerts } => "price-alerts",
        Route.SurfaceRoute { Surface: Surface.Calendar } => "reporting-calendar",
        Route.SurfaceRoute { Surface: var s } => s.ToString().ToLowerInvariant(),
        Route.Company { Tab: CompanyTab.Announcements } => "company/announcements",
        Route.Company { Tab: CompanyTab.MarketData } => "company/market-data",
        Route.Company { Tab: CompanyTab.People } => "company/board",
        Route.Company { Tab: CompanyTab.Forum } => "company/forum",
        Route.Company { Tab: CompanyTab.Agm } => "company/agm",
        Route.Company => "company",
        Route.Article => "learn/article",
        Route.Sector => "sectors/sector",
        Route.Exchange => "exchanges/exchange",
        Route.Index => "indices/index",
        Route.Search => "search",
        Route.Settings => "settings",
        _ => "settings",
    };
}
