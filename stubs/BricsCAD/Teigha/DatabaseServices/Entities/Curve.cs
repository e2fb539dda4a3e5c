// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections.Generic;
using Teigha.Geometry;
using Teigha.Runtime;

namespace Teigha.DatabaseServices
{
    /// <summary>
    /// Base of the curves. Each curve describes itself as pieces (straight segments and circular arcs) carrying
    /// its own parameter range; the queries here work on those pieces.
    /// </summary>
    public abstract partial class Curve : Entity
    {
        protected Curve() { }

        /// <summary>The curve as pieces in world coordinates, in order, with their parameter ranges.</summary>
        internal abstract List<Seg> Segments();

        /// <summary>Whether the curve is closed (start = end, or a closed polyline / circle).</summary>
        internal virtual bool IsClosedCore { get { var s = Segments(); return s.Count > 0 && StartPointCore.Dist(EndPointCore) < Tol; } }

        /// <summary>Whether the curve may run on at its start/end when extended (lines both ways, arcs around).</summary>
        internal virtual bool Extendable { get { return true; } }

        internal override List<Seg> OutlineSegments() { return Segments(); }
        internal override bool OutlineClosed { get { return IsClosedCore || !Extendable; } }

        internal override void AddExtents(ref Box box, Aff xf)
        {
            foreach (var s in Segments()) s.Transformed(xf).AddExtents(ref box);
        }

        /// <summary>Point tolerance scaled to the curve's size.</summary>
        internal double Tol
        {
            get
            {
                double m = 1;
                foreach (var s in Segments()) { m = Math.Max(m, s.At(0).MaxAbs); m = Math.Max(m, s.At(1).MaxAbs); }
                return 1e-8 * m;
            }
        }

        internal static Teigha.Runtime.Exception Invalid() { return new Teigha.Runtime.Exception(ErrorStatus.InvalidInput); }

        private V3 StartPointCore { get { var s = Segments(); return s.Count == 0 ? new V3() : s[0].At(0); } }
        private V3 EndPointCore { get { var s = Segments(); return s.Count == 0 ? new V3() : s[s.Count - 1].At(1); } }

        public virtual Point3d StartPoint
        {
            get { var s = Segments(); if (s.Count == 0) throw Invalid(); return s[0].At(0).P; }
            set { throw new Teigha.Runtime.Exception(ErrorStatus.NotApplicable); }
        }

        public virtual Point3d EndPoint
        {
            get { var s = Segments(); if (s.Count == 0) throw Invalid(); return s[s.Count - 1].At(1).P; }
            set { throw new Teigha.Runtime.Exception(ErrorStatus.NotApplicable); }
        }

        public virtual double StartParam { get { var s = Segments(); return s.Count == 0 ? 0 : s[0].P0; } }

        public virtual double EndParam { get { var s = Segments(); return s.Count == 0 ? 0 : s[s.Count - 1].P1; } }

        public virtual bool Closed { get { return IsClosedCore; } }

        /// <summary>Area enclosed by the curve, taken as closed (arc pieces add their circular segments).</summary>
        public virtual double Area
        {
            get
            {
                var segs = Segments();
                if (segs.Count == 0) return 0;
                V3 n = PlaneNormal(segs);
                Ocs.Axes(n, out V3 ux, out V3 uy);
                double area = 0;
                var pts = new List<V3>();
                foreach (var s in segs)
                {
                    pts.Add(s.At(0));
                    if (s is ArcSeg a)
                    {
                        double sweep = a.S * Math.Sign(a.Normal.Dot(n) == 0 ? 1 : a.Normal.Dot(n));
                        area += 0.5 * a.R * a.R * (sweep - Math.Sin(sweep));
                    }
                }
                pts.Add(segs[segs.Count - 1].At(1));
                for (int i = 0; i < pts.Count; i++)
                {
                    V3 p = pts[i], q = pts[(i + 1) % pts.Count];
                    area += 0.5 * (p.Dot(ux) * q.Dot(uy) - q.Dot(ux) * p.Dot(uy));
                }
                return Math.Abs(area);
            }
        }

        /// <summary>The plane normal used for areas (the curve's own normal where it has one).</summary>
        internal virtual V3 PlaneNormal(List<Seg> segs)
        {
            foreach (var s in segs) if (s is ArcSeg a) return a.Normal.Z < 0 ? -a.Normal : a.Normal;
            // Newell's method over the piece ends.
            V3 n = new V3();
            var pts = new List<V3>();
            foreach (var s in segs) pts.Add(s.At(0));
            pts.Add(segs[segs.Count - 1].At(1));
            for (int i = 0; i < pts.Count; i++)
            {
                V3 p = pts[i], q = pts[(i + 1) % pts.Count];
                n = n + new V3((p.Y - q.Y) * (p.Z + q.Z), (p.Z - q.Z) * (p.X + q.X), (p.X - q.X) * (p.Y + q.Y));
            }
            if (n.Length < 1e-300) return new V3(0, 0, 1);
            n = n.Unit;
            return n.Z < 0 ? -n : n;
        }

        // ---- parameters ----------------------------------------------------------------------------

        /// <summary>Index of the piece holding the parameter (a vertex parameter belongs to the piece it starts).</summary>
        internal static int SegIndexAtParam(List<Seg> segs, double param)
        {
            for (int i = 0; i < segs.Count; i++)
                if (param < segs[i].P1) return i;
            return segs.Count - 1;
        }

