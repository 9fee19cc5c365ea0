// A plain stand-in for the Unity engine's 2D maths, which these machines lack: vectors, a rotation
// about z alone, Mathf, Random and gravity, with only the members that the game calls.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float magnitude
        {
            get { return MathF.Sqrt(x * x + y * y); }
        }

        public static float Distance(Vector2 a, Vector2 b)
        {
            return (a - b).magnitude;
        }

        public static Vector2 operator -(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x - b.x, a.y - b.y);
        }

        public static Vector2 operator *(Vector2 a, float d)
        {
            return new Vector2(a.x * d, a.y * d);
        }

        public static implicit operator Vector2(Vector3 v)
        {
            return new Vector2(v.x, v.y);
        }

        public static implicit operator Vector3(Vector2 v)
        {
            return new Vector3(v.x, v.y, 0f);
        }

        public override string ToString()
        {
            return "(" + x.ToString("0.00") + ", " + y.ToString("0.00") + ")";
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 forward
        {
            get { return new Vector3(0f, 0f, 1f); }
        }

        public float magnitude
        {
            get { return MathF.Sqrt(x * x + y * y + z * z); }
        }

        public Vector3 normalized
        {
            // Only an exact zero vector comes back unchanged; Unity returns zero for any magnitude
            // up to 1e-5, where this divides.
            get { return magnitude > 0f ? this * (1f / magnitude) : this; }
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            return (a - b).magnitude;
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return a + (b - a) * Mathf.Clamp(t, 0f, 1f);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }

        public static Vector3 operator *(float d, Vector3 a)
        {
            return a * d;
        }

        public override string ToString()
        {
            return "(" + x.ToString("0.00") + ", " + y.ToString("0.00") + ", " + z.ToString("0.00") + ")";
        }
    }

    // A 2D rotation: an angle in degrees about the z axis.
    public struct Quaternion
    {
        private readonly float angle;

        private Quaternion(float angle)
        {
            this.angle = (angle % 360f + 360f) % 360f;
        }

        public static Quaternion identity
        {
            get { return new Quaternion(0f); }
        }

        public Vector3 eulerAngles
        {
            get { return new Vector3(0f, 0f, angle); }
        }

        public static Quaternion Euler(Vector3 euler)
        {
            return new Quaternion(euler.z);
        }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            // The axis' x and y parts are dropped, so an axis of (0, 1, 0) gives no rotation here,
            // unlike Unity.
            return new Quaternion(angle * axis.z);
        }
    }

    public static class Mathf
    {
        public const float Rad2Deg = 180f / MathF.PI;
        public const float Deg2Rad = MathF.PI / 180f;

        public static float Cos(float f)
        {
            return MathF.Cos(f);
        }

        public static float Atan2(float y, float x)
        {
            return MathF.Atan2(y, x);
        }

        public static float Pow(float f, float p)
        {
            return MathF.Pow(f, p);
        }

        public static float Clamp(float value, float min, float max)
        {
            return Math.Min(Math.Max(value, min), max);
        }
    }

    public static class Random
    {
        private static readonly System.Random source = new System.Random();

        // The upper bound is left out.
        public static int Range(int min, int max)
        {
            return source.Next(min, max);
        }

        // Both bounds are included.
        public static float Range(float min, float max)
        {
            // NextDouble stays below 1, so max itself never comes out here, while Unity's float
            // Range can return max.
            return min + (max - min) * (float)source.NextDouble();
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
    }
}
