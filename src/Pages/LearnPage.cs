using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Weldefen.Pages;

/// <summary>
/// Learn — the short explainers Weldefen keeps on investing terms, under their categories. Each
/// opens as its own article page, so Back returns to the list where the reader left it.
/// </summary>
public sealed class LearnPage : WeldefenPage
{
    public LearnPage(AppServices services, NavigationModel nav, MainWindow window) : base(services, nav, window) { }

    public override async Task Load()
    {
        var body = new StackPanel { Spacing = 24 };
        Content = Scroll(Ui.V(0, Header("Learn"), body));
        body.Children.Add(Ui.Skeleton(double.NaN, 200));

        await Guard(async () =>
        {
            var articles = (await GraphQL.Query<EducationArticlesData>(null, Life)).EducationArticles;
            body.Children.Clear();
            if (articles.Count == 0)
            {
                body.Children.Add(Ui.Empty(SurfaceInfo.Glyph(Surface.Learn), "No articles yet",
                    "Explainers of the terms in announcements and results appear here."));
                return;
            }
            // Categories keep the order the service lists their first article in.
            foreach (var category in articles.GroupBy(a => a.Category ?? "More"))
            {
                var rows = new StackPanel { Spacing = 10 };
                // Three equal columns, as in Discover's Learn row; a short last row keeps the tile
                // width rather than stretching its tiles across the page.
                foreach (var three in category.Chunk(3))
                {
                    var row = Ui.Row("*,*,*", 10, [.. three.Select(a => ArticleTile(a, () => Nav.Go(new Route.Article(a.Id!))))]);
                    foreach (var tile in row.Children.OfType<FrameworkElement>()) tile.VerticalAlignment = VerticalAlignment.Stretch;
                    rows.Children.Add(row);
                }
                body.Children.Add(Ui.V(8, Ui.SectionHeader(category.Key), rows));
            }
        }, error =>
        {
            body.Children.Clear();
            body.Children.Add(Ui.Empty("\uE783", "Couldn't load articles", ErrorText.UserMessage(error), "Try again", Nav.Refresh));
        });
    }

    /// <summary>
    /// One article as a tile: its category, title and short definition. Discover's Learn row shows
    /// the same tile, so an article looks alike wherever it is offered.
    /// </summary>
    public static FrameworkElement ArticleTile(EducationArticleSummary article, Action open)
    {
        var definition = Ui.Caption(article.ShortDefinition, null, true);
        // Three lines at most, so tiles in one row stay close in height whatever the definition's
        // length; the article itself has the rest.
        definition.MaxLines = 3;
        definition.TextTrimming = TextTrimming.CharacterEllipsis;
        var card = Ui.Card(Ui.V(4,
            string.IsNullOrEmpty(article.Category) ? null : Ui.Caption(article.Category, Ui.AccentInk, false),
            Ui.Strong(article.Title, 14, true),
            definition), 14);
        var button = Ui.RowButton(card, open, $"{article.Title}, {article.ShortDefinition}");
        // The card draws the tile, so the button adds no padding of its own and its card fills
        // the button; the rows the tiles sit in stretch the buttons to the row's height.
        button.Padding = new Thickness(0);
        button.VerticalContentAlignment = VerticalAlignment.Stretch;
        return button;
    }
}
