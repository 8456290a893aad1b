/*
 * A base for members-only pages. Load hands off to the subclass's LoadMember when the session is a
 * member's, shows a skeleton while the session is still restoring, and otherwise shows a sign-in
 * prompt whose button passes Nav.Refresh to Member. Subclasses lay out a list beside a preview
 * pane with Split, or put a header over a body with HeaderAndBody. ShowCompanyPreview fills that
 * pane with one company. Its single field, _companyPreviewLoad, lets a newer preview call stop an
 * older one from drawing.
 */
using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Shell;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Weldefen.Pages;

/// <summary>
/// A members-only page with a companies list and a company-preview pane; guests are asked to sign in.
/// </summary>
public abstract class MemberPage : WeldefenPage
{
    /// <summary>
    /// Star weight of the preview column in Split, set against the list's leftWidth.
    /// </summary>
    private const double DetailWidth = 440;
    /// <summary>
    /// Token source of the most recent ShowCompanyPreview call. Each call replaces it, so only the
    /// latest call renders.
    /// </summary>
    private CancellationTokenSource? _companyPreviewLoad;

    protected MemberPage(AppServices services, NavigationModel nav, MainWindow window) : base(services, nav, window) { }

    protected abstract string Title { get; }
    protected abstract string Glyph { get; }
    protected abstract string GuestMessage { get; }
    protected abstract Task LoadMember();

    /// <summary>
    /// Sealed, so every subclass gets the guest and restoring handling and supplies only
    /// LoadMember.
    /// </summary>
    public sealed override Task Load()
    {
        if (Session.IsMember) return LoadMember();
        // While the session is restoring, membership is not yet known, so a placeholder shows
        // instead of the sign-in prompt.
        if (Session.Phase == SessionPhase.Restoring)
        {
            Content = Scroll(Ui.Skeleton(double.NaN, 200));
            return Task.CompletedTask;
        }
        Content = Scroll(Ui.V(0, Header(Title), Ui.Empty(Glyph, "Sign in to see your " + Title.ToLowerInvariant(),
            GuestMessage, "Sign in", () => Member(Nav.Refresh))));
        return Task.CompletedTask;
    }

