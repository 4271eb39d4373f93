/*
 * Models a file under merge as an ordered list of sections, each either plain context lines or a
 * wrapped MergeConflict. A conflict section takes its Id from its conflict. The counters walk the
 * sections on every read, so they reflect resolutions set later.
 */
namespace MergeMate.Models;

public abstract class MergeSection
{
    public abstract Guid Id { get; }

    public sealed class Context : MergeSection
    {
        public override Guid Id        { get; }
        public IReadOnlyList<string> Lines     { get; }
        public int   StartLine { get; }

        public Context(Guid id, IReadOnlyList<string> lines, int startLine)
        { Id = id; Lines = lines; StartLine = startLine; }
    }

    public sealed class Conflict : MergeSection
    {
        /// <summary>
        /// Forwarding to Data keeps the section Id and the conflict Id identical.
        /// </summary>
        public override Guid Id => Data.Id;
        public MergeConflict Data { get; }
        public Conflict(MergeConflict data) => Data = data;
    }
}

public sealed class MergeFile
{
    public string InputPath  { get; }
    public string OutputPath { get; set; }
    public List<MergeSection> Sections { get; }

    public MergeFile(string inputPath, string outputPath, List<MergeSection> sections)
    {
        InputPath  = inputPath;
        OutputPath = outputPath;
        Sections   = sections;
    }

    /// <summary>
    /// Yields conflicts in section order, skipping context sections.
    /// </summary>
    public IEnumerable<MergeConflict> Conflicts =>
        Sections.OfType<MergeSection.Conflict>().Select(c => c.Data);

    public int  UnresolvedCount => Conflicts.Count(c => !c.IsResolved);
    /// <summary>
    /// A file with no conflict sections has a count of 0, so it counts as all resolved.
    /// </summary>
    public bool AllResolved     => UnresolvedCount == 0;
}
