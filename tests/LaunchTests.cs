/*
 * Checks how AppState reads the command line git passes when it starts the app as its diff or
 * merge tool; the first argument is the program's own path.
 */
using MergeMate.Models;

namespace MergeMate.Tests;

public class LaunchTests
{
    [Fact]
    public void GitToolArgumentsChooseTheModeAndPaths()
    {
        var diff = new AppState();
        diff.ParseLaunchArguments(["MergeMate.exe", "diff", "--local", "A", "--remote", "B"]);
        Assert.Equal(LaunchMode.GitDiff, diff.Mode);
        Assert.Equal(("A", "B"), (diff.DiffLocalPath, diff.DiffRemotePath));

        var merge = new AppState();
        merge.ParseLaunchArguments(["MergeMate.exe", "merge", "--local", "L", "--base", "B", "--remote", "R", "--merged", "M"]);
        Assert.Equal(LaunchMode.GitMerge, merge.Mode);
        Assert.Equal(("L", "B", "R", "M"),
            (merge.MergeLocalPath, merge.MergeBasePath, merge.MergeRemotePath, merge.MergeMergedPath));
    }

    [Fact]
    public void MergeWithoutBaseStaysInNormalMode()
    {
        var state = new AppState();
        // Without --base the merge arguments aren't taken as a git tool launch, and the merged
        // path stays null.
        state.ParseLaunchArguments(["MergeMate.exe", "merge", "--local", "L", "--remote", "R", "--merged", "M"]);
        Assert.False(state.IsGitToolMode);
        Assert.Null(state.MergeMergedPath);
    }
}
