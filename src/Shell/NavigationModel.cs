namespace Weldefen.Shell;

using static Core.AskStream;

using CommunityToolkit.Mvvm.ComponentModel;

/// <summary>Where the user is, how we got there, and where they can go.</summary>
public sealed partial class NavigationModel : ObservableObject {
	[ObservableProperty] public partial Route Current { get; private set; } = new Route.SurfaceRoute(Surface.Discover);
	[ObservableProperty] public partial Surface PaneSurface { get; private set; } = Surface.Discover;


	// The company being visited. Cleared whenever the route leaves the company page.
	[ObservableProperty] public partial CompanyContext CurrentCompany { get; set; }

	public SourceDocument AskDocument { get; set; }

	[ObservableProperty] public partial bool CanGoBack { get; private set; }
	[ObservableProperty] public partial bool CanGoForward { get; private set; }

	readonly Stack<Route> _back = new();
	readonly Stack<Route> _forward = new();

	/// <summary>Go somewhere new, and it becomes reachable via back.</summary>
	public void Go(Route next) {
		// Going to the route already shown is a no-op, so repeated clicks on one item do not fill
		// the back stack with duplicates.
		if (next == Current) return;
		_back.Push(Current);
		// A new destination invalidates the forward history, as in a browser.
		_forward.Clear();
		Set(next);
	}

	public void Select(Surface surface) => Go(new Route.SurfaceRoute(surface));

	public void OpenCompany(string id, CompanyTab tab = CompanyTab.Overview) => Go(new Route.Company(id, tab));

	/// <summary>
	/// Back and forward move the current route onto the opposite stack, so each undoes the other
	/// exactly.
	/// </summary>
	public void GoBack() {
		if (_back.Count == 0) return;
		_forward.Push(Current);
		Set(_back.Pop());
	}

	public void GoForward() {
		if (_forward.Count == 0) return;
		_back.Push(Current);
		Set(_forward.Pop());
	}

	// Held for a signed-out user, to run once they have signed in.
	public Action AfterSignIn { get; set; }
	public event Action SignInRequested;
	public string AskCompanyId { get; set; }
	public string AskSeed { get; set; }
	public string InboxSelection { get; set; }
	public bool InboxQuestions { get; set; }

	public event Action RefreshRequested;
	public void Refresh() => RefreshRequested?.Invoke();

	/// <summary>Run an action once the user is signed in, asking them first if they are
	/// not. Everything that writes on someone's behalf has to be able to ask.</summary>
	public void RequireMember(bool isMember, Action action) {
		// A member runs the action at once; otherwise it is held in AfterSignIn and only the
		// latest request survives, replacing any earlier one.
		if (isMember) { action(); return; }
		AfterSignIn = action;
		SignInRequested?.Invoke();
	}

	/// <summary>Open Ask, with this company in mind and a question if one was put to it. A
	/// question is seeded rather than sent.</summary>
	public void Ask(string companyId, string question = null, SourceDocument document = null) {
		AskCompanyId = companyId;
		AskSeed = question;
		AskDocument = document;
		// Already on Ask, the pane would not move.
		if (Current is Route.SurfaceRoute { Surface: Surface.Ask }) { Refresh(); return; }
		Select(Surface.Ask);
	}

	/// <summary>Open the Inbox on a conversation, or on its questions view. The page reads these
	/// only as it loads, so, as for Ask, already there it is built again.</summary>
	public void Inbox(string conversationId = null, bool questions = false) {
		InboxSelection = conversationId;
		InboxQuestions = questions;
		if (Current is Route.SurfaceRoute { Surface: Surface.Inbox }) { Refresh(); return; }
		Select(Surface.Inbox);
	}

	/// <summary>
	/// Every move funnels through here, so the pane, the company and the back/forward flags can
	/// never disagree with Current.
	/// </summary>
	void Set(Route route) {
		Current = route;
		// Company and settings routes leave PaneSurface as it was, keeping the last surface
		// highlighted in the pane.
		if (route is Route.SurfaceRoute s) PaneSurface = s.Surface;
		if (route is not Route.Company) CurrentCompany = null;
		CanGoBack    = _back.Count > 0;
		CanGoForward = _forward.Count > 0;
	}
}