    /// <summary>Left list + a pinned company-preview pane.</summary>
    protected static Grid Split(UIElement left, UIElement right, double leftWidth = 340)
    {
        var g = new Grid { ColumnSpacing = 0 };
        // Both columns are star-sized, so the list takes leftWidth/(leftWidth+440) of the width,
        // kept between 240 and leftWidth. At 1000 px the default gives 1000·340/780 ≈ 436, which
        // is capped to 340.
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(leftWidth, GridUnitType.Star), MinWidth = 240, MaxWidth = leftWidth });
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(DetailWidth, GridUnitType.Star) });
        g.Children.Add(new Border { Child = left, BorderBrush = Ui.Divider, BorderThickness = new Thickness(0, 0, 1, 0) });
        Grid.SetColumn((FrameworkElement)right, 1);
        g.Children.Add(right);
        return g;
    }

    /// <summary>
    /// Loads the company model for <paramref name="id"/> and renders the logo/name + price,
    /// the meta line and the company overview into <paramref name="pane"/>.
    /// </summary>
    protected async Task ShowCompanyPreview(ContentControl pane, string id)
    {
        // Cancelling the earlier call's token makes it return after its own await without touching
        // the pane. A slow load for a company picked earlier can't overwrite the one picked later.
        _companyPreviewLoad?.Cancel();
        var cts = _companyPreviewLoad = new CancellationTokenSource();
        pane.Content = new Border { Padding = new Thickness(24, 0, 32, 0), Child = Ui.V(10, Ui.Skeleton(320, 28), Ui.Skeleton(double.NaN, 260)) };
        var model = new Company.CompanyModel(GraphQL, id);
        await model.Load();
        // Also stops when the page's lifetime ends while the model loads.
        if (cts.IsCancellationRequested || Life.IsCancellationRequested) return;

        var price = model.Price;
        // A missing price counts as no change, giving no sign and the secondary colour.
        var pct = price?.DeltaPercent ?? 0;

        // The sign is written separately from Math.Abs so a fall uses a true minus. For example,
        // −1.234 shows as "−1.23% today" in the down colour.
        var priceBlock = Ui.V(2,
            Ui.Figure(price?.Value ?? "-", 26, null, FontWeights.SemiBold),
            Ui.Figure($"{(pct > 0 ? "+" : pct < 0 ? "−" : "")}{Math.Abs(pct):0.00}% today · {Formatters.DelayLabel(price?.DelaySeconds)}",
                12,
                pct > 0 ? Ui.Up : pct < 0 ? Ui.Down : Ui.TextSecondary));
        var identity = Ui.Row("Auto,*", 12,
            Ui.Logo(model.Hero?.LogoUri, model.Name, 44),
            Ui.V(0, Ui.SerifTitle(model.Name, 24),
                Ui.Caption(string.Join(" · ", new[] { Formatters.Listing(model.Exchange, model.Ticker ?? ""), model.Hero?.Industry }.Where(x => !string.IsNullOrEmpty(x))))));
        // Switches the price between beside the name (row 0, column 1, right-aligned) and under it
        // (row 1, column 0, left-aligned) at 520 px.
        void LayoutPriceBlock(double width)
        {
            // One column once the pane gets tighter: the price settles under the name + meta
            // line, left-aligned, instead of squeezing in beside them.
            var narrow = width < 520;
            Grid.SetRow(priceBlock, narrow ? 1 : 0);
            Grid.SetColumn(priceBlock, narrow ? 0 : 1);
            var align = narrow ? HorizontalAlignment.Left : HorizontalAlignment.Right;
            priceBlock.HorizontalAlignment = align;
            foreach (var child in priceBlock.Children.OfType<FrameworkElement>()) child.HorizontalAlignment = align;
        }

        var prices = new Grid { ColumnSpacing = 16, RowSpacing = 6 };
        prices.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        prices.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        prices.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        prices.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        prices.Children.Add(identity);
        prices.Children.Add(priceBlock);
        // Starts in the wide layout until the first SizeChanged reports a real width.
        LayoutPriceBlock(double.PositiveInfinity);
        prices.SizeChanged += (_, e) => LayoutPriceBlock(e.NewSize.Width);

        // Leads to the full company page on its Overview tab. The preview reuses that tab's
        // builder for its body.
        var open = Ui.Link("Open company", () => Nav.OpenCompany(id, CompanyTab.Overview));
        var body = Company.OverviewTab.Build(new Company.CompanyTabContext(Services, Nav, Window, model, Life,
            OpenFiling: fid => SecondaryWindows.ReaderWindow.Open(id, fid, asking: false),
            AskAboutFiling: fid => SecondaryWindows.ReaderWindow.Open(id, fid, asking: true)));
        var content = new Grid
        {
            Padding = new Thickness(24, 0, 32, 0),
            RowSpacing = 4,
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
            },
        };
        content.Children.Add(prices);
        Grid.SetRow(open, 1);
        content.Children.Add(open);
        // The body sits in the star row, so it takes whatever height the price block and link
        // leave.
        Grid.SetRow((FrameworkElement)body, 2);
        content.Children.Add(body);
        pane.Content = content;
    }

    /// <summary>
    /// Header in an auto-height row and body filling the rest. The margin is applied only when the
    /// header is a FrameworkElement.
    /// </summary>
    protected static Grid HeaderAndBody(UIElement header, UIElement body)
    {
        var g = new Grid();
        g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        if (header is FrameworkElement element) element.Margin = new Thickness(32, 20, 32, 12);
        Grid.SetRow((FrameworkElement)body, 1);
        g.Children.Add(header);
        g.Children.Add(body);
        return g;
    }
}
