/*
 * Shows a merge file as a list of context and conflict blocks and lets the user resolve each
 * conflict. On navigation the page takes the MainWindow passed as the parameter, uses its merge
 * view model and subscribes to PropertyChanged. Every change rebuilds the whole list through the
 * dispatcher queue. Each resolution button carries its conflict's Guid in Tag, and each handler
 * turns that Guid into a ConflictResolution, hands it to the view model, then refreshes. The
 * section wrapper classes are immutable snapshots that are rebuilt on each refresh and expose
 * derived labels and visibilities for binding.
 */
using MergeMate.Models;
using MergeMate.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using WinRT;

namespace MergeMate.Views;

public sealed partial class MergePage : Page
{
    /// <summary>
    /// Null when the navigation parameter is not a MainWindow; the null-conditional calls in the
    /// handlers then do nothing.
    /// </summary>
    private MainWindow? _mainWindow;
    private MergeViewModel? _vm;

    public MergePage()
    {
        InitializeComponent();
    }

    protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
        _mainWindow = e.Parameter as MainWindow;
        _vm = _mainWindow?.MergeVM;
        // Without a view model nothing is subscribed and the page stays blank.
        if (_vm is null) return;

        _vm.PropertyChanged += Vm_PropertyChanged;
        RefreshView();
    }

    protected override void OnNavigatedFrom(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
        if (_vm is not null)
        {
            // Pairs with the subscription made on each visit, so returning to the page leaves
            // exactly one handler attached.
            _vm.PropertyChanged -= Vm_PropertyChanged;
        }
    }

    private void Vm_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Queues the refresh on the page's dispatcher so controls are touched on their own thread
        // whatever thread raised the event; each property change queues a separate full refresh.
        DispatcherQueue.TryEnqueue(RefreshView);
    }

    private void RefreshView()
    {
        if (_vm is null) return;

        // Loading ring
        LoadingRing.IsActive = _vm.IsLoading;
        LoadingRing.Visibility = _vm.IsLoading ? Visibility.Visible : Visibility.Collapsed;

        // Error message
        if (!string.IsNullOrEmpty(_vm.ErrorMessage))
        {
            ErrorLabel.Text = _vm.ErrorMessage;
            ErrorLabel.Visibility = Visibility.Visible;
            // Returning here leaves the list, status text and Save button as the previous refresh
            // set them.
            return;
        }
        ErrorLabel.Visibility = Visibility.Collapsed;

        // The same happens while no file is loaded yet.
        if (_vm.MergeFile is null) return;

        MergeListView.Visibility = Visibility.Visible;

        // Build view models for display
        var items = BuildSectionViewModels(_vm.MergeFile);
        // A new list each time makes the ListView rebuild every item; the wrappers are snapshots,
        // so this is the only way resolution changes reach the screen.
        MergeListView.ItemsSource = items;

        // Status + save button
        StatusLabel.Text = _vm.StatusText;
        SaveButton.IsEnabled = _vm.AllResolved;
    }

    /// <summary>
    /// Walks the sections in order and numbers conflicts only among conflicts. For example,
    /// Context, Conflict, Context, Conflict gives the headers "Conflict 1 of 2" and "Conflict 2 of
    /// 2". A section of any other type adds no item.
    /// </summary>
    private List<object> BuildSectionViewModels(MergeFile file)
    {
        var items = new List<object>();
        int totalConflicts = file.Sections.OfType<MergeSection.Conflict>().Count();
        int conflictIndex = 0;

        foreach (var section in file.Sections)
        {
            switch (section)
            {
                case MergeSection.Context ctx:
                    items.Add(new ContextSectionViewModel(ctx.Lines));
                    break;
                case MergeSection.Conflict conflict:
                    items.Add(new ConflictSectionViewModel(
                        conflict.Data,
                        conflictIndex++,
                        totalConflicts));
                    break;
            }
        }
        return items;
    }

    // --- Resolution actions ---

    private void UseOurs_Click(object sender, RoutedEventArgs e)
    {
        if (GetConflictId(sender) is { } id)
            Resolve(id, new ConflictResolution.UseLeft());
    }

    private void UseTheirs_Click(object sender, RoutedEventArgs e)
    {
        if (GetConflictId(sender) is { } id)
            Resolve(id, new ConflictResolution.UseRight());
    }

    private void UseBoth_Click(object sender, RoutedEventArgs e)
    {
        if (GetConflictId(sender) is { } id)
            Resolve(id, new ConflictResolution.UseBoth(true));
    }

    private void UseBase_Click(object sender, RoutedEventArgs e)
    {
        if (GetConflictId(sender) is { } id)
            Resolve(id, new ConflictResolution.UseBase());
    }

    private void UseAll_Click(object sender, RoutedEventArgs e)
    {
        if (GetConflictId(sender) is { } id)
            Resolve(id, new ConflictResolution.UseAll(ThreeWayOrder.MineBaseTheirs));
    }

    private async void EditManually_Click(object sender, RoutedEventArgs e)
    {
        // The event handler is async void because it awaits the dialog.
        if (GetConflictId(sender) is not { } id) return;

        // Pre-fill with the conflicting lines of every side
        var conflict = _vm?.MergeFile?.Conflicts.FirstOrDefault(c => c.Id == id);
        if (conflict is null) return;

        // With a common ancestor the text runs Mine, Base, Theirs, otherwise Mine then Theirs, one
        // line per entry. For example, left ["a"], base ["b"] and right ["c"] give "a\nb\nc".
        string prefill = conflict.BaseLines.Count > 0
            ? string.Join("\n", conflict.LeftLines.Concat(conflict.BaseLines).Concat(conflict.RightLines))
            : string.Join("\n", conflict.LeftLines.Concat(conflict.RightLines));

        var textBox = new TextBox
        {
            Text = prefill,
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            FontFamily = new Microsoft.UI.Xaml.Media.FontFamily("Cascadia Code, Consolas, monospace"),
            MinHeight = 200,
            Width = 480
        };

        // ContentDialog needs the page's XamlRoot to know where to appear.
        var dialog = new ContentDialog
        {
            Title = "Edit Resolution",
            Content = textBox,
            PrimaryButtonText = "Use This",
            CloseButtonText = "Cancel",
            XamlRoot = this.XamlRoot,
            DefaultButton = ContentDialogButton.Primary
        };

        var result = await dialog.ShowAsync();
        // Cancel or any other dismissal leaves the conflict unchanged.
        if (result == ContentDialogResult.Primary)
        {
            Resolve(id, new ConflictResolution.Custom(textBox.Text));
        }
    }

    private void FlipBoth_Click(object sender, RoutedEventArgs e)
    {
        if (GetConflictId(sender) is not { } id) return;
        var conflict = _vm?.MergeFile?.Conflicts.FirstOrDefault(c => c.Id == id);
        // Acts only when the conflict already uses both sides; the new resolution keeps both sides
        // but reverses their order.
        if (conflict?.Resolution is ConflictResolution.UseBoth current)
        {
            Resolve(id, new ConflictResolution.UseBoth(!current.LeftFirst));
        }
    }

    private void CycleAll_Click(object sender, RoutedEventArgs e)
    {
        if (GetConflictId(sender) is not { } id) return;
        var conflict = _vm?.MergeFile?.Conflicts.FirstOrDefault(c => c.Id == id);
        // Acts only on an existing UseAll resolution, replacing it with the order's Next value.
        if (conflict?.Resolution is ConflictResolution.UseAll current)
        {
            Resolve(id, new ConflictResolution.UseAll(current.Order.Next()));
        }
    }

    private void Change_Click(object sender, RoutedEventArgs e)
    {
        // Setting the conflict back to Unresolved clears its current choice.
        if (GetConflictId(sender) is { } id)
            Resolve(id, new ConflictResolution.Unresolved());
    }

    private void Resolve(System.Guid conflictId, ConflictResolution resolution)
    {
        _vm?.Resolve(conflictId, resolution);
        // Refreshes at once, in addition to any refresh queued by the view model's
        // PropertyChanged.
        RefreshView();
    }

    private static System.Guid? GetConflictId(object sender)
    {
        // Only a Button whose Tag holds a Guid yields an id; any other sender gives null and the
        // calling handler does nothing.
        if (sender is Button { Tag: System.Guid id })
            return id;
        return null;
    }

    // --- Toolbar ---

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        // Resets the view model before navigating, so the welcome page does not see the finished
        // merge.
        _vm?.Reset();
        _mainWindow?.NavigateToWelcome();
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        _vm?.SaveCommand.Execute(null);
    }
}

