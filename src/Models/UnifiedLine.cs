namespace MergeMate.Models;

/// <summary>
/// One line of a unified diff, tagged with its diff type, its text and an optional line number for
/// each side.
/// </summary>
public sealed class UnifiedLine
{
    /// <summary>
    /// A fresh Guid per instance, while RowId is supplied by the caller and links the line to a
    /// row.
    /// </summary>
    public Guid         Id             { get; } = Guid.NewGuid();
    public Guid         RowId          { get; }
    public DiffLineType Type           { get; }
    public string       Content        { get; }
    public int?         LineNumberLeft { get; }
    public int?         LineNumberRight{ get; }

    public UnifiedLine(Guid rowId, DiffLineType type, string content, int? lineNumberLeft, int? lineNumberRight)
    {
        RowId = rowId; Type = type; Content = content;
        LineNumberLeft = lineNumberLeft; LineNumberRight = lineNumberRight;
    }
}
