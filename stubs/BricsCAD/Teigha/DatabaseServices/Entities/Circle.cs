// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections.Generic;
using Teigha.Geometry;

namespace Teigha.DatabaseServices
{
    /// <summary>A full circle; its parameter is the angle (0..2π) in the circle's own coordinate system.</summary>
    public partial class Circle : Curve
    {
        private Point3d center;
        private Vector3d normal = new Vector3d(0, 0, 1);
        private double radius;

        public Circle() { }

        public Circle(Point3d center, Vector3d normal, double radius)
        {
            this.center = center;
            this.normal = normal;
            this.radius = radius;
        }

        internal override List<Seg> Segments()
        {
            V3 n = V3.Of(normal);
            Ocs.Axes(n, out V3 ux, out V3 uy);
            return new List<Seg> { new ArcSeg(V3.Of(center), ux, uy, radius, 0, 2 * Math.PI, 0, 2 * Math.PI) };
        }

        internal override bool IsClosedCore { get { return true; } }

        public Point3d Center
        {
            get { return center; }
            set { AssertWriteEnabled(); center = value; }
        }

        public Vector3d Normal
        {
            get { return normal; }
            set { AssertWriteEnabled(); normal = value; }
        }

        public double Radius
        {
            get { return radius; }
            set
            {
                AssertWriteEnabled();
                if (value < 0 || double.IsNaN(value)) throw Invalid();
                radius = value;
            }
        }

        public override double Area { get { return Math.PI * radius * radius; } }

        public override Plane GetPlane() { return new Plane(center, normal); }

        internal override void TransformCore(Aff a)
        {
            V3 n = V3.Of(normal);
            radius *= a.PlanarScale(n);
            center = a.Point(V3.Of(center)).P;
            V3 nn = a.Vector(n);
            normal = nn.Unit.V;
        }
    }
}
