using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MergeMate.Models;
using MergeMate.Services;

namespace MergeMate.ViewModels;

public sealed partial class DiffViewModel : ObservableObject
{
    [ObservableProperty]
    private string _leftPath = string.Empty;

    [ObservableProperty]
    private string _rightPath = string.Empty;

    /// <summary>
    /// Setting FileDiff also raises the derived properties below, since they have no backing
    /// fields and compute from FileDiff on each read.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsIdentical), nameof(AddedCount), nameof(RemovedCount), nameof(AllRows),
        nameof(UnifiedLines), nameof(HunkLabel), nameof(MatchLabel), nameof(RowToShow))]
    private FileDiff? _fileDiff;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(MatchLabel), nameof(RowToShow))]
    private bool _viewModeIsSplit = true;

    [ObservableProperty]
    private bool _ignoreWhitespace;

    [ObservableProperty]
    private bool _wordWrap;

    [ObservableProperty]
    private bool _isSearching;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(MatchLabel), nameof(RowToShow))]
    private string _searchText = string.Empty;

    /// <summary>git's unified diff from the last load, which Export patch writes out.</summary>
    private string _patch = string.Empty;

    private int _hunkIndex;
    private int _matchIndex;

    /// <summary>True when the current match, rather than the current change, was moved to last.</summary>
    private bool _showMatch;

    public bool IsIdentical => FileDiff is { Hunks.Count: 0 };

    public int AddedCount => CountLines(DiffLineType.Added);

    public int RemovedCount => CountLines(DiffLineType.Removed);

    public IReadOnlyList<PairedLine> AllRows => FileDiff?.Hunks.SelectMany(h => h.PairedLines).ToList() ?? [];

    /// <summary>
    /// Every hunk's lines in git's order. A line's RowId is the Id of the PairedLine it stands in, so
    /// a removed line and the added line opposite it share one.
    /// </summary>
    public IReadOnlyList<UnifiedLine> UnifiedLines => FileDiff?.Hunks.SelectMany(h =>
    {
        var rowOf = new Dictionary<Guid, Guid>();
        foreach (var row in h.PairedLines)
        {
            if (row.LeftLine is not null) rowOf[row.LeftLine.Id] = row.Id;
            if (row.RightLine is not null) rowOf[row.RightLine.Id] = row.Id;
        }
        return h.Lines.Select(l => new UnifiedLine(rowOf[l.Id], l.Type, l.Content, l.LineNumberLeft, l.LineNumberRight));
    }).ToList() ?? [];

    /// <summary>The current change among the hunks, such as "2 of 5"; empty when there are none.</summary>
    public string HunkLabel => FileDiff is { Hunks.Count: > 0 } diff ? $"{_hunkIndex + 1} of {diff.Hunks.Count}" : string.Empty;

    public string MatchLabel
    {
        get
        {
            if (SearchText.Length == 0) return string.Empty;
            var count = Matches().Count;
            return count == 0 ? "No matches" : $"{_matchIndex + 1} of {count}";
        }
    }

    /// <summary>
    /// The index, in the rows of the shown view, of the first row of the current change or of the
    /// current match, whichever was moved to last; null when there is neither.
    /// </summary>
    public int? RowToShow
    {
        get
        {
            if (_showMatch && Matches() is { Count: > 0 } matches) return matches[_matchIndex];
            if (FileDiff is not { Hunks.Count: > 0 } diff) return null;
            // The rows of the hunks before the current one, in the shown view.
            return diff.Hunks.Take(_hunkIndex).Sum(h => ViewModeIsSplit ? h.PairedLines.Count : h.Lines.Count);
        }
    }

    private int CountLines(DiffLineType type) =>
        FileDiff?.Hunks.Sum(h => h.Lines.Count(l => l.Type == type)) ?? 0;

    /// <summary>
    /// The indexes of the shown view's rows whose text holds SearchText, ignoring case; a split row
    /// matches by either side.
    /// </summary>
    private List<int> Matches()
    {
        if (SearchText.Length == 0 || FileDiff is null) return [];
        bool Holds(string? text) => text?.Contains(SearchText, StringComparison.OrdinalIgnoreCase) == true;
        var hits = ViewModeIsSplit
            ? AllRows.Select(r => Holds(r.LeftLine?.Content) || Holds(r.RightLine?.Content))
            : FileDiff.Hunks.SelectMany(h => h.Lines).Select(l => Holds(l.Content));
        return hits.Select((hit, i) => hit ? i : -1).Where(i => i >= 0).ToList();
    }

    partial void OnFileDiffChanged(FileDiff? value)
    {
        _hunkIndex = 0;
        _matchIndex = 0;
    }

    partial void OnViewModeIsSplitChanged(bool value) => _matchIndex = 0;

    partial void OnSearchTextChanged(string value)
    {
        _matchIndex = 0;
        _showMatch = value.Length > 0;
    }

    [RelayCommand]
    public async Task LoadDiffAsync()
    {
        if (string.IsNullOrEmpty(LeftPath) || string.IsNullOrEmpty(RightPath)) return;

        IsLoading = true;
        ErrorMessage = null;
        FileDiff = null;

        try
        {
            List<string> args = ["diff", "--no-index", "--no-color", "--no-ext-diff"];
            if (IgnoreWhitespace) args.Add("--ignore-all-space");
            // git runs in the home folder, so names given relative to the current folder are made
            // full here; full paths from the picker, a drop or the git helper come out unchanged.
            args.AddRange(["--", Path.GetFullPath(LeftPath), Path.GetFullPath(RightPath)]);
            var result = await ShellRunner.RunAsync("git", args);

            // git exits 0 for identical files and 1 with the diff on stdout for different ones. A
            // file it can't read also gives 1, with nothing on stdout and the reason on stderr.
            if (result.ExitCode == 0 || (result.ExitCode == 1 && result.Output.Length > 0))
            {
                _patch = result.Output;
                FileDiff = DiffParser.Parse(result.Output, LeftPath, RightPath);
            }
            else
            {
                ErrorMessage = result.Error.Length > 0 ? result.Error.Trim() : $"git exit {result.ExitCode}";
            }
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    public void PreviousHunk() => MoveHunk(-1);

    [RelayCommand]
    public void NextHunk() => MoveHunk(1);

    private void MoveHunk(int step)
    {
        if (FileDiff is not { Hunks.Count: > 0 } diff) return;
        _hunkIndex = (_hunkIndex + step + diff.Hunks.Count) % diff.Hunks.Count;
        _showMatch = false;
        OnPropertyChanged(nameof(HunkLabel));
        OnPropertyChanged(nameof(RowToShow));
    }

    [RelayCommand]
    public void PreviousMatch() => MoveMatch(-1);

    [RelayCommand]
    public void NextMatch() => MoveMatch(1);

    private void MoveMatch(int step)
    {
        var count = Matches().Count;
        if (count == 0) return;
        _matchIndex = (_matchIndex + step + count) % count;
        _showMatch = true;
        OnPropertyChanged(nameof(MatchLabel));
        OnPropertyChanged(nameof(RowToShow));
    }

    [RelayCommand]
    public void ToggleViewMode() => ViewModeIsSplit = !ViewModeIsSplit;

    [RelayCommand]
    public async Task ToggleIgnoreWhitespaceAsync()
    {
        IgnoreWhitespace = !IgnoreWhitespace;
        await LoadDiffAsync();
    }

    [RelayCommand]
    public async Task SwapFilesAsync()
    {
        (LeftPath, RightPath) = (RightPath, LeftPath);
        await LoadDiffAsync();
    }

    public void OpenSearch() => IsSearching = true;

    public void CloseSearch()
    {
        IsSearching = false;
        SearchText = string.Empty;
    }

    public void Reset()
    {
        LeftPath = string.Empty;
        RightPath = string.Empty;
        // Clearing the diff also sends the current change back to the first.
        FileDiff = null;
        ErrorMessage = null;
        CloseSearch();
    }
}
