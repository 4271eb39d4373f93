/*
 * Tests MergeViewModel's load, resolve and save cycle on a file with git's conflict markers, and
 * MergeConflict's rules for the lines each resolution gives, for splitting typed text and for
 * padding the three columns. It also checks that ThreeWayOrder.Next visits all six orders and
 * wraps.
 */
using MergeMate.Models;
using MergeMate.ViewModels;

namespace MergeMate.Tests;

public class MergeTests
{
    // As git writes it: one conflict with a base section (diff3), one without.
    private const string Conflicted =
        "a\n<<<<<<< HEAD\nmine\n||||||| base\nbase\n=======\ntheirs\n>>>>>>> branch\n" +
        "b\n<<<<<<< HEAD\nm2\n=======\nt2\n>>>>>>> branch\nc\n";

    [Fact]
    public async Task ResolvingAConflictedFileAndSavingItWritesTheResolvedText()
    {
        // Each run writes to a new temporary folder of its own.
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "file.txt");
        File.WriteAllText(path, Conflicted);
        var vm = new MergeViewModel { FilePath = path };

        await vm.LoadFileCommand.ExecuteAsync(null);
        // Both conflicts are found, the first with its base section and the second without.
        Assert.Equal("2 of 2 conflicts remaining", vm.StatusText);
        var ids = vm.MergeFile!.Conflicts.Select(c => c.Id).ToList();

        vm.Resolve(ids[0], new ConflictResolution.UseBase());
        Assert.False(vm.AllResolved);
        vm.SaveCommand.Execute(null);
        // Saving with a conflict still unresolved sets the message and leaves the file exactly as
        // written.
        Assert.Equal("All conflicts must be resolved before saving.", vm.ErrorMessage);
        Assert.Equal(Conflicted, File.ReadAllText(path));

        vm.Resolve(ids[1], new ConflictResolution.UseBoth(LeftFirst: false));
        Assert.True(vm.AllResolved);
        Assert.Equal("All 2 conflicts resolved", vm.StatusText);
        // The saved text is a, the base line, b, then t2 before m2 since LeftFirst is false, then
        // c.
        vm.SaveCommand.Execute(null);
        // Byte for byte, the last newline included.
        Assert.Equal("a\nbase\nb\nt2\nm2\nc\n", File.ReadAllText(path));
    }

    [Fact]
    public void ResolvedLinesFollowEachResolution()
    {
        // The sides are given as mine, base, theirs.
        var conflict = new MergeConflict(Guid.NewGuid(), ["m"], ["b"], ["t"]);
        (ConflictResolution Resolution, string[] Lines)[] cases =
        [
            (new ConflictResolution.UseLeft(), ["m"]),
            (new ConflictResolution.UseRight(), ["t"]),
            (new ConflictResolution.UseBase(), ["b"]),
            (new ConflictResolution.UseBoth(true), ["m", "t"]),
            (new ConflictResolution.UseBoth(false), ["t", "m"]),
            (new ConflictResolution.UseAll(ThreeWayOrder.MineBaseTheirs), ["m", "b", "t"]),
            (new ConflictResolution.UseAll(ThreeWayOrder.MineTheirsBase), ["m", "t", "b"]),
            (new ConflictResolution.UseAll(ThreeWayOrder.BaseMineTheirs), ["b", "m", "t"]),
            (new ConflictResolution.UseAll(ThreeWayOrder.BaseTheirsMine), ["b", "t", "m"]),
            (new ConflictResolution.UseAll(ThreeWayOrder.TheirsMineBase), ["t", "m", "b"]),
            (new ConflictResolution.UseAll(ThreeWayOrder.TheirsBaseMine), ["t", "b", "m"]),
            (new ConflictResolution.Custom("x\ny"), ["x", "y"]),
        ];
        foreach (var (resolution, lines) in cases)
        {
            // One conflict is reused; each assignment replaces the resolution before it.
            conflict.Resolution = resolution;
            // Every resolution among the cases counts as resolved; Unresolved isn't one of them.
            Assert.True(conflict.IsResolved);
            Assert.Equal(lines, conflict.ResolvedLines);
        }
    }

    [Fact]
    public void ManualEditSplitsOnAnyLineEnding()
    {
        // The sides are empty because a Custom resolution's lines come from its text alone.
        var conflict = new MergeConflict(Guid.NewGuid(), [], [], []);
        // A WinUI TextBox ends each line with '\r' alone.
        foreach (var text in new[] { "x\ry\rz", "x\r\ny\r\nz", "x\ny\nz" })
        {
            conflict.Resolution = new ConflictResolution.Custom(text);
            // \r, \r\n and \n all split into the same three lines.
            Assert.Equal(["x", "y", "z"], conflict.ResolvedLines);
        }
    }

    [Fact]
    public void CycleVisitsEverySixOrdersAndWraps()
    {
        var seen = new List<ThreeWayOrder>();
        var order = ThreeWayOrder.MineBaseTheirs;
        // Next runs after each add, so after six steps the order has wrapped back to the first.
        for (int i = 0; i < 6; i++, order = order.Next())
            seen.Add(order);
        Assert.Equal(Enum.GetValues<ThreeWayOrder>(), seen);
        Assert.Equal(ThreeWayOrder.MineBaseTheirs, order);
    }

    [Fact]
    public void LineRowsPadEveryColumnToTheLongestSide()
    {
        var conflict = new MergeConflict(Guid.NewGuid(), ["a", "b"], [], ["c"]);
        // Mine has two lines, so there are two rows; base is null in both and theirs in the
        // second.
        Assert.Equal([new ConflictLineRow("a", null, "c"), new ConflictLineRow("b", null, null)], conflict.LineRows);
    }
}
