// Stand-in for the BricsCAD .NET API (Teigha.Geometry): plain in-memory replacement, BricsCAD can't be had here.
namespace Teigha.Geometry
{
    /// <summary>Tolerances used when comparing points (EqualPoint) and vectors (EqualVector).</summary>
    public partial struct Tolerance
    {
        private double equalVector;
        private double equalPoint;

        public Tolerance(double equalVector, double equalPoint)
        {
            this.equalVector = equalVector;
            this.equalPoint = equalPoint;
        }

        /// <summary>The default tolerance: 1e-10 for both points and vectors.</summary>
        public static Tolerance Global => new Tolerance(1e-10, 1e-10);

        public double EqualVector => equalVector;
        public double EqualPoint => equalPoint;

        public override string ToString() => "(" + equalVector.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + equalPoint.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")";
    }
}
