/*
 * Checks the diff rules that need no git run: DiffParser turning git's unified text into typed,
 * numbered hunk lines, DiffHunk pairing removed and added lines into split rows, and
 * WordDiffService marking the changed characters of a line pair or returning null. Each test
 * builds its input inline and compares tuples, so a failure shows which line or range differs.
 */
using MergeMate.Models;
using MergeMate.Services;

namespace MergeMate.Tests;

public class DiffRulesTests
{
    [Fact]
    public void ParserNumbersEachSideAcrossHunks()
    {
        var diff = DiffParser.Parse(
            "diff --git a/l b/r\n--- a/l\n+++ b/r\n@@ -1,2 +1,2 @@\n a\n-b\n+B\n@@ -10,2 +10,3 @@\n c\n+d\n e\n\\ No newline at end of file\n",
            "l", "r");

        (DiffLineType, string, int?, int?)[] expected =
        [
            (DiffLineType.ContextSeparator, "@@ -1,2 +1,2 @@", null, null),
            (DiffLineType.Unchanged, "a", 1, 1),
            (DiffLineType.Removed, "b", 2, null),
            (DiffLineType.Added, "B", null, 2),
            (DiffLineType.ContextSeparator, "@@ -10,2 +10,3 @@", null, null),
            (DiffLineType.Unchanged, "c", 10, 10),
            (DiffLineType.Added, "d", null, 11),
            (DiffLineType.Unchanged, "e", 11, 12),
        ];
        Assert.Equal(2, diff.Hunks.Count);
        Assert.Equal(expected, diff.Hunks.SelectMany(h => h.Lines)
            .Select(l => (l.Type, l.Content, l.LineNumberLeft, l.LineNumberRight)));
    }

    [Fact]
    public void ParserKeepsHunkLinesThatLookLikeFileHeaders()
    {
        // These lines come after the @@ header, so they are read by their first character as a
        // removed line "-- x" and an added line "++ y", not as file headers.
        var diff = DiffParser.Parse("--- a/l\n+++ b/r\n@@ -1,3 +1,3 @@\n a\n--- x\n+++ y\n b\n", "l", "r");

        (DiffLineType, string, int?, int?)[] expected =
        [
            (DiffLineType.ContextSeparator, "@@ -1,3 +1,3 @@", null, null),
            (DiffLineType.Unchanged, "a", 1, 1),
            (DiffLineType.Removed, "-- x", 2, null),
            (DiffLineType.Added, "++ y", null, 2),
            (DiffLineType.Unchanged, "b", 3, 3),
        ];
        Assert.Equal(expected, diff.Hunks.SelectMany(h => h.Lines)
            .Select(l => (l.Type, l.Content, l.LineNumberLeft, l.LineNumberRight)));
    }

    [Fact]
    public void HunkPairsARemovedRunWithTheAddedRunAfterIt()
    {
        // Line numbers are left null; the pairing is checked by content alone.
        static DiffLine Line(DiffLineType type, string text) => new(Guid.NewGuid(), type, text, null, null);
        var hunk = new DiffHunk(Guid.NewGuid(),
        [
            Line(DiffLineType.Removed, "r1"), Line(DiffLineType.Removed, "r2"), Line(DiffLineType.Added, "a1"),
            Line(DiffLineType.Unchanged, "u"), Line(DiffLineType.Added, "a2"),
        ], 1, 1);

        (string?, string?)[] expected = [("r1", "a1"), ("r2", null), ("u", "u"), (null, "a2")];
        // r1 pairs with a1, r2 has no added line left for it so its right side is null, u fills
        // both sides, and a2 after it stands alone on the right.
        Assert.Equal(expected, hunk.PairedLines.Select(p => (p.LeftLine?.Content, p.RightLine?.Content)));
    }

    [Fact]
    public void WordDiffMarksTheChangedCharacters()
    {
        // "int x = " is 8 characters, so both ranges start at index 8: "1" has length 1 on the
        // removed side and "42" length 2 on the added side.
        var (removed, added) = WordDiffService.Diff("int x = 1;", "int x = 42;")!.Value;
        Assert.Equal([(8, 1)], removed.Select(r => (r.StartIndex, r.Length)));
        Assert.Equal([(8, 2)], added.Select(r => (r.StartIndex, r.Length)));
    }

    [Fact]
    public void WordDiffGivesUpOnEmptyLongOrMostlyChangedLines()
    {
        // Null comes back for two empty lines, for a line of 501 characters, and for two lines
        // sharing no character.
        Assert.Null(WordDiffService.Diff("", ""));
        Assert.Null(WordDiffService.Diff(new string('a', 501), "a"));
        Assert.Null(WordDiffService.Diff("abcd", "wxyz"));
    }
}
