// Replacement for the outside GeometryExtensions library (global namespace): written from its
// callers in the plug-in, with only the members they call. The library itself can't be had here.
using System;
using Teigha.Geometry;

namespace GeometryExtensions
{
    /// <summary>Point helpers the plug-in calls.</summary>
    public static class Point3dExtensions
    {
        /// <summary>The X and Y of the point (Z dropped).</summary>
        public static Point2d Convert2D(this Point3d pt)
        {
            return new Point2d(pt.X, pt.Y);
        }

        /// <summary>The point at <paramref name="distance"/> from <paramref name="org"/> in the
        /// direction <paramref name="angle"/> (radians from the X axis, counterclockwise) in the
        /// XY plane; Z is kept.</summary>
        public static Point3d Polar(this Point3d org, double angle, double distance)
        {
            return new Point3d(org.X + distance * Math.Cos(angle), org.Y + distance * Math.Sin(angle), org.Z);
        }
    }
}
