/*
 * Holds the JSON result of the FilingNoteMatch operation, a single filingNoteMatch object pairing
 * a note string with a mention string; a key missing from the payload leaves that property null.
 */
using System.Text.Json.Serialization;
using System.Text.Json;


namespace Weldefen.Core.Api;

#nullable enable

public sealed record FilingNoteMatchData : IOperationData
{
    public record NoteMatch
{
    [global::System.Text.Json.Serialization.JsonPropertyName("note")]
    public string Note { get; init; } = default!;

    [global::System.Text.Json.Serialization.JsonPropertyName("mention")]
    public string Mention { get; init; } = default!;
}

    public static string OperationName => "FilingNoteMatch";

    [global::System.Text.Json.Serialization.JsonPropertyName("filingNoteMatch")]
    public NoteMatch FilingNoteMatch { get; init; } = default!;
}
