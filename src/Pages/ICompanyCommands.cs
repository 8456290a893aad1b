using Weldefen.Shell;

namespace Weldefen.Pages;

/// <summary>
/// Actions exposed for the Company page. The page implements this interface.
/// </summary>
public interface ICompanyCommands
{
    /// <summary>
    /// Each action takes no arguments and returns nothing, so the implementing page must use its
    /// own current company state.
    /// </summary>
    void ToggleFollow();
    void ShowPriceAlert();
    void MessageIR();
    void ToggleAskPanel();
    void Share();

    /// <summary>Programmatically select one of the Company page's tabs.</summary>
    void SelectTab(CompanyTab tab);
}
