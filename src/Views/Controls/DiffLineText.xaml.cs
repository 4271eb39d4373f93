/*
 * Renders one diff line as text, with an optional foreground brush and a background highlight over
 * chosen character ranges. LineText, LineForeground, HighlightRanges and HighlightBrush all share
 * one change callback, so a change to any of them redraws the text, colour and highlights
 * together. WordWrap has its own callback and only switches the wrapping mode. Highlights appear
 * only once both a non-empty range list and a brush have been set, in either order.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Documents;

namespace MergeMate.Views.Controls;

public sealed partial class DiffLineText : UserControl
{
    public static readonly DependencyProperty WordWrapProperty =
        DependencyProperty.Register(nameof(WordWrap), typeof(bool), typeof(DiffLineText),
            new PropertyMetadata(false, OnWordWrapChanged));

    public bool WordWrap
    {
        get => (bool)GetValue(WordWrapProperty);
        set => SetValue(WordWrapProperty, value);
    }

    /// <summary>
    /// Maps the new bool straight to Wrap or NoWrap; it leaves the text and highlights alone.
    /// </summary>
    static void OnWordWrapChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is DiffLineText uc)
            uc.TextContent.TextWrapping = (bool)e.NewValue ? TextWrapping.Wrap : TextWrapping.NoWrap;
    }

    public DiffLineText()
    {
        InitializeComponent();
        // The theme font size is read once here, so later changes to that value do not reach
        // controls that already exist.
        TextContent.FontSize = Styling.AppTheme.DefaultFontSize;
    }

    public static readonly DependencyProperty LineTextProperty =
        DependencyProperty.Register(nameof(LineText), typeof(string), typeof(DiffLineText),
            new PropertyMetadata(string.Empty, OnAnyChanged));

    public string LineText
    {
        get => (string)GetValue(LineTextProperty);
        set => SetValue(LineTextProperty, value);
    }

    public static readonly DependencyProperty LineForegroundProperty =
        DependencyProperty.Register(nameof(LineForeground), typeof(Brush), typeof(DiffLineText),
            new PropertyMetadata(null, OnAnyChanged));

    public Brush? LineForeground
    {
        get => (Brush?)GetValue(LineForegroundProperty);
        set => SetValue(LineForegroundProperty, value);
    }

    public static readonly DependencyProperty HighlightRangesProperty =
        DependencyProperty.Register(nameof(HighlightRanges), typeof(IList<TextRange>), typeof(DiffLineText),
            new PropertyMetadata(null, OnAnyChanged));

    public IList<TextRange>? HighlightRanges
    {
        get => (IList<TextRange>?)GetValue(HighlightRangesProperty);
        set => SetValue(HighlightRangesProperty, value);
    }

    public static readonly DependencyProperty HighlightBrushProperty =
        DependencyProperty.Register(nameof(HighlightBrush), typeof(Brush), typeof(DiffLineText),
            new PropertyMetadata(null, OnAnyChanged));
    public Brush? HighlightBrush
    {
        get => (Brush?)GetValue(HighlightBrushProperty);
        set => SetValue(HighlightBrushProperty, value);
    }

    /// <summary>
    /// A change to any of the four display properties rebuilds the whole display rather than
    /// patching only the changed part.
    /// </summary>
    static void OnAnyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is DiffLineText uc) uc.UpdateDisplay();
    }

    void UpdateDisplay()
    {
        // A null LineText is shown as an empty line.
        TextContent.Text = LineText ?? string.Empty;
        // A null brush leaves the current foreground in place instead of resetting it.
        if (LineForeground is not null)
            TextContent.Foreground = LineForeground;

        // Clearing first stops highlighters from piling up over repeated updates, so each call
        // leaves zero or one highlighter. For example, two ranges with a brush give one
        // highlighter holding both ranges, while the same ranges with a null brush give none.
        TextContent.TextHighlighters.Clear();
        if (HighlightRanges is { Count: > 0 } && HighlightBrush is not null)
        {
            var highlighter = new TextHighlighter { Background = HighlightBrush };
            foreach (var r in HighlightRanges) highlighter.Ranges.Add(r);
            TextContent.TextHighlighters.Add(highlighter);
        }
    }
}
