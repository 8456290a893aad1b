using System;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Windows.UI;

namespace Weldefen.Controls;

// ─────────────────────────────────────────────────────────────────────────────
// VoiceOrb — a CPU-rendered, breathing orb that reacts to the voice session.
//
//   • A membrane outline driven by fbm noise sampled around a circle, whose
//     amplitude grows with the voice level and while speaking.
//   • An interior of domain-warped fbm over a sphere normal that turns slowly,
//     lit by a fixed upper-left light, with a rim and an iridescent tint.
//   • A soft aura behind the membrane and, while speaking, rings leaving it.
//   • 64 sparks on a tilted, flattened orbit whose brightness rides the level;
//     while thinking they orbit faster.
//
// Output: N² px premultiplied BGRA in Pixels; alpha is the larger of the
// coverage and the brightest colour channel.
// ─────────────────────────────────────────────────────────────────────────────

/// <summary>Renders the orb into one premultiplied BGRA pixel buffer per size.</summary>
public sealed class VoiceOrbRenderer {
    /// <summary>
    /// The wobble table has one extra entry so Wobble can always read fi + 1; entry 256 is at angle
    /// π, which is the same direction as entry 0.
    /// </summary>
    const int WobbleBins = 256;
    const int SparkCount = 64;

    public int Size        { get; }
    public byte[] Pixels   { get; }                         // N² px premultiplied BGRA

    // Per-frame locals captured by the row kernel (allocated once, ~nothing).
    readonly float[] _wobble = new float[WobbleBins + 1];   // wraps at the seam
    /// <summary>
    /// Each spark's phase and jitter are in [0, 1) and fixed at construction, so a spark keeps its
    /// speed, orbit size and colour from frame to frame.
    /// </summary>
    readonly (float phase, float jitter)[] _sparks = new (float, float)[SparkCount];

    readonly Vector3[] _color;
    readonly float[] _alpha;

    public VoiceOrbRenderer(int size) {
        Size   = size;
        // Four bytes per pixel, stored row by row at y * Size + x.
        Pixels = new byte[size * size * 4];
        _color = new Vector3[size * size];
        _alpha = new float[size * size];
        for (int i = 0; i < SparkCount; i++)
            _sparks[i] = (Hash(new Vector2(i, i * 1.7f + 3.1f)), Hash(new Vector2(i * 2.3f, 7.7f)));
    }

