// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections.Generic;
using Teigha.Geometry;

namespace Teigha.DatabaseServices
{
    /// <summary>A straight line; its parameter runs from 0 at the start to the length at the end.</summary>
    public partial class Line : Curve
    {
        private Point3d startPoint;
        private Point3d endPoint;
        private Vector3d normal = new Vector3d(0, 0, 1);

        public Line() { }

        public Line(Point3d pointer1, Point3d pointer2)
        {
            startPoint = pointer1;
            endPoint = pointer2;
        }

        internal override List<Seg> Segments()
        {
            V3 a = V3.Of(startPoint), b = V3.Of(endPoint);
            return new List<Seg> { new LineSeg(a, b, 0, a.Dist(b)) };
        }

        internal override bool IsClosedCore { get { return false; } }

        public override Point3d StartPoint
        {
            get { return startPoint; }
            set { AssertWriteEnabled(); startPoint = value; }
        }

        public override Point3d EndPoint
        {
            get { return endPoint; }
            set { AssertWriteEnabled(); endPoint = value; }
        }

        /// <summary>Angle of the line from the X axis, in [0, 2π).</summary>
        public double Angle
        {
            get
            {
                double a = Math.Atan2(endPoint.Y - startPoint.Y, endPoint.X - startPoint.X);
                return a < 0 ? a + 2 * Math.PI : a;
            }
        }

        /// <summary>The line's derivative is its unit direction (parameter = distance).</summary>
        public override Vector3d GetFirstDerivative(double value)
        {
            var segs = Segments();
            CheckParam(segs, value);
            return (V3.Of(endPoint) - V3.Of(startPoint)).Unit.V;
        }

        public override Vector3d GetFirstDerivative(Point3d point)
        {
            GetParameterAtPoint(point);
            return (V3.Of(endPoint) - V3.Of(startPoint)).Unit.V;
        }

        public override Plane GetPlane()
        {
            return new Plane(startPoint, normal);
        }

        internal override void TransformCore(Aff a)
        {
            startPoint = a.Point(V3.Of(startPoint)).P;
            endPoint = a.Point(V3.Of(endPoint)).P;
            normal = a.Vector(V3.Of(normal)).Unit.V;
        }
    }
}