// --- Section view models (lightweight wrappers for binding) ---

public sealed class ContextSectionViewModel
{
    public ContextSectionViewModel(IReadOnlyList<string> lines)
    {
        Lines = lines;
    }

    public IReadOnlyList<string> Lines { get; }
}

/// <summary>
/// A read-only snapshot of one conflict, built per refresh, because nothing here observes later
/// changes to the conflict.
/// </summary>
public sealed class ConflictSectionViewModel
{
    private readonly ConflictResolution _resolution;

    public ConflictSectionViewModel(MergeConflict conflict, int index, int total)
    {
        _resolution = conflict.Resolution;
        ConflictId = conflict.Id;
        // The index is zero-based, so the header adds one.
        ConflictHeader = $"Conflict {index + 1} of {total}";
        // The base is decided from BaseLines being non-empty, not from the row values.
        HasBase = conflict.BaseLines.Count > 0;
        IsResolved = conflict.IsResolved;

        // Passing HasBase lets each row blank its Base cell when there is no common ancestor.
        LineRows = conflict.LineRows
            .Select(r => new ConflictRowViewModel(r.Mine, r.Base, r.Theirs, HasBase))
            .ToList();

        ResolvedLines = conflict.ResolvedLines;
    }

    public Guid ConflictId { get; }
    public string ConflictHeader { get; }
    public IReadOnlyList<ConflictRowViewModel> LineRows { get; }
    public IReadOnlyList<string> ResolvedLines { get; }
    public bool HasBase { get; }
    public bool IsResolved { get; }

