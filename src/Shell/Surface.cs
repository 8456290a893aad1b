namespace Weldefen.Shell;

/// <summary>
/// The shell's named navigation targets. Every top-level destination needs an entry here, because
/// the shell navigates only to named surfaces.
/// </summary>
public enum Surface
{
    Discover,
    Following,
    Inbox,
    Notifications,
    Ask,
    Holdings,
    PriceAlerts,
    Calendar,
    Movers,
    Sectors,
    Exchanges,
    Indices,
    Learn,
}

/// <summary>
/// The in-page tabs of the Company page: the set of tabs that can be passed to SelectTab.
/// </summary>
public enum CompanyTab
{
    Overview,
    Announcements,
    MarketData,
    People,
    Forum,
    Agm,
}
