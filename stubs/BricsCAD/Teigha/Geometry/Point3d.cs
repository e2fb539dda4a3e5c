// Stand-in for the BricsCAD .NET API (Teigha.Geometry): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Globalization;

namespace Teigha.Geometry
{
    /// <summary>A point in space.</summary>
    /// <remarks>Convert2D() and Polar(...) are not members here: the plug-in supplies them as extension methods.</remarks>
    public partial struct Point3d : IEquatable<Point3d>
    {
        private double x;
        private double y;
        private double z;

        public Point3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Point3d Origin => new Point3d(0.0, 0.0, 0.0);

        public double X => x;
        public double Y => y;
        public double Z => z;

        public double DistanceTo(Point3d point)
        {
            double dx = point.x - x, dy = point.y - y, dz = point.z - z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public Vector3d GetVectorTo(Point3d point) => new Vector3d(point.x - x, point.y - y, point.z - z);

        public Point3d Add(Vector3d vector) => new Point3d(x + vector.X, y + vector.Y, z + vector.Z);
        public Point3d Subtract(Vector3d vector) => new Point3d(x - vector.X, y - vector.Y, z - vector.Z);

        /// <summary>This point moved by the matrix (an affine 4x4 transform).</summary>
        public Point3d TransformBy(Matrix3d transform) => transform.TransformPoint(this);

        /// <summary>The point's coordinates in the plane's own coordinate system (origin and axes of the plane).</summary>
        public Point2d Convert2d(PlanarEntity planarEntity)
        {
            if (planarEntity == null) throw new ArgumentNullException(nameof(planarEntity));
            planarEntity.GetCoordSystem(out Point3d origin, out Vector3d xAxis, out Vector3d yAxis);
            Vector3d d = this - origin;
            // Solve d = u*xAxis + v*yAxis (+ normal part) with the 2x2 normal equations, so that
            // non-orthogonal axes work too.
            double a = xAxis.DotProduct(xAxis), b = xAxis.DotProduct(yAxis), c = yAxis.DotProduct(yAxis);
            double p = d.DotProduct(xAxis), q = d.DotProduct(yAxis);
            double det = a * c - b * b;
            if (det == 0.0) throw new Teigha.Runtime.Exception(Teigha.Runtime.ErrorStatus.InvalidInput);
            return new Point2d((p * c - q * b) / det, (q * a - p * b) / det);
        }

        public bool IsEqualTo(Point3d point) => IsEqualTo(point, Tolerance.Global);
        public bool IsEqualTo(Point3d point, Tolerance tolerance) => DistanceTo(point) <= tolerance.EqualPoint;

        public static Point3d operator +(Point3d p, Vector3d v) => p.Add(v);
        public static Point3d operator -(Point3d p, Vector3d v) => p.Subtract(v);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z);
        public static bool operator ==(Point3d a, Point3d b) => a.IsEqualTo(b);
        public static bool operator !=(Point3d a, Point3d b) => !a.IsEqualTo(b);

        public bool Equals(Point3d other) => x == other.x && y == other.y && z == other.z;
        public override bool Equals(object obj) => obj is Point3d p && Equals(p);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() * 397) ^ (z.GetHashCode() * 7919);

        /// <summary>"(x,y,z)".</summary>
        public override string ToString() => "(" + x.ToString(CultureInfo.InvariantCulture) + "," + y.ToString(CultureInfo.InvariantCulture) + "," + z.ToString(CultureInfo.InvariantCulture) + ")";
    }
}
