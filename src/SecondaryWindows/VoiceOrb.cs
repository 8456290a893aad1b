using Windows.Storage.Streams;
using Weldefen.Controls;
using Weldefen.Core;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Numerics;
using System.Runtime.InteropServices.WindowsRuntime;

namespace Weldefen.SecondaryWindows;

/// <summary>
/// The live Weldefen orb for Ask Aloud — the rebuilt shader on the CPU, one premultiplied-BGRA surface
/// per frame. It eases between palettes (the old per-status `.status-*` crossfade) and idles un-animated
/// the way the old orb did under `prefers-reduced-motion`.
/// </summary>
public sealed class VoiceOrb : Grid
{
    /// <summary>Where the live input level (0...1) comes from, while the mic is on.</summary>
    public Func<float> Level { get; set; } = () => 0f;

    // status -> mid, shell, ribbon, ribbon highlight
    private static readonly Dictionary<VoiceStatus, Vector3[]> Palettes = new()
    {
        [VoiceStatus.Idle] = new[] { Rgb(0x0F2366), Rgb(0x3D63D6), Rgb(0xBFD3FF), Rgb(0x7A5CFF) },
        [VoiceStatus.Listening] = new[] { Rgb(0x123A9E), Rgb(0x4F86FF), Rgb(0xDCE8FF), Rgb(0x33D1FF) },
        [VoiceStatus.Thinking] = new[] { Rgb(0x1A1A6E), Rgb(0x5B5FE8), Rgb(0xD2CCFF), Rgb(0xB05CFF) },
        [VoiceStatus.Connecting] = new[] { Rgb(0x1A1A6E), Rgb(0x5B5FE8), Rgb(0xD2CCFF), Rgb(0xB05CFF) },
        [VoiceStatus.Speaking] = new[] { Rgb(0x1F4FD6), Rgb(0x7FA8FF), Rgb(0xFFFFFF), Rgb(0x5CE1FF) },
        [VoiceStatus.Ended] = new[] { Rgb(0x252D42), Rgb(0x4A5470), Rgb(0x9AA4BF), Rgb(0x5A6488) },
        [VoiceStatus.Failed] = new[] { Rgb(0x252D42), Rgb(0x4A5470), Rgb(0x9AA4BF), Rgb(0x5A6488) },
    };

    /// <summary>
    /// Renders one frame's pixels into its buffer; Draw copies that buffer into _bitmap, so both
    /// are sized to the same pixel count.
    /// </summary>
    private readonly VoiceOrbRenderer _renderer;
    private readonly WriteableBitmap _bitmap;
    /// <summary>
    /// Windows' "Animation effects" off is the desktop's prefers-reduced-motion: the orb then rests
    /// un-animated, as the summary above says.
    /// </summary>
    private readonly bool _still = !new Windows.UI.ViewManagement.UISettings().AnimationsEnabled;
    private readonly DateTime _start = DateTime.UtcNow;

    private VoiceStatus _status;
    private Vector3[] _from, _to;
    private DateTime _changedAt;
    private DateTime _lastFrame;
    /// <summary>
    /// Smoothed 0 to 1 weights fed to the renderer; each eases toward its target a fraction per
    /// frame instead of jumping.
    /// </summary>
    private float _think, _speak, _shown;

    public VoiceOrb(double size)
    {
        Width = Height = size;

        // Render small and let the Image scale it: the orb is soft at this size and nobody can tell.
        int pixels = (int)Math.Clamp(Math.Round(size * 1.5), 64, 256);
        _renderer = new VoiceOrbRenderer(pixels);
        _bitmap = new WriteableBitmap(pixels, pixels);
        // _status starts as Idle, so the first frame draws the Idle palette with no crossfade in
        // progress.
        _from = _to = Palettes[_status];

        AutomationProperties.SetAccessibilityView(this, AccessibilityView.Raw);
        Children.Add(new Image { Source = _bitmap, Stretch = Stretch.Uniform, Width = size, Height = size });

        Draw();

        Loaded += (_, _) => CompositionTarget.Rendering += OnFrame;
        Unloaded += (_, _) => CompositionTarget.Rendering -= OnFrame;
    }

    public void Apply(VoiceStatus status)
    {
        // Statuses sharing one palette array (Thinking and Connecting, Ended and Failed) skip the
        // crossfade, so the orb keeps its colours instead of restarting a fade to the same values.
        if (Palettes[status] == Palettes[_status])
        {
            _status = status;
            return;
        }

        // Starting from the colours on screen right now lets a status change mid-fade continue
        // smoothly rather than snapping back.
        _from = Current(DateTime.UtcNow);
        _to = Palettes[status];
        _changedAt = DateTime.UtcNow;
        _status = status;
    }

    private Vector3[] Current(DateTime now)
    {
        // Progress over 0.6s, capped at 1. With _changedAt at its default the elapsed time is
        // huge, so t is 1 and _to is shown as is.
        float t = (float)Math.Min(1, (now - _changedAt).TotalSeconds / 0.6);
        float ease = t < 0.5f ? 4 * t * t * t : 1 - MathF.Pow(-2 * t + 2, 3) / 2;   // ease-in-out cubic
        return _from.Zip(_to, (a, b) => Vector3.Lerp(a, b, ease)).ToArray();
    }

    private void OnFrame(object? sender, object e)
    {
        DateTime now = DateTime.UtcNow;

        // Throttle to ~60 per second: the bitmap upload is the whole cost, and nothing here moves faster.
        if ((now - _lastFrame).TotalMilliseconds < 15)
            return;

        // Still: the resting orb, and the crossfade that takes 0.6s to begin with.
        if (_still && (now - _changedAt).TotalSeconds > 0.7)
            return;

        _lastFrame = now;
        Draw();
    }

    private void Draw()
    {
        DateTime now = DateTime.UtcNow;
        // Moves 8% of the remaining gap per frame: after 30 frames at about 60 per second the
        // weight is roughly 1 - 0.92^30, about 0.92.
        _think += ((_status == VoiceStatus.Connecting || _status == VoiceStatus.Thinking ? 1 : 0) - _think) * 0.08f;
        _speak += ((_status == VoiceStatus.Speaking ? 1 : 0) - _speak) * 0.08f;

        float target = _still ? 0.25f : Math.Clamp(Level(), 0, 1);
        // A faster 35% step so the orb follows speech closely while still damping single-frame
        // spikes in the level.
        _shown += (target - _shown) * 0.35f;

        float time = _still ? 2 : (float)(now - _start).TotalSeconds;
        Vector3[] p = Current(now);
        _renderer.Render(time, _shown, _think, _still ? 0 : _speak, p[0], p[1], p[2], p[3]);
        // The renderer's buffer must match the bitmap's premultiplied BGRA layout and size, since
        // it is copied in byte for byte.
        _renderer.Pixels.CopyTo(_bitmap.PixelBuffer);
        _bitmap.Invalidate();
    }

    /// <summary>
    /// Unpacks 0xRRGGBB into 0 to 1 channels; for example 0x3D63D6 gives red 0x3D / 255, about
    /// 0.24.
    /// </summary>
    private static Vector3 Rgb(uint value)
        => new((value >> 16 & 0xFF) / 255f, (value >> 8 & 0xFF) / 255f, (value & 0xFF) / 255f);
}
