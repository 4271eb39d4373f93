/*
 * Loads the Windows App SDK runtime: AccessWindowsAppSDK records the application's base directory
 * in an environment variable, then calls the native loader.
 */
namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    using global::System;
    using global::System.Resources;
    using global::System.Runtime.InteropServices;

    class AutoInitialize
    {
        internal static void AccessWindowsAppSDK()
        {
            // Must be set before the native call, since the loader reads this variable to find the
            // runtime in the app's own folder.
            Environment.SetEnvironmentVariable("MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY", AppContext.BaseDirectory);
            NativeMethods.WindowsAppRuntime_EnsureIsLoaded();
        }
    }

    static class NativeMethods
    {
        /// <summary>Loads the Windows App SDK runtime from MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY.</summary>
        [DllImport("Microsoft.WindowsAppRuntime.dll", ExactSpelling = true)]
        internal static extern int WindowsAppRuntime_EnsureIsLoaded();
    }
}
