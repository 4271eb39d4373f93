/*
 * A module initializer runs before other code in this assembly, so the Windows App SDK runtime is
 * loaded up front through AccessWindowsAppSDK.
 */
namespace Microsoft.Windows.ApplicationModel.WindowsAppRuntime.Common
{
    using global::System.Resources;
    using global::System.Runtime.CompilerServices;

    class AutoInitialize
    {
        [ModuleInitializer]
        internal static void InitializeWindowsAppSDK()
        {
            global::Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS.AutoInitialize.AccessWindowsAppSDK();
        }
    }
}
