/*
 * Builds the member's Holdings page by merging their holding-verification requests, fetched over
 * GraphQL only when the verification feature is on, with the verified holdings already on the
 * session user. It keeps one entry per company and lists them beside a company preview pane.
 * LoadMember first lays out the header, the split list and preview, and a loading skeleton, and
 * only then awaits the data inside Guard. Once data arrives, the skeleton is replaced by the list
 * or by an explanatory card. Choosing a row highlights it and fills the preview. Each route into
 * the verify dialog ends in a navigation refresh, which rebuilds the page.
 */
using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.Dialogs;
using Weldefen.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Weldefen.Pages;

/// <summary>Holdings - the signed-in members' own HIN/custodian verification requests and the state
/// of their shareholding (verified, awaiting re-verify, or needing attention). Verifying a holding
/// is where posting and voting rights come from, so this is reachable even when the viewer isn't
/// yet verified anywhere - they have to verify somewhere before that.</summary>
public sealed class HoldingsPage : MemberPage
{
    public HoldingsPage(AppServices services, NavigationModel nav, MainWindow window)
        : base(services, nav, window) { }

    protected override string Title => "Holdings";
    protected override string Glyph => "\uE821";
    protected override string GuestMessage =>
        "Verify the shares you hold to post in company forums and vote at AGMs.";

