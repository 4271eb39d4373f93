/*
 * Checks that RecentFilesService and UserSettings keep their data on disk under the test HOME and
 * read it back as expected.
 */
using MergeMate.Services;

namespace MergeMate.Tests;

public class RecentAndSettingsTests
{
    [Fact]
    public void RecentPairsKeepTheTenNewestAndARepeatMovesToTheFront()
    {
        var recents = new RecentFilesService();
        // Eleven pairs, L0 to L10, one more than the list keeps.
        for (int i = 0; i <= 10; i++)
            recents.Add($"L{i}", $"R{i}");
        recents.Add("L5", "R5");

        // A new service reads the pairs back from disk.
        var ids = new RecentFilesService().RecentFiles.Select(p => p.Id);
        // Newest first gives 10 down to 0; L0 falls off to keep ten, and the repeated L5 moves to
        // the front: 5, 10, 9, 8, 7, 6, 4, 3, 2, 1.
        Assert.Equal(new[] { 5, 10, 9, 8, 7, 6, 4, 3, 2, 1 }.Select(i => $"L{i}|R{i}"), ids);
    }

    [Fact]
    public void SettingsAreSavedAndAValueOfTheWrongKindGivesTheDefault()
    {
        UserSettings.Set(UserSettings.KeyDiffFont, 15);
        UserSettings.Set(UserSettings.KeyAppTheme, "Dark");

        Assert.Equal(15, UserSettings.GetInt(UserSettings.KeyDiffFont, 13));
        Assert.Equal("Dark", UserSettings.GetString(UserSettings.KeyAppTheme, "System"));
        // The key holds an int, so reading it as a bool gives the default, true.
        Assert.True(UserSettings.GetBool(UserSettings.KeyDiffFont, true));
        var saved = File.ReadAllText(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MergeMate", "settings.json"));
        Assert.Contains("\"DiffFontSize\": 15", saved);
    }
}
