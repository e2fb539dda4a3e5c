// Stand-in for the BricsCAD .NET API (Teigha.Geometry): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Globalization;

namespace Teigha.Geometry
{
    /// <summary>A vector in space.</summary>
    /// <remarks>RadsFromXAxis() is not a member here: the plug-in supplies it as an extension method.</remarks>
    public partial struct Vector3d : IEquatable<Vector3d>
    {
        private double x;
        private double y;
        private double z;

        public Vector3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3d XAxis => new Vector3d(1.0, 0.0, 0.0);
        public static Vector3d YAxis => new Vector3d(0.0, 1.0, 0.0);
        public static Vector3d ZAxis => new Vector3d(0.0, 0.0, 1.0);

        public double X => x;
        public double Y => y;
        public double Z => z;

        public double Length => Math.Sqrt(x * x + y * y + z * z);

        public Vector3d MultiplyBy(double value) => new Vector3d(x * value, y * value, z * value);

        public double DotProduct(Vector3d v) => x * v.x + y * v.y + z * v.z;
        public Vector3d CrossProduct(Vector3d v) => new Vector3d(y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x);

        /// <summary>The unit vector in this direction (a zero vector stays zero).</summary>
        public Vector3d GetNormal() => GetNormal(Tolerance.Global);

        public Vector3d GetNormal(Tolerance tolerance)
        {
            double len = Length;
            return len <= tolerance.EqualVector ? this : new Vector3d(x / len, y / len, z / len);
        }

        public bool IsZeroLength() => IsZeroLength(Tolerance.Global);
        public bool IsZeroLength(Tolerance tolerance) => Length <= tolerance.EqualVector;

        /// <summary>The unsigned angle between the two vectors, 0 to π.</summary>
        public double GetAngleTo(Vector3d vector)
        {
            double cross = CrossProduct(vector).Length;
            double dot = DotProduct(vector);
            return Math.Atan2(cross, dot);
        }

        /// <summary>
        /// The angle from this vector to <paramref name="vector"/>, 0 to 2π, measured counterclockwise
        /// when looking down <paramref name="referenceVector"/> (from its tip towards its start).
        /// </summary>
        public double GetAngleTo(Vector3d vector, Vector3d referenceVector)
        {
            Vector3d cross = CrossProduct(vector);
            double angle = Math.Atan2(cross.Length, DotProduct(vector));
            if (cross.DotProduct(referenceVector) < 0.0) angle = 2.0 * Math.PI - angle;
            if (angle >= 2.0 * Math.PI) angle -= 2.0 * Math.PI;
            return angle;
        }

        /// <summary>
        /// A unit vector perpendicular to this one, chosen by the arbitrary-axis rule: Z × this, or
        /// Y × this when this lies within 1/64 of the Z axis. For a vector in the XY plane this is the
        /// vector turned a quarter turn counterclockwise.
        /// </summary>
        public Vector3d GetPerpendicularVector()
        {
            const double limit = 1.0 / 64.0;
            Vector3d n = GetNormal();
            Vector3d axis = (Math.Abs(n.x) < limit && Math.Abs(n.y) < limit) ? YAxis : ZAxis;
            return axis.CrossProduct(n).GetNormal();
        }

        /// <summary>This vector under the matrix (its linear part; a displacement does not move a vector).</summary>
        public Vector3d TransformBy(Matrix3d transform) => transform.TransformVector(this);

        public static Vector3d operator *(Vector3d a, double s) => a.MultiplyBy(s);

        public bool Equals(Vector3d other) => x == other.x && y == other.y && z == other.z;
        public override bool Equals(object obj) => obj is Vector3d v && Equals(v);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() * 397) ^ (z.GetHashCode() * 7919);

        public override string ToString() => "(" + x.ToString(CultureInfo.InvariantCulture) + "," + y.ToString(CultureInfo.InvariantCulture) + "," + z.ToString(CultureInfo.InvariantCulture) + ")";
    }
}
