/*
 * Takes a file from either a drop or a tapped file picker, stores its path on the main window's
 * merge view model and enables the open button. The open button loads the file and then moves to
 * the merge view. The window and view model both come from the navigation parameter.
 */
using System.Linq;
using Windows.ApplicationModel.DataTransfer;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using MergeMate.ViewModels;

namespace MergeMate.Views;

public sealed partial class MergeWelcomePage : Page
{
    private MainWindow? _mainWindow;
    private MergeViewModel? _vm;

    public MergeWelcomePage()
    {
        InitializeComponent();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        // If the parameter is not a MainWindow, both fields stay null, so SetFile and
        // OpenButton_Click return early.
        _mainWindow = e.Parameter as MainWindow;
        _vm = _mainWindow?.MergeVM;
    }

    private void DropZone_DragOver(object sender, DragEventArgs e)
    {
        e.AcceptedOperation = DataPackageOperation.Copy;
    }

    private async void DropZone_Drop(object sender, DragEventArgs e)
    {
        if (e.DataView.Contains(StandardDataFormats.StorageItems))
        {
            var items = await e.DataView.GetStorageItemsAsync();
            // Only the first dropped item is used. An empty drop gives null, which SetFile
            // ignores.
            SetFile(items.FirstOrDefault()?.Path);
        }
    }

    private async void DropZone_Tapped(object sender, TappedRoutedEventArgs e)
    {
        var picker = new Windows.Storage.Pickers.FileOpenPicker
        {
            ViewMode = Windows.Storage.Pickers.PickerViewMode.List,
            SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary,
        };
        picker.FileTypeFilter.Add("*");
        // In a desktop app, a picker must be tied to a window handle before it can be shown.
        var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow);
        WinRT.Interop.InitializeWithWindow.Initialize(picker, hwnd);

        var file = await picker.PickSingleFileAsync();
        SetFile(file?.Path);
    }

    private void SetFile(string? path)
    {
        // A cancelled picker passes null here, which leaves the earlier choice and the button
        // state unchanged.
        if (path == null || _vm == null) return;

        _vm.FilePath = path;
        FileLabel.Text = System.IO.Path.GetFileName(path);
        OpenButton.IsEnabled = true;
    }

    private async void OpenButton_Click(object sender, RoutedEventArgs e)
    {
        if (_vm == null || _mainWindow == null) return;

        // Navigation waits for the load command to finish, so the merge view appears only after
        // loading completes.
        await _vm.LoadFileCommand.ExecuteAsync(null);
        _mainWindow.NavigateToMerge();
    }
}
