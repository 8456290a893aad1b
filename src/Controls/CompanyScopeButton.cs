using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Weldefen.Core.Api;

namespace Weldefen.Controls;

/// <summary>
/// The composer's scope chip: the company Ask answers from, or every company. Opening it offers
/// the followed companies and a search, and "All companies" to drop the scope.
/// </summary>
public sealed class CompanyScopeButton : Button
{
    private readonly Flyout _flyout = new() { Placement = FlyoutPlacementMode.TopEdgeAlignedLeft };
    private List<FlowCompanyRow> _followed = new();

    public event Action<FlowCompanyRow?>? Chosen;

    public CompanyScopeButton()
    {
        Padding = new Thickness(8, 3, 10, 3);
        CornerRadius = new CornerRadius(13);
        MinHeight = 0;
        Set(null, null);
        Click += (_, _) => Open();
    }

    /// <summary>Shows the scope on the chip; a company whose name isn't known yet reads "This company".</summary>
    public void Set(string? id, string? name)
    {
        var label = id is null ? "All companies" : name ?? "This company";
        Content = Ui.H(6, Ui.Icon(id is null ? "\uE774" : "\uE825", 12), Ui.Text(label, 13, wrap: false));
        AutomationProperties.SetName(this, "Ask about: " + label);
    }

    public void SetFollowed(List<FlowCompanyRow> followed) => _followed = followed;

    public void Open()
    {
        var list = new Dialogs.CompanySearchList(_followed, null, true);
        list.Chosen += Choose;
        _flyout.Content = Ui.V(8, Ui.Link("All companies", () => Choose(null)), list);
        _flyout.ShowAt(this);
    }

    private void Choose(FlowCompanyRow? company)
    {
        _flyout.Hide();
        Set(company?.Id, company?.Name);
        Chosen?.Invoke(company);
    }
}
