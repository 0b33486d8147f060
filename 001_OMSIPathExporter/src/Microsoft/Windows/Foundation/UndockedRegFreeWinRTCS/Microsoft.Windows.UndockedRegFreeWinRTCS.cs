/*
 * Loads the Windows App runtime from a module initializer, so it runs before other code in this
 * assembly.
 */
using WinRT.Interop;

namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    using System.Runtime.CompilerServices;
    class AutoInitialize
    {
        [ModuleInitializer]
        internal static void AccessWindowsAppSDK()
        {
            NativeMethods.WindowsAppRuntime_EnsureIsLoaded();
        }
    }
}
