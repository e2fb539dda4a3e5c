using System;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace ZALBENEX
{
    /// <summary>
    /// Extension-method forms of Utililty helpers and small geometry helpers. Being directly in
    /// ZALBENEX, they are seen from every ZALBENEX.* file.
    /// </summary>
    public static class UtililtyExtensions
    {
        /// <summary> Handle of the object; a default Handle for a null id (see Utililty.GetHandle). </summary>
        public static Handle GetHandle(this ObjectId id)
        {
            return Utililty.GetHandle(id);
        }

        /// <summary> ObjectId of the object with this hexadecimal handle, or ObjectId.Null. </summary>
        public static ObjectId GetObjectIDFromHandle(this string handle)
        {
            return Utililty.GetObjectIDFromHandle(handle);
        }

        /// <summary> Erases the object; false for a null id. </summary>
        public static bool Erase(this ObjectId id)
        {
            return Utililty.Erase(id);
        }

        /// <summary> ObjectId of the object whose handle is stored as a string under appName. </summary>
        public static ObjectId ReadObjectIdUnderAppName(this ObjectId id, string appName, Transaction tr)
        {
            return Utililty.ReadObjectIdUnderAppName(id, appName, tr);
        }

        /// <summary> True if the string may name a layer, block or other symbol table record. </summary>
        public static bool IsValidSymbolName(this string symbolName)
        {
            return Utililty.IsValidSymbolName(symbolName);
        }

        /// <summary>
        /// Angle of the vector in the XY plane, counter-clockwise from the X axis, in radians from 0
        /// up to 2π. Used to turn a curve tangent into a block rotation.
        /// </summary>
        public static double RadsFromXAxis(this Vector3d vector)
        {
            double angle = Math.Atan2(vector.Y, vector.X);
            if (angle < 0)
                angle += 2.0 * Math.PI;
            return angle;
        }
    }
}
