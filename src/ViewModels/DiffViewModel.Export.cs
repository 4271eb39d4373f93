using System.IO;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace MergeMate.ViewModels;

/// <summary>
/// Export patch, apart from the rest of the class because its picker needs App.MainWindow.
/// </summary>
public sealed partial class DiffViewModel
{
    [RelayCommand]
    public async Task ExportPatchAsync()
    {
        if (FileDiff is null) return;

        var picker = new FileSavePicker
        {
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
            SuggestedFileName = Path.GetFileNameWithoutExtension(RightPath),
        };
        picker.FileTypeChoices.Add("Patch", [".patch"]);
        // A desktop WinUI 3 picker must be tied to a window handle before it is shown, as
        // WelcomePage's picker is.
        InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(App.MainWindow));

        var file = await picker.PickSaveFileAsync();
        if (file is not null)
            await File.WriteAllTextAsync(file.Path, _patch);
    }
}
