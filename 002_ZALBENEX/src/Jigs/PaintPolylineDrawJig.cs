using ZALBENEX.Irrigation;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using Bricscad.EditorInput;
using Polyline = Teigha.DatabaseServices.Polyline;

namespace ZALBENEX.Jigs
{
    /// <summary>
    /// Paints a lateral run by run. Each Drag samples one point into LastPoint, pulled onto an
    /// existing sprinkler when it lies within the snap distance of one. The caller adds the point
    /// as a snapped end (AddSnapPoint) or as an inner vertex (AddInternalVertex); a run is
    /// complete when it holds two snapped ends, and the caller then draws PolylinePoints. The
    /// next run starts at the last end. The keyword End finishes, so the caller draws the points
    /// still held; Enter stops without them.
    /// </summary>
    public class PaintPolylineDrawJig : DrawJig
    {
        #region Fields

        /// <summary>
        /// The points of the current run, in the order they were added.
        /// </summary>
        public Point3dCollection PolylinePoints;

        /// <summary>
        /// Snapped ends of the current run; a second one completes the run.
        /// </summary>
        public Point3dCollection EndPoints;

        /// <summary>
        /// The sprinkler positions a sampled point is pulled onto.
        /// </summary>
        public Point3dCollection PaintPoints;

        /// <summary>
        /// The last sampled point, after the pull onto a sprinkler.
        /// </summary>
        public Point3d LastPoint { get; set; }

        /// <summary>
        /// The pipe the painted laterals are drawn with.
        /// </summary>
        public PipeDefinition TemplatePipe { get; private set; }

        /// <summary>
        /// Distance, in drawing units, within which a sampled point is pulled onto a sprinkler.
        /// </summary>
        int _snap;

        /// <summary>
        /// The plane of the current UCS, used for the preview polyline's vertices.
        /// </summary>
        Plane m_plane;
        Vector3d m_normal;

        #endregion

        #region Constructors

        public PaintPolylineDrawJig(Matrix3d ucs, Point3dCollection existingSprinklers, PipeDefinition templatePipe, int snap)
        {
            PolylinePoints = new Point3dCollection();
            EndPoints = new Point3dCollection();
            PaintPoints = existingSprinklers ?? new Point3dCollection();
            TemplatePipe = templatePipe;
            _snap = snap;
            LastPoint = Point3d.Origin;

            //Transform UCS to WCS, get the normal of our preview polyline
            m_normal = Vector3d.ZAxis.TransformBy(ucs);
            m_plane = new Plane(Point3d.Origin, m_normal);
        }

        #endregion

        #region Jig Methods

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            // A run the caller has drawn gives way to a new run from its last end.
            StartNextRun();

            PromptPointResult res = ZALBENEX.PolylineJig.FuzzyPlineJig.AcquireRunPoint(prompts, PolylinePoints, "\nStart point of lateral: ", "\nNext lateral point, Enter to stop [End]: ");

            // A keyword ends the caller's loop; nothing moves.
            if (res.Status == PromptStatus.Keyword)
            {
                return SamplerStatus.OK;
            }
            if (res.Status != PromptStatus.OK)
            {
                return SamplerStatus.Cancel;
            }

            // The nearest sprinkler within the snap distance takes the point's place.
            Point3d sampled = res.Value;
            double closest = _snap;
            foreach (Point3d pt in PaintPoints)
            {
                double distance = pt.DistanceTo(res.Value);
                if (distance < closest)
                {
                    closest = distance;
                    sampled = pt;
                }
            }

            // The same position means nothing to redraw.
            if (LastPoint == sampled)
            {
                return SamplerStatus.NoChange;
            }
            LastPoint = sampled;
            return SamplerStatus.OK;
        }

        /// <summary>
        /// Draws the run so far with a rubber band to LastPoint.
        /// </summary>
        protected override bool WorldDraw(Teigha.GraphicsInterface.WorldDraw draw)
        {
            if (PolylinePoints.Count == 0)
            {
                return true;
            }
            using (Polyline preview = new Polyline())
            {
                preview.Normal = m_normal;
                foreach (Point3d pt in PolylinePoints)
                {
                    preview.AddVertexAt(preview.NumberOfVertices, pt.Convert2d(m_plane), 0, 0, 0);
                }
                preview.AddVertexAt(preview.NumberOfVertices, LastPoint.Convert2d(m_plane), 0, 0, 0);
                draw.Geometry.Draw(preview);
            }
            return true;
        }

        #endregion

        #region Vertex Methods

        /// <summary>
        /// Adds a vertex inside the current run.
        /// </summary>
        public void AddInternalVertex(Point3d newPoint)
        {
            StartNextRun();
            PolylinePoints.Add(newPoint);
        }

        /// <summary>
        /// Adds a snapped end to the current run. With a second end the run is complete: it stays
        /// in PolylinePoints for the caller to draw until the next point or sample.
        /// </summary>
        public void AddSnapPoint(Point3d newPoint)
        {
            StartNextRun();
            EndPoints.Add(newPoint);
            PolylinePoints.Add(newPoint);
        }

        /// <summary>
        /// After a complete run, starts the next one at its last end, so consecutive runs share it.
        /// </summary>
        private void StartNextRun()
        {
            if (EndPoints.Count > 1)
            {
                ResetToPoint(EndPoints[EndPoints.Count - 1]);
            }
        }

        /// <summary>
        /// Starts a new run at the given point.
        /// </summary>
        public void ResetToPoint(Point3d newStart)
        {
            PolylinePoints.Clear();
            PolylinePoints.Add(newStart);
            EndPoints.Clear();
            EndPoints.Add(newStart);
        }

        #endregion
    }
}
