// Replacement for the outside GeometryExtensions library (global namespace): written from its
// callers in the plug-in, with only the members they call. The library itself can't be had here.
using System;
using System.Collections.Generic;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace GeometryExtensions
{
    /// <summary>One segment of a polyline: a line or an arc (bulge), with its widths, in the polyline's plane.</summary>
    public interface IPolylineSegment
    {
        Point2d StartPoint { get; }
        Point2d EndPoint { get; }

        /// <summary>Tan of a quarter of the arc's included angle; 0 for a line, positive counterclockwise.</summary>
        double Bulge { get; }

        double StartWidth { get; }
        double EndWidth { get; }

        /// <summary>The same segment run the other way.</summary>
        IPolylineSegment Reversed();
    }

    /// <summary>A line or arc segment read from a polyline.</summary>
    internal sealed class PolylineSegment : IPolylineSegment
    {
        internal PolylineSegment(Point2d startPoint, Point2d endPoint, double bulge, double startWidth, double endWidth)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
            Bulge = bulge;
            StartWidth = startWidth;
            EndWidth = endWidth;
        }

        public Point2d StartPoint { get; }
        public Point2d EndPoint { get; }
        public double Bulge { get; }
        public double StartWidth { get; }
        public double EndWidth { get; }

        public IPolylineSegment Reversed() => new PolylineSegment(EndPoint, StartPoint, -Bulge, EndWidth, StartWidth);
    }

    /// <summary>The segments of one or more polylines, which can be joined into chains and made into polylines.</summary>
    public class PolylineSegmentCollection : List<IPolylineSegment>
    {
        public PolylineSegmentCollection()
        {
        }

        /// <summary>The segments of the polyline in order (with the closing segment of a closed one).</summary>
        public PolylineSegmentCollection(Polyline pline)
        {
            if (pline == null) throw new ArgumentNullException(nameof(pline));
            List<PolylineVertex> v = PolylineGeometry.Vertices(pline);
            int count = PolylineGeometry.SegmentCount(pline, v.Count);
            for (int i = 0; i < count; i++)
            {
                PolylineVertex a = v[i], b = v[(i + 1) % v.Count];
                Add(new PolylineSegment(a.Point, b.Point, a.Bulge, a.StartWidth, a.EndWidth));
            }
        }

        private PolylineSegmentCollection(IEnumerable<IPolylineSegment> segments)
            : base(segments)
        {
        }

        /// <summary>
        /// Joins the segments into chains of segments that meet end to start (a segment is turned
        /// round where needed). Each chain starts from the first segment not yet used and grows at
        /// its end and its start until no segment meets it or it closes on itself. One chain comes
        /// back when all the segments connect.
        /// </summary>
        public List<PolylineSegmentCollection> Join()
        {
            var result = new List<PolylineSegmentCollection>();
            var remaining = new List<IPolylineSegment>(this);
            while (remaining.Count > 0)
            {
                var chain = new LinkedList<IPolylineSegment>();
                chain.AddLast(remaining[0]);
                remaining.RemoveAt(0);
                bool grew = true;
                while (grew && !IsClosedChain(chain))
                {
                    grew = false;
                    Point2d start = chain.First.Value.StartPoint;
                    Point2d end = chain.Last.Value.EndPoint;
                    for (int i = 0; i < remaining.Count; i++)
                    {
                        IPolylineSegment s = remaining[i];
                        if (s.StartPoint.IsEqualTo(end)) chain.AddLast(s);
                        else if (s.EndPoint.IsEqualTo(end)) chain.AddLast(s.Reversed());
                        else if (s.EndPoint.IsEqualTo(start)) chain.AddFirst(s);
                        else if (s.StartPoint.IsEqualTo(start)) chain.AddFirst(s.Reversed());
                        else continue;
                        remaining.RemoveAt(i);
                        grew = true;
                        break;
                    }
                }
                result.Add(new PolylineSegmentCollection(chain));
            }
            return result;
        }

        /// <summary>
        /// A new polyline (not in a database, default properties) through the segments in order,
        /// with their bulges and widths; closed when the last segment ends where the first starts.
        /// </summary>
        public Polyline ToPolyline()
        {
            var pl = new Polyline();
            for (int i = 0; i < Count; i++)
                pl.AddVertexAt(i, this[i].StartPoint, this[i].Bulge, this[i].StartWidth, this[i].EndWidth);
            if (Count == 0) return pl;
            IPolylineSegment last = this[Count - 1];
            if (Count > 1 && last.EndPoint.IsEqualTo(this[0].StartPoint))
                pl.Closed = true;
            else
                pl.AddVertexAt(Count, last.EndPoint, 0.0, last.EndWidth, last.EndWidth);
            return pl;
        }

        private static bool IsClosedChain(LinkedList<IPolylineSegment> chain) =>
            chain.Count > 1 && chain.Last.Value.EndPoint.IsEqualTo(chain.First.Value.StartPoint);
    }
}
