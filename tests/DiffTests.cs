/*
 * Drives DiffViewModel end to end against the real git executable, writing small files into one
 * temporary folder. Each test loads through LoadDiffCommand and then checks the derived properties
 * (counts, labels, split rows, unified lines and RowToShow) as commands move the current change,
 * the current match and the view mode. One test runs ShellRunner alone through sh to check that a
 * large stderr can't stall a run, and the last checks that Reset clears both view models.
 */
using MergeMate.Models;
using MergeMate.Services;
using MergeMate.ViewModels;

namespace MergeMate.Tests;

public class DiffTests
{
    /// <summary>
    /// Created once and shared by every test in the class; a file name written again is
    /// overwritten.
    /// </summary>
    private static readonly string Dir = Directory.CreateTempSubdirectory("mergemate-diff-").FullName;

    private static string Write(string name, string text)
    {
        var path = Path.Combine(Dir, name);
        File.WriteAllText(path, text);
        return path;
    }

    private static async Task<DiffViewModel> Compare(string left, string right)
    {
        // As WelcomePage drives it: both paths, then Compare.
        var vm = new DiffViewModel { LeftPath = left, RightPath = right };
        // Awaiting the command means the load has finished and every property is final when the
        // test reads it.
        await vm.LoadDiffCommand.ExecuteAsync(null);
        return vm;
    }

    // Twenty lines with lines 2 and 18 changed: two hunks.
    private static readonly string Twenty = string.Concat(Enumerable.Range(1, 20).Select(i => $"l{i}\n"));

    /// <summary>
    /// With git's three lines of context, the first hunk is a header, l1, the l2/X2 pair and l3 to
    /// l5: 6 split rows or 7 unified lines, since the pair takes one row but two lines.
    /// </summary>
    private static Task<DiffViewModel> CompareTwoHunks() =>
        Compare(Write("twenty-left.txt", Twenty), Write("twenty-right.txt", Twenty.Replace("l2\n", "X2\n").Replace("l18\n", "X18\n")));

    [Fact]
    public async Task ComparingTwoFilesGivesNumberedRowsAndCounts()
    {
        // b to B is one removed and one added line, and d one more added line: 2 added, 1 removed,
        // all in one hunk.
        var vm = await Compare(Write("left.txt", "a\nb\nc\n"), Write("right.txt", "a\nB\nc\nd\n"));

        Assert.Null(vm.ErrorMessage);
        Assert.False(vm.IsIdentical);
        Assert.Equal((2, 1), (vm.AddedCount, vm.RemovedCount));
        Assert.Equal("1 of 1", vm.HunkLabel);
        // Each row is printed as left number and text, a bar, right number and text, then trimmed;
        // the header shows its text on both sides with no numbers, and the last row has only a
        // right side since d has no left counterpart.
        Assert.Equal(
            ["@@ -1,3 +1,4 @@ |  @@ -1,3 +1,4 @@", "1 a | 1 a", "2 b | 2 B", "3 c | 3 c", "| 4 d"],
            vm.AllRows.Select(r => $"{r.LeftLine?.LineNumberLeft} {r.LeftLine?.Content} | {r.RightLine?.LineNumberRight} {r.RightLine?.Content}".Trim()));

        var unified = vm.UnifiedLines;
        (DiffLineType, string, int?, int?)[] expected =
        [
            (DiffLineType.ContextSeparator, "@@ -1,3 +1,4 @@", null, null),
            (DiffLineType.Unchanged, "a", 1, 1),
            (DiffLineType.Removed, "b", 2, null),
            (DiffLineType.Added, "B", null, 2),
            (DiffLineType.Unchanged, "c", 3, 3),
            (DiffLineType.Added, "d", null, 4),
        ];
        // The unified list keeps git's order, the removed b before the added B, where the split
        // view puts them in one row.
        Assert.Equal(expected, unified.Select(l => (l.Type, l.Content, l.LineNumberLeft, l.LineNumberRight)));
        // The removed line and the added line opposite it stand in one split row.
        Assert.Equal(vm.AllRows[2].Id, unified[2].RowId);
        Assert.Equal(vm.AllRows[2].Id, unified[3].RowId);
    }

    [Fact]
    public async Task IdenticalFilesHaveNoChanges()
    {
        // git exits 0 with no output, so FileDiff is set with no hunks rather than left null, and
        // with no current change RowToShow is null.
        var vm = await Compare(Write("same-left.txt", "a\nb\n"), Write("same-right.txt", "a\nb\n"));

        Assert.NotNull(vm.FileDiff);
        Assert.True(vm.IsIdentical);
        Assert.Equal((0, 0), (vm.AddedCount, vm.RemovedCount));
        Assert.Equal("", vm.HunkLabel);
        Assert.Null(vm.RowToShow);
    }

    [Fact]
    public async Task AFileGitCannotReadGivesItsError()
    {
        // git exits 1 with nothing on stdout, so its stderr, trimmed, becomes the message; the
        // check only needs it to name the missing file.
        var vm = await Compare(Write("present.txt", "a\n"), Path.Combine(Dir, "missing.txt"));

        Assert.Null(vm.FileDiff);
        Assert.Contains("missing.txt", vm.ErrorMessage);
        Assert.False(vm.IsLoading);
    }

