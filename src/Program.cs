using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;

namespace Weldefen;

/// <summary>
/// The entry point: DISABLE_XAML_GENERATED_MAIN is set, since App.xaml is not compiled.
/// </summary>
public static class Program
{
    [STAThread]
    private static void Main()
    {
        WinRT.ComWrappersSupport.InitializeComWrappers();
        Application.Start(_ =>
        {
            // Awaits in the pages resume on the UI thread through this context.
            SynchronizationContext.SetSynchronizationContext(new DispatcherQueueSynchronizationContext(DispatcherQueue.GetForCurrentThread()));
            new App();
        });
    }
}