    /// <summary>
    /// <paramref name="t"/>        seconds. <paramref name="level"/> 0..1 smoothed.
    /// <paramref name="think"/>    0..1. <paramref name="speak"/>  0..1.
    /// </summary>
    public void Render(float t, float level, float think, float speak,
        Vector3 deep, Vector3 mid, Vector3 hi, Vector3 accent) {
        int n = Size;
        // Pixel centres map to [-1, 1] by dividing by half; with Size 200, pixel 0 maps to -0.995.
        float half = 0.5f * n;

        // Breathing + the voice. A resting orb still breathes; a loud voice swells it.
        float radius = 0.4f * (1.0f + 0.035f * MathF.Sin(t * 1.4f) + 0.14f * level);
        // Amplitude is 0.05 when silent and 0.45 at full level while speaking. Fbm - 0.5 stays
        // within about ±0.5, so the edge moves by at most about 22% of the radius.
        float amplitude = 0.05f + 0.32f * level + 0.08f * speak;

        // Wobble table: fbm noise sampled on a circle that drifts with time, so the
        // membrane moves without repeating. 256 bins + a guard for the seam.
        for (int i = 0; i <= WobbleBins; i++) {
            // Angles span -π..π, the range Atan2 returns, so Wobble can take Atan2 output
            // directly.
            float ang = i / (float)WobbleBins * MathF.Tau - MathF.PI;
            _wobble[i] = (Fbm(new Vector2(MathF.Cos(ang) * 1.3f + t * 0.5f,
                MathF.Sin(ang) * 1.3f - t * 0.4f)) - 0.5f) * amplitude;
        }

        // A fixed upper-left light; the interior pattern turns slowly beneath it.
        Vector3 light = Vector3.Normalize(new Vector3(-0.45f, -0.55f, 0.75f));
        // The interior turns at 0.18 rad/s, which is one full turn about every 35 s.
        float ca = MathF.Cos(t * 0.18f), sa = MathF.Sin(t * 0.18f);

        // ── Membrane: one row per y ───────────────────────────────────────────
        Parallel.For(0, n, y => {
            for (int x = 0; x < n; x++) {
                Vector2 uv = new((x + 0.5f - half) / half, (y + 0.5f - half) / half);
                float r = uv.Length();
                float ang = MathF.Atan2(uv.Y, uv.X);

                float ro = radius * (1f + Wobble(ang));         // outer edge, this direction
                float dist = r - ro;                            // + outside, - inside

                Vector3 col = Vector3.Zero;
                // The edges are reversed: bar is 1 at dist ≤ -0.004 and 0 at dist ≥ 0.012, giving
                // a soft edge about 0.016 wide.
                float bar = Smooth(0.012f, -0.004f, dist);

                // ── The interior: domain-warped fbm over a sphere normal ──────
                // Warped and rotated, tinted toward the accent where the warp
                // runs both ways, lit so the membrane has a lit side and a rim.
                if (dist < 0.02f) {
                    // Shading reaches dist 0.02, past the point where bar hits 0, so the soft edge
                    // has colour. There |p| can exceed 1, which is why z is clamped to 0.
                    Vector2 p = uv / ro;                        // unit-disc space
                    float z = MathF.Sqrt(MathF.Max(0f, 1f - Vector2.Dot(p, p)));

                    Vector2 q = new Vector2(p.X * ca - p.Y * sa, p.X * sa + p.Y * ca) * 1.7f;
                    Vector2 wr = new(Fbm(q + new Vector2(0f, t * 0.22f)),
                                     Fbm(q + new Vector2(5.2f, 1.3f) - new Vector2(t * 0.18f)));
                    float f = Fbm(q + 2.6f * wr
                        + new Vector2(level * 1.2f, t * 0.05f));

                    // Deep body, mid knots, highlights where the warp piles up.
                    Vector3 inside = Vector3.Lerp(Vector3.Lerp(Vector3.Lerp(
                        deep, mid, Smooth(0.25f, 0.70f, f)), hi,
                        Smooth(0.58f, 0.95f, f + 0.18f * wr.X)), accent,
                        Smooth(0.55f, 0.95f, wr.Y) * 0.6f);     // an accent glint where the warp runs both ways

                    // River flow: bright ribbons that travel round the orb.
                    float flow = 0.5f + 0.5f * MathF.Sin(ang * 2f + f * 7f - t * 1.1f);
                    inside += 0.10f * flow * hi;

                    // One light: diffuse, a rim term and a tight specular reflection.
                    Vector3 nrm = new(p, z);
                    float d = Vector3.Dot(nrm, light);
                    float diff = Math.Clamp(d, 0f, 1f);
                    // The rim is 0 at the centre (z = 1) and 1 at the outline (z = 0).
                    float rim = MathF.Pow(1f - z, 2.2f);

                    // Iridescent tint for the rim, cycling round the orb.
                    Vector3 iri = Iridescence(ang / MathF.Tau + t * 0.06f);

                    Vector3 shell = inside * (0.62f + 0.62f * diff)
                        + rim * Vector3.Lerp(hi, iri * 0.9f + accent * 0.3f, 0.55f) * (0.8f + 0.6f * level);
                    // This is the reflected light's part toward the viewer (+Z); the power of 28
                    // keeps the highlight small.
                    float refl = MathF.Pow(Math.Clamp(Vector3.Reflect(-light, nrm).Z, 0f, 1f), 28f);
                    // Scaling by bar fades the interior out along with the edge.
                    col = (shell + new Vector3(refl * 0.55f)) * bar;
                }

                // ── Backlight: a soft aura outside the membrane ───────────────
                float outer = MathF.Max(dist, 0f);
                // The edges are reversed: the fade is 1 up to r = 0.70 and 0 from r = 0.98, so the
                // glow never reaches the square's border.
                float fall = Smooth(0.98f, 0.70f, r);           // fade near the field edge
                // Inside the membrane outer is 0. Outside it, the decay rate drops from 5.5 to 3
                // as level goes from 0 to 1. At 0.2 past the edge that is exp(-1.1) ≈ 0.33 when
                // silent and exp(-0.6) ≈ 0.55 when loud.
                float aura = MathF.Exp(-outer * (5.5f - 2.5f * level)) * (0.45f + 0.55f * level + 0.15f * speak) * fall;
                Vector3 back = Vector3.Lerp(mid, accent, 0.5f + 0.5f * MathF.Sin(ang + t * 0.6f));
                back = Vector3.Lerp(back, Iridescence(ang / MathF.Tau - t * 0.04f), 0.25f);
                // The (1 - bar) factor keeps the aura off the solid body.
                col += back * aura * (1 - bar) * 0.85f;

                // This is coverage only; packing raises alpha again to match brightness.
                float a = MathF.Max(bar, aura * 0.8f);

                // ── Speech waves: soft rings leaving the membrane when speaking ──
                if (speak > 1e-3f) {
                    float waveSum = 0f;
                    for (int i = 0; i < 3; i++) {
                        // Three rings run a third of a cycle apart, and each one's life goes from
                        // 0 to 1 over 2 s.
                        float life = Fract(t * 0.5f + i / 3f);
                        // A ring starts 0.04 outside the wobbling edge and ends 0.54 outside it.
                        float radWave = ro + 0.04f + life * 0.5f;
                        // Each ring is about 0.018 wide on either side, and (1 - life)² fades it
                        // as it grows.
                        waveSum += Smooth(0.018f, 0f, MathF.Abs(r - radWave)) * (1f - life) * (1f - life);
                    }
                    col += Vector3.Lerp(hi, accent, 0.3f) * waveSum * speak * 0.75f * (1 - bar);
                    a = MathF.Max(a, waveSum * fall * speak * 0.7f);
                }

                int index = y * n + x;
                _color[index] = col;
                _alpha[index] = a;
            }
        });

        // ── Sparks: small bodies orbiting just outside the surface on a tilted,
        //     flattened path; those behind the orb's body are skipped.
        float sparkBoost = 0.55f + 0.7f * level + 0.6f * think;   // brighter with the voice and while thinking
        float tilt = -0.42f, tc = MathF.Cos(tilt), ts = MathF.Sin(tilt);
        for (int i = 0; i < SparkCount; i++) {
            var (phase, jitter) = _sparks[i];
            // Thinking multiplies orbit speed by up to 3.8.
            float a = i * 2.39996f                              // golden-angle distribution
                + t * (0.18f + 0.4f * phase) * (1f + 2.8f * think); // faster while thinking
            // The orbit is 1.22 to 1.64 times the radius, plus up to 0.06 while speaking.
            float r = radius * (1.22f + 0.42f * phase)          // hover just outside the surface
                + 0.06f * speak * MathF.Sin(t * 2.2f + i);
            // Y is squashed to 0.48 before the tilt is applied.
            Vector2 s = new Vector2(MathF.Cos(a), MathF.Sin(a) * 0.48f) * r;   // flattened orbit
            s = new Vector2(s.X * tc - s.Y * ts, s.X * ts + s.Y * tc);
            float sparkR = radius * (1f + Wobble(MathF.Atan2(s.Y, s.X)));
            // A spark is skipped only when it is on the back half of its orbit (sin a ≤ 0) and
            // also inside the outline; front-half sparks draw over the body.
            if (MathF.Sin(a) <= 0f && s.Length() < sparkR) continue;
            // The spark radius is 0.0096 to 0.0352 in [-1, 1] space.
            float b = (0.003f + 0.008f * jitter) * 3.2f;
            float lt = 0.6f + 0.4f * MathF.Sin(t * (2f + 3f * phase) + i);
            Vector3 sc = Vector3.Lerp(hi, accent, phase);

            // The extra pixel covers truncation of the centre coordinates.
            float cx = s.X * half + half,
                  cy = s.Y * half + half,
                  cr = b * half + 1f;
            // Bounds are clamped to the buffer, so sparks near the border are clipped.
            for (int y = Math.Max(0, (int)(cy - cr)); y <= Math.Min(n - 1, (int)(cy + cr)); y++)
                for (int x = Math.Max(0, (int)(cx - cr)); x <= Math.Min(n - 1, (int)(cx + cr)); x++) {
                    Vector2 px = new((x + 0.5f - half) / half, (y + 0.5f - half) / half);
                    float g = Smooth(b, 0f, (px - s).Length()) * lt
                        * Smooth(0.98f, 0.7f, px.Length());         // same fade as the membrane
                    if (g <= 0f) continue;
                    int index = y * n + x;
                    // Colour adds without limit where sparks overlap; packing clamps it.
                    _color[index] += sc * g * sparkBoost;
                    _alpha[index] = MathF.Max(_alpha[index], MathF.Min(1f, g * sparkBoost));
                }
        }

        // ── Pack: premultiplied BGRA ──────────────────────────────────────────
        for (int i = 0; i < _alpha.Length; i++) {
            // Aura, waves and sparks can sum above 1, so colour is clamped here.
            Vector3 c = Vector3.Clamp(_color[i], Vector3.Zero, Vector3.One);
            // Alpha is at least the brightest channel, so premultiplied colour never exceeds
            // alpha.
            float a = Math.Clamp(MathF.Max(_alpha[i], MathF.Max(c.X, MathF.Max(c.Y, c.Z))), 0f, 1f);
            int o = i * 4;
            // X, Y, Z hold R, G, B and are written as B, G, R. Adding 0.5 rounds to the nearest
            // byte.
            Pixels[o] = (byte)(c.Z * 255 + 0.5f);
            Pixels[o + 1] = (byte)(c.Y * 255 + 0.5f);
            Pixels[o + 2] = (byte)(c.X * 255 + 0.5f);
            Pixels[o + 3] = (byte)(a * 255 + 0.5f);
        }
    }

