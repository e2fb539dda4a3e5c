// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices.Extents3d): plain in-memory replacement, BricsCAD can't be had here.
using System;
using Teigha.Geometry;

namespace Teigha.DatabaseServices
{
    /// <summary>
    /// An axis-aligned box given by its smallest and largest corner. A default (<c>new Extents3d()</c>)
    /// box is empty: the first AddPoint/AddExtents sets it to that point/box.
    /// </summary>
    public partial struct Extents3d : IEquatable<Extents3d>
    {
        private Point3d minPoint;
        private Point3d maxPoint;
        private bool hasPoints;

        /// <summary>The box holding both points (each coordinate sorted into min and max).</summary>
        public Extents3d(Point3d min, Point3d max)
        {
            minPoint = new Point3d(Math.Min(min.X, max.X), Math.Min(min.Y, max.Y), Math.Min(min.Z, max.Z));
            maxPoint = new Point3d(Math.Max(min.X, max.X), Math.Max(min.Y, max.Y), Math.Max(min.Z, max.Z));
            hasPoints = true;
        }

        public Point3d MinPoint => minPoint;
        public Point3d MaxPoint => maxPoint;

        /// <summary>Grows the box to hold the point.</summary>
        public void AddPoint(Point3d point)
        {
            if (!hasPoints)
            {
                this = new Extents3d(point, point);
                return;
            }
            minPoint = new Point3d(Math.Min(minPoint.X, point.X), Math.Min(minPoint.Y, point.Y), Math.Min(minPoint.Z, point.Z));
            maxPoint = new Point3d(Math.Max(maxPoint.X, point.X), Math.Max(maxPoint.Y, point.Y), Math.Max(maxPoint.Z, point.Z));
        }

        /// <summary>Grows the box to hold the other box (an empty one adds nothing).</summary>
        public void AddExtents(Extents3d extents)
        {
            if (!extents.hasPoints) return;
            AddPoint(extents.minPoint);
            AddPoint(extents.maxPoint);
        }

        /// <summary>Replaces the box by the box around its eight corners under the matrix.</summary>
        public void TransformBy(Matrix3d transform)
        {
            if (!hasPoints) return;
            Point3d a = minPoint, b = maxPoint;
            hasPoints = false;
            for (int i = 0; i < 8; i++)
            {
                var corner = new Point3d((i & 1) == 0 ? a.X : b.X, (i & 2) == 0 ? a.Y : b.Y, (i & 4) == 0 ? a.Z : b.Z);
                AddPoint(corner.TransformBy(transform));
            }
        }

        public bool Equals(Extents3d other) => minPoint.Equals(other.minPoint) && maxPoint.Equals(other.maxPoint);
        public override bool Equals(object obj) => obj is Extents3d e && Equals(e);
        public override int GetHashCode() => minPoint.GetHashCode() ^ (maxPoint.GetHashCode() * 397);

        public override string ToString() => "(" + minPoint + "," + maxPoint + ")";
    }
}
