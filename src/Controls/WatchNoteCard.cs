/*
 * Builds a host whose content swaps between a one-line summary of the user's private note on a
 * company and an inline editor. Both views read the note from the session's alert preference.
 * After a save the session is refreshed, and then the summary is rebuilt. Saving sends the trimmed
 * text through a GraphQL mutation. A failure keeps the editor open, shows an error line and
 * re-enables Save. Cancel, Escape and a successful save all return to the summary by calling
 * RenderContent.
 */
using System;
using System.Linq;
using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Weldefen.Controls;

/// <summary>
/// A row showing the user's private note on a company; activating it opens an
/// inline editor that saves the note to the user's alert preference.
/// </summary>
public static class WatchNoteCard {
    /// <summary>
    /// Serves as the TextBox limit and as the counter's denominator, for example 37/140.
    /// </summary>
    public const int MaxLength = 140;

    public static UIElement Build(AppServices services, string companyId, string companyName) {
        var host = new ContentControl { HorizontalContentAlignment = HorizontalAlignment.Stretch };
        // A missing preference or a missing note reads as empty, and empty selects the add-note
        // prompt.
        string LoadWatchNote() => services.Session.AlertPreference(companyId)?.WatchNote ?? "";

        // Rebuilds the summary each time it runs, so the summary shows the note the session
        // currently holds.
        void RenderContent() {
            string note = LoadWatchNote();
            var words = note.Length == 0
                ? Ui.Body("Add a private note (only you see this)", Ui.TextSecondary)
                : Ui.Body(note, null);
            words.TextTrimming = TextTrimming.CharacterEllipsis;
            var row = Ui.Row("Auto,*,Auto", 8,
                Ui.Icon(note.Length == 0 ? "\uE710" : "\uE72E", 12, Ui.TextSecondary),
                words,
                note.Length == 0 ? null : Ui.Text("Edit", 13, null, Ui.AccentInk));
            foreach (var child in row.Children.OfType<FrameworkElement>())
                child.VerticalAlignment = VerticalAlignment.Center;
            // The accessible name carries the whole note, so screen readers hear the text even
            // when the summary trims it with an ellipsis.
            var button = Ui.RowButton(row,
                () => OpenEditor(),
                note.Length == 0 ? $"Add a private note on {companyName}, only you see it" : $"Your private note: {note}. Edit");
            button.Padding = new Thickness(4, 4, 4, 4);
            host.Content = button;
        }

        void OpenEditor() {
            TextBlock count = Ui.Caption("");
            // Each open builds a new box from the stored note, so unsaved text from a cancelled
            // edit is not kept.
            var box = new TextBox { Text = LoadWatchNote(), MaxLength = MaxLength, PlaceholderText = "e.g. the dividend, a mine restart, the new CEO" };
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(box, $"Your private note on {companyName}");
            void UpdateCounter() => count.Text = $"{box.Text.Length}/{MaxLength} · Only you see this";
            UpdateCounter();
            box.TextChanged += (_, _) => UpdateCounter();
            var failure = Ui.Caption("", Ui.Brush("SystemFillColorCriticalBrush"), true);
            failure.Visibility = Visibility.Collapsed;
            // The click handler is attached later because SaveNoteAsync refers to this button.
            var save = Ui.Button("Save", () => { }, true);
            async Task SaveNoteAsync() {
                // Stays disabled during the request, which also keeps Enter from starting a second
                // save.
                save.IsEnabled = false;
                try {
                    await services.GraphQL.Mutate<SetCompanyAlertPreferenceData>(
                        new { input = new { companyId, watchNote = box.Text.Trim() } });
                    // The refresh runs first so that LoadWatchNote returns the new note when
                    // RenderContent rebuilds.
                    await services.Session.RefreshUser();
                    RenderContent();
                } catch (Exception ex) {
                    failure.Text = "Couldn't save your note. " + ErrorText.UserMessage(ex);
                    failure.Visibility = Visibility.Visible;
                    save.IsEnabled = true;
                }
            }
            // The task is discarded; SaveNoteAsync reports failures itself through the caption.
            save.Click += (_, _) => { _ = SaveNoteAsync(); };
            // Return saves; Escape is Cancel's keyboard equivalent.
            box.KeyDown += (_, e) => {
                if (e.Key == Windows.System.VirtualKey.Enter && save.IsEnabled) {
                    e.Handled = true; _ = SaveNoteAsync();
                    return;
                }
                if (e.Key != Windows.System.VirtualKey.Escape) return;
                e.Handled = true; RenderContent();
            };
            // Focus waits for Loaded because the box is not in the visual tree when it is created.
            box.Loaded += (_, _) => box.Focus(FocusState.Programmatic);
            host.Content = Ui.Card(Ui.V(8,
                box,
                Ui.Row("*,Auto,Auto", 8, count, Ui.Button("Cancel", () => RenderContent(), false), save),
                failure), 12);
        }

        // The card starts in the summary view.
        RenderContent();
        return host;
    }
}
