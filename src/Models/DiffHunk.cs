/*
 * Holds one diff hunk's raw lines and a side-by-side pairing that is built once, in the
 * constructor. The pairing walks the lines in order. Unchanged and separator lines appear on both
 * sides. Each run of removed lines is matched row by row with the run of added lines that follows
 * it, and the shorter side is padded with null.
 */
using System;
using System.Collections.Generic;

namespace MergeMate.Models;

public sealed class DiffHunk
{
    public Guid Id { get; }
    public IReadOnlyList<DiffLine> Lines { get; }
    public int LeftStartLine  { get; }
    public int RightStartLine { get; }

    public IReadOnlyList<PairedLine> PairedLines { get; }

    public DiffHunk(Guid id, IReadOnlyList<DiffLine> lines, int leftStartLine, int rightStartLine)
    {
        Id             = id;
        Lines          = lines;
        LeftStartLine  = leftStartLine;
        RightStartLine = rightStartLine;
        PairedLines    = BuildPairedLines(lines);
    }

    private static List<PairedLine> BuildPairedLines(IReadOnlyList<DiffLine> lines)
    {
        var result = new List<PairedLine>();

        int i = 0;
        while (i < lines.Count)
        {
            var line = lines[i];

            switch (line.Type)
            {
                case DiffLineType.Unchanged:
                case DiffLineType.ContextSeparator:
                    // The same DiffLine object fills both the left and right slots.
                    result.Add(new PairedLine(Guid.NewGuid(), line, line));
                    i++;
                    break;

                // Only added lines directly after this removed run are paired with it. For
                // example, R1 R2 A1 gives (R1, A1) and then (R2, null).
                case DiffLineType.Removed:
                {
                    var removedBlock = new List<DiffLine>();
                    while (i < lines.Count && lines[i].Type == DiffLineType.Removed)
                        removedBlock.Add(lines[i++]);

                    var addedBlock = new List<DiffLine>();
                    while (i < lines.Count && lines[i].Type == DiffLineType.Added)
                        addedBlock.Add(lines[i++]);

                    int max = Math.Max(removedBlock.Count, addedBlock.Count);
                    for (int j = 0; j < max; j++)
                    {
                        result.Add(new PairedLine(
                            Guid.NewGuid(),
                            j < removedBlock.Count ? removedBlock[j] : null,
                            j < addedBlock.Count   ? addedBlock[j]   : null));
                    }
                    break;
                }

                // Reached only when an added line has no removed run before it, so its left side
                // is null.
                case DiffLineType.Added:
                    result.Add(new PairedLine(Guid.NewGuid(), null, line));
                    i++;
                    break;
            }
        }

        return result;
    }
}
