// Stands in for Unity: the math value types (vectors, quaternions, matrices, bounds, rects, colours,
// Mathf) with Unity's conventions: left-handed, Y up, column vectors, degrees for Euler angles.
using System;
using System.Globalization;

namespace UnityEngine;

public struct Vector2
{
    public float x, y;

    public Vector2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public static Vector2 zero => new(0, 0);
    public static Vector2 one => new(1, 1);
    public static Vector2 up => new(0, 1);
    public static Vector2 right => new(1, 0);

    public float sqrMagnitude => x * x + y * y;

    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
    public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
    public static Vector2 operator /(Vector2 a, float d) => new(a.x / d, a.y / d);
    // Unity's == is approximate: squared distance under 1e-10.
    public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 1e-10f;
    public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

    public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
    public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);

    public override bool Equals(object other) => other is Vector2 v && x.Equals(v.x) && y.Equals(v.y);
    /// <summary>
    /// The hash codes here change from one run to the next, because HashCode.Combine is seeded per
    /// process; Unity's are a fixed mix of the fields' own hash codes.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(x, y);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
}

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vector3 zero => new(0, 0, 0);
    public static Vector3 one => new(1, 1, 1);
    public static Vector3 up => new(0, 1, 0);
    public static Vector3 right => new(1, 0, 0);
    public static Vector3 forward => new(0, 0, 1);
    public static Vector3 back => new(0, 0, -1);

    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => MathF.Sqrt(sqrMagnitude);
    // Unity gives zero for vectors too short to normalize.
    public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3 Cross(Vector3 a, Vector3 b) =>
        new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

    public override bool Equals(object other) =>
        other is Vector3 v && x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z);
    public override int GetHashCode() => HashCode.Combine(x, y, z);
    public override string ToString() =>
        string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
}

public struct Vector4
{
    public float x, y, z, w;

    public Vector4(float x, float y, float z, float w)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.w = w;
    }

    public static implicit operator Vector3(Vector4 v) => new(v.x, v.y, v.z);
    public static implicit operator Vector4(Vector3 v) => new(v.x, v.y, v.z, 0);
}

public struct Quaternion
{
    public float x, y, z, w;

    public Quaternion(float x, float y, float z, float w)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.w = w;
    }

    public static Quaternion identity => new(0, 0, 0, 1);

    // Unity applies z, then x, then y: q = qy * qx * qz.
    public static Quaternion Euler(float x, float y, float z)
    {
        float h = Mathf.Deg2Rad * 0.5f;
        Quaternion qx = new(MathF.Sin(x * h), 0, 0, MathF.Cos(x * h));
        Quaternion qy = new(0, MathF.Sin(y * h), 0, MathF.Cos(y * h));
        Quaternion qz = new(0, 0, MathF.Sin(z * h), MathF.Cos(z * h));
        return qy * qx * qz;
    }

    public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);

    // Turns +Z to forward and +Y as near to up as it can; a zero forward gives identity.
    public static Quaternion LookRotation(Vector3 forward, Vector3 up)
    {
        Vector3 f = forward.normalized;
        if (f.sqrMagnitude == 0)
        {
            // Unity also logs "Look rotation viewing vector is zero" for this case. This stub
            // returns identity without logging anything.
            return identity;
        }
        Vector3 r = Vector3.Cross(up, f).normalized;
        if (r.sqrMagnitude == 0)
        {
            // Forward along up: keep the right axis as near to world right as possible.
            r = (Vector3.right - f * f.x).normalized;
        }
        return FromBasis(r, Vector3.Cross(f, r), f);
    }

    public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

    // The rotation whose matrix has the orthonormal columns a, b, c.
    internal static Quaternion FromBasis(Vector3 a, Vector3 b, Vector3 c)
    {
        float trace = a.x + b.y + c.z;
        Quaternion q;
        if (trace > 0)
        {
            float s = MathF.Sqrt(trace + 1) * 2;
            q = new((b.z - c.y) / s, (c.x - a.z) / s, (a.y - b.x) / s, s / 4);
        }
        else if (a.x > b.y && a.x > c.z)
        {
            float s = MathF.Sqrt(1 + a.x - b.y - c.z) * 2;
            q = new(s / 4, (b.x + a.y) / s, (c.x + a.z) / s, (b.z - c.y) / s);
        }
        else if (b.y > c.z)
        {
            float s = MathF.Sqrt(1 + b.y - a.x - c.z) * 2;
            q = new((b.x + a.y) / s, s / 4, (c.y + b.z) / s, (c.x - a.z) / s);
        }
        else
        {
            float s = MathF.Sqrt(1 + c.z - a.x - b.y) * 2;
            q = new((c.x + a.z) / s, (c.y + b.z) / s, s / 4, (a.y - b.x) / s);
        }
        float n = MathF.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
        return new(q.x / n, q.y / n, q.z / n, q.w / n);
    }

    public static Quaternion operator *(Quaternion a, Quaternion b) => new(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
        a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        Vector3 u = new(q.x, q.y, q.z);
        Vector3 t = 2 * Vector3.Cross(u, v);
        return v + q.w * t + Vector3.Cross(u, t);
    }
}

