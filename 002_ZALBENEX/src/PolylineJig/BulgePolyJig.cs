using System;
using Teigha.Geometry;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using ZALBENEX.AutoCAD_Extensions;
using Polyline = Teigha.DatabaseServices.Polyline;

namespace ZALBENEX.PolylineJig
{
    /// <summary>
    /// Draws a polyline of line and arc segments, one Drag per vertex. The polyline always ends in
    /// a temporary vertex that follows the cursor; the caller's loop adds a new one after each
    /// picked point (AddDummyVertex), removes it on Enter (RemoveLastVertex) and appends the
    /// finished polyline (Append). The keywords Arc and Line switch the segment type; Undo sets
    /// IsUndoing so the caller drops the last vertex.
    /// </summary>
    public class BulgePolyJig : EntityJig
    {
        #region Fields

        /// <summary>
        /// The last sampled point, in world coordinates.
        /// </summary>
        Point3d _tempPoint;

        /// <summary>
        /// The plane of the current UCS; sampled points are converted with it to the 2D vertex
        /// coordinates.
        /// </summary>
        Plane _plane;

        /// <summary>
        /// True while the segment ending at the temporary vertex is drawn as an arc.
        /// </summary>
        bool _isArcSeg = false;

        bool _isUndoing = false;

        #endregion

        #region Constructors

        public BulgePolyJig(Matrix3d ucs) : base(new Polyline())
        {
            //Transform UCS to WCS, get the normal of our polyline
            Vector3d normal = Vector3d.ZAxis.TransformBy(ucs);
            _plane = new Plane(Point3d.Origin, normal);

            Polyline pline = Entity as Polyline;
            pline.SetDatabaseDefaults();
            pline.Normal = normal;

            // The first vertex is the temporary one; the first sample moves it to the start point.
            AddDummyVertex();
        }

        #endregion

        #region Properties

        /// <summary>
        /// True when the last Drag answered the Undo keyword; reset by the next sample.
        /// </summary>
        public bool IsUndoing
        {
            get { return _isUndoing; }
        }

        #endregion

        #region Jig Methods

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            Polyline pline = Entity as Polyline;
            // After Enter removed the only vertex, a new temporary vertex starts the next
            // polyline.
            if (pline.NumberOfVertices == 0)
            {
                AddDummyVertex();
            }
            _isUndoing = false;

            JigPromptPointOptions jigOpts = new JigPromptPointOptions();
            jigOpts.UserInputControls = (UserInputControls.Accept3dCoordinates | UserInputControls.NullResponseAccepted | UserInputControls.NoNegativeResponseAccepted);

            if (pline.NumberOfVertices == 1)
            {
                jigOpts.Message = "\nStart point of polyline: ";
            }
            else
            {
                // The last fixed vertex is the base point, so the rubber band is drawn from it.
                jigOpts.BasePoint = pline.GetPoint3dAt(pline.NumberOfVertices - 2);
                jigOpts.UseBasePoint = true;
                if (_isArcSeg)
                {
                    jigOpts.SetMessageAndKeywords("\nArc end point [Line/Undo]: ", "Line Undo");
                }
                else
                {
                    jigOpts.SetMessageAndKeywords("\nNext point [Arc/Undo]: ", "Arc Undo");
                }
            }

            PromptPointResult res = prompts.AcquirePoint(jigOpts);

            if (res.Status == PromptStatus.Keyword)
            {
                switch (res.StringResult)
                {
                    case "Arc":
                        _isArcSeg = true;
                        break;
                    case "Line":
                        _isArcSeg = false;
                        break;
                    case "Undo":
                        _isUndoing = true;
                        break;
                }
                return SamplerStatus.OK;
            }

            // A point moves the temporary vertex; Enter (None) and Escape leave the polyline as
            // it is.
            return FuzzyPlineJig.FollowPoint(res, ref _tempPoint);
        }

        protected override bool Update()
        {
            Polyline pline = Entity as Polyline;
            if (pline.NumberOfVertices == 0)
            {
                return false;
            }
            int last = pline.NumberOfVertices - 1;

            // Only the temporary last vertex moves; the fixed vertices are untouched.
            pline.SetPointAt(last, _tempPoint.Convert2d(_plane));

            if (last > 0)
            {
                // The segment into the temporary vertex starts at the previous vertex; its bulge
                // makes it a line or an arc tangent to the segment before it.
                pline.SetBulgeAt(last - 1, _isArcSeg ? TangentBulge(pline, last - 1) : 0);
            }
            return true;
        }

        #endregion

        #region Vertex Methods

        /// <summary>
        /// Adds a temporary vertex at the end of the polyline; it follows the cursor from the next
        /// sample on, and the vertex before it stays where it was picked.
        /// </summary>
        public void AddDummyVertex()
        {
            Polyline pline = Entity as Polyline;
            pline.AddVertexAt(pline.NumberOfVertices, new Point2d(0, 0), 0, 0, 0);
        }

        /// <summary>
        /// Removes the last vertex: the temporary one on Enter, or, on Undo, the temporary one so
        /// that the last picked vertex follows the cursor again. An Undo never removes the only
        /// vertex.
        /// </summary>
        public void RemoveLastVertex()
        {
            Polyline pline = Entity as Polyline;
            if (pline.NumberOfVertices == 0 || (_isUndoing && pline.NumberOfVertices == 1))
            {
                return;
            }
            pline.RemoveVertexAt(pline.NumberOfVertices - 1);
            // The segment that ended at the removed vertex no longer exists.
            if (pline.NumberOfVertices > 0)
            {
                pline.SetBulgeAt(pline.NumberOfVertices - 1, 0);
            }
        }

        /// <summary>
        /// Adds the polyline to the current space and returns its id.
        /// </summary>
        public ObjectId Append()
        {
            ObjectId id;
            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite);
                id = space.AppendEntity(Entity);
                tr.AddNewlyCreatedDBObject(Entity, true);
                tr.Commit();
            }
            return id;
        }

        /// <summary>
        /// Bulge of the segment starting at vertex index for an arc tangent to the segment before
        /// it; the first segment starts tangent to the polyline's X axis. Angles are measured in
        /// the polyline's plane, counter-clockwise about its normal, as bulges are.
        /// </summary>
        private static double TangentBulge(Polyline pline, int index)
        {
            Point2d start = pline.GetPoint2dAt(index);
            Point2d end = pline.GetPoint2dAt(index + 1);

            double tangentAngle = 0;
            if (index > 0)
            {
                Point2d prev = pline.GetPoint2dAt(index - 1);
                // The end tangent of an arc is its chord turned by half the included angle,
                // 2 * atan(bulge).
                tangentAngle = JigUtils.Atan(start.Y - prev.Y, start.X - prev.X)
                    + 2 * Math.Atan(pline.GetBulgeAt(index - 1));
            }
            double chordAngle = JigUtils.Atan(end.Y - start.Y, end.X - start.X);

            // A tangent arc turns through twice the angle between tangent and chord, and the bulge
            // is the tangent of a quarter of the included angle.
            double half = (chordAngle - tangentAngle) / 2;
            if (Math.Abs(Math.Cos(half)) < 1e-9)
            {
                return 0;
            }
            return Math.Tan(half);
        }

        #endregion
    }
}
