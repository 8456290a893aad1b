/*
 * Maps a JSON object whose editorsPicks array deserializes into FlowCompanyRow entries, the same
 * row type the favourited companies use.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record GetEditorsPicksData : IOperationData
{
    public static string OperationName { get; } = "GetEditorsPicks";

    [JsonPropertyName("editorsPicks")]
    public required List<FlowCompanyRow> EditorsPicks { get; init; }
}
