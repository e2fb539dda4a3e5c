// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
// Internal polygon maths for regions and hatches: tessellation of curves, signed areas, convex clipping
// (Sutherland–Hodgman), ear-clipping triangulation and the boolean operations built on them.
using System;
using System.Collections.Generic;

namespace Teigha.DatabaseServices
{
    internal struct P2
    {
        internal double X, Y;
        internal P2(double x, double y) { X = x; Y = y; }
    }

    internal static class RegionMath
    {
        /// <summary>Arc step used when arcs and circles become polygons.</summary>
        internal const double ArcStep = Math.PI / 360; // 0.5°

        /// <summary>The outline of a curve as a closed point list (the closing point is not repeated).</summary>
        internal static List<V3> Tessellate(Curve c)
        {
            var pts = new List<V3>();
            foreach (var s in c.Segments())
            {
                if (s is ArcSeg a)
                {
                    int n = Math.Max(1, (int)Math.Ceiling(Math.Abs(a.S) / ArcStep - 1e-9));
                    for (int i = 0; i < n; i++) pts.Add(a.At((double)i / n));
                }
                else
                {
                    pts.Add(s.At(0));
                }
            }
            var segs = c.Segments();
            if (segs.Count > 0) pts.Add(segs[segs.Count - 1].At(1));
            return Clean(pts);
        }

        /// <summary>Drops repeated points and the closing repeat of the first point.</summary>
        internal static List<V3> Clean(List<V3> pts)
        {
            var r = new List<V3>();
            foreach (var p in pts)
                if (r.Count == 0 || r[r.Count - 1].Dist(p) > 1e-12 * Math.Max(1, p.MaxAbs)) r.Add(p);
            while (r.Count > 1 && r[0].Dist(r[r.Count - 1]) <= 1e-12 * Math.Max(1, r[0].MaxAbs)) r.RemoveAt(r.Count - 1);
            return r;
        }

        internal static double SignedArea(List<P2> p)
        {
            double a = 0;
            for (int i = 0; i < p.Count; i++)
            {
                P2 u = p[i], v = p[(i + 1) % p.Count];
                a += u.X * v.Y - v.X * u.Y;
            }
            return a / 2;
        }

        private static double Cross(P2 o, P2 a, P2 b) { return (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X); }

        internal static List<P2> Ccw(List<P2> p)
        {
            if (SignedArea(p) >= 0) return p;
            var r = new List<P2>(p);
            r.Reverse();
            return r;
        }

        internal static bool IsConvex(List<P2> ccw)
        {
            int n = ccw.Count;
            if (n < 3) return false;
            double scale = 0;
            foreach (var q in ccw) scale = Math.Max(scale, Math.Max(Math.Abs(q.X), Math.Abs(q.Y)));
            double eps = 1e-12 * Math.Max(1, scale * scale);
            for (int i = 0; i < n; i++)
                if (Cross(ccw[i], ccw[(i + 1) % n], ccw[(i + 2) % n]) < -eps) return false;
            return true;
        }

        /// <summary>Sutherland–Hodgman: subject (any simple polygon, either orientation) clipped by a convex CCW polygon.</summary>
        internal static List<P2> ClipConvex(List<P2> subject, List<P2> clip)
        {
            var output = subject;
            for (int i = 0; i < clip.Count && output.Count > 0; i++)
            {
                P2 a = clip[i], b = clip[(i + 1) % clip.Count];
                if (a.X == b.X && a.Y == b.Y) continue;
                var input = output;
                output = new List<P2>();
                for (int j = 0; j < input.Count; j++)
                {
                    P2 cur = input[j], prev = input[(j + input.Count - 1) % input.Count];
                    double dc = Cross(a, b, cur), dp = Cross(a, b, prev);
                    bool inCur = dc >= 0, inPrev = dp >= 0;
                    if (inCur)
                    {
                        if (!inPrev) output.Add(Cut(prev, cur, dp, dc));
                        output.Add(cur);
                    }
                    else if (inPrev)
                    {
                        output.Add(Cut(prev, cur, dp, dc));
                    }
                }
            }
            return output;
        }

        private static P2 Cut(P2 p, P2 q, double dp, double dq)
        {
            double t = dp / (dp - dq);
            return new P2(p.X + t * (q.X - p.X), p.Y + t * (q.Y - p.Y));
        }

