using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Core.Api;
using Windows.Media.Core;
using Windows.Media.Playback;

namespace Weldefen.SecondaryWindows;

/// <summary>
/// A company's video, in its own window. A direct file plays right here; any other page
/// opens on the host site instead.
/// </summary>
public sealed class WebcastWindow : WeldefenSecondaryWindow
{
    public static void Open(string companyId, CompanyVideosData.CompanyVideo video)
    {
        // Unlike the AGM window, this is not keyed, so each call opens a new window even for the
        // same video.
        new WebcastWindow(video).Activate();
    }

    private WebcastWindow(CompanyVideosData.CompanyVideo? video) : base(video?.Title ?? "Webcast", 1100, 720)
    {
        // Missing category or duration parts are dropped, so no stray separator shows; "Results ·
        // 12:30" or just "Results".
        Bar.Subtitle = string.Join(" · ", new[] { video?.Category, video?.Duration }.Where(s => !string.IsNullOrEmpty(s)));

        // A non-https or unparsable address gets a message in place of the player, and no handoff
        // is offered.
        if (!Uri.TryCreate(video?.Url, UriKind.Absolute, out var url) || url.Scheme != Uri.UriSchemeHttps)
        {
            Body.Content = Ui.Empty("\uE714", "This video can't be played", "Its address isn't a secure web link.");
            return;
        }

        // This uses the same extension test as the AGM stage, so both windows agree on what plays
        // in-app.
        if (AgmWindow.IsDirectMedia(url))
        {
            var player = new MediaPlayerElement { AreTransportControlsEnabled = true, Source = MediaSource.CreateFromUri(url), AutoPlay = true };
            // Clearing the source on close stops the video, which would otherwise play on.
            Closed += (_, _) => player.Source = null;
            Body.Content = new Grid
            {
                Background = new SolidColorBrush(Microsoft.UI.Colors.Black),
                Children = { player },
            };
            return;
        }

        // The publisher's own site - it can't be embedded, so Weldefen doesn't pretend to play it; it says so and hands over.
        var hand = Ui.Button("Open on " + url.Host, () => _ = Windows.System.Launcher.LaunchUriAsync(url), accent: true, glyph: "\uE8A7");
        var note = Ui.V(12, Ui.Icon("\uE714", 32, Ui.TextSecondary), Ui.Strong("This video plays on the publisher's site.", 14, bold: true),
            Ui.Body("It opens in your browser at " + url.Host + ".", Ui.TextSecondary, wrap: true), hand);
        note.HorizontalAlignment = HorizontalAlignment.Center;
        note.VerticalAlignment = VerticalAlignment.Center;
        // Each child is centred as well, since the panel's own centring only places the panel
        // itself.
        foreach (var child in note.Children.OfType<FrameworkElement>()) child.HorizontalAlignment = HorizontalAlignment.Center;
        Body.Content = note;
    }
}
