/*
 * Starts the app as a single instance. The constructor merges the resources and appends unhandled
 * exceptions to crash.log. OnLaunched then either hands a second launch's activation to the
 * registered instance and exits, or builds the shared services, the main window and the tray
 * controller and wires them to each other. The window's Closed handler undoes the toast
 * registration and disposes the tray. A --background argument skips activating the window.
 */
namespace Weldefen
{
    /// <summary>Provides application-specific behavior to supplement the default Application class.</summary>
    public partial class App : global::Microsoft.UI.Xaml.Application
    {
        /// <summary>
        /// Null until OnLaunched assigns it, and the Activated handler is registered before that
        /// assignment, so the handler checks it for null.
        /// </summary>
        public static MainWindow Window { get; private set; }
        public static Shell.TrayController Tray { get; private set; }

        /// <summary>Initializes the singleton instance of the Application class.</summary>
        public App()
        {
            // Merges the theme and brush resources before any window that looks them up is
            // created.
            InitializeComponent();
            // Each entry is a round-trip ("O") timestamp, the exception, and a blank line, so
            // repeated crashes stay separate in one appended file.
            this.UnhandledException += (_, e) =>
                System.IO.File.AppendAllText(
                    System.IO.Path.Combine(Core.AppConfig.DataDirectory, "crash.log"),
                    $"{System.DateTimeOffset.Now:O} {e.Exception}\n\n");
        }

        // Single instance: a second launch redirects here and ends; only the window is shown.
        protected override void OnLaunched(Microsoft.UI.Xaml.LaunchActivatedEventArgs args)
        {
            // The first process to register the key becomes current; a later launch finds that
            // registration and is not current.
            var instance = Microsoft.Windows.AppLifecycle.AppInstance.FindOrRegisterForKey(Core.AppConfig.InstanceKey);
            if (!instance.IsCurrent)
            {
                // Blocks until the redirect completes so the activation reaches the running
                // instance before this process exits.
                System.WindowsRuntimeSystemExtensions.AsTask(
                    instance.RedirectActivationToAsync(Microsoft.Windows.AppLifecycle.AppInstance.GetCurrent()
                        .GetActivatedEventArgs())).Wait();
                System.Environment.Exit(0);
                return;
            }

            // Redirected activations arrive here; the window is brought forward through its own
            // dispatcher queue.
            instance.Activated += (_, _) => Window?.DispatcherQueue.TryEnqueue(() => Window?.BringForward());

            var services = new Shell.AppServices(Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread());
            services.Toasts.Register();
            Window = new MainWindow(services);
            Tray = new Shell.TrayController(services, Window);
            Window.Tray = Tray;
            Window.Closed += (_, _) => { services.Toasts.Unregister(); Tray.Dispose(); };

            var background = System.Environment.GetCommandLineArgs()
                .Contains("--background");
            // In background mode the window is shown without activation only when no tray icon is
            // visible, so the app stays reachable; otherwise it is activated normally.
            if (background)
            {
                if (!Tray.Visible)
                    Window.AppWindow.Show(activateWindow: false);
            }
            else
                Window.Activate();
            // Runs in both paths, after Tray has been given to the window.
            Window.Start();
        }
    }
}
