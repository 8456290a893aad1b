using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.Shell;
using Windows.System;
using static Weldefen.Core.AskStream;

namespace Weldefen.SecondaryWindows;

/// <summary>
/// An announcement, read in a window of its own so the page it was opened from stays where it
/// was: the document itself, and what Weldefen can do with it - ask about it, share it, and show
/// where it meets the investor's own note on the company.
/// </summary>
public sealed class ReaderWindow : WeldefenSecondaryWindow
{
    /// <summary>
    /// Opens the filing <paramref name="documentId"/> of a company. <paramref name="asking"/> opens
    /// it ready to ask about it, with the question box open and focused. A caller that already holds
    /// the document's address - a cited source, which may point into a page - passes it as
    /// <paramref name="url"/>, and that is the document shown.
    /// </summary>
    public static void Open(string companyId, string documentId, bool asking = false, string? url = null)
        => new ReaderWindow(companyId, documentId, asking, url).Activate();

    private readonly AppServices _services = AppServices.Shared;
    private readonly string _companyId;
    private readonly string _documentId;
    private readonly string? _url;
    private readonly TextBox _question = new() { PlaceholderText = "Ask about this announcement…" };
    private readonly Grid _ask;
    private readonly Button _share;
    private readonly Border _note = new() { Visibility = Visibility.Collapsed, Padding = new Thickness(16, 0, 16, 12) };
    private readonly Border _document = new();
    private Filing? _filing;
    private FlowCompanyHero? _company;

    private ReaderWindow(string companyId, string documentId, bool asking, string? url) : base("Announcement", 1000, 900)
    {
        _companyId = companyId;
        _documentId = documentId;
        _url = url;

        _ask = Ui.Row("*,Auto", 8, _question, Ui.Button("Ask", Ask, true));
        _ask.Padding = new Thickness(16, 0, 16, 12);
        _ask.Visibility = asking ? Visibility.Visible : Visibility.Collapsed;
        _question.KeyDown += (_, e) => { if (e.Key == VirtualKey.Enter) { e.Handled = true; Ask(); } };
        if (asking) _question.Loaded += (_, _) => _question.Focus(FocusState.Programmatic);
        var askAbout = Ui.Button("Ask about this", () => { _ask.Visibility = Visibility.Visible; _question.Focus(FocusState.Programmatic); });
        // Sharing needs the filing's own document address, so it waits for the filing to load.
        _share = Ui.Button("Copy link", CopyLink);
        _share.IsEnabled = false;
        var actions = Ui.H(8, askAbout, _share);
        actions.Padding = new Thickness(16, 8, 16, 12);

        var layout = new Grid();
        foreach (var height in new[] { GridLength.Auto, GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star) })
            layout.RowDefinitions.Add(new RowDefinition { Height = height });
        layout.Children.Add(actions);
        Grid.SetRow(_note, 1);
        layout.Children.Add(_note);
        Grid.SetRow(_ask, 2);
        layout.Children.Add(_ask);
        Grid.SetRow(_document, 3);
        layout.Children.Add(_document);
        Body.Content = layout;

        // A given address needs no lookup to be shown; the filing still brings the title and date.
        if (url is not null) ShowDocument(url);
        _ = Load();
    }

    private async Task Load()
    {
        try
        {
            var company = _services.GraphQL.Query<GetCompanyData>(new { id = _companyId });
            _filing = (await _services.GraphQL.Query<GetCompanyFilingData>(new { id = _documentId })).CompanyFiling;
            Title = Bar.Title = _filing.Title;
            if (_url is null) ShowDocument(_filing.Url);
            // Without the company the filing still reads; the subtitle then gives the date alone and
            // the link falls back to the announcement's own page.
            try { _company = (await company).Company; } catch (Exception) { }
            Bar.Subtitle = string.Join(" · ", new[] { _company?.Name, Formatters.Date(_filing.PublishedAt) is { } at ? Formatters.Lodged(at) : null }.Where(s => !string.IsNullOrEmpty(s)));
            _share.IsEnabled = true;
        }
        catch (Exception ex) { Bar.Subtitle = ErrorText.UserMessage(ex); }

        // The note is the investor's own, so it is looked for only for a member and while the
        // feature is on. A failure or no match simply shows nothing.
        if (!_services.Session.IsMember || !_services.Session.Features.NoteMatches) return;
        try
        {
            if ((await _services.GraphQL.Query<FilingNoteMatchData>(new { filingId = _documentId })).FilingNoteMatch is not { } match) return;
            _note.Child = Ui.Card(Ui.V(4, Ui.Caption("Your note"), Ui.Body(match.Note), Ui.Caption("This announcement mentions it"), Ui.Body(match.Mention, Ui.TextSecondary)), 12);
            _note.Visibility = Visibility.Visible;
        }
        catch (Exception) { }
    }

    private void ShowDocument(string address)
    {
        _document.Child = Uri.TryCreate(address, UriKind.Absolute, out var uri) && uri.Scheme is "https" or "http"
            ? new WebView2 { Source = uri }
            : Ui.Empty("\uE8A5", "This document can't be shown", "Its address isn't a web link.");
    }

    /// <summary>
    /// Asks in the main window's Ask, anchored to this document. A typed question is seeded there
    /// rather than sent, so it can still be changed.
    /// </summary>
    private void Ask()
    {
        var question = _question.Text.Trim();
        var document = new SourceDocument(_documentId, _filing?.Title ?? Title, _filing?.Url ?? _url ?? "");
        App.Window.BringForward();
        App.Window.Nav.Ask(_companyId, question.Length > 0 ? question : null, document);
    }

    private void CopyLink()
    {
        if (_filing is null) return;
        var link = ShareLinks.Announcement(_filing.Id, _companyId, _company?.ExchangeCode ?? "", _company?.TickerCode ?? "", _filing.Url);
        var package = new Windows.ApplicationModel.DataTransfer.DataPackage();
        package.SetText(link.AbsoluteUri);
        Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(package);
        _share.Content = "Link copied";
    }
}
