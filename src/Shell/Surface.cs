namespace Weldefen.Shell;

/// <summary>
/// The shell's named navigation targets. Every top-level destination is a
/// <see cref="Surface"/>.
/// </summary>
public enum Surface
{
    /// <summary>
    /// Every top-level destination needs an entry here, because the shell navigates only to named
    /// surfaces.
    /// </summary>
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
/// The in-page tabs of the Company page.
/// </summary>
public enum CompanyTab
{
    /// <summary>
    /// The set of tabs that can be passed to SelectTab.
    /// </summary>
    Overview,
    Announcements,
    MarketData,
    People,
    Forum,
    Agm,
}
