/*
 * Static BricsCAD commands that act on the active drawing. Most of them prompt the user for
 * entities, points or a selection, then read or change objects inside a transaction. They cover
 * several tasks: exporting an inventory to a tab-separated file, writing and deleting test XData,
 * summing polyline areas, labelling stations along a polyline, and reconciling sprinkler circles
 * with their linked sprinklers. A separate routine, HealPipes, repeatedly merges pipes whose ends
 * meet. The only state the commands share is the system variables and the drawing that the
 * commands change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;

using Bricscad.ApplicationServices;
using Bricscad.DatabaseServices;
using Bricscad.Windows;
using Teigha.Runtime;
using Bricscad.Runtime;
using Teigha.DatabaseServices;
using Teigha.LayerManager;
using Teigha.Geometry;
using Teigha.Colors;

using  ZALBENEX;
using ZALBENEX.Irrigation;
using Utility = Bricscad.ApplicationServices.Utility;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.GeometryExtensions;


using Bricscad.EditorInput;
using ZALBENEX.AutoCAD_Extensions;
using ZALBENEX.Forms;
using System.IO;




namespace ZALBENEX
{
    public static class TestCode
    {
        #region "Inventory"

        /// <summary>
        /// Builds an Inventory from the selected object ids and writes it as a tab-separated file
        /// named quantities.tsv next to the drawing.
        /// </summary>
        [CommandMethod("quantify")]
        public static void quantify()
        {
            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.MessageForAdding =
            "Select Objects to Quantify";

            // A cancelled or empty selection returns a status other than OK, so no inventory is
            // built and no file is written.
            PromptSelectionResult psr = Active.Editor.GetSelection(pso);

            if (psr.Status == PromptStatus.OK)
            {                
                string ext = ".tsv";
                ZALBENEX.Irrigation.Inventory inv = new ZALBENEX.Irrigation.Inventory(psr.Value.GetObjectIds());
                // Document.Name is a full path for a saved drawing; an unsaved drawing gives no
                // real folder, so the Documents folder is used instead.
                string folderName = System.IO.Path.GetDirectoryName(Active.Document.Name);
                if (string.IsNullOrEmpty(folderName))
                {
                    folderName = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                }
                // The separator is a hard-coded backslash: for a drawing saved in folder X the
                // result is X\quantities.tsv.
                string fileName = folderName + @"\quantities" + ext;

                inv.WriteTSVFile(fileName);
            }
        }

        #endregion

        [CommandMethod("testJoin")]
        public static void testJoin()
        {            
            // All of the work happens in the mainline model's HealLinks.
            IrrigationModel.MainlineModel().HealLinks();
        }

        #region "XData"
        [CommandMethod("TestWrite")]
        public static void TestWrite()
        {
            // The two buffers use different application names, and TestDelete names only TestApp,
            // so the TestApp2 entry is the one it is not asked to remove.
            ResultBuffer rb = new ResultBuffer(new TypedValue(AutodeskUtility.XData.CODE_APPNAME, "TestApp"), new TypedValue(AutodeskUtility.XData.CODE_STRING, "FOO"));
            ResultBuffer rb2 = new ResultBuffer(new TypedValue(AutodeskUtility.XData.CODE_APPNAME, "TestApp2"), new TypedValue(AutodeskUtility.XData.CODE_STRING, "BAR"));
           
            PromptEntityResult peo = Active.Editor.GetEntity("Select to Write Test Data:");
            if (peo.Status == PromptStatus.OK)
            {
                // Each buffer is written in its own call, one per application name, on the same
                // picked entity.
                XData.WriteXData(peo.ObjectId, rb);
                XData.WriteXData(peo.ObjectId, rb2);
            }            
        }

        [CommandMethod("TestDelete")]
        public static void TestDelete()
        {
            PromptEntityResult peo = Active.Editor.GetEntity("Select to clear Data from");
            if (peo.Status == PromptStatus.OK)
            {
                // Only data registered under the TestApp application name is targeted.
                XData.DeleteXData(peo.ObjectId, "TestApp");
            }
            
        }

        #endregion


        [CommandMethod("LayerTest")]
        public static void LayerTest()
        {
            // CLAYER holds the name of the current layer, so the command acts on whichever layer
            // is current when it runs.
            string oldLayerName = (string)Bricscad.ApplicationServices.Application.GetSystemVariable("CLAYER");

            using (Transaction tr = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
            {
                LayerTable lyrTbl = (LayerTable)tr.GetObject(Active.Database.LayerTableId, OpenMode.ForWrite);

                // The Has check keeps the indexer lookup below from running on a name that is not
                // in the table.
                if (lyrTbl.Has(oldLayerName))
                {
                    LayerTableRecord lyrTblRec =
                        tr.GetObject(lyrTbl[oldLayerName], OpenMode.ForWrite) as LayerTableRecord;

                    if (lyrTblRec != null)
                    {
                        // Only the frozen and off flags are cleared; the layer's lock state and
                        // other properties are left as they are.
                        lyrTblRec.IsFrozen = false;
                        lyrTblRec.IsOff = false;                        
                    }
                }



                tr.Commit();
            }
        }


        /// <summary>
        /// Takes its layer from one picked polyline, then sums the Area of every polyline the user
        /// selects through a filter built from that layer name.
        /// </summary>
        [CommandMethod("totalArea")]
        public static void stationArea()
        {

            PromptEntityOptions firstPoly = new PromptEntityOptions("Pick polyline to set layer filter:");
            firstPoly.SetRejectMessage("Needs to be a polyline..");

            
            // With exactMatch set to true, only the Polyline class itself is accepted, not classes
            // derived from it.
            firstPoly.AddAllowedClass(typeof(Polyline), true);
            PromptEntityResult addStation = Active.Editor.GetEntity(firstPoly);

            if (addStation.Status == PromptStatus.OK)
            {
                string layerString = "";
                // This short transaction only copies the layer name out; the entity is not kept
                // open for the selection that follows.
                using (Transaction tr = Active.TransactionManager.StartTransaction())
                {
                    Polyline pl = (Polyline)tr.GetObject(addStation.ObjectId, OpenMode.ForRead);
                    layerString = pl.Layer;
                    tr.Commit();
                }


                PromptSelectionOptions pso = new PromptSelectionOptions();
                pso.MessageForAdding = "Select Area Polylines:";



                // The hard cast in the loop below assumes that every object passing this filter is
                // a Polyline.
                PromptSelectionResult psr = Active.Editor.GetSelection(pso, Utililty.MakePolylineLayerFilter(layerString));

                if (psr.Status != PromptStatus.OK)
                {

                    return;
                }


                // For example, selected areas of 12.5 and 7.25 give 19.75, printed as "Total Area:
                // 19.75".
                double totalArea = 0;

                if (psr.Value.Count > 0)
                {
                    using (Transaction tr = Active.TransactionManager.StartTransaction())
                    {
                        foreach (SelectedObject selObj in psr.Value)
                        {
                            Polyline pl = (Polyline)tr.GetObject(selObj.ObjectId, OpenMode.ForRead);
                            totalArea += pl.Area;
                        }
                        tr.Commit();
                    }
                }

                Active.WriteMessage("Total Area: " + totalArea.ToString("F2"));
            }
        }

        /// <summary>
        /// Finds the lightweight polyline crossed near a picked point, then draws a perpendicular
        /// tick and a distance label every 50 drawing units, counting from whichever end is nearer
        /// the pick, plus a final tick that carries the total length.
        /// </summary>
        [CommandMethod("measp")]
        public static void testMeasure()
        {
            Document doc = Active.Document;
            Database db = Active.Database;
            Editor ed = Active.Editor;

            // The previous OSNAP value is kept so that every exit path can put it back.
            object osmodeOld = Bricscad.ApplicationServices.Application.GetSystemVariable("osmode");
            // OSNAP is forced to 512 for the point pick and restored before any early return or in
            // the finally block below.
            Bricscad.ApplicationServices.Application.SetSystemVariable("osmode", 512);

            // DIMTXT sets the half-size of the fence used to find the curve; zero is replaced by
            // 0.01 so that the fence still has some length.
            double textSize = (double)Bricscad.ApplicationServices.Application.GetSystemVariable("dimtxt");
            if (textSize == 0) textSize = 0.01;

            PromptPointOptions ppr = new PromptPointOptions("\nPick a point near to the start of curve: ");
            PromptPointResult res = null;
            res = ed.GetPoint(ppr);
            if (res.Status != Bricscad.EditorInput.PromptStatus.OK)
            {
                ed.WriteMessage("\nwrong point specification!");
                Bricscad.ApplicationServices.Application.SetSystemVariable("osmode", osmodeOld);
                return;
            }
            Point3d pt = res.Value;

            // For example, with textSize 2.5 and a pick at (10,10), the fence runs from (7.5,7.5)
            // to (12.5,12.5).
            Vector3d v = new Vector3d(textSize, textSize, 0);
            Point3d p1 = pt - v;
            Point3d p2 = pt + v;

            // The DxfCode.Start filter on "lwpolyline" passes only lightweight polylines to the
            // fence selection.
            TypedValue[] thetype = { new TypedValue((int)DxfCode.Start, "lwpolyline") };


            Point3dCollection pts = new Point3dCollection();
            pts.Add(p1);
            pts.Add(p2);



            SelectionFilter fil = new SelectionFilter(thetype);
            PromptSelectionResult pr = ed.SelectFence(pts, fil);
            if (pr.Status != Bricscad.EditorInput.PromptStatus.OK)
            {
                ed.WriteMessage("\nWrong selection!");
                Bricscad.ApplicationServices.Application.SetSystemVariable("osmode", osmodeOld);
                return;
            }
            if (pr.Value.Count == 0)
            {
                ed.WriteMessage("\nNothing selected!");
                Bricscad.ApplicationServices.Application.SetSystemVariable("osmode", osmodeOld);
                return;
            }

            //Start A Transaction
            Transaction tr = db.TransactionManager.StartTransaction();
            using (tr)
            {
                try
                {
                    // Get the current space
                    BlockTableRecord btr =
                        (BlockTableRecord)tr.GetObject(db.CurrentSpaceId,
                            OpenMode.ForWrite);

                    // When the fence crosses several polylines, only the first selected id is
                    // used.
                    ObjectId id = pr.Value.GetObjectIds()[0];
                    Polyline pl = tr.GetObject(id, OpenMode.ForRead) as Polyline;
                    if (pl != null)
                    {
                        ed.WriteMessage("\n{0},{1}", pl.StartPoint.X, pl.StartPoint.Y);
                    }

                    // The nearest point is measured from p1, the fence's start corner, not from
                    // the picked point itself.
                    Point3d closest = pl.GetClosestPointTo(p1, false);
                    double len = pl.Length;

                    Boolean rev = false;
                    // Chooses the counting direction: with len 300 and the nearest point at
                    // distance 220, which is more than 150, stations run from the end.
                    if (pl.GetDistAtPoint(closest) > len / 2.0)
                    {
                        rev = true;
                    }

                    // The text size sets the tick geometry: with txtSize 2.5, each tick is 20 long
                    // and its label sits 12.5 from the polyline.
                    double txtSize = db.Textsize;
                    if (txtSize == 0) txtSize = db.Dimtxt;

                    double step = 50.0;
                    // The truncation gives the number of whole steps: len 230 gives numS 4, so
                    // stations fall at 0, 50, 100, 150 and 200 before the final tick labelled
                    // 230.00. When len is an exact multiple of 50, the last station and the end
                    // tick land on the same point.
                    int numS = (int)(len / step);
                    int j = 1;
                    pl.GetPlane();
                    Line l=null;
                    DBText t=null;
                    Vector3d normal,tDiameter;
                    normal = new Vector3d();
                    Point3d ptStart=new Point3d();
                    Point3d ptEnd=new Point3d();
                    Point3d ptText=new Point3d();

                    double angle;

                    if (!rev)
                    {
                        j = 0;
                        for (; j < numS + 1; j++)
                        {
                            ptStart = pl.GetPointAtDist(step * j);
                            // The tick direction is perpendicular to the curve's tangent at the
                            // station point.
                            normal = pl.GetFirstDerivative(ptStart).GetPerpendicularVector();
                            ptEnd = (ptStart + normal * txtSize * 8.0);
                            ptText = (ptStart + normal * txtSize * 5);
                            l = new Line(ptStart, ptEnd);
                            btr.AppendEntity(l);
                            tr.AddNewlyCreatedDBObject(l, true);

                            tDiameter = l.GetFirstDerivative(ptEnd).GetPerpendicularVector();

                            t = new DBText();
                            t.Position = ptText;
                            // The label is the station distance with two decimals; for example, j
                            // = 3 gives "150.00".
                            t.TextString = String.Format("{0:f2}", j * step);
                            t.HorizontalMode = TextHorizontalMode.TextCenter;
                            t.VerticalMode = TextVerticalMode.TextBase;

                            t.AlignmentPoint = ptText;
                            // Adding pi and then flipping any angle strictly between pi/2 and
                            // 3pi/2 keeps labels readable. A tick angle of 0 becomes pi, which
                            // falls in that range and so becomes 2pi. A tick angle of pi/2 becomes
                            // 3pi/2, which is outside the range and stays.
                            angle = l.Angle + Math.PI;
                            if (angle > (Math.PI / 2.0) && angle < (3 * Math.PI / 2.0))
                            {
                                angle = angle + Math.PI;
                            }

                            t.Rotation = angle;
                            
                            btr.AppendEntity(t);
                            tr.AddNewlyCreatedDBObject(t, true);

                        }



                        // The end of the polyline always gets its own tick, labelled with the full
                        // length.
                        ptStart = pl.EndPoint;
                        normal = pl.GetFirstDerivative(ptStart).GetPerpendicularVector();
                        ptEnd = (ptStart + normal * txtSize* 8.0);
                        ptText = (ptStart + normal * txtSize * 5);
                        l = new Line(ptStart, ptEnd);
                        btr.AppendEntity(l);
                        tr.AddNewlyCreatedDBObject(l, true);

                        tDiameter = l.GetFirstDerivative(ptEnd).GetPerpendicularVector();

                        t = new DBText();
                        t.Position = ptText;
                        t.TextString = String.Format("{0:f2}", len);
                        t.HorizontalMode = TextHorizontalMode.TextCenter;
                        t.VerticalMode = TextVerticalMode.TextBase;
                        t.AlignmentPoint = ptText;
                        angle = l.Angle + Math.PI;
                        if (angle > (Math.PI / 2.0) && angle < (3 * Math.PI / 2.0))
                        {
                            angle = angle + Math.PI;
                        }
                        
                        t.Rotation = angle;

                        btr.AppendEntity(t);
                        tr.AddNewlyCreatedDBObject(t, true);

                    }

                    else
                    {


                        // The reverse branch measures the stations from the polyline's end, in
                        // descending order.
                        j = numS;
                        for (; j >= 0; j--)
                        {
                            // Positions are measured back from the end while the labels count up
                            // from it. With len 230 and j = 4, the point is at distance 30 and
                            // labelled "200.00"; j = 0 puts "0.00" at the end point.
                            ptStart = pl.GetPointAtDist(len - step * j);
                            normal = pl.GetFirstDerivative(ptStart).GetPerpendicularVector();
                            ptEnd = (ptStart + normal * txtSize * 8.0);
                            ptText = (ptStart + normal * txtSize * 5);
                            l = new Line(ptStart, ptEnd);
                            btr.AppendEntity(l);
                            tr.AddNewlyCreatedDBObject(l, true);

                            tDiameter = l.GetFirstDerivative(ptEnd).GetPerpendicularVector();


                            t = new DBText();
                            t.Position = ptText;
                            t.TextString = String.Format("{0:f2}", j * step);
                            t.HorizontalMode = TextHorizontalMode.TextCenter;
                            t.VerticalMode = TextVerticalMode.TextBase;

                            t.AlignmentPoint = ptText;
                            angle = l.Angle + Math.PI;
                            if (angle > (Math.PI / 2.0) && angle < (3 * Math.PI / 2.0))
                            {
                                angle = angle + Math.PI;
                            }
                            
                            t.Rotation = angle;

                            btr.AppendEntity(t);
                            tr.AddNewlyCreatedDBObject(t, true);

                        }



                        // In this direction the start point is the far end, so it carries the
                        // total length.
                        ptStart = pl.StartPoint;
                        normal = pl.GetFirstDerivative(ptStart).GetPerpendicularVector();
                        ptEnd = (ptStart + normal * txtSize * 8.0);
                        ptText = (ptStart + normal * txtSize * 5);
                        l = new Line(ptStart, ptEnd);
                        btr.AppendEntity(l);
                        tr.AddNewlyCreatedDBObject(l, true);

                        tDiameter = l.GetFirstDerivative(ptEnd).GetPerpendicularVector();

                        t = new DBText();
                        t.Position = ptText;
                        t.TextString = String.Format("{0:f2}", len);
                        t.HorizontalMode = TextHorizontalMode.TextCenter;
                        t.VerticalMode = TextVerticalMode.TextBase;

                        t.AlignmentPoint = ptText;
                        angle = l.Angle + Math.PI;
                        if (angle > (Math.PI / 2.0) && angle < (3 * Math.PI / 2.0))
                        {
                            angle = angle + Math.PI;
                        }
                        
                        t.Rotation = angle;

                        btr.AppendEntity(t);
                        tr.AddNewlyCreatedDBObject(t, true);
                    }

                    

                    // Queues a graphics flush so that the new lines and texts are displayed.
                    db.TransactionManager.QueueForGraphicsFlush();

                    // Save the new object to the database
                    tr.Commit();
                }
                catch (Teigha.Runtime.Exception ex)
                {
                    // Only Teigha runtime exceptions are caught. The transaction is then disposed
                    // without Commit, so none of the ticks or labels are added.
                    System.Windows.Forms.MessageBox.Show(string.Format("Error:\n{0}\nTrace:\n{1}",
                                                    ex.Message, ex.StackTrace));
                }
                finally
                {
                    // Runs on success, on a caught error and on any exception that propagates, so
                    // OSNAP is always restored once the transaction block is entered.
                    Bricscad.ApplicationServices.Application.SetSystemVariable("osmode", osmodeOld);
                }
            }
        }




        [CommandMethod("TestYesNo")]
        public static void testyesno()
        {
            // Writes the returned answer to the command line as text.
            Active.WriteMessage(Utililty.PromptUserYesNo("Draw lateral pipe on new sprinklers?", true).ToString());
        }


        [CommandMethod("FS")]
        public static void FastSelect()
        {
            PromptEntityOptions Peo;
            Peo = new PromptEntityOptions("\nPick and entity to select for:");
            PromptEntityResult Per = Active.Editor.GetEntity(Peo);

            // The early return is decided by the returned id rather than the prompt status; a
            // prompt that yields no entity returns ObjectId.Null and stops here.
            if(Per.ObjectId == ObjectId.Null)
            {                
                return;
            }

            ObjectId id = Per.ObjectId;

            // The same id is passed to both the constructor and InitControls before the form is
            // shown modally.
            FastSelectForm Test = new FastSelectForm(id);
            Test.InitControls(id);
            Bricscad.ApplicationServices.Application.ShowModalDialog(null, Test, true);
        }




        /// <summary>
        /// For each object tagged under the sprinkler-handle application name, reads the linked
        /// object id. When that id is Null the object is erased. Otherwise a circle is moved and
        /// resized to match its sprinkler.
        /// </summary>
        [CommandMethod("IR_ERASEORPHANARCS")]
        public static void EraseOrphanDesignArcs()
        {

            ObjectIdCollection ids = new ObjectIdCollection();

            ids = Active.GetAllObjectIDs(AutodeskUtility.ZALBENEX_AppName.SPRINKLER_HANDLE, true);
            int i = 0;

            // A single transaction covers every read, erase and edit, and nothing takes effect
            // until the Commit after the loop.
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (ObjectId id in ids)
                {
                    

                    ObjectId liveHandle = id.ReadObjectIdUnderAppName(AutodeskUtility.ZALBENEX_AppName.SPRINKLER_HANDLE, tr);
                    // A Null linked id is treated as an orphan, so the tagged object itself is
                    // erased.
                    if (liveHandle == ObjectId.Null)
                    {                        
                        id.Erase();
                        i++;
                    }

                    else
                    {
                        Sprinkler s = new Sprinkler(liveHandle, tr);
                        // Tagged objects that are not circles give null here and are left
                        // unchanged.
                        Circle c = tr.GetObject(id, OpenMode.ForWrite) as Circle;

                        if (c != null)
                        {
                            // The 0.00001 tolerance skips rewriting a centre that already matches
                            // its sprinkler's position to within rounding.
                            if (c.Center.DistanceTo(s.Position) > 0.00001)
                            {
                                c.Center = s.Position;
                            }
                            // Only a positive adjusted radius is applied; zero or a negative value
                            // leaves the circle's radius as it is.
                            if (s.AdjustedRadius > 0)
                            {
                                c.Radius = s.AdjustedRadius;
                            }
                        }
                    }

                }
                tr.Commit();
            }
        }
        #region "Old Heal Code"



        /// <summary>
        /// Merges pipes in passes. Each pipe seeks the one other unvisited pipe that has an end at
        /// its start or, failing that, at its end, with break points blocking the search. Only
        /// pipes that merged in a pass are tried again in the next pass.
        /// </summary>
        public static void HealPipes(List<Pipe> pipes, Point3dCollection breakPoints)
        {
            ObjectIdCollection deleteCollection = new ObjectIdCollection();

            // toCheck is shared by all passes and only shrinks, so a pipe that has been visited is
            // never offered as a mate again.
            List<Pipe> toCheck = new List<Pipe>(pipes);
            List<Pipe> checkConnected = new List<Pipe>();

            // Ends count as coincident within the global point tolerance, as PipeFactory's heal
            // matches them.
            Tolerance tol = Tolerance.Global;

            bool merged;
            
            int i = 1;
            do
            {
                
                merged = false;
                foreach (Pipe cPipe in pipes)
                {
                    // Removing the current pipe first also stops it from being found as its own
                    // mate.
                    toCheck.Remove(cPipe);

                    // A break point at the start skips the whole pipe, including its end, through
                    // continue.
                    if (breakPoints.Contains(cPipe.StartPoint, tol))
                    {
                        continue;
                    }

                    Pipe mate = FindCoincidentalMateAt(tol, toCheck, cPipe.StartPoint);                    

                    // With no mate at the start, the end is tried.
                    if (mate == null)
                    {
                        // A break point at the end only blocks the end search, which runs when the
                        // start has no unique mate.
                        if (breakPoints.Contains(cPipe.EndPoint, tol))
                        {
                            continue;
                        }

                        mate = FindCoincidentalMateAt(tol, toCheck, cPipe.EndPoint);
                    }

                    if (mate != null)
                    {
                        ObjectId id = cPipe.ObjID;

                        // A pass counts as progress only when MergeWith reports success.
                        if (cPipe.MergeWith(mate))
                        {
                            deleteCollection.Add(id);
                            checkConnected.Add(cPipe);
                            merged = true;
                        }
                    }
                }


                // The next pass considers only the pipes that merged in this pass; when none
                // merged, merged stays false and the loop ends.
                pipes = checkConnected;
                checkConnected = new List<Pipe>();

                // Because i starts at 1 and the loop continues only while i is below 1000, there
                // are at most 999 passes.
                i++;

            } while ((merged) && (i < 1000));
        }

        private static Pipe CanMerge(Pipe chkPipe, List<Pipe> pipes, Point3dCollection breakPoints)
        {


            Pipe ret = null;

            foreach (Pipe cPipe in pipes)
            {

            }

            return ret;
        }

        /// <summary>
        /// Returns the one pipe in the list whose start or end lies within tol of chkPoint, or null
        /// when there is none. At a tee where two pipes touch the point, the result is also null,
        /// so no merge happens there.
        /// </summary>
        private static Pipe FindCoincidentalMateAt(Tolerance tol, List<Pipe> pipes, Point3d chkPoint)
        {
            Pipe ret = null;

            foreach (Pipe cPipe in pipes)
            {
                if (!cPipe.StartPoint.IsEqualTo(chkPoint, tol))
                {
                    if (!cPipe.EndPoint.IsEqualTo(chkPoint, tol))
                    {
                        continue;
                    }
                }


                // A second match makes the junction ambiguous, so the search stops and reports no
                // mate.
                if (ret != null)
                {
                    return null;
                }

                ret = cPipe;
            }

            return ret;
        }

        #endregion



    }
}
