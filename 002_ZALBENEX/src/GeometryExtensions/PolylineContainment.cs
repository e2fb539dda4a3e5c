using System;
using System.Collections.Generic;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace ZALBENEX.GeometryExtensions
{
    /// <summary>
    /// Where a point lies with respect to a closed outline.
    /// </summary>
    public enum PointContainment
    {
        Inside,
        OnBoundary,
        Outside
    }

    /// <summary>
    /// Point tests against polylines used as areas, and point lookups in point collections.
    /// </summary>
    public static class PolylineContainment
    {
        /// <summary>
        /// Number of chords an arc segment is replaced by for the inside test.
        /// </summary>
        private const int ArcSteps = 32;

        /// <summary>
        /// Tells whether the point lies inside, on or outside the area the polyline bounds, in the
        /// XY plane. An open polyline is taken as closed from its last vertex back to its first.
        /// </summary>
        public static PointContainment GetPointContainment(this Polyline pline, Point3d pt)
        {
            Point2d test = new Point2d(pt.X, pt.Y);
            List<Point2d> outline = Outline(pline);
            if (outline.Count < 3)
                return PointContainment.Outside;

            Point3d closest = pline.GetClosestPointTo(new Point3d(pt.X, pt.Y, pline.Elevation), false);
            if (new Point2d(closest.X, closest.Y).GetDistanceTo(test) <= Tolerance.Global.EqualPoint)
                return PointContainment.OnBoundary;

            // Even-odd rule: a ray from the point towards +X crosses the outline an odd number of
            // times when the point is inside.
            bool inside = false;
            for (int i = 0, j = outline.Count - 1; i < outline.Count; j = i++)
            {
                Point2d a = outline[i];
                Point2d b = outline[j];
                if ((a.Y > test.Y) != (b.Y > test.Y))
                {
                    double crossX = a.X + (test.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y);
                    if (test.X < crossX)
                        inside = !inside;
                }
            }
            return inside ? PointContainment.Inside : PointContainment.Outside;
        }

        /// <summary>
        /// True if a point of the collection equals the given point within the tolerance.
        /// </summary>
        public static bool Contains(this Point3dCollection pts, Point3d pt, Tolerance tol)
        {
            foreach (Point3d p in pts)
            {
                if (p.IsEqualTo(pt, tol))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The polyline's vertices with each arc segment replaced by chords.
        /// </summary>
        private static List<Point2d> Outline(Polyline pline)
        {
            var outline = new List<Point2d>();
            int count = pline.NumberOfVertices;
            for (int i = 0; i < count; i++)
            {
                Point2d start = pline.GetPoint2dAt(i);
                outline.Add(start);

                double bulge = pline.GetBulgeAt(i);
                bool lastVertex = i == count - 1;
                if (bulge == 0.0 || (lastVertex && !pline.Closed))
                    continue;

                Point2d end = pline.GetPoint2dAt(lastVertex ? 0 : i + 1);
                double chord = start.GetDistanceTo(end);
                if (chord == 0.0)
                    continue;

                // The bulge is tan(angle / 4); the centre lies on the chord's perpendicular at
                // chord * (1 - bulge²) / (4 * bulge) from its midpoint, to the left of the chord.
                double sweep = 4.0 * Math.Atan(bulge);
                double offset = chord * (1.0 - bulge * bulge) / (4.0 * bulge);
                double midX = (start.X + end.X) / 2.0;
                double midY = (start.Y + end.Y) / 2.0;
                double leftX = -(end.Y - start.Y) / chord;
                double leftY = (end.X - start.X) / chord;
                double centreX = midX + leftX * offset;
                double centreY = midY + leftY * offset;

                double startAngle = Math.Atan2(start.Y - centreY, start.X - centreX);
                double radius = Math.Sqrt((start.X - centreX) * (start.X - centreX) + (start.Y - centreY) * (start.Y - centreY));
                for (int step = 1; step < ArcSteps; step++)
                {
                    double angle = startAngle + sweep * step / ArcSteps;
                    outline.Add(new Point2d(centreX + radius * Math.Cos(angle), centreY + radius * Math.Sin(angle)));
                }
            }
            return outline;
        }
    }
}
