using System;
using System.Runtime.InteropServices;
using System.Linq;
using System.Runtime.CompilerServices;

namespace uniffi.investor_core {
    /// <summary>
    /// Each method lowers its arguments, calls the native library through RustCall, and lifts the
    /// result from the returned status buffer.
    /// </summary>
    internal static class InvestorCoreMethods {
        public static AskEvent ParseAskData(string data) =>
                FfiConverterOptionalTypeAskEvent.INSTANCE.Lift(_UniffiHelpers.RustCall((ref UniffiRustCallStatus _status) =>
            _UniFFILib.uniffi_investor_core_fn_func_parse_ask_data(
                FfiConverterString.INSTANCE.Lower(data),
            ref _status)));
        public static AskEvent ParseAskFrame(string frame) =>
                FfiConverterOptionalTypeAskEvent.INSTANCE.Lift(_UniffiHelpers.RustCall((ref UniffiRustCallStatus _status) =>
            _UniFFILib.uniffi_investor_core_fn_func_parse_ask_frame(
                FfiConverterString.INSTANCE.Lower(frame),
            ref _status)));
        public static AnswerPart[] AnswerParts(string text) =>
                FfiConverterSequenceTypeAnswerPart.INSTANCE.Lift(_UniffiHelpers.RustCall((ref UniffiRustCallStatus _status) =>
            _UniFFILib.uniffi_investor_core_fn_func_answer_parts(
                FfiConverterString.INSTANCE.Lower(text),
            ref _status)));
        /// <summary>
        /// Null can be passed in, and the result can be null.
        /// </summary>
        public static string? CategoryLabel(string? raw) =>
                FfiConverterOptionalString.INSTANCE.Lift(_UniffiHelpers.RustCall((ref UniffiRustCallStatus _status) =>
            _UniFFILib.uniffi_investor_core_fn_func_category_label(
                FfiConverterOptionalString.INSTANCE.Lower(raw),
            ref _status)));
        public static bool IsReportFiling(string title, string? kind, string? category) =>
                FfiConverterBoolean.INSTANCE.Lift(_UniffiHelpers.RustCall((ref UniffiRustCallStatus _status) =>
            _UniFFILib.uniffi_investor_core_fn_func_is_report_filing(
                FfiConverterString.INSTANCE.Lower(title),
                FfiConverterOptionalString.INSTANCE.Lower(kind),
                FfiConverterOptionalString.INSTANCE.Lower(category),
            ref _status)));
        public static bool EndsSession(int status, string? code) =>
                FfiConverterBoolean.INSTANCE.Lift(_UniffiHelpers.RustCall((ref UniffiRustCallStatus _status) =>
            _UniFFILib.uniffi_investor_core_fn_func_ends_session(
                FfiConverterInt32.INSTANCE.Lower(status),
                FfiConverterOptionalString.INSTANCE.Lower(code),
            ref _status)));
        /// <summary>
        /// Both values are in milliseconds on the same clock.
        /// </summary>
        public static bool NeedsRefresh(long expiresAtMs, long nowMs) =>
                FfiConverterBoolean.INSTANCE.Lift(_UniffiHelpers.RustCall((ref UniffiRustCallStatus _status) =>
            _UniFFILib.uniffi_investor_core_fn_func_needs_refresh(
                FfiConverterInt64.INSTANCE.Lower(expiresAtMs),
                FfiConverterInt64.INSTANCE.Lower(nowMs),
            ref _status)));
        /// <summary>
        /// The stored token and the optional response are both passed, and the native side returns
        /// the token to keep.
        /// </summary>
        public static string RotatedRefreshToken(string stored, string? response) =>
                FfiConverterString.INSTANCE.Lift(_UniffiHelpers.RustCall((ref UniffiRustCallStatus _status) =>
            _UniFFILib.uniffi_investor_core_fn_func_rotated_refresh_token(
                FfiConverterString.INSTANCE.Lower(stored),
                FfiConverterOptionalString.INSTANCE.Lower(response),
            ref _status)));
        /// <summary>
        /// All three inputs may be null, and the result may be null.
        /// </summary>
        public static string? AnnouncementShortLink(string? exchange, string? ticker, string? documentUrl) =>
                FfiConverterOptionalString.INSTANCE.Lift(_UniffiHelpers.RustCall((ref UniffiRustCallStatus _status) =>
            _UniFFILib.uniffi_investor_core_fn_func_announcement_short_link(
                FfiConverterOptionalString.INSTANCE.Lower(exchange),
                FfiConverterOptionalString.INSTANCE.Lower(ticker),
                FfiConverterOptionalString.INSTANCE.Lower(documentUrl),
            ref _status)));
        /// <summary>
        /// A null result means no update is offered for this platform and version.
        /// </summary>
        public static UpdateOffer? UpdateOffer(string statusJson, string platform, string currentVersion) =>
                FfiConverterOptionalTypeUpdateOffer.INSTANCE.Lift(_UniffiHelpers.RustCall((ref UniffiRustCallStatus _status) =>
            _UniFFILib.uniffi_investor_core_fn_func_update_offer(
                FfiConverterString.INSTANCE.Lower(statusJson),
                FfiConverterString.INSTANCE.Lower(platform),
                FfiConverterString.INSTANCE.Lower(currentVersion),
            ref _status)));
    }
}
namespace Weldefen
{
    /// <summary>Provides application-specific behavior to supplement the default Application class.</summary>
    public partial class App : global::Microsoft.UI.Xaml.Application
    {
        public static MainWindow Window { get; private set; }
        public static Weldefen.Shell.TrayController Tray { get; private set; }

