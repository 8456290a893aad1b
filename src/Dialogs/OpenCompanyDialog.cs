using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.Shell;

namespace Weldefen.Dialogs;

/// <summary>
/// "Go to a company" search: type a name or ticker, pick a match, and open its overview page.
/// Primary text ("Open"); Cancel.
/// </summary>
public static class OpenCompanyDialog
{
    /// <summary>
    /// Shows the search dialog and, when it closes with a company chosen by button or by Enter,
    /// opens that company's overview tab.
    /// </summary>
    public static async Task Present(MainWindow window)
    {
        var graphQL = AppServices.Shared.GraphQL;
        var box = new AutoSuggestBox { PlaceholderText = "Company name or ASX code", QueryIcon = new SymbolIcon(Symbol.Find), Width = 440 };
        var status = Ui.Caption("");
        var results = new List<FlowCompanyRow>();                   // the latest search's matches
        FlowCompanyRow? chosen = null;                              // a dropdown pick, else the best match
        bool entered = false;                                       // Enter hid the dialog with a company chosen
        CancellationTokenSource? pending = null;

        var dialog = new ContentDialog
        {
            XamlRoot = window.Content.XamlRoot,
            Title = "Open company",
            Content = Ui.V(8, box, status),
            PrimaryButtonText = "Open", CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary,
            IsPrimaryButtonEnabled = false,
        };

        box.DisplayMemberPath = nameof(Suggestion.Label);
        box.TextChanged += async (s, e) =>
        {
            // Text set by picking or submitting a suggestion also raises this event; only typing
            // should start a new search.
            if (e.Reason != AutoSuggestionBoxTextChangeReason.UserInput) return;
            chosen = null;                                          // a new query forgets the previous pick
            var text = box.Text.Trim();
            // Each keystroke cancels the previous wait, so only the last pause in typing reaches
            // the server.
            pending?.Cancel();
            var cts = pending = new CancellationTokenSource();
            if (text.Length == 0) { box.ItemsSource = null; status.Text = ""; dialog.IsPrimaryButtonEnabled = false; return; }
            try
            {
                await Task.Delay(200, cts.Token);                   // debounce - one query per pause
                var found = await CompanyRows.Search(graphQL, text, 12);
                // A query that was overtaken while in flight is dropped here, so an older reply
                // never replaces newer results.
                if (cts.IsCancellationRequested) return;
                results = found;
                box.ItemsSource = results.Select(r => new Suggestion(r)).ToList();
                status.Text = results.Count == 0 ? $"No companies match “{text}”." : "";
                dialog.IsPrimaryButtonEnabled = results.Count > 0;
            }
            catch (TaskCanceledException) { }
            catch (Exception ex) { status.Text = ErrorText.UserMessage(ex); }
        };
        box.SuggestionChosen += (s, e) =>
        {
            chosen = ((Suggestion)e.SelectedItem).Company;
            dialog.IsPrimaryButtonEnabled = true;
        };
        box.QuerySubmitted += (s, e) =>                             // Enter: pick the highlighted suggestion, else the best match
        {
            chosen = (e.ChosenSuggestion as Suggestion)?.Company ?? chosen ?? results.FirstOrDefault();
            if (chosen is not null) { entered = true; dialog.Hide(); }
        };
        // Clicking Open without picking anything opens the top match of the latest search.
        dialog.PrimaryButtonClick += (_, _) => chosen ??= results.FirstOrDefault();
        dialog.Opened += (_, _) => box.Focus(FocusState.Programmatic);

        var result = await dialog.ShowAsync();
        var id = chosen?.Id;
        // Enter hides the dialog from code, which returns None just as Cancel and Esc do, so only
        // Enter's own flag makes None an open.
        if (id is not null && (result is ContentDialogResult.Primary || entered))
            window.Nav.OpenCompany(id, CompanyTab.Overview);
    }

    /// <summary>One suggestion row: the company's name, its exchange, and its ticker.</summary>
    private sealed class Suggestion
    {
        /// <summary>
        /// A missing ticker is passed as an empty string so the label still builds.
        /// </summary>
        public Suggestion(FlowCompanyRow company) { Company = company; Label = $"{company.Name}  ·  {Formatters.Listing(company.ExchangeCode, company.TickerCode ?? "")}"; }
        public FlowCompanyRow Company { get; }
        public string Label { get; }
        public override string ToString() => Label;
    }
}
