/*
 * Builds the question screens from answer and followed-question data using the Ui helpers.
 * AnswerCard renders a single answer with its heading, date pill, body and a citation row that
 * opens the cited document in the reader window. Row makes a compact list entry, and Detail
 * composes the title, follower line, follow button, and either an AnswerCard or a waiting panel.
 * Wording and date formatting come from QuestionAnswers, with each builder reading DateTime.Now
 * once so every relative time in one view shares a reference. Follow and message actions are
 * handed in as callbacks rather than performed here.
 */
using Weldefen.Core;
using Weldefen.Core.Api;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using System;

namespace Weldefen.Controls;

/// <summary>
/// Questions and their answers: the card for an answer, a row in the list of
/// followed questions, and a question on its own.
/// </summary>
public static class QuestionViews
{
    public static Border AnswerCard(
        QuestionAnswerFields answer,
        string companyId,
        string companyName,
        string? heading = null,
        string? subheading = null,
        UIElement? footer = null)
    {
        var now = DateTime.Now;
        // Kind "RECORD" marks a verdict: it is shown as a quotation in a shaded box, and its
        // source line drops the "Cites" prefix.
        var isVerdict = answer.Kind == "RECORD";
        var answeredAt = QuestionAnswers.Parse(answer.AnsweredAt);
        // A verdict with no date is theatre, so only say one when there is one.
        var when = answeredAt is { } at
            ? Ui.Pill(QuestionAnswers.ShortDate(at, now),
                Ui.Brush("AccentSoftBrush"), Ui.Brush("AccentSoftInkBrush"))
            : null;

        // A supplied heading replaces the one derived from Kind and company name. Marking it level
        // 3 lets screen readers navigate by heading.
        var headingBlock = Ui.Strong(heading ?? QuestionAnswers.Heading(answer.Kind, companyName), 14, true);
        AutomationProperties.SetHeadingLevel(headingBlock, AutomationHeadingLevel.Level3);

        UIElement body;
        if (isVerdict)
        {
            var quote = Ui.SerifTitle($"“{answer.Text}”", 17);
            quote.FontWeight = FontWeights.Normal;
            quote.IsTextSelectionEnabled = true;
            body = new Border
            {
                Background = Ui.Brush("SubtleFillColorSecondaryBrush"),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(12, 10, 12, 10),
                Child = quote,
            };
        }
        else
        {
            // Non-verdict kinds show the text as selectable body prose.
            var explainer = Ui.Body(answer.Text, null, true);
            explainer.IsTextSelectionEnabled = true;
            body = explainer;
        }

        // The source line is built from the document title, page and lodged date, relative to the
        // same now as the date pill.
        var source = QuestionAnswers.Source(
            answer.DocumentTitle, answer.Page, QuestionAnswers.Parse(answer.LodgedAt), now);
        // The whole row acts as a button opening the reader on this company and document. Its
        // accessible name names the document, since the visible text says only "Open".
        var cite = Ui.RowButton(
            Ui.Row("Auto,*,Auto", 6,
                Ui.Icon("\uE8A5", 14, Ui.TextTertiary),   // Document
                Ui.Caption(isVerdict ? source : $"Cites {source}", null, true),
                Ui.Text("Open", 13, FontWeights.SemiBold, Ui.Brush("AccentTextFillColorPrimaryBrush"))),
            () => SecondaryWindows.ReaderWindow.Open(companyId, answer.DocumentId),
            $"Open {answer.DocumentTitle}");
        cite.Padding = new Thickness(0, 4, 0, 4);

        // The subheading caption is built only when a subheading is given, and footer is passed
        // through as supplied.
        var content = Ui.V(8,
            Ui.Row("*,Auto", 8, headingBlock, when),
            subheading is null ? null : Ui.Caption(subheading, null, true),
            body,
            cite,
            footer);
        return Ui.Card(content);
    }

    /// <summary>The company's name, or "A company" when there is none.</summary>
    public static string CompanyName(this FollowedQuestionFields q) => q.Company?.Name ?? "A company";

