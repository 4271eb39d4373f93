/*
 * Computes a character-level diff between a removed line and its added counterpart, for
 * highlighting. It fills a longest-common-subsequence table, then walks back from the end of both
 * strings. Characters that are not in the common subsequence are collected as indices on each
 * side, and runs of those indices become TextRanges. It returns null when either line is too long
 * or too much of the text differs.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Documents;

namespace MergeMate.Services;

public static class WordDiffService
{
    private const int MaxLineLength = 500;
    private const double MaxChangeFraction = 0.75;

    public static (List<TextRange> RemovedRanges, List<TextRange> AddedRanges)? Diff(
        string removed, string added)
    {
        // The length cap limits the table to at most 501 by 501 cells.
        if (removed.Length > MaxLineLength || added.Length > MaxLineLength)
            return null;

        int m = removed.Length, n = added.Length;
        var dp = new int[m + 1, n + 1];

        for (int i = 1; i <= m; i++)
            for (int j = 1; j <= n; j++)
                dp[i, j] = removed[i - 1] == added[j - 1]
                    ? dp[i - 1, j - 1] + 1
                    : Math.Max(dp[i - 1, j], dp[i, j - 1]);

        var removedOmitted = new HashSet<int>();
        var addedOmitted   = new HashSet<int>();

        int ri = m, ci = n;
        while (ri > 0 || ci > 0)
        {
            if (ri > 0 && ci > 0 && removed[ri - 1] == added[ci - 1])
            {
                ri--; ci--;
            }
            else if (ci > 0 && (ri == 0 || dp[ri, ci - 1] >= dp[ri - 1, ci]))
            {
                addedOmitted.Add(ci - 1);
                ci--;
            }
            else
            {
                removedOmitted.Add(ri - 1);
                ri--;
            }
        }

        int totalLen = Math.Max(m, n);
        int totalCharsChanged = removedOmitted.Count + addedOmitted.Count;
        // The ratio is changed characters over twice the longer length. For "cat" versus "cut",
        // the common subsequence is "ct" and one character changes on each side, so 2/6 ≈ 0.33 and
        // ranges are returned. Two empty strings give null.
        if (totalLen == 0 || (double)totalCharsChanged / (totalLen * 2) >= MaxChangeFraction)
            return null;

        return (BuildRanges(removedOmitted, m), BuildRanges(addedOmitted, n));
    }

    private static List<TextRange> BuildRanges(HashSet<int> indices, int length)
    {
        var ranges = new List<TextRange>();
        // Groups consecutive indices into ranges. For example, indices {1,2,4} in a length-5
        // string give (start 1, length 2) and (start 4, length 1).
        int i = 0;
        while (i < length)
        {
            if (!indices.Contains(i)) { i++; continue; }
            int start = i;
            while (i < length && indices.Contains(i)) i++;
            ranges.Add(new TextRange { StartIndex = start, Length = i - start });
        }
        return ranges;
    }
}