    [Fact]
    public async Task ARunReadsBothStreamsWhenTheErrorStreamFillsFirst()
    {
        // 200,000 bytes to stderr before anything to stdout: more than a pipe holds.
        var run = ShellRunner.RunAsync("sh", ["-c", "head -c 200000 /dev/zero | tr '\\0' x >&2; echo out"]);

        // A run that drained stdout before stderr would leave the child blocked on a full stderr
        // pipe; racing a 20-second delay turns that hang into a failed assertion.
        Assert.Same(run, await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(20))));
        var result = await run;
        // echo adds a newline, so stdout is "out\n", and stderr holds all 200,000 x characters.
        Assert.Equal(("out\n", 200000), (result.Output, result.Error.Length));
    }

    [Fact]
    public async Task FilesNamedRelativeToTheCurrentFolderAreFound()
    {
        Write("bare-left.txt", "a\n");
        Write("bare-right.txt", "b\n");
        // This changes the current folder of the whole test process, not just of this test.
        Directory.SetCurrentDirectory(Dir);

        var vm = await Compare("bare-left.txt", "bare-right.txt");

        Assert.Null(vm.ErrorMessage);
        // a to b is one removed and one added line, which is only found if both bare names resolve
        // against Dir.
        Assert.Equal((1, 1), (vm.AddedCount, vm.RemovedCount));
    }

    [Fact]
    public async Task IgnoreWhitespaceAndSwapLoadAgain()
    {
        var left = Write("ws-left.txt", "a\nb\n");
        var right = Write("ws-right.txt", "a\n  b\nc\n");
        // b against "  b" plus the new c gives 2 added and 1 removed.
        var vm = await Compare(left, right);
        Assert.Equal((2, 1), (vm.AddedCount, vm.RemovedCount));

        // With whitespace ignored, b and "  b" match, leaving only c as an added line.
        await vm.ToggleIgnoreWhitespaceCommand.ExecuteAsync(null);
        Assert.True(vm.IgnoreWhitespace);
        Assert.Equal((1, 0), (vm.AddedCount, vm.RemovedCount));

        // The toggle stays on, so after the swap c is on the left and becomes the one removed
        // line.
        await vm.SwapFilesCommand.ExecuteAsync(null);
        Assert.Equal((right, left), (vm.LeftPath, vm.RightPath));
        Assert.Equal((0, 1), (vm.AddedCount, vm.RemovedCount));
    }

    [Fact]
    public async Task ChangeCommandsWrapAndTheRowToShowFollowsTheView()
    {
        var vm = await CompareTwoHunks();
        // No hunks come before the first, so the sum of rows is 0.
        Assert.Equal(("1 of 2", 0), (vm.HunkLabel, vm.RowToShow));

        // The first hunk's 6 split rows put the second header at row 6.
        vm.NextHunkCommand.Execute(null);
        // The second hunk's header is split row 6 and unified line 7.
        Assert.Equal(("2 of 2", 6), (vm.HunkLabel, vm.RowToShow));
        // The toggle keeps the current change, and RowToShow now sums unified lines, 7 for the
        // first hunk.
        vm.ToggleViewModeCommand.Execute(null);
        Assert.False(vm.ViewModeIsSplit);
        Assert.Equal(7, vm.RowToShow);

        // Next from the last change wraps: (1 + 1 + 2) % 2 = 0, back to the first.
        vm.NextHunkCommand.Execute(null);
        Assert.Equal(("1 of 2", 0), (vm.HunkLabel, vm.RowToShow));
        // Previous from the first wraps: (0 − 1 + 2) % 2 = 1.
        vm.PreviousHunkCommand.Execute(null);
        Assert.Equal(("2 of 2", 7), (vm.HunkLabel, vm.RowToShow));
    }

    [Fact]
    public async Task MatchCommandsStepThroughTheShownViewsRows()
    {
        var vm = await CompareTwoHunks();
        vm.OpenSearch();
        // Search ignores case, so "x" hits only X2 and X18, and setting the text makes the first
        // match what RowToShow follows.
        vm.SearchText = "x";
        // Split rows match by either side: rows 2 and 10.
        Assert.Equal(("1 of 2", 2), (vm.MatchLabel, vm.RowToShow));
        vm.NextMatchCommand.Execute(null);
        Assert.Equal(("2 of 2", 10), (vm.MatchLabel, vm.RowToShow));
        // Next from the last match wraps back to the first.
        vm.NextMatchCommand.Execute(null);
        Assert.Equal(("1 of 2", 2), (vm.MatchLabel, vm.RowToShow));

        // Unified: the added lines 3 and 12.
        vm.ToggleViewModeCommand.Execute(null);
        vm.PreviousMatchCommand.Execute(null);
        Assert.Equal(("2 of 2", 12), (vm.MatchLabel, vm.RowToShow));

        // Moving to a change shows the change again.
        vm.NextHunkCommand.Execute(null);
        Assert.Equal(7, vm.RowToShow);

        vm.SearchText = "nothing like it";
        // A text with no hit shows "No matches" rather than an empty label.
        Assert.Equal("No matches", vm.MatchLabel);
        vm.CloseSearch();
        Assert.False(vm.IsSearching);
        // CloseSearch empties SearchText, so the label is empty rather than "No matches".
        Assert.Equal(("", ""), (vm.SearchText, vm.MatchLabel));
    }

    [Fact]
    public async Task SwitchingModesClearsBothViewModels()
    {
        var diff = await CompareTwoHunks();
        diff.SearchText = "x";
        // ExitAfterSave is set so the test can see Reset clear it.
        var merge = new MergeViewModel { FilePath = Write("merge.txt", "a\n"), ExitAfterSave = true };
        await merge.LoadFileCommand.ExecuteAsync(null);

        // What MainWindow does when the mode switches.
        diff.Reset();
        merge.Reset();

        // HunkLabel is empty because FileDiff is null after Reset.
        Assert.Equal(("", "", "", ""), (diff.LeftPath, diff.RightPath, diff.SearchText, diff.HunkLabel));
        Assert.Null(diff.FileDiff);
        Assert.Equal("", merge.FilePath);
        Assert.Null(merge.MergeFile);
        Assert.False(merge.ExitAfterSave);
    }
}
