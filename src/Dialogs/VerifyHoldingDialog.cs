/*
 * Shows a modal sheet that sends a holding for review, either as a CHESS HIN with the holder's
 * name and address or as an uploaded statement file. Present builds the controls, then loads the
 * company list, then wires every input to one Refresh routine that shows the fields for the chosen
 * method and enables Submit. Submit keeps the dialog open, checks the HIN format, and runs the
 * upload and mutation under a deferral. It then closes the dialog by hand and sets a flag. Once
 * ShowAsync returns, that flag decides whether a confirmation dialog follows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace Weldefen.Dialogs;

/// <summary>
/// The holding-verification sheet, which submits one of two mutations:
/// a CHESS HIN with holder name and registered address, or a broker/custodian
/// statement to upload. A company passed in is preselected.
/// </summary>
public static partial class VerifyHoldingDialog
{
    /// <summary>X + 10 digits, or a bare 9-11 digit registration number.</summary>
    [GeneratedRegex("^(X\\d{10}|\\d{9,11})$")]
    private static partial Regex HinPattern();

    /// <summary>
    /// Finishes when the verification dialog closes, and after the confirmation dialog too if a
    /// submission went through.
    /// </summary>
    public static async Task Present(MainWindow window, string? companyId)
    {
        var services = AppServices.Shared;
        var graphQL = services.GraphQL;

        var methodPicker = new RadioButtons
        {
            Header = "Method",
            Items =
            {
                "HIN on a CHESS statement",
                "Upload a statement",
            },
            SelectedIndex = 0,
        };
        var companyPicker = new ComboBox
        {
            Header = "Company",
            PlaceholderText = "Choose a company",
            HorizontalAlignment = HorizontalAlignment.Stretch,
        };
        companyPicker.DisplayMemberPath = nameof(Option.Label);

        var holder = new TextBox { Header = "Holder name", PlaceholderText = "As it appears on the statement" };
        // The HIN is typed freely; spaces and lower case are removed only when the text is read
        // through NormalisedHin.
        var hin = new TextBox { Header = "HIN", PlaceholderText = "X0012345678", FontFamily = Ui.Figures };
        var address = new TextBox { Header = "Registered address", PlaceholderText = "Street, suburb and postcode" };
        var hinFields = Ui.V(10, holder, hin, address);

        string? filePath = null;
        var fileLabel = Ui.Caption("A PDF or photo of a recent holding statement from your broker or custodian, up to 10 MB.");
        // The click action given here does nothing; the file picker is attached to Click further
        // down through PickFile.
        var chooseFile = Ui.Button("Choose file…", glyph: "\uE8E5", onClick: () => { });
        var fileFields = Ui.V(8, chooseFile, fileLabel);
        fileFields.Visibility = Visibility.Collapsed;

        var error = new InfoBar { Severity = InfoBarSeverity.Error, IsClosable = false };
        var progress = new ProgressRing { IsActive = false, Width = 20, Height = 20 };

        var content = Ui.V(
            12,
            Ui.Body("Weldefen never sees your balance - only that you hold shares. Verifying lets you post in the forum and vote at AGMs.", Ui.TextSecondary),
            methodPicker,
            companyPicker,
            hinFields,
            fileFields,
            error,
            progress);
        content.Width = 480;

        var dialog = new ContentDialog
        {
            XamlRoot = window.Content.XamlRoot,
            Title = "Verify a holding",
            Content = new ScrollViewer { Content = content },
            PrimaryButtonText = "Submit for review",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary,
            IsPrimaryButtonEnabled = false,
        };

        // Favourites first; a company passed in that isn't among them is fetched
        // and put at the top so it can still be chosen.
        var options = new List<Option>();
        // If either query throws, the list keeps whatever was added before the failure, possibly
        // nothing, and the dialog still opens with the error shown.
        try
        {
            var favourites = await graphQL.Query<GetFavouritedCompaniesData>();
            options.AddRange(favourites.FavouritedCompanies.Select(c => new Option(c)));
            if (companyId is not null && options.All(o => o.Id != companyId))
            {
                var locked = await graphQL.Query<GetCompanyData>(new { id = companyId });
                if (locked.Company is { } c)
                {
                    options.Insert(0, new Option(c));
                }
            }
        }
        catch (Exception ex)
        {
            error.Message = ErrorText.UserMessage(ex);
            error.IsOpen = true;
        }
        companyPicker.ItemsSource = options;
        // This stays null when no id was passed or the company wasn't loaded, so Submit remains
        // disabled until a company is chosen.
        companyPicker.SelectedItem = options.FirstOrDefault(o => o.Id == companyId);

        bool Hin() => methodPicker.SelectedIndex == 0;
        // For example, "x001 234 5678" becomes "X0012345678", which HinPattern accepts.
        string NormalisedHin() => hin.Text.Replace(" ", "").ToUpperInvariant();

        // Switches which field group is visible and decides whether Submit can be pressed. Every
        // input change calls it, and so does each change in submission state.
        void Refresh()
        {
            hinFields.Visibility = Hin() ? Visibility.Visible : Visibility.Collapsed;
            fileFields.Visibility = Hin() ? Visibility.Collapsed : Visibility.Visible;

            // While progress is active the button stays off, which stops a second submission
            // during one already running. Only a non-empty HIN is required here; its full format
            // is checked on submit. An address of "12 Main" is 7 characters after trimming and
            // keeps the button off.
            dialog.IsPrimaryButtonEnabled = !progress.IsActive
                && companyPicker.SelectedItem is not null
                && (Hin()
                    ? holder.Text.Trim().Length > 0 && NormalisedHin().Length > 0 && address.Text.Trim().Length >= 8
                    : filePath is not null);
        }

        methodPicker.SelectionChanged += (_, _) => Refresh();
        companyPicker.SelectionChanged += (_, _) => Refresh();
        foreach (var box in new[] { holder, hin, address })
        {
            box.TextChanged += (_, _) => Refresh();
        }

        // A desktop WinUI picker has to be bound to the window handle before it opens. Cancelling
        // returns early and keeps any file chosen before.
        async void PickFile(object _, RoutedEventArgs __)
        {
            var picker = new FileOpenPicker();
            InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(window));
            foreach (var ext in new[] { ".pdf", ".png", ".jpg", ".jpeg", ".heic" })
            {
                picker.FileTypeFilter.Add(ext);
            }
            var file = await picker.PickSingleFileAsync();
            if (file is null)
            {
                return;
            }
            filePath = file.Path;
            fileLabel.Text = file.Name;
            Refresh();
        }

        chooseFile.Click += PickFile;

        // Set only after a mutation succeeds, and read once ShowAsync has returned to decide on
        // the confirmation.
        var submitted = false;

        dialog.PrimaryButtonClick += async (_, e) =>
        {
            // Hold the dialog open while the submission runs; it is closed by hand
            // once the submission succeeds.
            e.Cancel = true;

            // Submit is enabled only while a company is selected, so the cast has a value here.
            var target = (Option)companyPicker.SelectedItem!;

            // A bad format stops here, before the deferral or any network call. The dialog stays
            // open with the error shown and focus on the HIN box.
            if (Hin() && !HinPattern().IsMatch(NormalisedHin()))
            {
                error.Message = "That HIN doesn't look right. It's the X followed by 10 digits on your CHESS statement.";
                error.IsOpen = true;
                hin.Focus(FocusState.Programmatic);
                return;
            }

            // Holds the button's click handling open until Complete runs in the finally block,
            // while the awaits below are in progress.
            var deferral = e.GetDeferral();
            error.IsOpen = false;
            progress.IsActive = true;
            Refresh();
            try
            {
                if (Hin())
                {
                    await graphQL.Mutate<SubmitHinChessVerificationData>(
                        new { input = new { companyId = target.Id, hin = NormalisedHin(), holderName = holder.Text.Trim(), registeredAddress = address.Text.Trim(), ticker = target.Ticker ?? "" } });
                }
                else
                {
                    // The file is uploaded first, and the mutation then carries the URL, name,
                    // type and size that the upload returned.
                    var upload = await services.Uploads.Upload(filePath!, "verification-statements");
                    await graphQL.Mutate<SubmitCustodialVerificationData>(
                        new { input = new { fileUrl = upload.Url, companyId = target.Id, fileName = upload.Filename, mimeType = upload.MimeType, fileSize = (int)upload.Size } });
                }
                // Picks up the new verification status without a relaunch. The submission is
                // recorded by now, so a failed refresh is no failure to report or send again.
                try { await services.Session.RefreshUser(); } catch (Exception) { }
                // The flag has to be set before Hide, because ShowAsync can return as soon as the
                // dialog closes.
                submitted = true;
                // Closing was cancelled above, so a successful submission closes the dialog only
                // through this call.
                dialog.Hide();
            }
            catch (Exception ex)
            {
                // HIN failures repeat the HIN, the ticker (or the company name when there is none)
                // and the address, so the user can check them. Upload failures show the upload's
                // own message where there is one.
                error.Message = Hin()
                    ? $"Weldefen couldn't record {NormalisedHin()} for {target.Ticker ?? target.Name} at “{address.Text.Trim()}”. {ErrorText.UserMessage(ex)} Check both against your latest CHESS statement, or upload a holding statement instead."
                    : (ex is BlobUpload.UploadException upload ? upload.Message : ErrorText.UserMessage(ex)) + " Try a PDF or a clear photo of the statement.";
                error.IsOpen = true;
            }
            finally
            {
                // Runs after success and after failure, turning the spinner off and letting
                // Refresh decide again whether Submit is enabled.
                progress.IsActive = false;
                Refresh();
                deferral.Complete();
            }
        };

        Refresh();
        await dialog.ShowAsync();

        // The confirmation title uses the ticker of the company selected at submission, or
        // "Holding" when that company has no ticker.
        if (submitted)
        {
            await new ContentDialog
            {
                XamlRoot = window.Content.XamlRoot,
                Title = $"{((Option)companyPicker.SelectedItem).Ticker ?? "Holding"} submitted for review",
                Content = Ui.Body("Weldefen's team checks it against the register, usually within a business day. You'll get a notification with the outcome, and once it's verified you can post and vote."),
                CloseButtonText = "Done",
                DefaultButton = ContentDialogButton.Close,
            }.ShowAsync();
        }
    }

    /// <summary>
    /// Wraps a company row for the combo box. Label is the display text used through
    /// DisplayMemberPath and through ToString.
    /// </summary>
    private sealed class Option(FlowCompanyRow company)
    {
        public string Id { get; } = company.Id;
        public string Name { get; } = company.Name;
        public string? Ticker { get; } = company.TickerCode;
        public string Label => $"{Name} ({Formatters.Listing(company.ExchangeCode, Ticker ?? "")})";
        public override string ToString() => Label;
    }
}
