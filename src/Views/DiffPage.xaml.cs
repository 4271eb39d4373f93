/*
 * Shows a diff between two files, drawing all of its state from the view model that the window
 * passed in as the navigation parameter. On arrival the page listens to the view model's
 * PropertyChanged and to theme changes. Each event queues RefreshView on the page's dispatcher,
 * and RefreshView rebuilds the whole view from view-model state: headers, counts, search bar,
 * toggle icons, the state overlay and the row list. Buttons and keys mostly forward to view-model
 * commands or methods. Leaving the page removes both handlers.
 */
using MergeMate.Models;
using MergeMate.ViewModels;
using MergeMate.Views.Controls;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using Windows.System;
using Windows.UI.Core;

namespace MergeMate.Views;

public sealed partial class DiffPage : Page
{
    /// <summary>
    /// The window from the navigation parameter, used to reach the view model and to navigate back.
    /// </summary>
    private MainWindow? _mainWindow;
    private DiffViewModel? _vm;

    public DiffPage()
    {
        InitializeComponent();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        // If the parameter is not a MainWindow, both fields stay null and nothing is wired up,
        // which is why every handler checks _vm first.
        _mainWindow = e.Parameter as MainWindow;
        _vm         = _mainWindow?.DiffVM;

        if (_vm is null) return;

        // OnNavigatedFrom removes these same handlers, so a later visit does not add a second
        // subscription and refresh twice.
        _vm.PropertyChanged += Vm_PropertyChanged;
        ActualThemeChanged  += OnActualThemeChanged;
        RefreshView();
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
        if (_vm is not null)
            _vm.PropertyChanged -= Vm_PropertyChanged;

        ActualThemeChanged -= OnActualThemeChanged;
    }

    /// <summary>
    /// Rows are rebuilt on a theme change because each row view model takes ActualTheme when it is
    /// built.
    /// </summary>
    private void OnActualThemeChanged(FrameworkElement sender, object args)
        => DispatcherQueue.TryEnqueue(RefreshView);

    /// <summary>
    /// Each changed property queues a full refresh, so a burst of changes queues one refresh per
    /// change.
    /// </summary>
    private void Vm_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        => DispatcherQueue.TryEnqueue(RefreshView);

