/*
 * Custom entry point that checks the XAML runtime requirements, sets up COM wrappers, and starts
 * the WinUI application on its UI thread.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using WinRT;

namespace MergeMate;

public static partial class Program
{
    [System.Runtime.InteropServices.LibraryImport("Microsoft.ui.xaml.dll")]
    private static partial void XamlCheckProcessRequirements();

    [STAThread]
    static void Main(string[] args)
    {
        XamlCheckProcessRequirements();

        ComWrappersSupport.InitializeComWrappers();
        Application.Start(p =>
        {
            var context = new DispatcherQueueSynchronizationContext(DispatcherQueue.GetForCurrentThread());
            // Installed before App is constructed, so awaits in app code resume through the UI
            // thread's dispatcher queue.
            SynchronizationContext.SetSynchronizationContext(context);

            _ = new App();
        });
    }
}
