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

        public static Scale3d Identity => new Scale3d(1.0);

        public double X => x;
        public double Y => y;
        public double Z => z;

        public bool IsProportional() => x == y && y == z;

        public bool IsEqualTo(Scale3d other) => IsEqualTo(other, Tolerance.Global);
        public bool IsEqualTo(Scale3d other, Tolerance tolerance) =>
            Math.Abs(x - other.x) <= tolerance.EqualVector && Math.Abs(y - other.y) <= tolerance.EqualVector && Math.Abs(z - other.z) <= tolerance.EqualVector;

        public static Scale3d operator *(Scale3d s, double factor) => new Scale3d(s.x * factor, s.y * factor, s.z * factor);
        public static Scale3d operator *(double factor, Scale3d s) => s * factor;
        public static bool operator ==(Scale3d a, Scale3d b) => a.IsEqualTo(b);
        public static bool operator !=(Scale3d a, Scale3d b) => !a.IsEqualTo(b);

        public bool Equals(Scale3d other) => x == other.x && y == other.y && z == other.z;
        public override bool Equals(object obj) => obj is Scale3d s && Equals(s);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() * 397) ^ (z.GetHashCode() * 7919);

        public override string ToString() => "(" + x.ToString(CultureInfo.InvariantCulture) + "," + y.ToString(CultureInfo.InvariantCulture) + "," + z.ToString(CultureInfo.InvariantCulture) + ")";
    }
}