    public static FrameworkElement Row(FollowedQuestionFields q)
    {
        var now = DateTime.Now;
        // Answer may be null, so Parse and Status receive nulls for an unanswered question.
        var answeredAt = QuestionAnswers.Parse(q.Answer?.AnsweredAt);
        var status = QuestionAnswers.Status(q.Answer?.Kind, answeredAt, now);
        // Answered questions get an accent pill, and unanswered ones a muted pill.
        var pill = q.Answer is not null
            ? Ui.Pill(status, Ui.Brush("AccentSoftBrush"), Ui.Brush("AccentSoftInkBrush"))
            : Ui.Pill(status, Ui.Brush("SubtleFillColorSecondaryBrush"), Ui.TextSecondary);
        // Only unanswered rows carry the "checking announcements" line, naming the ticker code or,
        // failing that, the company name.
        var subline = q.Answer is null
            ? Ui.Caption($"Checking each new {q.Company?.TickerCode ?? q.CompanyName()} announcement",
                null, false)
            : null;

        var title = Ui.Caption(QuestionAnswers.Title(q.Question, q.Label), null, true);
        // Long questions are clipped to two lines with an ellipsis.
        title.MaxLines = 2;
        title.TextTrimming = TextTrimming.CharacterEllipsis;

        // The columns are logo, text stack, and an unread dot. Unread also switches the company
        // name to strong text.
        var row = Ui.Row("Auto,*,Auto", 10,
            Ui.Logo(q.Company?.LogoUri, q.CompanyName(), 32),
            Ui.V(3,
                Ui.Row("*,Auto", 8,
                    q.Unread ? Ui.Strong(q.CompanyName(), 14, false) : Ui.Body(q.CompanyName(), null, false),
                    Ui.Caption(answeredAt is { } at ? QuestionAnswers.RowTime(at, now) : "", null, false)),
                title,
                Ui.Row("Auto,*", 8, pill, subline)),
            q.Unread ? new InfoBadge { Width = 8, Height = 8, VerticalAlignment = VerticalAlignment.Top } : null);

        // The question is stored on the row so code holding the element can recover which question
        // it shows.
        row.Tag = q;
        row.Padding = new Thickness(0, 8, 0, 8);
        // The accessible name reads company, title and status, adding ". New answer" when the
        // question is unread.
        AutomationProperties.SetName(row,
            $"{q.CompanyName()}. {QuestionAnswers.Title(q.Question, q.Label)}. {status}{(q.Unread ? ". New answer" : "")}");
        return row;
    }

    /// <summary>
    /// A question on its own: its answer when there is one, or how it is still
    /// being waited on.
    /// </summary>
    public static FrameworkElement Detail(FollowedQuestionFields q, bool following, Action<bool> onToggle, Action onMessage)
    {
        var now = DateTime.Now;
        // This lowercase fallback is used inside sentences, while AnswerCard receives the
        // capitalised "The company".
        var company = q.Company?.Name ?? "the company";

        // onToggle receives the requested state. The label is fixed when the view is built, so a
        // new label needs a rebuilt view.
        var follow = Ui.Button(following ? "Stop following" : "Follow", () => onToggle(!following));
        AutomationProperties.SetName(follow,
            following ? "Stop following this question" : "Follow this question");

        var title = Ui.SerifTitle(QuestionAnswers.Title(q.Question, q.Label), 24);
        title.IsTextSelectionEnabled = true;
        AutomationProperties.SetHeadingLevel(title, AutomationHeadingLevel.Level2);

        UIElement answerSection;
        if (q.Answer is { } answer)
        {
            // Verdicts get a subheading tying them to an announcement the company lodged. Both
            // branches offer a way to message the company.
            answerSection = Ui.V(10,
                AnswerCard(answer, q.CompanyId, q.Company?.Name ?? "The company",
                    subheading: answer.Kind == "RECORD" ? $"From an announcement {company} lodged" : null),
                Ui.Row("Auto,*", 4,
                    Ui.Caption("Not what you asked?", null, true),
                    Ui.Link($"Message {company}", onMessage)));
        }
        else
        {
            answerSection = new Border
            {
                Background = Ui.Brush("SubtleFillColorSecondaryBrush"),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(14),
                Child = Ui.V(8,
                    Ui.Strong("Waiting for an answer", 14, true),
                    Ui.Body($"Each new {company} announcement is checked. When one answers this, {(following ? "you get" : "everyone who asked gets")} {company}'s own sentence.",
                        Ui.TextSecondary, true),
                    Ui.Button($"Message {company}'s IR team", onMessage)),
            };
        }

        var stack = Ui.V(6,
            Ui.Row("*,Auto", 12, Ui.Caption($"{company} · question you {(q.Following ? "follow" : "asked")}", null, true), follow),
            title,
              Ui.Caption(QuestionAnswers.FollowersLine(q.Followers, following ? QuestionAnswers.Parse(q.FollowedAt) : null, now), null, true),
            new Border { Height = 8 },
            answerSection);
        // Width is capped at 680 and aligned left so lines stay readable in a wide window. The
        // padded stack is wrapped in a ScrollViewer.
        stack.MaxWidth = 680;
        stack.HorizontalAlignment = HorizontalAlignment.Left;

        return new ScrollViewer { Content = new Border { Padding = new Thickness(24, 16, 32, 24), Child = stack } };
    }
}
