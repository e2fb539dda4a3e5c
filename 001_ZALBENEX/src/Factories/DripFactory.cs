/*
 * Draws poly-drip splines and manages drip flow data in the active AutoCAD drawing.
 * DrawPolyDripDrip starts a tiny spline at a picked point on the poly-drip layer, tags it with
 * pipe xdata, and lets a jig shape it. AssignDripFlows places ZALBENEX_DRIPFLOW blocks carrying a
 * GPH demand on planting blocks. TotalDripFlowsToValves then sums those demands, converts the
 * total to GPM, and stores it on a chosen control valve before redrawing its designator.
 */
using System;
using ZALBENEX.AutodeskUtility;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using ZALBENEX.AutoCAD_Extensions;
using ZALBENEX.Irrigation;
using Autodesk.AutoCAD.Runtime;

namespace ZALBENEX.Factories
{
    public static class DripFactory
    {
        public static void InsertDripRemoteControlValve()
        {
        }

        public static void InsertDripFlushCaps()
        {
        }

        public static void DrawTreeDrip()
        {

        }

        public static void DrawShrubDrip()
        {

        }

        public static void DrawPolyDripDrip(Pipe pipe = null)
        {
            // The current layer is remembered so it can be set back after drawing on the poly-drip
            // layer.
            string currentLayer = Active.GetCurrentLayer();
            Utililty.SetLayer(ZALBENEX_Settings.PolyDripLayerName, ZALBENEX_Settings.PolyDripColor, true);
            Autodesk.AutoCAD.DatabaseServices.ObjectId id = ObjectId.Null;
            PromptPointOptions ppo = new PromptPointOptions("\n Pick drip point, (enter to finish)");
            PromptPointResult ppr = Active.Editor.GetPoint(ppo);
            if (ppr.Status == PromptStatus.OK)
            {
                // The spline is seeded with fit points 0.0001 units on either side of the pick
                // plus the pick itself, giving the degree-2 spline a defined start for the jig to
                // stretch.
                Vector3d offset = new Vector3d(0.0001, 0.0001, 0);
                Point3d before = ppr.Value.Subtract(offset);
                Point3d after = ppr.Value.Add(offset);
                using (var t = Active.Document.TransactionManager.StartOpenCloseTransaction())
                {
                    BlockTableRecord space = (BlockTableRecord)t.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite);
                    using (Spline spline = new Spline(new Point3dCollection(new Point3d[] { before, after, ppr.Value }), 2, 0))
                    {
                        PipeDefinition pipeDef;
                        // If the project has no pipe definition under the poly-drip pipe setting,
                        // nothing is appended and the transaction ends uncommitted, so id stays
                        // null.
                        if (PipeFactory.ProjectPipes().TryGetValue(ZALBENEX_Settings.PolyDripPipe, out pipeDef))
                        {
                            spline.SetDatabaseDefaults();
                            ResultBuffer rb = PipeFactory.MakePolyDripXData(pipeDef);
                            XData.RegisterApps((TypedValueList)rb);
                            spline.XData = rb;
                            id = space.AppendEntity(spline);
                            t.AddNewlyCreatedDBObject(spline, true);
                            // Only an accepted jig commits; on cancel the transaction is disposed
                            // uncommitted and id is reset, so the xdata step below is skipped.
                            if (PolylineJig.SplinePolyJig.Jig(spline))
                                t.Commit();
                            else
                                id = ObjectId.Null;
                        }
                    }
                }
            }
            // After the commit the poly-drip xdata is written again through XData.WriteXData on
            // the stored id.
            if (id != ObjectId.Null)
            {
                PipeDefinition pipeDef;
                PipeFactory.ProjectPipes().TryGetValue(ZALBENEX_Settings.PolyDripPipe, out pipeDef);
                ResultBuffer rb = PipeFactory.MakePolyDripXData(pipeDef);
                XData.WriteXData(id, (TypedValueList)rb);
            }
            // The saved layer is made current again whether or not a spline was drawn.
            Utililty.SetLayer(currentLayer, 7, true);
        }

