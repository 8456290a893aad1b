using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.Shell;

namespace Weldefen.Dialogs;

/// <summary>
/// Pick one company: the followed ones while the box is empty, search matches once something is
/// typed. Companies whose id is in excluded are never offered.
/// </summary>
public sealed class CompanySearchList : UserControl
{
    private readonly List<FlowCompanyRow> _followed;
    private readonly IReadOnlyCollection<string>? _excluded;
    private readonly TextBox _box = new();
    private readonly TextBlock _status = Ui.Caption("");
    private readonly StackPanel _rows = new() { Spacing = 2 };
    private CancellationTokenSource? _pending;

    public event Action<FlowCompanyRow?>? Chosen;

    public CompanySearchList(List<FlowCompanyRow> followed, IReadOnlyCollection<string>? excluded, bool showAsxCodeInput)
    {
        _followed = followed;
        _excluded = excluded;
        _box.PlaceholderText = showAsxCodeInput ? "Company name or ASX code" : "Search companies";
        _box.TextChanged += (_, _) => _ = Search();
        Content = Ui.V(8, _box, _status, new ScrollViewer { Content = _rows, MaxHeight = 360 });
        ShowFollowed();
        Loaded += (_, _) => _box.Focus(FocusState.Programmatic);
    }

    private void ShowFollowed() => Show(_followed, _followed.Count > 0 ? "Companies you follow" : "");

    private async Task Search()
    {
        // Each keystroke cancels the search before it, so an older reply never replaces newer
        // results.
        _pending?.Cancel();
        var cts = _pending = new CancellationTokenSource();
        var text = _box.Text.Trim();
        if (text.Length == 0) { ShowFollowed(); return; }
        try
        {
            await Task.Delay(200, cts.Token);                       // debounce - one query per pause
            var found = await CompanyRows.Search(AppServices.Shared!.GraphQL, text, 12);
            if (cts.IsCancellationRequested) return;
            Show(found, found.Count == 0 ? $"No companies match “{text}”." : "");
        }
        catch (TaskCanceledException) { }
        catch (Exception ex) { if (!cts.IsCancellationRequested) _status.Text = ErrorText.UserMessage(ex); }
    }

    private void Show(List<FlowCompanyRow> companies, string status)
    {
        _status.Text = status;
        _rows.Children.Clear();
        foreach (var company in companies.Where(c => _excluded?.Contains(c.Id) != true))
            _rows.Children.Add(Ui.RowButton(CompanyRows.Identity(company), () => Chosen?.Invoke(company), company.Name));
    }
}
