/*
 * Runs GitSetupService against a real git whose global config sits under the temporary HOME made
 * for the tests, then reads settings back with git config --global --get. The tests check what
 * setup writes, that removal takes it back, how CheckStatus compares the helper file on disk with
 * what setup would write, and the order of lines in the merge helper script.
 */
using MergeMate.Services;

namespace MergeMate.Tests;

public class GitIntegrationTests
{
    /// <summary>
    /// A key that isn't set gives empty output, which the removal checks expect.
    /// </summary>
    private static async Task<string> GlobalConfig(string key) =>
        (await ShellRunner.RunAsync("git", ["config", "--global", "--get", key])).Output.Trim();

    [Fact]
    public async Task SetupConfiguresGitAndRemoveTakesItBack()
    {
        await GitSetupService.SetupAsync();
        Assert.True(File.Exists(GitSetupService.HelperPath));
        Assert.Equal("mergemate", await GlobalConfig("diff.tool"));
        Assert.Equal("mergemate", await GlobalConfig("merge.tool"));
        Assert.Equal("true", await GlobalConfig("mergetool.mergemate.trustExitCode"));
        // The command holds the helper path with forward slashes in place of backslashes.
        Assert.Contains(GitSetupService.HelperPath.Replace('\\', '/'), await GlobalConfig("mergetool.mergemate.cmd"));

        await GitSetupService.RemoveAsync();
        Assert.False(File.Exists(GitSetupService.HelperPath));
        Assert.Equal("", await GlobalConfig("diff.tool"));
        Assert.Equal("", await GlobalConfig("merge.tool"));
        Assert.Equal("", await GlobalConfig("mergetool.mergemate.cmd"));
    }

    [Fact]
    public async Task StatusIsOutdatedWhenTheHelperDiffersFromWhatSetupWrites()
    {
        await GitSetupService.SetupAsync();
        Assert.Equal(GitIntegrationStatus.Installed, GitSetupService.CheckStatus());

        // Any edit to the helper's text, so it no longer matches what setup writes, makes the
        // status Outdated; deleting it makes it NotInstalled.
        File.WriteAllText(GitSetupService.HelperPath,
            File.ReadAllText(GitSetupService.HelperPath).Replace("MergeMate", "Moved\\MergeMate"));
        Assert.Equal(GitIntegrationStatus.Outdated, GitSetupService.CheckStatus());

        File.Delete(GitSetupService.HelperPath);
        Assert.Equal(GitIntegrationStatus.NotInstalled, GitSetupService.CheckStatus());
    }

    [Fact]
    public async Task MergeHelperWaitsForTheAppBeforeCheckingForMarkers()
    {
        await GitSetupService.SetupAsync();
        var lines = File.ReadAllLines(GitSetupService.HelperPath).Select(l => l.Trim()).ToList();
        int merge = lines.FindIndex(l => l.Contains(" merge --local "));

        // start /wait holds the script until the app exits, and findstr on the very next line then
        // looks for a conflict marker left in the file.
        Assert.StartsWith("start /wait ", lines[merge]);
        Assert.StartsWith("findstr /c:\"<<<<<<< \"", lines[merge + 1]);
    }
}
