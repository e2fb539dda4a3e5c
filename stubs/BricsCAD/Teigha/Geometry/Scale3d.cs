// Stand-in for the BricsCAD .NET API (Teigha.Geometry): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Globalization;

namespace Teigha.Geometry
{
    /// <summary>Scale factors along X, Y and Z (block references).</summary>
    public partial struct Scale3d : IEquatable<Scale3d>
    {
        private double x;
        private double y;
        private double z;

        public Scale3d(double factor)
            : this(factor, factor, factor)
        {
        }

        public Scale3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public double X => x;
        public double Y => y;
        public double Z => z;

        public bool Equals(Scale3d other) => x == other.x && y == other.y && z == other.z;
        public override bool Equals(object obj) => obj is Scale3d s && Equals(s);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() * 397) ^ (z.GetHashCode() * 7919);

        public override string ToString() => "(" + x.ToString(CultureInfo.InvariantCulture) + "," + y.ToString(CultureInfo.InvariantCulture) + "," + z.ToString(CultureInfo.InvariantCulture) + ")";
    }
}
