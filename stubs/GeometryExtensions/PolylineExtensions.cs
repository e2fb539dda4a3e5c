// Replacement for the outside GeometryExtensions library (global namespace): written from its
// callers in the plug-in, with only the members they call. The library itself can't be had here.
using System;
using System.Collections.Generic;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace GeometryExtensions
{
    /// <summary>Polyline helpers the plug-in calls.</summary>
    public static class PolylineExtensions
    {
        /// <summary>
        /// Cuts the polyline at the point into two new polylines (not in a database), each a copy
        /// of the original (layer, colour, XData, ...) holding its part of the vertices; an arc cut
        /// in two keeps its curve (the bulges are split). Either part is null when it would be
        /// empty: the first when the point is the start, the second when it is the end, both when
        /// the point is not on the polyline. A closed polyline is opened at the point: the first
        /// part runs from the point round to the point again and the second is null.
        /// </summary>
        public static Polyline[] BreakAtPoint(this Polyline pl, Point3d pt)
        {
            if (pl == null) throw new ArgumentNullException(nameof(pl));
            var result = new Polyline[2];
            List<PolylineVertex> v = PolylineGeometry.Vertices(pl);
            if (!PolylineGeometry.Locate(pl, v, pt, out int segment, out double t)) return result;

            int n = v.Count;
            BulgeSegment seg = PolylineGeometry.Segment(v, segment);
            PolylineVertex from = v[segment];
            bool atVertex = t == 0.0;

            // The cut point as a vertex of the second part, and the first part's last segment.
            PolylineVertex head = from, tail = from;
            if (!atVertex)
            {
                seg.SplitBulges(t, out double b1, out double b2);
                double w = from.StartWidth + (from.EndWidth - from.StartWidth) * t;
                tail = new PolylineVertex(from.Point, b1, from.StartWidth, w);
                head = new PolylineVertex(seg.PointAt(t), b2, w, from.EndWidth);
            }

            if (pl.Closed)
            {
                // Round from the cut point back to it.
                var loop = new List<PolylineVertex> { head };
                for (int k = 1; k < n; k++) loop.Add(v[(segment + k) % n]);
                if (!atVertex) loop.Add(tail);
                PolylineVertex before = loop[loop.Count - 1];
                loop.Add(new PolylineVertex(head.Point, 0.0, before.EndWidth, before.EndWidth));
                result[0] = MakePart(pl, loop);
                return result;
            }

            if (t == 1.0)
            {
                // The point is the open polyline's end: all of it is the first part.
                result[0] = MakePart(pl, v);
                return result;
            }

            var first = new List<PolylineVertex>();
            for (int k = 0; k < segment; k++) first.Add(v[k]);
            // The new end vertex carries the width the last segment ends with.
            if (atVertex)
            {
                double w = segment > 0 ? v[segment - 1].EndWidth : from.StartWidth;
                first.Add(new PolylineVertex(from.Point, 0.0, w, w));
            }
            else
            {
                first.Add(tail);
                first.Add(new PolylineVertex(head.Point, 0.0, tail.EndWidth, tail.EndWidth));
            }

            var second = new List<PolylineVertex> { head };
            for (int k = segment + 1; k < n; k++) second.Add(v[k]);

            result[0] = first.Count >= 2 ? MakePart(pl, first) : null;
            result[1] = second.Count >= 2 ? MakePart(pl, second) : null;
            return result;
        }

        /// <summary>
        /// The index of the polyline segment the point lies on (the segment from that vertex to
        /// the next), for GetBulgeAt. A point on a vertex gives the segment leaving it (the last
        /// segment for an open polyline's end). Throws when the point is not on the polyline.
        /// </summary>
        public static int SegmentIndexAt(this Polyline pl, Point3d pt)
        {
            if (pl == null) throw new ArgumentNullException(nameof(pl));
            List<PolylineVertex> v = PolylineGeometry.Vertices(pl);
            if (!PolylineGeometry.Locate(pl, v, pt, out int segment, out _))
                throw new ArgumentException("The point is not on the polyline.", nameof(pt));
            return segment;
        }

        /// <summary>A copy of the source polyline holding the given vertices (open).</summary>
        private static Polyline MakePart(Polyline source, List<PolylineVertex> vertices)
        {
            var part = (Polyline)source.Clone();
            int old = part.NumberOfVertices;
            foreach (PolylineVertex vx in vertices)
                part.AddVertexAt(part.NumberOfVertices, vx.Point, vx.Bulge, vx.StartWidth, vx.EndWidth);
            for (int i = 0; i < old; i++)
                part.RemoveVertexAt(0);
            part.Closed = false;
            return part;
        }
    }
}