// Column vectors: mRC is row R, column C; the translation is column 3.
public struct Matrix4x4
{
    public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;

    // From 16 values in column order.
    Matrix4x4(float[] a)
    {
        m00 = a[0]; m10 = a[1]; m20 = a[2]; m30 = a[3];
        m01 = a[4]; m11 = a[5]; m21 = a[6]; m31 = a[7];
        m02 = a[8]; m12 = a[9]; m22 = a[10]; m32 = a[11];
        m03 = a[12]; m13 = a[13]; m23 = a[14]; m33 = a[15];
    }

    float[] Values => new[] { m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33 };

    public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
    {
        Vector3 a = q * Vector3.right * s.x, b = q * Vector3.up * s.y, c = q * Vector3.forward * s.z;
        return new(new[] { a.x, a.y, a.z, 0, b.x, b.y, b.z, 0, c.x, c.y, c.z, 0, pos.x, pos.y, pos.z, 1 });
    }

    public Vector4 GetColumn(int index)
    {
        float[] v = Values;
        return new(v[index * 4], v[index * 4 + 1], v[index * 4 + 2], v[index * 4 + 3]);
    }

    public static Matrix4x4 operator *(Matrix4x4 left, Matrix4x4 right)
    {
        float[] a = left.Values, b = right.Values, o = new float[16];
        for (int r = 0; r < 4; r++)
        {
            for (int c = 0; c < 4; c++)
            {
                for (int k = 0; k < 4; k++)
                {
                    o[r + c * 4] += a[r + k * 4] * b[k + c * 4];
                }
            }
        }
        return new(o);
    }

    // Gauss-Jordan with partial pivoting; a singular matrix gives all zeros, as in Unity.
    public Matrix4x4 inverse
    {
        get
        {
            float[] v = Values;
            double[,] m = new double[4, 8];
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    m[r, c] = v[r + c * 4];
                }
                m[r, r + 4] = 1;
            }
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int r = c + 1; r < 4; r++)
                {
                    if (Math.Abs(m[r, c]) > Math.Abs(m[p, c]))
                    {
                        p = r;
                    }
                }
                if (Math.Abs(m[p, c]) < 1e-12)
                {
                    return default;
                }
                for (int k = 0; k < 8; k++)
                {
                    (m[c, k], m[p, k]) = (m[p, k], m[c, k]);
                }
                double d = m[c, c];
                for (int k = 0; k < 8; k++)
                {
                    m[c, k] /= d;
                }
                for (int r = 0; r < 4; r++)
                {
                    double f = m[r, c];
                    if (r != c && f != 0)
                    {
                        for (int k = 0; k < 8; k++)
                        {
                            m[r, k] -= f * m[c, k];
                        }
                    }
                }
            }
            float[] o = new float[16];
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    o[r + c * 4] = (float)m[r, c + 4];
                }
            }
            return new(o);
        }
    }

    // The lengths of the first three columns; a mirroring matrix gets a negative x so that
    // TRS(GetColumn(3), rotation, lossyScale) rebuilds it.
    public Vector3 lossyScale
    {
        get
        {
            Vector3 a = GetColumn(0), b = GetColumn(1), c = GetColumn(2);
            float sx = Vector3.Dot(Vector3.Cross(a, b), c) < 0 ? -a.magnitude : a.magnitude;
            return new(sx, b.magnitude, c.magnitude);
        }
    }

    public Quaternion rotation
    {
        get
        {
            Vector3 s = lossyScale;
            if (s.x == 0 || s.y == 0 || s.z == 0)
            {
                return Quaternion.identity;
            }
            return Quaternion.FromBasis((Vector3)GetColumn(0) / s.x, (Vector3)GetColumn(1) / s.y, (Vector3)GetColumn(2) / s.z);
        }
    }

    public Vector3 MultiplyPoint3x4(Vector3 p) => new(
        m00 * p.x + m01 * p.y + m02 * p.z + m03,
        m10 * p.x + m11 * p.y + m12 * p.z + m13,
        m20 * p.x + m21 * p.y + m22 * p.z + m23);
}

