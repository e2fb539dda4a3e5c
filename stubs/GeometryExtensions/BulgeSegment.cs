// Replacement for the outside GeometryExtensions library (global namespace): written from its
// callers in the plug-in, with only the members they call. The library itself can't be had here.
using System;
using Teigha.Geometry;

namespace GeometryExtensions
{
    /// <summary>
    /// Plane geometry of one polyline segment: a straight line, or an arc given by its bulge
    /// (tan of a quarter of the included angle; positive runs counterclockwise).
    /// </summary>
    internal struct BulgeSegment
    {
        internal readonly Point2d Start;
        internal readonly Point2d End;
        internal readonly double Bulge;

        internal BulgeSegment(Point2d start, Point2d end, double bulge)
        {
            Start = start;
            End = end;
            Bulge = bulge;
        }

        /// <summary>Bulges below this count as straight.</summary>
        private const double StraightBulge = 1e-12;

        private bool IsArc => Math.Abs(Bulge) > StraightBulge && Start.GetDistanceTo(End) > 0.0;

        /// <summary>The signed included angle of the arc (0 for a line).</summary>
        internal double IncludedAngle => IsArc ? 4.0 * Math.Atan(Bulge) : 0.0;

        private void ArcCenter(out double cx, out double cy, out double radius, out double startAngle)
        {
            double dx = End.X - Start.X, dy = End.Y - Start.Y;
            double chord = Math.Sqrt(dx * dx + dy * dy);
            // The centre lies on the chord's perpendicular bisector, to the left of the chord for
            // a counterclockwise arc under a half circle.
            double offset = chord / 2.0 * (1.0 - Bulge * Bulge) / (2.0 * Bulge);
            double nx = -dy / chord, ny = dx / chord;
            cx = (Start.X + End.X) / 2.0 + nx * offset;
            cy = (Start.Y + End.Y) / 2.0 + ny * offset;
            radius = Math.Sqrt((Start.X - cx) * (Start.X - cx) + (Start.Y - cy) * (Start.Y - cy));
            startAngle = Math.Atan2(Start.Y - cy, Start.X - cx);
        }

        /// <summary>The point at fraction t (0 start, 1 end) of the segment's length.</summary>
        internal Point2d PointAt(double t)
        {
            if (!IsArc)
                return new Point2d(Start.X + (End.X - Start.X) * t, Start.Y + (End.Y - Start.Y) * t);
            ArcCenter(out double cx, out double cy, out double r, out double a0);
            double a = a0 + IncludedAngle * t;
            return new Point2d(cx + r * Math.Cos(a), cy + r * Math.Sin(a));
        }

        /// <summary>The fraction t (0 to 1, by length) of the segment point nearest to p.</summary>
        internal double ClosestT(Point2d p)
        {
            if (!IsArc)
            {
                double dx = End.X - Start.X, dy = End.Y - Start.Y;
                double len2 = dx * dx + dy * dy;
                if (len2 == 0.0) return 0.0;
                double t = ((p.X - Start.X) * dx + (p.Y - Start.Y) * dy) / len2;
                return Math.Max(0.0, Math.Min(1.0, t));
            }
            ArcCenter(out double cx, out double cy, out double r, out double a0);
            if (Math.Abs(p.X - cx) + Math.Abs(p.Y - cy) == 0.0) return 0.0;
            double theta = IncludedAngle;
            double ap = Math.Atan2(p.Y - cy, p.X - cx);
            double delta = theta > 0.0 ? ap - a0 : a0 - ap;
            delta %= 2.0 * Math.PI;
            if (delta < 0.0) delta += 2.0 * Math.PI;
            double sweep = Math.Abs(theta);
            if (delta <= sweep) return delta / sweep;
            // Outside the arc: the nearer end.
            return p.GetDistanceTo(Start) <= p.GetDistanceTo(End) ? 0.0 : 1.0;
        }

        /// <summary>The bulges of the two parts when the segment is cut at fraction t.</summary>
        internal void SplitBulges(double t, out double firstBulge, out double secondBulge)
        {
            double theta = IncludedAngle;
            firstBulge = theta == 0.0 ? 0.0 : Math.Tan(theta * t / 4.0);
            secondBulge = theta == 0.0 ? 0.0 : Math.Tan(theta * (1.0 - t) / 4.0);
        }
    }
}
