/*
 * Finds the entity nearest to a picked point among those of a filtered type crossing a small
 * square window around it. The constructor stores the entity's ObjectId and a snapped point. The
 * point is a block reference's insertion position if the filter's first value is "INSERT";
 * otherwise it is the closest point on a curve. If nothing is selected, ObjId keeps its default
 * and Point stays at the input point.
 */
using ZALBENEX.AutoCAD_Extensions;
using Bricscad.EditorInput;
using System;
using System.Linq;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace ZALBENEX.AutodeskUtility
{
    public class FuzzyEntity
    {
        /// <summary>
        /// Left at its default when the window selects nothing.
        /// </summary>
        public ObjectId ObjId { get; set; }
        /// <summary>
        /// Starts as the input point and is replaced by the winner's insertion point or closest
        /// curve point.
        /// </summary>
        public Point3d Point { get; set; }

        /// <summary>
        /// Constructor for getting the nearest entity within the fuzz distance at a point
        /// </summary>
        /// <param name="pt">Initial point (ModelSpace)</param>
        /// <param name="filter">Selection filter whose first value is the entity type, e.g. INSERT for block references</param>
        /// <param name="fuzz">Distance from the point. If none is entered, 
        ///  the active fuzz(See FuzzExtensions.cs) will be used.</param>
        public FuzzyEntity(Point3d pt, SelectionFilter filter, double fuzz = 0)
        {
            Point = pt;

            // Zero means no distance was passed, so the active fuzz is used instead; a passed
            // value is used as is.
            if (fuzz == 0)
                fuzz = Active.Fuzz();

            // Builds a square of half-side fuzz in X and Y only; for pt (10,10) and fuzz 2 the
            // corners are (8,8) and (12,12).
            Vector3d v = new Vector3d(fuzz, fuzz, 0);
            Point3d c1 = pt - v;
            Point3d c2 = pt + v;

            PromptSelectionResult PSR = Active.Editor.SelectCrossingWindow(c1, c2, filter);

            if (PSR.Status == PromptStatus.OK && PSR.Value.Count > 0)
            {
                // The test is an exact, case-sensitive string match on the first filter entry
                // only, so any other filter shape takes the curve branch.
                bool isInsert = filter.GetFilter()[0].Value.Equals("INSERT");
                
                using (Transaction tr = Active.Document.TransactionManager.StartLockedTransaction())
                {
                    if (isInsert)
                    {
                        //The filter was set to Insert
                        var bEnt = (BlockReference)tr.GetObject(PSR.Value.GetObjectIds()[0], OpenMode.ForRead);
                        if (bEnt != null)
                        {
                            Point3d p = bEnt.Position;
                            this.ObjId = PSR.Value.GetObjectIds()[0];
                            double d = pt.DistanceTo(p);
                            // Starts at index 1 because the first selected block is already the
                            // current best.
                            for (int i = 1; i < PSR.Value.Count; i++)
                            {
                                BlockReference bEnti = (BlockReference)tr.GetObject(PSR.Value.GetObjectIds()[i], OpenMode.ForRead);
                                // The strict less-than keeps the earlier entity when two distances
                                // tie.
                                if (pt.DistanceTo(bEnti.Position) < d)
                                {
                                    bEnt = bEnti;
                                    this.ObjId = bEnti.ObjectId;
                                    p = bEnti.Position;
                                    d = pt.DistanceTo(p);
                                }
                            }
                            Point = p;
                        }
                        tr.Commit();
                        // Returns here so a block selection never reaches the curve search below.
                        return;
                    }
                    Curve ent = (Curve)tr.GetObject(PSR.Value.GetObjectIds()[0], OpenMode.ForRead);
                    this.ObjId = PSR.Value.GetObjectIds()[0];
                    // Passing true measures to the curve extended beyond its ends, so the point
                    // can fall outside the drawn curve.
                    Point3d ptc = ent.GetClosestPointTo(pt, true);
                    double dist = pt.DistanceTo(ptc);
                    for (int i = 1; i < PSR.Value.Count; i++)
                    {
                        Curve entc = (Curve)tr.GetObject(PSR.Value.GetObjectIds()[i], OpenMode.ForRead);
                        if ((pt.DistanceTo(entc.GetClosestPointTo(pt, true)) < dist))
                        {
                            ent = entc;
                            ptc = entc.GetClosestPointTo(pt, true);
                            dist = pt.DistanceTo(ptc);
                            this.ObjId = entc.ObjectId;
                        }
                    }
                    // Point holds the closest point on the nearest curve, not a vertex or
                    // insertion point.
                    Point = ptc;
                    tr.Commit();
                }
            }
        }
    }
}
