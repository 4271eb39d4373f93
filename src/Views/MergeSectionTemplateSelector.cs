/*
 * Chooses a data template for each merge section: context sections get ContextTemplate, conflict
 * sections get ConflictTemplate, and any other item falls back to the base selector.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace MergeMate.Views;

public sealed class MergeSectionTemplateSelector : DataTemplateSelector
{
    public DataTemplate? ContextTemplate { get; set; }
    public DataTemplate? ConflictTemplate { get; set; }

    protected override DataTemplate? SelectTemplateCore(object item) => item switch
    {
        ContextSectionViewModel => ContextTemplate,
        ConflictSectionViewModel => ConflictTemplate,
        _ => base.SelectTemplateCore(item),
    };
}
