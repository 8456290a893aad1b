/*
 * Returns an empty, collapsed presenter at once and, only when the session's CompanyAnswers
 * feature is on, fills it in the background from a GraphQL query. The caller can place the element
 * before any data arrives; Load later sets its content and then makes it visible. An empty result
 * or any exception leaves it collapsed.
 */
using System;
using System.Linq;
using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.Shell;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace Weldefen.Controls;

// A company's investor Q&A: up to three answers with their cited documents, shown as
// a card that stays hidden when there is nothing to show.

public static class CompanyAnswersCard
{
    public static UIElement Build(AppServices services, string companyId, string companyName)
    {
        var host = new ContentPresenter { Visibility = Visibility.Collapsed };
        if (services.Session.Features.CompanyAnswers)
        {
            // The task is discarded because Load catches its own exceptions.
            _ = Load(services, host, companyId, companyName);
        }
        return host;
    }

    private static async System.Threading.Tasks.Task Load(
        AppServices services, ContentPresenter host, string companyId, string companyName)
    {
        try
        {
            // The anonymous object supplies companyId as the query's variable.
            var data = await services.GraphQL.Query<CompanyAnswersData>(new { companyId });
            var answers = data.CompanyAnswers;
            if (answers.Count == 0) return;
            var stack = Ui.V(12, Ui.Text("Answers from " + companyName, 12, FontWeights.SemiBold,
                Ui.TextSecondary, selectable: true));
            // Only the first three answers, in the order returned, are shown.
            foreach (var answer in answers.Take(3))
            {
                var body = Ui.Body(answer.Answer, selectable: true);
                body.IsTextSelectionEnabled = true;
                // The link's click handler captures these locals, so each link opens its own
                // citation.
                string documentId = answer.Citation.DocumentId;
                string url = answer.Citation.Url;
                var source = Ui.Link("Cites " + answer.Citation.Title,
                    () => SecondaryWindows.ReaderWindow.Open(companyId, documentId, false, url));
                // When Formatters.Date yields no value, null is passed to the stack in the date
                // line's place.
                var when = Formatters.Date(answer.PublishedAt) is { } d
                    ? Ui.Caption("Answered " + Formatters.FullDate(d), null, true)
                    : null;
                stack.Children.Add(Ui.V(4, Ui.Strong(answer.Question, 14, true), body, source, when));
            }
            // Content is set before the card is shown.
            host.Content = Ui.Card(stack, 14);
            host.Visibility = Visibility.Visible;
        }
        catch (Exception)
        {
            // Optional section: failure leaves the card absent, never a page error.
        }
    }
}
