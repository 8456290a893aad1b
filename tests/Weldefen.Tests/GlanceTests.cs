using Weldefen.Core;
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
}
