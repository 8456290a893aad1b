namespace Weldefen.Shell;

/// <summary>
/// Resolved company identity for a route: internal id, display name, ticker, and exchange.
/// </summary>
public sealed record CompanyContext(string Id, string Name, string Ticker, string Exchange);
