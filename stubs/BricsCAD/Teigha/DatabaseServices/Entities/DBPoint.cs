// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
using System.Collections.Generic;
using Teigha.Geometry;

namespace Teigha.DatabaseServices
{
    /// <summary>A point entity.</summary>
    public partial class DBPoint : Entity
    {
        private Point3d position;
        private Vector3d normal = new Vector3d(0, 0, 1);

        public DBPoint() { }

        public DBPoint(Point3d position) { this.position = position; }

        internal override void AddExtents(ref Box box, Aff xf) { box.Add(xf.Point(V3.Of(position))); }

        internal override List<Seg> OutlineSegments()
        {
            V3 p = V3.Of(position);
            return new List<Seg> { new LineSeg(p, p, 0, 0) };
        }

        internal override void TransformCore(Aff a)
        {
            position = a.Point(V3.Of(position)).P;
            normal = a.Vector(V3.Of(normal)).Unit.V;
        }
    }
}
