using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MergeMate.Models;

namespace MergeMate.Services;

/// <summary>
/// Parses unified diff output (produced by <c>git diff</c> or <c>diff -u</c>)
/// into a <see cref="FileDiff"/> with per-line numbering.
/// </summary>
public static partial class DiffParser
{
    /// <summary>
    /// Only the two start numbers are captured. The counts after the commas are optional and
    /// ignored, so "@@ -5 +5 @@" matches, and a hunk's length comes from the lines that follow.
    /// </summary>
    [GeneratedRegex(@"@@ -(\d+)(?:,\d+)? \+(\d+)(?:,\d+)? @@", RegexOptions.Compiled)]
    private static partial Regex HunkHeaderRegex();

    public static FileDiff Parse(string unifiedDiff, string leftPath, string rightPath)
    {
        var hunks = new List<DiffHunk>();
        var currentLines = new List<DiffLine>();
        int leftLine = 0, rightLine = 0;
        int startLeft = 0, startRight = 0;
        bool inHunk = false;

        // The split is on '\n' only, so CRLF input keeps a trailing '\r' in each line's text. A
        // final empty piece from a trailing newline matches no branch and is dropped.
        foreach (var raw in unifiedDiff.Split('\n'))
        {
            if (raw.StartsWith("@@", StringComparison.Ordinal))
            {
                // Save any pending hunk lines
                if (inHunk && currentLines.Count > 0)
                {
                    // The list is copied because currentLines is cleared and reused for the next
                    // hunk.
                    hunks.Add(new DiffHunk(Guid.NewGuid(), currentLines.ToList(), startLeft, startRight));
                    currentLines.Clear();
                }

                // A header the regex can't match yields (0, 0), so that hunk's numbering starts at
                // zero.
                var (ls, rs) = ParseHunkHeader(raw);
                leftLine = ls;
                rightLine = rs;
                startLeft = ls;
                startRight = rs;
                inHunk = true;

                // The hunk header itself becomes a separator row
                currentLines.Add(new DiffLine(Guid.NewGuid(), DiffLineType.ContextSeparator, raw, null, null));
            }
            else if (inHunk)
            {
                // git writes its "--- a/…" and "+++ b/…" lines only before the first "@@", so inside
                // a hunk "---" is a removed line starting "--", and "+++" an added one starting "++".
                // Lines before the first header and lines with any other prefix, such as "\ No
                // newline", are skipped. Added lines advance only the right counter, removed only
                // the left, context both. For "@@ -10,2 +10,3 @@" followed by " a", "+b", " c": a
                // is 10/10, b is -/11, c is 11/12.
                if (raw.StartsWith('+'))
                {
                    currentLines.Add(new DiffLine(Guid.NewGuid(), DiffLineType.Added, raw[1..], null, rightLine++));
                }
                else if (raw.StartsWith('-'))
                {
                    currentLines.Add(new DiffLine(Guid.NewGuid(), DiffLineType.Removed, raw[1..], leftLine++, null));
                }
                else if (raw.StartsWith(' '))
                {
                    currentLines.Add(new DiffLine(Guid.NewGuid(), DiffLineType.Unchanged, raw[1..], leftLine++, rightLine++));
                }
            }
        }

        // The last hunk has no following header to flush it.
        if (inHunk && currentLines.Count > 0)
        {
            hunks.Add(new DiffHunk(Guid.NewGuid(), currentLines.ToList(), startLeft, startRight));
        }

        return new FileDiff(leftPath, rightPath, hunks);
    }

    private static (int left, int right) ParseHunkHeader(string header)
    {
        var m = HunkHeaderRegex().Match(header);
        if (!m.Success) return (0, 0);
        return (int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value));
    }
}
