// Stand-in for Unity's engine (UnityEngine): vectors, colours, rects, bounds, maths, random, time, input, screen and log.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero { get { return new Vector2(0, 0); } }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public override string ToString() { return "(" + x + ", " + y + ")"; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public float sqrMagnitude { get { return x * x + y * y + z * z; } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float f) { return new Vector3(a.x * f, a.y * f, a.z * f); }
        public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).sqrMagnitude < 1e-10f; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
        public override bool Equals(object o) { return o is Vector3 && this == (Vector3)o; }
        public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode(); }
        public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
    }

    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1, 1, 1, 1); } }
    }

    public struct Rect
    {
        float m_fXMin, m_fYMin, m_fXMax, m_fYMax;

        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax)
        {
            Rect r = new Rect();
            r.m_fXMin = xmin; r.m_fYMin = ymin; r.m_fXMax = xmax; r.m_fYMax = ymax;
            return r;
        }

        public bool Contains(Vector2 point)
        {
            return point.x >= m_fXMin && point.x < m_fXMax && point.y >= m_fYMin && point.y < m_fYMax;
        }
    }

    public struct Bounds
    {
        Vector3 m_vMin, m_vMax;
        public Bounds(Vector3 center, Vector3 size)
        {
            m_vMin = center - size * 0.5f;
            m_vMax = center + size * 0.5f;
        }
        public Vector3 min { get { return m_vMin; } }
        public Vector3 max { get { return m_vMax; } }
    }

    public static class Mathf
    {
        public static float Abs(float f) { return Math.Abs(f); }
        public static bool Approximately(float a, float b) { return Math.Abs(a - b) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8); }
        public static int Clamp(int value, int min, int max) { return value < min ? min : (value > max ? max : value); }
        public static float Clamp01(float value) { return value < 0 ? 0 : (value > 1 ? 1 : value); }
        public static int Max(int a, int b) { return Math.Max(a, b); }
        public static int Min(int a, int b) { return Math.Min(a, b); }
    }

    public sealed class Random
    {
        internal static System.Random s_Rand = NewRandom();

        internal static System.Random NewRandom()
        {
            int iSeed;
            return int.TryParse(Environment.GetEnvironmentVariable("MUSICBOX_SEED"), out iSeed) ? new System.Random(iSeed) : new System.Random();
        }

        /// <summary>
        /// Since NextDouble is below 1, max itself is never returned, whereas Unity's float Range
        /// can return max.
        /// </summary>
        public static float Range(float min, float max) { return min + (float)s_Rand.NextDouble() * (max - min); }
        public static int Range(int min, int max) { return max <= min ? min : s_Rand.Next(min, max); }
    }

    public sealed class Time
    {
        public static float time { get { return (float)Host.s_dTime; } }
        public static float deltaTime { get { return Host.DeltaTime; } }
        /// <summary>
        /// Equals game time here, whereas Unity's realtimeSinceStartup follows the real clock.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)Host.s_dTime; } }
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public sealed class Input
    {
        public static bool GetKeyDown(KeyCode key) { return Host.s_Keys.Contains(key); }
    }

    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

    public sealed class Screen
    {
        public static int width { get { return Host.ScreenSize(0); } }
        public static int height { get { return Host.ScreenSize(1); } }
    }

    public sealed class Debug
    {
        public static void Log(object message) { Host.Report("log", message == null ? "Null" : message.ToString()); }
    }
}
