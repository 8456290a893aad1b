using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.Shell;
using Weldefen.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using CalendarCompany = Weldefen.Core.Api.GetCompanyCalendarData.CompanyData;

namespace Weldefen.Dialogs;

/// <summary>
/// The new message dialog: a message to a company's investor relations team, optionally about a
/// chosen topic. Some topics are answered in the dialog instead of being sent.
/// </summary>
public static class NewMessageDialog
{
    /// <param name="companyId">A company to preselect, or null.</param>
    /// <returns>The conversation to open, or null if nothing was sent.</returns>
    public static async Task<string?> Present(MainWindow window, string? companyId)
    {
        var services = AppServices.Shared;
        var graphQL = services.GraphQL;

        // The To box searches companies as it's typed; the companies the reader follows are
        // offered when it's empty.
        var to = new AutoSuggestBox
        {
            Header = "To",
            PlaceholderText = "Search companies",
            QueryIcon = new SymbolIcon(Symbol.Find),
            DisplayMemberPath = "Label",
            TextMemberPath = "Label",
            HorizontalAlignment = HorizontalAlignment.Stretch,
        };
        Option? chosen = null;

        // The companies the reader follows, which are shown when the box is empty so the common
        // case (messaging a company being followed) needs no typing at all.
        var followed = new List<Option>();

        var subject = new TextBox { Header = "Subject", PlaceholderText = "Optional", MaxLength = 200 };
        var message = new TextBox
        {
            Header = "Message",
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MinHeight = 140,
            MaxHeight = 280,
            MaxLength = 10000,
        };
        var hint = Ui.Caption("Don't include account numbers or HIN details.");

        // Example messages for the chosen company. Hidden once something is typed.
        var examples = new StackPanel { Spacing = 2, Visibility = Visibility.Collapsed };

        message.TextChanged += (_, _) =>
        {
            // 10000 matches the box's MaxLength; the count appears below 500 left, so 9600 typed
            // shows "400 characters left."
            var remaining = 10000 - message.Text.Length;
            hint.Text = "Don't include account numbers or HIN details." +
                        (remaining < 500 ? $" {remaining:N0} characters left." : "");
            // Examples are hidden once the reader writes; clearing the text doesn't bring them
            // back until a company is chosen again.
            if (message.Text.Length > 0) { examples.Visibility = Visibility.Collapsed; }
        };

        // An optional attachment, uploaded as soon as it's picked.
        var attachmentLabel = Ui.Caption("No attachment");
        BlobUpload.Uploaded? attachment = null;
        var remove = Ui.Link("Remove", () => { });
        remove.Visibility = Visibility.Collapsed;
        var attach = Ui.Button("Attach file…", () => { }, false, "\uE723");

        var error = new InfoBar { Severity = InfoBarSeverity.Error, IsClosable = false };
        var progress = new ProgressRing { IsActive = false, Width = 16, Height = 16 };

        // Where a question goes. Some topics are answered in the dialog (the share registry, the
        // company's dates) rather than sent.
        var topics = new RadioButtons
        {
            Header = "What’s it about?",
            MaxColumns = 2,
            Visibility = Visibility.Collapsed,
        };
        var topicAnswer = new ContentControl
        {
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Visibility = Visibility.Collapsed,
        };
        var readerNote = new InfoBar { IsClosable = false, IsOpen = false };
        var chooseTopic = Ui.Caption("Choose a topic");
        chooseTopic.Visibility = Visibility.Collapsed;

        CompanyShareRegistryData.ShareRegistry? registry = null;
        var registryState = "loading";

        var attachRow = Ui.H(8, attach, attachmentLabel, remove, progress);
        var lead = Ui.Body("Weldefen sends your message on to the company, and any reply appears in your Inbox.",
                           Ui.TextSecondary);
        var content = Ui.V(12, lead, to, topics, topicAnswer, readerNote, subject, message, hint, examples,
                           attachRow, chooseTopic, error);
        content.Width = 500;

        var topicLoad = new CancellationTokenSource();

        var dialog = new ContentDialog
        {
            XamlRoot = window.Content.XamlRoot,
            Title = "New message",
            Content = content,
            PrimaryButtonText = "Send",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary,
            IsPrimaryButtonEnabled = false,
        };

        string? toHint = null;
        CancellationTokenSource? searching = null;

        void RenderExamples(string? companyName)
        {
            examples.Children.Clear();
            if (companyName == null || message.Text.Length > 0) {
                examples.Visibility = Visibility.Collapsed;
                return;
            }
            examples.Children.Add(Ui.Caption("For example"));
            // Only the first two examples are offered.
            foreach (var text in MessageExamples(companyName).Take(2)) {
                examples.Children.Add(Ui.Link(text, () =>
                {
                    message.Text = text;
                    message.Focus(FocusState.Programmatic);
                    // Putting the caret after the inserted text lets the reader continue typing
                    // from the example.
                    message.SelectionStart = text.Length;
                }));
            }
            examples.Visibility = Visibility.Visible;
        }

        bool TopicsAvailable() => services.Session.Features.MessageTopics && chosen != null;
        // The selected index maps straight into MessageTopics.All, which relies on the radio
        // buttons having been added in that same order, one per topic.
        MessageTopic? SelectedTopic() => topics.SelectedIndex < 0 ? null : MessageTopics.All[topics.SelectedIndex];

        // Sending is offered only once a topic that writes to the company is chosen.
        bool Ready() => !TopicsAvailable() ||
                        SelectedTopic() is { } t && MessageTopics.WritesToCompany(t);

        void RevalidateActions()
        {
            // Sending also waits for a company, a message that isn't only whitespace, and no
            // upload or send in progress.
            dialog.IsPrimaryButtonEnabled = chosen != null && Ready() &&
                                            message.Text.Trim().Length > 0 && !progress.IsActive;
        }

        string CompanyName() => chosen?.Name ?? "the company";

        // Which topics apply, and the answer shown for the chosen one.
        void RenderTopic()
        {
            var topical = TopicsAvailable();
            topics.Visibility = topical ? Visibility.Visible : Visibility.Collapsed;
            chooseTopic.Visibility = topical && SelectedTopic() == null
                ? Visibility.Visible : Visibility.Collapsed;
            // The message fields only once the topic is one that's sent.
            foreach (var element in new FrameworkElement[] { subject, message, hint, attachRow })
            {
                // The message fields are hidden for topics answered in place, so nothing is typed
                // that can't be sent.
                element.Visibility = Ready() ? Visibility.Visible : Visibility.Collapsed;
            }
            lead.Visibility = topical ? Visibility.Collapsed : Visibility.Visible;
            readerNote.Visibility = topical && Ready() ? Visibility.Visible : Visibility.Collapsed;

            var name = CompanyName();
            // The radio buttons are created once; later calls only relabel them, because label and
            // detail depend on the company name and the registry name.
            if (topical && topics.Items.Count == 0) {
                foreach (var _ in MessageTopics.All) { topics.Items.Add(new RadioButton()); }
            }
            for (var i = 0; topical && i < topics.Items.Count; i++) {
                var topic = MessageTopics.All[i];
                var radio = (RadioButton)topics.Items[i];
                radio.Content = Ui.Body(MessageTopics.Label(topic, name), wrap: true);
                ToolTipService.SetToolTip(radio, MessageTopics.Detail(topic, name, registry?.Name));
                AutomationProperties.SetName(radio, MessageTopics.Label(topic, name));
                AutomationProperties.SetHelpText(radio, MessageTopics.Detail(topic, name, registry?.Name));
            }
            topicAnswer.Visibility = topical && SelectedTopic() is MessageTopic.Register or MessageTopic.Dates
                ? Visibility.Visible : Visibility.Collapsed;

            if (SelectedTopic() == MessageTopic.Register) {
                topicAnswer.Content = RegistryAnswer(name, registry, registryState);
            }

            RevalidateActions();
        }

        // Who keeps the register is asked for as soon as a company is chosen - not once the reader
        // has selected Register, because the topics' details name it as well.
        async Task LoadRegistry()
        {
            // Each company choice cancels the previous registry request and takes a new token; the
            // check after the await drops a slower earlier reply so it can't overwrite the
            // registry of the company now chosen.
            topicLoad.Cancel();
            var cts = topicLoad = new CancellationTokenSource();
            // Clearing the selection means a topic picked for the previous company never carries
            // over to the next one.
            topics.SelectedIndex = -1;
            registry = null;
            registryState = "loading";
            readerNote.IsOpen = false;
            RenderTopic();

            // The note and the query are skipped when topics are off or no company is chosen, but
            // the reset above still runs so stale state is cleared.
            if (!TopicsAvailable() || chosen is not { } option) { return; }

            var companyId = option.Id;
            var name = CompanyName();
            readerNote.Severity = InfoBarSeverity.Informational;
            readerNote.Title = "";
            readerNote.Message = $"Anything {name}'s IR team tells you will be something " +
                                 $"{name} has already made public.";
            readerNote.IsOpen = true;
            try {
                var data = await graphQL.Query<CompanyShareRegistryData>(new { companyId }, cts.Token);
                registry = data?.CompanyShareRegistry;
                registryState = "done";
            } catch (OperationCanceledException) {
                return;
            } catch (Exception) {
                registryState = "failed";
            }
            // The query may finish without throwing after being cancelled, so the token is checked
            // again before rendering.
            if (cts.IsCancellationRequested) { return; }
            RenderTopic();
        }

        StackPanel DateActions(string id, string name) =>
            Ui.H(14,
                Ui.Button("All dates", () =>
                {
                    dialog.Hide();
                    window.Nav.OpenCompany(id, CompanyTab.Overview);
                }, false),
                Ui.Link($"Write to {name} instead", () =>
                {
                    // Selecting the Company topic fires SelectionChanged, which re-renders and
                    // brings back the message fields.
                    topics.SelectedIndex = Array.IndexOf(MessageTopics.All, MessageTopic.Company);
                }));

        async Task LoadDates()
        {
            if (chosen is not { } option) { return; }
            var name = CompanyName();
            topicAnswer.Content = Ui.Card(Ui.V(8, Ui.Skeleton(240), Ui.Skeleton(190)));
            FrameworkElement answer;
            try {
                // No cancellation token is passed, so an earlier dates load can still finish; the
                // check below decides whether its result is shown.
                var data = await graphQL.Query<GetCompanyCalendarData>(new { id = option.Id });
                var actions = data?.Company?.CalendarEvents
                           ?? new List<CalendarCompany.CorporateAction>();
                var today = DateTime.Today;
                // Each event is dated by its first present date, AGM first and plain date last;
                // events without a parseable date or dated before today are dropped, and the next
                // four by date are kept.
                var upcoming = actions
                    .Select(e => (Label: e.Label, When: QuestionAnswers.Parse(
                             e.AgmDate ?? e.ExDate ?? e.PayDate ?? e.RecordDate ?? e.Date)))
                    .Where(e => e.When.HasValue && e.When.Value.Date >= today)
                    .OrderBy(e => e.When).Take(4).ToList();
                var rows = upcoming
                    .Select(e => (UIElement)Ui.Row("Auto,*,Auto", 8,
                        Ui.Icon("\uE787", 14, Ui.TextTertiary),
                        Ui.Body(e.Label, wrap: true),
                        Ui.Caption(QuestionAnswers.ShortDate(e.When!.Value, DateTime.Now))))
                    .ToArray();

                answer = Ui.V(8,
                    Ui.Strong(upcoming.Count > 0 ? $"{name}'s dates coming up" : $"No dates coming up for {name}", 14),
                    upcoming.Count > 0
                        ? (UIElement)Ui.V(6, rows)
                        : Ui.Body("Weldefen has no dividend, offer or meeting dates for it yet. They appear once it lodges them.",
                                  Ui.TextSecondary, true),
                    DateActions(option.Id, name));
            } catch (Exception) {
                answer = Ui.V(8,
                    Ui.Strong($"Couldn't load {name}'s dates", 14),
                    Ui.Body("All dates opens them on the company page.", Ui.TextSecondary, true),
                    DateActions(option.Id, name));
            }
            // The dates load can finish after the reader picks another topic or company; the
            // answer is shown only if Dates is still selected for the company it was loaded for.
            if (SelectedTopic() == MessageTopic.Dates && chosen == option) {
                topicAnswer.Content = Ui.Card(answer, 12);
            }
        }

        void RefreshTo()
        {
            // The hint shows only while no company is chosen, and is also replaced by search
            // messages.
            to.Description = chosen != null ? null : toHint;
        }

        void Choose(Option? option)
        {
            chosen = option;
            RenderExamples(option?.Name);
            RefreshTo();
            RenderTopic();
            RevalidateActions();
            // Started without awaiting so the dialog stays responsive; the token in LoadRegistry
            // settles overlapping loads.
            _ = LoadRegistry();
        }

        // Empty box: focusing it shows the companies the reader follows, so messaging one of them
        // needs nothing typed at all. Guarded against the common cases - nothing to show, something
        // already typed.
        to.GotFocus += (_, _) =>
        {
            // Nothing opens when text is already typed or there are no follows to list.
            if (to.Text.Length > 0 || followed.Count == 0) { return; }
            to.ItemsSource = followed;
            to.IsSuggestionListOpen = true;
        };

        // The To box searches as it's typed: the follows first when empty, then a company search
        // once something is in. The search is debounced, so typing a name doesn't fire a request
        // per keystroke, and a superseded request's results are dropped rather than shown out of
        // date behind what was typed since.
        to.TextChanged += async (_, e) =>
        {
            // Text set from code, such as the preselected label or a chosen suggestion, is not a
            // search and is ignored.
            if (e.Reason != AutoSuggestionBoxTextChangeReason.UserInput) { return; }
            // Editing the text after a choice clears it, so Send can't go to a company the box no
            // longer names.
            if (chosen != null) { Choose(null); }

            searching?.Cancel();
            var cts = searching = new CancellationTokenSource();
            var text = to.Text.Trim();

            if (text.Length == 0) {
                to.ItemsSource = followed;
                to.IsSuggestionListOpen = followed.Count > 0;
                RefreshTo();
                return;
            }

            try {
                // The 200 ms delay is the debounce: a keystroke within it cancels this token and
                // the delay throws before any search is sent.
                await Task.Delay(200, cts.Token);
                var matches = (await CompanyRows.Search(graphQL, text, 12))
                              .Select(c => new Option(c))
                              .ToList();
                // A request superseded after the delay can still complete; checking the token here
                // drops its results instead of showing them behind newer text.
                if (cts.IsCancellationRequested) { return; }
                to.ItemsSource = matches;
                to.Description = matches.Count == 0
                    ? $"No companies match “{text}”. Try another name or ticker."
                    : null;
            } catch (TaskCanceledException) {
                // Superseded by another keystroke; its results are stale.
            } catch (Exception ex) {
                to.Description = $"Couldn't search companies. {ErrorText.UserMessage(ex)}";
            }
        };

        to.SuggestionChosen += (_, e) => Choose(e.SelectedItem as Option);

        // Enter takes the highlighted suggestion, then the current choice, then the first listed
        // company, so submitting a typed name picks its top match.
        to.QuerySubmitted += (_, e) =>
            Choose(e.ChosenSuggestion as Option
                   ?? chosen
                   ?? (to.ItemsSource as List<Option>)?.FirstOrDefault());

        topics.SelectionChanged += (_, _) =>
        {
            RenderTopic();
            if (SelectedTopic() == MessageTopic.Dates) { _ = LoadDates(); }
        };
        message.TextChanged += (_, _) => RevalidateActions();

        // The companies the reader follows, shown when the box is opened with nothing typed.
        // Loaded first so the common case never waits on a search.
        try {
            // The follows are loaded before the dialog opens so the empty box can list them
            // immediately.
            var favourites = await graphQL.Query<GetFavouritedCompaniesData>();
            followed.AddRange(favourites?.FavouritedCompanies.Select(c => new Option(c))
                              ?? Array.Empty<Option>());
            toHint = followed.Count == 0
                ? "You don't follow any companies yet. Search by name or ticker to write to any listed company; the companies you follow will be listed here too."
                : "Type to find any other listed company.";
        } catch (Exception ex) {
            toHint = $"Couldn't load the companies you follow. {ErrorText.UserMessage(ex)} " +
                     "You can still search for any listed company.";
        }

        // From "write to this company" on a company page, preselect it. If it isn't already in
        // the list (not followed), look it up so the reader sees the company they asked about.
        Option? fixedOption = followed.FirstOrDefault(o => o.Id == companyId);
        if (companyId != null && fixedOption == null) {
            try {
                var data = await graphQL.Query<GetCompanyData>(new { id = companyId });
                if (data?.Company is { } c) { fixedOption = new Option(c); }
            } catch (Exception ex) {
                error.Message = ErrorText.UserMessage(ex); error.IsOpen = true;
            }
        }
        // The label is set before Choose, and from code, so TextChanged ignores it and the choice
        // isn't cleared.
        if (fixedOption != null) { to.Text = fixedOption.Label; }
        Choose(fixedOption);

        attach.Click += async (_, _) =>
        {
            var picker = new Windows.Storage.Pickers.FileOpenPicker();
            WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(window));
            foreach (var type in new[] { ".pdf", ".png", ".jpg", ".jpeg" }) { picker.FileTypeFilter.Add(type); }
            var file = await picker.PickSingleFileAsync();
            if (file == null) { return; }

            // The progress ring also disables Send, so a message can't go out while an upload is
            // still running.
            progress.IsActive = true;
            RevalidateActions();
            try {
                // The file is uploaded when picked; Remove only forgets it here and sends no
                // request.
                attachment = await services.Uploads.Upload(file.Path, "messages");
                attachmentLabel.Text = $"{attachment.Filename} · {Formatters.Compact(attachment.Size)}B";
                remove.Visibility = Visibility.Visible;
                error.IsOpen = false;
            } catch (BlobUpload.UploadException ex) {
                error.Severity = InfoBarSeverity.Error;
                error.Message = ex.Message;
                error.IsOpen = true;
            } catch (Exception ex) {
                error.Severity = InfoBarSeverity.Error;
                error.Message = ErrorText.UserMessage(ex);
                error.IsOpen = true;
            } finally {
                progress.IsActive = false;
                RevalidateActions();
            }
        };

