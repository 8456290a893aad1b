/*
 * Null-tolerant readers for one field of a JSON node. Each takes a key and gives null, false or an
 * empty list when the node, the key or the expected shape is missing, so callers never have to
 * test for these first.
 */
using System.Globalization;
using System.Text.Json.Nodes;

namespace Weldefen.Core;

/// <summary>
/// The server writes numbers as quoted strings (`gross: "11389221"`), so a view shouldn't care
/// which shape a number arrived in and parsing here keeps that in one place.
/// </summary>
public static class Json
{
    public static string? String(this JsonNode? node, string key) =>
        node?[key] is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;

    public static double? Double(this JsonNode? node, string key)
    {
        if (node?[key] is not JsonValue v)
        {
            return null;
        }

        if (v.TryGetValue<double>(out var d))
        {
            return d;
        }

        // A string that isn't a number, such as "abc", gives null rather than throwing, and
        // invariant culture keeps "1.5" meaning one and a half in any locale.
        return v.TryGetValue<string>(out var s) && double.TryParse(s, CultureInfo.InvariantCulture, out var p) ? p : null;
    }

    /// <summary>
    /// The cast truncates toward zero, so "7.9" gives 7.
    /// </summary>
    public static int? Int(this JsonNode? node, string key) => node.Double(key) is double d ? (int)d : null;

    public static bool Bool(this JsonNode? node, string key) =>
        node?[key] is JsonValue v && v.TryGetValue<bool>(out var b) && b;

    public static JsonObject? Object(this JsonNode? node, string key) => node?[key] as JsonObject;

    public static List<JsonObject> Objects(this JsonNode? node, string key) =>
        node?[key] is JsonArray a ? a.OfType<JsonObject>().ToList() : new List<JsonObject>();

    /// <summary>
    /// Elements that aren't strings are dropped rather than turned into nulls.
    /// </summary>
    public static List<string> Strings(this JsonNode? node, string key) =>
        node?[key] is JsonArray a ? a.Select(n => n is JsonValue v && v.TryGetValue<string>(out var s) ? s : null)
                                     .OfType<string>().ToList() : new List<string>();
}
