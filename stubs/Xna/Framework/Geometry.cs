// Stand-in for XNA 3.1's geometry types (Plane, Ray, bounding volumes, Rectangle, Point), with
// XNA's formulas: Plane(a,b,c) normal = normalize(cross(b-a, c-a)), D = -n.a; Ray.Intersects
// gives null when the ray is parallel to the plane or the plane lies behind it.
using System;
using System.Collections.Generic;
using N = System.Numerics;

namespace Microsoft.Xna.Framework
{
    public struct Plane
    {
        /// <summary>
        /// Normal and D are internal here, but public fields in XNA. Code outside this assembly can
        /// build a plane but cannot read or change its coefficients.
        /// </summary>
        internal Vector3 Normal;
        internal float D;

        public Plane(Vector3 point1, Vector3 point2, Vector3 point3)
        {
            Normal = Vector3.Normalize(Vector3.Cross(point2 - point1, point3 - point1));
            D = -Vector3.Dot(Normal, point1);
        }
    }

    public struct Ray
    {
        public Vector3 Position, Direction;
        public Ray(Vector3 position, Vector3 direction) { Position = position; Direction = direction; }

        public float? Intersects(Plane plane)
        {
            float den = Vector3.Dot(plane.Normal, Direction);
            if (Math.Abs(den) < 1e-5f) return null;
            float t = (-plane.D - Vector3.Dot(plane.Normal, Position)) / den;
            if (t < 0)
            {
                if (t < -1e-5f) return null;
                return 0;
            }
            return t;
        }
    }

    public struct BoundingSphere
    {
        public Vector3 Center;
    }

    public struct BoundingBox
    {
        public Vector3 Min, Max;

        public static BoundingBox CreateFromPoints(IEnumerable<Vector3> points)
        {
            BoundingBox b = new BoundingBox();
            b.Min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            b.Max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            // An empty sequence yields a box with Min at float.MaxValue and Max at float.MinValue
            // in this stub, whereas XNA throws ArgumentException for zero points.
            foreach (Vector3 p in points)
            {
                b.Min = new Vector3(Math.Min(b.Min.X, p.X), Math.Min(b.Min.Y, p.Y), Math.Min(b.Min.Z, p.Z));
                b.Max = new Vector3(Math.Max(b.Max.X, p.X), Math.Max(b.Max.Y, p.Y), Math.Max(b.Max.Z, p.Z));
            }
            return b;
        }
    }

    public class BoundingFrustum
    {
        readonly Vector3[] corners = new Vector3[8];

        // Corners 0-3 on the near plane, 4-7 on the far one: top-left, top-right, bottom-right,
        // bottom-left, as XNA orders them.
        public BoundingFrustum(Matrix value)
        {
            N.Matrix4x4 inv;
            N.Matrix4x4.Invert(value.m, out inv);
            float[] xs = { -1, 1, 1, -1 }, ys = { 1, 1, -1, -1 };
            for (int i = 0; i < 8; i++)
            {
                N.Vector4 v = N.Vector4.Transform(new N.Vector3(xs[i % 4], ys[i % 4], i < 4 ? 0 : 1), inv);
                corners[i] = new Vector3(v.X / v.W, v.Y / v.W, v.Z / v.W);
            }
        }

        public Vector3[] GetCorners() { return (Vector3[])corners.Clone(); }
        public void GetCorners(Vector3[] corners) { this.corners.CopyTo(corners, 0); }
    }

    public struct Point
    {
        public int X, Y;
    }

    public struct Rectangle
    {
        public int X, Y, Width, Height;
        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }

        public int Left { get { return X; } }
        public int Top { get { return Y; } }
        public int Right { get { return X + Width; } }
        public int Bottom { get { return Y + Height; } }
        public Point Center { get { return new Point { X = X + Width / 2, Y = Y + Height / 2 }; } }

        public bool Contains(int x, int y) { return x >= X && x < X + Width && y >= Y && y < Y + Height; }

        public static Rectangle Union(Rectangle value1, Rectangle value2)
        {
            int l = Math.Min(value1.Left, value2.Left), t = Math.Min(value1.Top, value2.Top);
            return new Rectangle(l, t, Math.Max(value1.Right, value2.Right) - l, Math.Max(value1.Bottom, value2.Bottom) - t);
        }

        public static bool operator ==(Rectangle a, Rectangle b) { return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height; }
        public static bool operator !=(Rectangle a, Rectangle b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Rectangle && this == (Rectangle)obj; }
        public override int GetHashCode() { return HashCode.Combine(X, Y, Width, Height); }
    }
}
