// Stand-in for the BricsCAD .NET API (Teigha.Geometry): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Globalization;
using System.Text;

namespace Teigha.Geometry
{
    /// <summary>
    /// A 4x4 affine transform, applied to column vectors (p' = M * p). The field mRC is row R,
    /// column C; the last column holds the displacement. <c>new Matrix3d()</c> is the zero matrix,
    /// as in the real API; use <see cref="Identity"/> for "no transform".
    /// </summary>
    public partial struct Matrix3d : IEquatable<Matrix3d>
    {
        private double m00, m01, m02, m03;
        private double m10, m11, m12, m13;
        private double m20, m21, m22, m23;
        private double m30, m31, m32, m33;

        /// <summary>A matrix from 16 values, row by row.</summary>
        public Matrix3d(double[] data)
        {
            if (data == null || data.Length != 16) throw new ArgumentException("Sixteen values are needed.", nameof(data));
            m00 = data[0]; m01 = data[1]; m02 = data[2]; m03 = data[3];
            m10 = data[4]; m11 = data[5]; m12 = data[6]; m13 = data[7];
            m20 = data[8]; m21 = data[9]; m22 = data[10]; m23 = data[11];
            m30 = data[12]; m31 = data[13]; m32 = data[14]; m33 = data[15];
        }

        public static Matrix3d Identity => new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

        /// <summary>The 16 values, row by row.</summary>
        public double[] ToArray() => new[] { m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33 };

        /// <summary>A move by the vector.</summary>
        public static Matrix3d Displacement(Vector3d vector)
        {
            Matrix3d m = Identity;
            m.m03 = vector.X;
            m.m13 = vector.Y;
            m.m23 = vector.Z;
            return m;
        }

        /// <summary>A turn by <paramref name="angle"/> radians about the line through
        /// <paramref name="center"/> along <paramref name="axis"/> (counterclockwise when looking down the axis).</summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d k = axis.GetNormal();
            if (k.IsZeroLength()) throw new Teigha.Runtime.Exception(Teigha.Runtime.ErrorStatus.InvalidInput);
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1.0 - c;
            double x = k.X, y = k.Y, z = k.Z;
            Matrix3d m = Identity;
            m.m00 = c + t * x * x; m.m01 = t * x * y - s * z; m.m02 = t * x * z + s * y;
            m.m10 = t * x * y + s * z; m.m11 = c + t * y * y; m.m12 = t * y * z - s * x;
            m.m20 = t * x * z - s * y; m.m21 = t * y * z + s * x; m.m22 = c + t * z * z;
            m.SetDisplacementKeeping(center);
            return m;
        }

        /// <summary>
        /// The matrix that maps the plane through the origin with this normal (its own X and Y
        /// axes chosen by the arbitrary-axis algorithm) to the world.
        /// </summary>
        public static Matrix3d PlaneToWorld(Vector3d normal)
        {
            ArbitraryAxes(normal, out Vector3d xAxis, out Vector3d yAxis, out Vector3d zAxis);
            return AlignCoordinateSystem(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis,
                Point3d.Origin, xAxis, yAxis, zAxis);
        }

        /// <summary>The inverse of <see cref="PlaneToWorld(Vector3d)"/>.</summary>
        public static Matrix3d WorldToPlane(Vector3d normal) => PlaneToWorld(normal).Inverse();

        /// <summary>
        /// The matrix that takes the "from" coordinate system onto the "to" one: the from origin
        /// goes to the to origin and each from axis to the matching to axis.
        /// </summary>
        internal static Matrix3d AlignCoordinateSystem(Point3d fromOrigin, Vector3d fromXAxis, Vector3d fromYAxis, Vector3d fromZAxis,
            Point3d toOrigin, Vector3d toXAxis, Vector3d toYAxis, Vector3d toZAxis)
        {
            Matrix3d from = FromAxes(fromOrigin, fromXAxis, fromYAxis, fromZAxis);
            Matrix3d to = FromAxes(toOrigin, toXAxis, toYAxis, toZAxis);
            return to * from.Inverse();
        }

        /// <summary>The coordinate system this matrix makes of the world one: origin and the three axes it maps to.</summary>
        public CoordinateSystem3d CoordinateSystem3d =>
            new CoordinateSystem3d(new Point3d(m03, m13, m23), new Vector3d(m00, m10, m20), new Vector3d(m01, m11, m21), new Vector3d(m02, m12, m22));

