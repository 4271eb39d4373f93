using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace MergeMate.Styling;

/// <summary>
/// Centralised colour palette and layout constants for the diff panels.
/// Colours are looked up in the app's theme resource dictionary on each access.
/// </summary>
public static class AppTheme
{
    /// <summary>Default app font size for the diff panels (reads from settings, falls back to 13).</summary>
    public static double DefaultFontSize => Services.UserSettings.GetInt(Services.UserSettings.KeyDiffFont, 13);

    /// <summary>Gutter column width (line number + change-type symbol).</summary>
    public const double GutterWidth = 44;

    /// <summary>Minimum row height to keep gutter / text / gutter aligned.</summary>
    public const double RowMinHeight = 20;

    /// <summary>Monospace font shared by all panels.</summary>
    public const string CodeFontFamily  = "Cascadia Code, Consolas, Courier New, monospace";

    // ── Theme-aware brush helpers ───────────────────────────────────────────
    // These read from Application.Current.Resources; a missing or non-brush
    // resource yields a transparent brush.

    public static SolidColorBrush Get(string key)
    {
        // The brush is looked up on every read, so a changed resource dictionary takes effect on
        // the next access. Callers that keep a brush won't see later changes. A key that is
        // missing or holds a non-SolidColorBrush resource doesn't throw.
        if (Application.Current.Resources.TryGetValue(key, out var r) && r is SolidColorBrush br)
            return br;
        // Each miss returns a new transparent brush, so a misspelt key hides the colour silently
        // instead of failing.
        return new SolidColorBrush(Colors.Transparent);
    }

    /// <summary>Row background for added lines.</summary>
    public static SolidColorBrush AddedBackground       => Get("AddedBackgroundBrush");
    /// <summary>Row background for removed lines.</summary>
    public static SolidColorBrush RemovedBackground     => Get("RemovedBackgroundBrush");
    /// <summary>Row background for conflict lines.</summary>
    public static SolidColorBrush ConflictBackground    => Get("ConflictBackgroundBrush");
    /// <summary>Panel background.</summary>
    public static SolidColorBrush PanelBackground       => Get("PanelBackgroundBrush");
    /// <summary>Row background for separator lines.</summary>
    public static SolidColorBrush SeparatorBackground   => Get("SeparatorBackgroundBrush");
    /// <summary>Row background for placeholder lines.</summary>
    public static SolidColorBrush PlaceholderBackground => Get("PlaceholderBackgroundBrush");

    /// <summary>Text on added-line rows.</summary>
    public static SolidColorBrush AddedText      => Get("AddedTextBrush");
    /// <summary>Text on removed-line rows.</summary>
    public static SolidColorBrush RemovedText    => Get("RemovedTextBrush");
    /// <summary>Text on conflict-line rows.</summary>
    public static SolidColorBrush ConflictText   => Get("ConflictTextBrush");
    /// <summary>Text on context-separator rows.</summary>
    public static SolidColorBrush SeparatorText  => Get("SeparatorTextBrush");
    /// <summary>Panel default foreground.</summary>
    public static SolidColorBrush DefaultText    => Get("DefaultTextBrush");

    /// <summary>Gutter background.</summary>
    public static SolidColorBrush GutterBackground => Get("GutterBackgroundBrush");
    /// <summary>Gutter line-number and symbol text.</summary>
    public static SolidColorBrush GutterText        => Get("GutterTextBrush");
    /// <summary>Divider between the diff panels.</summary>
    public static SolidColorBrush PanelDivider      => Get("PanelDividerBrush");
    /// <summary>Resolve button background.</summary>
    public static SolidColorBrush ResolveButton     => Get("ResolveButtonBrush");
}