        /// <summary>Ear clipping of a simple CCW polygon into CCW triangles.</summary>
        internal static List<List<P2>> Triangulate(List<P2> ccw)
        {
            var tris = new List<List<P2>>();
            var idx = new List<int>();
            for (int i = 0; i < ccw.Count; i++) idx.Add(i);
            int guard = 0;
            while (idx.Count > 3 && guard++ < 100000)
            {
                bool cut = false;
                for (int k = 0; k < idx.Count; k++)
                {
                    P2 a = ccw[idx[(k + idx.Count - 1) % idx.Count]], b = ccw[idx[k]], c = ccw[idx[(k + 1) % idx.Count]];
                    double cr = Cross(a, b, c);
                    if (cr <= 0) continue;
                    bool inside = false;
                    for (int m = 0; m < idx.Count && !inside; m++)
                    {
                        int v = idx[m];
                        if (v == idx[(k + idx.Count - 1) % idx.Count] || v == idx[k] || v == idx[(k + 1) % idx.Count]) continue;
                        P2 p = ccw[v];
                        if (Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0) inside = true;
                    }
                    if (inside) continue;
                    tris.Add(new List<P2> { a, b, c });
                    idx.RemoveAt(k);
                    cut = true;
                    break;
                }
                if (!cut)
                {
                    // No clean ear (degenerate input): drop the flattest vertex and go on.
                    int worst = 0;
                    double best = double.MaxValue;
                    for (int k = 0; k < idx.Count; k++)
                    {
                        double cr = Math.Abs(Cross(ccw[idx[(k + idx.Count - 1) % idx.Count]], ccw[idx[k]], ccw[idx[(k + 1) % idx.Count]]));
                        if (cr < best) { best = cr; worst = k; }
                    }
                    idx.RemoveAt(worst);
                }
            }
            if (idx.Count == 3 && Cross(ccw[idx[0]], ccw[idx[1]], ccw[idx[2]]) > 0)
                tris.Add(new List<P2> { ccw[idx[0]], ccw[idx[1]], ccw[idx[2]] });
            return tris;
        }

        /// <summary>
        /// Pieces of A ∩ B, where each operand is a set of oriented loops whose winding numbers add up to the
        /// region (outer loops counter-clockwise, holes clockwise). The pieces carry the product orientation.
        /// </summary>
        internal static List<List<P2>> Intersect(List<List<P2>> a, List<List<P2>> b)
        {
            var result = new List<List<P2>>();
            foreach (var la in a)
            {
                double sa = Math.Sign(SignedArea(la));
                if (sa == 0) continue;
                var ca = Ccw(la);
                bool convexA = IsConvex(ca);
                foreach (var lb in b)
                {
                    double sb = Math.Sign(SignedArea(lb));
                    if (sb == 0) continue;
                    var cb = Ccw(lb);
                    if (!BoxesMeet(ca, cb)) continue;
                    var pieces = new List<List<P2>>();
                    if (IsConvex(cb)) pieces.Add(ClipConvex(ca, cb));
                    else if (convexA) pieces.Add(ClipConvex(cb, ca));
                    else foreach (var tri in Triangulate(cb)) pieces.Add(ClipConvex(ca, tri));
                    foreach (var p in pieces)
                    {
                        if (p.Count < 3 || Math.Abs(SignedArea(p)) < 1e-14) continue;
                        var q = Ccw(p);
                        if (sa * sb < 0) q.Reverse();
                        result.Add(q);
                    }
                }
            }
            return result;
        }

        private static bool BoxesMeet(List<P2> a, List<P2> b)
        {
            double ax0 = double.MaxValue, ay0 = double.MaxValue, ax1 = double.MinValue, ay1 = double.MinValue;
            foreach (var p in a) { ax0 = Math.Min(ax0, p.X); ay0 = Math.Min(ay0, p.Y); ax1 = Math.Max(ax1, p.X); ay1 = Math.Max(ay1, p.Y); }
            foreach (var p in b) if (p.X >= ax0 && p.X <= ax1 && p.Y >= ay0 && p.Y <= ay1) return true;
            double bx0 = double.MaxValue, by0 = double.MaxValue, bx1 = double.MinValue, by1 = double.MinValue;
            foreach (var p in b) { bx0 = Math.Min(bx0, p.X); by0 = Math.Min(by0, p.Y); bx1 = Math.Max(bx1, p.X); by1 = Math.Max(by1, p.Y); }
            return !(bx1 < ax0 || bx0 > ax1 || by1 < ay0 || by0 > ay1);
        }

        internal static List<P2> Reversed(List<P2> p)
        {
            var r = new List<P2>(p);
            r.Reverse();
            return r;
        }
    }
}
