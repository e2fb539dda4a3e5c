// Stand-in for the BricsCAD .NET API (Bricscad.EditorInput): the geometry behind picking, windows, fences and
// polygons, computed with the entity API (stand-in internal). BricsCAD can't be had here.
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Bricscad.EditorInput
{
    internal enum SelectionMode { Window, Crossing, Fence, WindowPolygon, CrossingPolygon }

    /// <summary>
    /// Selection here is worked out on WCS X and Y only, whereas BricsCAD selects in the projection
    /// of the current view, so under a rotated, twisted or 3D view this stub can select other
    /// entities than BricsCAD would.
    /// </summary>
    internal static class SelectionEngine
    {
        /// <summary>Entities of the block table record <paramref name="spaceId"/>, not erased.</summary>
        internal static IEnumerable<Entity> SpaceEntities(Transaction tr, ObjectId spaceId)
        {
            var space = (BlockTableRecord)tr.GetObject(spaceId, OpenMode.ForRead);
            var list = new List<Entity>();
            foreach (ObjectId id in space)
            {
                if (id.IsNull || id.IsErased) continue;
                if (tr.GetObject(id, OpenMode.ForRead) is Entity e && !e.IsErased)
                    list.Add(e);
            }
            return list;
        }

        /// <summary>Entities of every layout (model and paper space), not erased.</summary>
        internal static IEnumerable<Entity> AllLayoutEntities(Transaction tr, Database db)
        {
            var table = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            var list = new List<Entity>();
            foreach (ObjectId btrId in table)
            {
                var btr = tr.GetObject(btrId, OpenMode.ForRead) as BlockTableRecord;
                if (btr == null || !btr.IsLayout) continue;
                list.AddRange(SpaceEntities(tr, btrId));
            }
            return list;
        }

        internal static bool TryExtents(Entity e, out Extents3d ext)
        {
            try
            {
                ext = e.GeometricExtents;
                return true;
            }
            catch (System.Exception)
            {
                ext = default(Extents3d);
                return false;
            }
        }

        /// <summary>Distance from <paramref name="p"/> (plan) to the entity: to the curve, or to the extents box for other entities.</summary>
        internal static double DistanceTo(Entity e, Point3d p)
        {
            if (e is Curve c)
            {
                try
                {
                    var q = c.GetClosestPointTo(p, false);
                    return Dist2d(p, q);
                }
                catch (System.Exception) { }
            }
            // Entities other than curves are measured to their extents box, so a pick in an empty
            // part of that box hits them in this stub, while BricsCAD tests the entity's own
            // geometry.
            if (!TryExtents(e, out var ext)) return double.MaxValue;
            var dx = Math.Max(0, Math.Max(ext.MinPoint.X - p.X, p.X - ext.MaxPoint.X));
            var dy = Math.Max(0, Math.Max(ext.MinPoint.Y - p.Y, p.Y - ext.MaxPoint.Y));
            return Math.Sqrt(dx * dx + dy * dy);
        }

        private static double Dist2d(Point3d a, Point3d b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

        /// <summary>The nearest entity within <paramref name="tolerance"/> of <paramref name="p"/>; the last drawn wins ties.</summary>
        internal static Entity Pick(IEnumerable<Entity> entities, Point3d p, double tolerance)
        {
            Entity best = null;
            var bestDistance = double.MaxValue;
            foreach (var e in entities)
            {
                var d = DistanceTo(e, p);
                if (d <= tolerance && d <= bestDistance + 1e-12)
                {
                    best = e;
                    bestDistance = Math.Min(d, bestDistance);
                }
            }
            return best;
        }

        /// <summary>Whether the entity is selected by a window/crossing/fence/polygon through <paramref name="pts"/> (WCS, plan).</summary>
        internal static bool Selects(Entity e, SelectionMode mode, IList<Point3d> pts)
        {
            if (mode == SelectionMode.Window || mode == SelectionMode.Crossing)
            {
                var minX = Math.Min(pts[0].X, pts[1].X); var maxX = Math.Max(pts[0].X, pts[1].X);
                var minY = Math.Min(pts[0].Y, pts[1].Y); var maxY = Math.Max(pts[0].Y, pts[1].Y);
                pts = new List<Point3d> { new Point3d(minX, minY, 0), new Point3d(maxX, minY, 0), new Point3d(maxX, maxY, 0), new Point3d(minX, maxY, 0) };
                mode = mode == SelectionMode.Window ? SelectionMode.WindowPolygon : SelectionMode.CrossingPolygon;
            }
            if (!TryExtents(e, out var ext)) return false;
            var samples = SamplePoints(e, ext);

            switch (mode)
            {
                case SelectionMode.WindowPolygon:
                    return samples.All(s => Inside(pts, s)) && !CrossesBoundary(e, ext, pts, true);
                case SelectionMode.CrossingPolygon:
                    if (samples.Any(s => Inside(pts, s))) return true;
                    // For entities other than curves, a crossing that touches the extents box but
                    // none of the geometry still selects them in this stub, unlike in BricsCAD,
                    // which tests the geometry itself.
                    if (!(e is Curve) && pts.Any(p => p.X >= ext.MinPoint.X && p.X <= ext.MaxPoint.X && p.Y >= ext.MinPoint.Y && p.Y <= ext.MaxPoint.Y)) return true;
                    return CrossesBoundary(e, ext, pts, true);
                case SelectionMode.Fence:
                    return CrossesBoundary(e, ext, pts, false);
            }
            return false;
        }

        /// <summary>Points that stand for the entity: samples along a curve, the extents corners otherwise.</summary>
        private static List<Point3d> SamplePoints(Entity e, Extents3d ext)
        {
            var list = new List<Point3d>();
            if (e is Curve c)
            {
                try
                {
                    double s = c.StartParam, t = c.EndParam;
                    const int n = 64;
                    for (int i = 0; i <= n; i++)
                        list.Add(c.GetPointAtParameter(s + (t - s) * i / n));
                    if (e is Polyline pl)
                        for (int i = 0; i < pl.NumberOfVertices; i++) list.Add(pl.GetPoint3dAt(i));
                    return list;
                }
                catch (System.Exception) { list.Clear(); }
            }
            list.Add(ext.MinPoint);
            list.Add(new Point3d(ext.MaxPoint.X, ext.MinPoint.Y, 0));
            list.Add(ext.MaxPoint);
            list.Add(new Point3d(ext.MinPoint.X, ext.MaxPoint.Y, 0));
            return list;
        }

        /// <summary>Whether the entity crosses the polyline through <paramref name="pts"/> (closed when <paramref name="closed"/>).</summary>
        private static bool CrossesBoundary(Entity e, Extents3d ext, IList<Point3d> pts, bool closed)
        {
            if (e is Curve)
            {
                using (var boundary = new Polyline())
                {
                    for (int i = 0; i < pts.Count; i++)
                        boundary.AddVertexAt(i, new Point2d(pts[i].X, pts[i].Y), 0, 0, 0);
                    boundary.Closed = closed;
                    var hits = new Point3dCollection();
                    try
                    {
                        e.IntersectWith(boundary, Intersect.OnBothOperands, hits, IntPtr.Zero, IntPtr.Zero);
                    }
                    catch (System.Exception) { return false; }
                    return hits.Count > 0;
                }
            }
            // Other entities: their extents box against the segments.
            var box = new[]
            {
                new Point3d(ext.MinPoint.X, ext.MinPoint.Y, 0), new Point3d(ext.MaxPoint.X, ext.MinPoint.Y, 0),
                new Point3d(ext.MaxPoint.X, ext.MaxPoint.Y, 0), new Point3d(ext.MinPoint.X, ext.MaxPoint.Y, 0)
            };
            var n = closed ? pts.Count : pts.Count - 1;
            for (int i = 0; i < n; i++)
            {
                var a = pts[i]; var b = pts[(i + 1) % pts.Count];
                if (a.X >= ext.MinPoint.X && a.X <= ext.MaxPoint.X && a.Y >= ext.MinPoint.Y && a.Y <= ext.MaxPoint.Y) return true;
                for (int k = 0; k < 4; k++)
                    if (SegmentsCross(a, b, box[k], box[(k + 1) % 4])) return true;
            }
            return false;
        }

        private static double Cross(Point3d o, Point3d a, Point3d b) => (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);

        private static bool SegmentsCross(Point3d p1, Point3d p2, Point3d q1, Point3d q2)
        {
            double d1 = Cross(q1, q2, p1), d2 = Cross(q1, q2, p2), d3 = Cross(p1, p2, q1), d4 = Cross(p1, p2, q2);
            if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0))) return true;
            return (d1 == 0 && OnSegment(q1, q2, p1)) || (d2 == 0 && OnSegment(q1, q2, p2)) ||
                   (d3 == 0 && OnSegment(p1, p2, q1)) || (d4 == 0 && OnSegment(p1, p2, q2));
        }

        private static bool OnSegment(Point3d a, Point3d b, Point3d p) =>
            p.X >= Math.Min(a.X, b.X) && p.X <= Math.Max(a.X, b.X) && p.Y >= Math.Min(a.Y, b.Y) && p.Y <= Math.Max(a.Y, b.Y);

        /// <summary>Point in polygon (plan), boundary counts as inside.</summary>
        internal static bool Inside(IList<Point3d> poly, Point3d p)
        {
            var inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
            {
                var a = poly[i]; var b = poly[j];
                if (OnSegment(a, b, p) && Math.Abs(Cross(a, b, p)) <= 1e-9 * Math.Max(1, a.GetVectorTo(b).Length)) return true;
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }
            return inside;
        }
    }
}
