// Stand-in for the BricsCAD .NET API (Teigha.Geometry): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Globalization;

namespace Teigha.Geometry
{
    /// <summary>A point in the plane.</summary>
    public partial struct Point2d : IEquatable<Point2d>
    {
        private double x;
        private double y;

        public Point2d(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public double X => x;
        public double Y => y;

        public double GetDistanceTo(Point2d point)
        {
            double dx = point.x - x, dy = point.y - y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public Vector2d GetVectorTo(Point2d point) => new Vector2d(point.x - x, point.y - y);

        public bool IsEqualTo(Point2d point) => IsEqualTo(point, Tolerance.Global);
        public bool IsEqualTo(Point2d point, Tolerance tolerance) => GetDistanceTo(point) <= tolerance.EqualPoint;

        public bool Equals(Point2d other) => x == other.x && y == other.y;
        public override bool Equals(object obj) => obj is Point2d p && Equals(p);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() * 397);

        /// <summary>"(x,y)", the form the plug-in parses (e.g. SCREENSIZE).</summary>
        public override string ToString() => "(" + x.ToString(CultureInfo.InvariantCulture) + "," + y.ToString(CultureInfo.InvariantCulture) + ")";
    }
}
