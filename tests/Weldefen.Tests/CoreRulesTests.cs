/*
 * Covers the pure text helpers with fixed inputs, so each expected string doubles as a worked
 * example. Where time matters, the reference time is passed in rather than read from the clock.
 */
using Weldefen.Core;
using Xunit;

namespace Weldefen.Tests;

/// <summary>The small rules the screens rest on: how numbers, dates, topics and spellings read.</summary>
public class CoreRulesTests
{
    /// <summary>
    /// Below a thousand the number stays whole. 1300 becomes 1.3k, 2000 drops its .0 to read 2k,
    /// and 2,849,000 reads 2.8M.
    /// </summary>
    [Theory]
    [InlineData(941, "941")]
    [InlineData(1300, "1.3k")]
    [InlineData(2000, "2k")]
    [InlineData(2_849_000, "2.8M")]
    public void Mentions_reach_is_compact(int value, string text) => Assert.Equal(text, Mentions.Reach(value));

    [Fact]
    public void Mentions_meta_leaves_out_an_empty_ticker_and_counts_singular_only_for_one()
    {
        // An empty ticker argument is left out along with its separator, and VoiceMeta uses the
        // singular post only for a count of 1.
        Assert.Equal("5 mentions · Acme", Mentions.TopicMeta("", 5, "Acme"));
        Assert.Equal("@ann · Acme · 1.3k reach · 1 post", Mentions.VoiceMeta("ann", "", "Acme", 1300, 1));
    }

    [Fact]
    public void Asked_by_others_needs_three_words_and_counts_people()
    {
        // Words are split on any whitespace, so the double space still leaves only two words, too
        // few. In the next case a tab separates the third word.
        Assert.False(AskedByOthers.WorthMatching("dividend  date"));
        Assert.True(AskedByOthers.WorthMatching("when is\tthe dividend"));
        // A count of 1 gets other person, while 0 takes the plural.
        Assert.Equal("1 other person asked this", AskedByOthers.Line(1));
        Assert.Equal("0 others asked this", AskedByOthers.Line(0));
        Assert.StartsWith("Topic: Dividends, Dates.", AskedByOthers.TopicLine("Dividends · Dates"));
    }

    [Fact]
    public void Question_answers_read_their_status_and_dates()
    {
        var now = new DateTime(2025, 6, 10, 15, 0, 0);
        // A RECORD status with no answer time is still waiting, and an answer earlier the same day
        // reads as today. A REPLY names the company with a short day-and-month date.
        Assert.Equal("Waiting", QuestionAnswers.Status("RECORD", null, now));
        Assert.Equal("Answered today", QuestionAnswers.Status("RECORD", now.AddHours(-2), now));
        Assert.Equal("Company answered · 3 Jun", QuestionAnswers.Status("REPLY", new DateTime(2025, 6, 3), now));
        // A date from a previous year keeps its year. RowTime uses a 12-hour clock, so five past
        // midnight reads 12:05am.
        Assert.Equal("3 Jun 2024", QuestionAnswers.ShortDate(new DateTime(2024, 6, 3), now));
        Assert.Equal("12:05am", QuestionAnswers.RowTime(new DateTime(2025, 6, 10, 0, 5, 0), now));
        Assert.Equal("Report · p.4 · lodged today", QuestionAnswers.Source("Report", 4, now, now));
        Assert.Equal("1 investor follows this · you since 3 Jun", QuestionAnswers.FollowersLine(1, new DateTime(2025, 6, 3), now));
        // A blank title falls back to the topics, with the middle-dot separators turned into
        // commas.
        Assert.Equal("Topic: A, B", QuestionAnswers.Title("  ", "A · B"));
        Assert.Null(QuestionAnswers.Parse("not a date"));
    }

    [Fact]
    public void Message_topics_route_to_the_company_or_the_registry()
    {
        // Of the four topics, only the last two go to the company.
        Assert.Equal([false, false, true, true], MessageTopics.All.Select(t => t.WritesToCompany()));
        Assert.Equal("Handled by Acme's share registry, Link", MessageTopic.Register.Detail("Acme", "Link"));
        Assert.Equal("Something Acme said", MessageTopic.Company.Label("Acme"));
        // With no registry name given, Other still reads as going to the company.
        Assert.Equal("Goes to Acme", MessageTopic.Other.Detail("Acme", null));
    }

    /// <summary>
    /// The converted word keeps its case. Commonwealth leaves license unchanged, and Ca keeps the
    /// -our and -re spellings but uses -ize.
    /// </summary>
    [Theory]
    [InlineData(SpellingProfile.Us, "The Colour centre organised a licence", "The Color center organized a license")]
    [InlineData(SpellingProfile.Commonwealth, "The color CENTER organized a license", "The colour CENTRE organised a license")]
    [InlineData(SpellingProfile.Ca, "The color center organised", "The colour centre organized")]
    public void Spelling_converts_whole_words_to_the_reader_profile(SpellingProfile to, string text, string expected) =>
        Assert.Equal(expected, Spelling.Convert(text, to));

    [Fact]
    public void Spelling_profile_follows_the_first_english_tag_then_the_region()
    {
        // fr-FR is skipped and the first English tag, en-CA, decides. A bare en falls back to the
        // region argument, and a lowercase gb still counts. A script-only tag with an unknown
        // region ends at the given default.
        Assert.Equal(SpellingProfile.Ca, Spelling.Resolve(["fr-FR", "en-CA", "en-US"], SpellingProfile.Us));
        Assert.Equal(SpellingProfile.Commonwealth, Spelling.Resolve(["en"], SpellingProfile.Us, "gb"));
        Assert.Equal(SpellingProfile.Us, Spelling.Resolve(["en-Latn"], SpellingProfile.Us, "ZZ"));
        Assert.Equal(SpellingProfile.Ca, Spelling.Parse("ca"));
    }
}
