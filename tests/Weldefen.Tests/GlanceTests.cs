using Weldefen.Core;
using Weldefen.Core.Api;
using Xunit;

namespace Weldefen.Tests;

public class GlanceTests
{
    [Fact]
    public void Pieces_come_back_from_preferences_in_order()
    {
        List<GlancePiece> pieces = [new(GlancePiece.Kinds.TopMover), new(GlancePiece.Kinds.Company, "c-bhp", "BHP"), new(GlancePiece.Kinds.NextDate)];

        var back = GlancePiece.Decode(GlancePiece.Encode(pieces));

        Assert.Equal(pieces.Select(p => (p.Kind, p.Id, p.Title)), back.Select(p => (p.Kind, p.Id, p.Title)));
        Assert.Empty(GlancePiece.Decode(null));
        Assert.Empty(GlancePiece.Decode("not a list"));
    }

    [Fact]
    public void Label_says_each_piece_in_the_chosen_order()
    {
        var now = new DateTime(2026, 5, 11, 10, 0, 0);
        var glance = new GlanceModel
        {
            Companies = [new() { Id = "c-bhp", Name = "BHP Group", TickerCode = "BHP" }, new() { Id = "c-cba", Name = "Commonwealth Bank", TickerCode = "CBA" }],
            Prices = new()
            {
                ["c-bhp"] = new() { Value = "A$45.10", DeltaPercent = 1.2 },
                ["c-cba"] = new() { Value = "A$120.00", DeltaPercent = -3.4 },
            },
            Dates = [new() { ItemKey = "k1", CompanyId = "c-bhp", Name = "BHP Group", EventType = "agm", Date = "2026-05-14", SourceId = "f1" }],
        };
        string? Say(GlancePiece.Kinds kind, int badge = 0, string? id = null, string? title = null) => glance.Label([new(kind, id, title)], badge, now);

        Assert.Equal($"BHP AGM {Formatters.ShortDate(new DateTimeOffset(2026, 5, 14, 0, 0, 0, TimeSpan.Zero), now)}", Say(GlancePiece.Kinds.NextDate));
        Assert.Null(Say(GlancePiece.Kinds.UnreadReplies));
        Assert.Equal("1 unread reply", Say(GlancePiece.Kinds.UnreadReplies, 1));
        Assert.Equal("3 unread replies", Say(GlancePiece.Kinds.UnreadReplies, 3));
        Assert.Equal("CBA \u22123.40%", Say(GlancePiece.Kinds.TopMover));
        Assert.Equal("BHP A$45.10 +1.20%", Say(GlancePiece.Kinds.Company, id: "c-bhp", title: "BHP"));
        Assert.Null(Say(GlancePiece.Kinds.Company, id: "c-gone", title: "GONE"));
        // Pieces with nothing to say drop out; none left means the tip is just the app's name.
        Assert.Equal("CBA \u22123.40% · BHP A$45.10 +1.20%",
            glance.Label([new(GlancePiece.Kinds.UnreadReplies), new(GlancePiece.Kinds.TopMover), new(GlancePiece.Kinds.Company, "c-bhp", "BHP")], 0, now));
        Assert.Null(glance.Label([new(GlancePiece.Kinds.UnreadReplies)], 0, now));
    }
}
