using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.Geometry;
using Teigha.DatabaseServices;
using GeometryExtensions;

// This file holds several extensions to the Polyline class
// that are useful for finding the layout of parts.

namespace ZALBENEX.AutodeskUtility
{
    /// <summary>
    /// Polyline helpers used to find the layout of parts.
    /// </summary>
    public static class LayoutPolylineExtension
    {
        #region Polyline Methods

        /// <summary>
        /// Find the angles between each Polyline segment and the one following it.
        /// New list is 2 elements shorter than number of vertices
        /// </summary>
        public static List<double> ListVertexAngles(this Polyline pline)
        {
            var l = new List<double>();
            // Polylines with fewer than 3 vertices return an empty list.
            for (int i = 1; i < pline.NumberOfVertices-1; i++)
            {
                Point2d pt1 = pline.GetPoint2dAt(i - 1);
                Point2d pt2 = pline.GetPoint2dAt(i);
                Point2d pt3 = pline.GetPoint2dAt(i + 1);
                Vector2d vec1 = pt2.GetVectorTo(pt1);
                Vector2d vec2 = pt2.GetVectorTo(pt3);

                // The angle is the unsigned interior angle at the middle vertex, 0 to pi. A
                // straight run gives pi and a doubled-back point gives 0.
                var res = vec1.GetAngleTo(vec2);
                l.Add(res);
            }
            return l;
        }

        /// <summary>
        /// Splits an open polyline at each vertex whose interior angle is below the given angle
        /// (radians). The pieces are returned in order along the polyline. Closed polylines give an
        /// empty list.
        /// </summary>
        public static List<Polyline> BreakAtAngle(this Polyline pline, double angle)
        {
            var l = new List<Polyline>();
            if (pline.Closed)
                return l;
            Polyline testpline = pline;
            bool split = true;
            do
            {
                // After each split the search restarts on the remainder. Each cut vertex ends one
                // piece and is the start vertex of the next, so it cannot be found again.
                int i = FirstVertextSharperThan(testpline, angle);
                if (i >= 0)
                {                  
                    PrintDebugVertices(testpline);
                    Point3d pt = testpline.GetPoint3dAt(i);
                    Polyline[] plines = testpline.BreakAtPoint(pt);
                    // If the split fails, the loop stops and the remainder from before the split
                    // is not added to the list.
                    if (plines.Contains(null))
                    {
                        // The breaking of the polyline failed
                        split = false;
                    }
                    else
                    {
                        //Add the first polyline to our list and set the testpline to the 
                        //second polyline that will be checked more.
                        PrintDebugVertices(plines[0]);
                        l.Add(plines[0]);
                        PrintDebugVertices(plines[1]);
                        testpline = plines[1];
                        split = true;
                    }
                }
                else
                {
                    PrintDebugVertices(testpline);
                    l.Add(testpline);
                    split = false;
                }
            } while (split);
            
            return l;
        }

        public static List<Polyline> BreakAtAngle2(this Polyline pLine, double breakAngle)
        {
            var lstPLines = new List<Polyline>();
            PolylineSegmentCollection breakSegments = new PolylineSegmentCollection(pLine);

            return lstPLines;
        }

        // method: find the first vertex in this polyline with an angle smaller than the given angle
        private static int FirstVertextSharperThan(Polyline pline,double angle)
        {
            // numVertices holds the last vertex index, not the vertex count.
            int numVertices = pline.NumberOfVertices - 1; //Minus one is because GetPoint2DAt start at zero
            // For closed polylines, vertex 0 is tested against the last and second vertices,
            // wrapping around the closing segment.
            if (pline.Closed)
            {
                Point2d pt1 = pline.GetPoint2dAt(numVertices);
                Point2d pt2 = pline.GetPoint2dAt(0);
                Point2d pt3 = pline.GetPoint2dAt(1);
                Vector2d vec1 = pt2.GetVectorTo(pt1);
                Vector2d vec2 = pt2.GetVectorTo(pt3);
                var ang = vec1.GetAngleTo(vec2);
                if (ang < angle)
                    return 0;
            }

            // Interior vertices are tested in order, so the lowest sharp index wins. Open end
            // vertices are never tested.
            for (int i = 1; i < numVertices; i++)
            {
                Point2d pt1 = pline.GetPoint2dAt(i - 1);
                Point2d pt2 = pline.GetPoint2dAt(i);
                Point2d pt3 = pline.GetPoint2dAt(i + 1);
                Vector2d vec1 = pt2.GetVectorTo(pt1);
                Vector2d vec2 = pt2.GetVectorTo(pt3);

                var ang = vec1.GetAngleTo(vec2);
                if (ang < angle)
                    return i;
            }
            if (pline.Closed)
            {
                // pt1 and pt2 are both the last vertex here, so vec1 is a zero vector.
                Point2d pt1 = pline.GetPoint2dAt(pline.NumberOfVertices - 1);
                Point2d pt2 = pline.GetPoint2dAt(numVertices);
                Point2d pt3 = pline.GetPoint2dAt(0);
                Vector2d vec1 = pt2.GetVectorTo(pt1);
                Vector2d vec2 = pt2.GetVectorTo(pt3);

                var ang = vec1.GetAngleTo(vec2);
                if (ang < angle)
                    return numVertices;
            }

            return -1;
        }

        public static void PrintDebugVertices(this Polyline pline)
        {
            for (int i = 0; i < pline.NumberOfVertices; i++)
            {
                var pt = pline.GetPoint2dAt(i);
            }
        }

        #endregion
    }
}
