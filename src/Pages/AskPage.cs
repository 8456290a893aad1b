using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.SecondaryWindows;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Weldefen.Shell;

namespace Weldefen.Pages;

public sealed class AskPage : WeldefenPage
{
    private AskConversationView _conversation = null!;
    private readonly CompanyScopeButton _scope = new();
    private List<FlowCompanyRow> _companies = new();
    private readonly TextBlock _subtitle = Ui.Caption("", null, true);
    private Button _new = null!;
    private string? _scopeName;   // the conversation's scope

    public AskPage(AppServices services, NavigationModel nav, MainWindow window) : base(services, nav, window) { }

    public override async Task Load()
    {
        // A company page's "Ask Weldefen" deposits the company and a seed question before navigating
        // here. Read them once and clear, so leaving and coming back starts clean.
        string? scopedId = Nav.AskCompanyId;
        string? seed = Nav.AskSeed;
        AskStream.SourceDocument? document = Nav.AskDocument;
        Nav.AskCompanyId = null;
        Nav.AskSeed = null;
        Nav.AskDocument = null;

        // The scope and seed go in at construction, so the first question can be asked before the
        // followed list finishes loading.
        _conversation = new AskConversationView(Services, Nav, Window, scopedId, document, seed);
        _conversation.StateChanged += UpdateCommands;

        _new = Ui.Button("New question", () => _conversation.Reset(), false, "\uE710");
        _scope.Chosen += company => SetScope(company);

        // A limitation notice's "Scope to Bankwest" must change this page's own composer. A navigation
        // would rebuild this page and lose the conversation; reaching the composer's scope dialog does not.
        _conversation.ScopeControl = _scope;
        // Updates both the chip and the conversation, keeping the header subtitle in step with the
        // chosen company.
        _conversation.ChooseCompany = company => { _scope.Set(company.Id, company.Name); SetScope(company); };
        _conversation.BrowseCompanies = () => _scope.Open();

        Grid header = Ui.Row("*,Auto", 16,
            Ui.V(2, Ui.Subtitle("Ask Weldefen"), _subtitle),
            _new);

        // The header stays on its own Grid row; the conversation is the star scroll region and must not
        // sit inside another scroller, so the page keeps its own grid and the view just fills a row.
        Grid page = new() { RowSpacing = 16, Padding = new Thickness(32, 20, 32, 24) };
        page.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        page.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        page.Children.Add(header);
        _conversation.MaxWidth = 760;
        Grid.SetRow(_conversation, 1);
        page.Children.Add(_conversation);
        Content = page;

        // Awaited after Content is set, so the page is visible while followed companies and the
        // scoped name load.
        await LoadCompanies(scopedId);
    }

    private async Task LoadCompanies(string? scopedId)
    {
        // The scope list is the investor's favourites, not every listed company. A company from
        // elsewhere still scopes correctly: its name is fetched when it is not in this list.
        if (Session.IsMember)
        {
            // Guests have no favourites, so they keep an empty list; a failed query also falls
            // back to empty rather than breaking the page.
            try { _companies = (await GraphQL.Query<GetFavouritedCompaniesData>(null, Life)).FavouritedCompanies; }
            catch (Exception) { _companies = new List<FlowCompanyRow>(); }
        }

        // With no scope, scopedId is null and no row should have a null Id, so scopedName stays
        // null and no lookup happens.
        string? scopedName = _companies.FirstOrDefault(c => c.Id == scopedId)?.Name;
        if (scopedId != null && scopedName == null)
        {
            // Only a company outside the favourites needs a separate name lookup.
            try { scopedName = (await GraphQL.Query<GetCompanyData>(new { id = scopedId }, Life)).Company?.Name; }
            catch (Exception) { /* the chip falls back to its own name */ }
        }

        // A company chosen in the chip while the list loaded keeps its chip and name; only the scope
        // the page opened with is named here.
        var unchanged = _conversation.CompanyId == scopedId;
        _scope.SetFollowed(_companies);
        if (unchanged) _scope.Set(scopedId, scopedName);
        _conversation.Followed = _companies;
        _conversation.RefreshEmptyState();
        // Recorded so the subtitle can name the company; with no name it reads "this company".
        if (unchanged) _scopeName = scopedName;
        UpdateCommands();
    }

    private void SetScope(FlowCompanyRow? company)
    {
        _scopeName = company?.Name;
        _conversation.SetScope(company?.Id, company?.Name);
        UpdateCommands();
    }

    private void UpdateCommands()
    {
        _subtitle.Text = _conversation.CompanyId != null ? "Scoped to " + (_scopeName ?? "this company") : "Across the companies Weldefen covers";
        // New question stays disabled while an answer streams and when there is nothing to clear.
        _new.IsEnabled = _conversation.HasTurns && !_conversation.IsStreaming;
    }
}
