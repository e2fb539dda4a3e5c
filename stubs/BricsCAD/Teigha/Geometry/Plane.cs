// Stand-in for the BricsCAD .NET API (Teigha.Geometry): plain in-memory replacement, BricsCAD can't be had here.
using System;
using Teigha.Runtime;

namespace Teigha.Geometry
{
    /// <summary>Base of the geometric (non-database) entities.</summary>
    public abstract partial class Entity3d : DisposableWrapper
    {
        protected Entity3d()
        {
        }
    }

    /// <summary>A flat surface with its own 2D coordinate system.</summary>
    public abstract partial class PlanarEntity : Entity3d
    {
        protected PlanarEntity()
        {
        }

        /// <summary>The unit normal.</summary>
        public abstract Vector3d Normal { get; }

        /// <summary>The origin and in-plane axes of the plane's coordinate system.</summary>
        public abstract void GetCoordSystem(out Point3d origin, out Vector3d axis1, out Vector3d axis2);

        /// <summary>The coefficients a, b, c, d of a*x + b*y + c*z + d = 0.</summary>
        public void GetCoefficients(out double a, out double b, out double c, out double d)
        {
            GetCoordSystem(out Point3d origin, out _, out _);
            Vector3d n = Normal;
            a = n.X;
            b = n.Y;
            c = n.Z;
            d = -(n.X * origin.X + n.Y * origin.Y + n.Z * origin.Z);
        }
    }

    /// <summary>
    /// An unbounded plane through a point with a normal; its in-plane X and Y axes are chosen by
    /// the arbitrary-axis algorithm, and the given point is its origin.
    /// </summary>
    public partial class Plane : PlanarEntity
    {
        private Point3d origin;
        private Vector3d normal;

        /// <summary>The world XY plane.</summary>
        public Plane()
            : this(Point3d.Origin, Vector3d.ZAxis)
        {
        }

        public Plane(Point3d origin, Vector3d normal)
        {
            if (normal.IsZeroLength()) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
            this.origin = origin;
            this.normal = normal.GetNormal();
        }

        /// <summary>The plane through the three points.</summary>
        public Plane(Point3d point1, Point3d point2, Point3d point3)
            : this(point1, (point2 - point1).CrossProduct(point3 - point1))
        {
        }

        public override Vector3d Normal => normal;

        public Point3d PointOnPlane => origin;

        public override void GetCoordSystem(out Point3d origin, out Vector3d axis1, out Vector3d axis2)
        {
            Matrix3d.ArbitraryAxes(normal, out axis1, out axis2, out _);
            origin = this.origin;
        }

        /// <summary>Signed distance of the point from the plane (positive on the normal's side).</summary>
        public double SignedDistanceTo(Point3d point) => (point - origin).DotProduct(normal);

        public double DistanceTo(Point3d point) => Math.Abs(SignedDistanceTo(point));

        public override string ToString() => "Plane(" + origin + "," + normal + ")";
    }
}
