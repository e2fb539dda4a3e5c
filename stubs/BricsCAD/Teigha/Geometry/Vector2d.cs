// Stand-in for the BricsCAD .NET API (Teigha.Geometry): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Globalization;

namespace Teigha.Geometry
{
    /// <summary>A vector in the plane.</summary>
    public partial struct Vector2d : IEquatable<Vector2d>
    {
        private double x;
        private double y;

        public Vector2d(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>The unsigned angle between the two vectors, 0 to π.</summary>
        public double GetAngleTo(Vector2d vector)
        {
            double cross = x * vector.y - y * vector.x;
            double dot = x * vector.x + y * vector.y;
            return Math.Abs(Math.Atan2(cross, dot));
        }

        public bool Equals(Vector2d other) => x == other.x && y == other.y;
        public override bool Equals(object obj) => obj is Vector2d v && Equals(v);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() * 397);

        public override string ToString() => "(" + x.ToString(CultureInfo.InvariantCulture) + "," + y.ToString(CultureInfo.InvariantCulture) + ")";
    }
}
