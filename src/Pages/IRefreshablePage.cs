namespace Weldefen.Pages;

/// <summary>
/// Implemented by pages whose data can be reloaded.
/// </summary>
public interface IRefreshablePage
{
    /// <summary>
    /// Callers reload through this shared refresher object rather than a method on the page itself.
    /// </summary>
    PageRefresher Refresher { get; }
}
