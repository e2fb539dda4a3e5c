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

        /// <summary>The origin and in-plane axes of the plane's coordinate system.</summary>
        public abstract void GetCoordSystem(out Point3d origin, out Vector3d axis1, out Vector3d axis2);
    }

    /// <summary>
    /// An unbounded plane through a point with a normal; its in-plane X and Y axes are chosen by
    /// the arbitrary-axis algorithm, and the given point is its origin.
    /// </summary>
    public partial class Plane : PlanarEntity
    {
        private Point3d origin;
        private Vector3d normal;

        public Plane(Point3d origin, Vector3d normal)
        {
            if (normal.IsZeroLength()) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
            this.origin = origin;
            this.normal = normal.GetNormal();
        }

        public override void GetCoordSystem(out Point3d origin, out Vector3d axis1, out Vector3d axis2)
        {
            Matrix3d.ArbitraryAxes(normal, out axis1, out axis2, out _);
            origin = this.origin;
        }

        public override string ToString() => "Plane(" + origin + "," + normal + ")";
    }
}
