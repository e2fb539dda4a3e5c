// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections.Generic;
using Teigha.Geometry;

namespace Teigha.DatabaseServices
{
    /// <summary>
    /// A circular arc, counter-clockwise about its normal from StartAngle to EndAngle (angles in the arc's own
    /// coordinate system). Its parameter is the angle, from StartAngle to EndAngle (made greater than the start).
    /// </summary>
    public partial class Arc : Curve
    {
        private Point3d center;
        private Vector3d normal = new Vector3d(0, 0, 1);
        private double radius;
        private double startAngle;
        private double endAngle;

        public Arc() { }

        private static double Norm(double a)
        {
            a = a % (2 * Math.PI);
            return a < 0 ? a + 2 * Math.PI : a;
        }

        private double Sweep
        {
            get
            {
                double s = endAngle - startAngle;
                while (s <= 0) s += 2 * Math.PI;
                return s;
            }
        }

        internal override List<Seg> Segments()
        {
            V3 n = V3.Of(normal);
            Ocs.Axes(n, out V3 ux, out V3 uy);
            double s = Sweep;
            return new List<Seg> { new ArcSeg(V3.Of(center), ux, uy, radius, startAngle, s, startAngle, startAngle + s) };
        }

        internal override bool IsClosedCore { get { return false; } }

        public override Plane GetPlane() { return new Plane(center, normal); }

        internal override void TransformCore(Aff a)
        {
            var seg = (ArcSeg)Segments()[0];
            V3 p0 = a.Point(seg.At(0)), p1 = a.Point(seg.At(1));
            V3 n = V3.Of(normal);
            radius *= a.PlanarScale(n);
            V3 c = a.Point(V3.Of(center));
            V3 nn = a.Vector(n);
            nn = nn.Unit;
            center = c.P;
            normal = nn.V;
            Ocs.Axes(nn, out V3 ux, out V3 uy);
            double s0 = Math.Atan2((p0 - c).Dot(uy), (p0 - c).Dot(ux));
            double s1 = Math.Atan2((p1 - c).Dot(uy), (p1 - c).Dot(ux));
            // A mirror reverses the direction: the old end becomes the new start.
            if (a.Det < 0) { double tmp = s0; s0 = s1; s1 = tmp; }
            startAngle = Norm(s0);
            endAngle = Norm(s1);
        }
    }
}