    private void RefreshView()
    {
        // The method sets everything from scratch on each call, so it can run any number of times
        // in any order.
        if (_vm is null) return;

        // ── Header ────────────────────────────────────────────────────────────
        LeftHeaderLabel.Text  = System.IO.Path.GetFileName(_vm.LeftPath);
        RightHeaderLabel.Text = System.IO.Path.GetFileName(_vm.RightPath);

        if (_vm.IsIdentical)
        {
            AddedStat.Visibility     = Visibility.Collapsed;
            RemovedStat.Visibility   = Visibility.Collapsed;
            IdenticalStat.Visibility = Visibility.Visible;
        }
        else
        {
            AddedStat.Text            = $"+{_vm.AddedCount}";
            RemovedStat.Text          = $"−{_vm.RemovedCount}";
            AddedStat.Visibility      = Visibility.Visible;
            RemovedStat.Visibility    = Visibility.Visible;
            IdenticalStat.Visibility  = Visibility.Collapsed;
        }

        HunkLabel.Text = _vm.HunkLabel;

        // ── Search bar ────────────────────────────────────────────────────────
        SearchBarRow.Height = new GridLength(_vm.IsSearching ? 32 : 0);
        MatchLabel.Text     = _vm.MatchLabel;

        // Highlight the find icon while searching
        FindIcon.Foreground = _vm.IsSearching
            ? (Microsoft.UI.Xaml.Media.Brush)(Microsoft.UI.Xaml.Application.Current.Resources["ResolveButtonBrush"] ?? new Microsoft.UI.Xaml.Media.SolidColorBrush())
            : (Microsoft.UI.Xaml.Media.Brush)(Microsoft.UI.Xaml.Application.Current.Resources["GutterTextBrush"] ?? new Microsoft.UI.Xaml.Media.SolidColorBrush());

        // ── Toggle button states ──────────────────────────────────────────────
        WhitespaceIcon.Foreground = _vm.IgnoreWhitespace
            ? (Microsoft.UI.Xaml.Media.Brush)(Microsoft.UI.Xaml.Application.Current.Resources["ResolveButtonBrush"] ?? new Microsoft.UI.Xaml.Media.SolidColorBrush())
            : (Microsoft.UI.Xaml.Media.Brush)(Microsoft.UI.Xaml.Application.Current.Resources["GutterTextBrush"] ?? new Microsoft.UI.Xaml.Media.SolidColorBrush());

        WordWrapIcon.Foreground = _vm.WordWrap
            ? (Microsoft.UI.Xaml.Media.Brush)(Microsoft.UI.Xaml.Application.Current.Resources["ResolveButtonBrush"] ?? new Microsoft.UI.Xaml.Media.SolidColorBrush())
            : (Microsoft.UI.Xaml.Media.Brush)(Microsoft.UI.Xaml.Application.Current.Resources["GutterTextBrush"] ?? new Microsoft.UI.Xaml.Media.SolidColorBrush());

        ViewModeIcon.Glyph = _vm.ViewModeIsSplit ? "\uE8A9" : "\uE8CF";

        // ── State panels ──────────────────────────────────────────────────────
        bool showOverlay = _vm.IsLoading
                        || _vm.ErrorMessage is { Length: > 0 }
                        || _vm.IsIdentical;

        // The overlay shows while loading, when ErrorMessage has at least one character, or when
        // the files are identical. A null or zero-length message counts as no error.
        StateOverlay.Visibility = showOverlay ? Visibility.Visible : Visibility.Collapsed;
        // Both lists are hidden first, so each early return below leaves neither list visible.
        SplitListView.Visibility   = Visibility.Collapsed;
        UnifiedListView.Visibility = Visibility.Collapsed;

        LoadingRing.IsActive = _vm.IsLoading;
        LoadingRing.Visibility = _vm.IsLoading ? Visibility.Visible : Visibility.Collapsed;

        if (_vm.ErrorMessage is { Length: > 0 })
        {
            ErrorLabel.Text        = _vm.ErrorMessage;
            ErrorPanel.Visibility  = Visibility.Visible;
            return;
        }
        ErrorPanel.Visibility = Visibility.Collapsed;

        // When not loading and without an error but FileDiff is still null, the page keeps the
        // overlay and shows no list.
        if (_vm.IsLoading || _vm.FileDiff is null) return;

        if (_vm.IsIdentical)
        {
            IdenticalPanel.Visibility = Visibility.Visible;
            // Export is turned off only here. The last line of the method turns it back on
            // whenever a list is shown.
            ExportButton.IsEnabled    = false;
            return;
        }
        IdenticalPanel.Visibility = Visibility.Collapsed;

        // ── Diff list ─────────────────────────────────────────────────────────
        if (_vm.ViewModeIsSplit)
        {
            SplitListView.Visibility = Visibility.Visible;
            SplitListView.ItemsSource = BuildSplitRows(_vm.AllRows);
        }
        else
        {
            UnifiedListView.Visibility = Visibility.Visible;
            UnifiedListView.ItemsSource = BuildUnifiedRows(_vm.UnifiedLines);
        }

        // A new ItemsSource sends the list back to the top, so it is scrolled to the current change
        // or match.
        var shownList = _vm.ViewModeIsSplit ? SplitListView : UnifiedListView;
        // RowToShow indexes the list that was just built: AllRows in split view and UnifiedLines
        // in unified view. It must lie within that list's item count.
        if (_vm.RowToShow is int row)
            shownList.ScrollIntoView(shownList.Items[row], ScrollIntoViewAlignment.Leading);

        ExportButton.IsEnabled = !_vm.IsIdentical;
    }

    // ── Row view-model builders ───────────────────────────────────────────────

    private List<PairedLineViewModel> BuildSplitRows(IReadOnlyList<PairedLine> rows)
        => rows.Select(r => new PairedLineViewModel(r, _vm?.WordWrap ?? false, ActualTheme)).ToList();

