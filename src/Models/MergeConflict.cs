/*
 * Holds one three-way conflict hunk: the left, base and right line lists plus a resolution that
 * decides which lines go to output. ResolvedLines turns the current resolution into a new list,
 * and LineRows lines up the three sides by index for side-by-side display. Resolution can be
 * reassigned at any time and starts as Unresolved.
 */
namespace MergeMate.Models;

public sealed class MergeConflict
{
    public Guid Id { get; }
    public IReadOnlyList<string> LeftLines { get; }
    public IReadOnlyList<string> BaseLines { get; }
    public IReadOnlyList<string> RightLines { get; }

    /// <summary>
    /// Unresolved falls to the final catch-all arm of ResolvedLines, so an unresolved conflict
    /// still yields the left lines.
    /// </summary>
    public ConflictResolution Resolution { get; set; } = new ConflictResolution.Unresolved();

    public MergeConflict(Guid id, IReadOnlyList<string> leftLines, IReadOnlyList<string> baseLines, IReadOnlyList<string> rightLines)
    {
        Id = id;
        LeftLines = leftLines;
        BaseLines = baseLines;
        RightLines = rightLines;
    }

    /// <summary>
    /// Any resolution other than Unresolved counts as resolved, including Custom with empty text.
    /// </summary>
    public bool IsResolved => Resolution is not ConflictResolution.Unresolved;

    /// <summary>
    /// Copies each side with ToList or a collection expression, so callers never get the stored
    /// list. Custom text splits on any line ending ("\r\n", '\r' from a TextBox, or '\n'), and
    /// "a\n" gives two lines, the last empty.
    /// </summary>
    public IReadOnlyList<string> ResolvedLines => Resolution switch
    {
        ConflictResolution.UseLeft    => LeftLines.ToList(),
        ConflictResolution.UseRight   => RightLines.ToList(),
        ConflictResolution.UseBase    => BaseLines.ToList(),
        ConflictResolution.UseBoth b  => b.LeftFirst
                                           ? [..LeftLines, ..RightLines]
                                           : [..RightLines, ..LeftLines],
        ConflictResolution.UseAll a   => a.Order switch
        {
            ThreeWayOrder.MineBaseTheirs => [..LeftLines, ..BaseLines, ..RightLines],
            ThreeWayOrder.MineTheirsBase => [..LeftLines, ..RightLines, ..BaseLines],
            ThreeWayOrder.BaseMineTheirs => [..BaseLines, ..LeftLines, ..RightLines],
            ThreeWayOrder.BaseTheirsMine => [..BaseLines, ..RightLines, ..LeftLines],
            ThreeWayOrder.TheirsMineBase => [..RightLines, ..LeftLines, ..BaseLines],
            ThreeWayOrder.TheirsBaseMine => [..RightLines, ..BaseLines, ..LeftLines],
            _                            => LeftLines.ToList(),
        },
        ConflictResolution.Custom c   => c.Text.Split(["\r\n", "\r", "\n"], StringSplitOptions.None),
        _                             => LeftLines.ToList()
    };

    public IReadOnlyList<ConflictLineRow> LineRows
    {
        get
        {
            // The row count is the longest side, so left 3, base 1 and right 2 give 3 rows.
            var count = Math.Max(LeftLines.Count, Math.Max(BaseLines.Count, RightLines.Count));
            // Past its end a shorter side gives null, not an empty string, so row 2 above is
            // (left[2], null, null); the list is rebuilt on every read.
            return Enumerable.Range(0, count).Select(i => new ConflictLineRow(
                i < LeftLines.Count  ? LeftLines[i]  : null,
                i < BaseLines.Count  ? BaseLines[i]  : null,
                i < RightLines.Count ? RightLines[i] : null)).ToList();
        }
    }
}
