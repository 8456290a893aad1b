/*
 * Runs a passwordless sign-in as one dialog with two panes: an email address, then a six-digit
 * code sent to that address. The local functions share the flags declared below. Busy re-enables
 * or disables Primary after every edit and request. SendCode asks for a code and switches to the
 * code pane, and Verify signs in and hides the dialog. Once ShowAsync returns, the queued
 * after-sign-in action is taken off the navigator and either runs or gives way to onboarding.
 */
using System.Text.RegularExpressions;
using Windows.System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Shell;

namespace Weldefen.Dialogs;

/// <summary>
/// Weldefen sign-in in a 580px-wide card. Two panes, shown one at a time: email, then the 6-digit code emailed to that address - no password.
/// Primary advances; Secondary either offers a fresh code (on the code pane) or abandons sign-in (on the email pane). After a successful
/// sign-in by a user who is not yet onboarded, the onboarding sheet follows this dialog.
/// </summary>
public static class SignInDialog
{
    public static async Task Present(MainWindow window)
    {
        var services = AppServices.Shared;
        var nav = window.Nav;

        var email = new TextBox { Header = "Email", PlaceholderText = "you@example.com", InputScope = new InputScope { Names = { new InputScopeName(InputScopeNameValue.EmailSmtpAddress) } } };
        var code = new TextBox { Header = "6-digit code", MaxLength = 6, PlaceholderText = "123456", FontFamily = Ui.Figures, FontSize = 20, CharacterSpacing = 300, Width = 200, HorizontalAlignment = HorizontalAlignment.Left };
        var error = new InfoBar { Severity = InfoBarSeverity.Error, IsClosable = false, IsOpen = false };
        var note = Ui.Caption("We'll email you a 6-digit code. No password needed.");
        var sentTo = Ui.Caption("");
        var changeEmail = Ui.Link("Use a different email", () => { });
        var progress = new ProgressRing { IsActive = false, Width = 16, Height = 16 };

        var emailStep = Ui.V(12,
            Ui.Body("Follow companies, message IR teams and vote at AGMs.", Ui.TextSecondary),
            email, note);
        var codeStep = Ui.V(12,
            Ui.Caption("Step 2 of 2"),
            Ui.Body("It's in an email from Weldefen with the subject “123456 is your Weldefen sign-in code”.", Ui.TextSecondary),
            code,
            Ui.H(6, Ui.Caption("Sent to"), sentTo, Ui.Caption("·"), changeEmail));
        codeStep.Visibility = Visibility.Collapsed;
        var content = Ui.V(12, emailStep, codeStep, error, progress);
        content.Width = 580;

        var dialog = new ContentDialog
        {
            XamlRoot = window.Content.XamlRoot,
            Title = "Sign in to Weldefen",
            Content = content,
            PrimaryButtonText = "Email me a code",
            SecondaryButtonText = "Browse without an account",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary,
        };
        // Raised so the 580-wide content can fit inside the dialog's maximum width.
        dialog.Resources["ContentDialogMaxWidth"] = 680d;

        // onCode records the visible pane; working blocks a second request while one is running;
        // signedIn is the only record of success, because a Hide() from code returns the same
        // result as Cancel.
        bool onCode = false, working = false, signedIn = false;
        int triesLeft = 5;
        // Only resends check this value, so the first send is never held back; each successful
        // send sets it 30 seconds ahead.
        DateTimeOffset resendAt = default;

        void Fail(string message) { error.Message = message; error.IsOpen = true; }

        void Busy(bool on)
        {
            working = on;
            progress.IsActive = on;
            // Primary needs a valid email on the first pane, and on the code pane six digits with
            // tries remaining; it stays off while a request is running.
            dialog.IsPrimaryButtonEnabled = !on && (onCode ? code.Text.Length == 6 && triesLeft > 0 : IsEmail(email.Text.Trim()));
        }

        void ShowCodePane(bool show)
        {
            onCode = show;
            emailStep.Visibility = show ? Visibility.Collapsed : Visibility.Visible;
            codeStep.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            dialog.Title = show ? "Enter the code we emailed you" : "Sign in to Weldefen";
            dialog.PrimaryButtonText = show ? "Sign in" : "Email me a code";
            dialog.SecondaryButtonText = show ? "Resend code" : "Browse without an account";
            Busy(false);
            (show ? code : email).Focus(FocusState.Programmatic);
        }

        async Task SendCode(bool resending)
        {
            // The address is trimmed and lower-cased before sending and is then written back into
            // the box. Verify therefore signs in with the same string the code was sent to.
            var address = email.Text.Trim().ToLowerInvariant();
            if (!IsEmail(address) || working) return;
            if (resending && DateTimeOffset.UtcNow < resendAt)
            {
                // The seconds are truncated: with 12.7 seconds left the message says 12.
                Fail($"You can resend in {(int)(resendAt - DateTimeOffset.UtcNow).TotalSeconds} seconds."); return;
            }
            Busy(true);
            try
            {
                // A 429 reply shows the server's own message, ending in exactly one period; any
                // other failure shows an offline notice or a general message.
                await services.Session.RequestCode(address);
                email.Text = address; sentTo.Text = address; error.IsOpen = false;
                // Every new code restores five tries and restarts the 30-second resend wait.
                code.Text = ""; triesLeft = 5; resendAt = DateTimeOffset.UtcNow.AddSeconds(30);
                ShowCodePane(true);
            }
            catch (ApiException ex) when (ex.Status == 429) { Fail(ex.Message.TrimEnd('.') + "."); }
            catch (Exception ex) { Fail(ErrorText.IsOffline(ex) ? "You're offline. Connect to the internet and try again." : ErrorText.UserMessage(ex)); }
            finally { Busy(false); }
        }

        async Task Verify()
        {
            // Guards against Enter, a button click and auto-submit all firing for the same code.
            if (code.Text.Length != 6 || working || triesLeft <= 0) return;
            Busy(true);
            try
            {
                await services.Session.SignIn(email.Text, code.Text);
                signedIn = true;
                // Hiding ends ShowAsync; signedIn is what tells the code after it that this was a
                // success.
                dialog.Hide();
            }
            catch (ApiException ex) when (ex.Status == 401)
            {
                // Clearing the box raises TextChanged, which calls Busy again. Once triesLeft
                // reaches 0, Primary stays off until SendCode restores the tries.
                triesLeft--; code.Text = "";
                Fail(triesLeft <= 0
                    ? "That code can't be used any more. Send a new code to try again."
                    : $"That code doesn't match. Check the latest email from Weldefen - codes expire after 10 minutes. {triesLeft} {(triesLeft == 1 ? "try" : "tries")} left.");
            }
            catch (Exception ex) { Fail(ErrorText.IsOffline(ex) ? "You're offline. Connect to the internet and try again." : ErrorText.UserMessage(ex)); }
            finally { Busy(false); }
        }

        email.TextChanged += (_, _) => Busy(false);
        email.KeyDown += (_, e) => { if (e.Key == VirtualKey.Enter) { e.Handled = true; _ = SendCode(false); } };
        // Rejects any edit, typed or pasted, whose result contains a non-digit.
        code.BeforeTextChanging += (s, e) => e.Cancel = e.NewText.Any(c => !char.IsDigit(c));
        // Six digits submit at once, with no button press needed.
        code.TextChanged += (_, _) => { Busy(false); if (code.Text.Length == 6) _ = Verify(); };
        changeEmail.Click += (_, _) => { code.Text = ""; error.IsOpen = false; ShowCodePane(false); };

        // Cancelling keeps the dialog open; SendCode and Verify decide whether to move to the code
        // pane or close.
        dialog.PrimaryButtonClick += (s, e) => { e.Cancel = true; if (!onCode) _ = SendCode(false); else _ = Verify(); };
        // On the email pane nothing is cancelled, so "Browse without an account" closes the dialog
        // with signedIn false.
        dialog.SecondaryButtonClick += (s, e) => { if (onCode) { e.Cancel = true; _ = SendCode(true); } };
        dialog.Opened += (_, _) => { Busy(false); email.Focus(FocusState.Programmatic); };

        await dialog.ShowAsync();
        var after = nav.AfterSignIn;
        // The queued action is cleared whether or not sign-in succeeded, so it never outlives this
        // dialog.
        nav.AfterSignIn = null;
        if (!signedIn) return;
        // A user who is not onboarded goes to onboarding, and the queued action is dropped rather
        // than run afterwards.
        if (services.Session.User?.IsOnboarded == false) await OnboardingDialog.Present(window);
        else after?.Invoke();
    }

    internal static bool IsEmail(string s) => Regex.IsMatch(s, @"^[^\s@]+@[^\s@.]+(\.[^\s@.]+)*\.[A-Za-z]{2,}$");  // an '@' and a dotted domain, without being pedantic
}
