// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections.Generic;
using Teigha.Geometry;
using Teigha.Runtime;

namespace Teigha.DatabaseServices
{
    /// <summary>
    /// A planar region kept as polygon loops (arcs and circles become polygons in 0.5° steps). Loops are
    /// oriented about Normal and their winding numbers add up to the region: outer loops counter-clockwise,
    /// holes clockwise. Boolean operations clip the loops against each other.
    /// </summary>
    public partial class Region : Entity
    {
        internal sealed class Loop
        {
            internal List<Point3d> Points = new List<Point3d>();
        }

        private List<Loop> loops = new List<Loop>();
        private Vector3d normal = new Vector3d(0, 0, 1);

        public Region() { }

        /// <summary>Enclosed area (holes taken off).</summary>
        public double Area
        {
            get
            {
                double a = 0;
                // Area is summed over the polygon loops, and arcs and circles are only inscribed
                // polygons. Regions made from them therefore come out slightly smaller than the
                // exact figure: a circle of radius 1 gives a little under π. The real Region keeps
                // true curved edges and reports the exact area.
                foreach (var l in Loops2d(out double elev)) a += RegionMath.SignedArea(l);
                return Math.Abs(a);
            }
        }

        /// <summary>
        /// One region for each closed curve in the collection (in the order given), and one for each chain of
        /// open curves that meet end to end and close. Curves enclosing no area make no region.
        /// </summary>
        public static DBObjectCollection CreateFromCurves(DBObjectCollection curveSegments)
        {
            if (curveSegments == null) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
            var result = new DBObjectCollection();
            var open = new List<List<V3>>();
            var openNormals = new List<V3>();
            foreach (var o in curveSegments)
            {
                if (!(o is Curve c)) continue;
                var segs = c.Segments();
                if (segs.Count == 0) continue;
                var pts = RegionMath.Tessellate(c);
                V3 n = c.PlaneNormal(segs);
                bool closed = c.Closed || segs[0].At(0).Dist(segs[segs.Count - 1].At(1)) <= c.Tol;
                if (closed)
                {
                    var r = FromPoints(pts, n);
                    if (r != null) result.Add(r);
                }
                else
                {
                    open.Add(OpenPoints(c));
                    openNormals.Add(n);
                }
            }
            // Chain open curves end to end.
            while (open.Count > 0)
            {
                var chain = new List<V3>(open[0]);
                V3 n = openNormals[0];
                open.RemoveAt(0);
                openNormals.RemoveAt(0);
                bool grew = true;
                while (grew && chain[0].Dist(chain[chain.Count - 1]) > 1e-8 * Math.Max(1, chain[0].MaxAbs))
                {
                    grew = false;
                    double tol = 1e-8 * Math.Max(1, chain[chain.Count - 1].MaxAbs);
                    for (int i = 0; i < open.Count; i++)
                    {
                        var p = open[i];
                        V3 end = chain[chain.Count - 1];
                        if (p[0].Dist(end) <= tol) { chain.AddRange(p.GetRange(1, p.Count - 1)); }
                        else if (p[p.Count - 1].Dist(end) <= tol) { var q = new List<V3>(p); q.Reverse(); chain.AddRange(q.GetRange(1, q.Count - 1)); }
                        else continue;
                        open.RemoveAt(i);
                        openNormals.RemoveAt(i);
                        grew = true;
                        break;
                    }
                }
                if (chain[0].Dist(chain[chain.Count - 1]) <= 1e-8 * Math.Max(1, chain[0].MaxAbs))
                {
                    var r = FromPoints(RegionMath.Clean(chain), n);
                    if (r != null) result.Add(r);
                }
            }
            return result;
        }

        /// <summary>The points of an open curve from start to end (end included).</summary>
        private static List<V3> OpenPoints(Curve c)
        {
            var pts = new List<V3>();
            foreach (var s in c.Segments())
            {
                if (s is ArcSeg a)
                {
                    int n = Math.Max(1, (int)Math.Ceiling(Math.Abs(a.S) / RegionMath.ArcStep - 1e-9));
                    for (int i = 0; i < n; i++) pts.Add(a.At((double)i / n));
                }
                else pts.Add(s.At(0));
            }
            var segs = c.Segments();
            pts.Add(segs[segs.Count - 1].At(1));
            return pts;
        }

