/*
 * Builds a company's forum tab as a single ContentControl whose content is swapped between a paged
 * thread list and one thread's detail view. All data comes from GraphQL queries and mutations on
 * c.Services.GraphQL, and reads pass c.Life so that a cancelled context draws no error view.
 * CanPost reads the session on every call, and that check decides whether the composer, the
 * new-thread dialog or the posting banner appears. Upvotes, reports and new threads run through
 * c.Member; posting a reply reloads the posts list, while an upvote rewrites only its own button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Automation;
using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.Dialogs;

namespace Weldefen.Pages.Company;

// Threaded discussion; only verified holders can post.
public static class ForumTab
{
    /// <summary>
    /// The count includes the opening post, so one is subtracted and the result is clamped at zero:
    /// 3 gives "2 replies", 2 gives "1 reply", and both null and 0 give "0 replies".
    /// </summary>
    private static string ReplyLabel(int? postCount)
    {
        var n = Math.Max(0, (postCount ?? 1) - 1);
        return n + " " + (n == 1 ? "reply" : "replies");
    }

    public static UIElement Build(CompanyTabContext c)
    {
        // Shared surface for every view in this tab; Show, OpenThreadAsync and the error paths
        // each replace its Content.
        var host = new ContentControl { HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch };

        // Evaluated on each call, not cached, so a holding verified mid-session takes effect the
        // next time a view is built.
        bool CanPost() => c.Services.Session.IsVerifiedHolder(c.Model.Id);

        FrameworkElement PostingGate()
        {
            if (CanPost()) return Ui.Banner("You're a verified holder.", "Open a thread to reply, or start a new one.", InfoBarSeverity.Success);
            // The verify action appears only when the VerifyHolding feature flag is on; otherwise
            // the banner has no button.
            Button? verify = c.Services.Session.Features.VerifyHolding ? Ui.Button("Verify holding…", () => c.Member(() => VerifyHoldingDialog.Present(c.Window, c.Model.Id))) : null;
            return new InfoBar { Severity = InfoBarSeverity.Informational, IsOpen = true, IsClosable = false, Message = "Only verified " + c.Model.Ticker + " holders can post. Verifying takes about two minutes.", ActionButton = verify };
        }

        // Thread list, 30 per page; "Load more" appends the next page.
        async Task Show(string? cursor = null, List<ForumThread>? soFar = null)
        {
            // Skeletons appear only on a first load. A "Load more" call passes soFar, so the
            // current list stays visible while the next page loads.
            if (soFar == null) host.Content = Ui.V(8, [.. Enumerable.Range(0, 6).Select(_ => Ui.Skeleton(height: 44))]);
            try
            {
                var page = (await c.Services.GraphQL.Query<ForumThreadsData>(new { companyId = c.Model.Id, after = cursor, first = 30 }, c.Life))?.ForumThreads;
                // Accumulates pages: after one "Load more", 30 earlier threads plus 30 new ones
                // rebuild the list as 60 rows.
                var threads = (soFar ?? []).Concat(page?.Items).ToList();
                var next = page?.NextCursor;

                var newThread = Ui.Button("New thread", () => c.Member(() => _ = NewThreadAsync()), true, "\uE710");
                // Enabled for verified holders and for non-members. The click goes through
                // c.Member, and NewThreadAsync itself returns unless CanPost holds.
                newThread.IsEnabled = CanPost() || !c.Services.Session.IsMember;
                UIElement list = threads.Count == 0
                    ? Ui.Empty("\uE8F2", "No threads yet", "Start the first conversation about " + c.Model.Name + ".")
                    : TabKit.List(threads.Select(ThreadRow));
                // Shown only while the server returns a cursor. It passes the accumulated list so
                // that the next page is appended to it.
                var more = next == null ? null : Ui.Button("Load more threads", () => Show(next, threads));
                host.Content = TabKit.Scroll(Ui.V(12, Ui.Row("*,Auto", 12, PostingGate(), newThread), list, more));
            }
            catch (Exception e) when (!c.Life.IsCancellationRequested)
            {
                // "Try again" restarts from the first page with skeletons, discarding any pages
                // loaded earlier.
                host.Content = Ui.Empty("\uE783", "Couldn't load the forum", ErrorText.UserMessage(e), "Try again", () => Show());
            }
        }

        async Task NewThreadAsync()
        {
            // The posting rule is checked again here because the button can be enabled for users
            // who cannot post.
            if (!CanPost()) return;
            var kind = new ComboBox { Header = "Kind", Width = 200 };
            kind.Items.Add("Question"); kind.Items.Add("Comment"); kind.SelectedIndex = 0;
            var title = new TextBox { Header = "Title" };
            var body = new TextBox { Header = "Message", AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 120 };
            var error = new InfoBar { Severity = InfoBarSeverity.Error, IsClosable = false };
            var panel = Ui.V(12, kind, title, body, error); panel.Width = 480;
            var dialog = new ContentDialog { XamlRoot = c.Window.Content.XamlRoot, Title = "New thread", Content = panel, PrimaryButtonText = "Post thread", CloseButtonText = "Cancel", DefaultButton = ContentDialogButton.Primary, IsPrimaryButtonEnabled = false };
            // Post stays disabled until both title and message hold non-whitespace text.
            void Valid() { dialog.IsPrimaryButtonEnabled = title.Text.Trim().Length > 0 && body.Text.Trim().Length > 0; }
            title.TextChanged += (_, _) => Valid();
            body.TextChanged += (_, _) => Valid();

            string? created = null;
            dialog.PrimaryButtonClick += async (d, e) =>
            {
                // Cancelling keeps the dialog open, so a failed mutation leaves the user's text in
                // place and shows the error bar; the dialog closes only through Hide after
                // success.
                e.Cancel = true;
                // The deferral holds the dialog's button handling until the awaited mutation
                // finishes.
                var deferral = e.GetDeferral();
                try
                {
                    // Index 0 (Question) maps to QUESTION and any other selection to COMMENT;
                    // title and body are trimmed before sending.
                    var r = await c.Services.GraphQL.Mutate<CreateForumThreadData>(new { input = new { companyId = c.Model.Id, title = title.Text.Trim(), body = body.Text.Trim(), type = kind.SelectedIndex == 0 ? "QUESTION" : "COMMENT" } });
                    created = r?.CreateForumThread.Id;
                    dialog.Hide();
                }
                catch (Exception ex) { error.Message = ErrorText.UserMessage(ex); error.IsOpen = true; }
                finally { deferral.Complete(); }
            };
            await dialog.ShowAsync();
            // Only a successful post sets created, so a cancelled or failed dialog returns without
            // opening anything. The new thread is fetched again by id so the detail view gets a
            // full ForumThread; when that fetch fails or finds nothing, the refreshed list shows the
            // posted thread instead.
            if (created == null) return;
            try
            {
                var thread = (await c.Services.GraphQL.Query<ForumThreadData>(new { id = created }, c.Life))?.ForumThread;
                await (thread != null ? OpenThreadAsync(thread) : Show());
            }
            catch (Exception e) when (!c.Life.IsCancellationRequested)
            {
                c.Window.ShowConfirmation("Your thread was posted, but couldn't be opened. " + ErrorText.UserMessage(e));
                await Show();
            }
        }

        async Task ReportAsync(string targetId, string targetType)
        {
            var reason = new ComboBox { Header = "Reason", HorizontalAlignment = HorizontalAlignment.Stretch, SelectedIndex = 0 };
            foreach (var r in new[] { "Spam or advertising", "Misleading or false", "Abusive or harassing", "Something else" }) reason.Items.Add(r);
            // Selection is set again once the items exist, so the first reason is preselected.
            reason.SelectedIndex = 0;
            var dialog = new ContentDialog { XamlRoot = c.Window.Content.XamlRoot, Title = "Report this", PrimaryButtonText = "Send report", CloseButtonText = "Cancel", DefaultButton = ContentDialogButton.Primary, Content = Ui.V(10, reason, Ui.Caption("A moderator from Weldefen or the company reviews every report.")) };
            // Only the primary button sends a report; Cancel or dismissal returns without a
            // request.
            if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;
            // The mutation runs after the dialog has closed, and the outcome is shown as a
            // confirmation either way.
            c.Member(async () =>
            {
                try
                {
                    await c.Services.GraphQL.Mutate<ReportForumContentData>(new { input = new { targetId, targetType, reason = (string)reason.SelectedItem } });
                    c.Window.ShowConfirmation("Thanks - a moderator will review it.");
                }
                catch (Exception e) { c.Window.ShowConfirmation("Couldn't send the report. " + ErrorText.UserMessage(e)); }
            });
        }

        Button ThreadRow(ForumThread t)
        {
            // Builds the caption parts in order (kind, author, investor-relations tag, replies,
            // votes, recency), for example "Question · name · 2 replies · ▲ 5 · …". Null or empty
            // parts are dropped at the join.
            var meta = new List<string> { t?.Type == "QUESTION" ? "Question" : "Comment", t?.AuthorDisplayName };
            if (t?.IsIssuerAuthor ?? false) meta.Add("Investor relations");
            meta.Add(ReplyLabel(t?.PostCount));
            meta.Add($"▲ {t?.UpvoteCount ?? 0}");
            if (Formatters.Date(t?.LastActivityAt) is {} when) meta.Add(Formatters.Recency(when));
            return Ui.RowButton(Ui.V(2,
                Ui.Row("Auto,*", 6, t?.Pinned ?? false ? Ui.Icon("\uE718", 12, Ui.TextSecondary) : null, Ui.Strong(t?.Title, 14, true)),
                Ui.Caption(string.Join(" · ", meta.Where(s => !string.IsNullOrEmpty(s))))), () => OpenThreadAsync(t), t?.Title);
        }

        // An upvote writes the canonical count back into the button label.
        async void VoteThread(ForumThread? thread, Button votes)
        {
            c.Member(async () =>
            {
                try
                {
                    // The server's count is preferred; the count captured when the thread was
                    // opened, then 0, is the fallback.
                    var v = (await c.Services.GraphQL.Mutate<UpvoteForumThreadData>(new { threadId = thread?.Id }))?.UpvoteForumThread;
                    votes.Content = "▲ " + (v?.UpvoteCount ?? thread?.UpvoteCount ?? 0);
                    AutomationProperties.SetName(votes, "Upvote thread, " + (v?.UpvoteCount ?? thread?.UpvoteCount ?? 0) + " votes");
                }
                catch (Exception e) { c.Window.ShowConfirmation(ErrorText.UserMessage(e)); }
            });
        }

        async Task OpenThreadAsync(ForumThread? thread)
        {
            // Returning rebuilds the list from the first page rather than restoring earlier
            // paging.
            var back = Ui.Button("All threads", () => Show(), false, "\uE72B");
            var votes = Ui.Button($"▲ {thread?.UpvoteCount ?? 0}", () => { }, false);
            AutomationProperties.SetName(votes, "Upvote thread, " + (thread?.UpvoteCount ?? 0) + " votes");
            votes.Click += async (_, _) => VoteThread(thread, votes);
            var report = Ui.Link("Report…", () => ReportAsync(thread!.Id, "THREAD"));
            var posts = new StackPanel { Spacing = 10 };
            // The reply box is disabled for users who cannot post, though in that case the layout
            // below shows the posting banner instead.
            var reply = new TextBox { PlaceholderText = "Reply to this thread…", AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 64, IsEnabled = CanPost() };
            var post = Ui.Button("Post", () => { }, true);
            post.IsEnabled = false;
            reply.TextChanged += (_, _) => post.IsEnabled = reply.Text.Trim().Length > 0;
            post.Click += async (_, _) =>
            {
                // Disabled while the request is in flight, which blocks a double submit.
                post.IsEnabled = false;
                try
                {
                    await c.Services.GraphQL.Mutate<CreateForumPostData>(new { input = new { threadId = thread?.Id, body = reply.Text.Trim() } });
                    // Clearing the text fires TextChanged, which leaves Post disabled until new
                    // text is typed.
                    reply.Text = "";
                    await LoadPosts();
                }
                catch (Exception e) { c.Window.ShowConfirmation("Couldn't post your reply. " + ErrorText.UserMessage(e)); post.IsEnabled = true; }
            };

            async Task LoadPosts()
            {
                // One skeleton holds the place until the query returns.
                posts.Children.Clear(); posts.Children.Add(Ui.Skeleton(height: 60));
                try
                {
                    // A single fetch of up to 100 posts, with no paging for replies.
                    var all = (await c.Services.GraphQL.Query<ForumPostsData>(new { threadId = thread?.Id, first = 100 }, c.Life))?.ForumPosts?.Items;
                    posts.Children.Clear();
                    if (all.Count == 0) posts.Children.Add(Ui.Body("No replies yet.", Ui.TextSecondary));
                    foreach (var p in all) posts.Children.Add(PostBubble(p));
                }
                catch (Exception e) when (!c.Life.IsCancellationRequested)
                {
                    posts.Children.Clear();
                    // The banner's action retries only this posts load, not the whole thread view.
                    posts.Children.Add(Ui.Banner("Couldn't load the replies.", ErrorText.UserMessage(e), InfoBarSeverity.Error, () => LoadPosts()));
                }
            }

            // The header is placed before the posts load, so the title and actions show while
            // replies are still fetching.
            host.Content = TabKit.Scroll(Ui.V(14, back, Ui.V(4,
                Ui.SerifTitle(thread?.Title, 22),
                Ui.Row("Auto,*,Auto", 12, votes, Ui.Caption("Started by " + thread?.AuthorDisplayName + " · " + ReplyLabel(thread?.PostCount)), report)), posts,
                CanPost() ? Ui.V(8, reply, post) : PostingGate()));
            await LoadPosts();
        }

        UIElement PostBubble(ForumPostsData.ForumPostsResponse.ForumPost p)
        {
            // Posts by the signed-in user are labelled "You" instead of their display name.
            var author = p?.AuthorUserId == c.Services.Session.UserId ? "You" : p?.AuthorDisplayName;
            var meta = new List<string> { author };
            // The investor-relations tag takes precedence, so a verified holder's badge is not
            // shown on an issuer reply.
            if (p?.IsIssuerReply ?? false) meta.Add("Investor relations");
            else if (p?.IsVerifiedAuthor ?? false) meta.Add("Verified holder");
            if (Formatters.Date(p?.CreatedAt) is {} when) meta.Add(Formatters.Recency(when));
            var up = Ui.Link($"▲ {p?.UpvoteCount ?? 0}", () => { }); AutomationProperties.SetName(up, "Upvote, " + (p?.UpvoteCount ?? 0) + " votes");
            void VotePost()
            {
                c.Member(async () =>
                {
                    try
                    {
                        var v = (await c.Services.GraphQL.Mutate<UpvoteForumPostData>(new { postId = p?.Id }))?.UpvoteForumPost;
                        up.Content = "▲ " + (v?.UpvoteCount ?? 0);
                        AutomationProperties.SetName(up, "Upvote, " + (v?.UpvoteCount ?? 0) + " votes");
                    }
                    catch (Exception e) { c.Window.ShowConfirmation(ErrorText.UserMessage(e)); }
                });
            }
            up.Click += async (_, _) => VotePost();
            var bodyText = Ui.Body(p?.Body); bodyText.IsTextSelectionEnabled = true;
            var col = Ui.V(6, Ui.Caption(string.Join(" · ", meta.Where(s => !string.IsNullOrEmpty(s)))), bodyText);
            // Only sources with a filing id get a link; the id is copied into a local first so
            // each link opens its own filing.
            foreach (var s in p?.Sources)
            {
                var fid = s?.FilingId;
                if (fid != null) col.Children.Add(Ui.Link("Source: " + s?.Label, () => c.OpenFiling(fid)));
            }
            col.Children.Add(Ui.H(12, up, Ui.Link("Report…", () => ReportAsync(p!.Id, "POST"))));
            return Ui.Card(col, 12);
        }

        // Starts the first load without awaiting it, so the host is returned at once and fills in
        // when the query completes.
        _ = Show();
        return host;
    }
}
