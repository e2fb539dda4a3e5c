/*
 * Development commands exercise the project's helpers: quantity export, XData writing and
 * deletion, layer thawing, polyline area totals, measured tick marking along a polyline, a yes/no
 * prompt, a selection form and sprinkler circle clean-up. Most commands prompt the editor, open a
 * transaction, read or change entities and commit, and the prompting ones stop when a pick or
 * selection fails. The station-marking command changes OSMODE while it runs and puts the saved
 * value back on each exit path. HealPipes merges pipes whose ends touch exactly one other pipe,
 * using FindCoincidentalMateAt to reject ambiguous junctions, and re-tests only the pipes merged
 * in the previous pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.Forms;
using ZALBENEX.GeometryExtensions;
using ZALBENEX.Irrigation;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using ZALBENEX.AutoCAD_Extensions;
using Exception = Autodesk.AutoCAD.Runtime.Exception;
using Line = Autodesk.AutoCAD.DatabaseServices.Line;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;
using SelectionFilter = Autodesk.AutoCAD.EditorInput.SelectionFilter;

namespace ZALBENEX {
    public static class TestCode {

        [CommandMethod("quantify")]
        public static void quantify() {
            var pso = new PromptSelectionOptions();
            pso.MessageForAdding = "Select Objects to Quantify";
            var psr = Active.Editor.GetSelection(pso);
            if (psr.Status == PromptStatus.OK) {
                // The selected ids go into an Inventory, whose table is written as quantities.tsv
                // in the directory taken from the active document's Name.
                var inv = new Inventory(psr.Value.GetObjectIds());
                string tsvPath = Path.GetDirectoryName(Active.Document.Name) + "\\quantities.tsv";
                inv.WriteTSVFile(tsvPath);
            }
        }

        [CommandMethod("testJoin")]
        public static void testJoin() {
            // Builds the mainline model and calls HealLinks on it; no prompt or transaction is
            // opened here.
            Irrigation.IrrigationModel.MainlineModel().HealLinks();
        }

        [CommandMethod("TestWrite")]
        public static void TestWrite() {
            // Two buffers under different application names, each with one string value, so the
            // picked entity ends up carrying data for both names.
            var rb1 = new ResultBuffer(
                new TypedValue(XData.CODE_APPNAME, "TestApp"),
                new TypedValue(XData.CODE_STRING, "FOO"));

            var rb2 = new ResultBuffer(
                new TypedValue(XData.CODE_APPNAME, "TestApp2"),
                new TypedValue(XData.CODE_STRING, "BAR"));

            var per = Active.Editor.GetEntity("Select to Write Test Data:");
            if (per.Status == PromptStatus.OK) {
                XData.WriteXData(per.ObjectId, rb1);
                XData.WriteXData(per.ObjectId, rb2);
            }
        }

        [CommandMethod("TestDelete")]
        public static void TestDelete() {
            var per = Active.Editor.GetEntity("Select to clear Data from");
            if (per.Status == PromptStatus.OK) {
                // Only the TestApp name is passed, so the TestApp2 data written by TestWrite is
                // not named by this call.
                XData.DeleteXData(per.ObjectId, "TestApp");
            }
        }

        [CommandMethod("LayerTest")]
        public static void LayerTest() {
            // CLAYER holds the current layer's name; that layer is thawed and turned on only if
            // the layer table has it.
            string layer = (string) Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("CLAYER");
            using (var trx = Active.Document.TransactionManager.StartTransaction()) {

                var lt = (LayerTable) trx.GetObject(Active.Database.LayerTableId, OpenMode.ForWrite);
                if (lt.Has(layer)) {

                    var ltr = trx.GetObject(lt[layer], OpenMode.ForWrite) as LayerTableRecord;
                    if (ltr != null) {
                        ltr.IsFrozen = false;
                        ltr.IsOff = false;
                    }
                }
                trx.Commit();
            }
        }


        //gets total area from user selected polies on a user selected layer
        [CommandMethod("totalArea")]
        public static void stationArea() {

            var peo = new PromptEntityOptions("Pick polyline to set layer filter:");
            peo.SetRejectMessage("Needs to be a polyline..");
            peo.AddAllowedClass(typeof (Polyline), true);

            PromptEntityResult per = Active.Editor.GetEntity(peo);
            if (per.Status == PromptStatus.OK) {
                string layerName = "";
                // The picked polyline only supplies a layer name, and this first transaction is
                // committed before the selection prompt opens.
                using (Transaction trx = Active.TransactionManager.StartTransaction()) {
                    Polyline pline = (Polyline) trx.GetObject(per.ObjectId, OpenMode.ForRead);
                    layerName = pline.Layer;
                    trx.Commit();
                }
                var pso = new PromptSelectionOptions();
                pso.MessageForAdding = "Select Area Polylines:";

                // The filter built from that layer name restricts the second selection, and the
                // area sum runs only over what it lets through.
                var polyFilter = Utililty.MakePolylineLayerFilter(layerName);
                PromptSelectionResult acSSPrompt2 = Active.Editor.GetSelection(pso, polyFilter);
                if (acSSPrompt2.Status != PromptStatus.OK) return;

                double totalArea = 0;
                // An empty selection skips the transaction, and the message then reads Total Area:
                // 0.00.
                if (acSSPrompt2.Value.Count > 0) {
                    using (Transaction trx = Active.TransactionManager.StartTransaction()) {
                        foreach (SelectedObject selectedObject in acSSPrompt2.Value) {
                            Polyline pline = (Polyline) trx.GetObject(selectedObject.ObjectId, OpenMode.ForRead);
                            totalArea += pline.Area;
                        }
                        trx.Commit();

                    }
                }

                // F2 gives two decimals; for example, areas 10.5 and 4.25 print as Total Area:
                // 14.75.
                Active.WriteMessage("Total Area: " + totalArea.ToString("F2"));
            }
        }

        [CommandMethod("measp")]
        public static void testMeasure() {

            //Get the current document and database
            Document acDoc = Active.Document;
            Database acCurDb = Active.Database;
            var ed = Active.Editor;

            // The current OSMODE is saved and replaced with 512 while the user picks; each early
            // return below and the finally block restore the saved value.
            object osmode = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("osmode");
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("osmode", 512);
            double dimtxt = (double) Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("dimtxt");
            // A zero DIMTXT would make both fence points equal, so 0.01 is used instead.
            if (dimtxt == 0) dimtxt = 0.01;

            PromptPointOptions ppo = new PromptPointOptions("\nPick a point near to the start of curve: ");
            PromptPointResult ppr = null;
            ppr = ed.GetPoint(ppo);
            if (ppr.Status != PromptStatus.OK) {
                ed.WriteMessage("\nwrong point specification!");
                Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("osmode", osmode);
                return;
            }

            Point3d pointPick = ppr.Value;
            // The fence is a short diagonal segment through the picked point, offset by dimtxt in
            // X and Y on each side; for example, dimtxt 2.5 at (100,50) gives (97.5,47.5) to
            // (102.5,52.5).
            var tvec = new Vector3d(dimtxt, dimtxt, 0);
            Point3d p1 = pointPick - tvec;
            Point3d p2 = pointPick + tvec;

            // Only lightweight polylines crossed by the fence are selected, and the first id
            // returned is marked even when the fence crosses several.
            var typeValues = new[] {new TypedValue((int) DxfCode.Start, "lwpolyline")};

            //build a fence
            var fencePts = new Point3dCollection();
            fencePts.Add(p1);
            fencePts.Add(p2);
            var selectionFilter = new SelectionFilter(typeValues);
            PromptSelectionResult psr = (ed as Editor).SelectFence(fencePts, selectionFilter);
            if (psr.Status != PromptStatus.OK) {
                ed.WriteMessage("\nWrong selection!");
                Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("osmode", osmode);
                return;
            }
            if (psr.Value.Count == 0) {
                ed.WriteMessage("\nNothing selected!");
                Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("osmode", osmode);
                return;
            }

            Transaction t = acCurDb.TransactionManager.StartTransaction();
            using (t) {
                try {
                    BlockTableRecord curSpace = (BlockTableRecord) t.GetObject(acCurDb.CurrentSpaceId, OpenMode.ForWrite);
                    ObjectId polyLineObjId = psr.Value.GetObjectIds()[0];

                    var pline = (t.GetObject(polyLineObjId, OpenMode.ForRead) as Entity) as Polyline;

                    if (pline != null)
                        ed.WriteMessage("\n{0},{1}", pline.StartPoint.X, pline.StartPoint.Y);


                    //gets the closest point on the curve to our selected point
                    Point3d pointOnPline = pline.GetClosestPointTo(p1, false);

                    //get the entitys length for use later
                    double polyLength = pline.Length;

                    // revers becomes true when the point on the polyline nearest the fence start
                    // lies past the midpoint, and distances are then counted back from the end
                    // point; for example, on a 175-unit polyline a point at 120 gives true.
                    bool revers = false;

                    //if the closest point on the curve is more that half way reverse our direction.  
                    if (pline.GetDistAtPoint(pointOnPline) > polyLength / 2)
                        revers = true;


                    // Tick size comes from the database TEXTSIZE, falling back to its DIMTXT when
                    // that is zero; this is separate from the dimtxt system variable used above
                    // for the fence.
                    double dimension = acCurDb.Textsize;

                    if (dimension == 0)
                        dimension = acCurDb.Dimtxt;

                    // Ticks are placed every 50 drawing units, and numtics is the count of whole
                    // steps; for example, a length of 175 gives 3.
                    double distanceStep = 50;

                    int numtics = (int) (polyLength / distanceStep);
                    double angle;

                    int i = 1;

                    var trNormal = pline.GetPlane().Normal;

                    Line tline = null;
                    DBText ttext = null;

                    Vector3d vnorm;
                    Point3d p;
                    Point3d p3;
                    Point3d textPos;
                    if (!revers) {
                        i = 0;
                        // Forward pass: i runs from 0 to numtics, so a 175-unit polyline gets
                        // ticks at 0, 50, 100 and 150, each labelled with its distance from the
                        // start point.
                        while (i < numtics + 1) {
                            p = pline.GetPointAtDist(distanceStep*i);
                            // vnorm is perpendicular to the curve's tangent at p; the tick runs 8
                            // tick sizes along it, and the label is anchored 5 tick sizes out.
                            vnorm = pline.GetFirstDerivative(p).GetPerpendicularVector();


                            //calculate the endpoint of the tic
                            p3 = (p + vnorm*dimension*8);
                            textPos = (p + vnorm*dimension*5);

                            //create and add our Tic
                            tline = new Line(p, p3);
                            curSpace.AppendEntity(tline);
                            t.AddNewlyCreatedDBObject(tline, true);


                            //calculate the angle of the text
                            var tvnormLine = tline.GetFirstDerivative(p3).GetPerpendicularVector();
                            // The label angle starts opposite the tick direction; an angle between
                            // 90 and 270 degrees is turned a further half turn so the text does
                            // not read upside down.
                            angle = tline.Angle + Math.PI;

                            //create our text
                            ttext = new DBText();
                            ttext.Position = textPos;
                            ttext.TextString = string.Format("{0:f2}", i*distanceStep);
                            // With right and bottom justification AlignmentPoint is the anchor, so
                            // it is set to the same point as Position.
                            ttext.HorizontalMode = TextHorizontalMode.TextRight;
                            ttext.VerticalMode = TextVerticalMode.TextBottom;
                            ttext.AlignmentPoint = textPos;

                            //orient the text bottom left to bottom right when possible
                            if (angle > Math.PI/2 && angle < Math.PI*1.5)
                                angle = angle + Math.PI;

                            ttext.Rotation = angle;

                            //add the text
                            curSpace.AppendEntity(ttext);
                            t.AddNewlyCreatedDBObject(ttext, true);
                            i++;
                        }
                        //system rounds the points from the array input is a rare chance but we add an additional tic here to be sure
                        p = pline.EndPoint;
                        // An extra tick is always added at the end point and labelled with the
                        // full length (175.00 in the example); when the length is an exact
                        // multiple of 50, it lands on the same point as the last loop tick.
                        vnorm = pline.GetFirstDerivative(p).GetPerpendicularVector();
                        p3 = (p + vnorm*dimension*8);
                        textPos = (p + vnorm*dimension*5);
                        tline = new Line(pline.EndPoint, p3);
                        curSpace.AppendEntity(tline);
                        t.AddNewlyCreatedDBObject(tline, true);
                        tline.GetFirstDerivative(p3).GetPerpendicularVector();

                        ttext = new DBText();
                        ttext.Position = textPos;
                        ttext.TextString = string.Format("{0:f2}", polyLength);
                        ttext.HorizontalMode = TextHorizontalMode.TextRight;
                        ttext.VerticalMode = TextVerticalMode.TextBottom;
                        ttext.AlignmentPoint = textPos;
                        angle = tline.Angle + Math.PI;
                        if (angle > Math.PI/2 && angle < Math.PI*1.5)
                            angle = angle + Math.PI;
                        ttext.Rotation = angle;
                        curSpace.AppendEntity(ttext);
                        t.AddNewlyCreatedDBObject(ttext, true);
                    } else {
                        //first till i close our distance from the end point..  
                        i = numtics;
                        // Reverse pass: i runs from numtics down to 0 and points are measured back
                        // from the end, so a 175-unit polyline gets ticks at 25, 75, 125 and 175
                        // from the start, labelled 150, 100, 50 and 0.
                        while (i >= 0) {
                            p = pline.GetPointAtDist(polyLength - distanceStep*i);
                            vnorm = pline.GetFirstDerivative(p).GetPerpendicularVector();


                            //calculate the endpoint of the tic
                            p3 = (p + vnorm*dimension*8);
                            textPos = (p + vnorm*dimension*5);

                            //create and add our Tic
                            tline = new Line(p, p3);
                            curSpace.AppendEntity(tline);
                            t.AddNewlyCreatedDBObject(tline, true);


                            //calculate the angle of the text
                            tline.GetFirstDerivative(p3).GetPerpendicularVector();
                            angle = tline.Angle + Math.PI;

                            //create our text
                            ttext = new DBText();
                            ttext.Position = textPos;
                            ttext.TextString = string.Format("{0:f2}", i*distanceStep);
                            ttext.HorizontalMode = TextHorizontalMode.TextRight;
                            ttext.VerticalMode = TextVerticalMode.TextBottom;
                            ttext.AlignmentPoint = textPos;

                            //orient the text bottom left to bottom right when possible
                            if (angle > Math.PI/2 && angle < Math.PI*1.5)
                                angle = angle + Math.PI;

                            ttext.Rotation = angle;

                            //add the text
                            curSpace.AppendEntity(ttext);
                            t.AddNewlyCreatedDBObject(ttext, true);

                            i--;
                        }

                        //system rounds the points from the array input is a rare chance but we add an additional tic here to be sure
                        p = pline.StartPoint;
                        // The extra tick goes on the start point and is labelled with the full
                        // length, which is that point's distance from the end in this direction.
                        vnorm = pline.GetFirstDerivative(p).GetPerpendicularVector();
                        p3 = (p + vnorm*dimension*8);
                        textPos = (p + vnorm*dimension*5);
                        tline = new Line(pline.StartPoint, p3);
                        curSpace.AppendEntity(tline);
                        t.AddNewlyCreatedDBObject(tline, true);
                        tline.GetFirstDerivative(p3).GetPerpendicularVector();

                        ttext = new DBText();
                        ttext.Position = textPos;
                        ttext.TextString = string.Format("{0:f2}", polyLength);
                        ttext.HorizontalMode = TextHorizontalMode.TextRight;
                        ttext.VerticalMode = TextVerticalMode.TextBottom;
                        ttext.AlignmentPoint = textPos;
                        angle = tline.Angle + Math.PI;
                        if (angle > Math.PI/2 && angle < Math.PI*1.5)
                            angle = angle + Math.PI;
                        ttext.Rotation = angle;
                        curSpace.AppendEntity(ttext);
                        t.AddNewlyCreatedDBObject(ttext, true);
                    }


                    // The queued graphics flush lets the new ticks and labels appear once the
                    // transaction commits.
                    acCurDb.TransactionManager.QueueForGraphicsFlush();
                    t.Commit();
                } catch (Exception ex) {
                    // Only AutoCAD runtime exceptions are caught, since Exception is aliased
                    // above; returning from the catch disposes the transaction without Commit, so
                    // no ticks from the failed run are kept.
                    System.Windows.Forms.MessageBox.Show(string.Format("Error:\n{0}\nTrace:\n{1}", ex.Message, ex.StackTrace));
                    return;
                } finally {
                    // Runs on success, on a caught error and on any other exception, so the user's
                    // OSMODE value is always restored.
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("osmode", osmode);
                }
            }
        }


        [CommandMethod("TestYesNo")]
        public static void testyesno() {
            // Prints True or False as returned by PromptUserYesNo.
            Active.WriteMessage(Utililty.PromptUserYesNo("Draw lateral pipe on new sprinklers?", true).ToString());
        }

        [CommandMethod("FS")]
        public static void FastSelect() {
            // we need a starting point.. for use later
            var peo = new PromptEntityOptions("\nPick and entity to select for:");

            var endPoint = Active.Editor.GetEntity(peo);

            // The result's ObjectId is tested instead of its status, and a Null id ends the
            // command.
            if (endPoint.ObjectId == ObjectId.Null) return;

            ObjectId hardware = endPoint.ObjectId;

            FastSelectForm fsForm = new FastSelectForm(hardware);

            // The form receives the picked id both through its constructor and through
            // InitControls before it is shown modally with no owner window.
            fsForm.InitControls(hardware);

            Application.ShowModalDialog(null, fsForm, true);
        }


        [CommandMethod("IR_ERASEORPHANARCS")]
        public static void EraseOrphanDesignArcs() {
            var spids = new ObjectIdCollection();
            // Every object carrying SPRINKLER_HANDLE application data is collected; each stores
            // under that name an ObjectId pointing to a linked object that is read as a Sprinkler.
            spids = Active.GetAllObjectIDs(ZALBENEX_AppName.SPRINKLER_HANDLE, true);
            int count = 0;
            // One locked transaction covers the whole loop and commits once at the end.
            using (var cLockTr = Active.Document.TransactionManager.StartLockedTransaction()) {
                foreach (ObjectId sprnkId in spids) {
                    var archId = Utililty.ReadObjectIdUnderAppName(sprnkId, ZALBENEX_AppName.SPRINKLER_HANDLE, cLockTr);
                    // When no id is stored, the object is erased and counted, and the loop moves
                    // on to the next one.
                    if (archId == ObjectId.Null) {
                        Utililty.Erase(sprnkId);
                        count++;
                        continue;
                    }
                    var spid = new Sprinkler(archId, cLockTr);
                    var spnk = cLockTr.GetObject(sprnkId, OpenMode.ForWrite) as Circle;
                    if (spnk == null) continue;
                    // The circle moves to the linked Sprinkler's position only when the two differ
                    // by more than 0.00001, and its radius follows AdjustedRadius only when that
                    // is positive; objects that are not circles are skipped after the Sprinkler is
                    // built.
                    if (spnk.Center.DistanceTo(spid.Position) > .00001) {
                        spnk.Center = spid.Position;
                    }
                    if (spid.AdjustedRadius > 0) {
                        spnk.Radius = spid.AdjustedRadius;
                    }
                }
                cLockTr.Commit();
            }
        }

        /// <summary>
        /// Each pass removes every pipe in pipes from testPipes, so a pipe is never its own mate.
        /// Unless its start is a break point, the pipe then looks for exactly one other pipe
        /// touching its start, and failing that its end, if the end is not a break point. A
        /// successful MergeWith queues the pipe for the next pass; passes stop when nothing merges
        /// or after 999 passes.
        /// </summary>
        public static void HealPipes(List<Pipe> pipes, Point3dCollection breakPoints) {
            var healCollection = new ObjectIdCollection();
            var testPipes = pipes.ToList();
            var killPipes = new List<Pipe>(); ;
            // Points match within the global point tolerance. This applies to both the break point
            // checks and the mate search.
            var tol = Tolerance.Global;
            bool redo = false;
            // safe counts passes; because it is incremented before the check safe < 1000, at most
            // 999 passes run.
            int safe = 1;
            do {
                redo = false;
                foreach (Pipe testP in pipes) {// we remove ourself from our own test pipes
                    // testPipes is copied once before the first pass and never refilled, so a pipe
                    // removed here is no longer a candidate mate in any later pass.
                    testPipes.Remove(testP);
                    //check if we are a break point first
                    if (!breakPoints.Contains(testP.StartPoint, tol)) {
                        //check if we are the child to another pipe
                        var coincidental = FindCoincidentalMateAt(tol, testPipes, testP.StartPoint);
                        // With no mate at the start, the end is tried.
                        if (coincidental == null && !breakPoints.Contains(testP.EndPoint, tol)) {
                           coincidental = FindCoincidentalMateAt(tol, testPipes, testP.EndPoint);
                        }
                        if (coincidental!=null) {
                           var keeperId= testP.ObjID;
                            if (testP.MergeWith(coincidental)) {
                                // healCollection records the id the merging pipe had before
                                // MergeWith ran.
                                healCollection.Add(keeperId);
                                killPipes.Add(testP);
                                redo = true;
                            }
                        }
                    }
                }
                // Only the pipes that merged in this pass are tested again in the next pass.
                pipes = killPipes;
                killPipes = new List<Pipe>();

                safe++;
            } while (redo && safe < 1000);
        }


        private static Pipe CanMerge(Pipe chkPipe, List<Pipe> pipes , Point3dCollection breakPoints ) {
            Pipe mate = null;      
            foreach (Pipe m in pipes) {
                
            }
            return mate;
        }
        /// <summary>
        /// Returns the single pipe whose start or end equals chkPoint within tol; no match gives
        /// null, and so does a second match, for example when pipes B and D both touch the point
        /// being checked.
        /// </summary>
        private static Pipe FindCoincidentalMateAt(Tolerance tol, List<Pipe> pipes, Point3d chkPoint) {
            Pipe mate = null;
            foreach (Pipe m in pipes) {
                if(m.StartPoint.IsEqualTo(chkPoint,tol) || m.EndPoint.IsEqualTo(chkPoint, tol)){
                    if (mate != null) return null;
                    mate = m;
                }

            }
            return mate;

        }





    }
}
