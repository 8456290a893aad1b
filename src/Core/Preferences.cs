using System.Text.Json;

namespace Weldefen.Core;

/// <summary>
/// The user's choices: kept in a file in the data directory, loaded at startup, and rewritten
/// whole when saved.
/// </summary>
public sealed class Preferences
{
    public bool ShowArrows { get; set; }
    public bool ShowInTray { get; set; }
    public bool MinimiseToTray { get; set; }
    public string? TrayPieces { get; set; }

    public string Appearance { get; set; } = "system";

    /// <summary>Which surface launch opens to.</summary>
    public string StartSurface { get; set; } = "Discover";

    /// <summary>The release the person chose to skip. Null until they skip one.</summary>
    public string? DismissedUpdateVersion { get; set; }

    private static string FilePath => Path.Combine(AppConfig.DataDirectory, "preferences.json");

    /// <summary>
    /// A missing or malformed file falls back to the defaults; a file that can't be read at all
    /// still throws.
    /// </summary>
    public static Preferences Load()
    {
        try
        {
            return !File.Exists(FilePath)
                ? new Preferences()
                : JsonSerializer.Deserialize<Preferences>(File.ReadAllText(FilePath)) ?? new Preferences();
        }
        catch (JsonException)
        {
            return new Preferences();
        }
    }

    /// <summary>
    /// Rewrites the whole file; a write failure reaches the caller.
    /// </summary>
    public void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(this));
}
