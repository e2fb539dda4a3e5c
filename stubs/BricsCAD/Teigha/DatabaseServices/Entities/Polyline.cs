// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections.Generic;
using Teigha.Geometry;
using Teigha.Runtime;

namespace Teigha.DatabaseServices
{
    /// <summary>
    /// Lightweight polyline (LWPOLYLINE): 2D vertices in the plane given by Normal and Elevation, each with a
    /// bulge (tan of a quarter of the arc's included angle, positive counter-clockwise) and start/end widths.
    /// The parameter is the vertex index plus the fraction along the segment (by angle on arc segments).
    /// </summary>
    public partial class Polyline : Curve
    {
        internal sealed class Vertex
        {
            internal Point2d Point;
            internal double Bulge;
            internal double StartWidth;
            internal double EndWidth;
        }

        private List<Vertex> vertices = new List<Vertex>();
        private bool closed;
        private double elevation;
        private Vector3d normal = new Vector3d(0, 0, 1);

        public Polyline() { }

        private Vertex At(int index)
        {
            if (index < 0 || index >= vertices.Count) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidIndex);
            return vertices[index];
        }

        internal override List<Seg> Segments()
        {
            var segs = new List<Seg>();
            int n = vertices.Count;
            int count = n < 2 ? 0 : (closed ? n : n - 1);
            V3 nrm = V3.Of(normal);
            for (int i = 0; i < count; i++)
            {
                Vertex a = vertices[i], b = vertices[(i + 1) % n];
                bool flat = Math.Abs(a.Bulge) < 1e-12 ||
                            (a.Point.X == b.Point.X && a.Point.Y == b.Point.Y);
                if (flat)
                    segs.Add(new LineSeg(Ocs.ToWcs(nrm, a.Point.X, a.Point.Y, elevation), Ocs.ToWcs(nrm, b.Point.X, b.Point.Y, elevation), i, i + 1));
                else
                    segs.Add(ArcSeg.FromBulge(nrm, elevation, a.Point.X, a.Point.Y, b.Point.X, b.Point.Y, a.Bulge, i, i + 1));
            }
            if (n == 1)
            {
                V3 p = Ocs.ToWcs(nrm, vertices[0].Point.X, vertices[0].Point.Y, elevation);
                segs.Add(new LineSeg(p, p, 0, 0));
            }
            return segs;
        }

        internal override bool IsClosedCore { get { return closed; } }

        internal override V3 PlaneNormal(List<Seg> segs) { return V3.Of(normal).Unit; }

        /// <summary>Whether a segment joins the last vertex back to the first.</summary>
        public new bool Closed
        {
            get { return closed; }
            set { AssertWriteEnabled(); closed = value; }
        }

        public int NumberOfVertices { get { return vertices.Count; } }

        public double Elevation
        {
            get { return elevation; }
            set { AssertWriteEnabled(); elevation = value; }
        }

        public Vector3d Normal
        {
            get { return normal; }
            set
            {
                AssertWriteEnabled();
                if (V3.Of(value).Length < 1e-300) throw Invalid();
                normal = V3.Of(value).Unit.V;
            }
        }

        /// <summary>The common width of all segments (0 when the widths differ).</summary>
        public double ConstantWidth
        {
            get
            {
                if (vertices.Count == 0) return 0;
                double w = vertices[0].StartWidth;
                foreach (var v in vertices)
                    if (v.StartWidth != w || v.EndWidth != w) return 0;
                return w;
            }
            set
            {
                AssertWriteEnabled();
                if (value < 0) throw Invalid();
                foreach (var v in vertices) { v.StartWidth = value; v.EndWidth = value; }
            }
        }

        public double Length
        {
            get
            {
                double d = 0;
                foreach (var s in Segments()) d += s.Length;
                return d;
            }
        }

        public override double StartParam { get { return 0; } }

        public override double EndParam
        {
            get
            {
                int n = vertices.Count;
                return n < 2 ? 0 : (closed ? n : n - 1);
            }
        }

        public override Point3d StartPoint
        {
            get { if (vertices.Count == 0) throw Invalid(); return GetPoint3dAt(0); }
            set { throw new Teigha.Runtime.Exception(ErrorStatus.NotApplicable); }
        }

        public override Point3d EndPoint
        {
            get
            {
                if (vertices.Count == 0) throw Invalid();
                return closed ? GetPoint3dAt(0) : GetPoint3dAt(vertices.Count - 1);
            }
            set { throw new Teigha.Runtime.Exception(ErrorStatus.NotApplicable); }
        }

        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            AssertWriteEnabled();
            if (index < 0 || index > vertices.Count) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidIndex);
            vertices.Insert(index, new Vertex { Point = pt, Bulge = bulge, StartWidth = startWidth, EndWidth = endWidth });
        }

        public void RemoveVertexAt(int index)
        {
            AssertWriteEnabled();
            At(index);
            vertices.RemoveAt(index);
        }

        /// <summary>
        /// reuse: keep the first numVerts vertices and drop the rest; otherwise drop every vertex.
        /// </summary>
        public void Reset(bool reuse, int numVerts)
        {
            AssertWriteEnabled();
            if (reuse)
            {
                if (numVerts < 0) throw Invalid();
                if (numVerts < vertices.Count) vertices.RemoveRange(numVerts, vertices.Count - numVerts);
            }
            else
            {
                vertices.Clear();
            }
        }

        public Point2d GetPoint2dAt(int index) { return At(index).Point; }

        public Point3d GetPoint3dAt(int index)
        {
            var p = At(index).Point;
            return Ocs.ToWcs(V3.Of(normal), p.X, p.Y, elevation).P;
        }

        public void SetPointAt(int index, Point2d pt)
        {
            AssertWriteEnabled();
            At(index).Point = pt;
        }

        public double GetBulgeAt(int index) { return At(index).Bulge; }

        public void SetBulgeAt(int index, double bulge)
        {
            AssertWriteEnabled();
            At(index).Bulge = bulge;
        }

        public double GetStartWidthAt(int index) { return At(index).StartWidth; }

        public double GetEndWidthAt(int index) { return At(index).EndWidth; }

        public override Plane GetPlane()
        {
            return new Plane(Ocs.ToWcs(V3.Of(normal), 0, 0, elevation).P, normal);
        }

        internal override void TransformCore(Aff a)
        {
            V3 n = V3.Of(normal);
            double scale = a.PlanarScale(n);
            V3 nn = a.Vector(n).Unit;
            if (nn.Length == 0) nn = n;
            bool mirror = a.Det < 0;
            var world = new List<V3>();
            foreach (var v in vertices) world.Add(a.Point(Ocs.ToWcs(n, v.Point.X, v.Point.Y, elevation)));
            for (int i = 0; i < vertices.Count; i++)
            {
                V3 o = Ocs.ToOcs(nn, world[i]);
                vertices[i].Point = new Point2d(o.X, o.Y);
                if (mirror) vertices[i].Bulge = -vertices[i].Bulge;
                vertices[i].StartWidth *= scale;
                vertices[i].EndWidth *= scale;
            }
            elevation = world.Count > 0 ? Ocs.ToOcs(nn, world[0]).Z : Ocs.ToOcs(nn, a.Point(Ocs.ToWcs(n, 0, 0, elevation))).Z;
            normal = nn.V;
        }
    }
}