        private static Region FromPoints(List<V3> pts, V3 n)
        {
            if (pts.Count < 3) return null;
            n = n.Unit;
            Ocs.Axes(n, out V3 ux, out V3 uy);
            var p2 = new List<P2>();
            foreach (var p in pts) p2.Add(new P2(p.Dot(ux), p.Dot(uy)));
            double area = RegionMath.SignedArea(p2);
            double scale = 0;
            foreach (var p in p2) scale = Math.Max(scale, Math.Max(Math.Abs(p.X), Math.Abs(p.Y)));
            if (Math.Abs(area) <= 1e-12 * Math.Max(1, scale * scale)) return null;
            var loop = new Loop();
            foreach (var p in pts) loop.Points.Add(p.P);
            if (area < 0) loop.Points.Reverse();
            var r = new Region();
            r.normal = n.V;
            r.loops.Add(loop);
            return r;
        }

        /// <summary>The loops in the plane's own 2D coordinates; elevation is the plane's height along Normal.</summary>
        internal List<List<P2>> Loops2d(out double elevation)
        {
            return Loops2dIn(this, out elevation);
        }

        private void SetLoops2d(List<List<P2>> loops2d, double elevation)
        {
            V3 n = V3.Of(normal).Unit;
            Ocs.Axes(n, out V3 ux, out V3 uy);
            loops = new List<Loop>();
            foreach (var l in loops2d)
            {
                if (l.Count < 3) continue;
                var loop = new Loop();
                foreach (var p in l) loop.Points.Add((ux * p.X + uy * p.Y + n * elevation).P);
                loops.Add(loop);
            }
        }

        /// <summary>Combines this region with another (in place); the other region is left empty.</summary>
        public void BooleanOperation(BooleanOperationType operation, Region otherRegion)
        {
            AssertWriteEnabled();
            if (otherRegion == null || ReferenceEquals(otherRegion, this)) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
            otherRegion.AssertWriteEnabled();
            var a = Loops2d(out double elevA);
            var b = otherRegion.Loops2dIn(this, out double elevB);
            if (loops.Count == 0) elevA = elevB;
            var common = RegionMath.Intersect(a, b);
            var result = new List<List<P2>>();
            switch (operation)
            {
                case BooleanOperationType.BoolIntersect:
                    result.AddRange(common);
                    break;
                case BooleanOperationType.BoolUnite:
                    result.AddRange(a);
                    result.AddRange(b);
                    foreach (var c in common) result.Add(RegionMath.Reversed(c));
                    break;
                case BooleanOperationType.BoolSubtract:
                    result.AddRange(a);
                    foreach (var c in common) result.Add(RegionMath.Reversed(c));
                    break;
            }
            SetLoops2d(result, elevA);
            otherRegion.loops = new List<Loop>();
        }

        /// <summary>This region's loops in the 2D coordinates of another region's plane (orientation kept).</summary>
        private List<List<P2>> Loops2dIn(Region frame, out double elevation)
        {
            V3 n = V3.Of(frame.normal).Unit;
            Ocs.Axes(n, out V3 ux, out V3 uy);
            bool flipped = V3.Of(normal).Dot(n) < 0;
            elevation = 0;
            var result = new List<List<P2>>();
            bool first = true;
            foreach (var l in loops)
            {
                var p2 = new List<P2>();
                foreach (var p in l.Points)
                {
                    V3 v = V3.Of(p);
                    if (first) { elevation = v.Dot(n); first = false; }
                    p2.Add(new P2(v.Dot(ux), v.Dot(uy)));
                }
                if (flipped) p2.Reverse();
                result.Add(p2);
            }
            return result;
        }

        /// <summary>The loops as world-coordinate point lists (for hatches).</summary>
        internal List<List<Point3d>> LoopPoints()
        {
            var r = new List<List<Point3d>>();
            foreach (var l in loops) r.Add(new List<Point3d>(l.Points));
            return r;
        }

        public override Plane GetPlane()
        {
            Point3d origin = loops.Count > 0 && loops[0].Points.Count > 0 ? loops[0].Points[0] : new Point3d(0, 0, 0);
            return new Plane(origin, normal);
        }

        internal override void AddExtents(ref Box box, Aff xf)
        {
            foreach (var l in loops) foreach (var p in l.Points) box.Add(xf.Point(V3.Of(p)));
        }

        internal override List<Seg> OutlineSegments()
        {
            var segs = new List<Seg>();
            foreach (var l in loops) LineSeg.AddLoop(segs, l.Points.ConvertAll(V3.Of));
            return segs;
        }

        internal override void TransformCore(Aff a)
        {
            foreach (var l in loops)
            {
                for (int i = 0; i < l.Points.Count; i++) l.Points[i] = a.Point(V3.Of(l.Points[i])).P;
                if (a.Det < 0) l.Points.Reverse();
            }
            V3 nn = a.Vector(V3.Of(normal)).Unit;
            if (nn.Length > 0) normal = nn.V;
        }
    }
}
