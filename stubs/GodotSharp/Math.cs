// Stand-in for the Godot engine: math types, GD, Time, Engine, DisplayServer and Input.
using System.Globalization;

namespace Godot;

public struct Vector2 : IEquatable<Vector2>
{
    public float X;
    public float Y;

    public Vector2(float x, float y) { X = x; Y = y; }

    public static Vector2 Zero => new(0, 0);
    public static Vector2 One => new(1, 1);

    public static Vector2 operator +(Vector2 left, Vector2 right) => new(left.X + right.X, left.Y + right.Y);
    public static Vector2 operator -(Vector2 left, Vector2 right) => new(left.X - right.X, left.Y - right.Y);
    public static Vector2 operator *(Vector2 vec, float scale) => new(vec.X * scale, vec.Y * scale);

    public bool Equals(Vector2 other) => X == other.X && Y == other.Y;
    public override bool Equals(object obj) => obj is Vector2 other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(X, Y);
    public override string ToString() => string.Create(CultureInfo.InvariantCulture, $"({X}, {Y})");
}

public struct Vector2I
{
    public int X;
    public int Y;

    public Vector2I(int x, int y) { X = x; Y = y; }
}

public struct Color : IEquatable<Color>
{
    public float R;
    public float G;
    public float B;
    public float A;

    public Color(float r, float g, float b, float a = 1f) { R = r; G = g; B = b; A = a; }

    /// <summary>From a 32-bit RGBA number, 8 bits a channel.</summary>
    public Color(uint rgba)
        : this((rgba >> 24 & 0xFF) / 255f, (rgba >> 16 & 0xFF) / 255f, (rgba >> 8 & 0xFF) / 255f, (rgba & 0xFF) / 255f) { }

    public readonly float H
    {
        get
        {
            float max = Math.Max(R, Math.Max(G, B)), delta = max - Math.Min(R, Math.Min(G, B));
            if (delta == 0) return 0;
            float h = max == R ? (G - B) / delta : max == G ? 2 + (B - R) / delta : 4 + (R - G) / delta;
            return Mathf.PosMod(h / 6f, 1f);
        }
    }

    public readonly float S
    {
        get
        {
            float max = Math.Max(R, Math.Max(G, B));
            return max == 0 ? 0 : (max - Math.Min(R, Math.Min(G, B))) / max;
        }
    }

    public readonly float V => Math.Max(R, Math.Max(G, B));

    public static Color FromHsv(float hue, float saturation, float value, float alpha = 1f)
    {
        float h = Mathf.PosMod(hue, 1f) * 6f;
        int sector = (int)h % 6;
        float f = h - (int)h, p = value * (1 - saturation), q = value * (1 - saturation * f), t = value * (1 - saturation * (1 - f));
        return sector switch
        {
            0 => new Color(value, t, p, alpha),
            1 => new Color(q, value, p, alpha),
            2 => new Color(p, value, t, alpha),
            3 => new Color(p, q, value, alpha),
            4 => new Color(t, p, value, alpha),
            _ => new Color(value, p, q, alpha),
        };
    }

    public bool Equals(Color other) => R == other.R && G == other.G && B == other.B && A == other.A;
    public override bool Equals(object obj) => obj is Color other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(R, G, B, A);
    public override string ToString() => string.Create(CultureInfo.InvariantCulture, $"({R}, {G}, {B}, {A})");
}

public static class Colors
{
    public static Color White => new(1, 1, 1);
    public static Color Green => new(0, 1, 0);
    public static Color Red => new(1, 0, 0);
}

public static class Mathf
{
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    public static float Pow(float x, float y) => MathF.Pow(x, y);
    public static float Lerp(float from, float to, float weight) => from + (to - from) * weight;
    public static int Max(int a, int b) => Math.Max(a, b);
    public static float Max(float a, float b) => Math.Max(a, b);
    public static int RoundToInt(float s) => (int)MathF.Round(s);
    public static float DegToRad(float deg) => deg * MathF.PI / 180f;

    public static float PosMod(float a, float b)
    {
        float c = a % b;
        return c < 0 ? c + b : c;
    }
}

public static class GD
{
    private static Random _random = new();

    public static void Print(string what) => Console.WriteLine(what);
    public static void Print(params object[] what) => Console.WriteLine(string.Concat(what));
    public static void PrintErr(string what) => Console.Error.WriteLine(what);
    public static float Randf() => _random.NextSingle();
    public static int RandRange(int from, int to) => _random.Next(from, to + 1);
    public static double RandRange(double from, double to) => from + _random.NextDouble() * (to - from);
    /// <summary>
    /// Keeps only the low 32 bits of the seed, and the numbers come from .NET's Random rather than
    /// Godot's generator, so sequences differ from the engine's.
    /// </summary>
    public static void Seed(ulong seed) => _random = new Random((int)seed);
}

public static class Time
{
    /// <summary>The stand-in's clock: frames advance it.</summary>
    internal static double Seconds;

    /// <summary>Whole milliseconds of the frame clock: 120 frames of 1/60 s read as 2000.</summary>
    public static ulong GetTicksMsec() => (ulong)Math.Round(Seconds * 1000);
}

public static class Engine
{
    public static double TimeScale { get; set; } = 1;
}

public static class DisplayServer
{
    /// <summary>
    /// Always 1920 by 1080 whatever screen is asked for; Godot reports the real screen's size.
    /// </summary>
    public static Vector2I ScreenGetSize(int screen = -1) => new(1920, 1080);
}

/// <summary>
/// Actions pressed or released between two frames are "just" pressed or released during the next
/// frame only.
/// </summary>
public static class Input
{
    private static HashSet<string> _pressing = new(), _releasing = new();
    private static HashSet<string> _justPressed = new(), _justReleased = new();

    /// <summary>
    /// exactMatch and strength are ignored.
    /// </summary>
    public static bool IsActionJustPressed(StringName action, bool exactMatch = false) => _justPressed.Contains(action);
    public static bool IsActionJustReleased(StringName action, bool exactMatch = false) => _justReleased.Contains(action);
    public static void ActionPress(StringName action, float strength = 1f) => _pressing.Add(action);
    public static void ActionRelease(StringName action) => _releasing.Add(action);

    internal static void BeginFrame()
    {
        (_justPressed, _pressing) = (_pressing, new HashSet<string>());
        (_justReleased, _releasing) = (_releasing, new HashSet<string>());
    }
}
