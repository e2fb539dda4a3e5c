// Stand-in for the BricsCAD .NET API (Teigha.Geometry): plain in-memory replacement, BricsCAD can't be had here.
namespace Teigha.Geometry
{
    /// <summary>An origin and three axes (from <see cref="Matrix3d.CoordinateSystem3d"/>).</summary>
    public partial struct CoordinateSystem3d
    {
        private Point3d origin;
        private Vector3d xAxis;
        private Vector3d yAxis;
        private Vector3d zAxis;

        internal CoordinateSystem3d(Point3d origin, Vector3d xAxis, Vector3d yAxis, Vector3d zAxis)
        {
            this.origin = origin;
            this.xAxis = xAxis;
            this.yAxis = yAxis;
            this.zAxis = zAxis;
        }

        public Vector3d Xaxis => xAxis;

        public override string ToString() => "(" + origin + "," + xAxis + "," + yAxis + "," + zAxis + ")";
    }
}