        /// <summary>
        /// Tags the selected planting blocks with a demand in GPH by inserting an ZALBENEX_DRIPFLOW
        /// block at each block's position. The flow block carries the value as xdata and as a
        /// DEMAND attribute.
        /// </summary>
        public static void AssignDripFlows()
        {
            // Block references already selected before the command are collected first. They are
            // kept only if the following selection prompt is not OK; an OK selection replaces
            // them.
            ObjectIdCollection ids = new ObjectIdCollection();
            var psr = Active.Editor.SelectImplied();
            if (psr.Status == PromptStatus.OK)
                foreach (ObjectId id in psr.Value.GetObjectIds())
                {
                    if (id.ObjectClass == RXObject.GetClass(typeof(BlockReference)))
                        ids.Add(id);
                }
            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.MessageForAdding = "\nSelect planting blocks to assign flow to:";
            psr = Active.Editor.GetSelection(pso, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.Blocks));
            if (psr.Status == PromptStatus.OK)
                ids = new ObjectIdCollection(psr.Value.GetObjectIds());
            if (ids.Count > 0)
            {
                // Zero and negative demands are refused, so every flow block carries a positive
                // GPH value.
                PromptDoubleOptions pdo = new PromptDoubleOptions("\nEnter demand for these plants(GPH)") { AllowZero = false, AllowNegative = false };
                PromptDoubleResult pdr = Active.Editor.GetDouble(pdo);
                if (pdr.Status == PromptStatus.OK)
                {
                    double demand = pdr.Value;

                    // A single pick can be widened to every block in the drawing with the same
                    // name, with Yes as the default answer.
                    if (ids.Count == 1)//user selected only one block, check database for others with the same name. 
                    {
                        string name = Utililty.GetBlockName(ids[0]);
                        if (name.Length > 0)
                        {
                            var blocks = Active.GetAllBlocksNamed(name);
                            if (blocks.Count > 1)//there were more than one block with that name
                            {
                                // F1 always shows one decimal, so a demand of 2 appears as 2.0 in
                                // this prompt.
                                PromptKeywordOptions pko = new PromptKeywordOptions(string.Format("\nOnly one block selected, do you want to assing {0}GPH to all {1} blocks named {2}?", demand.ToString("F1"), blocks.Count, name));
                                pko.Keywords.Add("Yes");
                                pko.Keywords.Add("No");
                                pko.Keywords.Default = "Yes";
                                PromptResult pr = Active.Editor.GetKeywords(pko);
                                if (pr.Status == PromptStatus.OK && pr.StringResult == "Yes")
                                    ids = blocks;
                            }
                        }
                    }

                    // Every flow block gets the same xdata: the flow app name followed by the
                    // demand as a real value.
                    TypedValueList rb = new TypedValueList(new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.POLYDRIP_FLOW),
                                                               new TypedValue(XData.CODE_REAL, demand));
                    var id = Blocks.AddBlockDef("ZALBENEX_DRIPFLOW");
                    Utililty.MakeLayer(ZALBENEX_Settings.DripFlowLayerName, 94, false);
                    var s = new Scale3d(1);
                    // The "#.#" format drops unneeded digits, so the attribute shows 2 for 2.0 and
                    // .5 for 0.5.
                    var att = new System.Collections.Generic.Dictionary<string, string> { { "DEMAND", demand.ToString("#.#") } };
                    using (var acTr = Active.Document.TransactionManager.StartLockedTransaction())
                    {
                        foreach (ObjectId oid in ids)
                        {
                            // Ids that do not open as block references give null and are skipped;
                            // openErased is passed as true.
                            BlockReference br = acTr.GetObject(oid, OpenMode.ForRead, true) as BlockReference;
                            if (br != null)
                            {
                                Blocks.InsertBlockAtPoint(id, br.Position, s, 0, ZALBENEX_Settings.DripFlowLayerName, att, rb, 256);
                            }
                        }
                        acTr.Commit();
                    }
                }
            }

        }

        public static void TotalDripFlowsToValves()
        {
            string selPmp = "\nSelect flow blocks to assign to valve:";
            // Demands are summed from the flow blocks the user selects; a total of zero or less
            // stops with a message.
            var flowIds = Active.UserSelectByAppName(ZALBENEX_AppName.POLYDRIP_FLOW, selPmp);
            double totalFlow = 0;
            foreach (var id in flowIds)
                totalFlow += XData.ReadFloat(id, ZALBENEX_AppName.POLYDRIP_FLOW);
            if (totalFlow <= 0)
            {
                Active.WriteMessage("\nNo flow blocks found, do you need to assign some?");
                return;
            }
            // Demands are stored in gallons per hour, so dividing by 60 gives GPM; for example, 90
            // GPH totals 1.5 GPM.
            totalFlow = totalFlow / 60;//in GPM
            //user pick the valve they want to assign the flow to. Could be a remote or a pipe with a bubbler valve
            PromptSelectionOptions pso = new PromptSelectionOptions() { MessageForAdding = string.Format("\nPick valve to assign flow({0}GPM):", totalFlow.ToString("F1")), SingleOnly = true };
            PromptSelectionResult psr = Active.Editor.GetSelection(pso, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.RCVsAndDesignators));
            if (psr.Status == PromptStatus.OK && psr.Value.Count > 0)
            {
                ObjectId valveId = psr.Value.GetObjectIds()[0];
                // A picked designator is replaced by the valve found from the handle stored in its
                // xdata.
                if (XData.HasAppName(valveId, ZALBENEX_AppName.DESIGNATOR))
                    valveId = Utililty.GetObjectIDFromHandle(XData.ReadString(valveId, ZALBENEX_AppName.VALVEID_HANDLE));
                if (valveId != ObjectId.Null)
                {
                    var mv = new ControlValve(valveId);
                    mv.Flow = totalFlow;
                    mv.WriteXdata();
                    // An ObjID of null after the xdata write leads to an alert and a rebuild of
                    // valve handles instead of redrawing the designator.
                    if (mv.ObjID != ObjectId.Null)
                        mv.ShowDesignator(mv.Position);
                    else
                    {
                        string msg = "There appears to be a problem with data stored in the drawing, please wait while we fix it.";
                        Active.AlertUser("Database Error", msg);
                        ValveFactory.HardRefreshValveHandles();
                    }
                }
            }
        }
    }
}
