using System.Text.Json;
using System.Text.Json.Serialization;

namespace Weldefen.Core;

/// <summary>
/// One piece of the tray icon's label, in the order the person chose in Settings. The list is
/// kept in <see cref="Preferences.TrayPieces"/> as one string, so it lives in the same file as
/// every other choice.
/// </summary>
public sealed class GlancePiece(GlancePiece.Kinds kind, string? id = null, string? title = null)
{
    /// <summary>Stored by name, so a kind added later never shifts the meaning of a saved one.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter<Kinds>))]
    public enum Kinds { NextDate, UnreadReplies, TopMover, Company }

    public Kinds Kind { get; } = kind;

    /// <summary>
    /// What makes two pieces the same, so Settings never adds one twice: the kind for the single
    /// pieces, the company's id for a company.
    /// </summary>
    public string Id { get; } = id ?? kind.ToString();

    /// <summary>What Settings calls the piece; a company's is its ticker or name.</summary>
    public string Title { get; } = title ?? kind switch
    {
        Kinds.NextDate => "Next date",
        Kinds.UnreadReplies => "Unread replies",
        Kinds.TopMover => "Top mover",
        _ => id ?? "Company",
    };

    public static string Encode(List<GlancePiece> pieces) => JsonSerializer.Serialize(pieces);

    /// <summary>
    /// Nothing saved, or something that no longer reads, is an empty label: just the icon, as a
    /// broken preferences file falls back to the defaults.
    /// </summary>
    public static List<GlancePiece> Decode(string? saved)
    {
        if (string.IsNullOrEmpty(saved)) return [];
        try { return JsonSerializer.Deserialize<List<GlancePiece>>(saved) ?? []; }
        catch (JsonException) { return []; }
    }
}