        remove.Click += (_, _) =>
        {
            attachment = null;
            attachmentLabel.Text = "No attachment";
            remove.Visibility = Visibility.Collapsed;
        };

        // The conversation the message went to, once it's sent.
        string? conversationId = null;

        dialog.PrimaryButtonClick += async (s, e) =>
        {
            // Cancelling the default close keeps the dialog open while sending; only a successful
            // send calls Hide, so a failure leaves the typed message in place. The deferral holds
            // the click until the awaits finish.
            e.Cancel = true;
            var deferral = e.GetDeferral();
            progress.IsActive = true;
            RevalidateActions();
            try {
                var target = chosen!.Id;
                var subjectText = subject.Text.Trim().Length > 0 ? subject.Text.Trim() : null;

                // Reuse the company's conversation if one already exists.
                var existing = await graphQL.Query<GetConversationByCompanyIdData>(new { companyId = target });
                // An existing conversation is reused, so the subject entered here is only passed
                // when a new conversation is started and goes with the message otherwise.
                conversationId = existing?.ConversationByCompanyId?.Id;
                if (conversationId == null) {
                    var started = await graphQL.Mutate<StartConversationData>(
                        new { input = new { id = target, subject = subjectText } });
                    conversationId = started?.StartConversation?.Id;
                }

                var attachments = attachment == null ? null : new object[] {
                    new { url = attachment.Url, filename = attachment.Filename, mimetype = attachment.MimeType, size = attachment.Size },
                };
                await graphQL.Mutate<SendMessageData>(new
                {
                    input = new
                    {
                        conversationId, companyId = target, subject = subjectText, body = message.Text.Trim(),
                        attachments,
                    },
                });
                dialog.Hide();
            } catch (Exception ex) {
                // A failed send clears the conversation so that closing with Cancel afterwards
                // returns null and doesn't open the Inbox on a conversation the message never
                // reached.
                conversationId = null;
                error.Severity = InfoBarSeverity.Error;
                error.Message = ErrorText.IsOffline(ex)
                    ? "You're offline. Your message is still here - send it when you reconnect."
                    : ErrorText.UserMessage(ex);
                error.IsOpen = true;
            } finally {
                progress.IsActive = false;
                RevalidateActions();
                deferral.Complete();
            }
        };
        // With a preselected company the caret starts in the message; otherwise in the To box.
        dialog.Opened += (_, _) => (chosen != null ? message : (Control)to).Focus(FocusState.Programmatic);

