/*
 * Saves two choices, reloads them with Appearance still at its default, then corrupts the file to
 * show loading falls back to defaults. It deletes the file afterwards, so later tests in the
 * shared data folder start from defaults.
 */
using Weldefen.Core;
using Xunit;

namespace Weldefen.Tests;

[Collection(nameof(TestData))]
public class PreferencesTests
{
    [Fact]
    public void Choices_survive_a_restart_and_an_unreadable_file_gives_the_defaults()
    {
        var saved = Preferences.Load();
        saved.StartSurface = "Following";
        saved.TrayPieces = "next-date";
        saved.Save();
        var loaded = Preferences.Load();
        Assert.Equal(("Following", "next-date", "system"), (loaded.StartSurface, loaded.TrayPieces, loaded.Appearance));

        File.WriteAllText(Path.Combine(AppConfig.DataDirectory, "preferences.json"), "{not json");
        Assert.Equal("Discover", Preferences.Load().StartSurface);
        File.Delete(Path.Combine(AppConfig.DataDirectory, "preferences.json"));
    }
}
