/*
 * Start page where the user chooses a left file and a right file, then opens their comparison. A
 * file can be chosen by dropping it, by tapping a zone to open a picker, or by clicking a recent
 * pair. Chosen paths are written to the diff view model, which comes from the MainWindow passed as
 * the navigation parameter. The labels show only the file names, and Compare stays disabled until
 * both paths are non-empty. Compare records the pair in recents, waits for the diff to load, and
 * then navigates to the diff view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Storage.Pickers;
using MergeMate.Models;
using MergeMate.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using WinRT.Interop;

namespace MergeMate.Views;

public sealed partial class WelcomePage : Page
{
    /// <summary>
    /// Set from the navigation parameter. If that parameter is not a MainWindow, this and _vm stay
    /// null and every handler below does nothing.
    /// </summary>
    private MainWindow? _mainWindow;
    private ViewModels.DiffViewModel? _vm;
    private readonly RecentFilesService _recents = new();

    public WelcomePage()
    {
        InitializeComponent();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        // A soft cast, so a parameter of any other type gives null instead of throwing.
        _mainWindow = e.Parameter as MainWindow;
        _vm = _mainWindow?.DiffVM;

        // Restore pre-filled paths if any
        if (_vm is not null)
        {
            if (!string.IsNullOrEmpty(_vm.LeftPath))
                LeftFileLabel.Text = System.IO.Path.GetFileName(_vm.LeftPath);
            if (!string.IsNullOrEmpty(_vm.RightPath))
                RightFileLabel.Text = System.IO.Path.GetFileName(_vm.RightPath);
            UpdateButtonState();
        }

        LoadRecentFiles();
    }

    private void LoadRecentFiles()
    {
        // When there are no recents the whole section is collapsed, and otherwise only the first
        // five entries are listed.
        var recents = _recents.RecentFiles;
        if (recents.Count == 0)
        {
            RecentSection.Visibility = Visibility.Collapsed;
            return;
        }

        RecentSection.Visibility = Visibility.Visible;
        RecentList.ItemsSource = recents.Take(5).ToList();
    }

    /// <summary>
    /// Sets both paths from the clicked pair's Tag, loads the diff and leaves the page. It skips
    /// the label and button updates and does not add the pair to recents again.
    /// </summary>
    private async void RecentItem_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button btn && btn.Tag is RecentFilePair pair && _vm is not null && _mainWindow is not null)
        {
            _vm.LeftPath = pair.LeftPath;
            _vm.RightPath = pair.RightPath;
            // Awaiting here makes sure the diff has finished loading before the diff view is
            // shown.
            await _vm.LoadDiffCommand.ExecuteAsync(null);
            _mainWindow.NavigateToDiff();
        }
    }

    private void DropZone_DragOver(object sender, DragEventArgs e)
    {
        // Accepts Copy for any payload; payloads that are not files are filtered out later, on
        // drop.
        e.AcceptedOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation.Copy;
    }

    private async void LeftDropZone_Drop(object sender, DragEventArgs e)
    {
        var path = await GetDroppedPath(e);
        if (path is not null && _vm is not null)
        {
            _vm.LeftPath = path;
            LeftFileLabel.Text = System.IO.Path.GetFileName(path);
            UpdateButtonState();
        }
    }

    private async void RightDropZone_Drop(object sender, DragEventArgs e)
    {
        var path = await GetDroppedPath(e);
        if (path is not null && _vm is not null)
        {
            _vm.RightPath = path;
            RightFileLabel.Text = System.IO.Path.GetFileName(path);
            UpdateButtonState();
        }
    }

    /// <summary>
    /// Returns the path of only the first dropped storage item, so dropping three files uses the
    /// first of them. Payloads without storage items, such as plain text, give null and the drop
    /// handlers ignore them.
    /// </summary>
    private static async System.Threading.Tasks.Task<string?> GetDroppedPath(DragEventArgs e)
    {
        if (e.DataView.Contains(Windows.ApplicationModel.DataTransfer.StandardDataFormats.StorageItems))
        {
            var items = await e.DataView.GetStorageItemsAsync();
            return items.FirstOrDefault()?.Path;
        }
        return null;
    }

    private async void LeftDropZone_Tapped(object sender, TappedRoutedEventArgs e)
    {
        var path = await PickFileAsync();
        if (path is not null && _vm is not null)
        {
            _vm.LeftPath = path;
            LeftFileLabel.Text = System.IO.Path.GetFileName(path);
            UpdateButtonState();
        }
    }

    private async void RightDropZone_Tapped(object sender, TappedRoutedEventArgs e)
    {
        var path = await PickFileAsync();
        if (path is not null && _vm is not null)
        {
            _vm.RightPath = path;
            RightFileLabel.Text = System.IO.Path.GetFileName(path);
            UpdateButtonState();
        }
    }

    private async System.Threading.Tasks.Task<string?> PickFileAsync()
    {
        var picker = new FileOpenPicker
        {
            ViewMode = PickerViewMode.List,
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary
        };
        // The "*" filter lets the picker offer files of any type.
        picker.FileTypeFilter.Add("*");

        // The picker has to be tied to the app window's handle before it can show in a desktop
        // app.
        var hwnd = WindowNative.GetWindowHandle(App.MainWindow!);
        InitializeWithWindow.Initialize(picker, hwnd);

        var file = await picker.PickSingleFileAsync();
        // Cancelling the picker yields null, which the tap handlers ignore.
        return file?.Path;
    }

    private async void CompareButton_Click(object sender, RoutedEventArgs e)
    {
        if (_vm is null || _mainWindow is null) return;

        // Save recent pair
        _recents.Add(_vm.LeftPath, _vm.RightPath);

        // Load diff + navigate to diff view
        await _vm.LoadDiffCommand.ExecuteAsync(null);
        _mainWindow.NavigateToDiff();
    }

    private void UpdateButtonState()
    {
        // Re-checked after every path change so that Compare is enabled only when both sides hold
        // a path.
        CompareButton.IsEnabled = _vm is not null
                                  && !string.IsNullOrEmpty(_vm.LeftPath)
                                  && !string.IsNullOrEmpty(_vm.RightPath);
    }
}