    protected override async Task LoadMember()
    {
        var verify = Controls.Ui.Button("Verify a holding…", () => Present(), accent: true, glyph: "\uE710");
        // When the feature flag is off, only the button is hidden; the page still loads and lists
        // any holdings the session already has.
        verify.Visibility = Session.Features.VerifyHolding ? Visibility.Visible : Visibility.Collapsed;

        var body = new StackPanel { Spacing = 12 };
        var subtitle = Controls.Ui.Caption("");

        var header = Controls.Ui.Row("*,Auto", 16,
            Controls.Ui.V(2, Controls.Ui.Subtitle("Holdings"), subtitle),
            verify);

        var preview = new ContentControl
        {
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
        };
        // Filled in list order as rows are built, so SelectCompany can restyle every row, not just
        // the one clicked.
        var rowButtons = new List<(string companyId, Button button)>();

        // Gives only the row whose id matches the secondary fill and clears the others to null,
        // then hands the preview control to ShowCompanyPreview for that company.
        void SelectCompany(string companyId)
        {
            foreach (var (id, button) in rowButtons)
                button.Background = id == companyId ? Controls.Ui.Brush("SubtleFillColorSecondaryBrush") : null;
            ShowCompanyPreview(preview, companyId);
        }

        var scroll = new ScrollViewer { Content = body, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, Padding = new Thickness(16, 0, 16, 16) };
        // Content is set before the first await so the skeleton added next is visible while the
        // queries run.
        Content = HeaderAndBody(header, Split(scroll, preview, 440));

        body.Children.Add(Controls.Ui.Skeleton(height: 160));

        // If the work throws, the second argument clears the body and shows an error state whose
        // retry button calls Nav.Refresh.
        await Guard(async () =>
        {
            List<VerificationRequest> requests = [];
            if (Session.Features.VerifyHolding)
            {
                try
                {
                    // A failed requests query, or one without its list, is treated as having no
                    // requests, so already-verified holdings from the session still list instead
                    // of the whole page showing the load error.
                    requests = (await GraphQL.Query<MyVerificationRequestsData>(null, Life))?.MyVerificationRequests ?? [];
                }
                catch (GraphQLException)
                {
                    // Only GraphQL failures are absorbed here; any other exception from the query
                    // reaches the Guard error handler instead.
                    requests = [];
                }
            }

            // Status is lowercased so the comparisons below match regardless of server casing; a
            // missing status becomes an empty string and therefore counts as in review.
            var entries = new List<(string CompanyId, string Status, string Method, DateTimeOffset? When, string? RejectionReason)>(
                requests.Select(r => (r.CompanyId, (r?.Status ?? "").ToLowerInvariant(), r?.Method ?? "", Formatters.Date(r?.SubmittedAt), r?.RejectionReason)));

            // These join the same list before grouping, so a company with both a session-verified
            // holding and a rejected request ends up shown as verified.
            foreach (var h in Session.User?.VerifiedHoldings)
                entries.Add((h.CompanyId, (h?.Status ?? "").ToLowerInvariant(), h?.Method ?? "", Formatters.Date(h?.VerifiedAt), null));

            // One entry per company: verified before anything awaiting review, then rejected - and the
            // most recent within the same state.
            entries = [.. entries.GroupBy(r => r.CompanyId)
                                 .Select(g => g.OrderBy(r => r.Status switch { "verified" or "approved" => 0, "rejected" => 2, _ => 1 })
                                               .ThenByDescending(r => r.When).First())];

            // Company details are fetched one at a time per distinct id. Any failure is swallowed,
            // and that row then falls back to the name "Company" with no logo or listing code.
            var companies = new Dictionary<string, FlowCompanyHero>();
            foreach (var id in entries.Select(r => r.CompanyId).Distinct())
            {
                try
                {
                    if (await GraphQL.Query<GetCompanyData>(new { id }, Life) is { Company: { } c })
                        companies[id] = c;
                }
                catch { }
            }

            body.Children.Clear();
            // Rejected entries are counted in neither total. For statuses verified, approved,
            // rejected and submitted, the subtitle reads "2 verified · 1 in review"; when both
            // counts are zero it is empty.
            int verified = entries.Count(r => r.Status is "verified" or "approved"), pending = entries.Count(r => r.Status is not ("verified" or "approved" or "rejected"));
            subtitle.Text = string.Join(" · ", new[] { verified > 0 ? $"{verified} verified" : null, pending > 0 ? $"{pending} in review" : null }.Where(x => x is not null));

            // This card only appears when there is nothing to show and no way to start verifying.
            if (entries.Count == 0 && !Session.Features.VerifyHolding)
            {
                body.Children.Add(Controls.Ui.Card(Controls.Ui.V(6,
                    Controls.Ui.Strong("Holding verification isn't available yet", 14),
                    Controls.Ui.Body("Your verified holdings will be listed here once it is.", Controls.Ui.TextSecondary))));
                return;
            }

            // Why this exists at all - listed regardless of the server's verification toggle, so the page
            // never presents an empty holdings list with no explanation of its own purpose.
            body.Children.Add(Controls.Ui.V(4, Controls.Ui.SectionHeader("Verified holdings"),
                Controls.Ui.Caption("Verification lets you post in forums and vote at AGMs. Weldefen never sees your balance - only that you hold shares.")));

            // This point is reached with no entries only when the feature is on, so the card's
            // button is shown here.
            if (entries.Count == 0)
            {
                body.Children.Add(Controls.Ui.Card(Controls.Ui.V(6,
                    Controls.Ui.Strong("Verify a holding to post and vote", 14),
                    Controls.Ui.Body("Use the HIN on your CHESS statement, or upload a holding statement from your broker or custodian.", Controls.Ui.TextSecondary),
                    Session.Features.VerifyHolding ? Controls.Ui.Button("Verify a holding…", () => Present(), accent: true) : null)));
                return;
            }

            var stack = new StackPanel { Padding = new Thickness(4) };
            foreach (var r in entries)
            {
                companies.TryGetValue(r.CompanyId, out var c);
                // Any status other than verified, approved or rejected is shown as in review,
                // matching the pending count above.
                var (status, statusTextBrush, statusBackdrop) = r.Status switch
                {
                    "verified" or "approved" => ("Verified", "AccentSoftInkBrush", "AccentSoftBrush"),
                    "rejected" => ("Not verified", "PriceDownBrush", "PriceSensitiveSoftBrush"),
                    _ => ("In review", "WarnBrush", "WarnSoftBrush"),
                };
                // Unrecognised methods show their raw text with underscores as spaces, so
                // "bank_letter" becomes "bank letter".
                var method = r.Method.ToLowerInvariant() switch
                {
                    "hin_chess" or "hin" or "chess" => "HIN · CHESS",
                    "custodial" or "statement" or "custodial_statement" => "Holding statement",
                    "broker" or "broker_link" => "Broker",
                    _ => r.Method.Replace('_', ' '),
                };

                // A rejected entry offers a retry prefilled with its company when verification is
                // enabled; otherwise it shows a date. Verified entries show the full date, others
                // show "Submitted today" if the local date is today or "Submitted" with a short
                // date, and an entry with no date shows nothing.
                FrameworkElement tail = r.Status == "rejected" && Session.Features.VerifyHolding
                    ? Controls.Ui.Button("Try again…", () => Present(r.CompanyId))
                    : Controls.Ui.Figure(r.When is { } at ? (r.Status is "verified" or "approved" ? Formatters.FullDate(at) : (at.ToLocalTime().Date == DateTime.Today ? "Submitted today" : "Submitted " + Formatters.ShortDate(at))) : "");

                var details = Controls.Ui.V(4, Controls.Ui.H(6, [Controls.Ui.Strong(c?.Name ?? "Company", 14, false), CompanyTable.ListingCode(c?.TickerCode, c?.ExchangeCode)]),
                    Controls.Ui.H(8, [Controls.Ui.Pill(status, Controls.Ui.Brush(statusBackdrop), Controls.Ui.Brush(statusTextBrush)), Controls.Ui.Caption(method)]),
                    r.Status == "rejected" && !string.IsNullOrEmpty(r.RejectionReason) ? Controls.Ui.Caption(r.RejectionReason, Controls.Ui.Down) : null);
                var row = Controls.Ui.Row("Auto,*,Auto", 10, Controls.Ui.Logo(c?.LogoUri, c?.Name), details, tail);
                row.Padding = new Thickness(12, 8, 12, 8);
                var companyId = r.CompanyId;
                // The third argument joins name, status and method, so a company whose lookup
                // failed gets a label starting with a comma.
                var rowButton = Controls.Ui.RowButton(row, () => SelectCompany(companyId), $"{c?.Name}, {status}, {method}");
                rowButton.Padding = new Thickness(0);
                rowButtons.Add((companyId, rowButton));
                stack.Children.Add(rowButton);
            }
            body.Children.Add(Controls.Ui.Card(stack, 0));
            // GroupBy keeps first-appearance order, so the first company seen among the requests,
            // or else the session holdings, is preselected and the preview never starts blank.
            SelectCompany(entries[0].CompanyId);
        }, error => { body.Children.Clear(); body.Children.Add(Controls.Ui.Empty("\uE783", "Couldn't load your holdings", ErrorText.UserMessage(error), "Try again", Nav.Refresh)); });
    }

    /// <summary>
    /// A company id, when given, is passed to the dialog for a retry. After the dialog closes,
    /// Nav.Refresh reloads the page so new or changed requests appear.
    /// </summary>
    private async Task Present(string? companyId = null)
    {
        await VerifyHoldingDialog.Present(Window, companyId);
        Nav.Refresh();
    }
}
