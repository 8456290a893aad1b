/*
 * Drives NavigationModel through history moves, the member gate and the Ask entry point, and
 * checks the route and events after each step. Back and forward move within one history; a new
 * selection after going back discards the forward entries. A guest's gated action is held until
 * sign-in, and a repeat Ask while already on Ask raises a refresh instead of moving.
 */
using Weldefen.Shell;
using Xunit;

namespace Weldefen.Tests;

/// <summary>The shell's navigation: history, the sign-in gate and the way into Ask.</summary>
public class NavigationModelTests
{
    [Fact]
    public void Back_and_forward_undo_each_other_and_a_new_route_drops_forward()
    {
        // Following, then c1, back to Following, forward to c1, then back again; selecting
        // Calendar there clears the forward entry.
        var nav = new NavigationModel();
        nav.Select(Surface.Following);
        nav.OpenCompany("c1");
        nav.GoBack();
        Assert.Equal(new Route.SurfaceRoute(Surface.Following), nav.Current);
        nav.GoForward();
        Assert.Equal(new Route.Company("c1"), nav.Current);
        nav.GoBack();
        nav.Select(Surface.Calendar);
        Assert.False(nav.CanGoForward);
        Assert.Equal(Surface.Calendar, nav.PaneSurface);
    }

    [Fact]
    public void A_guest_is_asked_to_sign_in_and_the_action_waits_for_it()
    {
        // The guest call raises SignInRequested and holds its action; AfterSignIn runs it, and the
        // member call runs at once, so ran reaches 2.
        var nav = new NavigationModel();
        var (asked, ran) = (0, 0);
        nav.SignInRequested += () => asked++;
        nav.RequireMember(false, () => ran++);
        Assert.Equal((1, 0), (asked, ran));
        nav.AfterSignIn();
        nav.RequireMember(true, () => ran++);
        Assert.Equal((1, 2), (asked, ran));
    }

    [Fact]
    public void Ask_opens_the_Ask_surface_and_on_it_refreshes_with_the_new_company()
    {
        // The first Ask only navigates. The second one, already on Ask, raises RefreshRequested
        // once and stores the company and seed question.
        var nav = new NavigationModel();
        var refreshed = 0;
        nav.RefreshRequested += () => refreshed++;
        nav.Ask(null);
        Assert.Equal(new Route.SurfaceRoute(Surface.Ask), nav.Current);
        nav.Ask("c1", "What changed?");
        Assert.Equal((1, "c1", "What changed?"), (refreshed, nav.AskCompanyId, nav.AskSeed));
    }
}
