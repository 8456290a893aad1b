using System.Globalization;

namespace Weldefen.Core;

/// <summary>
/// How a topic or a voice is described. Volume counts mentions of a topic and reach is follower
/// counts; the word beside each number says which one it is.
/// </summary>
public static class Mentions
{
    /// <summary>"941", "1.3k", "2.8M". The number with the unit glued on.</summary>
    public static string Reach(int value)
    {
        // One decimal, with ".0" trimmed: 1300 gives "1.3k", 2000 gives "2k", 2_849_000 gives
        // "2.8M".
        static string Compact(double v, string unit)
        {
            string s = v.ToString("0.0", CultureInfo.InvariantCulture);
            return (s.EndsWith(".0", StringComparison.Ordinal) ? s[..^2] : s) + unit;
        }

        // Rounding can reach the next unit: 999_950 gives "1000k", not "1M".
        if (value >= 1_000_000)
        {
            return Compact(value / 1_000_000.0, "M");
        }

        if (value >= 1_000)
        {
            return Compact(value / 1_000.0, "k");
        }

        return value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Only exactly 1 is singular: 0 gives "0 mentions".
    /// </summary>
    public static string Count(int n, string noun) => $"{n} {noun}{(n == 1 ? "" : "s")}";

    /// <summary>
    /// An empty ticker is left out with its separator: "", 5, "Acme" gives "5 mentions · Acme".
    /// </summary>
    public static string TopicMeta(string ticker, int volume, string companyName) =>
        string.Join(" · ", new[] { string.IsNullOrEmpty(ticker) ? null : ticker, Count(volume, "mention"), companyName }
                            .Where(s => s is not null));

    public static string VoiceMeta(string handle, string ticker, string companyName, int reach, int posts) =>
        string.Join(" · ", ["@" + handle,
                            string.IsNullOrEmpty(ticker) ? companyName : ticker,
                            Reach(reach) + " reach",
                            Count(posts, "post")]);
}
