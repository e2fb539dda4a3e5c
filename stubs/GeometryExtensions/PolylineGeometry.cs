// Replacement for the outside GeometryExtensions library (global namespace): written from its
// callers in the plug-in, with only the members they call. The library itself can't be had here.
using System;
using System.Collections.Generic;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace GeometryExtensions
{
    /// <summary>One polyline vertex: point (in the polyline's plane), bulge and widths.</summary>
    internal struct PolylineVertex
    {
        internal Point2d Point;
        internal double Bulge;
        internal double StartWidth;
        internal double EndWidth;

        internal PolylineVertex(Point2d point, double bulge, double startWidth, double endWidth)
        {
            Point = point;
            Bulge = bulge;
            StartWidth = startWidth;
            EndWidth = endWidth;
        }
    }

    /// <summary>Reading a polyline's vertices and finding where a point lies on it.</summary>
    internal static class PolylineGeometry
    {
        /// <summary>How far (drawing units) a point may lie from the polyline and still be on it.</summary>
        internal const double OnCurveTolerance = 1e-6;

        internal static List<PolylineVertex> Vertices(Polyline pl)
        {
            var list = new List<PolylineVertex>();
            for (int i = 0; i < pl.NumberOfVertices; i++)
                list.Add(new PolylineVertex(pl.GetPoint2dAt(i), pl.GetBulgeAt(i), pl.GetStartWidthAt(i), pl.GetEndWidthAt(i)));
            return list;
        }

        internal static int SegmentCount(Polyline pl, int vertexCount) =>
            vertexCount < 2 ? 0 : (pl.Closed ? vertexCount : vertexCount - 1);

        internal static BulgeSegment Segment(List<PolylineVertex> v, int index) =>
            new BulgeSegment(v[index].Point, v[(index + 1) % v.Count].Point, v[index].Bulge);

        /// <summary>
        /// The segment and the fraction along it (by length) of the polyline point nearest to
        /// <paramref name="pt"/>; false when the polyline has no segment or the point lies farther
        /// than <see cref="OnCurveTolerance"/> from it. A point on a vertex is placed at the start
        /// of the segment that leaves that vertex (the end of the last segment for an open
        /// polyline's end vertex).
        /// </summary>
        internal static bool Locate(Polyline pl, List<PolylineVertex> v, Point3d pt, out int segment, out double t)
        {
            segment = -1;
            t = 0.0;
            int count = SegmentCount(pl, v.Count);
            if (count == 0) return false;

            // Into the polyline's own plane (object coordinates): X, Y in plane, Z the elevation.
            Point3d local = pt.TransformBy(Matrix3d.WorldToPlane(pl.Normal));
            var p = new Point2d(local.X, local.Y);
            double dz = local.Z - pl.Elevation;

            double best = double.MaxValue;
            for (int i = 0; i < count; i++)
            {
                BulgeSegment s = Segment(v, i);
                double ti = s.ClosestT(p);
                double d = s.PointAt(ti).GetDistanceTo(p);
                if (d < best)
                {
                    best = d;
                    segment = i;
                    t = ti;
                }
            }
            if (Math.Sqrt(best * best + dz * dz) > OnCurveTolerance) return false;

            // Snap to the segment's ends.
            BulgeSegment found = Segment(v, segment);
            if (found.PointAt(t).GetDistanceTo(found.Start) <= OnCurveTolerance) t = 0.0;
            else if (found.PointAt(t).GetDistanceTo(found.End) <= OnCurveTolerance) t = 1.0;
            if (t == 1.0 && (segment + 1 < count))
            {
                segment++;
                t = 0.0;
            }
            else if (t == 1.0 && pl.Closed)
            {
                segment = 0;
                t = 0.0;
            }
            return true;
        }
    }
}
