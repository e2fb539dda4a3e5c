// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections.Generic;
using Teigha.Geometry;
using Teigha.Runtime;

namespace Teigha.DatabaseServices
{
    /// <summary>
    /// A spline defined by fit points. It is evaluated as a smooth (C1) cubic through the fit points: Hermite
    /// spans with Catmull-Rom tangents over a chord-length parameter, so the parameter runs from 0 at the first
    /// fit point to the summed chord length at the last. Lengths and intersections use a fine sampling.
    /// </summary>
    public partial class Spline : Curve
    {
        private const int SamplesPerSpan = 32;

        private List<Point3d> fitPoints = new List<Point3d>();
        private int degree = 3;
        private double fitTolerance;
        private bool closedSpline;

        public Spline() { }

        public Spline(Point3dCollection fitPoints, int order, double fitTolerance)
        {
            if (fitPoints == null) throw Invalid();
            for (int i = 0; i < fitPoints.Count; i++) this.fitPoints.Add(fitPoints[i]);
            // The stub stores the order and fit tolerance but never uses them: it always builds a
            // cubic that passes exactly through every fit point. The real Spline honours the given
            // order, and with a nonzero fit tolerance its curve only has to pass within that
            // distance of the fit points.
            degree = order;
            this.fitTolerance = fitTolerance;
        }

        public int NumFitPoints { get { return fitPoints.Count; } }

        public Point3d GetFitPointAt(int index)
        {
            if (index < 0 || index >= fitPoints.Count) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidIndex);
            return fitPoints[index];
        }

