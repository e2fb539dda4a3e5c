// Stand-in for the BricsCAD .NET API (Bricscad.Runtime): plain in-memory replacement, BricsCAD can't be had here.
namespace Bricscad.Runtime
{
    /// <summary>LISP data type codes (the program names the type only as a parameter type).</summary>
    public enum LispDataType
    {
        None = 5000,
        Double = 5001,
        Point2d = 5002,
        Int16 = 5003,
        Angle = 5004,
        Text = 5005,
        ObjectId = 5006,
        SelectionSet = 5007,
        Orientation = 5008,
        Point3d = 5009,
        Int32 = 5010,
        Void = 5014,
        ListBegin = 5016,
        ListEnd = 5017,
        DottedPair = 5018,
        Nil = 5019,
        T_atom = 5021
    }
}
