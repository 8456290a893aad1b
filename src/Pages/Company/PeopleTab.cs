/*
 * Builds the people tab of a company page: board and key people as a three-column card grid, then
 * a list of webcasts and videos. Build returns skeleton placeholders at once and starts LoadAsync
 * without awaiting it. Each query result later replaces its placeholder's content. After every
 * await, TabKit.Current is checked before the UI is touched. An error in one section shows a
 * message in that section only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.SecondaryWindows;
using ColumnDefinition = Microsoft.UI.Xaml.Controls.ColumnDefinition;
using RowDefinition = Microsoft.UI.Xaml.Controls.RowDefinition;

namespace Weldefen.Pages.Company;

/// <summary>Board and key people, plus webcasts and videos, for the Company page (fetched lazily when this tab opens).</summary>
public static class PeopleTab
{
    public static UIElement Build(CompanyTabContext c)
    {
        var board = new ContentControl { HorizontalContentAlignment = HorizontalAlignment.Stretch, Content = Ui.Skeleton(double.NaN, 160) };
        var videos = new ContentControl { HorizontalContentAlignment = HorizontalAlignment.Stretch, Content = Ui.Skeleton(double.NaN, 90) };
        // The task is discarded because LoadAsync catches its query failures itself, and Build
        // returns before any data arrives.
        _ = LoadAsync();
        return TabKit.Scroll(Ui.V(20, board, Ui.V(8, Ui.SectionHeader("Webcasts and videos"), videos)));

        async System.Threading.Tasks.Task LoadAsync()
        {
            // Both queries start here, before either is awaited, so they run in parallel even
            // though their results are handled one after the other.
            var peopleTask = c.GraphQL.Query<GetCompanyBoardData>(new { id = c.Model.Id });
            var videosTask = c.GraphQL.Query<CompanyVideosData>(new { id = c.Model.Id, limit = 8 });

            // Board and key people, grouped the way the site lists them.
            try
            {
                var data = await peopleTask;
                var people = data.Company?.People ?? new List<GetCompanyBoardData.CompanyData.CompanyPerson>();
                // If the check fails, LoadAsync returns without updating either section, so the
                // videos are left unprocessed too.
                if (!TabKit.Current(c)) return;
                if (people.Count == 0) board.Content = Ui.Empty("This company hasn't published board details");
                else
                {
                    var sections = new List<UIElement>();
                    // The sections appear in this fixed order. Null entries and people whose Group
                    // matches none of these keys are not shown.
                    foreach (var (key, label) in new[] { ("board", "Board of directors"), ("executive", "Executive team"), ("other", "Other officers") })
                    {
                        var group = people.Where(p => p?.Group == key).ToList();
                        // Empty groups are skipped. If no one matches any key, the board shows an
                        // empty stack rather than the empty-state message.
                        if (group.Count == 0) continue;
                        sections.Add(Ui.V(8, Ui.SectionHeader(label), MakeGrid(group.Select(PersonCard))));
                    }
                    board.Content = Ui.V(20, sections.ToArray());
                }
            }
            catch (Exception ex) { if (TabKit.Current(c)) board.Content = Ui.Message(ErrorText.UserMessage(ex)); }

            // Webcasts and analyst presentations.
            try
            {
                var data = await videosTask;
                if (!TabKit.Current(c)) return;
                var videoList = data.CompanyVideos ?? new List<CompanyVideosData.CompanyVideo>();
                if (videoList.Count == 0) videos.Content = Ui.Empty("No webcasts or videos");
                else
                    videos.Content = Ui.V(2, videoList.Select(VideoRow).ToArray());
            }
            catch (Exception ex) { if (TabKit.Current(c)) videos.Content = Ui.Message(ErrorText.UserMessage(ex)); }
        }

        UIElement VideoRow(CompanyVideosData.CompanyVideo? v)
        {
            // The caption joins category, duration and a short published date with " · ", leaving
            // out any that are missing. For example, category "Results" and duration "45:10" with
            // no parseable date give "Results · 45:10".
            var content = Ui.Row("Auto,*,Auto", 12,
                Ui.Icon("\uE714", 20, Ui.AccentInk),
                Ui.V(2,
                    Ui.Strong(v?.Title),
                    Ui.Caption(string.Join(" · ", new[] { v?.Category, v?.Duration, Formatters.Date(v?.PublishedAt) is { } published ? Formatters.ShortDate(published) : null }.Where(s => !string.IsNullOrEmpty(s))), null, true)),
                Ui.Icon("\uE76C", 12, Ui.TextSecondary));
            // Clicking the row opens WebcastWindow with the company id and this video. The title
            // is passed as well.
            return Ui.RowButton(content, () => WebcastWindow.Open(c.Model.Id, v), v?.Title);
        }
    }

    static UIElement PersonCard(GetCompanyBoardData.CompanyData.CompanyPerson? p)
    {
        var extra = new List<string>();
        if (p?.Independent == true) extra.Add("Independent");
        if (p?.NonExecutive == true) extra.Add("Non-executive");
        var picture = new PersonPicture { DisplayName = p?.Name, Width = 32, Height = 32 };
        // Title takes precedence over Role, and the flags are appended after it, for example
        // "Chair · Independent · Non-executive". Empty parts are dropped.
        var text = Ui.V(1, Ui.Strong(p?.Name), Ui.Caption(string.Join(" · ", new[] { p?.Title ?? p?.Role }.Concat(extra).Where(s => !string.IsNullOrEmpty(s)))));
        var card = Ui.Card(Ui.Row("Auto,*", 12, picture, text), 12);
        // The bio is attached as a tooltip only when present.
        if (!string.IsNullOrEmpty(p?.Bio)) ToolTipService.SetToolTip(card, p!.Bio);
        return card;
    }

    /// <summary>
    /// Places cards row by row into three equal columns and adds an auto-height row at each
    /// multiple of three. For example, 7 cards fill rows 0 to 2, with the seventh card at row 2,
    /// column 0. Every card must be a FrameworkElement, or the casts below throw.
    /// </summary>
    static Grid MakeGrid(IEnumerable<UIElement> cards)
    {
        var grid = new Grid { ColumnSpacing = 10, RowSpacing = 10 };
        for (int i = 0; i < 3; i++) grid.ColumnDefinitions.Add(new ColumnDefinition());
        int index = 0;
        foreach (var card in cards)
        {
            if (index % 3 == 0) grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow((FrameworkElement)card, index / 3);
            Grid.SetColumn((FrameworkElement)card, index % 3);
            grid.Children.Add(card);
            index++;
        }
        return grid;
    }
}
