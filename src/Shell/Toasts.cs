namespace Weldefen.Shell;

using Core;
using Core.Api;

using Microsoft.UI.Dispatching;
using Microsoft.Windows.AppNotifications;
using Microsoft.Windows.AppNotifications.Builder;

/// <summary>
/// Windows toasts. The notification carries its route as a launch argument, so clicking it
/// can take the person to the conversation it is about instead of just opening the app.
/// </summary>
public sealed class Toasts {
	bool _registered, _invokedAttached;

	public void Register() {
		// Register may be called more than once: registration is tried until it first succeeds,
		// and the handler is attached once, so one tap raises Activated once.
		if (_registered) return;
		try {
			if (!_invokedAttached) AppNotificationManager.Default.NotificationInvoked += (_, args) => {
				if (!args.Arguments.TryGetValue("route", out var route)) return;
				// Invoked arrives off the UI thread, so the event is raised through the UI
				// dispatcher.
				AppServices.Shared.UI.TryEnqueue(() => Activated?.Invoke(route));
			};
			_invokedAttached = true;
			AppNotificationManager.Default.Register();
			_registered = true;
		} catch {
		}
	}

	public void Unregister() {
		if (_registered) AppNotificationManager.Default.Unregister();
	}

	public void Message(IncomingMessage message) {
		if (!_registered || !CompanyRepliesOn()) return;
		Show(new AppNotificationBuilder()
			.AddArgument("route", $"inbox:{message.ConversationId}")
			.AddText(message.SenderName ?? "New message")
			.AddText(message.Text.Length > 180 ? message.Text[..180] + "…" : message.Text));
	}

	public void Notification(GetMyNotificationsData.InAppNotification item) {
		if (!_registered) return;
		// Without a company the toast falls back to the notifications list.
		var route = item.CompanyId is { } company ? $"company:{company}" : "notifications";
		Show(new AppNotificationBuilder()
			.AddArgument("route", route)
			.AddText(item.Title)
			.AddText(item.Body));
	}

	/// <summary>The account's own switch. Read at the moment something arrives, so
	/// switching it off stops the next toast rather than waiting for a restart.</summary>
	static bool CompanyRepliesOn() => AppServices.Shared.Session.User?.NotificationSettings.CompanyReplies ?? true;

	// A toast that will not go through should not turn into an unhandled exception.
	static void Show(AppNotificationBuilder builder) {
		try { AppNotificationManager.Default.Show(builder.BuildNotification()); } catch { }
	}

	/// <summary>A person's tap on a toast, with the route it carried.</summary>
	public event Action<string> Activated;
}
