namespace MergeMate.Models;

/// <summary>How a conflict is resolved; Left is Mine and Right is Theirs.</summary>
public abstract record ConflictResolution
{
    public sealed record Unresolved : ConflictResolution;
    public sealed record UseLeft : ConflictResolution;
    public sealed record UseRight : ConflictResolution;
    public sealed record UseBase : ConflictResolution;
    public sealed record UseBoth(bool LeftFirst) : ConflictResolution;
    public sealed record UseAll(ThreeWayOrder Order) : ConflictResolution;
    public sealed record Custom(string Text) : ConflictResolution;
}

/// <summary>The order in which Use All Three joins the three sides.</summary>
public enum ThreeWayOrder
{
    MineBaseTheirs,
    MineTheirsBase,
    BaseMineTheirs,
    BaseTheirsMine,
    TheirsMineBase,
    TheirsBaseMine,
}

public static class ThreeWayOrderExtensions
{
    /// <summary>The next order in declaration order; the last wraps to the first.</summary>
    public static ThreeWayOrder Next(this ThreeWayOrder order) =>
        (ThreeWayOrder)(((int)order + 1) % Enum.GetValues<ThreeWayOrder>().Length);

    /// <summary>The order in words, such as "Mine → Base → Theirs".</summary>
    public static string Label(this ThreeWayOrder order) => order switch
    {
        ThreeWayOrder.MineBaseTheirs => "Mine → Base → Theirs",
        ThreeWayOrder.MineTheirsBase => "Mine → Theirs → Base",
        ThreeWayOrder.BaseMineTheirs => "Base → Mine → Theirs",
        ThreeWayOrder.BaseTheirsMine => "Base → Theirs → Mine",
        ThreeWayOrder.TheirsMineBase => "Theirs → Mine → Base",
        _                            => "Theirs → Base → Mine",
    };
}

/// <summary>One row of a conflict's three columns; a side is null past the end of its lines.</summary>
public sealed record ConflictLineRow(string? Mine, string? Base, string? Theirs);
