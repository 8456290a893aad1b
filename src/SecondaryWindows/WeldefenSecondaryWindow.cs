using System.Runtime.InteropServices;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Weldefen.SecondaryWindows;

/// <summary>
/// The frame every window beside the main one shares (AGM, webcast, voice, reader): the app's own
/// title bar with a title and a subtitle the window keeps current, and a body it fills.
/// </summary>
public abstract class WeldefenSecondaryWindow : Window
{
    [DllImport("user32.dll")] private static extern uint GetDpiForWindow(nint hwnd);

    /// <summary>The title bar; the window sets its Title and Subtitle as what it shows changes.</summary>
    protected TitleBar Bar { get; } = new();

    /// <summary>Everything under the title bar.</summary>
    protected ContentControl Body { get; } = new() { HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch };

    protected WeldefenSecondaryWindow(string title, int width, int height)
    {
        Title = title;
        SystemBackdrop = new MicaBackdrop();
        ExtendsContentIntoTitleBar = true;
        AppWindow.SetIcon(Path.Combine(AppContext.BaseDirectory, "Assets", "Weldefen.ico"));
        // The size is given in view pixels, as for the main window, so it is scaled to the
        // display's DPI (96 at 100%).
        var scale = GetDpiForWindow(WinRT.Interop.WindowNative.GetWindowHandle(this)) / 96.0;
        AppWindow.Resize(new Windows.Graphics.SizeInt32((int)(width * scale), (int)(height * scale)));

        Bar.Title = title;
        Bar.IconSource = new ImageIconSource { ImageSource = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri(Path.Combine(AppContext.BaseDirectory, "Assets", "Weldefen-256.png"))) };
        Bar.IsBackButtonVisible = false;
        Bar.IsPaneToggleButtonVisible = false;

        var frame = new Grid();
        frame.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        frame.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        frame.Children.Add(Bar);
        Grid.SetRow(Body, 1);
        frame.Children.Add(Body);
        Content = frame;
        SetTitleBar(Bar);
    }
}
