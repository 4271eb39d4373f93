/*
 * Loads a merge file off the UI thread, exposes counts and status text derived from it, records
 * one resolution per conflict, and writes the result. Replacing MergeFile raises change
 * notifications for HasFile, UnresolvedCount, AllResolved and StatusText. Resolve raises the last
 * three by hand, because setting a conflict's Resolution leaves the MergeFile reference unchanged.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MergeMate.Models;
using MergeMate.Services;
using Microsoft.UI.Xaml;

namespace MergeMate.ViewModels;

public sealed partial class MergeViewModel : ObservableObject
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasFile), nameof(UnresolvedCount), nameof(AllResolved), nameof(StatusText))]
    private MergeFile? _mergeFile;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private string _filePath = string.Empty;

    public bool ExitAfterSave { get; set; }

    public bool HasFile => MergeFile != null;

    public int UnresolvedCount => MergeFile?.UnresolvedCount ?? 0;

    public bool AllResolved => MergeFile?.AllResolved ?? false;

    public string StatusText
    {
        get
        {
            // Loading wins over everything else; with a file, 2 unresolved of 3 gives "2 of 3
            // conflicts remaining", and 0 gives "All 3 conflicts resolved".
            if (IsLoading) return "Loading…";
            if (MergeFile == null) return string.Empty;
            var total = MergeFile.Conflicts.Count();
            var remaining = UnresolvedCount;
            return remaining != 0 ? $"{remaining} of {total} conflicts remaining" : $"All {total} conflicts resolved";
        }
    }

    [RelayCommand]
    public async Task LoadFileAsync()
    {
        if (string.IsNullOrEmpty(FilePath)) return;

        IsLoading = true;
        ErrorMessage = null;
        // Clearing the file first makes HasFile false during parsing, so a failed parse shows no
        // earlier file.
        MergeFile = null;

        try
        {
            MergeFile = await Task.Run(() => MergeParser.Parse(FilePath));
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
        finally
        {
            IsLoading = false;
        }
    }

    public void Resolve(Guid conflictId, ConflictResolution resolution)
    {
        if (MergeFile == null) return;

        // Only conflict sections are searched, and the first id match stops the loop; an unknown
        // id changes nothing and raises no notifications.
        foreach (var section in MergeFile.Sections.OfType<MergeSection.Conflict>())
        {
            if (section.Data.Id == conflictId)
            {
                section.Data.Resolution = resolution;
                OnPropertyChanged(nameof(UnresolvedCount));
                OnPropertyChanged(nameof(AllResolved));
                OnPropertyChanged(nameof(StatusText));
                break;
            }
        }
    }

    [RelayCommand]
    public void Save()
    {
        if (MergeFile == null) return;
        try
        {
            MergeWriter.Write(MergeFile, MergeFile.OutputPath);
            // The app exits only when Write returns without throwing; otherwise the message lands
            // in ErrorMessage and the app stays open.
            if (ExitAfterSave)
            {
                Application.Current.Exit();
            }
        }
        catch (MergeWriteException ex)
        {
            ErrorMessage = ex.Message;
        }
        catch (Exception ex)
        {
            // MergeWriteException text is shown as is, while any other exception gets this prefix.
            ErrorMessage = $"Failed to save: {ex.Message}";
        }
    }

    public void Reset()
    {
        MergeFile = null;
        ErrorMessage = null;
        FilePath = string.Empty;
        ExitAfterSave = false;
    }
}
