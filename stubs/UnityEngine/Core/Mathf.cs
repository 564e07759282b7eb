// Stand-in for Unity's Mathf and Random (UnityEngine).
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;
        public const float Infinity = float.PositiveInfinity;
        public const float NegativeInfinity = float.NegativeInfinity;
        public static readonly float Epsilon = float.Epsilon;

        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Cos(float f) { return (float)Math.Cos(f); }
        public static float Tan(float f) { return (float)Math.Tan(f); }
        public static float Asin(float f) { return (float)Math.Asin(f); }
        public static float Acos(float f) { return (float)Math.Acos(f); }
        public static float Atan(float f) { return (float)Math.Atan(f); }
        public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static int Abs(int i) { return Math.Abs(i); }
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static int Min(int a, int b) { return a < b ? a : b; }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }

        public static float Min(params float[] values)
        {
            float r = values.Length > 0 ? values[0] : 0f;
            foreach (float v in values)
            {
                r = Math.Min(r, v);
            }
            return r;
        }

        public static float Max(params float[] values)
        {
            float r = values.Length > 0 ? values[0] : 0f;
            foreach (float v in values)
            {
                r = Math.Max(r, v);
            }
            return r;
        }

        public static int Min(params int[] values)
        {
            int r = values.Length > 0 ? values[0] : 0;
            foreach (int v in values)
            {
                r = Math.Min(r, v);
            }
            return r;
        }

        public static int Max(params int[] values)
        {
            int r = values.Length > 0 ? values[0] : 0;
            foreach (int v in values)
            {
                r = Math.Max(r, v);
            }
            return r;
        }

        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
        public static float Exp(float p) { return (float)Math.Exp(p); }
        public static float Log(float f, float p) { return (float)Math.Log(f, p); }
        public static float Log(float f) { return (float)Math.Log(f); }
        public static float Ceil(float f) { return (float)Math.Ceiling(f); }
        public static float Floor(float f) { return (float)Math.Floor(f); }
        public static float Round(float f) { return (float)Math.Round(f, MidpointRounding.ToEven); }
        public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }
        public static int RoundToInt(float f) { return (int)Math.Round(f, MidpointRounding.ToEven); }
        public static float Sign(float f) { return f >= 0f ? 1f : -1f; }

        public static float Clamp(float v, float min, float max) { return v < min ? min : v > max ? max : v; }
        public static int Clamp(int v, int min, int max) { return v < min ? min : v > max ? max : v; }
        public static float Clamp01(float v) { return v < 0f ? 0f : v > 1f ? 1f : v; }

        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
        public static float LerpUnclamped(float a, float b, float t) { return a + (b - a) * t; }

        public static float InverseLerp(float a, float b, float v)
        {
            return a != b ? Clamp01((v - a) / (b - a)) : 0f;
        }

        public static float LerpAngle(float a, float b, float t)
        {
            return a + DeltaAngle(a, b) * Clamp01(t);
        }

        public static float MoveTowards(float current, float target, float maxDelta)
        {
            if (Math.Abs(target - current) <= maxDelta)
            {
                return target;
            }
            return current + Sign(target - current) * maxDelta;
        }

        public static float SmoothDamp(float current, float target, ref float velocity, float smoothTime, float maxSpeed, float deltaTime)
        {
            smoothTime = Math.Max(0.0001f, smoothTime);
            float omega = 2f / smoothTime;
            float x = omega * deltaTime;
            float e = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
            float change = current - target;
            float origTarget = target;
            float maxChange = maxSpeed * smoothTime;
            change = Clamp(change, -maxChange, maxChange);
            target = current - change;
            float temp = (velocity + omega * change) * deltaTime;
            velocity = (velocity - omega * temp) * e;
            float result = target + (change + temp) * e;
            if (origTarget - current > 0f == result > origTarget)
            {
                result = origTarget;
                velocity = (result - origTarget) / deltaTime;
            }
            return result;
        }

        public static float SmoothDamp(float current, float target, ref float velocity, float smoothTime, float maxSpeed)
        {
            return SmoothDamp(current, target, ref velocity, smoothTime, maxSpeed, Time.deltaTime);
        }

        public static float SmoothDamp(float current, float target, ref float velocity, float smoothTime)
        {
            return SmoothDamp(current, target, ref velocity, smoothTime, float.PositiveInfinity, Time.deltaTime);
        }

        public static float Repeat(float t, float length)
        {
            return Clamp(t - Floor(t / length) * length, 0f, length);
        }

        public static float PingPong(float t, float length)
        {
            t = Repeat(t, length * 2f);
            return length - Math.Abs(t - length);
        }

        public static float DeltaAngle(float current, float target)
        {
            float d = Repeat(target - current, 360f);
            return d > 180f ? d - 360f : d;
        }

        public static bool Approximately(float a, float b)
        {
            return Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);
        }

    }

    public static class Random
    {
        private static System.Random s_rng = new System.Random();

        public static void InitState(int seed)
        {
            // The seed goes to System.Random, so a given seed yields a different sequence from the
            // one Unity's own generator gives for that seed.
            s_rng = new System.Random(seed);
        }

        public static int seed
        {
            set { InitState(value); }
        }

        internal static void ResetState()
        {
            s_rng = new System.Random();
        }

        // Inclusive of both ends.
        public static float value { get { return (float)(s_rng.Next(0, 16777217) / 16777216.0); } }

        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        // Max exclusive (returns min when max <= min).
        public static int Range(int min, int max)
        {
            return max <= min ? min : s_rng.Next(min, max);
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double a = s_rng.NextDouble() * Math.PI * 2.0;
                double r = Math.Sqrt(s_rng.NextDouble());
                return new Vector2((float)(Math.Cos(a) * r), (float)(Math.Sin(a) * r));
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = s_rng.NextDouble() * 2.0 - 1.0;
                double a = s_rng.NextDouble() * Math.PI * 2.0;
                double r = Math.Sqrt(1.0 - z * z);
                return new Vector3((float)(Math.Cos(a) * r), (float)(Math.Sin(a) * r), (float)z);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get { return onUnitSphere * (float)Math.Pow(s_rng.NextDouble(), 1.0 / 3.0); }
        }
    }
}