public struct Bounds
{
    public Vector3 center, extents;

    public Bounds(Vector3 center, Vector3 size)
    {
        this.center = center;
        extents = size * 0.5f;
    }

    public Vector3 min => center - extents;
    public Vector3 max => center + extents;

    public void Encapsulate(Vector3 point) => Encapsulate(new Bounds(point, Vector3.zero));

    public void Encapsulate(Bounds b)
    {
        Vector3 lo = min, hi = max, bl = b.min, bh = b.max;
        Vector3 newMin = new(Mathf.Min(lo.x, bl.x), Mathf.Min(lo.y, bl.y), Mathf.Min(lo.z, bl.z));
        Vector3 newMax = new(Mathf.Max(hi.x, bh.x), Mathf.Max(hi.y, bh.y), Mathf.Max(hi.z, bh.z));
        center = (newMin + newMax) * 0.5f;
        extents = (newMax - newMin) * 0.5f;
    }
}

public struct Rect
{
    public float x, y, width, height;

    public Rect(float x, float y, float width, float height)
    {
        this.x = x;
        this.y = y;
        this.width = width;
        this.height = height;
    }

    public float xMin => x;
    public float yMin => y;
    public float xMax => x + width;
    public float yMax => y + height;
    public Vector2 size => new(width, height);
}

public struct Color
{
    public float r, g, b, a;

    public Color(float r, float g, float b, float a)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }

    public Color(float r, float g, float b) : this(r, g, b, 1) { }

    public static Color white => new(1, 1, 1);
    public static Color red => new(1, 0, 0);
    public static Color gray => new(0.5f, 0.5f, 0.5f);
    public static Color clear => new(0, 0, 0, 0);

    // Approximate, like Unity's: the squared distance of the four channels under 1e-10.
    public static bool operator ==(Color x, Color y)
    {
        float dr = x.r - y.r, dg = x.g - y.g, db = x.b - y.b, da = x.a - y.a;
        return dr * dr + dg * dg + db * db + da * da < 1e-10f;
    }

    public static bool operator !=(Color x, Color y) => !(x == y);

    public static implicit operator Color(Color32 c) => new(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

    public override bool Equals(object other) =>
        other is Color c && r.Equals(c.r) && g.Equals(c.g) && b.Equals(c.b) && a.Equals(c.a);
    public override int GetHashCode() => HashCode.Combine(r, g, b, a);
}

public struct Color32
{
    public byte r, g, b, a;

    public Color32(byte r, byte g, byte b, byte a)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }

    public static implicit operator Color32(Color c) => new(Byte(c.r), Byte(c.g), Byte(c.b), Byte(c.a));

    static byte Byte(float f) => (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255);
}

public static class Mathf
{
    public const float Deg2Rad = MathF.PI / 180f;
    public const float Rad2Deg = 180f / MathF.PI;

    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    public static float Clamp01(float value) => Clamp(value, 0, 1);
    public static float Min(float a, float b) => a < b ? a : b;
    public static int Min(int a, int b) => a < b ? a : b;
    public static float Max(float a, float b) => a > b ? a : b;
    public static int Max(int a, int b) => a > b ? a : b;
    public static float Sin(float f) => MathF.Sin(f);
    // Halves round to even, as Unity's (it uses Math.Round).
    public static float Round(float f) => MathF.Round(f);
    public static int RoundToInt(float f) => (int)MathF.Round(f);
    public static int FloorToInt(float f) => (int)MathF.Floor(f);
    public static int CeilToInt(float f) => (int)MathF.Ceiling(f);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

    public static bool Approximately(float a, float b) =>
        Math.Abs(b - a) < Max(1e-6f * Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8);
}

public class RectOffset
{
    public int left, right, top, bottom;

    public RectOffset() { }

    public RectOffset(int left, int right, int top, int bottom)
    {
        this.left = left;
        this.right = right;
        this.top = top;
        this.bottom = bottom;
    }
}

/// <summary>
/// Unity's TextAnchor has nine members, and MiddleLeft is 3 there; here it is 1, so casting to or
/// from int gives different values.
/// </summary>
public enum TextAnchor
{
    UpperLeft,
    MiddleLeft,
}
