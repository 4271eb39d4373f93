namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    using System;
    using System.Resources;

    class AutoInitialize
    {
        internal static void AccessWindowsAppSDK()
        {
            // Set before loading so the runtime is resolved from the application's own folder.
            Environment.SetEnvironmentVariable("MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY", AppContext.BaseDirectory);
            NativeMethods.WindowsAppRuntime_EnsureIsLoaded();
        }
    }
}
