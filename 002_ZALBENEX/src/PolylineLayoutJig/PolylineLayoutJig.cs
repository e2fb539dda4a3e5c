/*
 * Declares an abstract DrawJig subclass that keeps two private fields, a 3D point and a plane, and
 * declares no methods.
 */
using ZALBENEX.PolylineLayoutJig;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.Geometry;
using Teigha.DatabaseServices;
using Teigha.Runtime;
using Teigha.GraphicsInterface;

namespace ZALBENEX.PolylineLayoutJig
{
    public abstract class PolylineLayoutJig : DrawJig
    {
        private Teigha.Geometry.Point3d _tempPoint;
        private Teigha.Geometry.Plane _plane;               
    }
}
