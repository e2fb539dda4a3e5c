/*
 * Declares a valve wrapper for the property grid with no members, so a grid showing it lists no
 * properties.
 */
using ZALBENEX.AutodeskUtility;
using ZALBENEX.Factories;
using ZALBENEX.Hydraulic;
using ZALBENEX.Irrigation;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace ZALBENEX.Property_Wrappers
{
    public class PropertyValve
    {
      
    }
}
