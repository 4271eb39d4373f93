/*
 * Reads text containing merge conflict markers into an ordered list of context and conflict
 * sections, and writes a fully resolved section list back to a file. It also keeps a short,
 * persisted list of recently opened file pairs. MergeParser walks the lines once with a four-state
 * machine, collecting lines until a marker ends a block. MergeWriter joins context lines and each
 * conflict's resolved lines in section order. RecentFilesService loads its list from JSON in local
 * application data when it is constructed, and rewrites that file after every Add.
 */
using System.Text.Json;
using MergeMate.Models;

namespace MergeMate.Services;

// ---- MergeParser ----

public static class MergeParser
{
    private enum ParseState { Context, InLeft, InBase, InRight }

    public static MergeFile Parse(string filePath) =>
        Parse(System.IO.File.ReadAllText(filePath), filePath);

    /// <summary>
    /// inputPath is only stored in the result, as both of its path arguments, and no content is
    /// read from it.
    /// </summary>
    public static MergeFile Parse(string content, string inputPath)
    {
        var rawLines = content.Split('\n').ToList();
        // Text ending in a newline splits with a trailing empty element, so "a\nb\n" gives a, b
        // and an empty string; dropping that empty string leaves two lines.
        if (rawLines.Count > 0 && rawLines[^1] == "") rawLines.RemoveAt(rawLines.Count - 1);

        var sections = new List<MergeSection>();
        var contextAccum = new List<string>();
        var leftAccum = new List<string>();
        var baseAccum = new List<string>();
        var rightAccum = new List<string>();
        var state = ParseState.Context;
        int lineNum = 1;
        int contextStart = 1;

        void FlushContext()
        {
            // Empty runs add no section, as when a file starts with a marker or two conflicts are
            // adjacent.
            if (contextAccum.Count == 0) return;
            sections.Add(new MergeSection.Context(Guid.NewGuid(), contextAccum.ToList(), contextStart));
            contextAccum.Clear();
        }

        void FlushConflict()
        {
            sections.Add(new MergeSection.Conflict(new MergeConflict(
                Guid.NewGuid(), leftAccum.ToList(), baseAccum.ToList(), rightAccum.ToList())));
            leftAccum.Clear(); baseAccum.Clear(); rightAccum.Clear();
        }

        foreach (var line in rawLines)
        {
            switch (state)
            {
                case ParseState.Context:
                    // Markers are matched by ordinal prefix, so any text after the seven
                    // characters is ignored, and a marker line that switches state is not stored.
                    if (line.StartsWith("<<<<<<<", StringComparison.Ordinal))
                    {
                        FlushContext();
                        state = ParseState.InLeft;
                    }
                    else
                    {
                        contextAccum.Add(line);
                    }
                    break;

                case ParseState.InLeft:
                    // The base marker is optional: without it, the separator moves straight from
                    // left to right and the base stays empty.
                    if (line.StartsWith("|||||||", StringComparison.Ordinal))
                        state = ParseState.InBase;
                    else if (line.StartsWith("=======", StringComparison.Ordinal))
                        state = ParseState.InRight;
                    else
                        leftAccum.Add(line);
                    break;

                case ParseState.InBase:
                    if (line.StartsWith("=======", StringComparison.Ordinal))
                        state = ParseState.InRight;
                    else
                        baseAccum.Add(line);
                    break;

                case ParseState.InRight:
                    if (line.StartsWith(">>>>>>>", StringComparison.Ordinal))
                    {
                        FlushConflict();
                        state = ParseState.Context;
                        contextStart = lineNum + 1;
                    }
                    else
                    {
                        rightAccum.Add(line);
                    }
                    break;
            }
            lineNum++;
        }

        // A marker block left open at end of input is flushed as a conflict, so its lines are kept.
        if (state != ParseState.Context) FlushConflict();
        FlushContext();
        return new MergeFile(inputPath, inputPath, sections);
    }
}

// ---- MergeWriter ----

public static class MergeWriter
{
    public static void Write(MergeFile mergeFile, string outputPath)
    {
        // Saving is refused before anything is written while UnresolvedCount is above zero.
        if (mergeFile.UnresolvedCount > 0)
            throw new MergeWriteException("All conflicts must be resolved before saving.");

        var lines = new List<string>();
        foreach (var section in mergeFile.Sections)
        {
            switch (section)
            {
                case MergeSection.Context ctx:
                    lines.AddRange(ctx.Lines);
                    break;
                case MergeSection.Conflict conflict:
                    // Only a conflict's ResolvedLines reach the output, in place of its whole
                    // marker block.
                    lines.AddRange(conflict.Data.ResolvedLines);
                    break;
            }
        }

        // Each line is written with a '\n' after it, so the file ends with the newline that the
        // parser dropped.
        System.IO.File.WriteAllText(outputPath, string.Concat(lines.Select(l => l + "\n")));
    }
}

public sealed class MergeWriteException : Exception
{
    public MergeWriteException(string message) : base(message) { }
}

// ---- RecentFilesService ----

public sealed class RecentFilesService
{
    private const int MaxCount = 10;

    private static readonly string FilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "MergeMate", "recent.json");

    /// <summary>
    /// Newest pair first, holding at most MaxCount entries after any Add.
    /// </summary>
    public List<RecentFilePair> RecentFiles { get; private set; } = new();

    public RecentFilesService() => Load();

    public void Add(string leftPath, string rightPath)
    {
        var pairs = RecentFiles.ToList();
        // Removing an existing identical pair makes a re-add move it to the front with a new
        // timestamp instead of duplicating it; both paths must match exactly, case included.
        pairs.RemoveAll(p => p.LeftPath == leftPath && p.RightPath == rightPath);
        pairs.Insert(0, new RecentFilePair { LeftPath = leftPath, RightPath = rightPath, Date = DateTime.UtcNow });
        // Adding an eleventh distinct pair drops the oldest and keeps the first ten.
        if (pairs.Count > MaxCount) pairs = pairs.Slice(0, MaxCount);
        RecentFiles = pairs;
        Save(pairs);
    }

    private void Load()
    {
        try
        {
            // A missing file keeps the empty default list; malformed JSON, a read error or a JSON
            // null also leave an empty list.
            if (System.IO.File.Exists(FilePath))
                RecentFiles = JsonSerializer.Deserialize<List<RecentFilePair>>(System.IO.File.ReadAllText(FilePath), JsonOpts) ?? new();
        }
        catch { RecentFiles = new(); }
    }

    private static void Save(List<RecentFilePair> pairs)
    {
        try
        {
            // Any failure while creating the folder or writing is swallowed, so the in-memory list
            // stays updated even when it cannot be saved.
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            System.IO.File.WriteAllText(FilePath, JsonSerializer.Serialize(pairs, JsonOpts));
        }
        catch { }
    }

    private static readonly JsonSerializerOptions JsonOpts = new() { WriteIndented = false };
}