        /// <summary>The inverse matrix; throws when the matrix is singular.</summary>
        public Matrix3d Inverse()
        {
            double[] a = ToArray();
            double[] inv = Identity.ToArray();
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < 4; r++)
                    if (Math.Abs(a[r * 4 + col]) > Math.Abs(a[pivot * 4 + col])) pivot = r;
                if (Math.Abs(a[pivot * 4 + col]) < 1e-300)
                    throw new Teigha.Runtime.Exception(Teigha.Runtime.ErrorStatus.InvalidInput);
                if (pivot != col)
                {
                    for (int c = 0; c < 4; c++)
                    {
                        Swap(a, pivot * 4 + c, col * 4 + c);
                        Swap(inv, pivot * 4 + c, col * 4 + c);
                    }
                }
                double d = a[col * 4 + col];
                for (int c = 0; c < 4; c++)
                {
                    a[col * 4 + c] /= d;
                    inv[col * 4 + c] /= d;
                }
                for (int r = 0; r < 4; r++)
                {
                    if (r == col) continue;
                    double f = a[r * 4 + col];
                    if (f == 0.0) continue;
                    for (int c = 0; c < 4; c++)
                    {
                        a[r * 4 + c] -= f * a[col * 4 + c];
                        inv[r * 4 + c] -= f * inv[col * 4 + c];
                    }
                }
            }
            return new Matrix3d(inv);
        }

        /// <summary>The matrix product: (a * b) applies b first, then a.</summary>
        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            double[] x = a.ToArray(), y = b.ToArray();
            double[] r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    double s = 0.0;
                    for (int k = 0; k < 4; k++) s += x[i * 4 + k] * y[k * 4 + j];
                    r[i * 4 + j] = s;
                }
            return new Matrix3d(r);
        }

        public bool Equals(Matrix3d other)
        {
            double[] a = ToArray(), b = other.ToArray();
            for (int i = 0; i < 16; i++)
                if (a[i] != b[i]) return false;
            return true;
        }

        public override bool Equals(object obj) => obj is Matrix3d m && Equals(m);

        public override int GetHashCode()
        {
            int h = 17;
            foreach (double d in ToArray()) h = h * 31 + d.GetHashCode();
            return h;
        }

        public override string ToString()
        {
            var sb = new StringBuilder("(");
            double[] a = ToArray();
            for (int r = 0; r < 4; r++)
            {
                if (r > 0) sb.Append(',');
                sb.Append('(');
                for (int c = 0; c < 4; c++)
                {
                    if (c > 0) sb.Append(',');
                    sb.Append(a[r * 4 + c].ToString(CultureInfo.InvariantCulture));
                }
                sb.Append(')');
            }
            return sb.Append(')').ToString();
        }

        #region Stand-in internals

        /// <summary>The point under this transform (with the projective row, which is 0 0 0 1 for affine matrices).</summary>
        internal Point3d TransformPoint(Point3d p)
        {
            double x = m00 * p.X + m01 * p.Y + m02 * p.Z + m03;
            double y = m10 * p.X + m11 * p.Y + m12 * p.Z + m13;
            double z = m20 * p.X + m21 * p.Y + m22 * p.Z + m23;
            double w = m30 * p.X + m31 * p.Y + m32 * p.Z + m33;
            if (w != 1.0 && w != 0.0) return new Point3d(x / w, y / w, z / w);
            return new Point3d(x, y, z);
        }

        /// <summary>The vector under the linear part of this transform.</summary>
        internal Vector3d TransformVector(Vector3d v) =>
            new Vector3d(m00 * v.X + m01 * v.Y + m02 * v.Z,
                         m10 * v.X + m11 * v.Y + m12 * v.Z,
                         m20 * v.X + m21 * v.Y + m22 * v.Z);

        /// <summary>
        /// The X, Y and Z axes chosen by the arbitrary-axis algorithm for a plane with this normal:
        /// X = Wz × N (Wy × N when N lies within 1/64 of the Z axis), Y = N × X.
        /// </summary>
        internal static void ArbitraryAxes(Vector3d normal, out Vector3d xAxis, out Vector3d yAxis, out Vector3d zAxis)
        {
            const double limit = 1.0 / 64.0;
            zAxis = normal.GetNormal();
            if (zAxis.IsZeroLength()) throw new Teigha.Runtime.Exception(Teigha.Runtime.ErrorStatus.InvalidInput);
            xAxis = (Math.Abs(zAxis.X) < limit && Math.Abs(zAxis.Y) < limit)
                ? Vector3d.YAxis.CrossProduct(zAxis).GetNormal()
                : Vector3d.ZAxis.CrossProduct(zAxis).GetNormal();
            yAxis = zAxis.CrossProduct(xAxis).GetNormal();
        }

        internal static Matrix3d FromAxes(Point3d origin, Vector3d x, Vector3d y, Vector3d z)
        {
            return new Matrix3d(new double[]
            {
                x.X, y.X, z.X, origin.X,
                x.Y, y.Y, z.Y, origin.Y,
                x.Z, y.Z, z.Z, origin.Z,
                0, 0, 0, 1
            });
        }

        /// <summary>Sets the displacement so that <paramref name="center"/> stays where it is.</summary>
        private void SetDisplacementKeeping(Point3d center)
        {
            m03 = center.X - (m00 * center.X + m01 * center.Y + m02 * center.Z);
            m13 = center.Y - (m10 * center.X + m11 * center.Y + m12 * center.Z);
            m23 = center.Z - (m20 * center.X + m21 * center.Y + m22 * center.Z);
        }

        private static void Swap(double[] a, int i, int j)
        {
            double t = a[i];
            a[i] = a[j];
            a[j] = t;
        }

        #endregion
    }
}