    float Wobble(float ang) {
        // This maps -π..π onto 0..256. Clamping fi to 255 lets angle π read entries 255 and 256
        // with weight 1.
        float f = (ang + MathF.PI) / MathF.Tau * WobbleBins;
        int fi = Math.Clamp((int)f, 0, WobbleBins - 1);
        // Linear interpolation between neighbouring bins.
        return _wobble[fi] + (_wobble[fi + 1] - _wobble[fi]) * (f - fi);
    }

    // Cosine palette: a hue cycle with amplitude .5 and offset .5, phases 0/.33/.67.
    static Vector3 Iridescence(float phase) => new(
        0.5f + 0.5f * MathF.Cos(MathF.Tau * (0 + phase)),
        0.5f + 0.5f * MathF.Cos(MathF.Tau * (0.33f + phase)),
        0.5f + 0.5f * MathF.Cos(MathF.Tau * (0.67f + phase)));

    /// <summary>
    /// Fractional part, in [0, 1) for negatives too: -0.25 gives 0.75.
    /// </summary>
    static float Fract(float v) => v - MathF.Floor(v);

    public static float Smooth(float edge0, float edge1, float x) {
        // Passing edge0 greater than edge1 reverses the ramp. The edges must differ, or this
        // divides by zero.
        float t = Math.Clamp((x - edge0) / (edge1 - edge0), 0f, 1f);
        return t * t * (3f - 2f * t);
    }

