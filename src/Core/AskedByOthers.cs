/*
 * Text helpers for repeated questions: a minimum word count and two display lines.
 */
namespace Weldefen.Core;

public static class AskedByOthers
{
    public static bool WorthMatching(string question) =>
        (question ?? "").Split((char[]?)null,
            System.StringSplitOptions.RemoveEmptyEntries).Length >= 3;

    public static string Line(int others) =>
        others is 1 ? "1 other person asked this" : $"{others} others asked this";

    public static string TopicLine(string label) =>
        "Topic: " + string.Join(", ", label.Split(" · ")) + ". Follow it instead of asking again.";
}
