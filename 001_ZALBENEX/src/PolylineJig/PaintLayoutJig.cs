using System;
using System.Linq;
using Teigha.Geometry;
using Bricscad.EditorInput;
using Teigha.GraphicsInterface;
using Teigha.DatabaseServices;
using Teigha.Runtime;
using ZALBENEX.Irrigation;
using Polyline = Teigha.DatabaseServices.Polyline;

namespace ZALBENEX.PolylineJig
{
    /// <summary>
    /// The constructor and the Add methods keep one polyline vertex per entry in PolylinePoints,
    /// plus a last temporary vertex that Update moves to the cursor.
    /// </summary>
    class PaintPolylineEntityJig : EntityJig
    {
        public Point3dCollection PolylinePoints;
        public Point3dCollection PaintPoints;

        /// <summary>
        /// Snapped outlet points of the current run; a second one completes the run.
        /// </summary>
        Point3dCollection EndPoints;
        public ZALBENEX.Factories.PipeFactory.PipeDrawer _pipeDrawer;
        public Point3d TempPoint;

        PipeDefinition _defaultPipe;

        /// <summary>
        /// Update converts sampled points with this plane to get the 2D vertex coordinates.
        /// </summary>
        Plane m_plane;
        public PaintPolylineEntityJig(  Matrix3d ucs, 
                                        Point3dCollection paintPoints,
                                        ZALBENEX.Factories.PipeFactory.PipeDrawer pipeDrawer,
                                        PipeDefinition defaultPipe)
            : base(new Polyline())
        {
            //Our polyline points being built
            PolylinePoints = new Point3dCollection();

            EndPoints = new Point3dCollection();

            //Transform UCS to WCS, get the normal of our polyline to our paint surface
            Vector3d normal = new Vector3d(0, 0, 1);
            // The UCS Z axis in world coordinates, used as the polyline normal.
            normal = normal.TransformBy(ucs);

            //Build our plane that lays over our current UCS
            m_plane = new Plane(Point3d.Origin, normal);

            PaintPoints = paintPoints;
            _pipeDrawer = pipeDrawer;
            _defaultPipe = defaultPipe;
           

            //Set up the polyline
            Polyline p = Entity as Polyline;
            p.SetDatabaseDefaults();
            p.Normal = normal;
            // This single vertex is the temporary cursor vertex; its (0,0) is overwritten by the
            // first Update.
            p.AddVertexAt(0, new Point2d(0, 0), 0, 0, 0);

        }

        protected override Bricscad.EditorInput.SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions jigOpts = new JigPromptPointOptions();
            jigOpts.UserInputControls = (UserInputControls.Accept3dCoordinates | UserInputControls.NullResponseAccepted | UserInputControls.NoNegativeResponseAccepted);

            // Set up the cursor to anchor to our prebuilt polyline points
            if (PolylinePoints.Count == 0)
            {
                jigOpts.Message = "\nStart point of polyline: ";
            }
            else if (PolylinePoints.Count > 0)
            {
                // Using the last stored point as base point draws the rubber band from it.
                jigOpts.BasePoint = PolylinePoints[PolylinePoints.Count - 1];
                jigOpts.UseBasePoint = true;

                jigOpts.Message = "\nPolyline vertex: ";
            }
            else
            {
                return SamplerStatus.Cancel;
            }

            // Get our cursor coordinates
            PromptPointResult res = prompts.AcquirePoint(jigOpts);

            // Since we have new info - temp vertex, we need to see if we snapped with
            //  any of our snap locations
            foreach (Point3d pt in PaintPoints)
            {
                // Runs on every sample, so a cursor passing within 5.0 units of an outlet adds it
                // without a click. Points already in the run are skipped, so an outlet enters a
                // run only once.
                if (pt.DistanceTo(res.Value) < 5.0)
                {
                    if (!PolylinePoints.Contains(pt))
                    {
                        Active.WriteMessage("\nCLICK: " + pt.ToString());
                        this.AddSnapPoint(pt);
                    }
                }
            }
            #region Cursor Movement
            // If the cursor moved, put it at the end of our polyline; Pretty obvious
            if (TempPoint == res.Value)
            {
                // The same position means nothing to redraw, so Update is skipped.
                return SamplerStatus.NoChange;
            }

            if (res.Status == PromptStatus.OK)
            {
                TempPoint = res.Value;
                return SamplerStatus.OK;
            }
            else
            {

                // Any other status ends the drag as Cancel.
                return SamplerStatus.Cancel;
            }
            #endregion
        }

        protected override bool Update()
        {
            //Set our polyline's last vertex to the last temp point aquired in Sampler
            Polyline p = Entity as Polyline;
            // Only the temporary last vertex moves; stored vertices are untouched.
            p.SetPointAt(p.NumberOfVertices - 1, TempPoint.Convert2d(m_plane));

            return true;
        }

