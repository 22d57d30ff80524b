// Stand-in for the game host: only what this project calls.
using System;

namespace TaleWorlds.Library
{
    public struct Vec2
    {
        public float x;
        public float y;

        public Vec2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vec2 Zero => new Vec2(0f, 0f);

        public float Length => (float)Math.Sqrt(x * x + y * y);

        public float LengthSquared => x * x + y * y;

        public Vec3 ToVec3(float z = 0f)
        {
            return new Vec3(x, y, z);
        }

        public float Distance(Vec2 v)
        {
            return (this - v).Length;
        }

        public float DistanceSquared(Vec2 v)
        {
            return (this - v).LengthSquared;
        }

        public static Vec2 operator +(Vec2 a, Vec2 b) => new Vec2(a.x + b.x, a.y + b.y);

        public static Vec2 operator -(Vec2 a, Vec2 b) => new Vec2(a.x - b.x, a.y - b.y);

        public static Vec2 operator -(Vec2 a) => new Vec2(-a.x, -a.y);

        public static Vec2 operator *(Vec2 a, float f) => new Vec2(a.x * f, a.y * f);

        public static Vec2 operator *(float f, Vec2 a) => new Vec2(a.x * f, a.y * f);

        public static bool operator ==(Vec2 a, Vec2 b) => a.x == b.x && a.y == b.y;

        public static bool operator !=(Vec2 a, Vec2 b) => !(a == b);

        public override bool Equals(object obj) => obj is Vec2 v && v == this;

        public override int GetHashCode() => HashCode.Combine(x, y);

        public override string ToString() => "(" + x + ", " + y + ")";
    }

    public struct Vec3
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vec3(float x = 0f, float y = 0f, float z = 0f, float w = -1f)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Vec3 Zero => new Vec3(0f, 0f, 0f);

        // Marks "no position": every coordinate is NaN.
        public static Vec3 Invalid => new Vec3(float.NaN, float.NaN, float.NaN);

        public bool IsValid => !float.IsNaN(x) && !float.IsNaN(y) && !float.IsNaN(z);

        public bool IsNonZero => IsValid && (x != 0f || y != 0f || z != 0f);

        public Vec2 AsVec2 => new Vec2(x, y);

        public float Length => (float)Math.Sqrt(x * x + y * y + z * z);

        public float LengthSquared => x * x + y * y + z * z;

        public float Distance(Vec3 v)
        {
            return (this - v).Length;
        }

        public float DistanceSquared(Vec3 v)
        {
            return (this - v).LengthSquared;
        }

        public static float DotProduct(Vec3 a, Vec3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        // Angle in radians between the two vectors.
        public static float AngleBetweenTwoVectors(Vec3 v1, Vec3 v2)
        {
            float lengths = v1.Length * v2.Length;
            if (lengths == 0f)
            {
                return 0f;
            }
            float cos = Math.Clamp(DotProduct(v1, v2) / lengths, -1f, 1f);
            return (float)Math.Acos(cos);
        }

        public static Vec3 operator +(Vec3 a, Vec3 b) => new Vec3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vec3 operator -(Vec3 a, Vec3 b) => new Vec3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vec3 operator -(Vec3 a) => new Vec3(-a.x, -a.y, -a.z);

        public static Vec3 operator *(Vec3 a, float f) => new Vec3(a.x * f, a.y * f, a.z * f);

        public static Vec3 operator *(float f, Vec3 a) => new Vec3(a.x * f, a.y * f, a.z * f);

        public static bool operator ==(Vec3 a, Vec3 b) => a.x == b.x && a.y == b.y && a.z == b.z;

        public static bool operator !=(Vec3 a, Vec3 b) => !(a == b);

        public override bool Equals(object obj) => obj is Vec3 v && v == this;

        public override int GetHashCode() => HashCode.Combine(x, y, z);

        public override string ToString() => "(" + x + ", " + y + ", " + z + ")";
    }

    // Rotation: side (s), forward (f) and up (u) axes.
    public struct Mat3
    {
        public Vec3 s;
        public Vec3 f;
        public Vec3 u;

        public Mat3(Vec3 s, Vec3 f, Vec3 u)
        {
            this.s = s;
            this.f = f;
            this.u = u;
        }

        public static Mat3 Identity => new Mat3(new Vec3(1f, 0f, 0f), new Vec3(0f, 1f, 0f), new Vec3(0f, 0f, 1f));

        public Vec3 TransformToParent(Vec3 v)
        {
            return s * v.x + f * v.y + u * v.z;
        }

        public Mat3 TransformToParent(Mat3 m)
        {
            return new Mat3(TransformToParent(m.s), TransformToParent(m.f), TransformToParent(m.u));
        }
    }

    public struct MatrixFrame
    {
        public Mat3 rotation;
        public Vec3 origin;

        public MatrixFrame(Mat3 rotation, Vec3 origin)
        {
            this.rotation = rotation;
            this.origin = origin;
        }

        public static MatrixFrame Identity => new MatrixFrame(Mat3.Identity, Vec3.Zero);

        public Vec3 TransformToParent(Vec3 v)
        {
            return origin + rotation.TransformToParent(v);
        }

        public MatrixFrame TransformToParent(MatrixFrame m)
        {
            return new MatrixFrame(rotation.TransformToParent(m.rotation), TransformToParent(m.origin));
        }
    }

    public static class MathF
    {
        public static float Abs(float f)
        {
            return Math.Abs(f);
        }

        public static int Min(int a, int b)
        {
            return Math.Min(a, b);
        }

        public static int Round(float f)
        {
            return (int)Math.Round(f);
        }
    }

    public struct Color
    {
        public float Red;
        public float Green;
        public float Blue;
        public float Alpha;

        public Color(float red, float green, float blue, float alpha = 1f)
        {
            Red = red;
            Green = green;
            Blue = blue;
            Alpha = alpha;
        }

        // Packed as 0xAARRGGBB.
        public uint ToUnsignedInteger()
        {
            return (uint)(Alpha * 255f) << 24 | (uint)(Red * 255f) << 16 | (uint)(Green * 255f) << 8 | (uint)(Blue * 255f);
        }
    }

    public static class Colors
    {
        public static readonly Color Red = new Color(1f, 0f, 0f);
        public static readonly Color Green = new Color(0f, 1f, 0f);
        public static readonly Color Yellow = new Color(1f, 1f, 0f);
        public static readonly Color Gray = new Color(0.5f, 0.5f, 0.5f);
    }
}
