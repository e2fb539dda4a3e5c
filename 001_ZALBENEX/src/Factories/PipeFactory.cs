/*
 * Builds and edits irrigation pipe polylines in the active AutoCAD drawing, tagging each with
 * extended data (XData) that records its pipe definition ID and its role: mainline, lateral,
 * sleeve or poly drip. Pipe definitions are loaded from tab-separated files into ID-keyed
 * dictionaries, and ProjectPipes picks the metric or imperial set that the sizing, sleeve and
 * drawing routines look definitions up in. The interactive commands (pick jigs, painting, labels,
 * sleeves) gather points and snap them to blocks or to existing pipes, which are split at the snap
 * point. They then hand the point lists to DrawLateralWithPoints or DrawMainlineWithPoints, which
 * bend pipes into hop arcs where new and existing pipes cross. Most database work runs in locked
 * transactions on the document returned by Active.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AcMgd = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.AutoCAD_Extensions;
using ZALBENEX.Jigs;
using ZALBENEX.PolylineJig;
using ZALBENEX.Irrigation;
using ZALBENEX.Hydraulic;
using GeometryExtensions;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;

namespace ZALBENEX.Factories
{
    /// <summary>
    /// Every member is static and reads shared state (ZALBENEX_Settings, the pipe palette's
    /// selection and the document exposed by Active), so results depend on those settings at call
    /// time.
    /// </summary>
    internal static class PipeFactory
    {
        #region Dictionary
        /// <summary>
        /// Reads each file in the given folder whose name matches *Pipe*.tsv, searching the top
        /// level only because Directory.GetFiles is called without a search option. One header line
        /// per file is skipped and every later line becomes a PipeDefinition. The first definition
        /// seen for an ID is kept, so if two files both define ID 3, whichever file GetFiles
        /// returns first wins. GetFiles does not promise any order.
        /// </summary>
        public static Dictionary<int, PipeDefinition> BuildPipeDictionary(string path)
        {
            Dictionary<int, PipeDefinition> MyPipes = new Dictionary<int, PipeDefinition>();
            string[] fileNames = Directory.GetFiles(path, "*Pipe*.tsv");
            foreach (string file in fileNames)
            {
                if (File.Exists(file))
                {
                    int lineNumber = 1;
                    // The using block closes each file even if the PipeDefinition constructor
                    // throws partway through the file.
                    using (StreamReader reader = new StreamReader(file))
                    {
                        //discard the header line
                        reader.ReadLine();
                        while (!reader.EndOfStream)
                        {
                            //read a line of text from the tsv file representing a pipe definition
                            string pipeText = reader.ReadLine();
                            lineNumber++;
                            PipeDefinition pipeDef = new PipeDefinition(pipeText);
                            // Dictionary.Add would throw on a repeated key, so the ContainsKey
                            // test is what lets later lines or files repeat an ID without failing;
                            // negative IDs are rejected here as well.
                            if (!MyPipes.ContainsKey(pipeDef.ID) && pipeDef.ID >= 0)
                            {
                                MyPipes.Add(pipeDef.ID, pipeDef);
                            }
                        }
                    }
                }
            }

            return MyPipes;
        }

        /// <summary>
        /// Returns the pipe dictionary for the current units setting.
        /// </summary>
        /// <returns></returns>
        public static Dictionary<int, PipeDefinition> ProjectPipes()
        {
            // The choice is made on every call, so changing IrrigationProject.IsMetric immediately
            // changes which definitions sizing, sleeve and drawing code look up; both dictionaries
            // live on ZALBENEX_Application and must be filled before use.
            return IrrigationProject.IsMetric ? ZALBENEX_Application.MetricPipes : ZALBENEX_Application.ImperialPipes;
        }

        /// <summary>
        /// Returns a list of pipes that use the same template as the source pipe
        /// </summary>
        /// <param name="sourcePipe"></param>
        /// <returns></returns>
        public static List<PipeDefinition> GetAllPipesInSeries(Pipe sourcePipe)
        {
            var returnCollection = new List<PipeDefinition>();
            foreach (PipeDefinition p in PipeFactory.ProjectPipes().Values)
            {
                // Matching is by PipeClass only, ignoring case under the current culture; the
                // result follows the dictionary's enumeration order, which is not sorted by size.
                if (p.PipeClass.Equals(sourcePipe.PipeClass, StringComparison.CurrentCultureIgnoreCase))
                {
                    returnCollection.Add(p);
                }
            }
            return returnCollection;
        }

        #endregion
        #region Pipe Labels

        /// <summary>
        /// Labels one irrigation pipe. The user picks a point near a pipe, then a text location,
        /// and Pipe.AddLabel attaches the label in the caller's transaction. Both label layers are
        /// created first so that either one can be used. Cancelling either prompt, or picking where
        /// no irrigation polyline is found, ends the command without changes.
        /// </summary>
        public static void PickPipeLabel(Transaction tr)
        {
            Utililty.MakeLayer(ZALBENEX_Settings.LatLabelLayer, ZALBENEX_Settings.LatLabelColor);
            Utililty.MakeLayer(ZALBENEX_Settings.MainLabelLayer, ZALBENEX_Settings.MainLabelColor);
            PromptPointResult result = Active.Editor.GetPoint("\nPick point on pipe to label:");
            if (result.Status == PromptStatus.OK)
            {
                FuzzyEntity fuzzy = new FuzzyEntity((Point3d)result.Value, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.IrrigationPolys), 0);
                // FuzzyEntity reports ObjectId.Null when no irrigation polyline lies near the
                // pick, which ends the command quietly.
                if (fuzzy.ObjId != ObjectId.Null)
                {
                    Entity pipe = tr.GetObject(fuzzy.ObjId, OpenMode.ForRead) as Entity;
                    if (pipe == null) return;

                    double height = ZALBENEX_Settings.LatLabelHeight;
                    string labelLayer = ZALBENEX_Settings.LatLabelLayer;
                    // The anchor is the point on the pipe nearest the fuzzy hit, without extending
                    // the curve, so the label leader starts on the pipe even when the click was
                    // slightly off it; the cast requires the entity to be a Curve.
                    Point3d anchor = ((Curve)pipe).GetClosestPointTo(fuzzy.Point, false);

                    // A MAIN_PIPE value above zero switches to the mainline label layer and
                    // height; any other value keeps the lateral defaults set just above.
                    if (ZALBENEX.AutodeskUtility.XData.ReadInt(fuzzy.ObjId, ZALBENEX_AppName.MAIN_PIPE) > 0)
                    {
                        labelLayer = ZALBENEX_Settings.MainLabelLayer;
                        height = ZALBENEX_Settings.MainLabelHeight;
                    }

                    string textPrompt = "\nPick label text point:";

                    PromptPointResult dimPointResult = Active.Editor.GetPoint(textPrompt);
                    if (dimPointResult.Status == PromptStatus.OK)
                    {
                        // The order matters to AddLabel: the anchor on the pipe comes first and
                        // the text point second.
                        Point3dCollection labelPointArray = new Point3dCollection() { anchor, dimPointResult.Value };
                        Pipe myPipe = new Pipe(fuzzy.ObjId);
                        myPipe.AddLabel(tr, labelLayer, null, labelPointArray);
                    }
                }
            }
        }
        #endregion

        #region Pipe sizing
        
        /// <summary>
        /// Applies the definition selected in the pipe palette to the preselected or prompted
        /// pipes. Selection happens before the transaction opens, since GetImpliedPipes may prompt
        /// the user. Each pipe not on a locked layer takes the new definition, gets its size XData
        /// and label rewritten and may be recoloured. Pipes carrying hydraulic data also lose that
        /// data and their valve's sizing, so results computed for the old size are not left behind.
        /// The commit comes only after every pipe is processed.
        /// </summary>
        public static void SetPipeSize()
        {
            if (ZALBENEX_Palettes._pipeControl.selectedPipeDef == null)
            {
                Active.WriteMessage("Select a pipe from the list to set size.");
                return;
            }
            PipeDefinition selectedDef = ZALBENEX_Palettes._pipeControl.selectedPipeDef;
            List<Pipe> selectedPipes = GetImpliedPipes();

            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (Pipe p in selectedPipes)
                {
                    // A pipe on a locked layer is reported and skipped instead of stopping the
                    // whole batch.
                    if (Utililty.ObjectLayerIsLocked(p.ObjID, tr))
                    {
                        Active.WriteMessage(string.Format("Unable to change object on locked layer {0}", Utililty.ObjectLayer(p.ObjID, tr)));
                        continue;
                    }
                    p.InheritProperties(selectedDef);
                    p.WritePipeSizeData();
                    p.UpdateLabel();
                    // ColorPipesBy == 1 is the setting for size-based colours; PickPipe uses the
                    // same test before calling ColorBySize.
                    if (ZALBENEX_Settings.ColorPipesBy == 1)
                    {
                        p.ColorBySize(tr);
                    }

                    // Only pipes whose HYDRO_PROPS XData holds more than two entries go through
                    // the hydraulic reset; other pipes keep whatever hydraulic data they have.
                    if (ZALBENEX.AutodeskUtility.XData.ReadXData(p.ObjID, ZALBENEX_AppName.HYDRO_PROPS).Count > 2)
                    {

                        HydraulicLink hLink = new HydraulicLink(p.ObjID);
                        hLink.ClearHydraulicData();
                        IrrigationModel.ClearSizedValve(ValveFactory.GetValveIDApp(p.ObjID));
                    }
                }
                tr.Commit();
            }
        }

        #endregion
        #region SelectPipes
        /// <summary>
        /// Uses the pickfirst set when it yields at least one pipe, otherwise prompts for
        /// irrigation polylines. Returns an empty list when there is no editor, when the prompt is
        /// cancelled, or when nothing selected carries pipe XData. Preselected objects that are not
        /// pipes are dropped by GetPipesFromIds, so a preselection made only of non-pipes falls
        /// through to the prompt.
        /// </summary>
        public static List<Pipe> GetImpliedPipes()
        {
            var pipesToSize = new List<Pipe>();
            if (Active.Editor == null) return pipesToSize;
            PromptSelectionResult pSelect = Active.Editor.SelectImplied();
            if (pSelect.Status == PromptStatus.OK)
                pipesToSize = PipeFactory.GetPipesFromIds(pSelect.Value.GetObjectIds());
            if (pipesToSize.Count == 0)
            {
                string promptString = "\nSelect pipes:";
                PromptSelectionOptions selOpt = new PromptSelectionOptions() { MessageForAdding = promptString };
                pSelect = Active.Editor.GetSelection(selOpt, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.IrrigationPolys));
                if (pSelect.Status == PromptStatus.OK)
                    pipesToSize = PipeFactory.GetPipesFromIds(pSelect.Value.GetObjectIds());
            }
            return pipesToSize;
        }
        /// <summary>
        /// Follows the same two-step selection as GetImpliedPipes, but wraps each hit as a
        /// HydraulicLink instead of a Pipe.
        /// </summary>
        public static List<HydraulicLink> GetImpliedLinks()
        {
            var pipesToSize = new List<HydraulicLink>();
            PromptSelectionResult pSelect = Active.Editor.SelectImplied();
            if (pSelect.Status == PromptStatus.OK)
                pipesToSize = PipeFactory.GetLinksFromIds(pSelect.Value.GetObjectIds());
            if (pipesToSize.Count == 0)
            {
                string promptString = "\nSelect pipes:";
                PromptSelectionOptions selOpt = new PromptSelectionOptions() { MessageForAdding = promptString };
                pSelect = Active.Editor.GetSelection(selOpt, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.IrrigationPolys));
                if (pSelect.Status == PromptStatus.OK)
                    pipesToSize = PipeFactory.GetLinksFromIds(pSelect.Value.GetObjectIds());
            }
            return pipesToSize;
        }
        /// <summary>
        /// Keeps the ids whose PIPE XData integer is zero or more; the Pipe objects are constructed
        /// while a locked transaction is open on the active document.
        /// </summary>
        public static List<Pipe> GetPipesFromIds(ObjectId[] pipeIds)
        {
            var returnList = new List<Pipe>();
            using( LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach(ObjectId id in pipeIds)
                {
                    if(ZALBENEX.AutodeskUtility.XData.ReadInt(id, ZALBENEX_AppName.PIPE) >= 0)
                    {
                        Pipe p = new Pipe(id);
                        returnList.Add(p);
                    }
                }
                tr.Commit();
            }
            return returnList;
        }
        /// <summary>
        /// Builds links for every id whose HYDRO_PROPS long reads as anything other than -99; no
        /// transaction is opened here.
        /// </summary>
        public static List<HydraulicLink> GetLinksFromIds(ObjectId[] pipeIds)
        {
            var returnList = new List<HydraulicLink>();
            foreach (ObjectId id in pipeIds)
            {
                if(ZALBENEX.AutodeskUtility.XData.ReadLong(id, ZALBENEX_AppName.HYDRO_PROPS) != -99L)
                {
                    HydraulicLink h = new HydraulicLink(id);
                    returnList.Add(h);
                }
            }
            return returnList;
        }
        #endregion
        #region Pipe Modification
        /// <summary>
        /// Retags an existing pipe with a new definition ID. Role tags are tried in a fixed order:
        /// MAIN_PIPE, sprinkler lateral, shrub lateral, tree lateral, poly drip. Only the first tag
        /// with a value above -1 is rewritten, together with the generic PIPE entry. For example,
        /// an entity tagged as both mainline and sprinkler lateral gets only MAIN_PIPE and PIPE
        /// updated. Returns false without changes when none of the role tags is present.
        /// </summary>
        public static bool ChangePipeIDTo(ObjectId id, int newID)
        {
            ResultBuffer newXD = new ResultBuffer(
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.PIPE),
                    new TypedValue(XData.CODE_INT, newID));
            if (XData.ReadInt(id, ZALBENEX_AppName.MAIN_PIPE) > -1)
            {
                ResultBuffer mainXD = new ResultBuffer(
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.MAIN_PIPE),
                    new TypedValue(XData.CODE_INT, newID));
                XData.WriteXData(id, mainXD);
                XData.WriteXData(id, newXD);
                // Mainline retagging also deletes the HYDRO_PROPS XData, discarding hydraulic data
                // tied to the old size; the lateral and poly drip branches leave it in place.
                XData.DeleteXData(id, ZALBENEX_AppName.HYDRO_PROPS);
                return true;
            }
            else if (XData.ReadInt(id, ZALBENEX_AppName.SPRINKLER_LATERAL_PIPE) > -1)
            {
                ResultBuffer latXD = new ResultBuffer(
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.SPRINKLER_LATERAL_PIPE),
                    new TypedValue(XData.CODE_INT, newID));
                XData.WriteXData(id, latXD);
                XData.WriteXData(id, newXD);
                string hid = XData.ReadString(id, ZALBENEX_AppName.HYDRO_PROPS);
                return true;
            }
            else if (XData.ReadInt(id, ZALBENEX_AppName.SHRUB_LATERAL_PIPE) > -1)
            {
                ResultBuffer shrubXD = new ResultBuffer(
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.SHRUB_LATERAL_PIPE),
                    new TypedValue(XData.CODE_INT, newID));
                XData.WriteXData(id, shrubXD);
                XData.WriteXData(id, newXD);
                return true;
            }
            else if (XData.ReadInt(id, ZALBENEX_AppName.TREE_LATERAL_PIPE) > -1)
            {
                ResultBuffer treeXD = new ResultBuffer(
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.TREE_LATERAL_PIPE),
                    new TypedValue(XData.CODE_INT, newID));
                XData.WriteXData(id, treeXD);
                XData.WriteXData(id, newXD);
                return true;
            }
            else if (XData.ReadInt(id, ZALBENEX_AppName.POLYDRIP_PIPE) > -1)
            {
                ResultBuffer polyXD = new ResultBuffer(
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.POLYDRIP_PIPE),
                    new TypedValue(XData.CODE_INT, newID));
                XData.WriteXData(id, polyXD);
                XData.WriteXData(id, newXD);
                return true;
            }
            return false; //Not a pipe.
        }
        /// <summary>
        /// Moves a pipe one step up its series by trying definition ID + 1. The step succeeds only
        /// when that ID is below the dictionary's entry count and the definition stored there has
        /// the same PipeClass, ignoring case. For example, a pipe with ID 4 in a dictionary of 10
        /// definitions tries ID 5. The step therefore depends on IDs within a class being
        /// consecutive and ordered by size.
        /// </summary>
        public static bool UpsizePipe(Pipe smallPipe)
        {
            int searchID = smallPipe.ID + 1;
            if (searchID < ProjectPipes().Count)
            {
                PipeDefinition searchPipe = ProjectPipes()[searchID];
                if (searchPipe.PipeClass.Equals(smallPipe.PipeClass, StringComparison.InvariantCultureIgnoreCase))
                {
                    smallPipe.InheritProperties(searchPipe);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Mirror of UpsizePipe, trying ID - 1; a target ID of zero or below is not tried, so a
        /// pipe with ID 1 or less returns false.
        /// </summary>
        public static bool DownsizePipe(Pipe bigPipe)
        {
            int searchID = bigPipe.ID - 1;
            if (searchID > 0)
            {
                PipeDefinition searchPipe = ProjectPipes()[searchID];
                if (searchPipe.PipeClass.Equals(bigPipe.PipeClass, StringComparison.InvariantCultureIgnoreCase))
                {
                    bigPipe.InheritProperties(searchPipe);
                    return true;
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Creates a lateral line from a collection of sprinkler points.  If the sprinklers can all be chained together, they will all belong
        /// to one polylien.  Otherwise each sprinkler is connected to its nearest neighbor, making a multi-polyline lateral.
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="templatePipe"></param>
        public static void LateralSprinklers(List<Point3d> nodes, PipeDefinition templatePipe, bool strip = false)
        {
            // With fewer than two points no segment can be formed, and the end-gap comparisons
            // below read points[1] and points[Count - 2].
            if (nodes.Count < 2) return;

            // If the lateral layer cannot be made, the method stops before drawing anything.
            if (!Utililty.MakeLayer(ZALBENEX_Settings.LateralLayerName, ZALBENEX_Settings.LateralColor))
            {
                return;
            }
            //Establish a bounding box
            double xMax = nodes[0].X;
            double xMin = xMax;
            double yMax = nodes[0].Y;
            double yMin = yMax;
            foreach (Point3d p in nodes)
            {
                if (p.X > xMax) xMax = p.X;
                if (p.Y > yMax) yMax = p.Y;
                if (p.X < xMin) xMin = p.X;
                if (p.Y < yMin) yMin = p.Y;
            }
            double width = Math.Abs(xMax - xMin);
            //decide whether to order the sprinkler points by x or y location
            List<Point3d> points; 
            // Points are sorted along the longer side of the bounding box, using Y when the box is
            // at least as tall as it is wide. The two end gaps are then compared, and the list is
            // reversed when the last gap is larger, so the walk starts from the end with the wider
            // spacing. Example: Y values 0, 2 and 10 give d1 = 2 and d2 = 8, so the order becomes
            // 10, 2, 0.
            if(Math.Abs(yMax - yMin) >= width)
            {
                points = nodes.OrderBy(o => o.Y).ToList();
                double d1 = Math.Abs(points[0].Y - points[1].Y);
                double d2 = Math.Abs(points[points.Count - 1].Y - points[points.Count - 2].Y);
                if(d2 > d1)
                {
                    points.Reverse();
                }
                
            }
            
            else
            {
                // Same ordering on X, used when the box is wider than it is tall.
                points = nodes.OrderBy(o => o.X).ToList();
                double d1 = Math.Abs(points[0].X - points[1].X);
                double d2 = Math.Abs(points[points.Count - 1].X - points[points.Count - 2].X);
                if (d2 > d1)
                {
                    points.Reverse();
                }
                
            }
            
            //Shuffle the points if the shortest path isn't the first or last
            points = Utililty.SortByDistance(points);
            ObjectId firstID;
            // Outside strip mode, consecutive points are chained into separate two-point laterals
            // by DrawChainedPipe.
            if (!strip)
            {
                DrawChainedPipe(templatePipe, points);
            }
            else
            {
                /*For studying the benefit of using lateral lines that don't connect to their mainline in order to improve the accuracy of the
                 * hydraulic model, the following algorithm was developed.  It is designed to minimize the number of polylines created, while
                 * trying to balance the flow between adjacent polylines, or across the lateral.
                 * Orient the lateral line from north to south.
                 * Create a polyline from the first northmost point to the second northmost point.
                 * Iterate the remaining points and create a polyline from the [0] to [2*i]
                 * Calculate - for each new polyline - the point closest to each previously created polyline.
                 * Select the closest point - from all previous polylines and all calculated points - and create a polyline between that point
                 * and the newest point.
                 * Split the closest polyline at that point.
                 * Repeat for all viable points.
                 * **/
                
                var allPolys = new List<Polyline>();
                //Create first pline
                DrawLateralWithPoints(new Point3dCollection() { points[0], points[1] }, templatePipe);
                

                // The fan and complement loops share one transaction, so the fan polylines
                // gathered in allPolys stay open while the complement loop measures them. Example
                // with five points p0..p4: the first line is p0–p1 and the fan adds p1–p3. The
                // complement then joins p2, and afterwards p4, to whichever is nearer: p0 or the
                // nearest point on a fan polyline. Each such fan polyline is split where the new
                // line meets it.
                using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
                {

                    //Create the fan
                    for (int i = 3; i < points.Count; i += 2)
                    {
                        // With i = 3, 5, … each fan line runs from points[i - 2] to points[i],
                        // linking the odd-indexed points 1–3, 3–5 and so on; the new polyline is
                        // opened in this transaction so the complement loop can measure against
                        // it.
                        firstID = DrawLateralWithPoints(new Point3dCollection() { points[i - 2], points[i] }, templatePipe);

                        Polyline pLine = tr.GetObject(firstID, OpenMode.ForRead) as Polyline;
                        allPolys.Add(pLine);
                    }
                    //Add in the complement
                    for (int i = 2; i < points.Count; i = i + 2)
                    {
                        Point3d iPoint = points[0];
                        Point3d closest = points[i];
                        Polyline closestPline = allPolys.Count > 0 ? allPolys[0] : null;
                        foreach (Polyline p in allPolys)
                        {
                            // A fan polyline replaces the current candidate only when its nearest
                            // point is strictly closer to points[i], so on a tie the earlier
                            // candidate, starting with points[0], is kept.
                            if (closest.DistanceTo(iPoint) > closest.DistanceTo(p.GetClosestPointTo(closest, false)))
                            {
                                iPoint = p.GetClosestPointTo(closest, false);
                                closestPline = p;
                            }
                        }
                        DrawLateralWithPoints(new Point3dCollection() { closest, iPoint }, templatePipe);
                        if (closestPline != null)
                        {
                            SplitPipePolyline(closestPline.ObjectId, iPoint);
                        }
                        
                    }
                    tr.Commit();
                }
            }
        }
        /// <summary>
        /// Draws one two-point lateral per consecutive pair, so four points give three separate
        /// polylines rather than one polyline with several vertices. Each call opens its own
        /// transaction, and a pair matching a crossed pipe end to end is not drawn again. At least
        /// one point is needed because chainedPoints[0] is read first.
        /// </summary>
        public static void DrawChainedPipe(PipeDefinition templatePipe, List<Point3d> chainedPoints)
        {
            Point3d lastPt;
            lastPt = chainedPoints[0];
            for (int i = 1; i < chainedPoints.Count; i++)
            {
                Point3d nextPt = chainedPoints[i];
                DrawLateralWithPoints(new Point3dCollection() { lastPt, nextPt }, templatePipe);
                lastPt = nextPt;
            }
        }

        /// <summary>
        /// Switches the current layer to the lateral layer for the painting session and restores
        /// the earlier layer afterwards. Painting runs only when the lateral pipe named in settings
        /// exists in the active dictionary. Sprinkler and valve blocks are the paint targets, and
        /// existing laterals are the targets that clicks connect to.
        /// </summary>
        public static void PaintLaterals()
        {
            string originalLayer = Active.GetCurrentLayer();
            Utililty.SetLayer(ZALBENEX_Settings.LateralLayerName, ZALBENEX_Settings.LateralColor);
            PipeDefinition templatePipe;
            if (ProjectPipes().TryGetValue(ZALBENEX_Settings.LateralPipe, out templatePipe))
            {
                UserPaintLateral(ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.SprinklerValveBlocks),
                                 ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.LateralPolys), templatePipe);
            }
            Utililty.SetLayer(originalLayer, 7);
        }
        /// <summary>
        /// Same layer handling as PaintLaterals, but drives the point-by-point PickPipe loop with
        /// DrawLateralWithPoints as the drawer, so each snapped run of points becomes a lateral.
        /// </summary>
        public static void PickLateralPipe()
        {
            string originalLayer = Active.GetCurrentLayer();
            Utililty.SetLayer(ZALBENEX_Settings.LateralLayerName, ZALBENEX_Settings.LateralColor);
            PipeDefinition templatePipe;
            if (ProjectPipes().TryGetValue(ZALBENEX_Settings.LateralPipe, out templatePipe))
            {
                PipeDrawer method = new PipeDrawer(DrawLateralWithPoints);
                PickPipe(ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.SprinklerValveBlocks),
                                 ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.LateralPolys), method, templatePipe);
            }
            Utililty.SetLayer(originalLayer, 7);
        }
        /// <summary>
        /// Draws a sleeve between two picked points. The sleeve definition starts as the settings'
        /// sleeve pipe, falling back to the palette selection. If the first pick lands on an
        /// irrigation pipe, SizedSleeveDef may replace it with a size matched to that pipe. After
        /// the sleeve is drawn, the pipe under the first pick receives CONTAINER_SLEEVE XData
        /// holding the sleeve's handle. Cancelling either prompt ends the command without drawing.
        /// </summary>
        public static void PickSleevePipe()
        {
            PipeDefinition sleevePipe;
            if (!ProjectPipes().TryGetValue(ZALBENEX_Settings.SleevePipe, out sleevePipe))
            {
                if (ZALBENEX_Palettes._pipeControl.selectedPipeDef == null)
                {
                    Active.WriteMessage("Select a pipe from the list to set size.");
                    return;
                }
                sleevePipe = ZALBENEX_Palettes._pipeControl.selectedPipeDef;
            }
            PromptPointResult result = Active.Editor.GetPoint("\nPick first sleeve point:");
            if (result.Status == PromptStatus.OK)
            {
                FuzzyEntity firstPoint = new FuzzyEntity((Point3d)result.Value, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.IrrigationPolys), 0);
                
                if (firstPoint.ObjId != ObjectId.Null)
                {
                    Pipe containedPipe = new Pipe(firstPoint.ObjId);

                    PipeDefinition contSleeveDef = SizedSleeveDef(containedPipe.PipeDefinition);
                    if (contSleeveDef != null)
                    {
                        sleevePipe = contSleeveDef;
                    }
                }
                // The second prompt rubber-bands from the first fuzzy point, so the sleeve line is
                // visible while the second point is picked.
                PromptPointOptions ppo = new PromptPointOptions("\nPick second sleeve point:")
                {
                    BasePoint = firstPoint.Point,
                    UseBasePoint = true
                };
                PromptPointResult result2 = Active.Editor.GetPoint(ppo);
                if (result2.Status == PromptStatus.OK)
                {
                    FuzzyEntity secondPoint = new FuzzyEntity((Point3d)result2.Value, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.IrrigationPolys), 0);
                    
                    string cHandle = Utililty.GetHandle(DrawSleeveWithPoints(new Point3dCollection { firstPoint.Point, secondPoint.Point }, sleevePipe)).ToString();
                    if (firstPoint.ObjId != ObjectId.Null && cHandle.Length > 2)
                    {
                        TypedValueList xd = new TypedValueList(new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.CONTAINER_SLEEVE),
                                                               new TypedValue(XData.CODE_STRING, cHandle));
                        XData.WriteXData(firstPoint.ObjId, xd);
                        

                    }
                }
            }
        }

        /// <summary>
        /// Builds a two-vertex, constant-width polyline on the sleeve layer, with a width of
        /// SleeveWidth times the drawing scale; a setting of 0.5 at scale 20 gives 10 drawing
        /// units. Points beyond the second are ignored. Returns ObjectId.Null when fewer than two
        /// points are given or the layer cannot be made. A drawn sleeve carries sleeve XData, plus
        /// a CONTAINED_PIPE entry only when containedHandle is not empty.
        /// </summary>
        public static ObjectId DrawSleeveWithPoints(Point3dCollection points, PipeDefinition pipeDef, string containedHandle = "")
        {
            ObjectId pipeID = ObjectId.Null;

            if (points.Count < 2)
            {
                return pipeID;
            }
            double width = ZALBENEX_Settings.SleeveWidth * Active.DrawingScale;
            Polyline myPline = new Polyline();
            myPline.AddVertexAt(0, points[0].Convert2D(), 0, width, width);
            myPline.AddVertexAt(1, points[1].Convert2D(), 0, width, width);
            myPline.ConstantWidth = width;
            if (!Utililty.MakeLayer(ZALBENEX_Settings.SleeveLayerName, ZALBENEX_Settings.SleeveLayerColor))
            {
                return pipeID;
            }
            myPline.Layer = ZALBENEX_Settings.SleeveLayerName;
            ResultBuffer xData = MakeSleeveXData(pipeDef, containedHandle);
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                BlockTableRecord mySpace = tr.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

                pipeID = mySpace.AppendEntity(myPline);
                tr.AddNewlyCreatedDBObject(myPline, true);
                ZALBENEX.AutodeskUtility.XData.WriteXData(pipeID, xData);
                tr.Commit();
            }
            return pipeID;
        }
        /// <summary>
        /// Picks the smallest sleeve in the default sleeve's class whose nominal size is at least
        /// twice the contained pipe's. Candidates are ordered by outer diameter, and the first one
        /// that qualifies wins; a contained nominal size of 1.5 needs a sleeve of nominal 3 or
        /// more. Returns null when the default sleeve is not in the active dictionary or no
        /// candidate is large enough. Each NominalSize read must parse as a number, otherwise
        /// double.Parse throws.
        /// </summary>
        public static PipeDefinition SizedSleeveDef(PipeDefinition containedPipe)
        {
            double innerDiameter = double.Parse(containedPipe.NominalSize);
            if (PipeFactory.ProjectPipes().TryGetValue(ZALBENEX_Settings.SleevePipe, out PipeDefinition defaultSleeve))
            {
                var sorted = from d in PipeFactory.ProjectPipes().Values.Where(def => def.PipeClass.Equals(defaultSleeve.PipeClass)).ToList()
                             orderby d.OuterDiameter ascending
                             select d;
                foreach (PipeDefinition def in sorted.ToList())
                {
                    if (double.Parse(def.NominalSize) >= innerDiameter * 2)
                    {
                        return def;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Creates one zero-width lateral through all the given points, on the lateral layer and
        /// tagged with lateral XData. Before the lateral is added, HopCrossing bends it around the
        /// pipes it crosses. Returns the new id, or ObjectId.Null when fewer than two points are
        /// given or the line was skipped as a duplicate. The default colour 256 means ByLayer.
        /// </summary>
        public static ObjectId DrawLateralWithPoints(Point3dCollection points, PipeDefinition pipeDef, int color = 256)
        {
            ObjectId pipeID = ObjectId.Null;
            Polyline myPline = new Polyline();
            if (points.Count < 2)
            {
                return ObjectId.Null;
            }
            for (int i = 0; i < points.Count; i++)
            {
                Point2d p = new Point2d(points[i].X, points[i].Y);
                myPline.AddVertexAt(i, p, 0, 0, 0);
            }
            Utililty.MakeLayer(ZALBENEX_Settings.LateralLayerName, ZALBENEX_Settings.LateralColor);
            ResultBuffer xData = MakeLateralXData(pipeDef);
            // XData app names must be registered in the drawing before XData using them can be set
            // on an entity, so RegisterApps runs before the XData property is assigned.
            XData.RegisterApps(xData);
            myPline.XData = xData;
            myPline.Layer = ZALBENEX_Settings.LateralLayerName;
            myPline.ColorIndex = color;

            // The fence along the new points finds the mainlines and laterals it crosses; both
            // lists are merged so that one pass handles the duplicate check and the hops.
            ObjectIdCollection pipeSelection = Active.FenceSelect(points, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.MainlinePolys));
            ObjectIdCollection polySelection = Active.FenceSelect(points, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.LateralPolys));
            foreach (ObjectId id in polySelection)
            {
                pipeSelection.Add(id);
            }
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                bool skipMe = false; //proposed line already exists.
                foreach (ObjectId oid in pipeSelection)
                {
                    Polyline cPipe = tr.GetObject(oid, OpenMode.ForWrite) as Polyline;
                    // Only end points are compared, within 0.001 and in either direction, so a
                    // crossed pipe with the same two ends but different interior vertices also
                    // counts as already present.
                    if (cPipe.StartPoint.DistanceTo(myPline.StartPoint) < 0.001 && cPipe.EndPoint.DistanceTo(myPline.EndPoint) < 0.001)
                    {
                        skipMe = true;
                    }
                    if (cPipe.StartPoint.DistanceTo(myPline.EndPoint) < 0.001 && cPipe.EndPoint.DistanceTo(myPline.StartPoint) < 0.001)
                    {
                        skipMe = true;
                    }
                }
                if (!skipMe)
                {
                    if (pipeSelection.Count > 0)
                    {
                        HopCrossing(pipeSelection, myPline);
                    }

                    BlockTableRecord mySpace = tr.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

                    pipeID = mySpace.AppendEntity(myPline);
                    tr.AddNewlyCreatedDBObject(myPline, true);
                }
                // Queues a redraw so the new lateral shows while an interactive command such as
                // painting is still running.
                tr.TransactionManager.QueueForGraphicsFlush();
                tr.Commit();
            }
            return pipeID;
        }
        /// <summary>
        /// Bends the new polyline hopper, not yet in the database, around each crossing with the
        /// given pipes. A crossing is hopped only when the crossed pipe's segment there has a bulge
        /// below 0.001. It must also lie more than 0.1 from both ends of hopper, so a lateral that
        /// merely ends on a pipe gets no hop at that joint. An exception at one crossing is
        /// swallowed, so the remaining crossings are still processed.
        /// </summary>
        private static void HopCrossing(ObjectIdCollection xIDs, Polyline hopper)
        {
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (ObjectId o in xIDs)
                {
                    Polyline tPoly = tr.GetObject(o, OpenMode.ForRead, false) as Polyline;
                    if (tPoly == null) continue;
                    Point3dCollection xPoints = new Point3dCollection();
                    // Intersections are found on both curves as they stand, without extending
                    // either one.
                    tPoly.IntersectWith(hopper, Intersect.OnBothOperands, xPoints, IntPtr.Zero, IntPtr.Zero);
                    foreach (Point3d crosser in xPoints)
                    {
                        try
                        {
                            int segment = tPoly.SegmentIndexAt(crosser);
                            if (tPoly.GetBulgeAt(segment) < 0.001)
                            {
                                if (crosser.DistanceTo(hopper.StartPoint) > 0.1 && crosser.DistanceTo(hopper.EndPoint) > 0.1)
                                {
                                    HopPolylineAtPoint(crosser, hopper);
                                }
                            }
                        }
                        catch (System.Exception)
                        {
                            //Not crashable at this time.
                        }
                    }
                }
                tr.Commit();
            }
        }
        /// <summary>
        /// Creates a mainline whose width is MainLineWidth times the drawing scale, with mainline
        /// XData, on the mainline layer. Unlike a new lateral, the new mainline stays straight; the
        /// laterals it crosses are hopped instead, at crossings on segments with a bulge below 0.1.
        /// A crossing is skipped only when it lies within the hop radius of both ends of the new
        /// mainline. Returns Null for fewer than two points or a null definition.
        /// </summary>
        public static ObjectId DrawMainlineWithPoints(Point3dCollection points, PipeDefinition myPipe, int color = 256)
        {
            ObjectId pipeID = ObjectId.Null;
            Polyline myPline = new Polyline();
            if (points.Count < 2 || myPipe == null)
            {
                return ObjectId.Null;
            }
            for (int i = 0; i < points.Count; i++)
            {
                Point2d p = new Point2d(points[i].X, points[i].Y);
                myPline.AddVertexAt(i, p, 0, 0, 0);
            }
            myPline.ConstantWidth = Active.DrawingScale * ZALBENEX_Settings.MainLineWidth;
            ResultBuffer xData = MakeMainlineXData(myPipe);
            XData.RegisterApps(xData);
            myPline.XData = xData;
            myPline.Layer = ZALBENEX_Settings.MainLineLayerName;
            myPline.ColorIndex = color;
            
            ObjectIdCollection pipeSelection = Active.FenceSelect(points, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.LateralPolys));
            
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (ObjectId oid in pipeSelection)
                {
                    Point3dCollection xPoints = new Point3dCollection();
                    // Each crossed lateral is opened for write because HopPolylineAtPoint edits
                    // its vertices in place.
                    var lateral = tr.GetObject(oid, OpenMode.ForWrite) as Polyline;
                    lateral.IntersectWith(myPline, Intersect.OnBothOperands, xPoints, IntPtr.Zero, IntPtr.Zero);
                    double hopSize = Active.PipeHopRadius();
                    foreach (Point3d crosser in xPoints)
                    {
                        try
                        {
                            int segment = lateral.SegmentIndexAt(crosser);
                            if (lateral.GetBulgeAt(segment) < 0.1)
                            {
                                if (crosser.DistanceTo(myPline.StartPoint) > Active.PipeHopRadius() || crosser.DistanceTo(myPline.EndPoint) > Active.PipeHopRadius())
                                {
                                    HopPolylineAtPoint(crosser, lateral);
                                }
                            }
                        }
                        catch (System.Exception)
                        {
                            //Not a crashable offense.
                        }
                    }
                }
                BlockTableRecord mySpace = tr.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                pipeID = mySpace.AppendEntity(myPline);
                tr.AddNewlyCreatedDBObject(myPline, true);
                tr.Commit();
            }
            return pipeID;
        }

        /// <summary>
        /// Creates a constant-width poly drip polyline, PolyDripWidth times the drawing scale,
        /// tagged with poly drip XData; its layer and colour are not set in this method.
        /// </summary>
        public static ObjectId DrawPolyDripWithPoints(Point3dCollection points, PipeDefinition myPipe )
        {
            ObjectId pipeID = ObjectId.Null;
            if (points.Count < 2)
            {
                return ObjectId.Null;
            }
            Polyline myPline = new Polyline();
            for (int i = 0; i < points.Count; i++)
            {
                Point2d p = new Point2d(points[i].X, points[i].Y);
                myPline.AddVertexAt(i, p, 0, 0, 0);
            }
            myPline.ConstantWidth = Active.DrawingScale * ZALBENEX_Settings.PolyDripWidth;
            ResultBuffer xData = PipeFactory.MakePolyDripXData(myPipe);
            XData.RegisterApps(xData);
            myPline.XData = xData;
            
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                BlockTableRecord mySpace = tr.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                pipeID = mySpace.AppendEntity(myPline);
                tr.AddNewlyCreatedDBObject(myPline, true);
                tr.Commit();
            }
            return pipeID;
        }

        #region Pipe Hops

        /// <summary>
        /// Lets the user hop a pipe by hand. Only polylines pass the prompt, and nothing happens
        /// unless the pick also carries PIPE XData. The hop is centred on the point of the polyline
        /// nearest the pick.
        /// </summary>
        public static void UserPickPipeHop()
        {
            PromptEntityOptions peo = new PromptEntityOptions("\nPick a pipe to hop:");
            peo.SetRejectMessage("Gotta be a polyline!");
            peo.AddAllowedClass(typeof(Polyline), true);
            PromptEntityResult per = Active.Editor.GetEntity(peo);
            if (per.Status == PromptStatus.OK && XData.HasAppName(per.ObjectId, ZALBENEX_AppName.PIPE))
            {
                using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
                {
                    Polyline cPoly = tr.GetObject(per.ObjectId, OpenMode.ForWrite) as Polyline;
                    if (cPoly != null)
                    {
                        HopPolylineAtPoint(per.PickedPoint, cPoly);
                    }
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Inserts a half-circle hop centred on the point of myPolyline nearest hopPoint. The
        /// method finds that point's distance along the curve and takes the points one hop radius
        /// before and after it. It inserts them as two vertices after the segment's start vertex,
        /// the first with bulge ±1, so the span between them becomes a half circle. With hop radius
        /// 1 and a crossing 4 units along a straight 10-unit segment, the vertices land at 3 and 5
        /// units. Near the curve's start the window is clamped at 0, and near its end it is shifted
        /// to finish at the curve's length.
        /// </summary>
        private static void HopPolylineAtPoint(Point3d hopPoint, Polyline myPolyline)
        {
            if (myPolyline == null) return;
            try
            {
                Point3d closePoint = myPolyline.GetClosestPointTo(hopPoint, false);
                double pointDist = myPolyline.GetDistAtPoint(closePoint);
                double parameter = myPolyline.GetParameterAtPoint(closePoint);
                double cWidth = myPolyline.ConstantWidth;
                double firstDist = pointDist - Active.PipeHopRadius();
                if (firstDist < 0) firstDist = 0;
                Point3d firstPoint = myPolyline.GetPointAtDist(firstDist);
                double secondDist = firstDist + 2 * Active.PipeHopRadius();
                if (secondDist > myPolyline.Length)
                {
                    secondDist = myPolyline.Length;
                    firstDist = secondDist - 2 * Active.PipeHopRadius();
                }
                Point3d secondPoint = myPolyline.GetPointAtDist(secondDist);
                if (firstDist < 0) firstDist = 0;
                // Bulge 1 draws a counterclockwise half circle; flipping the sign when the hop
                // runs toward smaller X keeps the arc on the same side of the pipe whichever way
                // the pipe was drawn.
                int bulgeMe = 1;
                if (firstPoint.X > secondPoint.X)
                {
                    bulgeMe = -1;
                }
                // On a polyline the floor of a curve parameter is the index of the segment the
                // point lies on, so comparing these three values shows whether the hop window
                // starts or ends on a different segment from the crossing.
                int firstParam = (int)Math.Floor(myPolyline.GetParameterAtPoint(firstPoint));
                int lastParam = (int)Math.Floor(myPolyline.GetParameterAtPoint(secondPoint));
                int intParameter = (int)Math.Floor(myPolyline.GetParameterAtPoint(closePoint));
                myPolyline.AddVertexAt(intParameter + 1, firstPoint.Convert2D(), bulgeMe, 0, 0);
                myPolyline.AddVertexAt(intParameter + 2, secondPoint.Convert2D(), 0, 0, 0);
                // When the window reaches into the next segment, the existing vertex now sitting
                // just after the two new ones (index intParameter + 3) lies inside the hop and is
                // removed. Likewise, the crossing segment's start vertex is removed when the
                // window begins on an earlier segment.
                if (intParameter < lastParam)
                {
                    myPolyline.RemoveVertexAt(intParameter + 3);
                }
                if (intParameter > firstParam)
                {
                    myPolyline.RemoveVertexAt(intParameter);
                }
                // The new vertices were added with zero start and end widths, so the saved
                // constant width is applied again to keep the pipe's width uniform.
                myPolyline.ConstantWidth = cWidth;
            }
            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {
                // Only InvalidInput produces a message; any other AutoCAD runtime exception is
                // caught without one.
                if (e.ErrorStatus == ErrorStatus.InvalidInput)
                {
                    Active.WriteMessage("Problem creating pipehop.");
                }
            }
        }

        #endregion

        /// <summary>
        /// Prompts for sprinkler or valve blocks, collects their insertion points and passes them
        /// to LateralSprinklers with the settings' lateral pipe; stripseries selects the strip
        /// layout. Nothing is drawn when the selection is cancelled or the lateral pipe is not in
        /// the active dictionary.
        /// </summary>
        public static void LatMultiple(bool stripseries = false)
        {
            PromptSelectionResult result = Active.Editor.GetSelection(ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.SprinklerValveBlocks));
            if (result.Status == PromptStatus.OK)
            {
                var selIds = new ObjectIdCollection(result.Value.GetObjectIds());
                var sprinklerPoints = new List<Point3d>();
                //Get an Object from the ID
                using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
                {
                    foreach (ObjectId id in selIds)
                    {
                        BlockReference sprinkler = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
                        sprinklerPoints.Add(sprinkler.Position);
                    }
                    tr.Commit();
                }
                if (ProjectPipes().TryGetValue(ZALBENEX_Settings.LateralPipe, out PipeDefinition templatePipe))
                { 
                    LateralSprinklers(sprinklerPoints, templatePipe, stripseries);
                }
            }
        }
        /// <summary>
        /// Shared loop for drawing pipes point by point. Each accepted jig point is snapped inside
        /// a fuzz-sized window, first to the nearest block of blockFilter by insertion point.
        /// Failing that, it snaps to the nearest point on a polyline of polylineFilter, and that
        /// polyline is split there. When a snap happens and the jig holds at least two points,
        /// pipeDrawer draws them and the jig restarts from the snap point. PICKSTYLE is set to 0
        /// for the loop and restored afterwards.
        /// </summary>
        private static void PickPipe(SelectionFilter blockFilter, SelectionFilter polylineFilter, PipeDrawer pipeDrawer, PipeDefinition templatePipe)
        {
            Matrix3d ucs = Active.Editor.CurrentUserCoordinateSystem;
            short Mode = Convert.ToInt16(AcMgd.GetSystemVariable("PICKSTYLE"));
            AcMgd.SetSystemVariable("PICKSTYLE", 0);

            // 256 is ByLayer; with size colouring switched on, the template's inner diameter
            // chooses the colour instead.
            int colorIndex = 256; 
            if (ZALBENEX_Settings.ColorPipesBy == 1)
            {
                colorIndex = PipeFactory.ColorBySize(templatePipe.InnerDiameter);
            }
            FuzzyPlineJig plineJig = new FuzzyPlineJig(ucs);

            bool Status = true;
            bool busted = false;

            do
            {
                PromptResult jigResult = Active.Document.Editor.Drag(plineJig);
                Status = jigResult.Status == PromptStatus.OK;

                bool snapped = false;
                Point3d testPoint = new Point3d(0, 0, 0);
                if (Status)
                {
                    Point3d lastPoint = plineJig.TempPoint;
                    // The search window extends Active.Fuzz() each way in X and Y from the cursor,
                    // so each side is twice the fuzz value.
                    Vector3d fuzzy = new Vector3d(Active.Fuzz(), Active.Fuzz(), 0);
                    Point3d corner1 = lastPoint - fuzzy;
                    Point3d corner2 = lastPoint + fuzzy;
                    testPoint = lastPoint;
                    if (blockFilter != null)
                    {
                        PromptSelectionResult blockResult = Active.Editor.SelectCrossingWindow(corner2, corner1, blockFilter);
                        if (blockResult.Status == PromptStatus.OK && blockResult.Value.Count > 0)
                        {
                            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
                            {
                                BlockReference blk = tr.GetObject(blockResult.Value.GetObjectIds()[0], OpenMode.ForRead) as BlockReference;
                                double distance = blk.Position.DistanceTo(lastPoint);
                                for(int i = 1; i < blockResult.Value.Count - 1; i++)
                                {
                                    BlockReference tempBlk = tr.GetObject(blockResult.Value.GetObjectIds()[i], OpenMode.ForRead) as BlockReference;
                                    // A later block replaces the current choice only when its
                                    // insertion point is strictly closer to the cursor.
                                    if (lastPoint.DistanceTo(tempBlk.Position) < distance)
                                    {
                                        distance = lastPoint.DistanceTo(tempBlk.Position);
                                        blk = tempBlk;
                                    }
                                }
                                testPoint = blk.Position;
                                snapped = true;
                                tr.Commit();
                            }
                        }
                    }
                    if(!snapped && polylineFilter != null)
                    {
                        PromptSelectionResult polyResult = Active.Editor.SelectCrossingWindow(corner1, corner2, polylineFilter);
                        if (polyResult.Status == PromptStatus.OK && polyResult.Value.Count > 0)
                        {
                            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
                            {
                                Polyline pLine = tr.GetObject(polyResult.Value.GetObjectIds()[0], OpenMode.ForRead) as Polyline;
                                Point3d closestPt = pLine.GetClosestPointTo(lastPoint, true);
                                double distance = lastPoint.DistanceTo(closestPt);
                                for (int i = 1; i < polyResult.Value.Count - 1; i++)
                                {
                                    Polyline tempPline = tr.GetObject(polyResult.Value.GetObjectIds()[i], OpenMode.ForRead) as Polyline;
                                    if (lastPoint.DistanceTo(tempPline.GetClosestPointTo(lastPoint, true)) < distance)
                                    {
                                        pLine = tempPline;
                                        closestPt = tempPline.GetClosestPointTo(lastPoint, true);
                                        distance = lastPoint.DistanceTo(closestPt);
                                    }
                                }
                                testPoint = closestPt;
                                // Splitting the hit polyline at the snap point gives the new pipe
                                // a real end to join, rather than a point partway along an
                                // existing pipe.
                                PipeFactory.SplitPipePolyline(pLine.ObjectId, closestPt);
                                snapped = true;
                                tr.Commit();
                            }
                        }
                    }
                    // The vertex is added even when nothing snapped, so free picks become interior
                    // vertices of the next pipe drawn.
                    plineJig.AddVertex(testPoint);
                }
                // Drawing waits for a snap, so a run of free picks is drawn only once it ends on a
                // block or a pipe, or when the user presses Enter.
                if (plineJig.SnapPoints.Count > 1 & snapped)
                {
                    if (pipeDrawer != null)
                    {
                        pipeDrawer(plineJig.SnapPoints, templatePipe, colorIndex);
                    }

                    plineJig.ResetToPoint(testPoint);
                }
                // PromptStatus.None comes from pressing Enter with no point; it ends the loop and
                // triggers the final draw below, while cancelling ends the loop without drawing.
                busted = jigResult.Status == PromptStatus.None;

            } while (Status && !busted);

            AcMgd.SetSystemVariable("PICKSTYLE", Mode);
            if (busted)
            {
                if (pipeDrawer != null)
                {
                    pipeDrawer(plineJig.SnapPoints, templatePipe, colorIndex);
                }
            }
        }
        /// <summary>
        /// Breaks a polyline into pieces at breakPoint, adds each piece to the current space and
        /// erases the source polyline, all in one transaction. Returns false without changes when
        /// the id is erased, the object is not a polyline, or BreakAtPoint returns any null piece;
        /// returns true after a split.
        /// </summary>
        public static bool SplitPipePolyline(ObjectId objID, Point3d breakPoint)
        {
            if (objID.IsErased)
            {
                return false;
            }
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                Polyline myPline = tr.GetObject(objID, OpenMode.ForWrite, false) as Polyline;
                if (myPline == null)
                {
                    tr.Commit();
                    return false;
                }
                var splits = myPline.BreakAtPoint(breakPoint);
                if (!splits.Contains(null))
                {
                    BlockTableRecord bctFromSplit = tr.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                    foreach(var o in splits)
                    {
                        bctFromSplit.AppendEntity(o as Entity);
                        tr.AddNewlyCreatedDBObject(o, true);
                    }
                    myPline.Erase(true);
                    tr.Commit();
                    return true;
                }
                tr.Commit();
                return false;
            }
        }


        /// <summary>
        /// Moves lateral ends from fromPt to toPt inside the caller's transaction. Each lateral
        /// found in a fuzz window around fromPt with an end within 0.01 of fromPt is erased. It is
        /// recorded as a straight line from toPt to its far end, dropping its interior vertices.
        /// The recorded lines are redrawn with the settings' lateral pipe and their ids returned.
        /// Example: a lateral from (0,0) to (10,0), with fromPt (0,0) and toPt (0,2), becomes a
        /// line from (0,2) to (10,0).
        /// </summary>
        public static ObjectIdCollection TweakLateralPipes(Point3d fromPt, Point3d toPt, Transaction tr)
        {
            ObjectIdCollection resultSelection = new ObjectIdCollection();
            Vector3d fuzzy = new Vector3d(Active.Fuzz(), Active.Fuzz(), 0);
            Point3d corner1 = fromPt - fuzzy;
            Point3d corner2 = fromPt + fuzzy;
            SelectionFilter polylineFilter = ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.LateralPolys);
            PromptSelectionResult polyResult = Active.Editor.SelectCrossingWindow(corner2, corner1, polylineFilter);
            if (polyResult.Status == PromptStatus.OK && polyResult.Value.Count > 0)
            {
                var remakeList = new List<Point3dCollection>();
                for (int i = 0; i < polyResult.Value.Count; i++)
                {
                    Polyline pLine = tr.GetObject(polyResult.Value.GetObjectIds()[i], OpenMode.ForWrite) as Polyline;
                    if (pLine == null)
                    {
                        continue;
                    }
                    var remadePoints = new Point3dCollection(){toPt};
                    if(pLine.StartPoint.DistanceTo(fromPt) < 0.01 || pLine.EndPoint.DistanceTo(fromPt) < 0.01)
                    {
                        // Whichever end is nearer fromPt is the one that moves; the far end is
                        // kept as the second point.
                        if(pLine.StartPoint.DistanceTo(fromPt) < pLine.EndPoint.DistanceTo(fromPt))
                        {
                            remadePoints.Add(pLine.EndPoint);
                        }
                        else
                        {
                            remadePoints.Add(pLine.StartPoint);
                        }
                        remakeList.Add(remadePoints);
                        pLine.Erase();
                    }
                }
                PipeDefinition templatePipe;
                if (PipeFactory.ProjectPipes().TryGetValue(ZALBENEX_Settings.LateralPipe, out templatePipe))
                {
                    foreach(var pointArray in remakeList)
                    {
                        resultSelection.Add(PipeFactory.DrawLateralWithPoints(pointArray, templatePipe));
                    }
                }
            }
            return resultSelection;
        }



        /// <summary>
        /// Painting jig for laterals. Every block matching blockFilter is passed to
        /// PaintPolylineDrawJig as a candidate end point. An accepted point near a polyline of
        /// polylineFilter snaps to the nearest point on it and splits it there. Once the jig has
        /// two or more end points, a lateral is drawn through the jig's polyline points. Points
        /// that snap to nothing become interior vertices. Enter draws the remaining points, cancel
        /// does not, and PICKSTYLE is restored afterwards.
        /// </summary>
        private static void PaintPipeJig(
        SelectionFilter blockFilter, SelectionFilter polylineFilter, PipeDefinition templatePipe)
        {
            Matrix3d UCS = Active.Editor.CurrentUserCoordinateSystem;
            double viewTwist = Active.ViewTwist();
            Point3dCollection endPoints = new Point3dCollection();
            PromptSelectionResult result = Active.Editor.SelectAll(blockFilter);
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (ObjectId oid in result.Value.GetObjectIds())
                {
                    BlockReference br = tr.GetObject(oid, OpenMode.ForRead) as BlockReference;
                    endPoints.Add(br.Position);
                }
                tr.Commit();
            }

            //Set some running variables
            short Mode = Convert.ToInt16(AcMgd.GetSystemVariable("PICKSTYLE"));
            AcMgd.SetSystemVariable("PICKSTYLE", 0);
            PaintPolylineDrawJig plineJig = new PaintPolylineDrawJig(UCS, endPoints, templatePipe, 5);
            bool Status = true;
            bool busted = false;
            do
            {
                PromptResult jigResult = Active.Document.Editor.Drag(plineJig);
                Status = jigResult.Status == PromptStatus.OK;
                bool snapped = false;

                if (Status)
                {
                    Point3d lastPoint = plineJig.LastPoint;
                    Vector3d fuzzy = new Vector3d(Active.Fuzz(), Active.Fuzz(), 0);
                    Point3d corner1 = lastPoint - fuzzy;
                    Point3d corner2 = lastPoint + fuzzy;
                    Point3d testPoint = lastPoint;
                    if (polylineFilter != null)
                    {
                        PromptSelectionResult polyResult = Active.Editor.SelectCrossingWindow(corner1, corner2, polylineFilter);
                        if (polyResult.Status == PromptStatus.OK && polyResult.Value.Count > 0)
                        {
                            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
                            {
                                Polyline pLine = tr.GetObject(polyResult.Value.GetObjectIds()[0], OpenMode.ForRead) as Polyline;
                                Point3d closestPt = pLine.GetClosestPointTo(lastPoint, true);
                                double distance = lastPoint.DistanceTo(closestPt);
                                for (int i = 1; i < polyResult.Value.Count - 1; i++)
                                {
                                    Polyline tempPline = tr.GetObject(polyResult.Value.GetObjectIds()[i], OpenMode.ForRead) as Polyline;
                                    if (lastPoint.DistanceTo(tempPline.GetClosestPointTo(lastPoint, true)) < distance)
                                    {
                                        pLine = tempPline;
                                        closestPt = tempPline.GetClosestPointTo(lastPoint, true);
                                        distance = lastPoint.DistanceTo(closestPt);
                                    }

                                }
                                // The read transaction is committed before SplitPipePolyline opens
                                // its own transaction to edit the same polyline.
                                tr.Commit();
                                testPoint = closestPt;
                                PipeFactory.SplitPipePolyline(pLine.ObjectId, closestPt);
                                snapped = true;
                            }
                        }
                    }
                    if(snapped)
                    {
                        plineJig.AddSnapPoint(testPoint);
                        if(plineJig.EndPoints.Count > 1)
                        {
                            PipeFactory.DrawLateralWithPoints(plineJig.PolylinePoints, templatePipe);
                        }
                    }
                    else
                    {
                        plineJig.AddInternalVertex(testPoint);
                    }
                }
                busted = jigResult.Status == PromptStatus.None;
            } while (Status && !busted);
            AcMgd.SetSystemVariable("PICKSTYLE", Mode);
            if(busted)
            {
                PipeFactory.DrawLateralWithPoints(plineJig.PolylinePoints, templatePipe);
            }
        }

        public static void HealPipes(List<Pipe> pipes, List<BlockReference> blocks)
        {
            var ids = pipes.Select(pipe => pipe.ObjID).ToList();
            Point3dCollection points = new Point3dCollection();
            foreach (BlockReference bRef in blocks)
            {
                points.Add(bRef.Position);
            }
            
        }
        /// <summary>
        /// Returns a collection of ObjectIds that describe the polylines connected to a given point.
        /// </summary>
        /// <param name="polylineIDs">Reference to the polyline list of interest.</param>
        /// <param name="pt">A Point3d representing the common point for polylines to be obtained.</param>
        /// <returns></returns>
        public static ObjectIdCollection ConnectedPolylines(List<ObjectId> polylineIDs, Point3d pt)
        {
            // Keeps the ids whose start or end point equals pt within AutoCAD's default tolerance,
            // as IsEqualTo is called without one; objects that are not polylines are ignored, and
            // input order is kept.
            ObjectIdCollection connected = new ObjectIdCollection();
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (ObjectId id in polylineIDs)
                {
                    Polyline pline = tr.GetObject(id, OpenMode.ForRead) as Polyline;
                    if (pline != null)
                    {
                        if (!pline.StartPoint.IsEqualTo(pt))
                        {
                            if (!pline.EndPoint.IsEqualTo(pt))
                            {
                                continue; //skip this one
                            }
                        }
                        connected.Add(id);
                    }
                }
                tr.Commit();
            }
            return connected;
        }
        /// <summary>
        /// Joins two pipes into one new polyline when their segments chain into a single piece;
        /// otherwise nothing changes and ObjectId.Null is returned. The new polyline takes its
        /// layer and constant width from the first pipe and copies that pipe's MAIN_PIPE, PIPE and
        /// LABEL_HANDLE XData. The second pipe's XData is not carried over. Both source pipes are
        /// erased only when the join succeeds.
        /// </summary>
        public static ObjectId JoinPipes(ObjectId sourceID, ObjectId joinID)
        {
            ObjectId newID = ObjectId.Null;
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                Polyline firstPipe = tr.GetObject(sourceID, OpenMode.ForWrite) as Polyline;
                Polyline secondPipe = tr.GetObject(joinID, OpenMode.ForWrite) as Polyline;
                if (firstPipe != null && secondPipe != null)
                {
                    var space = tr.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                    var segColl = new PolylineSegmentCollection(firstPipe);
                    segColl.AddRange(new PolylineSegmentCollection(secondPipe));
                    var joinCollection = segColl.Join();
                    // Exactly one joined piece is required, so pipes that do not connect into a
                    // single chain are left alone.
                    if (joinCollection.Count == 1)
                    {
                        var joined = joinCollection[0].ToPolyline();
                        joined.Layer = firstPipe.Layer;
                        joined.ConstantWidth = firstPipe.ConstantWidth;
                        newID = space.AppendEntity(joined);
                        TypedValueList xData = XData.ReadXData(sourceID, ZALBENEX_AppName.MAIN_PIPE);
                        xData.AddRange(XData.ReadXData(sourceID, ZALBENEX_AppName.PIPE));
                        xData.AddRange(XData.ReadXData(sourceID, ZALBENEX_AppName.LABEL_HANDLE));
                        XData.WriteXData(newID, xData);
                        tr.AddNewlyCreatedDBObject(joined, true);
                        firstPipe.Erase();
                        secondPipe.Erase();
                    }
                }
                tr.Commit();
            }
            return newID;
        }

        /// <summary>
        /// Interactive lateral painting. Every block matching blockFilter becomes a Sprinkler. As
        /// the cursor moves, a PointMonitor handler adds each sprinkler inside paintRadius to the
        /// current chain and draws a lateral as soon as the chain holds two anchors. Clicks on an
        /// existing lateral anchor the chain there and split that lateral, while clicks elsewhere
        /// add a free vertex. The keywords V, Q and A insert a valve, grow the brush and shrink it.
        /// </summary>
        public static void UserPaintLateral(
        SelectionFilter blockFilter, SelectionFilter polylineFilter, PipeDefinition templatePipe)
        {
            Matrix3d UCS = Active.Editor.CurrentUserCoordinateSystem;
            // The negated view twist is later passed as the rotation of the brush's flow text.
            double viewTwist = -Active.ViewTwist();
            PromptSelectionResult result = Active.Editor.SelectAll(blockFilter);
            Point3dCollection endPoints = new Point3dCollection();
            Point3dCollection pLinePoints = new Point3dCollection();
            var sprinkList = new List<Sprinkler>();
            // Painting does not start when no block matches the filter.
            if (result.Status != PromptStatus.OK)
            {
                return;
            }

            foreach (ObjectId oid in result.Value.GetObjectIds())
            {

                Sprinkler s = new Sprinkler(oid);
                sprinkList.Add(s);
            }

            double paintRadius = ZALBENEX_Settings.PaintRadius;

            Point3d lastEndPt = Point3d.Origin;
            double totalFlow = 0;
            int numSprinks = 0;
            List<Drawable> paintDrawables = PipeFactory.MakePaintBrush(UCS, paintRadius, totalFlow, numSprinks, viewTwist);
            // The V keyword clears this flag so that sprinkler pickup pauses while the valve
            // insertion prompt is active.
            bool monitorEnabled = true;

            //Define the mouse handling function for jigging.
            PointMonitorEventHandler handler = (sender, e) =>
            {
                // The lambda captures endPoints, pLinePoints, totalFlow, numSprinks, paintRadius
                // and paintDrawables as variables, so changes made by the prompt loop below
                // (radius keys, valve resets, picks) are seen on the next mouse move.
                Point3d rawPoint = e.Context.RawPoint;
                if (monitorEnabled)
                {
                    foreach (Sprinkler ss in sprinkList)
                    {
                        // endPoints.Contains keeps a sprinkler from being added repeatedly while
                        // it stays under the brush; three heads of 1.5 GPM each report "3
                        // Sprinklers (4.50 GPM)".
                        if (rawPoint.DistanceTo(ss.Position) < paintRadius && !endPoints.Contains(ss.Position))
                        {
                            endPoints.Add(ss.Position);
                            pLinePoints.Add(ss.Position);
                            lastEndPt = ss.Position;
                            totalFlow += ss.Flow;
                            Active.WriteMessage(string.Format("\n{0} Sprinklers ({1} GPM)", ++numSprinks, totalFlow.ToString("F2")));
                        }
                    }
                }
                //Do the things we need to do to get the drag-along to work correctly
                PipeFactory.UpdateTransGraphics(paintDrawables, rawPoint, pLinePoints, paintRadius, totalFlow);
                // After drawing, the chain restarts with the last sprinkler as its only point, so
                // consecutive laterals share that end.
                if (endPoints.Count > 1 & monitorEnabled)
                {
                    PipeFactory.DrawLateralWithPoints(pLinePoints, templatePipe);
                    using (ViewTableRecord viewTable = Active.Editor.GetCurrentView())
                    {
                        // Setting the current view back to itself forces a redraw, so the new
                        // lateral appears while the point prompt is still open.
                        Active.Editor.SetCurrentView(viewTable);
                    }
                    endPoints.Clear();
                    pLinePoints.Clear();
                    endPoints.Add(lastEndPt);
                    pLinePoints.Add(lastEndPt);
                }
            }; //end of the function pointer assignment
            //Done defining the function handler

            try
            {
                // The message hook lets a bare Q, A or V key press answer the point prompt as a
                // keyword; the finally block removes it again.
                AcMgd.PreTranslateMessage += new PreTranslateMessageEventHandler(OnPreTranslateMessage);
                //monitor the Editor's PointMOnitor event to go along for the ride
                Active.Editor.PointMonitor += handler;
                // AllowNone lets Enter end the session with PromptStatus.None instead of producing
                // an error.
                var defaultMenu = new PromptPointOptions("") { AllowNone = true };
                PromptPointOptions ppo = defaultMenu;
                ppo.SetMessageAndKeywords("\nPaint sprinklers to lateral, pick to override:  Q/A adjust size, or V to insert Valve [V/Q/A]", "V Q A");
                PromptPointResult result2;
                bool stat = true;
                do
                {
                    result2 = Active.Editor.GetPoint(ppo);
                    if (result2.Status == PromptStatus.OK)
                    {
                        FuzzyEntity pline = new FuzzyEntity((Point3d)result2.Value, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.LateralPolys), 0);
                        ObjectId pID = pline.ObjId;
                        // A click near a lateral anchors the chain at the snapped point. Once two
                        // anchors exist a lateral is drawn and the chain restarts from this point,
                        // and the lateral under the click is then split there.
                        if (pID != ObjectId.Null)
                        {
                            endPoints.Add(pline.Point);
                            pLinePoints.Add(pline.Point);
                            if (endPoints.Count > 1)
                            {
                                
                                PipeFactory.DrawLateralWithPoints(pLinePoints, templatePipe);
                                endPoints.Clear();
                                pLinePoints.Clear();
                                endPoints.Add(pline.Point);
                                pLinePoints.Add(pline.Point);
                            }
                            PipeFactory.SplitPipePolyline(pID, pline.Point);
                        }
                        else
                        {
                            // A click away from every lateral adds a vertex to pLinePoints without
                            // adding an anchor to endPoints, so it bends the next lateral without
                            // ending it.
                            pLinePoints.Add(result2.Value); //just to connect shrub heads
                        }

                    }
                    if (result2.Status == PromptStatus.Keyword)
                    {
                        switch (result2.StringResult)
                        {
                            // V pauses pickup and inserts a valve. If one is placed, the chain
                            // ends at the valve, is drawn, and the sprinkler count and flow shown
                            // on the brush are reset.
                            case "V":
                                monitorEnabled = false;
                                string rcv = ValveFactory.DefaultRCV();
                                ObjectId valve = ValveFactory.UserInsertValve(rcv);
                                if (valve != ObjectId.Null)
                                {
                                    Valve v = new Valve(valve);
                                    
                                    PipeFactory.ClearTransGraphics(paintDrawables);
                                    endPoints.Add(v.Position);
                                    pLinePoints.Add(v.Position);
                                    if (endPoints.Count > 1)
                                    {
                                        
                                        PipeFactory.DrawLateralWithPoints(pLinePoints, templatePipe);
                                        endPoints.Clear();
                                        pLinePoints.Clear();
                                    }
                                    numSprinks = 0;
                                    totalFlow = 0;
                                    paintDrawables = PipeFactory.MakePaintBrush(UCS, paintRadius, totalFlow, numSprinks, viewTwist);
                                }
                                monitorEnabled = true;
                                paintDrawables = PipeFactory.MakePaintBrush(UCS, paintRadius, totalFlow, numSprinks, viewTwist);

                                break;
                            case "Q":
                                // Q and A change the brush radius by one drawing unit, with A
                                // stopping at 1; the brush is rebuilt so the new size shows at
                                // once.
                                paintRadius += 1;
                                PipeFactory.ClearTransGraphics(paintDrawables);
                                paintDrawables = PipeFactory.MakePaintBrush(UCS, paintRadius, totalFlow, numSprinks, viewTwist);
                                break;
                            case "A":
                                if (paintRadius > 1)
                                {
                                    paintRadius -= 1;
                                }
                                PipeFactory.ClearTransGraphics(paintDrawables);
                                paintDrawables = PipeFactory.MakePaintBrush(UCS, paintRadius, totalFlow, numSprinks, viewTwist);
                                break;
                            default:

                                break;
                        }
                    }
                    // Any status other than OK or Keyword, such as cancel, Enter or an error, ends
                    // the loop.
                    stat = (result2.Status == PromptStatus.OK || result2.Status == PromptStatus.Keyword);
                } while (stat);

                return;
            }
            catch (System.Exception eek)
            {
                Active.WriteMessage("\nException: {0}", eek.Message);
            }
            finally
            {
                // This cleanup runs even after an exception, so the transients and event hooks are
                // released, and the final radius becomes the starting size for the next session.
                PipeFactory.ClearTransGraphics(paintDrawables);
                if (handler != null)
                {
                    Active.Editor.PointMonitor -= handler;
                }
                AcMgd.PreTranslateMessage -= new PreTranslateMessageEventHandler(OnPreTranslateMessage);
                ZALBENEX_Settings.PaintRadius = paintRadius;
            }
        }


        #region transient drawings
        /// <summary>
        /// Scales VIEWSIZE, the current view's height in drawing units, by the given factor, so
        /// text sized this way keeps the same screen size at any zoom; VIEWSIZE 200 and a factor of
        /// 0.015 give 3.
        /// </summary>
        private static double RelativeHeight(double scale)
        {
            double vSize = double.Parse(AcMgd.GetSystemVariable("VIEWSIZE").ToString());
            return vSize * scale;
        }
        static void OnPreTranslateMessage(
          object sender, Autodesk.AutoCAD.ApplicationServices.PreTranslateMessageEventArgs e)
        {
            // Route Q, A and V key presses to the prompt as keywords
            if (e.Message.message == 256 /*WM_KEYDOWN*/)
            {
                // Changing the values of the PreTranslateMessageEventArgs
                // allows us to swallow the message
                if (e.Message.wParam.ToInt32() == 81 || e.Message.wParam.ToInt32() == 113 /*Q*/)
                {
                    // The leading underscore and trailing space make the string a complete keyword
                    // answer to the pending prompt.
                    AcMgd.DocumentManager.MdiActiveDocument.SendStringToExecute("_Q ", true, false, false);
                    e.Handled = true;
                }
                if (e.Message.wParam.ToInt32() == 65 || e.Message.wParam.ToInt32() == 97 /*A*/)
                {
                    AcMgd.DocumentManager.MdiActiveDocument.SendStringToExecute("_A ", true, false, false);
                    e.Handled = true;
                }
                if (e.Message.wParam.ToInt32() == 86 || e.Message.wParam.ToInt32() == 118 /*V*/)
                {
                    AcMgd.DocumentManager.MdiActiveDocument.SendStringToExecute("_V ", true, false, false);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Creates the three brush transients in a fixed order (circle, rubber-band polyline, flow
        /// text) and registers each in DirectShortTerm mode with subdrawing mode 128.
        /// UpdateTransGraphics reads them back by index 0, 1 and 2, so that order must be kept. The
        /// radius is clamped to at least 1.
        /// </summary>
        static List<Drawable> MakePaintBrush(Matrix3d ucs, double radius, double flow, int numSprinks, double txtRotation = 0)
        {
            List<Drawable> transients = new List<Drawable>();

            if (radius < 1) radius = 1;
            // The first comma-separated field of SCREENSIZE is taken and its first character
            // dropped before parsing. The circle's starting radius is radius / sz * 10, so radius
            // 5 with sz 1000 gives 0.05. UpdateTransGraphics replaces it with the real radius on
            // the first mouse move.
            string size = AcMgd.GetSystemVariable("SCREENSIZE").ToString().Split(new char[] { char.Parse(",") })[0];
            double sz = double.Parse(size.Substring(1, size.Length - 1));
            double radiusPix = radius / sz*10;
            
            Circle paintCircle = new Circle() { Radius = radiusPix, Center = Point3d.Origin, ColorIndex = 3 };
            transients.Add(paintCircle);
            Polyline rubberBand = new Polyline();
            transients.Add(rubberBand);
            Point3d txtPosition = new Point3d(radius + 2, radius + 2, 0);
            DBText flowTxt = new DBText() { TextStyleId = Styles.GetTextStyleID("ZALBENEX_Blocks"), 
                HorizontalMode = TextHorizontalMode.TextRight,
                VerticalMode = TextVerticalMode.TextTop,
                Position = txtPosition,
                AlignmentPoint = txtPosition,
                Height = radius/3,
                TextString = flow.ToString("F1") + " GPM",
                Rotation = txtRotation,
                ColorIndex = 140
                
            };
            transients.Add(flowTxt);
            foreach (Drawable d in transients)
            {
                TransientManager.CurrentTransientManager.AddTransient(d, TransientDrawingMode.DirectShortTerm, 128, new IntegerCollection());
                    
            }
            
            return transients;
        }
        /// <summary>
        /// Runs on each mouse move. It recentres the circle on the cursor at the real paint radius
        /// and rebuilds the rubber band through the chain points plus the cursor. It also moves the
        /// flow text up and to the right of the circle, sized to 1.5% of the view height.
        /// UpdateTransient pushes each change to the screen.
        /// </summary>
        static void UpdateTransGraphics(List<Drawable> drawables, Point3d lastPt, Point3dCollection rubberBandPoints, double radius, double flow)
        {
            using (ViewTableRecord transView = Active.Editor.GetCurrentView())
            {
                Circle paintCircle = drawables[0] as Circle;
                if (paintCircle != null)
                {
                    paintCircle.Center = lastPt;
                    if (radius < 1) radius = 1;
                    paintCircle.Radius = radius;
                    TransientManager.CurrentTransientManager.UpdateTransient(paintCircle, new IntegerCollection());
                }
                Polyline rubberBand = drawables[1] as Polyline;
                // The rubber band is left as it is while the chain has no points.
                if (rubberBand != null && rubberBandPoints.Count > 0)
                {
                    // The polyline is emptied first so that its vertices always match the current
                    // chain plus the cursor.
                    rubberBand.Reset(false, 0);
                    for (int i = 0; i < rubberBandPoints.Count; i++)
                    {
                        Point2d p = new Point2d(rubberBandPoints[i].X, rubberBandPoints[i].Y);
                        rubberBand.AddVertexAt(i, p, 0, 0, 0);
                    }
                    rubberBand.AddVertexAt(rubberBandPoints.Count, lastPt.Convert2D(), 0, 0, 0);
                    TransientManager.CurrentTransientManager.UpdateTransient(rubberBand, new IntegerCollection());
                }
                DBText flowTxt = drawables[2] as DBText;
                if (flowTxt != null)
                {
                    Point3d savTxtPos = new Point3d(lastPt.X + radius + 2, lastPt.Y + radius + 2, 0);
                    flowTxt.Position = savTxtPos;
                    flowTxt.Height = RelativeHeight(0.015);
                    flowTxt.AlignmentPoint = savTxtPos;
                    flowTxt.TextString = flow.ToString("f1") + " GPM";
                    TransientManager.CurrentTransientManager.UpdateTransient(flowTxt, new IntegerCollection());
                }
                
                Active.Editor.SetCurrentView(transView);
            }
        }
        /// <summary>
        /// Erases every DirectShortTerm transient drawn in subdrawing mode 128, not only these
        /// ones, then disposes the drawables and empties the list. A cleared list cannot be updated
        /// again, so callers build a new brush with MakePaintBrush.
        /// </summary>
        static void ClearTransGraphics(List<Drawable> drawables)
        {

            TransientManager.CurrentTransientManager.EraseTransients(TransientDrawingMode.DirectShortTerm, 128, new IntegerCollection());
            foreach (Drawable d in drawables)
            {
                d.Dispose();
            }
            drawables.Clear();
        }
        #endregion
        /// <summary>
        /// Draws mainlines through PickPipe with no block filter, so points snap only to existing
        /// mainlines, which are split at the snap; the template is the settings' mainline pipe. The
        /// current layer is switched to the mainline layer for the command and restored afterwards.
        /// </summary>
        public static void PickMainline(Pipe pipe = null)
        {
            string originalLayer = Active.GetCurrentLayer();
            Utililty.SetLayer(ZALBENEX_Settings.MainLineLayerName, ZALBENEX_Settings.MainLineColor);
            PipeDefinition templatePipe;
            if (ProjectPipes().TryGetValue(ZALBENEX_Settings.MainLinePipe, out templatePipe))
            {
                PipeDrawer method = new PipeDrawer(DrawMainlineWithPoints);
                PickPipe(null, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.MainlinePolys), method, templatePipe);
            }

            Utililty.SetLayer(originalLayer, 7);
        }

        /// <summary>
        /// Maps an inner diameter to a colour index through thresholds checked in rising order,
        /// with the last one passed winning. Example: 1.5 passes 1.3 but not 1.7, giving 110, and 7
        /// passes 6.3 but not 8.1, giving 35. Diameters from 1 up to, but not including, 1.3 pass
        /// no threshold and stay at 256 (ByLayer).
        /// </summary>
        public static int ColorBySize(double innerDiameter)
        {
            int colorIndex = 256;
            if (innerDiameter < 1) colorIndex = 150;
            if (innerDiameter >= 1.3) colorIndex = 110;
            if (innerDiameter >= 1.7) colorIndex = 60;
            if (innerDiameter >= 2) colorIndex = 40;
            if (innerDiameter >= 2.9) colorIndex = 10;
            if (innerDiameter >= 3.25) colorIndex = 15;
            if (innerDiameter >= 4.25) colorIndex = 25;
            if (innerDiameter >= 6.3) colorIndex = 35;
            if (innerDiameter >= 8.1) colorIndex = 45;
            if (innerDiameter >= 10.1) colorIndex = 55;
            if (innerDiameter >= 12) colorIndex = 65;
            return colorIndex;
        }
        #region Helper functions for pipe features

        /// <summary>
        /// Lateral XData holds three app entries in one buffer: SPRINKLER_LATERAL_PIPE and PIPE
        /// each carry the definition ID as an integer, and IDT_PIPE carries the same ID as a real.
        /// ChangePipeIDTo and GetPipesFromIds read the integer entries, and callers register the
        /// app names before use.
        /// </summary>
        private static ResultBuffer MakeLateralXData(PipeDefinition pipe)
        {
            return new ResultBuffer(
            new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.SPRINKLER_LATERAL_PIPE),
            new TypedValue(XData.CODE_INT, pipe.ID),
            new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.PIPE),
            new TypedValue(XData.CODE_INT, pipe.ID),
            new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.IDT_PIPE),
            new TypedValue(XData.CODE_REAL, pipe.ID));
        }
        /// <summary>
        /// Tags the polyline as poly drip and as a generic pipe, both carrying the ID as an
        /// integer; the caller registers the app names.
        /// </summary>
        public static ResultBuffer MakePolyDripXData(PipeDefinition pipe)
        {
            return new ResultBuffer(
            new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.POLYDRIP_PIPE),
            new TypedValue(XData.CODE_INT, pipe.ID),
            new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.PIPE),
            new TypedValue(XData.CODE_INT, pipe.ID));
        }
        /// <summary>
        /// Unlike the other XData builders, this one registers its own app names before returning.
        /// The CONTAINED_PIPE entry with the contained pipe's handle is added only when a handle is
        /// given.
        /// </summary>
        static TypedValueList MakeSleeveXData(PipeDefinition pipe, string containedHandle)
        {
            TypedValueList sleeve = new TypedValueList (
                new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.SLEEVE_PIPE),
                new TypedValue(XData.CODE_INT, pipe.ID),
                new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.PIPE),
                new TypedValue(XData.CODE_INT, pipe.ID));
            if(containedHandle.Length > 0)
            {
                sleeve.AddRange(new TypedValueList(
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.CONTAINED_PIPE),
                    new TypedValue(XData.CODE_STRING, containedHandle)));
            }

            XData.RegisterApps(sleeve);
            return sleeve;
        }
        /// <summary>
        /// PIPE and MAIN_PIPE both carry the ID; PickPipeLabel and ChangePipeIDTo test MAIN_PIPE to
        /// treat a pipe as a mainline.
        /// </summary>
        static ResultBuffer MakeMainlineXData(PipeDefinition pipe)
        {
            return new ResultBuffer(
            new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.PIPE),
            new TypedValue(XData.CODE_INT, pipe.ID),
            new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.MAIN_PIPE),
            new TypedValue(XData.CODE_INT, pipe.ID));
        }

        /// <summary>
        /// DrawLateralWithPoints and DrawMainlineWithPoints both match this signature, so PickPipe
        /// can draw either kind of pipe from the same loop.
        /// </summary>
        public delegate ObjectId PipeDrawer(Point3dCollection points, PipeDefinition templatePipe, int color);

        #endregion
    }

}
