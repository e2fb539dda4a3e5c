using System;
using Teigha.Runtime;
using Teigha.DatabaseServices;
using Teigha.GraphicsInterface;
using Teigha.Geometry;
using Teigha.Colors;
using Bricscad.EditorInput;
//This SplineJig is designed to demonstrate how we can take the Jig of other
//AutoCAD entities.  Although it is illustrated using a Spline, the approach is the
//same for other entities.  We avoid inheritence, as by its nature we cannot always
//subclass an entity due to design and implementation patterns.

namespace ZALBENEX.PolylineJig
{
    //This is te SplineJig wrapper.  It has a public member Spline which is of
    //the actual native type Spline.
    public class SplinePolyJig : DrawJig
    {
        //Vector3d to make sure we're not going to tickle a Spline bug when adding 
        //points to the beginning of a Spline.
        static Vector3d TinyOffset = new Vector3d(0.0000000001, 0.0000000001, 0.0000000);

        //Point3d to hold our last vertex point used when begining to add a vertex at the
        //beginning of our fitpoints array on the Spline.
        Point3d mLastVertex;

        //We use this to let the jig know when a new vertex should be added.
        int mCurrentJigIndex = 3;

        //We use this bool to let the jig know when we are working on the next vertex.
        bool mNewPoint = true;

        /// <summary>
        /// Spline length from start to end parameter. It is refreshed only on draws that add a fit
        /// point, and stays zero until then, which keeps the plain prompt.
        /// </summary>
        double _length;

        //This is the native Spline being jigged.
        Spline mEntity;

        #region Constructors

        public SplinePolyJig(Spline ent) :
            //We don't set anything in the base constructor since we are wrapping our
            //Spline type in a new object which we want to expose as a public member.
            base()
        {

            mEntity = ent;

            Entity.SetDatabaseDefaults();


            //Transform the UCS to WCS
            Entity.TransformBy(Active.Editor.CurrentUserCoordinateSystem);


            // Read after TransformBy so it matches the transformed fit point, not the raw pick.
            // Index 2 is the picked point; indices 0 and 1 are the offset copies before it.
            mLastVertex = ent.GetFitPointAt(2);
        }

        #endregion

        public Spline Entity  //Spline
        {
            get
            {
                return mEntity;
            }
        }

        protected override bool WorldDraw(Teigha.GraphicsInterface.WorldDraw draw)
        {
            // Grey segment between the last two fit points. The old trait colour is restored
            // before the spline draws so the spline is not grey.
            using(Line l = new Line(Entity.GetFitPointAt(Entity.NumFitPoints - 1),
                                    Entity.GetFitPointAt(Entity.NumFitPoints - 2)))
            {
                EntityColor cr  = draw.SubEntityTraits.TrueColor;
                draw.SubEntityTraits.TrueColor = new EntityColor(170, 170, 170);
                l.WorldDraw(draw);
                draw.SubEntityTraits.TrueColor = cr;
                mEntity.WorldDraw(draw);

                using (ViewTableRecord initialView = Active.Editor.GetCurrentView())
                {
                    Active.Editor.SetCurrentView(initialView);
                }
            }

            // On the first draw after a point is accepted, a new fit point is inserted and the
            // index moves past it, so the accepted point stays fixed.
            if (mNewPoint)
            {
                Entity.InsertFitPointAt(mCurrentJigIndex++, mLastVertex);
                var curve = Entity as Teigha.DatabaseServices.Curve;
                if (curve != null)
                {
                    double start = curve.StartParam;
                    double end = curve.EndParam;
                    // Measured only here, so the prompt does not follow every cursor move.
                    _length = curve.GetDistanceAtParameter(end) - curve.GetDistanceAtParameter(start);
                }

                mNewPoint = false;
            }
            else
            {
                // Insert at the index, then drop the point before it, so the moving point is
                // replaced and the fit point count stays the same.
                Entity.InsertFitPointAt(mCurrentJigIndex, mLastVertex);
                if (Entity.NumFitPoints > mCurrentJigIndex)
                {
                    Entity.RemoveFitPointAt(mCurrentJigIndex - 1);
                }
            }

            // The leading fit points sit within 0.1 of each other until Jig removes the offset
            // copies. While that holds and there are at most four points, the final spline draw is
            // skipped.
            if (Entity.GetFitPointAt(0).DistanceTo(Entity.GetFitPointAt(1)) < 0.1)
            {
                if (Entity.GetFitPointAt(0).DistanceTo(Entity.GetFitPointAt(2)) < 0.1 && Entity.NumFitPoints <= 4)
                {
                    return true;
                }
            }

            return mEntity.WorldDraw(draw);
        }