    /// <summary>
    /// Deterministic: the same p always gives the same value in [0, 1), so the spark values stay
    /// stable.
    /// </summary>
    public static float Hash(Vector2 p) {
        p = new(Fract(p.X * 123.34f), Fract(p.Y * 456.21f));
        float dot = Vector2.Dot(p, p + new Vector2(45.32f));
        p += new Vector2(dot);
        return Fract(p.X * p.Y);
    }

    /// <summary>
    /// Hashes at the four lattice corners are blended with smoothstep weights u; the result stays
    /// in [0, 1).
    /// </summary>
    static float Noise(Vector2 p) {
        Vector2 i = new(MathF.Floor(p.X), MathF.Floor(p.Y)), f = p - i,
                u = f * f * (new Vector2(3f) - 2f * f);
        float a = Hash(i), b = Hash(i + new Vector2(1, 0)), c = Hash(i + new Vector2(0, 1)), d = Hash(i + new Vector2(1, 1));
        return a + (b - a) * u.X + (c - a) * u.Y + (a - b - c + d) * u.X * u.Y;
    }

    /// <summary>
    /// Five octaves, each at 2.03 times the frequency and half the weight; the sum stays below
    /// 0.96875.
    /// </summary>
    static float Fbm(Vector2 p) {
        float sum = 0, amp = 0.5f;
        for (int i = 0; i < 5; i++) {
            sum += amp * Noise(p);
            p = p * 2.03f + new Vector2(1.7f, 9.2f);
            amp *= 0.5f;
        }
        return sum;
    }
}
