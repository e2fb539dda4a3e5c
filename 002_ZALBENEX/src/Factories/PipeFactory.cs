/*
 * Builds pipe-size catalogs from tab-separated files and turns editor picks into irrigation pipe
 * polylines whose type and size are stored in XData under app names. The drawing commands each end
 * in one of the Draw...WithPoints methods. Each of these builds a polyline and appends it to the
 * current space inside its own locked transaction; the lateral and mainline versions also cut pipe
 * hops where the new line crosses existing pipes. Interactive loops (PickPipe, PaintPipeJig,
 * UserPaintLateral) snap picks to sprinkler or valve blocks or to existing pipes, split a touched
 * pipe at the snap point with SplitPipePolyline, and draw a segment once two snapped ends exist.
 * Pipe definitions come from ProjectPipes, chosen by the project's metric flag, and sizes step up
 * or down by adjacent integer ID within one pipe class. Resizing and re-identifying edit XData so
 * the shared PIPE entry stays in step with the type-specific entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Resources;
using System.Runtime.InteropServices.ComTypes;
using ZALBENEX;
using ZALBENEX.Hydraulic;
using ZALBENEX.Irrigation;
using ZALBENEX.AutoCAD_Extensions;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.PolylineJig;
using GeometryExtensions;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;


namespace ZALBENEX.Factories
{
    /// <summary>
    /// Static helpers with no fields of their own: state lives in the drawing database,
    /// ZALBENEX_Settings, the palette's selected definition and the locals of the interactive
    /// loops.
    /// </summary>
    static internal class PipeFactory
    {
        /// <summary>
        /// Parses every file in path whose name matches *Pipe*.tsv. The first line of each file is
        /// skipped as a header, and each later line becomes one PipeDefinition keyed by its ID.
        /// Files are read in the order Directory.GetFiles returns them. That order matters because
        /// an ID already present is never replaced. A missing directory makes Directory.GetFiles
        /// throw before anything is read.
        /// </summary>
        public static Dictionary<int, PipeDefinition> BuildPipeDictionary(string path)
        {
            var tsvFiles = Directory.GetFiles(path, "*Pipe*.tsv");
            var pipeDictionary = new Dictionary<int, PipeDefinition>();

            foreach (var fileName in tsvFiles)
            {
                // Guards against a file that was listed but removed before it is opened.
                if (File.Exists(fileName))
                {
                    var lineCount = 1;
                    using (var sr = new StreamReader(fileName))
                    {
                        sr.ReadLine();  //  get rid of headers
                        while (!sr.EndOfStream)
                        {
                            var line = sr.ReadLine();
                            lineCount++;
                            var pipe = new PipeDefinition(line);
                            // Keeps the first definition seen for an ID and drops any row with a
                            // negative ID. For example, two files both defining ID 5 leave only
                            // the row read first.
                            if (!pipeDictionary.ContainsKey(pipe.ID) && pipe.ID >= 0) { pipeDictionary.Add(pipe.ID, pipe); }
                        }
                    }
                }
            }
            return pipeDictionary;
        }

        /// <summary>
        /// Picks one of the two application-wide catalogs from IrrigationProject.IsMetric. Every
        /// size lookup in this class goes through here, so switching the project's units switches
        /// every ID lookup.
        /// </summary>
        public static Dictionary<int, PipeDefinition> ProjectPipes()
        {
            return (IrrigationProject.IsMetric) ? ZALBENEX_Application.MetricPipes : ZALBENEX_Application.ImperialPipes;
        }

        /// <summary>
        /// Returns every catalog entry whose PipeClass matches the source pipe's class, compared
        /// case-insensitively under the current culture. The order follows dictionary enumeration,
        /// not pipe size.
        /// </summary>
        public static List<PipeDefinition> GetAllPipesInSeries(Pipe sourcePipe)
        {
            var output = new List<PipeDefinition>();
            foreach (var d in ProjectPipes().Values)
            {
                if (d.PipeClass.Equals(sourcePipe.PipeClass, StringComparison.CurrentCultureIgnoreCase))
                {
                    output.Add(d);
                }
            }
            return output;
        }

        /// <summary>
        /// Runs two prompts, a point on a pipe and then a point for the text, and labels the pipe
        /// through Pipe.AddLabel inside the caller's transaction. Both label layers are created
        /// first so either pipe kind can be labelled. Cancelling either prompt, or missing every
        /// irrigation polyline, ends the method without changes.
        /// </summary>
        public static void PickPipeLabel(Transaction tr)
        {
            Utililty.MakeLayer(ZALBENEX_Settings.LatLabelLayer, ZALBENEX_Settings.LatLabelColor, true);
            Utililty.MakeLayer(ZALBENEX_Settings.MainLabelLayer, ZALBENEX_Settings.MainLabelColor, true);

            const string messageText = "\nPick point on pipe to label:";
            var getPointResult = Active.Editor.GetPoint(messageText);
            if (getPointResult.Status == PromptStatus.OK)
            {
                var pickedEntity = new FuzzyEntity(getPointResult.Value, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.IrrigationPolys));
                if (pickedEntity.ObjId != ObjectId.Null)
                {
                    var objToDimension = tr.GetObject(pickedEntity.ObjId, OpenMode.ForRead) as Entity;
                    if (objToDimension == null) { return; }
                    var labelHeight = ZALBENEX_Settings.LatLabelHeight;
                    var layer = ZALBENEX_Settings.LatLabelLayer;
                    // Projects the fuzzy pick onto the picked curve so the label's first snap
                    // point lies on the pipe itself. The false argument keeps the projection
                    // within the curve's own extent.
                    var labelPoint = ((Curve)objToDimension).GetClosestPointTo(pickedEntity.Point, false);
                    var findMainPipe = XData.ReadInt(pickedEntity.ObjId, ZALBENEX_AppName.MAIN_PIPE);
                    // A MAIN_PIPE value above zero marks a mainline, which switches to the
                    // mainline layer and height. Any other pipe keeps the lateral defaults set
                    // just above.
                    if (findMainPipe > 0)
                    {
                        layer = ZALBENEX_Settings.MainLabelLayer;
                        labelHeight = ZALBENEX_Settings.MainLabelHeight;
                    }
                    const string txt = "\nPick label text point:";
                    var getPointResult2 = Active.Editor.GetPoint(txt);
                    if (getPointResult2.Status == PromptStatus.OK)
                    {
                        // The on-pipe point comes first and the text point second; this is the
                        // order handed to AddLabel.
                        var snapPoints = new Point3dCollection {labelPoint, getPointResult2.Value};
                        var myPipe = new Pipe(pickedEntity.ObjId);
                        myPipe.AddLabel(tr, layer, null, snapPoints);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the palette's selected definition to every pipe from GetImpliedPipes in one
        /// locked transaction. For each pipe, the steps run in order: inherit the size, write it to
        /// XData, refresh the label, then recolour by size when ColorPipesBy is 1. Pipes on locked
        /// layers are reported and skipped. Nothing is prompted or changed when no definition is
        /// selected in the palette.
        /// </summary>
        public static void SetPipeSize()
        {
            if (ZALBENEX_Palettes._pipeControl.selectedPipeDef == null)
            {
                Active.WriteMessage("Select a pipe from the list to set size.");
                return;
            }
            var newPipeDef = ZALBENEX_Palettes._pipeControl.selectedPipeDef;
            var impliedPipes = GetImpliedPipes();


            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (var pipe in impliedPipes)
                {
                    if (Utililty.ObjectLayerIsLocked(pipe.ObjID, tr))
                    {
                        Active.WriteMessage($"Unable to change object on locked layer {Utililty.ObjectLayer(pipe.ObjID, tr)}");
                        continue;
                    }
                    
                    pipe.InheritProperties(newPipeDef);
                    pipe.WritePipeSizeData();
                    pipe.UpdateLabel();
                    if (ZALBENEX_Settings.ColorPipesBy == 1) { pipe.ColorBySize(tr); }
                    // A pipe with more than two HYDRO_PROPS values has its hydraulic link data
                    // cleared. The valve found by ValveFactory.GetValveIDApp also loses its sized
                    // state. This drops results that were computed for the previous size.
                    if (XData.ReadXData(pipe.ObjID, ZALBENEX_AppName.HYDRO_PROPS).Count > 2)
                    {
                        var link = new HydraulicLink(pipe.ObjID);
                        link.ClearHydraulicData();
                        IrrigationModel.ClearSizedValve(ValveFactory.GetValveIDApp(pipe.ObjID));
                    }
                }
                // One commit covers every pipe, so all resized pipes are saved together when the
                // loop finishes.
                tr.Commit();
            }
        }

        /// <summary>
        /// Tries the pickfirst set first and falls back to an interactive selection limited to
        /// irrigation polylines. The fallback also runs when the pickfirst set holds objects but
        /// none of them carry PIPE data. The result is an empty list when there is no editor or the
        /// prompt is cancelled.
        /// </summary>
        public static List<Pipe> GetImpliedPipes()
        {
            var output = new List<Pipe>();
            if (Active.Editor == null) { return output; }
            var findResult = Active.Editor.SelectImplied();
            if (findResult.Status == PromptStatus.OK) { output = GetPipesFromIds(findResult.Value.GetObjectIds()); }
            if (output.Count == 0) //implied didn't cut it
            {
                const string messageText = "\nSelect pipes:";
                var selectionOptions = new PromptSelectionOptions
                {
                    MessageForAdding = messageText
                };
                var selectionResult = Active.Editor.GetSelection(selectionOptions, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.IrrigationPolys));
                if (selectionResult.Status == PromptStatus.OK) { output = GetPipesFromIds(selectionResult.Value.GetObjectIds()); }
            }
            return output;
        }

        /// <summary>
        /// Follows the same pickfirst-then-prompt pattern as GetImpliedPipes but builds
        /// HydraulicLinks. A pickfirst set whose objects lack HYDRO_PROPS therefore falls through
        /// to the selection prompt.
        /// </summary>
        public static List<HydraulicLink> GetImpliedLinks()
        {
            var output = new List<HydraulicLink>();
            var findResult = Active.Editor.SelectImplied();
            if (findResult.Status == PromptStatus.OK) { output = GetLinksFromIds(findResult.Value.GetObjectIds()); }
            if (output.Count == 0) //implied didn't cut it
            {
                const string messageText = "\nSelect pipes:";
                var selectionOptions = new PromptSelectionOptions
                {
                    MessageForAdding = messageText
                };
                var selectionResult = Active.Editor.GetSelection(selectionOptions, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.IrrigationPolys));
                if (selectionResult.Status == PromptStatus.OK) { output = GetLinksFromIds(selectionResult.Value.GetObjectIds()); }
            }
            return output;
        }

        /// <summary>
        /// Wraps each id whose PIPE value is zero or more in a Pipe. The Pipe objects are
        /// constructed while a locked transaction is open, so any database reads they make happen
        /// under the document lock. Ids without a valid PIPE value are silently left out.
        /// </summary>
        public static List<Pipe> GetPipesFromIds(ObjectId[] pipeIds)
        {
            var output = new List<Pipe>();
            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())//always called from a command
            {
                foreach (var objId in pipeIds)
                {
                    var id = XData.ReadInt(objId, ZALBENEX_AppName.PIPE);
                    if (id >= 0)
                    {
                        var newPipe = new Pipe(objId);
                        output.Add(newPipe);
                    }
                }
                tr.Commit();
            }
            return output;
        }
        /// <summary>
        /// Unlike GetPipesFromIds, no transaction is opened here; the presence check and the
        /// HydraulicLink constructor run under whatever transaction the caller holds.
        /// </summary>
        public static List<HydraulicLink> GetLinksFromIds(ObjectId[] pipeIds)
        {
            var output = new List<HydraulicLink>();
            foreach (var objId in pipeIds)
            {
                // Only entities carrying HYDRO_PROPS data become hydraulic links.
                if (XData.HasAppName(objId, ZALBENEX_AppName.HYDRO_PROPS))
                {
                    var link = new HydraulicLink(objId);
                    output.Add(link);
                }
            }
            return output;
        }

        /// <summary>
        /// Sets a pipe's ID in two places: the type-specific app entry and the shared PIPE entry.
        /// Types are tested in a fixed order (mainline, sprinkler lateral, shrub lateral, tree
        /// lateral, polydrip), and only the first type present is rewritten. When no type tag is
        /// found the method returns false and writes nothing. The PIPE buffer is built once up
        /// front and reused by whichever branch runs.
        /// </summary>
        public static bool ChangePipeIDTo(ObjectId id, int newID)
        {
            var resBuffer = new ResultBuffer(
                new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.PIPE),
                new TypedValue(XData.CODE_INT, newID)
                );
            // The test is "> -1", so a stored value of 0 counts as present. Any negative value
            // counts as absent and falls through to the next type.
            if (XData.ReadInt(id, ZALBENEX_AppName.MAIN_PIPE) > -1) //mainline
            {
                var newResBuffer = new ResultBuffer(
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.MAIN_PIPE),
                    new TypedValue(XData.CODE_INT, newID));
                XData.WriteXData(id, newResBuffer);
                XData.WriteXData(id, resBuffer);
                // Only the mainline and sprinkler-lateral branches delete HYDRO_PROPS. Shrub, tree
                // and polydrip pipes keep their hydraulic data after an ID change.
                XData.DeleteXData(id, ZALBENEX_AppName.HYDRO_PROPS);
                return true;
            }
            if (XData.ReadInt(id, ZALBENEX_AppName.SPRINKLER_LATERAL_PIPE) > -1) //sprinkler lateral
            {
                var newResBuffer = new ResultBuffer(
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.SPRINKLER_LATERAL_PIPE),
                    new TypedValue(XData.CODE_INT, newID));
                XData.WriteXData(id, newResBuffer);
                XData.WriteXData(id, resBuffer);
                XData.DeleteXData(id, ZALBENEX_AppName.HYDRO_PROPS);
                return true;
            }
            if (XData.ReadInt(id, ZALBENEX_AppName.SHRUB_LATERAL_PIPE) > -1) //shrub lateral
            {
                var newResBuffer = new ResultBuffer(
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.SHRUB_LATERAL_PIPE),
                    new TypedValue(XData.CODE_INT, newID));
                XData.WriteXData(id, newResBuffer);
                XData.WriteXData(id, resBuffer);
                return true;
            }
            if (XData.ReadInt(id, ZALBENEX_AppName.TREE_LATERAL_PIPE) > -1) //tree lateral
            {
                var newResBuffer = new ResultBuffer(
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.TREE_LATERAL_PIPE),
                    new TypedValue(XData.CODE_INT, newID));
                XData.WriteXData(id, newResBuffer);
                XData.WriteXData(id, resBuffer);
                return true;
            }
            if (XData.ReadInt(id, ZALBENEX_AppName.POLYDRIP_PIPE) > -1) //polydrip 
            {
                var newResBuffer = new ResultBuffer(
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.POLYDRIP_PIPE),
                    new TypedValue(XData.CODE_INT, newID));
                XData.WriteXData(id, newResBuffer);
                XData.WriteXData(id, resBuffer);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Treats ID + 1 as the next size up and applies it only when that ID exists and has the
        /// same class, compared ignoring case. For example, a pipe with ID 12 tries 13; if 13 is
        /// missing or belongs to another class, the result is false and the pipe is unchanged. Only
        /// the in-memory Pipe is updated, so the caller must write the XData.
        /// </summary>
        public static bool UpsizePipe(Pipe smallPipe)
        {
            var newPipeID = smallPipe.ID + 1;

            if (ProjectPipes().ContainsKey(newPipeID))
            {
                var newPipeDef = ProjectPipes()[newPipeID];
                if (newPipeDef.PipeClass.Equals(smallPipe.PipeClass, StringComparison.InvariantCultureIgnoreCase))
                {
                    smallPipe.InheritProperties(newPipeDef);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Mirrors UpsizePipe with ID - 1. A target ID of 0 or less is refused, so a pipe with ID 1
        /// returns false at once. The target ID is looked up in the catalog directly, without a
        /// ContainsKey check.
        /// </summary>
        public static bool DownsizePipe(Pipe bigPipe)
        {
            var newPipeID = bigPipe.ID - 1;

            if (newPipeID > 0 )
            {
                var newPipeDef = ProjectPipes()[newPipeID];
                if (newPipeDef.PipeClass.Equals(bigPipe.PipeClass, StringComparison.InvariantCultureIgnoreCase))
                {
                    bigPipe.InheritProperties(newPipeDef);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Orders the nodes along the longer side of their bounding box and then draws laterals
        /// through them. In chained mode, one pipe is drawn per consecutive pair. In strip mode, a
        /// trunk runs through the odd-indexed points and each even-indexed point gets a branch to
        /// the nearest point on the trunk. Fewer than two nodes, or a failure to make the lateral
        /// layer, draws nothing.
        /// </summary>
        public static void LateralSprinklers(List<Point3d> nodes, PipeDefinition templatePipe, bool strip = false)
        {
            if (nodes.Count <= 1) { return; }
            if (!Utililty.MakeLayer(ZALBENEX_Settings.LateralLayerName, ZALBENEX_Settings.LateralColor, true)) { return; }
            var minX = nodes[0].X;
            var maxX = minX;
            var minY = nodes[0].Y;
            var maxY = minY;
            foreach (var point in nodes)
            {
                if (point.X > maxX) { maxX = point.X; }
                if (point.Y > maxY) { maxY = point.Y; }
                if (point.X < minX) { minX = point.X; }
                if (point.Y < minY) { minY = point.Y; }
            }
            // When the Y extent is at least the X extent, the points are sorted by Y; otherwise
            // they are sorted by X.
            var width = Math.Abs(maxX - minX);
            List<Point3d> byY;
            if (Math.Abs(maxY - minY) >= width)
            {
                byY = nodes.OrderBy(o => o.Y).ToList();
                var disPerStep = Math.Abs(byY[0].Y - byY[1].Y);
                // If the gap between the last two sorted points is larger than the gap between the
                // first two, the order is reversed so the run starts at the wider end. For
                // example, Y values 0, 10, 20, 35 give a first gap of 10 and a last gap of 15, so
                // the order becomes 35, 20, 10, 0.
                if (Math.Abs(byY[byY.Count - 1].Y - byY[byY.Count - 2].Y) > disPerStep)
                {
                    byY.Reverse();
                }
            }
            else
            {
                byY = nodes.OrderBy(o => o.X).ToList();
                var disPerStep = Math.Abs(byY[0].X - byY[1].X);
                if (Math.Abs(byY[byY.Count - 1].X - byY[byY.Count - 2].X) > disPerStep)
                {
                    byY.Reverse();
                }
            }

            var ptsToDraw = Utililty.SortByDistance(byY);
            if (!strip) { DrawChainedPipe(templatePipe, ptsToDraw); }
            else
            {
                var objIds = new List<Polyline>();
                // The first trunk piece, from point 0 to point 1, is drawn before the transaction
                // opens and is never added to objIds. A branch can reach it only through
                // ptsToDraw[0], the starting candidate below.
                DrawLateralWithPoints(new Point3dCollection { ptsToDraw[0], ptsToDraw[1] }, templatePipe);

                using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
                {
                    // Builds the rest of the trunk from i - 2 to i for odd i: 1 to 3, then 3 to 5,
                    // and so on. With six points the trunk is 0-1, 1-3, 3-5, and points 2 and 4
                    // become branches.
                    for (var i = 3; i < ptsToDraw.Count; i += 2)
                    {
                        var ptCollection2 = new Point3dCollection { ptsToDraw[i - 2], ptsToDraw[i] };
                        var obj = DrawLateralWithPoints(ptCollection2, templatePipe);
                        var line = (Polyline)tr.GetObject(obj, OpenMode.ForRead);
                        objIds.Add(line);
                    }
                    for (var i = 2; i < ptsToDraw.Count; i += 2)
                    {
                        // The candidate starts at ptsToDraw[0] together with the first trunk piece
                        // in objIds; any trunk piece whose closest point is strictly nearer
                        // replaces both.
                        var closestPt = ptsToDraw[0];
                        var sprinkPt = ptsToDraw[i];
                        var closestObj = objIds.FirstOrDefault();
                        foreach (var obj in objIds)
                        {
                            if (sprinkPt.DistanceTo(closestPt) > sprinkPt.DistanceTo(obj.GetClosestPointTo(sprinkPt, false)))
                            {
                                closestPt = obj.GetClosestPointTo(sprinkPt, false);
                                closestObj = obj;
                            }
                        }
                        DrawLateralWithPoints(new Point3dCollection { sprinkPt, closestPt }, templatePipe);
                        // Splits the chosen trunk piece at the tee point so the trunk is broken at
                        // each branch connection.
                        if (closestObj != null) { SplitPipePolyline(closestObj.ObjectId, closestPt); }
                    }
                    tr.Commit();
                }
                
            }
        }

        /// <summary>
        /// Draws one two-point lateral per consecutive pair: n points give n - 1 separate
        /// polylines. Each segment goes through DrawLateralWithPoints, so each one gets its own
        /// duplicate check and crossing hops. The list needs at least one point; with exactly one
        /// point nothing is drawn.
        /// </summary>
        public static void DrawChainedPipe(PipeDefinition templatePipe, List<Point3d> chainedPoints)
        {
            var basePoint = chainedPoints[0];
            for (var i = 1; i < chainedPoints.Count; i++)
            {
                var endPoint = chainedPoints[i];
                DrawLateralWithPoints(new Point3dCollection { basePoint, endPoint }, templatePipe);
                basePoint = endPoint;
            }
        }

        /// <summary>
        /// The signature matches both DrawLateralWithPoints and DrawMainlineWithPoints, so PickPipe
        /// can draw either kind of pipe through the same loop.
        /// </summary>
        public delegate ObjectId PipeDrawer(Point3dCollection points, PipeDefinition templatePipe, int color);

        /// <summary>
        /// Makes the lateral layer current, runs the painting command with the configured lateral
        /// pipe, then switches back to the layer that was current before. When the configured
        /// lateral ID is not in the catalog, only the layer switch and restore happen.
        /// </summary>
        public static void PaintLaterals()
        {
            var currentLayer = Active.GetCurrentLayer();
            Utililty.SetLayer(ZALBENEX_Settings.LateralLayerName, ZALBENEX_Settings.LateralColor, true);
            if (ProjectPipes().TryGetValue(ZALBENEX_Settings.LateralPipe, out var pipe))
            {
                UserPaintLateral(ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.SprinklerValveBlocks),
                ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.LateralPolys), pipe);
            }
            Utililty.SetLayer(currentLayer, 7, true);
        }
        /// <summary>
        /// Same layer save and restore as PaintLaterals. In between, it runs PickPipe, which snaps
        /// to sprinkler or valve blocks first and to existing laterals second, and draws each
        /// segment with DrawLateralWithPoints.
        /// </summary>
        public static void PickLateralPipe()
        {
            var currentLayer = Active.GetCurrentLayer();
            Utililty.SetLayer(ZALBENEX_Settings.LateralLayerName, ZALBENEX_Settings.LateralColor, true);
            if (ProjectPipes().TryGetValue(ZALBENEX_Settings.LateralPipe, out var pipe))
            {
                PipeDrawer pd = DrawLateralWithPoints;
                PickPipe(ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.SprinklerValveBlocks),
                ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.LateralPolys), pd, pipe);
            }
            Utililty.SetLayer(currentLayer, 7, true);
        }
        /// <summary>
        /// Starts from the configured sleeve pipe, or from the palette selection when that ID is
        /// missing. If the first pick lands on an irrigation pipe, SizedSleeveDef may replace it
        /// with a sleeve at least twice that pipe's nominal size. The sleeve is drawn between the
        /// two picks. The contained pipe then gets a CONTAINER_SLEEVE entry holding the sleeve's
        /// handle string.
        /// </summary>
        public static void PickSleevePipe()
        {
            if (!ProjectPipes().TryGetValue(ZALBENEX_Settings.SleevePipe, out var pipe))
            {
                if (ZALBENEX_Palettes._pipeControl.selectedPipeDef == null)
                {
                    Active.WriteMessage("Select a pipe from the list to set size.");
                    return;
                }
                pipe = ZALBENEX_Palettes._pipeControl.selectedPipeDef;
            }
            const string message = "\nPick first sleeve point:";
            var point1Prompt = Active.Editor.GetPoint(message);
            if (point1Prompt.Status != PromptStatus.OK) { return; }
            var point1 = new FuzzyEntity(point1Prompt.Value, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.IrrigationPolys));

            if (point1.ObjId != ObjectId.Null)
            {
                var pickedPipe = new Pipe(point1.ObjId);
                var sizedPipeDef = SizedSleeveDef(pickedPipe.PipeDefinition);
                if (sizedPipeDef != null) { pipe = sizedPipeDef; }
            }

            // Rubber-bands the second prompt from the first pick so the user sees the sleeve's
            // span while choosing its end.
            var promptOptions = new PromptPointOptions("\nPick second sleeve point:")
            {
                BasePoint = point1.Point,
                UseBasePoint = true
            };

            var point2Prompt = Active.Editor.GetPoint(promptOptions);
            if (point2Prompt.Status != PromptStatus.OK) { return; }

            var point2 = new FuzzyEntity(point2Prompt.Value, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.IrrigationPolys));
            // DrawSleeveWithPoints is called without containedHandle, so the link is recorded only
            // on the contained pipe, not on the sleeve.
            var sleeveId = Utililty.GetHandle(DrawSleeveWithPoints(new Point3dCollection { point1.Point, point2.Point }, pipe)).ToString();
            if (point1.ObjId != ObjectId.Null && sleeveId.Length>2)
            {

                var tvl = new TypedValueList
                {
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.CONTAINER_SLEEVE),
                    new TypedValue(XData.CODE_STRING, sleeveId)
                };
                XData.WriteXData(point1.ObjId, tvl);
            }

        }

        /// <summary>
        /// Draws a straight two-vertex sleeve from the first two points; any further points are
        /// ignored. Its width is SleeveWidth times the drawing scale, set both per vertex and as
        /// the constant width. The result is ObjectId.Null when fewer than two points are given or
        /// the sleeve layer cannot be made.
        /// </summary>
        public static ObjectId DrawSleeveWithPoints(Point3dCollection points, PipeDefinition pipeDef, string containedHandle = "")
        {
            var objId = ObjectId.Null;
            if (points.Count < 2) { return objId; }
            var width = ZALBENEX_Settings.SleeveWidth*Active.DrawingScale;
            var newLine = new Polyline();
            newLine.AddVertexAt(0, points[0].Convert2D(), 0, width, width);
            newLine.AddVertexAt(1, points[1].Convert2D(), 0, width, width);
            newLine.ConstantWidth = width;
            if (!Utililty.MakeLayer(ZALBENEX_Settings.SleeveLayerName, ZALBENEX_Settings.SleeveLayerColor, true)) { return objId; }
            newLine.Layer = ZALBENEX_Settings.SleeveLayerName;
            // MakeSleeveXData registers its own app names, so this method does not call
            // RegisterApps itself.
            var xdata = (ResultBuffer)MakeSleeveXData(pipeDef, containedHandle);
            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                var modelSpace = (BlockTableRecord)tr.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite);
                var pipeId = modelSpace.AppendEntity(newLine);
                tr.AddNewlyCreatedDBObject(newLine, true);
                // XData is written through the new ObjectId, which exists only after AppendEntity.
                // For that reason this step comes after the append and before the commit.
                XData.WriteXData(pipeId, xdata);
                tr.Commit();
                objId = pipeId;
            }
            return objId;
        }

        /// <summary>
        /// Candidates are pipes of the configured sleeve's class, sorted by outer diameter
        /// ascending. The first whose nominal size is at least twice the contained pipe's nominal
        /// size is returned. For example, a contained nominal of 1.5 needs 3 or more, so candidates
        /// 2, 3, 4 give the size-3 sleeve. The result is null when no sleeve is configured or none
        /// is large enough. Nominal sizes must parse as numbers in the current culture.
        /// </summary>
        public static PipeDefinition SizedSleeveDef(PipeDefinition containedPipe)
        {
            PipeDefinition defaultSleeve = null;
            var containedNom = double.Parse(containedPipe.NominalSize);
            var sleeveDefs = new List<PipeDefinition>();

            if (ProjectPipes().TryGetValue(ZALBENEX_Settings.SleevePipe, out defaultSleeve))
            {
                // This class comparison uses plain Equals, so it is case-sensitive, unlike the
                // class checks elsewhere in this file.
                var sleevesToTry = ProjectPipes().Values.Where(def => def.PipeClass.Equals(defaultSleeve.PipeClass)).ToList().OrderBy(d => d.OuterDiameter).ToList();
                foreach (var def in sleevesToTry)
                {
                    if (double.Parse(def.NominalSize) >= 2 * containedNom) { return def; }
                }
            }
            return null;
        }
        
        /// <summary>
        /// Builds a zero-width polyline through the XY of every point, dropping Z, and tags it as a
        /// sprinkler lateral. It goes on the lateral layer with the given colour; 256 means
        /// ByLayer. Mainlines and laterals along the points are fence-selected. If any of them
        /// already has the same two end points, nothing is added and ObjectId.Null is returned, so
        /// callers must handle Null.
        /// </summary>
        public static ObjectId DrawLateralWithPoints(Point3dCollection points, PipeDefinition pipeDef, int color = 256)
        {
            var objId = ObjectId.Null;
            var newLine = new Polyline();
            if (points.Count < 2) { return ObjectId.Null; }
            for (var i = 0; i < points.Count; i++)
            {
                var point2D = new Point2d(points[i].X, points[i].Y);
                newLine.AddVertexAt(i, point2D, 0, 0, 0);
            }
            Utililty.MakeLayer(ZALBENEX_Settings.LateralLayerName, ZALBENEX_Settings.LateralColor, true);
            var xdata = (ResultBuffer)MakeLateralXData(pipeDef);
            // App names are registered before the buffer is attached, since XData can only refer
            // to registered applications.
            XData.RegisterApps(xdata);
            newLine.XData = xdata;
            newLine.Layer = ZALBENEX_Settings.LateralLayerName;
            newLine.ColorIndex = color;
            var selectedLinesMain = Active.FenceSelect(points, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.MainlinePolys));
            var selectedLinesLat = Active.FenceSelect(points, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.LateralPolys));
            var selectedLines = new ObjectIdCollection();
            foreach (ObjectId id in selectedLinesMain) { selectedLines.Add(id); }
            foreach (ObjectId id in selectedLinesLat) { selectedLines.Add(id); }

            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                var matchedEnds = false;
                foreach (ObjectId id in selectedLines)
                {
                    var line = (Polyline) tr.GetObject(id, OpenMode.ForWrite);
                    var spt = line.StartPoint;
                    // Same-direction match: the existing start lies within 0.001 of the new start
                    // and the existing end lies within 0.001 of the new end.
                    if (spt.DistanceTo(newLine.StartPoint) < 0.001)
                    {
                        spt = line.EndPoint;
                        if (spt.DistanceTo(newLine.EndPoint) < 0.001) { matchedEnds = true; }
                    }
                    // Reversed match: the existing start lies on the new end and the existing end
                    // lies on the new start.
                    spt = line.StartPoint;
                    if (spt.DistanceTo(newLine.EndPoint) < 0.001)
                    {
                        spt = line.EndPoint;
                        if (spt.DistanceTo(newLine.StartPoint) < 0.001) { matchedEnds = true; }
                    }
                }

                if (!matchedEnds)
                {
                    // Hops are cut into the new polyline while it is still outside the database,
                    // so it is appended with its arcs already in place.
                    if (selectedLines.Count > 0) { HopCrossing(selectedLines, newLine); }
                    var modelSpace = (BlockTableRecord)tr.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite);
                    objId = modelSpace.AppendEntity(newLine);
                    tr.AddNewlyCreatedDBObject(newLine, true);
                }
                // Queues a display update so the new pipe appears while an interactive command
                // keeps prompting.
                tr.TransactionManager.QueueForGraphicsFlush();
                tr.Commit();
            }
            return objId;
        }

        /// <summary>
        /// Cuts hops into hopper, which is the pipe being drawn, wherever it crosses a straight
        /// segment of an existing polyline. A segment counts as straight when its bulge is below
        /// 0.001. Crossings within 0.1 of hopper's own ends are skipped, so pipes meeting end to
        /// end are not hopped. Intersection points come from IntersectWith with both entities
        /// limited to their real extent.
        /// </summary>
        static void HopCrossing(ObjectIdCollection xIDs, Polyline hopper)
        {
            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (ObjectId id in xIDs)
                {
                    if (!(tr.GetObject(id, OpenMode.ForRead) is Polyline cross)) { continue; }
                    var collection = new Point3dCollection();
                    cross.IntersectWith(hopper, Intersect.OnBothOperands, collection, IntPtr.Zero, IntPtr.Zero);
                    foreach (Point3d pt in collection)
                    {
                        // Any exception raised for one intersection point is swallowed, so the
                        // remaining points are still tried.
                        try
                        {
                            var seg = cross.SegmentIndexAt(pt);
                            if (cross.GetBulgeAt(seg) < 0.001 && pt.DistanceTo(hopper.StartPoint) > 0.1 && pt.DistanceTo(hopper.EndPoint) > 0.1)
                            {
                                HopPolylineAtPoint(pt, hopper);
                            }
                        }
                        catch (Exception) { }
                    }
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Builds a mainline polyline with constant width MainlineWidth times the drawing scale.
        /// Unlike laterals, the hops are cut into the existing laterals it crosses, which are
        /// opened for write, rather than into the new line. No duplicate-end check is made. The
        /// result is Null for fewer than two points or a null definition. Only the layer name is
        /// assigned here, so PickMainline makes that layer current beforehand.
        /// </summary>
        public static ObjectId DrawMainlineWithPoints(Point3dCollection points, PipeDefinition myPipe, int color = 256)
        {
            var objId = ObjectId.Null;
            var newLine = new Polyline();
            if (points.Count < 2 || myPipe == null) { return ObjectId.Null; }
            for (var i = 0; i < points.Count; i++)
            {
                var point2D = new Point2d(points[i].X, points[i].Y);
                newLine.AddVertexAt(i, point2D, 0, 0, 0);
            }
            
            newLine.ConstantWidth = Active.DrawingScale * ZALBENEX_Settings.MainlineWidth;
            var xdata = (ResultBuffer)MakeMainlineXData(myPipe);
            XData.RegisterApps(xdata);
            newLine.XData = xdata;
            newLine.Layer = ZALBENEX_Settings.MainLineLayerName;
            newLine.ColorIndex = color;
            var objectIds = Active.FenceSelect(points, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.LateralPolys));
            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (ObjectId id in objectIds)
                {
                    var hitPoints = new Point3dCollection();
                    var line = (Polyline)tr.GetObject(id, OpenMode.ForWrite);
                    line.IntersectWith(newLine, Intersect.OnBothOperands, hitPoints, IntPtr.Zero, IntPtr.Zero);
                    var size = Active.PipeHopRadius();
                    foreach (Point3d hitPt in hitPoints)
                    {
                        try
                        {
                            var seg = line.SegmentIndexAt(hitPt);
                            // Only straight or nearly straight lateral segments, with bulge below
                            // 0.1, receive a hop.
                            if (line.GetBulgeAt(seg) < 0.1)
                            {
                                if (hitPt.DistanceTo(newLine.StartPoint) > Active.PipeHopRadius() ||
                                    hitPt.DistanceTo(newLine.EndPoint) > Active.PipeHopRadius())
                                {
                                    HopPolylineAtPoint(hitPt, line);
                                }
                            }
                        }
                        catch (Exception) { }
                    }
                }

                var modelSpace = (BlockTableRecord)tr.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite);
                objId = modelSpace.AppendEntity(newLine);
                tr.AddNewlyCreatedDBObject(newLine, true);
                tr.Commit();
            }
            return objId;
        }

        /// <summary>
        /// Draws a constant-width polydrip polyline with its XData and nothing else. There is no
        /// layer or colour assignment, no crossing hops and no duplicate check, so it lands on the
        /// current layer. The result is Null for fewer than two points.
        /// </summary>
        public static ObjectId DrawPolyDripWithPoints(Point3dCollection points, PipeDefinition myPipe)
        {
            var objId = ObjectId.Null;
            if (points.Count < 2) { return ObjectId.Null; }
            var newLine = new Polyline();
            for (var i = 0; i < points.Count; i++)
            {
                var point2D = new Point2d(points[i].X, points[i].Y);
                newLine.AddVertexAt(i, point2D, 0, 0, 0);
            }

            newLine.ConstantWidth = Active.DrawingScale * ZALBENEX_Settings.PolyDripWidth;
            var xdata = (ResultBuffer)MakePolyDripXData(myPipe);
            XData.RegisterApps(xdata);
            newLine.XData = xdata;
            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                var modelSpace = (BlockTableRecord)tr.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite);
                objId = modelSpace.AppendEntity(newLine);
                tr.AddNewlyCreatedDBObject(newLine, true);
                tr.Commit();
            }
            return objId;
        }

        /// <summary>
        /// Asks for one polyline and hops it at the picked point. Polylines without PIPE data are
        /// ignored without a message. The picked point may lie off the line; HopPolylineAtPoint
        /// projects it onto the polyline.
        /// </summary>
        public static void UserPickPipeHop()
        {

            const string message = "\nPick a pipe to hop:";
            var plineOption = new PromptEntityOptions(message);
            plineOption.SetRejectMessage("Gotta be a polyline!");
            plineOption.AddAllowedClass(typeof(Polyline), true);
            var pickedPipe = Active.Editor.GetEntity(plineOption);
            if (pickedPipe.Status != PromptStatus.OK) { return; }
            if (!XData.HasAppName(pickedPipe.ObjectId, ZALBENEX_AppName.PIPE)) { return; }
            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                if (tr.GetObject(pickedPipe.ObjectId, OpenMode.ForWrite) is Polyline hitPipe) { HopPolylineAtPoint(pickedPipe.PickedPoint, hitPipe); }
                tr.Commit();
            }
        }

        /// <summary>
        /// Replaces a stretch two hop radii long, centred on the point nearest hopPoint, with a
        /// half-circle arc. For example, with radius 2 and a hit 10 units along a straight 30-unit
        /// pipe, the new vertices sit at distances 8 and 12. The first inserted vertex gets a bulge
        /// of ±1, which is a 180° arc between the two vertices.
        /// </summary>
        private static void HopPolylineAtPoint(Point3d hopPoint, Polyline myPolyline)
        {
            if (myPolyline == null) { return; }
            var hopRadius = Active.PipeHopRadius();
            try
            {
                var targetPt = myPolyline.GetClosestPointTo(hopPoint, false);
                var splice = myPolyline.GetDistAtPoint(targetPt);
                var param = myPolyline.GetParameterAtPoint(targetPt);
                // The constant width is saved and restored at the end because the inserted
                // vertices are added with zero widths.
                var ptWidth = myPolyline.ConstantWidth;
                var start = splice - hopRadius;
                if (start < 0) { start = 0; }
                var pt1 = myPolyline.GetPointAtDist(start);
                var end = start + 2 * hopRadius;
                if (end > myPolyline.Length)
                {
                    end = myPolyline.Length;
                    start = end - 2*hopRadius;
                }
                var pt2 = myPolyline.GetPointAtDist(end);
                if (start < 0) { start = 0; }
                var adj = 1;
                // The bulge sign follows whether the span runs right-to-left in X.
                if (pt1.X > pt2.X) { adj = -1; }
                var startIndex = (int)Math.Floor(myPolyline.GetParameterAtPoint(pt1));
                var endIndex = (int)Math.Floor(myPolyline.GetParameterAtPoint(pt2));
                var hitSegment = (int)Math.Floor(myPolyline.GetParameterAtPoint(targetPt));
                // Both new vertices go right after the hit segment's start vertex, so the arc lies
                // on that segment.
                myPolyline.AddVertexAt(hitSegment + 1, pt1.Convert2D(), adj, 0, 0); //trim
                myPolyline.AddVertexAt(hitSegment + 2, pt2.Convert2D(), 0, 0, 0);
                // If pt2 falls on a later segment than the hit, the original vertex just after the
                // hit, now shifted to hitSegment + 3, is removed. If pt1 falls on an earlier
                // segment, the vertex at hitSegment is removed.
                if (hitSegment < endIndex) { myPolyline.RemoveVertexAt(hitSegment + 3); }
                if (hitSegment > startIndex) { myPolyline.RemoveVertexAt(hitSegment); }
                myPolyline.ConstantWidth = ptWidth;
            }
            catch (Teigha.Runtime.Exception ex)
            {
                // Only Teigha exceptions are caught. InvalidInput prints a message, other Teigha
                // errors pass silently, and the polyline keeps whatever edits were already made.
                if (ex.ErrorStatus == Teigha.Runtime.ErrorStatus.InvalidInput) { Active.WriteMessage("Problem creating pipehop."); }
            }
        }

        /// <summary>
        /// Collects the insertion points of the selected sprinkler or valve blocks and passes them
        /// to LateralSprinklers. stripseries chooses strip layout instead of a simple chain.
        /// Nothing is drawn when the configured lateral pipe is not in the catalog.
        /// </summary>
        public static void LatMultiple(bool stripseries = false)
        {
            var delConnection = ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.SprinklerValveBlocks);
            var selection = Active.Editor.GetSelection(delConnection);
            if (selection.Status != PromptStatus.OK) { return; }

            var objectIds = new ObjectIdCollection(selection.Value.GetObjectIds());
            List<Point3d> nodes;
            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                nodes = new List<Point3d>();
                foreach (ObjectId objId in objectIds)
                {
                    var val = (BlockReference)tr.GetObject(objId, OpenMode.ForRead);
                    nodes.Add(val.Position);
                }
                tr.Commit();
            }
            if (ProjectPipes().TryGetValue(ZALBENEX_Settings.LateralPipe, out var pipe))
            {
                LateralSprinklers(nodes, pipe, stripseries);
            }
        }

        /// <summary>
        /// Runs a polyline jig with PICKSTYLE set to 0 and puts the user's value back afterwards.
        /// Each picked point snaps first to the nearest matching block inside a fuzz-sized square.
        /// If no block is found, it snaps to the nearest point on a matching polyline, which is
        /// split there. A pipe is drawn through the jig's points whenever a snapped point ends a
        /// run of two or more. The jig then restarts from that point.
        /// </summary>
        static void PickPipe(SelectionFilter blockFilter, SelectionFilter polylineFilter, PipeDrawer pipeDrawer, PipeDefinition templatePipe)
        {
            var ucs = Active.Editor.CurrentUserCoordinateSystem;
            var pickStyle = Convert.ToInt16(Application.GetSystemVariable("PICKSTYLE"));
            Application.SetSystemVariable("PICKSTYLE", 0); //this is the user selected style
            var color = 256;
            // With ColorPipesBy set to 1, every segment drawn in this session gets the ACI colour
            // for the template's inner diameter; otherwise it stays ByLayer.
            if (ZALBENEX_Settings.ColorPipesBy == 1) { color = ColorBySize(templatePipe.InnerDiameter); }

            var jig = new FuzzyPlineJig(ucs);
            var looping = true;
            bool tryAgain = false;
            while (looping)
            {
                var keepDrawing = Active.Editor.Drag(jig);
                looping = keepDrawing.Status == PromptStatus.OK;
                var snapAccomplished = false;
                var ptSnapped = new Point3d(0, 0, 0);

                if (looping)
                {

                    var tempPoint = jig.TempPoint;
                    // The search window is a square 2 × Fuzz on each side, centred on the picked
                    // point.
                    var fuzzVector = new Vector3d(Active.Fuzz(), Active.Fuzz(), 0);
                    var fromPt = tempPoint - fuzzVector;
                    var toPt = tempPoint + fuzzVector;
                    if (!tryAgain) { ptSnapped = tempPoint; }


                    if (blockFilter != null)
                    {
                        var findBlock = Active.Editor.SelectCrossingWindow(toPt, fromPt, blockFilter);

                        if (findBlock.Status == PromptStatus.OK)
                        {
                            if (findBlock.Value.Count > 0)
                            {
                                using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
                                {
                                    var val = (BlockReference)
                                        tr.GetObject(findBlock.Value.GetObjectIds()[0], OpenMode.ForRead);
                                    // Keeps the block whose insertion point is closest to the
                                    // pick, so overlapping blocks inside the window resolve to one
                                    // snap point.
                                    var min = val.Position.DistanceTo(tempPoint);
                                    for (var i = 1; i < findBlock.Value.Count; i++)
                                    {
                                        var val2 = (BlockReference)
                                            tr.GetObject(findBlock.Value.GetObjectIds()[i], OpenMode.ForRead);
                                        if (tempPoint.DistanceTo(val2.Position) < min)
                                        {
                                            min = tempPoint.DistanceTo(val2.Position);
                                            val = val2;
                                        }
                                    }
                                    ptSnapped = val.Position;
                                    snapAccomplished = true;
                                    tr.Commit();
                                }
                            }
                        }
                    }

                    if (!snapAccomplished && polylineFilter!= null)
                    {
                        var findPolyline = Active.Editor.SelectCrossingWindow(fromPt,  toPt, polylineFilter);

                        if (findPolyline.Status == PromptStatus.OK)
                        {
                            if (findPolyline.Value.Count > 0)
                            {
                                using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
                                {
                                    var val = (Polyline)
                                        tr.GetObject(findPolyline.Value.GetObjectIds()[0], OpenMode.ForRead);
                                    var point1 = val.GetClosestPointTo(tempPoint, true);
                                    var min = tempPoint.DistanceTo(point1);
                                    for (var i = 1; i < findPolyline.Value.Count; i++)
                                    {
                                        var val2 = (Polyline)
                                            tr.GetObject(findPolyline.Value.GetObjectIds()[i], OpenMode.ForRead);
                                        if (tempPoint.DistanceTo(val2.GetClosestPointTo(tempPoint,true)) < min)
                                        {
                                            val = val2;
                                            point1 = val2.GetClosestPointTo(tempPoint, true); //closest pt on pline
                                            min = tempPoint.DistanceTo(point1);
                                        }
                                    }
                                    ptSnapped = point1;
                                    // Splitting the existing pipe at the snap point makes the new
                                    // pipe meet it at a piece end rather than mid-span.
                                    SplitPipePolyline(val.ObjectId, point1);
                                    snapAccomplished = true;
                                    tr.Commit();
                                }
                            }
                        }
                    }
                    
                    jig.AddVertex(ptSnapped);
                }
                // Free picks only add interior vertices to the pending polyline; a segment is
                // drawn only when this point snapped and at least two points are pending.
                if (jig.SnapPoints.Count > 1 & snapAccomplished)
                {
                    pipeDrawer?.Invoke(jig.SnapPoints, templatePipe, color);
                    jig.ResetToPoint(ptSnapped);
                }

                // A keyword response ends the loop and marks the pending points to be drawn after
                // PICKSTYLE is restored.
                tryAgain = keepDrawing.Status == PromptStatus.Keyword; //for points
            }
            Application.SetSystemVariable("PICKSTYLE", pickStyle);
            if (tryAgain)
            {
                
                pipeDrawer?.Invoke(jig.SnapPoints, templatePipe, color);
            }
        }

        

        /// <summary>
        /// Replaces a polyline by the pieces BreakAtPoint returns. All pieces are appended and the
        /// original is erased, in one locked transaction. The result is false, with nothing
        /// changed, when the id is already erased, the object is not a polyline, or any returned
        /// piece is null. After a true result, ids held for the original refer to an erased object.
        /// </summary>
        public static bool SplitPipePolyline(ObjectId objID, Point3d breakPoint)
        {
            if ((objID.IsErased)) { return false; }
            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                if (!(tr.GetObject(objID, OpenMode.ForWrite, false) is Polyline break1)) { tr.Commit(); return false; }
                var newBoss = break1.BreakAtPoint(breakPoint);
                if (!newBoss.Contains(null))
                {
                    var modelSpace = (BlockTableRecord)tr.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite);
                    foreach (var boss in newBoss)
                    {
                        modelSpace.AppendEntity(boss);
                        tr.AddNewlyCreatedDBObject(boss, true);
                    }
                    break1.Erase();
                    tr.Commit();
                    return true;
                }
                tr.Commit();
                return false;
            }
        }

        /// <summary>
        /// Moves the end of each lateral that touches fromPt to toPt. It finds laterals in a fuzz
        /// window around fromPt whose start or end lies within 0.01 of it. Each one is erased
        /// through the caller's transaction and redrawn as a straight two-point lateral from toPt
        /// to its other end, so intermediate vertices are lost. The new ids are returned; an entry
        /// is Null when DrawLateralWithPoints found a matching pipe.
        /// </summary>
        public static ObjectIdCollection TweakLateralPipes(Point3d fromPt, Point3d toPt, Transaction tr)
        {
            var output = new ObjectIdCollection();
            var fuzz = new Vector3d(Active.Fuzz(), Active.Fuzz(), 0);
            var startPt = fromPt - fuzz;
            var endPt = fromPt + fuzz;
            var filter = ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.LateralPolys);
            var plinePicker = Active.Editor.SelectCrossingWindow(endPt, startPt, filter);
            if (plinePicker.Status == PromptStatus.OK && plinePicker.Value.Count > 0)
            {
                var newIdColl = new ObjectIdCollection();
                var newDrawings = new List<Point3dCollection>();
                for (var i = 0; i < plinePicker.Value.Count; i++)
                {
                    if (!(tr.GetObject(plinePicker.Value.GetObjectIds()[i], OpenMode.ForWrite) is Polyline poly)) { continue; }
                    // toPt goes in first, so every redrawn lateral starts at the moved end.
                    var newPoints = new Point3dCollection { toPt };
                    if (poly.StartPoint.DistanceTo(fromPt) < .01 || poly.EndPoint.DistanceTo(fromPt) < .01)
                    {
                        if (poly.StartPoint.DistanceTo(fromPt) < poly.EndPoint.DistanceTo(fromPt))
                        { newPoints.Add(poly.EndPoint); }
                        else { newPoints.Add(poly.StartPoint); }
                        newDrawings.Add(newPoints);
                        poly.Erase();
                    }
                }

                if (ProjectPipes().TryGetValue(ZALBENEX_Settings.LateralPipe, out var pipe))
                {
                    foreach (var pnts in newDrawings)
                    {
                        output.Add(DrawLateralWithPoints(pnts, pipe));
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Paint-style lateral drawing around a jig. All blocks matching blockFilter are read once
        /// and passed to the jig as sprinkler positions. Each picked point that snaps to a matching
        /// polyline splits that pipe and becomes a jig end point, and a lateral is drawn once the
        /// jig holds more than one end. Unsnapped picks become interior vertices. A keyword
        /// response ends the loop and draws the jig's remaining points.
        /// </summary>
        static void PaintPipeJig(SelectionFilter blockFilter, SelectionFilter polylineFilter, PipeDefinition templatePipe)
        {
            var ucs = Active.Editor.CurrentUserCoordinateSystem;
            var viewTwist = Active.ViewTwist();
            var existingSprinklers = new Point3dCollection();

            var selectedSprays = Active.Editor.SelectAll(blockFilter);
            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (ObjectId id in selectedSprays.Value.GetObjectIds())
                {
                    var val = (BlockReference)
                        tr.GetObject(id, OpenMode.ForRead);
                    existingSprinklers.Add(val.Position);
                }
                tr.Commit();
            }
            var pickStyle = Convert.ToInt16(Application.GetSystemVariable("PICKSTYLE"));
            Application.SetSystemVariable("PICKSTYLE", 0); //this is the user selected style

            var jig = new ZALBENEX.Jigs.PaintPolylineDrawJig(ucs, existingSprinklers, templatePipe, 5);
            var looping = true;
            var pickToEnd = false;

            while (looping)
            {
                var keepDrawing = Active.Editor.Drag(jig);
                looping = keepDrawing.Status == PromptStatus.OK;
                var snapAccomplished = false;
                if (looping)
                {
                    var tempPoint = jig.LastPoint;
                    var fuzzVector = new Vector3d(Active.Fuzz(), Active.Fuzz(), 0);
                    var fromPt = tempPoint - fuzzVector;
                    var toPt = tempPoint + fuzzVector;
                    var ptSnapped = tempPoint;
                    
                    if (polylineFilter != null)
                    {
                        var findPolyline = Active.Editor.SelectCrossingWindow(fromPt, toPt, polylineFilter);
                        if (findPolyline.Status == PromptStatus.OK)
                        {
                            if (findPolyline.Value.Count > 0)
                            {
                                using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
                                {
                                   var val = (Polyline)
                                        tr.GetObject(findPolyline.Value.GetObjectIds()[0], OpenMode.ForRead);
                                    var point1 = val.GetClosestPointTo(tempPoint, true);
                                    var min = tempPoint.DistanceTo(point1);
                                    for (var i = 1; i < findPolyline.Value.Count; i++)
                                    {
                                        var val2 = (Polyline)
                                            tr.GetObject(findPolyline.Value.GetObjectIds()[i], OpenMode.ForRead);
                                        if (tempPoint.DistanceTo(val2.GetClosestPointTo(tempPoint, true)) < min)
                                        {
                                            val = val2;
                                            point1 = val2.GetClosestPointTo(tempPoint, true); //closest pt on pline
                                            min = tempPoint.DistanceTo(point1);
                                        }
                                    }
                                    // The read transaction is committed before SplitPipePolyline,
                                    // which opens its own transaction to edit the polyline.
                                    tr.Commit();
                                    ptSnapped = point1;
                                    SplitPipePolyline(val.ObjectId, point1);
                                    snapAccomplished = true;
                                }
                            }
                        }
                    }

                    
                    if (snapAccomplished)
                    {
                        jig.AddSnapPoint(ptSnapped);
                        if (jig.EndPoints.Count > 1)
                        {
                            DrawLateralWithPoints(jig.PolylinePoints, templatePipe);
                        }
                    }
                    else { jig.AddInternalVertex(ptSnapped); }
                }
                pickToEnd = keepDrawing.Status == PromptStatus.Keyword; //for points
            }
            Application.SetSystemVariable("PICKSTYLE", pickStyle);
            if (pickToEnd)
            {
                DrawLateralWithPoints(jig.PolylinePoints, templatePipe);
            }
        }

        public static void HealPipes(List<Pipe> pipes, List<BlockReference> blocks)
        {
            var allPolylines = (from pipe in pipes select pipe.ObjID).ToList();
            var nonHealedPts = new List<ObjectId>();
            var nonHealedBlocks = new Point3dCollection();
            foreach (var bref in blocks) { nonHealedBlocks.Add(bref.Position); }
        }

        /// <summary>
        /// Returns the polylines whose start or end equals pt under the default geometric tolerance
        /// of IsEqualTo. Ids that do not open as polylines are skipped.
        /// </summary>
        public static ObjectIdCollection ConnectedPolylines(List<ObjectId> polylineIDs, Point3d pt)
        {
            var output = new ObjectIdCollection();
            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (var id in polylineIDs)
                {
                    if (tr.GetObject(id, OpenMode.ForRead) is Polyline poly)
                    {
                        if (poly.StartPoint.IsEqualTo(pt) || poly.EndPoint.IsEqualTo(pt))
                        {
                            output.Add(id);
                        }
                    } 
                }
                tr.Commit();
            }
            return output;
        }

        /// <summary>
        /// Joins the segments of both polylines. The join succeeds only when they form one chain.
        /// In that case a new polyline is appended with the source's layer and constant width and
        /// the source's MAIN_PIPE, PIPE and LABEL_HANDLE XData, and both originals are erased.
        /// Other app entries are not copied. When the segments do not form one chain, nothing
        /// changes and ObjectId.Null is returned.
        /// </summary>
        public static ObjectId JoinPipes(ObjectId sourceID, ObjectId joinID)
        {
            var output = ObjectId.Null;
            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                var polyline1 = tr.GetObject(sourceID, OpenMode.ForWrite) as Polyline;
                var polyline2 = tr.GetObject(joinID, OpenMode.ForWrite) as Polyline;
                if (!(polyline1 is null) && !(polyline2 is null))
                {
                    var modelSpace = (BlockTableRecord)tr.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite);

                    var mashList = new PolylineSegmentCollection();
                    mashList.AddRange(new PolylineSegmentCollection(polyline1));
                    mashList.AddRange(new PolylineSegmentCollection(polyline2));
                    var sewedList = mashList.Join();
                    if (sewedList.Count == 1)
                    {
                        var sewedLine = sewedList[0].ToPolyline();
                        sewedLine.Layer = polyline1.Layer;
                        sewedLine.ConstantWidth = polyline1.ConstantWidth;
                        output = modelSpace.AppendEntity(sewedLine);
                        var glopData = XData.ReadXData(sourceID, ZALBENEX_AppName.MAIN_PIPE);
                        glopData.AddRange(XData.ReadXData(sourceID, ZALBENEX_AppName.PIPE));
                        glopData.AddRange(XData.ReadXData(sourceID, ZALBENEX_AppName.LABEL_HANDLE));
                        XData.WriteXData(output, glopData);
                        tr.AddNewlyCreatedDBObject(sewedLine, true);
                        polyline1.Erase();
                        polyline2.Erase();
                    }
                }
                tr.Commit();
            }
            return output;
        }

        /// <summary>
        /// Interactive painting. A point monitor adds each sprinkler the cursor passes within
        /// paintRadius to the current run and totals its flow. As soon as a run has two end points,
        /// a lateral is drawn and the run restarts at the last sprinkler. A pick on an existing
        /// lateral becomes a snapped end and splits that pipe; a pick elsewhere adds a free bend.
        /// Keywords V, Q and A insert a valve or adjust the radius, and the finally block clears
        /// the brush, removes both handlers and saves the radius.
        /// </summary>
        public static void UserPaintLateral(SelectionFilter blockFilter, SelectionFilter polylineFilter, PipeDefinition templatePipe)
        {
            var ucs = Active.Editor.CurrentUserCoordinateSystem;
            var viewTwist = -Active.ViewTwist();
            var selectedSprays = Active.Editor.SelectAll(blockFilter);
            var endPoints = new Point3dCollection();
            var pLinePoints = new Point3dCollection();
            var sprinkList = new List<Sprinkler>();
            var paintSizes = new List<double>();
            var colorPipesBy = ZALBENEX_Settings.ColorPipesBy;
            if (selectedSprays.Status != PromptStatus.OK) { return; }
            foreach (ObjectId id in selectedSprays.Value.GetObjectIds())
            {
                var spray = new Sprinkler(id);
                sprinkList.Add(spray);
            }
            var paintRadius = ZALBENEX_Settings.PaintRadius;
            var lastEndPt = Point3d.Origin;
            var totalFlow = 0.00;
            var numSprinks = 0;
            // The brush starts with zero flow and zero sprinklers; these counters go up in the
            // monitor and are reset only after a valve is inserted.
            var paintDrawables = MakePaintBrush(ucs, paintRadius, totalFlow, numSprinks, viewTwist);
            var monitorEnabled = true;

            PointMonitorEventHandler pointmon = delegate (object sender, PointMonitorEventArgs e)
            {
                var curPoint = e.Context.RawPoint;
                var curPt2d = curPoint.Convert2D();
                if (monitorEnabled)
                {
                    foreach (var spray in sprinkList)
                    {
                        // The duplicate check covers only the current run. After a segment is
                        // drawn, endPoints holds just the last sprinkler, so sprinklers painted
                        // earlier can be picked up again.
                        if (curPt2d.GetDistanceTo(spray.Position.Convert2D()) < paintRadius && !endPoints.Contains(spray.Position))
                        {
                            endPoints.Add(spray.Position);
                            pLinePoints.Add(spray.Position);
                            lastEndPt = spray.Position;
                            totalFlow += spray.Flow;
                            Active.WriteMessage("\n" + ++numSprinks + " Sprinklers (" + totalFlow.ToString("F2") + " GPM)");
                        }
                    }
                }
                // The brush, rubber band and flow text follow the cursor on every monitor event,
                // even while painting is disabled.
                UpdateTransGraphics(paintDrawables, curPoint, pLinePoints, paintRadius, totalFlow);
                if (endPoints.Count > 1 && monitorEnabled)
                {
                    DrawLateralWithPoints(pLinePoints, templatePipe);
                    // Getting and setting the current view refreshes the display so the new
                    // lateral shows while GetPoint is still waiting.
                    using (var view = Active.Editor.GetCurrentView()) { Active.Editor.SetCurrentView(view); }
                    endPoints.Clear();
                    pLinePoints.Clear();
                    // Keeping the last sprinkler as the first point of the next run makes
                    // consecutive laterals meet end to end.
                    endPoints.Add(lastEndPt);
                    pLinePoints.Add(lastEndPt);
                }
            };
            try
            {
                Application.PreTranslateMessage += OnPreTranslateMessage;
                
                Active.Editor.PointMonitor += pointmon;

                var getPointOptions = new PromptPointOptions("")
                {
                    AllowNone = true
                };
                getPointOptions.SetMessageAndKeywords("\nPaint sprinklers to lateral, pick to override:  Q/A adjust size, or V to insert Valve [V/Q/A]", "V Q A");
                bool makeNewVert;
                do
                {

                    var getPointResult = Active.Editor.GetPoint(getPointOptions);
                    var point1 = getPointResult.Value;
                    if (getPointResult.Status == PromptStatus.OK)
                    {
                        var pointPicked = new FuzzyEntity(getPointResult.Value, (ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.LateralPolys)));
                        var idPicked = pointPicked.ObjId;
                        if (idPicked != ObjectId.Null)
                        {
                            endPoints.Add(pointPicked.Point);
                            pLinePoints.Add(pointPicked.Point);
                            if (endPoints.Count > 1)
                            {
                                DrawLateralWithPoints(pLinePoints, templatePipe);
                                endPoints.Clear();
                                pLinePoints.Clear();
                                endPoints.Add(pointPicked.Point);
                                pLinePoints.Add(pointPicked.Point);
                            }
                            SplitPipePolyline(idPicked, pointPicked.Point);
                        }
                        else { pLinePoints.Add(getPointResult.Value); }
                    }

                    if (getPointResult.Status == PromptStatus.Keyword)
                    {
                        switch (getPointResult.StringResult)
                        {
                            case "V": //insert Valve
                                monitorEnabled = false;
                                // The monitor is off while the valve is being placed, so cursor
                                // movement during insertion does not paint sprinklers. When a
                                // valve is placed, its position ends the current run. Both lists
                                // are then emptied, so the next run starts with no points, and the
                                // sprinkler count and flow go back to zero.
                                var valveId = ValveFactory.UserInsertValve(ValveFactory.DefaultRCV());
                                if (valveId != ObjectId.Null)
                                {
                                    var newValve = new Valve(valveId);
                                    ClearTransGraphics(paintDrawables);
                                    endPoints.Add(newValve.Position);
                                    pLinePoints.Add(newValve.Position);
                                    if (endPoints.Count > 1)
                                    {
                                        DrawLateralWithPoints(pLinePoints, templatePipe);
                                        endPoints.Clear();
                                        pLinePoints.Clear();
                                    }
                                    numSprinks = 0;
                                    totalFlow = 0;
                                    paintDrawables = MakePaintBrush(ucs, paintRadius, totalFlow, numSprinks, viewTwist);
                                }
                                monitorEnabled = true;
                                paintDrawables = MakePaintBrush(ucs, paintRadius, totalFlow, numSprinks, viewTwist);
                                break;
                            case "Q":
                                paintRadius += 1;
                                ClearTransGraphics(paintDrawables);
                                paintDrawables = MakePaintBrush(ucs, paintRadius, totalFlow, numSprinks, viewTwist);
                                break;
                            case "A":
                                // The A keyword never takes the radius below 1; Q has no upper
                                // limit.
                                if (paintRadius > 1) { paintRadius -= 1; }
                                ClearTransGraphics(paintDrawables);
                                paintDrawables = MakePaintBrush(ucs, paintRadius, totalFlow, numSprinks, viewTwist);
                                break;
                        }
                    }

                    // OK or a keyword keeps the loop going. Enter, which AllowNone turns into a
                    // None status, or a cancel ends it.
                    makeNewVert = getPointResult.Status == PromptStatus.OK
                                  || getPointResult.Status == PromptStatus.Keyword;
                } while (makeNewVert);
            }
            catch (Exception ex)
            {
                Active.WriteMessage("\nException: {0}", ex.Message);
            }
            finally
            {
                // Runs even after an exception, so the transients, point monitor and key hook
                // never outlive the command. The adjusted radius is stored for the next run.
                ClearTransGraphics(paintDrawables);
                if (pointmon != null)
                {
                    Active.Editor.PointMonitor -= pointmon;
                }
                Application.PreTranslateMessage -= OnPreTranslateMessage;
                ZALBENEX_Settings.PaintRadius = paintRadius;
            }
        }

        /// <summary>
        /// VIEWSIZE is the current view's height in drawing units, so text sized this way keeps a
        /// fixed share of the screen. For example, VIEWSIZE 200 with scale 0.015 gives a height of
        /// 3.
        /// </summary>
        private static double RelativeHeight(double scale)
        {
            return double.Parse(Application.GetSystemVariable("VIEWSIZE").ToString()) * scale;
        }

        /// <summary>
        /// Turns a bare Q, A or V key-down into the matching keyword followed by a space on the
        /// command line. This answers UserPaintLateral's prompt without the user pressing Enter.
        /// Marking the message handled stops the key from also reaching the command line as typed
        /// text.
        /// </summary>
        private static void OnPreTranslateMessage(object sender, PreTranslateMessageEventArgs e)
        {
            const int WM_KEYDOWN = 0x0100;
            if (e.Message.message == WM_KEYDOWN)
            {
                var key = e.Message.wParam.ToInt32();
                if (key == 'q' || key == 'Q')
                {
                    Active.Document.SendStringToExecute("_Q ", true, false, false);
                    e.Handled = true;
                }
                if (key == 'A' || key == 'a')
                {
                    Active.Document.SendStringToExecute("_A ", true, false, false);
                    e.Handled = true;
                }
                if (key == 'V' || key == 'v')
                {
                    Active.Document.SendStringToExecute("_V ", true, false, false);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Creates three transients in a fixed order: circle at index 0, rubber-band polyline at 1,
        /// flow text at 2. UpdateTransGraphics finds each one by that index. Radius is raised to at
        /// least 1. The initial circle radius is radius / screen width in pixels × 10; for example,
        /// radius 5 on a 1920-pixel screen gives about 0.026, and the first update replaces it with
        /// the paint radius.
        /// </summary>
        private static List<Teigha.GraphicsInterface.Drawable> MakePaintBrush(Matrix3d ucs, double radius, double flow, int numSprinks, double txtRotation = 0)
        {
            var output = new List<Teigha.GraphicsInterface.Drawable>();
            if (radius < 1) { radius = 1; }
            // Takes the part of SCREENSIZE before the comma and drops its first character before
            // parsing. For example, "(1920.0" becomes 1920.
            var screenWidth = Application.GetSystemVariable("SCREENSIZE").ToString().Split(',')[0];
            var screenPixels = double.Parse(screenWidth.Substring(1, screenWidth.Length - 1));
            var brushRadius = radius / screenPixels * 10;
            var brush = new Circle
            {
                Radius = brushRadius,
                Center = Point3d.Origin,
                ColorIndex = 3
            };
            output.Add(brush);
            var rubberBand = new Polyline();
            output.Add(rubberBand);
            var textPoint = new Point3d(radius + 2, radius + 2, 0);
            var flowText = new DBText
            {
                TextStyleId = Styles.GetTextStyleID("ZALBENEX_Blocks"),
                HorizontalMode = TextHorizontalMode.TextRight,
                VerticalMode = TextVerticalMode.TextTop,
                Position = textPoint,
                AlignmentPoint = textPoint,
                Height = radius / 3,
                TextString = flow.ToString("F1") + " GPM",
                Rotation = txtRotation,
                ColorIndex = 140
            };
            output.Add(flowText);
            foreach (var drawable in output)
            {
                // All three transients go in DirectShortTerm mode with the same integer, which
                // ClearTransGraphics uses to erase them together.
                Teigha.GraphicsInterface.TransientManager.CurrentTransientManager.AddTransient(drawable, Teigha.GraphicsInterface.TransientDrawingMode.DirectShortTerm, 128, new IntegerCollection());
            }
            return output;
        }

        /// <summary>
        /// Centres the brush on the cursor with the paint radius in drawing units, minimum 1. It
        /// rebuilds the rubber band from the run's points plus the cursor, and only when the run
        /// has points. The flow text is moved to radius + 2 up and right of the cursor, with height
        /// 1.5% of the view height. The list must still hold MakePaintBrush's three drawables in
        /// their original order.
        /// </summary>
        private static void UpdateTransGraphics(List<Teigha.GraphicsInterface.Drawable> drawables, Point3d lastPt, Point3dCollection rubberBandPoints, double radius, double flow)
        {
            using (var view = Active.Editor.GetCurrentView())
            {
                if (drawables[0] is Circle brush)
                {
                    brush.Center = lastPt;
                    if (radius < 1) { radius = 1; }
                    brush.Radius = radius;
                    Teigha.GraphicsInterface.TransientManager.CurrentTransientManager.UpdateTransient(brush, new IntegerCollection());
                }
                if (drawables[1] is Polyline rubberBand && rubberBandPoints.Count > 0)
                {
                    // Reset empties the polyline's vertices so it can be refilled from scratch on
                    // each cursor move.
                    rubberBand.Reset(false, 0);
                    for (var i = 0; i < rubberBandPoints.Count; i++)
                    {
                        var point2D = new Point2d(rubberBandPoints[i].X, rubberBandPoints[i].Y);
                        rubberBand.AddVertexAt(i, point2D, 0, 0, 0);
                    }
                    rubberBand.AddVertexAt(rubberBandPoints.Count, lastPt.Convert2D(), 0, 0, 0);
                    Teigha.GraphicsInterface.TransientManager.CurrentTransientManager.UpdateTransient(rubberBand, new IntegerCollection());
                }
                if (drawables[2] is DBText flowText)
                {
                    var textPoint = new Point3d(lastPt.X + radius + 2, lastPt.Y + radius + 2, 0);
                    flowText.Position = textPoint;
                    flowText.Height = RelativeHeight(0.015);
                    flowText.AlignmentPoint = textPoint;
                    flowText.TextString = flow.ToString("f1") + " GPM";
                    Teigha.GraphicsInterface.TransientManager.CurrentTransientManager.UpdateTransient(flowText, new IntegerCollection());
                }
                Active.Editor.SetCurrentView(view);
            }
        }

        /// <summary>
        /// Erases every DirectShortTerm transient drawn with the shared integer, then disposes and
        /// empties the list. A new list from MakePaintBrush is needed before UpdateTransGraphics
        /// runs again.
        /// </summary>
        private static void ClearTransGraphics(List<Teigha.GraphicsInterface.Drawable> drawables)
        {
            Teigha.GraphicsInterface.TransientManager.CurrentTransientManager.EraseTransients(Teigha.GraphicsInterface.TransientDrawingMode.DirectShortTerm, 128, new IntegerCollection());
            foreach (var drawable in drawables)
            {
                drawable.Dispose();
            }
            drawables.Clear();
        }

        /// <summary>
        /// Draws mainlines through PickPipe with no block filter, so picks snap only to existing
        /// mainlines, which are split at the snap point. Each segment is drawn with
        /// DrawMainlineWithPoints using the configured mainline pipe. The previous layer is made
        /// current again afterwards.
        /// </summary>
        public static void PickMainline(Pipe pipe=null)
        {
            var currentLayer = Active.GetCurrentLayer();
            Utililty.SetLayer(ZALBENEX_Settings.MainLineLayerName, ZALBENEX_Settings.MainLineColor, true);
            if (ProjectPipes().TryGetValue(ZALBENEX_Settings.MainLinePipe, out PipeDefinition pipeDef))
            {
                PipeDrawer pd = DrawMainlineWithPoints;
                PickPipe(null, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.MainlinePolys), pd, pipeDef);
            }
            Utililty.SetLayer(currentLayer, 7, true);
        }

        /// <summary>
        /// Thresholds rise in order and each later match overwrites the earlier one, so the highest
        /// threshold met wins. For example, 2.5 is at least 2.0 but below 2.9, so it gives 40.
        /// Diameters from 1 up to but not including 1.3 keep 256, which is ByLayer. The values are
        /// ACI colour indices.
        /// </summary>
        public static int ColorBySize(double innerDiameter)
        {
            var iColor = 256;
            if (innerDiameter < 1) { iColor = 150; }
            if (innerDiameter >= 1.3) { iColor = 110; }
            if (innerDiameter >= 1.7) { iColor = 60; }
            if (innerDiameter >= 2.0) { iColor = 40; }
            if (innerDiameter >= 2.9) { iColor = 10; }
            if (innerDiameter >= 3.25) { iColor = 15; }
            if (innerDiameter >= 4.25) { iColor = 25; }
            if (innerDiameter >= 6.30) { iColor = 35; }
            if (innerDiameter >= 8.1) { iColor = 45; }
            if (innerDiameter >= 10.1) { iColor = 55; }
            if (innerDiameter >= 12) { iColor = 65; }
            return iColor;
        }

        /// <summary>
        /// Writes three app-name/value pairs holding the same ID: the sprinkler-lateral tag, the
        /// shared PIPE tag, and IDT_PIPE stored as a real number. The caller registers the app
        /// names.
        /// </summary>
        static ResultBuffer MakeLateralXData(PipeDefinition pipe)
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
        /// Two pairs, the polydrip tag and PIPE. App registration is left to
        /// DrawPolyDripWithPoints.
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
        /// Sleeve tag and PIPE pair, plus a CONTAINED_PIPE handle pair only when containedHandle is
        /// not empty. Unlike the other builders, this one registers its app names itself.
        /// </summary>
        static TypedValueList MakeSleeveXData(PipeDefinition pipe, string containedHandle)
        {
            var output = new TypedValueList(
                new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.SLEEVE_PIPE),
                new TypedValue(XData.CODE_INT, pipe.ID),
                new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.PIPE),
                new TypedValue(XData.CODE_INT, pipe.ID));
            if (containedHandle.Length > 0)
            {
                output.AddRange(new TypedValueList(
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.CONTAINED_PIPE),
                    new TypedValue(XData.CODE_STRING, containedHandle)));
            }
            XData.RegisterApps(output);
            return output;
        }
        /// <summary>
        /// The PIPE pair comes before the MAIN_PIPE pair, the reverse of the lateral builder's
        /// order. Readers look entries up by app name, so the order does not matter to them.
        /// </summary>
        static ResultBuffer MakeMainlineXData(PipeDefinition pipe)
        {
            return new ResultBuffer(
                new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.PIPE),
                new TypedValue(XData.CODE_INT, pipe.ID),
                new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.MAIN_PIPE),
                new TypedValue(XData.CODE_INT, pipe.ID));
        }
    }
}
