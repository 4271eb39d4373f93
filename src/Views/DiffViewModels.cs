/*
 * Builds the per-row display data for the side-by-side and unified diff layouts from PairedLine
 * and UnifiedLine models. Each row gets its text, its line numbers as strings and theme-resolved
 * brushes, and a removed/added pair also gets word-level highlight ranges. All values are computed
 * once in the constructors and are get-only, so a change of theme or wrapping needs new instances.
 * Brushes come from ThemeBrushResolver through each class's R helper, which substitutes a
 * transparent brush for a missing key.
 */
using System.Collections.Generic;
using MergeMate.Models;
using MergeMate.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;

namespace MergeMate.Views;

/// <summary>
/// View model for a paired row in the side-by-side layout.
/// </summary>
public sealed class PairedLineViewModel
{
    public bool IsSeparator { get; }

    public string LeftContent { get; }
    public string RightContent { get; }

    public string LeftLineNumber { get; }
    public string RightLineNumber { get; }

    public Brush LeftBackgroundBrush { get; }
    public Brush RightBackgroundBrush { get; }

    public Brush LeftTextBrush { get; }
    public Brush RightTextBrush { get; }

    /// <summary>
    /// Character ranges on the left side that changed (empty for non-modification rows).
    /// </summary>
    public IList<TextRange> LeftHighlightRanges { get; }

    /// <summary>
    /// Character ranges on the right side that changed (empty for non-modification rows).
    /// </summary>
    public IList<TextRange> RightHighlightRanges { get; }

    public Brush LeftHighlightBrush { get; }
    public Brush RightHighlightBrush { get; }

    public bool WordWrap { get; }

    public PairedLineViewModel(PairedLine paired, bool wordWrap = false, ElementTheme theme = ElementTheme.Default)
    {
        var left = paired.LeftLine;
        var right = paired.RightLine;
        WordWrap = wordWrap;

        // Only the left line decides the separator flag, so a row with no left line is never a
        // separator.
        IsSeparator = left?.Type == DiffLineType.ContextSeparator;

        LeftContent = left?.Content ?? string.Empty;
        RightContent = right?.Content ?? string.Empty;

        // The left cell shows the left line's LineNumberLeft and the right cell shows the right
        // line's LineNumberRight. A missing side or a null number gives an empty string, so
        // placeholder cells show no number.
        LeftLineNumber = left?.LineNumberLeft?.ToString() ?? string.Empty;
        RightLineNumber = right?.LineNumberRight?.ToString() ?? string.Empty;

        // A null side is a placeholder and gets the placeholder brush regardless of type.
        LeftBackgroundBrush = BrushFor(left?.Type, isPlaceholder: left is null, theme);
        RightBackgroundBrush = BrushFor(right?.Type, isPlaceholder: right is null, theme);

        LeftTextBrush = TextBrushFor(left?.Type, theme);
        RightTextBrush = TextBrushFor(right?.Type, theme);

        // Word highlighting runs only for a Removed line facing an Added line, that is, a modified
        // line shown as a pair. The highlight ranges and brushes are assigned only in this branch,
        // and only when Diff returns a value.
        if (left?.Type == DiffLineType.Removed && right?.Type == DiffLineType.Added)
        {
            // Here left is known to be non-null because its Type matched Removed.
            var ranges = WordDiffService.Diff(left.Content, right.Content);
            if (ranges is not null)
            {
                LeftHighlightRanges = ranges.Value.RemovedRanges;
                RightHighlightRanges = ranges.Value.AddedRanges;
                LeftHighlightBrush = R("RemovedWordHighlightBrush", theme);
                RightHighlightBrush = R("AddedWordHighlightBrush", theme);
            }
        }
    }

    /// <summary>
    /// The placeholder check comes before the type switch, so a missing line never gets a type
    /// colour.
    /// </summary>
    private static Brush BrushFor(DiffLineType? type, bool isPlaceholder, ElementTheme theme) =>
        isPlaceholder ? R("PlaceholderBackgroundBrush", theme) : type switch
        {
            DiffLineType.Added => R("AddedBackgroundBrush", theme),
            DiffLineType.Removed => R("RemovedBackgroundBrush", theme),
            DiffLineType.ContextSeparator => R("SeparatorBackgroundBrush", theme),
            _ => R("PanelBackgroundBrush", theme)
        };

