// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
// Internal geometry kernel shared by the entities: plain double maths (vectors, affine transforms, the
// object coordinate system, line and arc pieces with their queries and intersections).
using System;
using System.Collections.Generic;
using Teigha.Geometry;

namespace Teigha.DatabaseServices
{
    /// <summary>A 3D vector/point on plain doubles.</summary>
    internal struct V3
    {
        internal double X, Y, Z;

        internal V3(double x, double y, double z) { X = x; Y = y; Z = z; }

        internal static V3 Of(Point3d p) { return new V3(p.X, p.Y, p.Z); }
        internal static V3 Of(Vector3d v) { return new V3(v.X, v.Y, v.Z); }
        internal Point3d P { get { return new Point3d(X, Y, Z); } }
        internal Vector3d V { get { return new Vector3d(X, Y, Z); } }

        public static V3 operator +(V3 a, V3 b) { return new V3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static V3 operator -(V3 a, V3 b) { return new V3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static V3 operator -(V3 a) { return new V3(-a.X, -a.Y, -a.Z); }
        public static V3 operator *(V3 a, double s) { return new V3(a.X * s, a.Y * s, a.Z * s); }

        internal double Dot(V3 b) { return X * b.X + Y * b.Y + Z * b.Z; }
        internal V3 Cross(V3 b) { return new V3(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X); }
        internal double Length { get { return Math.Sqrt(X * X + Y * Y + Z * Z); } }
        internal double Dist(V3 b) { return (this - b).Length; }

        internal V3 Unit
        {
            get
            {
                double l = Length;
                return l < 1e-300 ? new V3(0, 0, 0) : this * (1.0 / l);
            }
        }

        internal double MaxAbs { get { return Math.Max(Math.Abs(X), Math.Max(Math.Abs(Y), Math.Abs(Z))); } }
    }

    /// <summary>An affine transform x' = L·x + t, read from a Matrix3d through point transforms.</summary>
    internal struct Aff
    {
        internal V3 Ex, Ey, Ez, T;

        internal static Aff Identity
        {
            get { return new Aff { Ex = new V3(1, 0, 0), Ey = new V3(0, 1, 0), Ez = new V3(0, 0, 1), T = new V3(0, 0, 0) }; }
        }

        internal static Aff Of(Matrix3d m)
        {
            V3 o = V3.Of(new Point3d(0, 0, 0).TransformBy(m));
            return new Aff
            {
                T = o,
                Ex = V3.Of(new Point3d(1, 0, 0).TransformBy(m)) - o,
                Ey = V3.Of(new Point3d(0, 1, 0).TransformBy(m)) - o,
                Ez = V3.Of(new Point3d(0, 0, 1).TransformBy(m)) - o
            };
        }

        internal V3 Point(V3 p) { return T + Ex * p.X + Ey * p.Y + Ez * p.Z; }
        internal V3 Vector(V3 v) { return Ex * v.X + Ey * v.Y + Ez * v.Z; }
        internal double Det { get { return Ex.Dot(Ey.Cross(Ez)); } }

        /// <summary>this ∘ b (apply b first).</summary>
        internal Aff Then(Aff b)
        {
            return new Aff { Ex = Vector(b.Ex), Ey = Vector(b.Ey), Ez = Vector(b.Ez), T = Point(b.T) };
        }

        /// <summary>Length scale of a vector lying in the plane of normal n (mean of two in-plane axes).</summary>
        internal double PlanarScale(V3 n)
        {
            Ocs.Axes(n, out V3 ux, out V3 uy);
            return Math.Sqrt(Vector(ux).Length * Vector(uy).Length);
        }

        /// <summary>A Matrix3d holding this transform (rows of the 4×4 matrix).</summary>
        internal Matrix3d ToMatrix()
        {
            return Matrix3d.FromAxes(T.P, Ex.V, Ey.V, Ez.V);
        }
    }

    /// <summary>The object coordinate system of planar entities (the arbitrary axis rule).</summary>
    internal static class Ocs
    {
        internal static void Axes(V3 normal, out V3 ux, out V3 uy)
        {
            V3 n = normal.Unit;
            if (n.Length == 0) n = new V3(0, 0, 1);
            const double lim = 1.0 / 64.0;
            if (Math.Abs(n.X) < lim && Math.Abs(n.Y) < lim)
                ux = new V3(0, 1, 0).Cross(n).Unit;
            else
                ux = new V3(0, 0, 1).Cross(n).Unit;
            uy = n.Cross(ux).Unit;
        }

        internal static V3 ToWcs(V3 normal, double x, double y, double z)
        {
            Axes(normal, out V3 ux, out V3 uy);
            return ux * x + uy * y + normal.Unit * z;
        }

        internal static V3 ToOcs(V3 normal, V3 p)
        {
            Axes(normal, out V3 ux, out V3 uy);
            return new V3(p.Dot(ux), p.Dot(uy), p.Dot(normal.Unit));
        }

        /// <summary>The in-plane direction at an angle from the OCS X axis.</summary>
        internal static V3 Direction(V3 normal, double angle)
        {
            Axes(normal, out V3 ux, out V3 uy);
            return ux * Math.Cos(angle) + uy * Math.Sin(angle);
        }

        /// <summary>
        /// Carries an angle in the plane of normal through a transform: gives the new normal (the old one if the
        /// transform flattens it) and returns the angle of the transformed direction in the new plane (0..2π).
        /// </summary>
        internal static double TransformAngle(Aff a, V3 normal, double angle, out V3 newNormal)
        {
            V3 dir = a.Vector(Direction(normal, angle));
            newNormal = a.Vector(normal).Unit;
            if (newNormal.Length == 0) newNormal = normal;
            Axes(newNormal, out V3 vx, out V3 vy);
            double result = Math.Atan2(dir.Dot(vy), dir.Dot(vx));
            if (result < 0) result += 2 * Math.PI;
            return result;
        }
    }

    /// <summary>A piece of a curve: a straight segment or a circular arc, with its parameter range on the curve.</summary>
    internal abstract class Seg
    {
        /// <summary>Curve parameters at t = 0 and t = 1.</summary>
        internal double P0, P1;

        internal abstract V3 At(double t);
        /// <summary>dPoint/dt.</summary>
        internal abstract V3 Deriv(double t);
        internal abstract double Length { get; }
        /// <summary>Closest t to p; before/after allow the piece to run on past its start/end.</summary>
        internal abstract double ClosestT(V3 p, bool before, bool after);
        internal abstract Seg Transformed(Aff a);
        internal abstract void AddExtents(ref Box box);
        internal double ParamAt(double t) { return P0 + t * (P1 - P0); }
    }

    internal sealed class LineSeg : Seg
    {
        internal V3 A, B;

        internal LineSeg(V3 a, V3 b, double p0, double p1) { A = a; B = b; P0 = p0; P1 = p1; }

        internal override V3 At(double t) { return A + (B - A) * t; }
        internal override V3 Deriv(double t) { return B - A; }
        internal override double Length { get { return A.Dist(B); } }

        internal override double ClosestT(V3 p, bool before, bool after)
        {
            V3 d = B - A;
            double dd = d.Dot(d);
            if (dd < 1e-300) return 0;
            double t = (p - A).Dot(d) / dd;
            if (t < 0 && !before) t = 0;
            if (t > 1 && !after) t = 1;
            return t;
        }

        internal override Seg Transformed(Aff a) { return new LineSeg(a.Point(A), a.Point(B), P0, P1); }

        internal override void AddExtents(ref Box box) { box.Add(A); box.Add(B); }

        /// <summary>Adds the edges of the closed loop through the points, edge i with parameters i to i + 1.</summary>
        internal static void AddLoop(List<Seg> segs, IList<V3> points)
        {
            for (int i = 0; i < points.Count; i++) segs.Add(new LineSeg(points[i], points[(i + 1) % points.Count], i, i + 1));
        }
    }

    internal sealed class ArcSeg : Seg
    {
        internal V3 C, U, W;     // centre; in-plane unit axes with U × W = normal
        internal double R, A0, S; // radius, start angle, signed sweep

        internal ArcSeg(V3 c, V3 u, V3 w, double r, double a0, double sweep, double p0, double p1)
        {
            C = c; U = u; W = w; R = r; A0 = a0; S = sweep; P0 = p0; P1 = p1;
        }

        internal V3 Normal { get { return U.Cross(W); } }

        internal V3 AtAngle(double a) { return C + U * (R * Math.Cos(a)) + W * (R * Math.Sin(a)); }
        internal override V3 At(double t) { return AtAngle(A0 + t * S); }

        internal override V3 Deriv(double t)
        {
            double a = A0 + t * S;
            return (U * (-Math.Sin(a)) + W * Math.Cos(a)) * (R * S);
        }

        internal override double Length { get { return Math.Abs(R * S); } }

        internal double AngleOf(V3 p)
        {
            V3 d = p - C;
            return Math.Atan2(d.Dot(W), d.Dot(U));
        }

        internal override double ClosestT(V3 p, bool before, bool after)
        {
            if (Math.Abs(S) < 1e-300) return 0;
            V3 d = p - C;
            if (Math.Abs(d.Dot(W)) < 1e-300 && Math.Abs(d.Dot(U)) < 1e-300) return 0;
            double phi = AngleOf(p);
            // t of that angle, brought into [0, 2π/|S|)
            double period = 2 * Math.PI / Math.Abs(S);
            double t = (phi - A0) / S;
            t = t - Math.Floor(t / period) * period;
            if (t <= 1 + 1e-12) return Math.Min(t, 1);
            if (before || after)
            {
                // Run on along the circle: past the end, or back before the start.
                if (after && !before) return t;
                if (before && !after) return t - period;
                return t;
            }
            // Outside the sweep: the nearer end.
            return p.Dist(At(0)) <= p.Dist(At(1)) ? 0 : 1;
        }

        internal override Seg Transformed(Aff a)
        {
            V3 c = a.Point(C);
            V3 u = a.Vector(U), w = a.Vector(W);
            double su = u.Length, sw = w.Length;
            double r = R * Math.Sqrt(su * sw);
            V3 uu = u.Unit;
            V3 n = u.Cross(w).Unit;
            V3 ww = n.Cross(uu).Unit;
            return new ArcSeg(c, uu, ww, r, A0, S, P0, P1);
        }

        internal override void AddExtents(ref Box box)
        {
            box.Add(At(0));
            box.Add(At(1));
            // Extremes of each coordinate lie at angles atan2(W_k, U_k) and that + π.
            double[] us = { U.X, U.Y, U.Z }, ws = { W.X, W.Y, W.Z };
            for (int k = 0; k < 3; k++)
            {
                if (Math.Abs(us[k]) < 1e-300 && Math.Abs(ws[k]) < 1e-300) continue;
                double a = Math.Atan2(ws[k], us[k]);
                for (int j = 0; j < 2; j++)
                {
                    double aa = a + j * Math.PI;
                    if (InSweep(aa)) box.Add(AtAngle(aa));
                }
            }
        }

        internal bool InSweep(double angle)
        {
            if (Math.Abs(S) >= 2 * Math.PI - 1e-12) return true;
            double t = (angle - A0) / S;
            double period = 2 * Math.PI / Math.Abs(S);
            t = t - Math.Floor(t / period) * period;
            return t <= 1 + 1e-12;
        }

        /// <summary>Arc through polyline vertices a, b with a bulge, in OCS (x,y) with elevation z.</summary>
        internal static ArcSeg FromBulge(V3 normal, double elevation, double ax, double ay, double bx, double by, double bulge, double p0, double p1)
        {
            double theta = 4 * Math.Atan(bulge);
            double dx = bx - ax, dy = by - ay;
            double L = Math.Sqrt(dx * dx + dy * dy);
            double h = L / (2 * Math.Tan(theta / 2)); // signed offset of the centre to the left of a→b
            double mx = (ax + bx) / 2, my = (ay + by) / 2;
            double cx = mx - dy / L * h, cy = my + dx / L * h;
            double r = L / (2 * Math.Abs(Math.Sin(theta / 2)));
            double a0 = Math.Atan2(ay - cy, ax - cx);
            Ocs.Axes(normal, out V3 ux, out V3 uy);
            V3 c = Ocs.ToWcs(normal, cx, cy, elevation);
            return new ArcSeg(c, ux, uy, r, a0, theta, p0, p1);
        }
    }

    /// <summary>An axis-aligned box being grown.</summary>
    internal struct Box
    {
        internal bool Valid;
        internal V3 Min, Max;

        internal void Add(V3 p)
        {
            if (!Valid) { Min = p; Max = p; Valid = true; return; }
            Min = new V3(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
            Max = new V3(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
        }

        internal void Add(Box b)
        {
            if (!b.Valid) return;
            Add(b.Min);
            Add(b.Max);
        }

        internal Extents3d ToExtents()
        {
            if (!Valid) throw new Teigha.Runtime.Exception(Teigha.Runtime.ErrorStatus.NotApplicable);
            return new Extents3d(Min.P, Max.P);
        }
    }

    /// <summary>Intersections of curve pieces, computed in the XY plane (z taken from the first piece).</summary>
    internal static class SegIntersect
    {
        internal static double Tol(IEnumerable<Seg> a, IEnumerable<Seg> b)
        {
            double m = 1;
            foreach (var s in a) { m = Math.Max(m, s.At(0).MaxAbs); m = Math.Max(m, s.At(1).MaxAbs); }
            foreach (var s in b) { m = Math.Max(m, s.At(0).MaxAbs); m = Math.Max(m, s.At(1).MaxAbs); }
            return 1e-9 * m;
        }

        /// <summary>
        /// Intersection points of two piece lists. extendA/extendB let the first piece run on before its start
        /// and the last piece past its end (open curves only; closedA/closedB block that).
        /// </summary>
        internal static List<V3> Intersect(List<Seg> a, bool closedA, bool extendA, List<Seg> b, bool closedB, bool extendB)
        {
            var result = new List<V3>();
            double tol = Tol(a, b);
            for (int i = 0; i < a.Count; i++)
            {
                bool aBefore = extendA && !closedA && i == 0, aAfter = extendA && !closedA && i == a.Count - 1;
                for (int j = 0; j < b.Count; j++)
                {
                    bool bBefore = extendB && !closedB && j == 0, bAfter = extendB && !closedB && j == b.Count - 1;
                    foreach (var c in Candidates(a[i], b[j], tol))
                    {
                        if (!OnPiece(a[i], c, aBefore, aAfter, tol, out V3 pa)) continue;
                        if (!OnPiece(b[j], c, bBefore, bAfter, tol, out V3 pb)) continue;
                        bool dup = false;
                        foreach (var r in result) if (Flat(r).Dist(Flat(pa)) < tol * 10) { dup = true; break; }
                        if (!dup) result.Add(pa);
                    }
                }
            }
            return result;
        }

        private static V3 Flat(V3 p) { return new V3(p.X, p.Y, 0); }

        private static bool OnPiece(Seg s, V3 c, bool before, bool after, double tol, out V3 onPiece)
        {
            double t = s.ClosestTFlat(c, before, after);
            onPiece = s.At(t);
            return Flat(onPiece).Dist(c) <= tol * 100;
        }

        /// <summary>Points (z = 0) where the full underlying line/circle of a meets that of b.</summary>
        private static IEnumerable<V3> Candidates(Seg a, Seg b, double tol)
        {
            if (a is LineSeg la && b is LineSeg lb) return LineLine(la, lb, tol);
            if (a is LineSeg l1 && b is ArcSeg c1) return LineCircle(l1, c1, tol);
            if (a is ArcSeg c2 && b is LineSeg l2) return LineCircle(l2, c2, tol);
            return CircleCircle((ArcSeg)a, (ArcSeg)b, tol);
        }

        private static IEnumerable<V3> LineLine(LineSeg a, LineSeg b, double tol)
        {
            double x1 = a.A.X, y1 = a.A.Y, dx1 = a.B.X - x1, dy1 = a.B.Y - y1;
            double x2 = b.A.X, y2 = b.A.Y, dx2 = b.B.X - x2, dy2 = b.B.Y - y2;
            double den = dx1 * dy2 - dy1 * dx2;
            double l1 = Math.Sqrt(dx1 * dx1 + dy1 * dy1), l2 = Math.Sqrt(dx2 * dx2 + dy2 * dy2);
            if (l1 < 1e-300 || l2 < 1e-300)
            {
                // A point piece: it is its own candidate.
                if (l1 < 1e-300) yield return new V3(x1, y1, 0);
                else yield return new V3(x2, y2, 0);
                yield break;
            }
            if (Math.Abs(den) <= 1e-12 * l1 * l2)
            {
                // Parallel. Collinear overlap: report the ends lying on the other piece.
                yield return new V3(a.A.X, a.A.Y, 0);
                yield return new V3(a.B.X, a.B.Y, 0);
                yield return new V3(b.A.X, b.A.Y, 0);
                yield return new V3(b.B.X, b.B.Y, 0);
                yield break;
            }
            double t = ((x2 - x1) * dy2 - (y2 - y1) * dx2) / den;
            yield return new V3(x1 + t * dx1, y1 + t * dy1, 0);
        }

        private static IEnumerable<V3> LineCircle(LineSeg l, ArcSeg c, double tol)
        {
            // Circle projected to XY (arcs are taken to lie in planes parallel to XY).
            double px = l.A.X - c.C.X, py = l.A.Y - c.C.Y;
            double dx = l.B.X - l.A.X, dy = l.B.Y - l.A.Y;
            double a = dx * dx + dy * dy;
            if (a < 1e-300) { yield return new V3(l.A.X, l.A.Y, 0); yield break; }
            double bb = 2 * (px * dx + py * dy);
            double cc = px * px + py * py - c.R * c.R;
            double disc = bb * bb - 4 * a * cc;
            double scale = Math.Max(1e-300, 4 * a * c.R * c.R);
            if (disc < -1e-9 * scale) yield break;
            if (disc < 0) disc = 0;
            double sq = Math.Sqrt(disc);
            double t1 = (-bb - sq) / (2 * a), t2 = (-bb + sq) / (2 * a);
            yield return new V3(l.A.X + t1 * dx, l.A.Y + t1 * dy, 0);
            if (sq > 0) yield return new V3(l.A.X + t2 * dx, l.A.Y + t2 * dy, 0);
        }

        private static IEnumerable<V3> CircleCircle(ArcSeg a, ArcSeg b, double tol)
        {
            double dx = b.C.X - a.C.X, dy = b.C.Y - a.C.Y;
            double d = Math.Sqrt(dx * dx + dy * dy);
            if (d < 1e-300) yield break; // concentric: none (or coincident, ignored)
            double r0 = a.R, r1 = b.R;
            if (d > r0 + r1 + tol || d < Math.Abs(r0 - r1) - tol) yield break;
            double x = (d * d + r0 * r0 - r1 * r1) / (2 * d);
            double h2 = r0 * r0 - x * x;
            if (h2 < 0) h2 = 0;
            double h = Math.Sqrt(h2);
            double mx = a.C.X + dx * x / d, my = a.C.Y + dy * x / d;
            yield return new V3(mx - dy * h / d, my + dx * h / d, 0);
            if (h > 0) yield return new V3(mx + dy * h / d, my - dx * h / d, 0);
        }
    }

    internal static class SegFlatExtensions
    {
        /// <summary>Closest t measured in the XY projection (pieces are taken to be parallel to XY).</summary>
        internal static double ClosestTFlat(this Seg s, V3 p, bool before, bool after)
        {
            if (s is LineSeg l)
            {
                double dx = l.B.X - l.A.X, dy = l.B.Y - l.A.Y;
                double dd = dx * dx + dy * dy;
                if (dd < 1e-300) return 0;
                double t = ((p.X - l.A.X) * dx + (p.Y - l.A.Y) * dy) / dd;
                if (t < 0 && !before) t = 0;
                if (t > 1 && !after) t = 1;
                return t;
            }
            var a = (ArcSeg)s;
            // Lift p into the arc's plane at the centre's height, then use the 3D rule.
            V3 q = new V3(p.X, p.Y, a.C.Z);
            V3 n = a.Normal;
            if (Math.Abs(n.Z) > 1e-12)
            {
                // Move along Z so that q lies in the plane of the arc.
                double off = (q - a.C).Dot(n);
                q = new V3(q.X, q.Y, q.Z - off / n.Z);
            }
            return a.ClosestT(q, before, after);
        }
    }
}
