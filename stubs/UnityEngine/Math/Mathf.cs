// Stand-in for UnityEngine.Mathf: float math helpers.
using System;

namespace UnityEngine
{
    /// <summary>Float math helpers.</summary>
    public static class Mathf
    {
        /// <summary>Pi.</summary>
        public const float PI = (float)Math.PI;
        /// <summary>Positive infinity.</summary>
        public const float Infinity = float.PositiveInfinity;
        /// <summary>Degrees to radians.</summary>
        public const float Deg2Rad = PI / 180f;
        /// <summary>Radians to degrees.</summary>
        public const float Rad2Deg = 180f / PI;

        /// <summary>Clamps value to [min, max].</summary>
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        /// <summary>Clamps value to [min, max].</summary>
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        /// <summary>Clamps value to [0, 1].</summary>
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        /// <summary>Linear interpolation, t clamped to [0,1].</summary>
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        /// <summary>Absolute value.</summary>
        public static float Abs(float f) => Math.Abs(f);
        /// <summary>f to the power p.</summary>
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        /// <summary>Sine of an angle in radians.</summary>
        public static float Sin(float f) => (float)Math.Sin(f);
        /// <summary>Cosine of an angle in radians.</summary>
        public static float Cos(float f) => (float)Math.Cos(f);
        /// <summary>Square root.</summary>
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        /// <summary>Rounds to the nearest int (halves to even, as Unity).</summary>
        public static int RoundToInt(float f) => (int)Math.Round(f);
        /// <summary>Smaller of two values.</summary>
        public static float Min(float a, float b) => a < b ? a : b;
        /// <summary>Larger of two values.</summary>
        public static int Max(int a, int b) => a > b ? a : b;
    }
}