        internal void CheckParam(List<Seg> segs, double param)
        {
            if (segs.Count == 0 || double.IsNaN(param)) throw Invalid();
            double lo = segs[0].P0, hi = segs[segs.Count - 1].P1;
            double eps = 1e-9 * Math.Max(1, Math.Abs(hi - lo));
            if (param < lo - eps || param > hi + eps) throw Invalid();
        }

        internal static double TOfParam(Seg s, double param)
        {
            double span = s.P1 - s.P0;
            if (Math.Abs(span) < 1e-300) return 0;
            double t = (param - s.P0) / span;
            return Math.Max(0, Math.Min(1, t));
        }

        public virtual Point3d GetPointAtParameter(double value)
        {
            var segs = Segments();
            CheckParam(segs, value);
            var s = segs[SegIndexAtParam(segs, value)];
            return s.At(TOfParam(s, value)).P;
        }

        /// <summary>Closest piece and position to p (no extension).</summary>
        internal bool Closest(List<Seg> segs, V3 p, bool extend, out int index, out double t, out V3 point)
        {
            index = -1; t = 0; point = new V3();
            double best = double.MaxValue;
            bool closed = IsClosedCore || !Extendable;
            for (int i = 0; i < segs.Count; i++)
            {
                bool before = extend && !closed && i == 0;
                bool after = extend && !closed && i == segs.Count - 1;
                double ti = segs[i].ClosestT(p, before, after);
                V3 q = segs[i].At(ti);
                double d = q.Dist(p);
                if (d < best - 1e-15) { best = d; index = i; t = ti; point = q; }
            }
            return index >= 0;
        }

        public virtual double GetParameterAtPoint(Point3d point)
        {
            var segs = Segments();
            V3 p = V3.Of(point);
            if (!Closest(segs, p, false, out int i, out double t, out V3 q)) throw Invalid();
            if (q.Dist(p) > Math.Max(Tol * 10, 1e-6)) throw Invalid();
            return segs[i].ParamAt(t);
        }

        public virtual double GetDistanceAtParameter(double value)
        {
            var segs = Segments();
            CheckParam(segs, value);
            int k = SegIndexAtParam(segs, value);
            double d = 0;
            for (int i = 0; i < k; i++) d += segs[i].Length;
            return d + TOfParam(segs[k], value) * segs[k].Length;
        }

        public virtual double GetParameterAtDistance(double dist)
        {
            var segs = Segments();
            if (segs.Count == 0 || double.IsNaN(dist)) throw Invalid();
            double total = 0;
            foreach (var s in segs) total += s.Length;
            double eps = 1e-9 * Math.Max(1, total);
            if (dist < -eps || dist > total + eps) throw Invalid();
            double acc = 0;
            for (int i = 0; i < segs.Count; i++)
            {
                double len = segs[i].Length;
                if (dist <= acc + len || i == segs.Count - 1)
                {
                    double t = len > 0 ? (dist - acc) / len : 0;
                    t = Math.Max(0, Math.Min(1, t));
                    return segs[i].ParamAt(t);
                }
                acc += len;
            }
            return segs[segs.Count - 1].P1;
        }

        public virtual Point3d GetPointAtDist(double value)
        {
            return GetPointAtParameter(GetParameterAtDistance(value));
        }

        public virtual double GetDistAtPoint(Point3d point)
        {
            return GetDistanceAtParameter(GetParameterAtPoint(point));
        }

        /// <summary>The point of the curve nearest to givenPoint; with extend, open ends run on (lines straight, arcs around).</summary>
        public virtual Point3d GetClosestPointTo(Point3d givenPoint, bool extend)
        {
            var segs = Segments();
            if (!Closest(segs, V3.Of(givenPoint), extend, out int i, out double t, out V3 q)) throw Invalid();
            return q.P;
        }

        /// <summary>dPoint/dParameter at the parameter.</summary>
        public virtual Vector3d GetFirstDerivative(double value)
        {
            var segs = Segments();
            CheckParam(segs, value);
            int k = SegIndexAtParam(segs, value);
            return DerivativeOf(segs, k, TOfParam(segs[k], value)).V;
        }

        internal static V3 DerivativeOf(List<Seg> segs, int k, double t)
        {
            var s = segs[k];
            double span = s.P1 - s.P0;
            V3 d = s.Deriv(t) * (Math.Abs(span) < 1e-300 ? 1 : 1 / span);
            if (d.Length > 1e-300) return d;
            // A piece of no length: use the direction of the nearest piece that has one.
            for (int j = k + 1; j < segs.Count; j++) if (segs[j].Length > 0) return segs[j].Deriv(0) * (1 / (segs[j].P1 - segs[j].P0));
            for (int j = k - 1; j >= 0; j--) if (segs[j].Length > 0) return segs[j].Deriv(1) * (1 / (segs[j].P1 - segs[j].P0));
            return d;
        }

        /// <summary>dPoint/dParameter at the point of the curve nearest to point.</summary>
        public virtual Vector3d GetFirstDerivative(Point3d point)
        {
            var segs = Segments();
            if (!Closest(segs, V3.Of(point), false, out int k, out double t, out V3 q)) throw Invalid();
            if (q.Dist(V3.Of(point)) > Math.Max(Tol * 1e4, 1e-4)) throw Invalid();
            return DerivativeOf(segs, k, t).V;
        }
    }
}
