// Stand-in for the Unity engine: the math types the scripts use (Mathf, vectors, quaternions,
// matrices, colours, gradients, rays, planes, bounds, rects), with the engine's conventions that
// the scripts rely on: left-handed axes with y up, angles in degrees, Euler turns made about z,
// then x, then y, and vectors that compare equal (==) when they lie within 1e-5 of each other.
using System;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Infinity = float.PositiveInfinity;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;

        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Tan(float f) => (float)Math.Tan(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Abs(float f) => Math.Abs(f);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static int Min(params int[] values) => values.Length == 0 ? 0 : values.Min();
        public static float Max(float a, float b) => Math.Max(a, b);
        /// <summary>To the nearest whole number, a half to the even one.</summary>
        public static float Round(float f) => (float)Math.Round(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        /// <summary>1 for zero and above, -1 below.</summary>
        public static float Sign(float f) => f >= 0f ? 1f : -1f;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        /// <summary>From a to b as t goes from 0 to 1 (t held within 0..1).</summary>
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0f, 1f);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
        public float sqrMagnitude => x * x + y * y;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        /// <summary>The same direction, of length 1 (zero stays zero).</summary>
        public Vector2 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }

        public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
        public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        /// <summary>Equal when within 1e-5 of each other.</summary>
        public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
    }

    public struct Vector3 : IEquatable<Vector3>
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public Vector3(float x, float y) : this(x, y, 0f) { }

        /// <summary>x, y, z by 0, 1, 2.</summary>
        public float this[int axis]
        {
            get => axis == 0 ? x : axis == 1 ? y : z;
            set { if (axis == 0) x = value; else if (axis == 1) y = value; else z = value; }
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        public static Vector3 left => new Vector3(-1f, 0f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public static Vector3 back => new Vector3(0f, 0f, -1f);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        /// <summary>The same direction, of length 1 (zero stays zero).</summary>
        public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        /// <summary>From a to b as t goes from 0 to 1 (t held within 0..1).</summary>
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp(t, 0f, 1f);
        /// <summary>The angle between the two directions, 0 to 180 degrees (0 when either is zero).</summary>
        public static float Angle(Vector3 from, Vector3 to)
        {
            float lengths = (float)Math.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
            return lengths == 0f ? 0f : (float)Math.Acos(Mathf.Clamp(Dot(from, to) / lengths, -1f, 1f)) * Mathf.Rad2Deg;
        }
        /// <summary>The angle, negative when the turn from one to the other goes clockwise seen from the axis's tip.</summary>
        public static float SignedAngle(Vector3 from, Vector3 to, Vector3 axis) => Angle(from, to) * Mathf.Sign(Dot(axis, Cross(from, to)));

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        /// <summary>Equal when within 1e-5 of each other.</summary>
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        // Exact, so that Dictionary and HashSet keys weld only identical vertices.
        public override bool Equals(object other) => other is Vector3 v && Equals(v);
        public bool Equals(Vector3 other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => ScreenText.F(this);
        public string ToString(string format) => "(" + string.Join(", ", new[] { x, y, z }.Select(f => f.ToString(format, CultureInfo.InvariantCulture))) + ")";
    }

    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static implicit operator Vector4(Vector3 v) => new Vector4(v.x, v.y, v.z, 0f);
    }

    /// <summary>A turn, as a unit quaternion.</summary>
    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        /// <summary>The turn r, then the turn l.</summary>
        public static Quaternion operator *(Quaternion l, Quaternion r) => new Quaternion(
            l.w * r.x + l.x * r.w + l.y * r.z - l.z * r.y,
            l.w * r.y + l.y * r.w + l.z * r.x - l.x * r.z,
            l.w * r.z + l.z * r.w + l.x * r.y - l.y * r.x,
            l.w * r.w - l.x * r.x - l.y * r.y - l.z * r.z);

        /// <summary>The vector turned: v + 2w (q x v) + 2 q x (q x v), q being the vector part.</summary>
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 axis = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(axis, v) * 2f;
            return v + t * q.w + Vector3.Cross(axis, t);
        }

        /// <summary>The same turn: q and -q turn alike.</summary>
        public static bool operator ==(Quaternion a, Quaternion b) => Math.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w) > 1f - 1e-6f;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);

        /// <summary>The turn back.</summary>
        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        /// <summary>A turn by the angle in degrees about the axis (none about a zero axis).</summary>
        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            if (axis.sqrMagnitude == 0f) return identity;
            float half = angle * Mathf.Deg2Rad / 2f;
            Vector3 a = axis.normalized * Mathf.Sin(half);
            return new Quaternion(a.x, a.y, a.z, Mathf.Cos(half));
        }

        /// <summary>Turns in degrees about z, then x, then y.</summary>
        public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        /// <summary>The angles that Euler turns back into this turn, each in 0..360.</summary>
        public Vector3 eulerAngles
        {
            get
            {
                Vector3 r = this * Vector3.right, u = this * Vector3.up, f = this * Vector3.forward;
                // f is the turned forward: its height gives the turn about x, its heading the turn
                // about y; the turned right's height and up's height give the turn about z.
                float ax = (float)Math.Asin(Mathf.Clamp(-f.y, -1f, 1f));
                float ay, az;
                if (Math.Abs(f.y) < 0.999999f) { ay = Mathf.Atan2(f.x, f.z); az = Mathf.Atan2(r.y, u.y); }
                else { ay = Mathf.Atan2(-r.z, r.x); az = 0f; } // straight up or down: the turn about z is taken into y
                return new Vector3(Degrees(ax), Degrees(ay), Degrees(az));
            }
        }
        static float Degrees(float radians)
        {
            float d = radians * Mathf.Rad2Deg;
            d -= 360f * (float)Math.Floor(d / 360f);
            return d >= 360f ? 0f : d;
        }

        /// <summary>The turn that points forward along the direction, its up toward upwards.</summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 f = forward.normalized, r = Vector3.Cross(upwards, f).normalized, u = Vector3.Cross(f, r);
            // forward along upwards: the turn that carries z onto forward
            if (r.sqrMagnitude == 0f) return AngleAxis(Vector3.Angle(Vector3.forward, f), Vector3.Cross(Vector3.forward, f));
            // the turn whose right, up and forward are r, u, f
            float trace = r.x + u.y + f.z;
            if (trace > 0f) { float s = 2f * Mathf.Sqrt(trace + 1f); return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4f); }
            if (r.x > u.y && r.x > f.z) { float s = 2f * Mathf.Sqrt(1f + r.x - u.y - f.z); return new Quaternion(s / 4f, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s); }
            if (u.y > f.z) { float s = 2f * Mathf.Sqrt(1f + u.y - r.x - f.z); return new Quaternion((u.x + r.y) / s, s / 4f, (f.y + u.z) / s, (f.x - r.z) / s); }
            float t = 2f * Mathf.Sqrt(1f + f.z - r.x - u.y);
            return new Quaternion((f.x + r.z) / t, (f.y + u.z) / t, t / 4f, (r.y - u.x) / t);
        }
    }

    /// <summary>A placement: its first three columns are the turned and scaled axes, the last the position.</summary>
    public struct Matrix4x4
    {
        Vector4 c0, c1, c2, c3;

        public static Matrix4x4 zero => new Matrix4x4();
        public static Matrix4x4 identity => new Matrix4x4 { c0 = new Vector4(1, 0, 0, 0), c1 = new Vector4(0, 1, 0, 0), c2 = new Vector4(0, 0, 1, 0), c3 = new Vector4(0, 0, 0, 1) };

        public void SetColumn(int index, Vector4 column)
        {
            if (index == 0) c0 = column; else if (index == 1) c1 = column; else if (index == 2) c2 = column; else c3 = column;
        }

        /// <summary>The point placed: x, y, z times the first three columns, plus the position.</summary>
        public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
            c0.x * p.x + c1.x * p.y + c2.x * p.z + c3.x,
            c0.y * p.x + c1.y * p.y + c2.y * p.z + c3.y,
            c0.z * p.x + c1.z * p.y + c2.z * p.z + c3.z);

        /// <summary>Scaled, then turned, then moved to the position.</summary>
        public static Matrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale) => new Matrix4x4
        {
            c0 = rotation * new Vector3(scale.x, 0f, 0f),
            c1 = rotation * new Vector3(0f, scale.y, 0f),
            c2 = rotation * new Vector3(0f, 0f, scale.z),
            c3 = new Vector4(position.x, position.y, position.z, 1f)
        };

        /// <summary>The placement b, then the placement a.</summary>
        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4 { c0 = a.Times(b.c0), c1 = a.Times(b.c1), c2 = a.Times(b.c2), c3 = a.Times(b.c3) };
        Vector4 Times(Vector4 v) => new Vector4(
            c0.x * v.x + c1.x * v.y + c2.x * v.z + c3.x * v.w,
            c0.y * v.x + c1.y * v.y + c2.y * v.z + c3.y * v.w,
            c0.z * v.x + c1.z * v.y + c2.z * v.z + c3.z * v.w,
            c0.w * v.x + c1.w * v.y + c2.w * v.z + c3.w * v.w);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
    }

    /// <summary>Colours along 0..1: each channel runs straight from key to key and stays flat past the first and the last.</summary>
    public class Gradient
    {
        // The keys in time order, each channel as (time, value) pairs: red, green, blue, alpha.
        Tuple<float, float>[][] channels = { new Tuple<float, float>[0], new Tuple<float, float>[0], new Tuple<float, float>[0], new Tuple<float, float>[0] };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            GradientColorKey[] c = colorKeys.OrderBy(k => k.time).ToArray();
            channels = new[]
            {
                c.Select(k => Tuple.Create(k.time, k.color.r)).ToArray(),
                c.Select(k => Tuple.Create(k.time, k.color.g)).ToArray(),
                c.Select(k => Tuple.Create(k.time, k.color.b)).ToArray(),
                alphaKeys.OrderBy(k => k.time).Select(k => Tuple.Create(k.time, k.alpha)).ToArray()
            };
        }

        public Color Evaluate(float time) => new Color(Along(channels[0], time), Along(channels[1], time), Along(channels[2], time), Along(channels[3], time));

        static float Along(Tuple<float, float>[] k, float time)
        {
            if (k.Length == 0) return 1f;
            if (time <= k[0].Item1) return k[0].Item2;
            for (int i = 1; i < k.Length; i++)
                if (time <= k[i].Item1)
                    return Mathf.Lerp(k[i - 1].Item2, k[i].Item2, (time - k[i - 1].Item1) / (k[i].Item1 - k[i - 1].Item1));
            return k[k.Length - 1].Item2;
        }
    }

    public struct Ray
    {
        Vector3 dir;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
        public Vector3 origin { get; set; }
        /// <summary>Of length 1.</summary>
        public Vector3 direction { get => dir; set => dir = value.normalized; }
        public Vector3 GetPoint(float distance) => origin + dir * distance;
    }

    /// <summary>The points p where Dot(normal, p) equals the plane's offset along its normal.</summary>
    public struct Plane
    {
        Vector3 _normal;
        float offset;
        public Plane(Vector3 inNormal, Vector3 inPoint) : this() { SetNormalAndPosition(inNormal, inPoint); }
        public Vector3 normal => _normal;
        public void SetNormalAndPosition(Vector3 inNormal, Vector3 inPoint) { _normal = inNormal.normalized; offset = Vector3.Dot(_normal, inPoint); }
        /// <summary>Positive on the side the normal points to.</summary>
        public float GetDistanceToPoint(Vector3 point) => Vector3.Dot(_normal, point) - offset;
        /// <summary>True when the ray meets the plane ahead of its origin, at the distance enter.</summary>
        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, _normal);
            enter = Math.Abs(along) < 1e-6f ? 0f : -GetDistanceToPoint(ray.origin) / along;
            return enter > 0f;
        }
    }

    /// <summary>An axis-aligned box.</summary>
    public struct Bounds
    {
        public Vector3 min, max;
        public Bounds(Vector3 center, Vector3 size) { min = center - size / 2f; max = center + size / 2f; }
        public Vector3 center => (min + max) / 2f;
        /// <summary>Grows the box to hold the point.</summary>
        public void Encapsulate(Vector3 point) { min = Vector3.Min(min, point); max = Vector3.Max(max, point); }
    }

    /// <summary>A rectangle from its lower left corner.</summary>
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
        public Vector2 size => new Vector2(width, height);
        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
        public float xMax => x + width;
        public float yMax => y + height;
        /// <summary>Holds the point: its left and lower sides in, its right and upper ones out.</summary>
        public bool Contains(Vector3 p) => p.x >= x && p.x < xMax && p.y >= y && p.y < yMax;
    }
}
