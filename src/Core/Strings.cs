namespace Weldefen.Core;

public static class Strings
{
    /// <summary>
    /// Splits at the first separator into the part before, the separator and the part after; with
    /// no separator the whole text is the first part and the other two are empty.
    /// </summary>
    public static (string Before, string Separator, string After) Partition(this string text, char separator)
    {
        int at = text.IndexOf(separator);
        return at < 0 ? (text, "", "") : (text[..at], separator.ToString(), text[(at + 1)..]);
    }
}
