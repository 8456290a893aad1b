using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;

namespace Weldefen.Pages;

/// <summary>
/// One Learn article: its definition and body, what it means for the reader's own verified
/// holdings when the service has that, and the related articles to read next.
/// </summary>
public sealed class ArticlePage : WeldefenPage
{
    private readonly string _id;

    public ArticlePage(AppServices services, NavigationModel nav, MainWindow window, string id) : base(services, nav, window)
    {
        _id = id;
    }

    public override async Task Load()
    {
        // Capped and left-aligned, like a question's detail, so prose lines stay readable on a
        // wide window.
        var body = new StackPanel { Spacing = 12, MaxWidth = 720, HorizontalAlignment = HorizontalAlignment.Left };
        Content = Scroll(body);
        body.Children.Add(Ui.Skeleton(320, 28));
        body.Children.Add(Ui.Skeleton(double.NaN, 260));

        await Guard(async () =>
        {
            var article = (await GraphQL.Query<EducationArticleData>(new { id = _id }, Life)).EducationArticle;
            body.Children.Clear();
            // A retired article still has old links on Discover and in related lists.
            if (article is null)
            {
                body.Children.Add(Ui.Empty(SurfaceInfo.Glyph(Surface.Learn), "This article isn't available",
                    "It may have been retired. Learn has the current articles.", "Browse Learn", () => Nav.Select(Surface.Learn)));
                return;
            }

            var title = Ui.SerifTitle(article.Title, 28);
            title.IsTextSelectionEnabled = true;
            AutomationProperties.SetHeadingLevel(title, AutomationHeadingLevel.Level1);
            // Up to three related articles, one equal column each, as Discover's Learn row.
            var related = article.Related.Take(3).Select(ArticleTile).ToArray();
            var relatedRow = related.Length == 0 ? null : Ui.Row(string.Join(",", related.Select(_ => "*")), 10, related);
            foreach (var tile in related) tile.VerticalAlignment = VerticalAlignment.Stretch;

            // Null parts are skipped, so an article without holdings or related reading has no
            // empty sections.
            body.Children.Add(Ui.V(12,
                Ui.Caption(article.Category),
                title,
                Ui.Body(article.ShortDefinition, Ui.TextSecondary),
                Holdings(article.HoldingsContext),
                Ui.Body(article.Body, selectable: true),
                Ui.Caption(article.Disclaimer),
                Ui.Caption(article.ContentSource),
                relatedRow is null ? null : Ui.V(8, Ui.SectionHeader("Related"), relatedRow)));
        }, error =>
        {
            body.Children.Clear();
            body.Children.Add(Ui.Empty("\uE783", "Couldn't load this article", ErrorText.UserMessage(error), "Try again", Nav.Refresh));
        });
    }

    private FrameworkElement ArticleTile(EducationArticleSummary article) =>
        LearnPage.ArticleTile(article, () => Nav.Go(new Route.Article(article.Id!)));

    /// <summary>
    /// The reader's own holdings the article bears on, which the service works out from their
    /// verified holdings; nothing for a reader with none. Where franking data is missing, the
    /// service's reason is said instead of a status that would read as none.
    /// </summary>
    private FrameworkElement? Holdings(EducationArticleData.EducationArticleItem.EducationHoldingsContext context)
    {
        if (!context.HasHoldings || context.Holdings.Count == 0) return null;
        var rows = new StackPanel();
        for (var i = 0; i < context.Holdings.Count; i++)
        {
            var holding = context.Holdings[i];
            var detail = string.Join(" · ", new[]
            {
                Formatters.Listing(holding.ExchangeCode, holding.TickerCode),
                holding.FrankingDataAvailable ? holding.FrankingStatus : null,
            }.Where(s => !string.IsNullOrEmpty(s)));
            var row = Ui.RowButton(Ui.Row("*,Auto", 10,
                Ui.V(1, Ui.Strong(holding.Name, 13), Ui.Caption(detail)),
                Ui.Icon("\uE76C", 11, Ui.TextSecondary)), () => Nav.OpenCompany(holding.CompanyId), $"{holding.Name}, {detail}");
            row.CornerRadius = new CornerRadius(0);
            rows.Children.Add(new Border { BorderBrush = Ui.Divider, BorderThickness = new Thickness(0, i > 0 ? 1 : 0, 0, 0), Child = row });
        }
        return Ui.Card(Ui.V(6,
            Ui.SectionHeader("Your holdings"),
            rows,
            context.FrankingDataAvailable ? null : Ui.Caption(context.FrankingUnavailableReason)), 14);
    }
}