        protected override Bricscad.EditorInput.SamplerStatus Sampler(Bricscad.EditorInput.JigPrompts prompts)
        {
            string message = "\nFit point (Enter to finish):";

            if (_length > 0)
            {
                // F1 gives one decimal, e.g. 12.345 shows as 12.3.
                message = string.Format("\nFit Point (Length {0},  (Enter to finish):", _length.ToString("F1"));
            }

            JigPromptPointOptions jigOpts = new JigPromptPointOptions(message);
            jigOpts.UserInputControls =
             (UserInputControls.Accept3dCoordinates |
                              UserInputControls.NullResponseAccepted |
                              UserInputControls.GovernedByUCSDetect);

            //We do a point without base point dependency, all of the points in the Spline are independant 
            //of eachother.
            PromptPointResult res = prompts.AcquirePoint(jigOpts);
            if (res.Status == PromptStatus.Cancel || res.Status == PromptStatus.Error)
            {
                return SamplerStatus.Cancel;
            }
            // A move under 0.1 units from the last vertex is ignored, which keeps consecutive fit
            // points from coinciding.
            if (res.Value.DistanceTo(mLastVertex) < 0.1)
            {
                return SamplerStatus.NoChange;
            }
            mLastVertex = res.Value;
            return SamplerStatus.OK;
        }

        /// <summary>
        /// Returns true only when the user ends with Enter. Cancel, Error or any exception returns
        /// false, and the caller then leaves the transaction uncommitted.
        /// </summary>
        public static bool Jig(Spline ent)
        {
            SplinePolyJig jigger = null;

                try
                {
                jigger = new SplinePolyJig(ent);
                PromptResult res;

                int count = 0;
                do
                {
                    res = Active.Editor.Drag(jigger);

                    //Initially add two points based on the selection of our curve.
                     if(count++ < 2)
                     {
                         // Each of the first two drags drops fit point 0, removing the two offset
                         // copies. Every later fit point shifts down one, so the insert index
                         // shifts with it.
                         jigger.Entity.RemoveFitPointAt(0);
                         jigger.mCurrentJigIndex--;
                     }

                    // Tells the next WorldDraw to keep the accepted point and start a new moving
                    // point.
                    jigger.mNewPoint = true;
                }
                // Enter gives None, which finishes the run.
                while (res.Status != PromptStatus.Cancel &&
                        res.Status != PromptStatus.Error &&
                        res.Status != PromptStatus.None);

                if (res.Status == PromptStatus.Cancel || res.Status == PromptStatus.Error)
                {
                    return false;
                }

                // Drops the moving fit point left over from the drag that Enter ended.
                jigger.Entity.RemoveFitPointAt(jigger.mCurrentJigIndex - 1);

            }
            catch
            {
                return false;
            }

            return true;
        }

        [CommandMethod("TestSplineJig3")]
        public static void TestSplineJig3_Method()
        {
            try
            {
                PromptPointOptions ppo = new PromptPointOptions("\nFit point (Enter to finish):");
                PromptPointResult ppr = Active.Editor.GetPoint(ppo);

                if (ppr.Status != PromptStatus.OK)
                {
                    return;
                }

                //Offset the leading points slightly so no two fit points share the same place.
                Point3d lastTmp = ppr.Value.Subtract(TinyOffset);
                // Example: a pick at (5,5,0) gives lastTmp (5-1e-10, 5-1e-10, 0) and firstTmp one
                // more offset back, so the degree-2 spline starts with three distinct fit points.
                Point3d firstTmp = lastTmp.Subtract(TinyOffset);

                Database db = Active.Database;
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    BlockTableRecord btr = (BlockTableRecord)trans.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);

                    using (Spline ent = new Spline(new Point3dCollection(new Point3d[] { firstTmp, lastTmp, ppr.Value }), 2, 0.0))
                    {
                        ent.SetDatabaseDefaults();

                        // Appended before jigging so it is database-resident during the drag. It
                        // persists only if Jig returns true and the transaction commits.
                        btr.AppendEntity(ent);
                        trans.AddNewlyCreatedDBObject(ent, true);

                        if (SplinePolyJig.Jig(ent))
                        {
                            trans.Commit();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Active.WriteMessage(ex.ToString());
            }
        }
    }
}
