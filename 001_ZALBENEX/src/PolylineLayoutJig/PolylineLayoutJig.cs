/*
 * Declares an abstract AutoCAD DrawJig subclass whose only state is a private point and a private
 * plane.
 */
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.DatabaseServices;

namespace ZALBENEX.PolylineLayoutJig
{
    public abstract class PolylineLayoutJig
        : Autodesk.AutoCAD.EditorInput.DrawJig
    {
       Point3d _tempPoint;
       Plane _plane;
    }
}
