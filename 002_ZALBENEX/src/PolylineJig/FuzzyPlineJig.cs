using Teigha.Geometry;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Polyline = Teigha.DatabaseServices.Polyline;

namespace ZALBENEX.PolylineJig
{
    /// <summary>
    /// Rubber-band jig for drawing pipes point by point. Each Drag samples one point into
    /// TempPoint; the caller snaps it to a nearby block or pipe and adds the result with
    /// AddVertex. SnapPoints holds the vertices of the run being drawn; once the caller has drawn
    /// a run it restarts the jig from the run's last point with ResetToPoint. The keyword End
    /// finishes, so the caller draws the points still held; Enter stops without them.
    /// </summary>
    public class FuzzyPlineJig : EntityJig
    {
        #region Fields

        /// <summary>
        /// The last sampled point, in world coordinates, before any snapping.
        /// </summary>
        public Point3d TempPoint;

        /// <summary>
        /// The vertices of the current run, one per AddVertex since the last reset.
        /// </summary>
        public Point3dCollection SnapPoints;

        /// <summary>
        /// Update converts sampled points with this plane to get the 2D vertex coordinates.
        /// </summary>
        Plane m_plane;

        #endregion

        #region Constructors

        public FuzzyPlineJig(Matrix3d ucs) : base(new Polyline())
        {
            SnapPoints = new Point3dCollection();

            //Transform UCS to WCS, get the normal of our polyline
            Vector3d normal = Vector3d.ZAxis.TransformBy(ucs);
            m_plane = new Plane(Point3d.Origin, normal);

            Polyline p = Entity as Polyline;
            p.SetDatabaseDefaults();
            p.Normal = normal;
            // This single vertex is the temporary cursor vertex; the first Update moves it.
            p.AddVertexAt(0, new Point2d(0, 0), 0, 0, 0);
        }

        #endregion

        #region Jig Methods

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            PromptPointResult res = AcquireRunPoint(prompts, SnapPoints, "\nStart point of pipe: ", "\nNext pipe point, Enter to stop [End]: ");

            // A keyword ends the caller's loop; nothing moves.
            if (res.Status == PromptStatus.Keyword)
            {
                return SamplerStatus.OK;
            }
            return FollowPoint(res, ref TempPoint);
        }

        protected override bool Update()
        {
            //Set our polyline's last vertex to the last temp point aquired in Sampler
            Polyline p = Entity as Polyline;
            p.SetPointAt(p.NumberOfVertices - 1, TempPoint.Convert2d(m_plane));
            return true;
        }

        /// <summary>
        /// Asks for the next point of a run: its start while the run is empty, otherwise the next
        /// point, with the keyword End.
        /// </summary>
        internal static PromptPointResult AcquireRunPoint(JigPrompts prompts, Point3dCollection runPoints, string startMessage, string nextMessage)
        {
            JigPromptPointOptions jigOpts = new JigPromptPointOptions();
            jigOpts.UserInputControls = (UserInputControls.Accept3dCoordinates | UserInputControls.NullResponseAccepted | UserInputControls.NoNegativeResponseAccepted);

            if (runPoints.Count == 0)
            {
                jigOpts.Message = startMessage;
            }
            else
            {
                // Using the last stored point as base point draws the rubber band from it.
                jigOpts.BasePoint = runPoints[runPoints.Count - 1];
                jigOpts.UseBasePoint = true;
                jigOpts.SetMessageAndKeywords(nextMessage, "End");
            }

            return prompts.AcquirePoint(jigOpts);
        }

        /// <summary>
        /// Keeps a sampled point as the last one; anything but a point cancels.
        /// </summary>
        internal static SamplerStatus FollowPoint(PromptPointResult res, ref Point3d lastPoint)
        {
            if (res.Status == PromptStatus.OK)
            {
                // The same position means nothing to redraw, so Update is skipped.
                if (lastPoint == res.Value)
                {
                    return SamplerStatus.NoChange;
                }
                lastPoint = res.Value;
                return SamplerStatus.OK;
            }
            return SamplerStatus.Cancel;
        }

        #endregion

        #region Vertex Methods

        /// <summary>
        /// Fixes the temporary vertex at the given (snapped) point and adds a new temporary vertex
        /// after it.
        /// </summary>
        public void AddVertex(Point3d newPoint)
        {
            SnapPoints.Add(newPoint);

            Polyline p = Entity as Polyline;
            p.SetPointAt(p.NumberOfVertices - 1, newPoint.Convert2d(m_plane));
            p.AddVertexAt(p.NumberOfVertices, newPoint.Convert2d(m_plane), 0, 0, 0);
        }

        /// <summary>
        /// Starts a new run at the given point, so the next pipe begins where the last one ended.
        /// </summary>
        public void ResetToPoint(Point3d newStart)
        {
            SnapPoints.Clear();
            SnapPoints.Add(newStart);

            Polyline p = Entity as Polyline;
            // Remove every vertex but the first, then set the start and a temporary vertex.
            while (p.NumberOfVertices > 1)
            {
                p.RemoveVertexAt(p.NumberOfVertices - 1);
            }
            p.SetPointAt(0, newStart.Convert2d(m_plane));
            p.AddVertexAt(1, newStart.Convert2d(m_plane), 0, 0, 0);
        }

        #endregion
    }
}
