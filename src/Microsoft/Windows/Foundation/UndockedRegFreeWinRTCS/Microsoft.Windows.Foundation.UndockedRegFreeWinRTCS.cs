/*
 * Declares a P/Invoke binding to an export of Microsoft.WindowsAppRuntime.dll, callable through
 * NativeMethods.
 */
#pragma warning disable 1591

namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    using global::Windows.Foundation;
    using global::System.Runtime.InteropServices;

    static class NativeMethods
    {
        /// <summary>
        /// With ExactSpelling, the entry name is looked up exactly as written, with no A or W
        /// suffix added.
        /// </summary>
        [DllImport("Microsoft.WindowsAppRuntime.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern int WindowsAppRuntime_EnsureIsLoaded();
    }
}
