namespace MergeMate.Models;

public enum DiffLineType { Unchanged, Added, Removed, ContextSeparator }

/// <summary>
/// One line of a hunk. A removed line has only a left number, an added line only a right number,
/// and a hunk header (ContextSeparator) has neither.
/// </summary>
public sealed record DiffLine(Guid Id, DiffLineType Type, string Content, int? LineNumberLeft, int? LineNumberRight);

/// <summary>One row of the split view; a side is null where the other side has no counterpart.</summary>
public sealed record PairedLine(Guid Id, DiffLine? LeftLine, DiffLine? RightLine);

/// <summary>The parsed difference between two files; no hunks means the files are identical.</summary>
public sealed record FileDiff(string LeftPath, string RightPath, IReadOnlyList<DiffHunk> Hunks);
