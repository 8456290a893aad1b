/*
 * Lets the user pick a company and then set a price alert for it, all inside one dialog whose
 * ContentPresenter host is swapped between a search list and an editor. Followed companies are
 * loaded once before the dialog opens and reused each time the search view is rebuilt. The back
 * link returns to search, and the editor's Done event closes the dialog and then runs onSaved.
 */
using Weldefen.Controls;
using Weldefen.Core.Api;
using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Controls;
using static Weldefen.Controls.Ui;
using System.Collections.Generic;

namespace Weldefen.Dialogs;

/// <summary>
/// Creates a new price alert. The dialog opens on a company search view; choosing
/// a company shows the alert editor, and saving closes the dialog.
/// </summary>
public static class NewPriceAlertDialog
{
    public static async Task Present(MainWindow window, Action onSaved)
    {
        // FavouritedCompanies is the user's followed list.
        var graphQL = Shell.AppServices.Shared.GraphQL;
        List<FlowCompanyRow> followed = new();
        // If the query throws, the list stays empty and the search view still opens.
        try { followed = (await graphQL.Query<GetFavouritedCompaniesData>(null)).FavouritedCompanies; }
        catch (Exception) { }

        var host = new ContentPresenter();
        var dialog = new ContentDialog
        {
            XamlRoot = window.Content.XamlRoot,
            Title = "New price alert",
            Content = host,
            CloseButtonText = "Cancel",
        };

        void ShowSearch()
        {
            dialog.Title = "New price alert";
            var search = new CompanySearchList(followed, excluded: null, showAsxCodeInput: false);
            search.Chosen += company =>
            {
                if (company == null) return;
                // The task is discarded, so the last-price lookup runs after the choice without
                // blocking the event.
                _ = ShowEditor(company);
            };
            host.Content = search;
        }

        async Task ShowEditor(FlowCompanyRow company)
        {
            dialog.Title = "New price alert";
            double? last = null;
            // Any failure or missing price leaves last null, and the editor is still shown with
            // null.
            try { last = (await graphQL.Query<GetCompanyFinancialsData>(new { id = company.Id })).Company?.Price?.Last; }
            catch (Exception) { }

            var editor = new PriceAlertEditor(company.Id, company.TickerCode ?? company.Name, last);
            editor.Done += () => { dialog.Hide(); onSaved(); };

            // chrome order: [‹ Choose another company], then the editor
            var back = new HyperlinkButton
            {
                Content = "‹ Choose another company",
                Padding = new(0),
            };
            // A new CompanySearchList is built each time, so whatever was in the earlier search is
            // not kept.
            back.Click += (_, _) => ShowSearch();
            host.Content = V(10, back, editor);
        }

        // The host needs its first view before ShowAsync so the dialog opens on search.
        ShowSearch();
        await dialog.ShowAsync();
    }
}
