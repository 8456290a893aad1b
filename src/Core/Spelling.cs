using System.Globalization;
using System.Text;

namespace Weldefen.Core;

/// <summary>
/// Spelling standard a reader sees.
/// </summary>
public enum SpellingProfile { Us, Ca, Commonwealth }

/// <summary>
/// Reader-side spelling-standard conversion. The word pairs live in
/// <see cref="SpellingVariants"/>; conversion follows the device locale.
/// </summary>
public static class Spelling
{
    /// <summary>
    /// Parses a profile name as stored on an agreed translation.
    /// </summary>
    public static SpellingProfile Parse(string name) => name switch
    {
        "us" => SpellingProfile.Us,
        "ca" => SpellingProfile.Ca,
        "commonwealth" => SpellingProfile.Commonwealth,
        _ => throw new ArgumentException($"Unknown spelling profile '{name}'"),
    };

    private static readonly Dictionary<string, SpellingProfile> RegionProfile = BuildRegions();

    private static string? RegionOf(string tag)
    {
        var parts = tag.Replace('_', '-').Split('-');
        // Only a two-letter alphabetic second part counts as a region, so a script subtag like
        // "Latn" yields null.
        return parts.Length > 1 && parts[1].Length == 2 && parts[1].All(char.IsLetter)
            ? parts[1].ToUpperInvariant() : null;
    }

    /// <summary>
    /// Resolves the profile. BCP 47-style tags in order; an English tag decides (its own
    /// region, else the device region). Unknown regions or no English tag fall back.
    /// </summary>
    public static SpellingProfile Resolve(IEnumerable<string> tags, SpellingProfile fallback,
        string? region = null)
    {
        foreach (var tag in tags)
        {
            if (string.IsNullOrEmpty(tag)) continue;
            var parts = tag.Replace('_', '-').Split('-');
            // Only the first English tag decides; a non-English UI language is skipped so the
            // culture tag is tried next.
            if (!parts[0].Equals("en", StringComparison.OrdinalIgnoreCase)) continue;
            // The tag's own two-letter region wins; the device region applies only when the tag
            // has none, e.g. "en" with region "CA".
            var effectiveRegion = RegionOf(tag) ?? region?.ToUpperInvariant();
            // An English tag whose region is unknown returns the fallback at once rather than
            // trying later tags.
            return effectiveRegion is not null && RegionProfile.TryGetValue(effectiveRegion, out var profile)
                ? profile : fallback;
        }
        return fallback;
    }

    private static Dictionary<string, SpellingProfile> BuildRegions()
    {
        var regions = new Dictionary<string, SpellingProfile>();
        foreach (var (profile, members) in SpellingVariants.Locales)
        {
            foreach (var member in members)
            {
                // xx-REGION: the profile is a pure function of the region code.
                regions[member.Split('-')[1].ToUpperInvariant()] = Parse(profile);
            }
        }
        return regions;
    }

    private static Dictionary<string, string> BuildMap(SpellingProfile to)
    {
        var caUsFamilies = new HashSet<string>(SpellingVariants.CaUsFamilies);
        var map = new Dictionary<string, string>();
        foreach (var (commonwealth, us, family, oneWayUsIsBritish) in SpellingVariants.Pairs)
        {
            // Toward US every pair maps the Commonwealth form to the US one; Canada does the same
            // only for families it spells the US way.
            if (to == SpellingProfile.Us || (to == SpellingProfile.Ca && caUsFamilies.Contains(family)))
            {
                map[commonwealth] = us;
                continue;
            }
            // One-way pairs are not mapped back.
            if (!oneWayUsIsBritish) map[us] = commonwealth;
        }
        return map;
    }

    private static readonly Dictionary<SpellingProfile, Dictionary<string, string>> Maps = new()
    {
        [SpellingProfile.Us] = BuildMap(SpellingProfile.Us),
        [SpellingProfile.Commonwealth] = BuildMap(SpellingProfile.Commonwealth),
        [SpellingProfile.Ca] = BuildMap(SpellingProfile.Ca),
    };

    /// <summary>
    /// The reader's profile: the user-interface language first, then culture, then region.
    /// </summary>
    public static readonly SpellingProfile Reader = Resolve(
        new[] { CultureInfo.CurrentUICulture.Name, CultureInfo.CurrentCulture.Name },
        SpellingProfile.Commonwealth, RegionOf(CultureInfo.CurrentCulture.Name));

    /// <summary>Converts a string between spelling variants as a whole-word pass.</summary>
    public static string Convert(string text, SpellingProfile profile)
    {
        if (string.IsNullOrEmpty(text)) return text;
        var map = Maps[profile];
        var output = new StringBuilder(text.Length);
        var word = new StringBuilder();
        void Flush()
        {
            if (word.Length == 0) return;
            var source = word.ToString();
            // Lookup is case-insensitive, then the source casing is reapplied to the replacement.
            output.Append(map.TryGetValue(source.ToLowerInvariant(), out var to)
                ? MatchCase(source, to) : source);
            word.Clear();
        }
        foreach (var ch in text)
        {
            // Only ASCII letters form words, so apostrophes, digits and accented letters split
            // words and are copied unchanged.
            if (ch is >= 'a' and <= 'z' or >= 'A' and <= 'Z') word.Append(ch);
            else { Flush(); output.Append(ch); }
        }
        Flush();
        return output.ToString();
    }

    /// <summary>The reader-facing form of a source string.</summary>
    public static string Text(string copy) => Convert(copy, Reader);

    private static string MatchCase(string source, string word)
    {
        if (source == source.ToLowerInvariant()) return word;
        if (source == source.ToUpperInvariant()) return word.ToUpperInvariant();
        // A single uppercase letter fails the upper-case test only if it is not a letter, so
        // source[1..] here has at least one character.
        if (char.IsUpper(source[0]) && source[1..] == source[1..].ToLowerInvariant())
        {
            return char.ToUpperInvariant(word[0]) + word[1..];
        }
        // Mixed case such as "iPhone" is kept unconverted rather than guessed.
        return source;
    }
}