    private static Brush TextBrushFor(DiffLineType? type, ElementTheme theme) =>
        type switch
        {
            DiffLineType.Added => R("AddedTextBrush", theme),
            DiffLineType.Removed => R("RemovedTextBrush", theme),
            DiffLineType.ContextSeparator => R("SeparatorTextBrush", theme),
            _ => R("DefaultTextBrush", theme)
        };

    /// <summary>
    /// The transparent fallback means a missing resource key still yields a usable brush rather
    /// than null.
    /// </summary>
    private static Brush R(string key, ElementTheme theme) =>
        ThemeBrushResolver.ThemeAwareBrush(key, theme) ?? new SolidColorBrush(Colors.Transparent);
}

/// <summary>
/// View model for a row in the unified (single-column) layout.
/// </summary>
public sealed class UnifiedLineViewModel
{
    public bool IsSeparator { get; }
    public string Content { get; }
    public string LeftLineNumber { get; }
    public string RightLineNumber { get; }
    public string Prefix { get; }
    public Brush BackgroundBrush { get; }
    public Brush TextBrush { get; }
    public bool WordWrap { get; }

    public UnifiedLineViewModel(UnifiedLine line, bool wordWrap = false, ElementTheme theme = ElementTheme.Default)
    {
        WordWrap = wordWrap;
        IsSeparator = line.Type == DiffLineType.ContextSeparator;
        Content = line.Content;
        LeftLineNumber = line.LineNumberLeft?.ToString() ?? string.Empty;
        RightLineNumber = line.LineNumberRight?.ToString() ?? string.Empty;
        // Removed rows use a typographic minus rather than a hyphen. Context and separator rows
        // get a single space.
        Prefix = line.Type switch
        {
            DiffLineType.Added => "+",
            DiffLineType.Removed => "−",
            _ => " "
        };
        // This is the same mapping as the side-by-side layout, but with no placeholder case, since
        // a unified row always holds a line.
        BackgroundBrush = line.Type switch
        {
            DiffLineType.Added => R("AddedBackgroundBrush", theme),
            DiffLineType.Removed => R("RemovedBackgroundBrush", theme),
            DiffLineType.ContextSeparator => R("SeparatorBackgroundBrush", theme),
            _ => R("PanelBackgroundBrush", theme)
        };
        TextBrush = line.Type switch
        {
            DiffLineType.Added => R("AddedTextBrush", theme),
            DiffLineType.Removed => R("RemovedTextBrush", theme),
            DiffLineType.ContextSeparator => R("SeparatorTextBrush", theme),
            _ => R("DefaultTextBrush", theme)
        };
    }

    private static Brush R(string key, ElementTheme theme) =>
        ThemeBrushResolver.ThemeAwareBrush(key, theme) ?? new SolidColorBrush(Colors.Transparent);
}

/// <summary>Shared helper to resolve a theme-aware brush from Application resources.</summary>
internal static class ThemeBrushResolver
{
    internal static Brush? ThemeAwareBrush(string key, ElementTheme theme)
    {
        // Every theme other than Dark, including Default, looks in the Light dictionary.
        string dictKey = theme == ElementTheme.Dark ? "Dark" : "Light";
        // Merged dictionaries are searched in order, and the first one holding a Brush under the
        // key wins. A dictionary that lacks the theme entry, or that holds a non-Brush value under
        // the key, is skipped.
        foreach (var dict in Microsoft.UI.Xaml.Application.Current.Resources.MergedDictionaries)
        {
            if (dict.ThemeDictionaries.ContainsKey(dictKey) &&
                dict.ThemeDictionaries[dictKey] is ResourceDictionary themeDict &&
                themeDict.TryGetValue(key, out var value) &&
                value is Brush brush)
                return brush;
        }
        // Null is returned when no merged dictionary has the key, and the callers' R helpers then
        // substitute transparent.
        return null;
    }
}