    /// <summary>
    /// Dims the Base column instead of hiding it when there is no common ancestor.
    /// </summary>
    public double BaseColumnOpacity => HasBase ? 1.0 : 0.35;
    public Visibility HasBaseVisibility => HasBase ? Visibility.Visible : Visibility.Collapsed;
    public Visibility IsResolvedVisibility => IsResolved ? Visibility.Visible : Visibility.Collapsed;
    public Visibility IsUnresolvedVisibility => IsResolved ? Visibility.Collapsed : Visibility.Visible;
    public Visibility IsUseBothVisibility => _resolution is ConflictResolution.UseBoth ? Visibility.Visible : Visibility.Collapsed;
    public Visibility IsUseAllVisibility => _resolution is ConflictResolution.UseAll ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Unresolved and any other resolution fall to the discard and show no label.
    /// </summary>
    public string ResolvedLabel => _resolution switch
    {
        ConflictResolution.UseLeft => "Using Mine",
        ConflictResolution.UseRight => "Using Theirs",
        ConflictResolution.UseBase => "Using Base (Common Ancestor)",
        ConflictResolution.UseBoth { LeftFirst: true } => "Using Both — Mine then Theirs",
        ConflictResolution.UseBoth { LeftFirst: false } => "Using Both — Theirs then Mine",
        ConflictResolution.UseAll { Order: var o } => $"Using All Three — {o.Label()}",
        ConflictResolution.Custom => "Custom Edit",
        _ => string.Empty
    };

    /// <summary>
    /// Names the current order of a UseBoth resolution; every other resolution yields "Theirs then
    /// Mine".
    /// </summary>
    public string FlipLabel => _resolution is ConflictResolution.UseBoth { LeftFirst: true }
        ? "Mine then Theirs"
        : "Theirs then Mine";

    /// <summary>
    /// Empty unless the resolution is UseAll.
    /// </summary>
    public string CycleLabel => _resolution is ConflictResolution.UseAll { Order: var o }
        ? o.Label()
        : string.Empty;
}

/// <summary>
/// One row of a conflict's Mine, Base and Theirs columns; a side past the end of its lines shows
/// empty.
/// </summary>
public sealed class ConflictRowViewModel
{
    public ConflictRowViewModel(string? mine, string? @base, string? theirs, bool hasBase)
    {
        Mine = mine ?? string.Empty;
        // A conflict without a common ancestor leaves the Base column empty.
        Base = hasBase ? @base ?? string.Empty : string.Empty;
        Theirs = theirs ?? string.Empty;
    }

    public string Mine { get; }
    public string Base { get; }
    public string Theirs { get; }
}
