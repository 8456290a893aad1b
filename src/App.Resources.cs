using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.XamlTypeInfo;
using Windows.UI;

namespace Weldefen;

/// <summary>
/// What App.xaml would generate: App.xaml is not handed to the XAML compiler, so the theme
/// resources and the app's own keys that Ui.Brush, Ui.Res and Application.Current.Resources look
/// up are merged here, and the XAML type metadata comes from the WinUI controls provider.
/// </summary>
public partial class App : IXamlMetadataProvider
{
    private readonly XamlControlsXamlMetaDataProvider _metadata = new();

    private void InitializeComponent()
    {
        Resources.MergedDictionaries.Add(new XamlControlsResources());
        // Ui.Brush indexes these keys with no fallback, so every one must be present.
        Resources["PriceUpBrush"] = Solid(0xFF, 0x0F, 0x7B, 0x3F);
        Resources["PriceDownBrush"] = Solid(0xFF, 0xC4, 0x2B, 0x1C);
        Resources["AccentInkBrush"] = Solid(0xFF, 0x00, 0x5A, 0x9E);
        Resources["AccentSoftBrush"] = Solid(0x26, 0x00, 0x78, 0xD4);
        Resources["AccentSoftInkBrush"] = Solid(0xFF, 0x00, 0x5A, 0x9E);
        Resources["SkeletonBrush"] = Solid(0x1F, 0x80, 0x80, 0x80);
        Resources["PriceSensitiveBrush"] = Solid(0xFF, 0xB1, 0x46, 0x00);
        Resources["PriceSensitiveSoftBrush"] = Solid(0x26, 0xB1, 0x46, 0x00);
        Resources["WarnBrush"] = Solid(0xFF, 0x9D, 0x5D, 0x00);
        Resources["WarnSoftBrush"] = Solid(0x26, 0x9D, 0x5D, 0x00);
        Resources["DisplaySerif"] = new FontFamily("Georgia");
        Resources["Figures"] = new FontFamily("Segoe UI Variable Text");
    }

    private static SolidColorBrush Solid(byte a, byte r, byte g, byte b) => new(Color.FromArgb(a, r, g, b));

    public IXamlType GetXamlType(Type type) => _metadata.GetXamlType(type);

    public IXamlType GetXamlType(string fullName) => _metadata.GetXamlType(fullName);

    public XmlnsDefinition[] GetXmlnsDefinitions() => _metadata.GetXmlnsDefinitions();
}