        public Entity GetEntity()
        {
            return Entity;
        }

        // Just add an internal vertex; We don't bother with the whole 
        //   jig system for this
        public void AddInternalVertex(Point3d newPoint)
        {
            PolylinePoints.Add(newPoint);

            //Since we have new points, we need to add another vertex to our polyline to account for our temp vertex
            Polyline p = Entity as Polyline;
            // The new point is not written into the polyline. The vertex that held the cursor
            // stays where Update last put it, and a new temporary vertex is appended.
            p.AddVertexAt(p.NumberOfVertices, new Point2d(0, 0), 0, 0, 0);
        }

        //New point but add to draw...
        public void AddSnapPoint(Point3d newPoint)
        {
            EndPoints.Add(newPoint);
            PolylinePoints.Add(newPoint);

            //Since we have new points, we need to add another vertex to our polyline to account for our temp vertex
            Polyline p = Entity as Polyline;
            p.AddVertexAt(p.NumberOfVertices, new Point2d(0, 0), 0, 0, 0);

            // Example: snap A gives EndPoints [A] and internal vertices follow. Snap B gives [A,
            // B], so A through B goes to the drawer and the run restarts at B with EndPoints [B].
            if (EndPoints.Count > 1)
            {
                Active.WriteMessage("\nDrawing new polyline with " + PolylinePoints.Count.ToString() + " points");
                _pipeDrawer(PolylinePoints, _defaultPipe,
                    ZALBENEX.Factories.EntityLayer.POLYLINE);
                this.ResetToPoint(newPoint);
                // Queues a redraw so the new pipe shows while the jig is still running.
                Active.TransactionManager.QueueForGraphicsFlush();
            }

        }

        // Reset the polyline to so we can start the next line off the exising one
        public void ResetToPoint(Point3d newStart)
        {
            JigPromptPointOptions jigOpts = new JigPromptPointOptions();
            jigOpts.UserInputControls = (UserInputControls.Accept3dCoordinates | UserInputControls.NullResponseAccepted | UserInputControls.NoNegativeResponseAccepted);

            // Clean out our built points and set base to new start
            PolylinePoints.Clear();
            // The next run starts from the outlet that closed this one, so consecutive runs share
            // it.
            PolylinePoints.Add(newStart);

            //Keep our endpoints
            EndPoints.Clear();
            EndPoints.Add(newStart);

            // Save our new start and wipe the points from our drawn polyline
            jigOpts.BasePoint = newStart;
            jigOpts.UseBasePoint = true;
            Polyline p = Entity as Polyline;

            p.Reset(false, 0);

            //Set up our first two points
            p.AddVertexAt(0, new Point2d(newStart.X, newStart.Y), 0, 0, 0);
            p.AddVertexAt(1, new Point2d(0, 0), 0, 0, 0);
        }

        // Remove the last vertex from our polyline because we need to remove the temp vertex, or snap the line to the ground
        public void RemoveLastVertex()
        {
            Polyline p = Entity as Polyline;
            // Index PolylinePoints.Count is the temporary vertex while the vertex count is one
            // more than the stored points.
            p.RemoveVertexAt(PolylinePoints.Count);
        }
    }

    //Jig/ entity utilities
    class JigUtils
    {
        /// <summary>
        /// When x and y are both 0 it returns 0 rather than dividing by zero. For x &lt; 0 the
        /// arctangent is shifted by -π, e.g. y = 1, x = -1 gives -5π/4.
        /// </summary>
        public static double Atan(double y, double x)
        {
            if (x > 0)
                return Math.Atan(y / x);
            if (x < 0)
                return Math.Atan(y / x) - Math.PI;

            if (y > 0)
                return Math.PI / 2;
            if (y < 0)
                return -Math.PI / 2;

            return 0;
        }

        // From a set of points return the angle of the line formed by 
        //   the two points based on the current view/trans matrix
        public static double ComputeAngle(Point3d startPoint, Point3d endPoint, Vector3d xdir, Matrix3d ucs)
        {
            // Halving scales both Atan arguments alike, so the angle is the same as for the full
            // difference.
            Vector3d v = new Vector3d((endPoint.X - startPoint.X) / 2,
                                        (endPoint.Y - startPoint.Y) / 2,
                                        (endPoint.Z - startPoint.Z) / 2);

            double cosTh = v.DotProduct(xdir);

            Vector3d zdir = Vector3d.ZAxis;
            zdir = zdir.TransformBy(ucs);

            // The second argument projects onto UCS Z cross xdir, so the angle runs from xdir
            // counter-clockwise about the UCS Z axis.
            return Atan(v.DotProduct(zdir.CrossProduct(xdir)), cosTh);
        }
    }
}