        await dialog.ShowAsync();
        // A conversation id is set only after a successful send, so Cancel leaves the Inbox alone.
        if (conversationId != null) {
            window.Nav.Inbox(conversationId);
            await services.RefreshBadges();
        }
        return conversationId;
    }

    static string[] MessageExamples(string companyName) =>
    [
        $"When will {companyName} report its next results?",
        $"Could you explain the main points of the latest quarterly report?",
        "Where can I find the latest investor presentation?",
        $"How is {companyName} tracking against its guidance?",
    ];

    // Names the registry that keeps the company's register and, where it has a secure link,
    // opens its investor centre.
    static FrameworkElement RegistryAnswer(string name, CompanyShareRegistryData.ShareRegistry? registry, string state)
    {
        // The state strings are "loading", "done" and "failed"; while loading only placeholders
        // show.
        if (state == "loading") {
            return Ui.Card(Ui.V(8, new FrameworkElement[] { Ui.Skeleton(220), Ui.Skeleton(double.NaN, 40), Ui.Skeleton(200, 28) }));
        }

        var heading = Ui.Strong(registry == null ? "This one is for the share registry" : $"This one is for {registry.Name}", 14);
        var summary = Ui.Body(registry == null
            ? $"A share registry keeps {name}'s register: holdings, addresses, bank details and dividend elections. Your holding statement names it. {name}'s IR team can't change them, and Weldefen doesn't hold them."
            : $"{registry.Name} keeps {name}'s register: holdings, addresses, bank details and dividend elections. {name}'s IR team can't change them, and Weldefen doesn't hold them.",
            Ui.TextSecondary, true);

        // The investor centre button appears only for an absolute https address; any other link is
        // not opened.
        if (registry != null && Uri.TryCreate(registry.InvestorCentre.Url, UriKind.Absolute, out var home)
            && home.Scheme == Uri.UriSchemeHttps)
        {
            var open = Ui.Button($"Open {registry.InvestorCentre.Label}", () =>
                Windows.System.Launcher.LaunchUriAsync(home), true);
            AutomationProperties.SetName(open, $"Open {registry.InvestorCentre.Label}, in your browser");
            // The document the registry was named in, so the reader can check it.
            var lodged = QuestionAnswers.Parse(registry.Source.LodgedAt);
            return Ui.Card(Ui.V(8, heading, summary, open,
                Ui.Caption($"Quote {name} and your SRN or HIN."),
                lodged == null ? null : Ui.Caption(
                    $"Named in {registry.Source.Title}, lodged {QuestionAnswers.ShortDate(lodged.Value, DateTime.Now)}.")), 12);
        }

        // No usable registry link: describe it without inventing a destination.
        return Ui.Card(Ui.V(8, heading, summary,
            state == "failed"
                ? Ui.Caption("Couldn't check which registry it is. Your holding statement names it.")
                : null), 12);
    }

    /// <summary>A company as shown in the To box.</summary>
    private sealed class Option
    {
        public string Id { get; }
        public string Name { get; }
        // The company's name as its IR team, so the list and the field read "… Investor Relations".
        public string Label { get; }

        public Option(FlowCompanyRow? company)
        {
            // A null company throws here.
            Id = company!.Id;
            // Name falls back for display, but Label uses the raw name, so a missing name gives a
            // label of " Investor Relations".
            Name = company.Name ?? "the company";
            Label = company.Name + " Investor Relations";
        }

        public override string ToString() => Label;
    }

}