        public void SetFitPointAt(int index, Point3d point)
        {
            AssertWriteEnabled();
            if (index < 0 || index >= fitPoints.Count) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidIndex);
            fitPoints[index] = point;
        }

        /// <summary>Inserts a fit point before index (index = NumFitPoints appends).</summary>
        public void InsertFitPointAt(int index, Point3d point)
        {
            AssertWriteEnabled();
            if (index < 0 || index > fitPoints.Count) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidIndex);
            fitPoints.Insert(index, point);
        }

        public void RemoveFitPointAt(int index)
        {
            AssertWriteEnabled();
            if (index < 0 || index >= fitPoints.Count) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidIndex);
            fitPoints.RemoveAt(index);
        }

        // ---- evaluation ----------------------------------------------------------------------------

        private List<V3> Points()
        {
            var pts = new List<V3>();
            foreach (var p in fitPoints) pts.Add(V3.Of(p));
            return pts;
        }

        /// <summary>Parameters of the fit points (cumulative chord length).</summary>
        private static double[] Knots(List<V3> pts)
        {
            var t = new double[pts.Count];
            for (int i = 1; i < pts.Count; i++) t[i] = t[i - 1] + pts[i].Dist(pts[i - 1]);
            return t;
        }

        /// <summary>Tangents dP/dt at the fit points.</summary>
        private static V3[] Tangents(List<V3> pts, double[] t)
        {
            int n = pts.Count;
            var m = new V3[n];
            for (int i = 0; i < n; i++)
            {
                if (n < 2) break;
                if (i == 0 || i == n - 1)
                {
                    int a = i == 0 ? 0 : n - 2;
                    double h = t[a + 1] - t[a];
                    V3 chord = h > 1e-300 ? (pts[a + 1] - pts[a]) * (1 / h) : new V3();
                    if (n == 2) { m[i] = chord; continue; }
                    // Natural end: the tangent that makes the end span's curvature vanish at the end.
                    int b = i == 0 ? 1 : n - 2;
                    V3 inner = ComputeInner(pts, t, b);
                    m[i] = chord * 1.5 - inner * 0.5;
                }
                else
                {
                    m[i] = ComputeInner(pts, t, i);
                }
            }
            return m;
        }

        private static V3 ComputeInner(List<V3> pts, double[] t, int i)
        {
            double h = t[i + 1] - t[i - 1];
            return h > 1e-300 ? (pts[i + 1] - pts[i - 1]) * (1 / h) : new V3();
        }

        private static V3 Hermite(List<V3> pts, double[] t, V3[] m, int i, double s, out V3 deriv)
        {
            double h = t[i + 1] - t[i];
            double s2 = s * s, s3 = s2 * s;
            double h00 = 2 * s3 - 3 * s2 + 1, h10 = s3 - 2 * s2 + s, h01 = -2 * s3 + 3 * s2, h11 = s3 - s2;
            V3 p = pts[i] * h00 + m[i] * (h10 * h) + pts[i + 1] * h01 + m[i + 1] * (h11 * h);
            if (h > 1e-300)
            {
                double d00 = 6 * s2 - 6 * s, d10 = 3 * s2 - 4 * s + 1, d01 = -6 * s2 + 6 * s, d11 = 3 * s2 - 2 * s;
                deriv = (pts[i] * d00 + m[i] * (d10 * h) + pts[i + 1] * d01 + m[i + 1] * (d11 * h)) * (1 / h);
            }
            else deriv = new V3();
            return p;
        }

        private V3 Evaluate(double param, out V3 deriv)
        {
            var pts = Points();
            deriv = new V3();
            if (pts.Count == 0) throw Invalid();
            if (pts.Count == 1) return pts[0];
            var t = Knots(pts);
            var m = Tangents(pts, t);
            int i = 0;
            while (i < pts.Count - 2 && param >= t[i + 1]) i++;
            double h = t[i + 1] - t[i];
            double s = h > 1e-300 ? (param - t[i]) / h : 0;
            s = Math.Max(0, Math.Min(1, s));
            return Hermite(pts, t, m, i, s, out deriv);
        }

        internal override List<Seg> Segments()
        {
            var segs = new List<Seg>();
            var pts = Points();
            if (pts.Count == 0) return segs;
            if (pts.Count == 1) { segs.Add(new LineSeg(pts[0], pts[0], 0, 0)); return segs; }
            var t = Knots(pts);
            var m = Tangents(pts, t);
            for (int i = 0; i < pts.Count - 1; i++)
            {
                V3 prev = pts[i];
                double prevT = t[i];
                for (int k = 1; k <= SamplesPerSpan; k++)
                {
                    double s = (double)k / SamplesPerSpan;
                    V3 q = k == SamplesPerSpan ? pts[i + 1] : Hermite(pts, t, m, i, s, out V3 d);
                    double qt = t[i] + s * (t[i + 1] - t[i]);
                    segs.Add(new LineSeg(prev, q, prevT, qt));
                    prev = q;
                    prevT = qt;
                }
            }
            return segs;
        }

        internal override bool IsClosedCore
        {
            get { return closedSpline || (fitPoints.Count > 2 && V3.Of(fitPoints[0]).Dist(V3.Of(fitPoints[fitPoints.Count - 1])) < 1e-10); }
        }

        public override double StartParam { get { return 0; } }

        public override double EndParam
        {
            get
            {
                var pts = Points();
                return pts.Count < 2 ? 0 : Knots(pts)[pts.Count - 1];
            }
        }

        public override Point3d StartPoint
        {
            get { if (fitPoints.Count == 0) throw Invalid(); return fitPoints[0]; }
            set { SetFitPointAt(0, value); }
        }

        public override Point3d EndPoint
        {
            get { if (fitPoints.Count == 0) throw Invalid(); return fitPoints[fitPoints.Count - 1]; }
            set { SetFitPointAt(fitPoints.Count - 1, value); }
        }

        public override Point3d GetPointAtParameter(double value)
        {
            var segs = Segments();
            CheckParam(segs, value);
            return Evaluate(value, out V3 d).P;
        }

        public override Vector3d GetFirstDerivative(double value)
        {
            var segs = Segments();
            CheckParam(segs, value);
            Evaluate(value, out V3 d);
            return d.V;
        }

        internal override void TransformCore(Aff a)
        {
            for (int i = 0; i < fitPoints.Count; i++) fitPoints[i] = a.Point(V3.Of(fitPoints[i])).P;
        }
    }
}
