/*
 * Splits an open polyline into pieces wherever a vertex turns more sharply than a given angle, and
 * lists the angle at each vertex. Each angle comes from Vector2d.GetAngleTo on the vectors from a
 * vertex to its two neighbours. That gives unsigned radians from 0 to π: a straight run is π, a
 * right-angle corner π/2 and a hairpin near 0. BreakAtAngle uses FirstVertextSharperThan to find a
 * vertex, cuts there with BreakAtPoint, keeps the front piece and searches the rest again. Only
 * vertex positions are read; bulges are not.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using ZALBENEX.AutoCAD_Extensions;

using GeometryExtensions;

namespace ZALBENEX.AutodeskUtility
{
    using GeometryExtensions;

    public static class LayoutPolylineExtension
    {
        /// <summary>
        /// Returns NumberOfVertices - 2 angles, one per interior vertex in order from vertex 1, so
        /// fewer than three vertices gives an empty list. For example, the points (0,0), (1,0),
        /// (1,1) give a single entry of π/2 for the corner at (1,0).
        /// </summary>
        public static List<double> ListVertexAngles( this Polyline pline )
        {
            List<double> vertexAngles = new List<double>();

            for ( var i = 1; i < pline.NumberOfVertices - 1; i++ )
            {
                var prevPt = pline.GetPoint2dAt( i - 1 );
                var pt = pline.GetPoint2dAt( i );
                var nextPt = pline.GetPoint2dAt( i + 1 );

                var vec1 = pt.GetVectorTo( prevPt );
                var vec2 = pt.GetVectorTo( nextPt );

                var ang = vec1.GetAngleTo( vec2 );

                vertexAngles.Add( ang );
            }

            return vertexAngles;
        }

        /// <summary>
        /// A vertex splits the line only when its angle is strictly below angle, so with angle =
        /// π/2 a right-angle corner stays whole and anything sharper is cut. Pieces come back in
        /// order from the start of the polyline.
        /// </summary>
        public static List<Polyline> BreakAtAngle( this Polyline pline, double angle )
        {
            var returnList = new List<Polyline>();

            if ( pline.Closed )
            {
                //  closed polylines are skipped
                return returnList;
            }

            // If no vertex is sharp on the first pass, the returned list holds the input polyline
            // object itself.
            Polyline linePiece = pline; // init to pline for start of loop
            var keepSearching = true;

            do
            {
                int badVertexId = FirstVertextSharperThan( linePiece, angle );

                if ( badVertexId >= 0 )
                {
                    PrintDebugVertices( linePiece );

                    // The sharp vertex is the cut point, so it ends the front piece and becomes
                    // vertex 0 of the remainder, where it is not tested again as an interior
                    // vertex.
                    var breakPt = linePiece.GetPoint3dAt( badVertexId );
                    var pieces = linePiece.BreakAtPoint( breakPt );

                    if ( !pieces.Contains( null ) )
                    {
                        PrintDebugVertices( pieces[ 0 ] );
                        returnList.Add( pieces[ 0 ] );

                        PrintDebugVertices( pieces[ 1 ] );
                        // The back piece is what the next pass searches.
                        linePiece = pieces[ 1 ];

                        keepSearching = true;
                    }
                    else
                    {
                        keepSearching = false;
                    }
                }
                else // no sharp angles
                {
                    PrintDebugVertices( linePiece );
                    returnList.Add( linePiece );

                    keepSearching = false;
                }

            } while ( keepSearching );

            return returnList;
        }

        public static List<Polyline> BreakAtAngle2( this Polyline pLine, double breakAngle )
        {
            var returnList = new List<Polyline>();
            var plColl = new PolylineSegmentCollection( pLine );

            return returnList;
        }
        /// <summary>
        /// Tests each vertex angle in the polyline until one is less than the specified angle
        /// </summary>
        /// <param name="pline"></param>
        /// <param name="angle">Angle compared directly with each vertex angle</param>
        /// <returns></returns>
        private static int FirstVertextSharperThan( Polyline pline, double angle )
        {
            // Vertices are checked in this order: vertex 0 (closed only, measured between the last
            // vertex and vertex 1), then vertices 1 to last - 1, then the last vertex (closed
            // only, measured between its predecessor and vertex 0). The first hit is returned, or
            // -1 if there is none, and the end vertices of an open polyline are never reported.
            var lastVertexId = pline.NumberOfVertices - 1;

            /* first test for circular vertext group
             */
            if ( pline.Closed )
            {
                var first = pline.GetPoint2dAt( lastVertexId );
                var origin = pline.GetPoint2dAt( 0 );
                var second = pline.GetPoint2dAt( 1 );

                var vect0 = origin.GetVectorTo( first );
                var vect1 = origin.GetVectorTo( second );

                var angle0 = vect0.GetAngleTo( vect1 );

                if ( angle0 < angle )
                {
                    return 0;
                }
            }

            for ( var i = 1; i < lastVertexId; i++ )
            {
                var first = pline.GetPoint2dAt( i - 1 );
                var origin = pline.GetPoint2dAt( i );
                var second = pline.GetPoint2dAt( i + 1 );

                var vect0 = origin.GetVectorTo( first );
                var vect1 = origin.GetVectorTo( second );

                var angle0 = vect0.GetAngleTo( vect1 );

                if ( angle0 < angle )
                {
                    return i;
                }
            }

            /* second test for circular vertext group
             */
            if ( pline.Closed )
            {
                var first = pline.GetPoint2dAt( lastVertexId - 1 );
                var origin = pline.GetPoint2dAt( lastVertexId );
                var second = pline.GetPoint2dAt( 0 );

                var vect0 = origin.GetVectorTo( first );
                var vect1 = origin.GetVectorTo( second );

                var angle0 = vect0.GetAngleTo( vect1 );

                if ( angle0 < angle )
                {
                    return lastVertexId;
                }
            }

            // no angles found smaller
            return -1;
        }

        public static void PrintDebugVertices( Polyline pline )
        {
            for ( var i = 0; i < pline.NumberOfVertices; i++ )
            {
                var vertexPoint = pline.GetPoint2dAt( i );
            }
        }
    }
}
