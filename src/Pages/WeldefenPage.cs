using Weldefen.Controls;
using Weldefen.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace Weldefen.Pages;

/// <summary>
/// Everything a page shares: the app services, navigation, a cancellation scope tied to the
/// page's lifetime, and small layout and error-handling helpers.
/// </summary>
public abstract class WeldefenPage : UserControl
{
    /// <summary>
    /// Called by the page host after construction. Requests made here should pass Life so leaving
    /// the page ends them.
    /// </summary>
    public abstract Task Load();

    protected AppServices Services { get; }
    protected NavigationModel Nav { get; }
    protected MainWindow Window { get; }
    protected Core.SessionStore Session => Services.Session;
    protected Core.GraphQLClient GraphQL => Services.GraphQL;

    /// <summary>Cancelled when the page is left. Bound to every request the page makes.</summary>
    protected CancellationToken Life => _life.Token;
    private readonly CancellationTokenSource _life = new();

    protected WeldefenPage(AppServices services, NavigationModel nav, MainWindow window)
    {
        Services = services;
        Nav = nav;
        Window = window;
    }

    /// <summary>Takes a control out of whatever parent it is in, so it can be placed elsewhere.</summary>
    /// <remarks>
    /// A WinUI control has one parent, so it has to leave the old one before it can be added
    /// to another.
    /// </remarks>
    protected static void Detach(params FrameworkElement[] elements)
    {
        foreach (FrameworkElement e in elements)
        {
            // Only these three parent kinds are cleared. A control under any other parent, or
            // under none, is left where it is.
            switch (e.Parent)
            {
                case Panel p:
                    p.Children.Remove(e);
                    break;

                case Border b:
                    b.Child = null;
                    break;

                case ContentControl c:
                    c.Content = null;
                    break;
            }
        }
    }

    /// <summary>Run on the way out. Cancels anything still in flight for this page.</summary>
    public virtual void Leave() => _life.Cancel();

    /// <summary>The standard page heading.</summary>
    protected static Grid Header(string title, string? subtitle = null, params UIElement[] commands)
    {
        // With no subtitle a null goes into the stack in place of a caption, so only the title
        // shows.
        var text = Ui.V(2, Ui.Subtitle(title), subtitle is null ? null : Ui.Caption(subtitle, wrap: true));
        var actions = Ui.H(8, commands);
        actions.HorizontalAlignment = HorizontalAlignment.Right;
        // The star column takes the rest of the width for the text, and the Auto column keeps the
        // commands at their own size on the right.
        var header = Ui.Row("*,Auto", 16, text, actions);
        header.Margin = new Thickness(0, 0, 0, 16);
        return header;
    }

    /// <summary>Wraps page content in a scroll viewer with sensible margins and a max width.</summary>
    protected static ScrollViewer Scroll(UIElement content, double maxWidth = 1200)
    {
        var grid = new Grid { Padding = new Thickness(32, 20, 32, 32) };
        // The star column stretches with the window but stops at maxWidth, so on a wide screen the
        // content stays at that width and the rest is empty space.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MaxWidth = maxWidth });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) });
        grid.Children.Add(content);
        // Horizontal scrolling is off, so content is sized to the viewport width and wraps rather
        // than running off to the side.
        return new ScrollViewer { Content = grid, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, HorizontalScrollMode = ScrollMode.Disabled };
    }

    /// <summary>Runs work, swallowing cancellation and routing other failures to <paramref name="onError"/>.</summary>
    protected async Task Guard(Func<Task> work, Action<Exception> onError)
    {
        try
        {
            await work();
        }
        catch (OperationCanceledException) when (Life.IsCancellationRequested)
        {
            // Left the page. Nothing to show.
        }
        catch (Exception e)
        {
            // After the page is left, any failure is dropped, since its error display would land
            // on a page no longer shown.
            if (!Life.IsCancellationRequested)
            {
                onError(e);
            }
        }
    }

    /// <summary>
    /// The action runs through the navigation model's member gate, using the session's current
    /// membership flag.
    /// </summary>
    protected void Member(Action action) => Nav.RequireMember(Session.IsMember, action);
}
