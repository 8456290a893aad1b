/*
 * Runs first-run onboarding in a single ContentDialog whose text, content and buttons
 * ConfigureStep rebuilds from the step counter. The primary button keeps the dialog open, does the
 * current step's server work under a deferral, and only then advances. Skip jumps to the last step
 * and Back steps down. In the companies step, candidates come from editor's picks or a debounced
 * search. Checkbox state lives in selected and is reconciled with the server's follows through
 * toggle mutations tracked in current. The session user is refreshed after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.Shell;
using Microsoft.UI.Xaml.Controls;
using static Weldefen.Controls.Ui;

namespace Weldefen.Dialogs;

/// <summary>
/// The four-step first-run onboarding:
/// welcome -> name -> first companies -> notifications.
/// </summary>
public static class OnboardingDialog
{
    public static async Task Present(MainWindow window)
    {
        var services = AppServices.Shared;
        var graphQL = services.GraphQL;
        // Runs from 1 to 4, and every handler below reads it through ConfigureStep.
        int step = 1;

        // The default is the provider's name — but only when it is a real name,
        // not the email address or its local part.
        var name = new TextBox
        {
            PlaceholderText = "Your name",
            Width = 320,
            HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Left,
            Text = ChosenName(services.Session.User?.DisplayName, services.Session.User?.Email),
        };
        var query = new TextBox { PlaceholderText = "Search by name or ASX code", Width = 280, HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Left };
        // Starts as what the session already follows, and the checkboxes add and remove ids from
        // it.
        var selected = new HashSet<string>(services.Session.FollowedIds);
        // What the server follows, kept in step with each toggle that succeeds, so a save that
        // failed partway and is tried again doesn't flip back the companies it already toggled.
        var current = services.Session.FollowedIds.ToHashSet();
        var list = new StackPanel { Spacing = 2 };
        var count = Caption("");
        var error = new InfoBar { Severity = InfoBarSeverity.Error, IsClosable = false };
        var stepLabel = Caption("");
        var heading = SerifTitle("");
        var lead = Body("", TextSecondary);
        var content = new ContentControl { HorizontalContentAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Stretch };
        var body = V(12, stepLabel, heading, lead, content, error);
        body.Width = 500;
        body.MinHeight = 360;
        var dialog = new ContentDialog { XamlRoot = window.Content.XamlRoot, Content = body, DefaultButton = ContentDialogButton.Primary };
        // The list never shows everything — 12 editor's picks on open, fresh
        // search results while typing.
        var candidates = new List<FlowCompanyRow>();
        // The real click work is attached further down, once RenderList exists.
        var selectTop = Button("Select top 3", () => { }, false);

        IEnumerable<string> TopCandidateIds()
        {
            // Works all-or-nothing: with 1 selected, needed is 2, and ids are offered only if at
            // least 2 unselected candidates exist. While the search box has text, nothing is
            // offered, so this works only on the picks list.
            int needed = 3 - selected.Count;
            if (needed <= 0 || query.Text.Trim().Length > 0) return Array.Empty<string>();
            var ids = candidates.Select(c => c.Id).Where(id => !selected.Contains(id)).Take(needed).ToList();
            return ids.Count == needed ? ids : Array.Empty<string>();
        }

        void UpdateSelectTop()
        {
            var ids = TopCandidateIds().ToList();
            selectTop.Visibility = ids.Count > 0 ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
            // For example, with 1 selected and 2 ids offered, the label reads "Select top 2 more".
            selectTop.Content = selected.Count == 0 ? "Select top 3" : $"Select top {ids.Count} more";
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(selectTop, (string)selectTop.Content);
        }

        void RenderList()
        {
            list.Children.Clear();
            foreach (var c in candidates)
            {
                // Copied into a local so that each checkbox handler adds or removes its own
                // company.
                var id = c.Id;
                var cb = new CheckBox
                {
                    Content = CompanyRows.Identity(c),
                    IsChecked = selected.Contains(id),
                    HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Stretch,
                };
                Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(
                    cb, string.Join(", ", new[] { c.Name, c.TickerCode }.Where(s => !string.IsNullOrEmpty(s))));
                // The handlers update the count and the select-top button but don't rebuild the
                // list.
                cb.Checked += (_, _) => { selected.Add(id); count.Text = $"{selected.Count} selected"; UpdateSelectTop(); };
                cb.Unchecked += (_, _) => { selected.Remove(id); count.Text = $"{selected.Count} selected"; UpdateSelectTop(); };
                list.Children.Add(cb);
            }
            // This message also shows when editor's picks come back empty.
            if (candidates.Count == 0) list.Children.Add(Caption("No companies match that search."));
            count.Text = $"{selected.Count} selected";
            UpdateSelectTop();
        }

        // The list is rebuilt so the newly added companies show as checked.
        selectTop.Click += (_, _) => { foreach (var id in TopCandidateIds()) selected.Add(id); RenderList(); };

        async Task LoadCandidates(string text)
        {
            try
            {
                // Empty text loads 12 editor's picks; anything else runs a search capped at 18
                // results.
                var found = text.Length == 0
                    ? (await graphQL.Query<GetEditorsPicksData>(new { limit = 12 })).EditorsPicks
                    : await CompanyRows.Search(graphQL, text, 18);
                // A slower load for earlier text must not replace the list for what the box says now.
                if (text != query.Text.Trim()) return;
                candidates = found;
                RenderList();
            }
            catch (Exception ex)
            {
                // On failure the previous candidates stay on screen.
                error.Message = ErrorText.UserMessage(ex);
                error.IsOpen = true;
            }
        }

        void ConfigureStep()
        {
            error.IsOpen = false;
            stepLabel.Text = $"Step {step} of 4 · {step switch { 1 => "Welcome", 2 => "Your name", 3 => "Companies", _ => "Notifications" }}";
            (heading.Text, lead.Text) = step switch
            {
                1 => ("Welcome to Weldefen",
                      "Every ASX announcement from the companies you invest in, on the price chart where it moved the market - and a direct line to their investor relations teams."),
                2 => ("What should IR teams call you?",
                      "Your name shows on messages you send and on forum posts. Your email stays private."),
                3 => ("Which companies do you invest in?",
                      "You'll see their announcements first, and can message their IR teams. Change this any time."),
                _ => ("Hear the moment it matters",
                      "Price-sensitive announcements, AGMs and replies from IR teams for the companies you follow arrive as Windows notifications while Weldefen is running. Choose exactly which in Settings."),
            };
            // Steps 1 and 4 show no extra content.
            content.Content = step switch
            {
                2 => name,
                3 => V(8, Row("*,Auto,Auto", 8, query, selectTop, count), new ScrollViewer { Content = list, MaxHeight = 300 }),
                _ => null,
            };
            dialog.PrimaryButtonText = step == 4 ? "Start using Weldefen" : "Continue";
            // An empty string hides that button, so Skip appears only on step 3 and Back only
            // after step 1.
            dialog.SecondaryButtonText = step == 3 ? "Skip for now" : "";
            dialog.CloseButtonText = step > 1 ? "Back" : "";
            // Step 2 can't continue until the name has non-blank text.
            dialog.IsPrimaryButtonEnabled = step != 2 || name.Text.Trim().Length > 0;
        }

        // Runs on every step, but ConfigureStep recomputes the enabled state whenever the step
        // changes.
        name.TextChanged += (_, _) => dialog.IsPrimaryButtonEnabled = name.Text.Trim().Length > 0;
        CancellationTokenSource? debounce = null;
        query.TextChanged += async (_, _) =>
        {
            // Each keystroke cancels the earlier wait, so only text left unchanged for 250 ms is
            // searched.
            debounce?.Cancel();
            var cts = debounce = new CancellationTokenSource();
            try { await Task.Delay(250, cts.Token); await LoadCandidates(query.Text.Trim()); } catch (TaskCanceledException) { }
        };

        bool done = false;
        dialog.PrimaryButtonClick += async (_, e) =>
        {
            // Cancelling keeps the dialog open after each step. Only step 4 closes it, by calling
            // Hide. The deferral makes the dialog wait for the async work.
            e.Cancel = true;
            var deferral = e.GetDeferral();
            try
            {
                switch (step)
                {
                    case 2:
                        await graphQL.Mutate<UpdateUserData>(new { input = new { displayName = name.Text.Trim() } });
                        // The picks are loaded before step 3 appears. If the search box still
                        // holds text from an earlier visit, the result is discarded by the
                        // staleness check.
                        await LoadCandidates("");
                        break;
                    case 3:
                        await SaveSelection();
                        break;
                    case 4:
                        await graphQL.Mutate<UpdateUserData>(new { input = new { onboardingCompleted = true } });
                        await services.Session.RefreshUser();
                        done = true;
                        dialog.Hide();
                        return;
                }
                // Step 1 has no server work. When a call throws, this line is skipped, so the step
                // stays put and the error is shown.
                step++;
                ConfigureStep();
            }
            catch (Exception ex)
            {
                error.Message = ErrorText.UserMessage(ex);
                error.IsOpen = true;
            }
            finally { deferral.Complete(); }
        };
        // Skip jumps to step 4 without saving the company selection.
        dialog.SecondaryButtonClick += (_, e) => { e.Cancel = true; step = 4; ConfigureStep(); };
        // Back cancels the close and moves down one step. On step 1 the button is hidden.
        dialog.CloseButtonClick += (_, e) => { if (step > 1) { e.Cancel = true; step--; ConfigureStep(); } };

        async Task SaveSelection()
        {
            // ToggleFavourite is sent only for ids that differ, first the additions and then the
            // removals. For example, with current {A,B} and selected {B,C}, it toggles C, then A.
            // Updating current after each success means a retry sends only the toggles still
            // outstanding.
            foreach (var id in selected.Where(id => !current.Contains(id)).ToList())
            {
                await graphQL.Mutate<ToggleFavouriteData>(new { companyId = id });
                current.Add(id);
            }
            foreach (var id in current.Where(id => !selected.Contains(id)).ToList())
            {
                await graphQL.Mutate<ToggleFavouriteData>(new { companyId = id });
                current.Remove(id);
            }
            await services.Session.RefreshUser();
        }

        ConfigureStep();
        await dialog.ShowAsync();
        // Unless step 4 finished and refreshed already, a refresh still runs so that a name or
        // follows saved by earlier steps reach the session.
        if (!done) await services.Session.RefreshUser();
    }

    /// <summary>Valid only when it is a name in its own right — see the call site.</summary>
    private static string ChosenName(string? displayName, string? email)
        => !string.IsNullOrEmpty(displayName)
           && displayName != email
           && displayName != email?.Split('@')[0]
            ? displayName
            : "";
}