    /// <summary>
    /// Word wrap and theme are fixed in each row view model when it is built, so changing either
    /// one means building a new list, and every RefreshView does that.
    /// </summary>
    private List<UnifiedLineViewModel> BuildUnifiedRows(IReadOnlyList<UnifiedLine> lines)
        => lines.Select(l => new UnifiedLineViewModel(l, _vm?.WordWrap ?? false, ActualTheme)).ToList();

    // ── Event handlers ────────────────────────────────────────────────────────

    private void Page_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (_vm is null) return;

        // KeyRoutedEventArgs carries only the pressed key, so the Ctrl state is read from the
        // thread's keyboard state.
        bool ctrl = InputKeyboardSource
            .GetKeyStateForCurrentThread(VirtualKey.Control)
            .HasFlag(CoreVirtualKeyStates.Down);

        if (ctrl && e.Key == VirtualKey.F)
        {
            OpenSearch();
            e.Handled = true;
            return;
        }

        // Escape is only marked handled while searching, so at other times it keeps routing.
        if (e.Key == VirtualKey.Escape && _vm.IsSearching)
        {
            CloseSearch();
            e.Handled = true;
        }
    }

    private void FindButton_Click(object sender, RoutedEventArgs e)
        => OpenSearch();

    private void CloseSearchButton_Click(object sender, RoutedEventArgs e)
        => CloseSearch();

    private void PrevMatchButton_Click(object sender, RoutedEventArgs e)
        => _vm?.PreviousMatchCommand.Execute(null);

    private void NextMatchButton_Click(object sender, RoutedEventArgs e)
        => _vm?.NextMatchCommand.Execute(null);

    private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (_vm is null) return;
        // Every edit to the box, including the clear in CloseSearch, is written through to the
        // view model.
        _vm.SearchText = SearchTextBox.Text;
    }

    private void SearchTextBox_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (_vm is null) return;

        // Enter steps to the next match, the same as the Next button.
        if (e.Key == VirtualKey.Enter)
        {
            _vm.NextMatchCommand.Execute(null);
            e.Handled = true;
        }
    }

    private void OpenSearch()
    {
        _vm?.OpenSearch();
        // The row height is set here as well as in RefreshView, so the bar opens and the box can
        // take focus at once instead of after the queued refresh.
        SearchBarRow.Height = new GridLength(32);
        SearchTextBox.Focus(FocusState.Programmatic);
    }

    private void CloseSearch()
    {
        _vm?.CloseSearch();
        // Clearing the box raises TextChanged, which sets SearchText to empty after the view
        // model's CloseSearch has run.
        SearchTextBox.Text  = string.Empty;
        SearchBarRow.Height = new GridLength(0);
    }

    /// <summary>
    /// The returned task is not awaited, so the click handler returns at once.
    /// </summary>
    private void SwapButton_Click(object sender, RoutedEventArgs e)
        => _vm?.SwapFilesCommand.ExecuteAsync(null);

    private void ViewModeButton_Click(object sender, RoutedEventArgs e)
        => _vm?.ToggleViewModeCommand.Execute(null);

    private void WhitespaceButton_Click(object sender, RoutedEventArgs e)
        => _vm?.ToggleIgnoreWhitespaceCommand.ExecuteAsync(null);

    private void WordWrapButton_Click(object sender, RoutedEventArgs e)
    {
        if (_vm is null) return;
        // RefreshView is called directly so the rows are rebuilt with the new wrap setting right
        // away.
        _vm.WordWrap = !_vm.WordWrap;
        RefreshView();
    }

    private void ExportButton_Click(object sender, RoutedEventArgs e)
        => _vm?.ExportPatchCommand.ExecuteAsync(null);

    /// <summary>
    /// The window handles leaving this page.
    /// </summary>
    private void BackButton_Click(object sender, RoutedEventArgs e)
        => _mainWindow?.NavigateToWelcome();

    private void PrevHunkButton_Click(object sender, RoutedEventArgs e)
        => _vm?.PreviousHunkCommand.Execute(null);

    private void NextHunkButton_Click(object sender, RoutedEventArgs e)
        => _vm?.NextHunkCommand.Execute(null);
}