        /// <summary>Initializes the singleton instance of the Application class.</summary>
        public App()
        {
            InitializeComponent();
            // Crashes are appended with a round-trip timestamp. This assumes the data directory
            // already exists when the exception fires.
            this.UnhandledException += (_, e) =>
                System.IO.File.AppendAllText(
                    System.IO.Path.Combine(Core.AppConfig.DataDirectory, "crash.log"),
                    $"{System.DateTimeOffset.Now:O} {e.Exception}\n\n");
        }

        // 常駐インスタンス: 2 回目の起動はこれにリダイレクトして終わり、ウインドウだけ出す。
        protected override void OnLaunched(Microsoft.UI.Xaml.LaunchActivatedEventArgs args)
        {
            var key = Microsoft.Windows.AppLifecycle.AppInstance.FindOrRegisterForKey(Core.AppConfig.InstanceKey);
            // Only the first process to register the key stays alive. Any later launch hands its
            // activation arguments to that process and then leaves.
            if (!key.IsCurrent)
            {
                // The redirect is awaited synchronously so the first instance receives the
                // activation before this process exits.
                System.WindowsRuntimeSystemExtensions.AsTask(
                    key.RedirectActivationToAsync(Microsoft.Windows.AppLifecycle.AppInstance.GetCurrent()
                        .GetActivatedEventArgs())).Wait();
                // Exit happens before any window, tray icon or toast registration is created, so a
                // second instance leaves nothing behind.
                System.Environment.Exit(0);
                return;
            }

            // Redirected activations can arrive off the UI thread, so the window is reached
            // through its dispatcher. Window may still be null if an activation lands before
            // construction finishes.
            key.Activated += (_, _) => Window?.DispatcherQueue.TryEnqueue(() => Window?.BringForward());

            // This must run on the UI thread, because services capture that thread's dispatcher
            // queue.
            var services = new Shell.AppServices(Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread());
            // Toasts are registered before the window exists and are unregistered only when the
            // window closes.
            services.Toasts.Register();
            Window = new MainWindow(services);
            Tray = new Shell.TrayController(services, Window);
            Window.Tray = Tray;
            // Closing the window tears down toast registration and the tray icon.
            Window.Closed += (_, _) => { services.Toasts.Unregister(); Tray.Dispose(); };

            // A background start, such as at logon, does not activate the window.
            var background = System.Environment.GetCommandLineArgs()
                .Contains("--background");
            if (background)
            {
                // When no tray icon is visible, the window is still shown without focus so the app
                // stays reachable.
                if (!Tray.Visible)
                    Window.AppWindow.Show(activateWindow: false);
            }
            else
                Window.Activate();
            // Start runs only after the window has been shown or activated, in both the foreground
            // and background paths.
            Window.Start();
        }
    }
}
