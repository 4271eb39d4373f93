using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace MergeMate.Views;

/// <summary>
/// Data template selector that returns separator or normal template
/// depending on whether the paired line is a context separator.
/// </summary>
public sealed class DiffRowTemplateSelector : DataTemplateSelector
{
    public DataTemplate? SeparatorTemplate { get; set; }
    public DataTemplate? RowTemplate { get; set; }

    protected override DataTemplate? SelectTemplateCore(object item)
    {
        // Only PairedLineViewModel items get a custom template. A null template property yields
        // null, leaving the choice to the host control.
        if (item is PairedLineViewModel pvm)
            return pvm.IsSeparator ? SeparatorTemplate : RowTemplate;
        // Other item types defer to the base selector, so this selector can share a list with
        // unrelated items.
        return base.SelectTemplateCore(item);
    }
}

/// <summary>
/// Data template selector for the unified (single-column) layout.
/// </summary>
public sealed class UnifiedRowTemplateSelector : DataTemplateSelector
{
    public DataTemplate? SeparatorTemplate { get; set; }
    public DataTemplate? RowTemplate { get; set; }

    protected override DataTemplate? SelectTemplateCore(object item)
    {
        // Separator rows and normal rows get different templates, matching the paired selector so
        // both layouts render separators the same way.
        if (item is UnifiedLineViewModel uvm)
            return uvm.IsSeparator ? SeparatorTemplate : RowTemplate;
        return base.SelectTemplateCore(item);
    }
}
