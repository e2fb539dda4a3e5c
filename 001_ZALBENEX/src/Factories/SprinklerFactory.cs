using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using ZALBENEX;
using ZALBENEX.AutoCAD_Extensions;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.Factories;
using ZALBENEX.Forms;
using ZALBENEX.GeometryExtensions;
using ZALBENEX.Irrigation;
using ZALBENEX.Jigs;
using ZALBENEX.PolylineJig;
using static System.Math;
using Group = Autodesk.AutoCAD.DatabaseServices.Group;

namespace ZALBENEX.Factories
{
    /// <summary>
    /// Build and manage a dictionary of sprinkler properties.
    /// </summary>
    public static class SprinklerFactory
    {
        #region Static Public Properties

        /// <summary>
        /// Parses all "Sprinkler" tab separated text files found in a directory (path) and
        /// returns a dictionary of SprinklerDefinitions with the ID as the key.
        /// </summary>
        /// <param name="path">
        /// A valid path to directory where the sprinkler files are stored.
        /// </param>
        /// <returns>A dictionary of SprinklerDefinitions</returns>
        public static Dictionary<string, SprinklerDefinition> BuildSprinklerDictionary(string path)
        {
            var filesFound = Directory.GetFiles(path, "*Sprinkler*.tsv");
            var sprinklers = new Dictionary<string, SprinklerDefinition>();
            foreach (var foundFile in filesFound)
            {
                if (!File.Exists(foundFile))
                {
                    continue;
                }

                var lineNo = 0;

                try
                {
                    using (var sr = new StreamReader(foundFile))
                    {
                        if (!sr.EndOfStream)
                        {
                            // The first line of each file is treated as a header and never parsed.
                            sr.ReadLine(); // header line
                        }

                        while (!sr.EndOfStream)
                        {
                            lineNo++;
                            var rawText = sr.ReadLine();
                            var def = new SprinklerDefinition(rawText);

                            // Empty IDs and duplicates are reported and skipped. The first
                            // definition read for an ID wins, including across files.
                            if (!sprinklers.ContainsKey(def.ID) && def.ID.Length > 0)
                            {
                                sprinklers.Add(def.ID, def);
                            }
                            else
                            {
                                Active.WriteMessage($"\nError Reading Sprinker at line {lineNo}: {rawText}");
                            }
                        }
                    }

                    Active.WriteMessage($"\nTotal Lines Read: {lineNo} - {sprinklers.Count} sprinklers added");
                }
                catch (Exception ex)
                {
                    Active.WriteMessage($"Error Reading {foundFile}. Message: {ex.Message}");
                }
            }
            return sprinklers;
        }


        /// <summary>
        /// Dictionary of Sprinkler defintions that are already saved in the drawing.
        /// </summary>
        /// <returns>Dictionary of SprinklerDefinitions.</returns>
        public static Dictionary<string, SprinklerDefinition> DWGSprinklers()
        {
            var sprinks = new Dictionary<string, SprinklerDefinition>();
            if (Active.Document == null)
            {
                return sprinks;
            }

            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                var groupDict = Active.GetNamedDictionary("ZALBENEX_SPRINKLERS", tr);

                foreach (var entry in groupDict)
                {
                    var sprinkID = entry.Key;
                    var xRecord = (Xrecord)tr.GetObject(entry.Value, OpenMode.ForRead);
                    if (xRecord == null)
                    {
                        continue;
                    }

                    var data = (TypedValueList)xRecord.Data;
                    if (data == null)
                    {
                        continue;
                    }
                    // Records with more than one value hold a full definition. A single-value
                    // record only stores a block name and is resolved against the imperial
                    // catalogue.
                    if (data.Count > 1)
                    {
                        var def = new SprinklerDefinition(data);
                        if (!sprinks.ContainsKey(def.ID))
                        {
                            sprinks.Add(def.ID, def);
                            continue;
                        }
                    }

                    var sprinkler = sprinkID;
                    var blockName = "";
                    var v = data[0];
                    {
                        blockName = v.Value.ToString();
                    }
                    // Only IDs found in the imperial catalogue are recovered from block-name-only
                    // records. Unknown IDs are skipped.
                    if (sprinkler.Length >= 0 && blockName.Length > 1 && ZALBENEX_Application.ImperialSprinklers.ContainsKey(sprinkler))
                    {
                        var sprinkDef = ZALBENEX_Application.ImperialSprinklers[sprinkler];
                        // This sets BlockName on the shared catalogue instance, so the drawing's
                        // block name also appears in ImperialSprinklers.
                        sprinkDef.BlockName = blockName;
                        sprinks.Add(sprinkler, sprinkDef);
                    }
                }

                tr.Commit();
            }
            return sprinks;
        }


        /// <summary>
        /// Returns a sprinkler definition for the requested id.
        /// </summary>
        /// <param name="id">
        /// Sprinkler def id that matches an entry in the dictionary.
        /// </param>
        /// <returns>
        /// Sprinkler definition or null if not found.
        /// </returns>
        public static SprinklerDefinition FindSprinklerDefinition(string id)
        {
            if (id.Length == 0)
            {
                return null;
            }

            // The drawing's own definitions take precedence over the loaded catalogues for the
            // same ID.
            if (DWGSprinklers().ContainsKey(id))
            {
                return DWGSprinklers()[id];
            }
            if (id.Length > 0 && ZALBENEX_Application.AllSprinklers().ContainsKey(id))
            {
                return ZALBENEX_Application.AllSprinklers()[id];
            }
            return null;
        }


        /// <summary>
        /// For each block reference marked as an ZALBENEX sprinkler,
        /// look for an ZALBENEX sprinkler entry in the ZALBENEX XREcord dictionary. If
        /// it's not there create it.
        /// </summary>
        public static void RefreshDwgSprinklerDictionary()
        {
            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                var blockTable = Active.Database.BlockTableId.GetObject(OpenMode.ForRead) as BlockTable;

                foreach (var blockID in blockTable)
                {
                    var blockTableRecord = (BlockTableRecord)tr.GetObject(blockID, OpenMode.ForRead);
                    // iterate further If we hit a paperspace layout
                    if (blockTableRecord.IsLayout)
                    {
                        continue;
                    }

                    var sprinklerId = blockTableRecord.Id.ReadString(ZALBENEX_AppName.SPRINKLER);

                    if (sprinklerId.Length > 0)
                    {
                        var rb = new ResultBuffer(new TypedValue(
                              (int)DxfCode.Text,
                              blockTableRecord.Name));
                        Active.AddXrecordToNamedDictionary("ZALBENEX_SPRINKLERS", sprinklerId, rb);
                    }
                }
                tr.Commit();
            }
        }


        /// <summary>
        /// Go through all available sprinkler blocks and add all the hidden
        /// sprinkler xdata that ZALBENEX uses. This should (potentialy) create an ZALBENEX'ed
        /// fire service layout from a random sprinkler layout.
        /// </summary>
        public static void HardRefreshSprinklers()
        {
            var added = new List<string>();
            var sprinkIDs = Active.Editor.SelectAll(ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.SprinklerBlocks));
            if (sprinkIDs.Status != PromptStatus.OK)
            {
                return;
            }
            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (var sprinkID in sprinkIDs.Value.GetObjectIds())
                {
                    var blockRef = (BlockReference)tr.GetObject(sprinkID, OpenMode.ForRead);

                    var sprink = new Sprinkler(sprinkID);
                    if (sprink == null)
                    {
                        continue;
                    }

                    // Each sprinkler ID is registered once, using the block name of the first
                    // reference found.
                    if (!added.Contains(sprink.ID))
                    {
                        sprink.Blockname = blockRef.Name;
                        added.Add(sprink.ID);

                        var rb = new ResultBuffer(new TypedValue(
                              (int)DxfCode.Text,
                              sprink.Blockname));
                        Active.AddXrecordToNamedDictionary("ZALBENEX_SPRINKLERS", sprink.ID, rb);

                        var blockTable = (BlockTable)tr.GetObject(Active.Database.BlockTableId, OpenMode.ForRead);

                        var xData = new ResultBuffer(
                                         new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.SPRINKLER),
                                         new TypedValue(XData.CODE_STRING, sprink.ID));
                        // add an xData to the actual block definition for easier referencing
                        var id = blockTable[sprink.Blockname];
                        if (id != ObjectId.Null)
                        {
                            id.WriteXData(xData);
                        }


                    }
                }
                tr.Commit();
            }
        }


        /// <summary>
        /// Prompts the user for the block insert points one at a time. Makes an highlighted arc
        /// to be used with the sprinkler check macros.
        /// </summary>
        /// <param name="sprink">
        /// The type of sprinkler to be inserted. If null use the currently selected sprinkler in
        /// the properties form.
        /// </param>
        public static void UserInsertRotateSprinklers(SprinklerDefinition sprink = null)
        {
            if (sprink == null)
            {
                sprink = ZALBENEX_Palettes._sprinklerControl.SelSprinkler;
            }


            var blockId = Blocks.AddBlockDef(sprink.BlockName);
            if (blockId == ObjectId.Null)
            {
                Active.WriteMessage($"\nError creating sprinkler block {sprink.BlockName}");
                return;
            }

            var xData = new ResultBuffer(
                              new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.SPRINKLER),
                              new TypedValue(XData.CODE_STRING, sprink.ID),
                              new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.IDT_INDEX),
                              new TypedValue(XData.CODE_STRING, sprink.ID));
            xData.RegisterApps();
            var plotMult = Active.DrawingScale * sprink.PlotSize;
            var scale = new Scale3d(plotMult, plotMult, plotMult);
            var layer = ZALBENEX_Settings.SprinklerLayerName;
            if (!layer.MakeLayer(ZALBENEX_Settings.SprinklerLayerColor))
            {
                return;
            }

            Blocks.UserInsertBlockRotate(blockId, scale, layer, 0, null, xData, null);
        }


        public static void UserPlaceSprinkler(SprinklerDefinition sprDef = null)
        {
            if (sprDef == null)
            {
                sprDef = ZALBENEX_Palettes._sprinklerControl.SelSprinkler;
            }

            PromptResult prRes;
            var rot = 0.0;
            var canceled = false;
            var filter = new SprinkKeyFilter();
            // The key filter turns a bare Q or A press into keywords during the drag. It must be
            // removed after the loop, or the keys would keep being intercepted after the command
            // ends.
            System.Windows.Forms.Application.AddMessageFilter(filter);
            try
            {
            do
            {
                var jig = new SprinklerJig(sprDef, rot);
                prRes = Active.Editor.Drag(jig);
                if (prRes.Status == PromptStatus.Keyword)
                {
                    SprinklerDefinition newSprink = null;
                    var sprinks = DWGSprinklers().Values.ToList();
                    // Q moves to the next larger head in the series and A to the next smaller one.
                    // At either end of the series the current definition is kept.
                    switch (prRes.StringResult)
                    {
                        case "Q":
                            newSprink = GetNextSprinklerInSeries(jig.Sprinkler);
                            break;
                        case "A":

                            newSprink = GetPreviousSprinklerInSeries(jig.Sprinkler);

                            break;
                    }
                    if (newSprink != null)
                    {
                        sprDef = newSprink;
                    }
                }
                else if (prRes.Status == PromptStatus.OK)
                {
                    // Check for dupe and delete
                    var pt = jig.LastPoint;
                    // Any existing head within three quarters of the plotted symbol size counts as
                    // the one being replaced.
                    var dist = sprDef.PlotSize * Active.DrawingScale * .75;
                    var vect = new Vector3d(dist, dist, 0);
                    var pt1 = pt - vect;
                    var pt2 = pt + vect;
                    var inSel = Active.Editor.SelectCrossingWindow(pt2, pt1, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.SprinklerBlocks));
                    if (inSel.Status == PromptStatus.OK && inSel.Value.Count > 0)
                    {
                        var anId = ObjectId.Null;
                        var anPt = pt;
                        var shortDist = -1.0;
                        using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
                        {
                            var blockRef = (BlockReference)inSel.Value.GetObjectIds()[0].GetObject(OpenMode.ForRead);
                            anId = blockRef.ObjectId;
                            anPt = blockRef.Position;
                            shortDist = blockRef.Position.DistanceTo(pt);
                            for (var j = 1; j < inSel.Value.Count; j++)
                            {
                                var foundBlockRef =
                                (BlockReference)inSel.Value.GetObjectIds()[j].GetObject(OpenMode.ForRead);
                                if (pt.DistanceTo(foundBlockRef.Position) < shortDist)
                                {
                                    shortDist = pt.DistanceTo(foundBlockRef.Position);
                                    anId = foundBlockRef.ObjectId;
                                    anPt = foundBlockRef.Position;
                                }
                            }

                            // An exact hit (distance 0) is not swapped, and neither is anything
                            // found in the window corners outside the radius.
                            if (shortDist > 0 && shortDist < dist)
                            {
                                Active.WriteMessage("Swapping sprinkler.");
                                EraseSprinkler(anId);
                                // Lateral pipe ends that met the erased head are moved to the new
                                // insertion point.
                                PipeFactory.TweakLateralPipes(anPt, pt, tr);
                            }
                            tr.Commit();
                        }
                    }
                    // The jig's last rotation carries into the next jig and into the rotation
                    // prompt, so consecutive heads start aligned.
                    rot = jig._BlockRotation;
                    using (var tr = Active.Database.TransactionManager.StartTransaction())
                    {
                        double radius = 0;
                        if (ZALBENEX_Palettes._sprinklerControl.ShowCheckArcs)
                        {
                            radius = sprDef.Radius;
                        }

                        var blockId = InsertSprinklerBlockAtPoint(tr, sprDef, pt, rot, radius)?.ObjID ?? ObjectId.Null;
                        // Definitions whose block name ends in 'F' skip the rotation prompt, and
                        // so does a failed insert.
                        if (!sprDef.BlockName.EndsWith("F") && ZALBENEX_Settings.RotateSprinks && blockId != ObjectId.Null)
                        {
                            rot = Utililty.PromptUserRotation(pt, rot);
                            var blockRef = blockId.OpenAsWrite<BlockReference>();
                            blockRef.Rotation = rot;
                        }
                        tr.Commit();
                    }
                }
                else
                {
                    canceled = true;
                }
            } while (prRes.Status != PromptStatus.Cancel && prRes.Status != PromptStatus.Error && !canceled);
            }
            finally
            {
                System.Windows.Forms.Application.RemoveMessageFilter(filter);
            }
        }


        /// <summary>
        /// For the given point in the currently active coordinate system insert the given block.
        /// Set up Xdata for ZALBENEX and rotate the block. If the block is not found in the current
        /// drawing, create a new blockdef.
        /// </summary>
        /// <param name="sprinklerDef">ZALBENEX SprinklerDefinition</param>
        /// <param name="insPoint">3D insertion point for sprinkler block.</param>
        /// <param name="rotation">Rotation in radians.</param>
        /// <param name="arcRadius">Radius of design arc. </param>
        /// <param name="checkArcColor">ACI color of design arc, or empty for default/layer color.</param>
        /// <returns>New Sprinkler.</returns>
        public static Sprinkler InsertSprinklerBlockAtPoint(SprinklerDefinition sprinklerDef, Point3d insPoint,
                                                                 double rotation, double arcRadius, short checkArcColor = 256)
        {
            var blockId = Blocks.AddBlockDef(sprinklerDef.BlockName);
            if (blockId == ObjectId.Null)
            {
                // The fallback base name is the first 4 characters, or the first 6 for names
                // ending in 'F'. Names shorter than that throw here.
                var baseBlockName = sprinklerDef.BlockName.Substring(0, 4);
                if (sprinklerDef.BlockName.EndsWith("F"))
                {
                    baseBlockName = sprinklerDef.BlockName.Substring(0, 6);
                }
                blockId = MakeSprinklerBlock(sprinklerDef, baseBlockName);
            }
            if (blockId == ObjectId.Null)
            {
                Active.WriteMessage("Error creating sprinkler block " + sprinklerDef.BlockName);
                return null;
            }

            var xData = new ResultBuffer(
                              new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.SPRINKLER),
                              new TypedValue(XData.CODE_STRING, sprinklerDef.ID));
            xData.RegisterApps();
            var plotMult = Active.DrawingScale * sprinklerDef.PlotSize;
            var scale = new Scale3d(plotMult, plotMult, plotMult);
            var layer = ZALBENEX_Settings.SprinklerLayerName;
            Utililty.MakeLayer(layer, ZALBENEX_Settings.SprinklerLayerColor);
            // The sprinkler block is inserted at ACI 256 (ByLayer). The design arc colour is
            // handled separately, so that only the arc can be highlighted.
            var sprink = new Sprinkler(Blocks.InsertBlockAtPoint(blockId, insPoint, scale, rotation, layer, null, xData, 256))
            { AdjustedRadius = arcRadius };
            MakeDesignArc(sprink, 0, checkArcColor);
            return sprink;
        }

        /// <summary>
        /// For the given point in the currently active coordinate system insert the given block.
        /// Set up Xdata for ZALBENEX and rotate the block. If the block is not found in the current
        /// drawing, create a new blockdef.
        /// </summary>
        /// <param name="sprinklerDef">ZALBENEX SprinklerDefinition</param>
        /// <param name="insPoint">3D insertion point for sprinkler block.</param>
        /// <param name="rotation">Rotation in radians.</param>
        /// <param name="arcRadius">Radius of design arc. </param>
        /// <param name="checkArcColor">ACI color of design arc, or empty for default/layer color.</param>
        /// <returns>New Sprinkler.</returns>
        public static Sprinkler InsertSprinklerBlockAtPoint(Transaction tr, SprinklerDefinition sprinklerDef,
            Point3d insPoint, double rotation, double arcRadius, short checkArcColor = 256)
        {
            var blockId = Blocks.AddBlockDef(sprinklerDef.BlockName);
            if (blockId == ObjectId.Null)
            {
                var baseBlockName = sprinklerDef.BlockName.Substring(0, 4);
                if (sprinklerDef.BlockName.EndsWith("F"))
                {
                    baseBlockName = sprinklerDef.BlockName.Substring(0, 6);
                }
                blockId = MakeSprinklerBlock(sprinklerDef, baseBlockName);
            }
            if (blockId == ObjectId.Null)
            {
                Active.WriteMessage($"Error creating sprinkler block {sprinklerDef.BlockName}");
                return null;
            }

            var xData = new ResultBuffer(
                              new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.SPRINKLER),
                              new TypedValue(XData.CODE_STRING, sprinklerDef.ID));
            xData.RegisterApps();
            double plotMult = Active.DrawingScale * sprinklerDef.PlotSize;
            Scale3d scale = new Scale3d(plotMult, plotMult, plotMult);
            string layer = ZALBENEX_Settings.SprinklerLayerName;
            layer.MakeLayer(ZALBENEX_Settings.SprinklerLayerColor);
            var sprink = new Sprinkler(Blocks.InsertBlockAtPoint(tr, blockId, insPoint, scale, rotation, layer, null, xData, 256));

            // A zero radius means no design arc is drawn in this overload. The other overload
            // always tries one using the head's own radius.
            if (arcRadius > 0)
            {
                MakeDesignArc(sprink, arcRadius, checkArcColor);
            }

            return sprink;
        }

        /// <summary>
        /// Draw a circle with specified radius around the given sprinkler in the design arc
        /// layer. Create xdata with redundant key/value pairs to associate circle entity with sprinkler.
        /// </summary>
        /// <param name="spk"></param>
        /// <param name="arcRadius"></param>
        /// <returns></returns>
        private static ObjectId MakeDesignArc(Sprinkler spk, double arcRadius = 0, short color = 256)
        {
            var arcID = ObjectId.Null;
            // Zero falls back first to the adjusted throw and then to the catalogue radius. If all
            // three are zero, no circle is drawn.
            if (arcRadius == 0)
            {
                arcRadius = spk.AdjustedRadius;
            }

            if (arcRadius == 0)
            {
                arcRadius = spk.Radius;
            }

            if (spk.ObjID != ObjectId.Null && arcRadius > 0)
            {
                var circleIDs = new ObjectIdCollection
                {
                    spk.ObjID
                };

                using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
                {
                    var arcLayer = ZALBENEX_Settings.DesignArcLayerName;
                    arcLayer.MakeLayer(ZALBENEX_Settings.DesignArcLayerColor);

                    var circle = new Circle
                    {
                        Center = spk.Position,
                        Radius = arcRadius,
                        Layer = arcLayer
                    };
                    // Only real ACI colours 1-255 are applied. 0 (ByBlock) and 256 (ByLayer) leave
                    // the circle on its layer colour.
                    if (color < 256 && color > 0)
                    {
                        circle.ColorIndex = color;
                    }
                    var curSpace = Active.Database.CurrentSpaceId.OpenAsWrite<BlockTableRecord>();
                    arcID = curSpace.AppendEntity(circle);
                    tr.AddNewlyCreatedDBObject(circle, true);
                    circleIDs.Add(arcID);

                    // add the handle to the circle for the associated sprinkler
                    var circleHandle = arcID.GetHandle().ToString();
                    var circleXData = new TypedValueList
                                          {
                                        new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.RADIUS_HANDLE),
                                        new TypedValue(XData.CODE_STRING, circleHandle)
                                    };
                    spk.ObjID.WriteXData(circleXData);

                    // add the handle to the sprinkler for the associated circle
                    var sprinklerHandle = spk.ObjID.GetHandle().ToString();
                    var sprinklerXData = new TypedValueList
                                           {
                                        new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.SPRINKLER_HANDLE),
                                        new TypedValue(XData.CODE_STRING, sprinklerHandle)
                                    };
                    arcID.WriteXData(sprinklerXData);

                    tr.Commit();
                }

                // Head and circle are grouped. EraseSprinkler and SetSprinklerRadius find the
                // circle through this group.
                Utililty.CreateAnonymousGroup(circleIDs, "ZALBENEX_SPRINK");
            }

            return arcID;
        }


        /// <summary>
        /// Interactively select alternative sprinklers along a polyline.
        /// </summary>
        /// <param name="sprinkler">
        /// The type of sprinkler to be inserted. If null use the currently selected sprinkler in
        /// the properties form.
        /// </param>
        public static void LayoutSprinklersOnPolyline(SprinklerDefinition sprinkler = null)
        {
            if (sprinkler == null)
            {
                sprinkler = ZALBENEX_Palettes._sprinklerControl.SelSprinkler;

            }

            if (sprinkler == null)
            {
                sprinkler = PickSprinkler();
            }


            if (sprinkler == null)
            {
                return;
            }
            var dOptions = new PromptDistanceOptions("\nEnter Max Spacing (Enter for default)");
            dOptions.DefaultValue = sprinkler.Radius;
            var dr = Active.Editor.GetDistance(dOptions);
            // Spacing of 1 unit or less is refused, as is a cancelled prompt. The sign of a
            // negative entry is dropped.
            if (dr.Status != PromptStatus.OK || System.Math.Abs(dr.Value) <= 1)
            {
                Active.WriteMessage("\nSprinkler spacing must be greater than 1.");
                return;
            }

            var spacing = System.Math.Abs(dr.Value);

            var peo = new PromptEntityOptions("\nPick Polyline for sprinkler layout or Draw new polyline:[D] ", "D");
            peo.SetRejectMessage("Gotta be a polyline!");
            peo.AddAllowedClass(typeof(Polyline), true);
            peo.AddAllowedClass(typeof(Line), true);
            peo.AddAllowedClass(typeof(Arc), true);
            peo.AddAllowedClass(typeof(Curve), true);
            var loop = true;
            while (loop)
            {
                var sprinks = new List<Sprinkler>();
                var per = Active.Editor.GetEntity(peo);
                if (per.Status == PromptStatus.OK)
                {
                    var lat = ZALBENEX_Settings.RotateSprinks;
                    var spList = DistributeSprinklersAlongPolyline(sprinkler, per.ObjectId, spacing, lat);
                    if (spList.Count == 0)
                    {
                        loop = false;
                    }
                }
                // user wants to draw polyline
                else if (per.Status == PromptStatus.Keyword)
                {
                    var curLayer = Active.GetCurrentLayer();
                    Utililty.SetLayer(ZALBENEX_Settings.LayoutLayerName, ZALBENEX_Settings.LayoutLayerColor, false);
                    var jig = new BulgePolyJig(Active.Editor.CurrentUserCoordinateSystem);
                    var loopTwo = true;
                    while (loopTwo)
                    {
                        var ps = Active.Editor.Drag(jig).Status;

                        if (ps == PromptStatus.Keyword)
                        {
                            if (jig.IsUndoing)
                            {
                                jig.RemoveLastVertex();
                            }
                        }
                        else if (ps == PromptStatus.None)
                        {
                            // Enter ends the current polyline. The trailing rubber-band vertex is
                            // removed, and a layout is made only if at least two vertices remain.
                            jig.RemoveLastVertex();
                            if (jig.GetEntity().NumberOfVertices > 1)
                            {
                                var tempPline = jig.Append();
                                var lat = ZALBENEX_Settings.RotateSprinks;
                                DistributeSprinklersAlongPolyline(sprinkler, tempPline, spacing, lat);
                                jig.GetEntity().Dispose();
                                jig = new BulgePolyJig(Active.Editor.CurrentUserCoordinateSystem);
                            }
                        }
                        else if (ps == PromptStatus.OK)
                        {
                            jig.AddDummyVertex();
                        }
                        else
                        {
                            jig.GetEntity().Dispose();
                            loopTwo = false;
                        }
                    }

                    // resetting layer back to what is was.
                    Utililty.SetLayer(curLayer, 7, true);
                }
                else
                {
                    loop = false;
                }
            }
        }

        /// <summary>
        /// Place sprinklers along a polyline distributed evenly
        /// with sprinkler positions at vertices where there is a sharp
        /// corner.
        /// </summary>
        /// <param name="sprinkDef">The type of sprinkler to be inserted.</param>
        /// <param name="polyId">Polyline id to evenly distribute sprinklers along.</param>
        /// <param name="maxSpacing">Max space between sprinklers.</param>
        /// <param name="rotate">Wether to adjust rotation.</param>
        /// <returns></returns>
        static List<Sprinkler> DistributeSprinklersAlongPolyline(SprinklerDefinition sprinkDef, ObjectId polyId, double maxSpacing, bool rotate)
        {
            var sprinks = new List<Sprinkler>();
            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                var pline = tr.GetObject(polyId, OpenMode.ForRead, false, true) as Polyline;
                if (pline == null)
                {
                    return sprinks;
                }

                if (pline.Length < sprinkDef.Radius)
                {
                    Active.WriteMessage("Polyline too short to layout sprinklers.");
                    return sprinks;
                }

                if (pline.Closed)
                {
                    Active.WriteMessage("\nPolyline layout doesn't work on closed polylines yet.");
                    return sprinks;
                }


                var angles = pline.ListVertexAngles();
                // The polyline is split wherever the vertex angle is sharper than 150 degrees, so
                // each piece is spaced separately and corners always get a head.
                var pLines = pline.BreakAtAngle(150 * PI / 180);
                if (pLines.Count == 0)
                {
                    Active.WriteMessage("\nProblem analyzing polyline, try running 'overkill' command on it an run again.");
                    return sprinks;
                }

                var pPo = new PromptPointOptions("\nPick side to offset or <Enter> for none:")
                {
                    AllowNone = true
                };

                /** if the user does not pick a side of the polyline we'll still continue **/
                var origin = new Point3d();
                var pPr = Active.Editor.GetPoint(pPo);
                if (pPr.Status == PromptStatus.OK)
                {
                    origin = pPr.Value;
                }

                // Calculate the angle of origin (op) of the object...
                var par = pline.GetClosestPointTo(origin, false);
                var parRad = pline.GetFirstDerivative(par).RadsFromXAxis();

                // Project a point from the object's closest point to the 
                // origin along the perpendicular of the angle of origin.
                var cwPt = par.Polar(parRad + (PI / 2), 1);
                var ccwPt = par.Polar(parRad - (PI / 2), 1);

                // offset the plop so it will either be on the left or the right
                // of the given polyline.
                var offset = PI / 2;
                {
                    if (origin.DistanceTo(cwPt) > origin.DistanceTo(ccwPt))
                    {
                        offset = -PI / 2;
                    }
                }

                var radSum = 0.0;
                var spCount = 0;
                Point3d lastPoint = new Point3d();
                double lastRot = 0;
                // Definitions whose nozzle ends in 'F' are never rotated along the line. This also
                // assumes Nozzle is non-empty.
                if (sprinkDef.Nozzle[sprinkDef.Nozzle.Length - 1] == 'F')
                {
                    rotate = false;
                }

                foreach (var pl in pLines)
                {
                    // Ceiling keeps the actual spacing at or below the maximum. For example, a
                    // length of 50 with a maximum of 15 gives 4 segments spaced 12.5 apart.
                    var numOfSegs = (int)Math.Ceiling(pl.Length / maxSpacing);
                    pl.PrintDebugVertices();
                    // actual spacing
                    var sp = pl.Length / numOfSegs;

                    // looks like we have to do off by one if the polyline has already
                    // bulged (become a compoud curve)
                    for (var i = 0; i <= numOfSegs; i++)
                    {
                        var sprink = new Sprinkler(sprinkDef);
                        sprink.Position = pl.GetPointAtDist(i * sp);
                        if (pPr.Status == PromptStatus.OK)
                        {
                            OffsetWVector(sprink, pl, offset, rotate);
                        }

                        // Points before the end are inserted now. The end point is remembered and
                        // overwritten by each later piece, so only the final piece's end survives.
                        if (i < numOfSegs)
                        {
                            InsertSprinklerBlockAtPoint(tr, sprinkDef, sprink.Position, sprink.rotation, maxSpacing);
                            sprinks.Add(sprink);
                            spCount++;
                            // radSum accumulates flow, not radius. It feeds the total-flow
                            // message.
                            radSum += sprinkDef.Flow;
                        }
                        else
                        {
                            lastPoint = sprink.Position;
                            lastRot = sprink.rotation;
                        }
                    }
                }

                // go ahead and place the last one since it had no follower
                if (spCount > 0)
                {
                    var sprink = InsertSprinklerBlockAtPoint(tr, sprinkDef, lastPoint, lastRot, maxSpacing);
                    if (sprink != null)
                    {
                        sprinks.Add(sprink);
                    }

                    spCount++;
                    radSum += sprinkDef.Flow;
                }
                tr.Commit();
                Active.WriteMessage($"\n{spCount} sprinklers, total flow: {radSum:F1}");

                // handle laterals
                var doLat = Utililty.PromptUserYesNo("Draw lateral pipe to new sprinklers?",
                   ZALBENEX_Settings.LateralPolylineSprinks);
                // PromptUserYesNo returns 1 for yes and 0 for no. The remembered default is only
                // updated for those two answers, so a cancel leaves the setting unchanged.
                if (doLat > 0)
                {
                    // Only the closing head is added to the list as an inserted instance. The
                    // other entries are the unsaved positions computed above, and only their
                    // positions are used here.
                    var points = sprinks.Select(sprinkler => sprinkler.Position).ToList();

                    PipeDefinition latDef;
                    if (PipeFactory.ProjectPipes().TryGetValue(ZALBENEX_Settings.LateralPipe, out latDef))
                    {
                        PipeFactory.LateralSprinklers(points, latDef, false);
                    }
                }

                if (doLat == 1)
                {
                    ZALBENEX_Settings.LateralPolylineSprinks = true;
                }

                if (doLat == 0)
                {
                    ZALBENEX_Settings.LateralPolylineSprinks = false;
                }
            }
            return sprinks;
        }

        /// <summary>
        /// Given a layout curve, figure out where you would like to place your sprinklers.
        /// yes this is laying down sprinklers between points on a curve or polyline.
        /// </summary>
        /// <param name="layoutCurve">Curve that sprinklers will be distributed along.</param>
        /// <param name="sprink"></param>
        /// <param name="boundingCurve">A curve that will be used as a boundry for the sprinkler 
        /// layout. should really parallel the layout curve.</param>
        /// <returns>New sprinklers.</returns>
        public static List<Sprinkler> LayAlongBetween(Curve layoutCurve, SprinklerDefinition sprink,
            Curve boundingCurve)
        {
            // this list is used to determine the 3 pipe sizes that will make up the entire pipe layout.
            var posSprinks = GetSeriesSprinklers(sprink, true).OrderBy(spr => spr.Radius).ToList();

            var largestRadius = posSprinks[posSprinks.Count - 1].Radius;
            var smallestRadius = posSprinks[0].Radius;

            var addSprinks = new List<Sprinkler>();
            var finalSprinks = new List<Sprinkler>();
            // first establish a couple of dummy sprinklers to use to determine range info for our layout.

            var backSprinkler = (Sprinkler)GetTempSprinklerForDistance(
                           layoutCurve.StartPoint.DistanceTo(boundingCurve.GetClosestPointTo(layoutCurve.StartPoint,
                           false)), posSprinks, 0).Clone();
            backSprinkler.Position = layoutCurve.StartPoint;
            var frontSprinkler = (Sprinkler)GetTempSprinklerForDistance(
                layoutCurve.EndPoint.DistanceTo(boundingCurve.GetClosestPointTo(layoutCurve.EndPoint, false)),
                posSprinks, 0).Clone();
            frontSprinkler.Position = layoutCurve.EndPoint;

            // now we step from the beginning of the curve toward the ends, each direction
            // until we have enough sprinklers for the curve (as laid out).
            var count = 0;
            var stop = false;
            do
            {
                // if we're close don't even bother
                var disBack = backSprinkler.Position.DistanceTo(frontSprinkler.Position);
                // This stops before adding anything when the two end heads' coverage circles
                // already touch or overlap.
                if (disBack < backSprinkler.AdjustedRadius + frontSprinkler.AdjustedRadius)
                {
                    stop = true;
                    break;
                }

                /// First at the backSprinkler, adjust the solution closer to what we're looking for...
                var backAddSprinkler = GetInternalSprinkler(backSprinkler, layoutCurve, boundingCurve, frontSprinkler, posSprinks, .5);
                if (backAddSprinkler != null)
                {
                    addSprinks.Add(backAddSprinkler);
                    backSprinkler = backAddSprinkler;
                }
                else
                {
                    stop = true;
                }
                disBack = backSprinkler.Position.DistanceTo(frontSprinkler.Position);
                // now see if they will overlap
                if (disBack < backSprinkler.AdjustedRadius + frontSprinkler.AdjustedRadius)
                {
                    stop = true;
                    break;
                }

                if (!stop)
                {
                    var frontAddSprinkler = GetInternalSprinkler(frontSprinkler, layoutCurve, boundingCurve, backSprinkler, posSprinks, -.5);
                    if (frontAddSprinkler != null)
                    {
                        // A front head that would sit inside both the back head's and its own
                        // coverage is not added, but it still becomes the new front so that the
                        // gap check below uses it.
                        if (disBack < backSprinkler.AdjustedRadius && disBack < frontAddSprinkler.AdjustedRadius)
                        {
                            // we will leave a small hole if we don't stop...
                            stop = true;
                        }
                        else
                        {
                            addSprinks.Add(frontAddSprinkler);
                        }


                        frontSprinkler = frontAddSprinkler;
                    }
                    else
                    {
                        stop = true;
                    }
                }
                count++;
            } while (!stop && count < 1000);

            /// This is the padding run that determines if we can fit in one extra sprinkler to kill any residual holes.
            var missingMid = false;

            /// find the imagenary internal point between the last two sprinklers that we found
            /// see what we need to fit that.
            var firstDistance = GetDistanceToPoint(layoutCurve, backSprinkler.Position);
            var lastDistance = GetDistanceToPoint(layoutCurve, frontSprinkler.Position);
            // The covered ends are distances along the layout curve. Back coverage ends at its
            // position plus its throw, and front coverage starts at its position minus its throw.
            var lastGoodFirst = firstDistance + backSprinkler.AdjustedRadius;
            var lastGoodLast = lastDistance - frontSprinkler.AdjustedRadius;
            var newDistAlong = (lastGoodLast + lastGoodFirst) / 2;
            var newToCheckPt = GetPointAtDistance(layoutCurve, newDistAlong);
            var closePt = boundingCurve.GetClosestPointTo(newToCheckPt, false);
            var dist = closePt.DistanceTo(newToCheckPt);

            // finally check this imagenary point
            if (dist + .5 > backSprinkler.Position.DistanceTo(newToCheckPt))
            {
                if (dist + .5 > frontSprinkler.Position.DistanceTo(newToCheckPt))
                {
                    var add = (Sprinkler)GetTempSprinklerForDistance(dist, posSprinks, 0).Clone();
                    add.Position = newToCheckPt;
                    add.AdjustedRadius = dist;
                    addSprinks.Add(add);
                    missingMid = true;
                }
            }

            if (!missingMid)
            {
                var tmpDistAlong = lastGoodLast - lastGoodFirst;
                // With no midpoint head, a head is tried one third of the way into the remaining
                // gap, sized to the boundary distance at that point.
                var tmpToCheckPt = layoutCurve.GetPointAtDist(lastGoodFirst + (tmpDistAlong / 3));
                var tmpDist = boundingCurve.GetClosestPointTo(tmpToCheckPt, false).DistanceTo(tmpToCheckPt);
                var add = (Sprinkler)GetTempSprinklerForDistance(tmpDist, posSprinks, 0).Clone();
                add.Position = tmpToCheckPt;
                add.AdjustedRadius = tmpDist;
                addSprinks.Add(add);


                var tmpBothToCheckPt = layoutCurve.GetPointAtDist(lastGoodFirst + (tmpDistAlong * 2 / 3));
                var tmpBothDist = boundingCurve.GetClosestPointTo(tmpBothToCheckPt, false).DistanceTo(tmpBothToCheckPt);
                var tmpBothAdd = (Sprinkler)GetTempSprinklerForDistance(tmpBothDist, posSprinks, 0).Clone();
                tmpBothAdd.Position = tmpBothToCheckPt;
                tmpBothAdd.AdjustedRadius = tmpBothDist;
                addSprinks.Add(tmpBothAdd);
            }

            foreach (var addSprink in addSprinks)
            {
                var closestPointOnBoundry = boundingCurve.GetClosestPointTo(addSprink.Position, false);
                // The offset is taken toward the boundary curve's closest point, so heads sit on
                // the boundary side of the layout curve and face along it.
                Offset(addSprink, layoutCurve, closestPointOnBoundry, true);
                short chekArcCol = 256;
                // Throws are clamped into the range from 0.75 times the radius up to the full
                // radius. Either clamp marks the design arc with ACI colour 1 so that adjusted
                // heads stand out.
                if (addSprink.AdjustedRadius < addSprink.Radius * .75)
                {
                    chekArcCol = 1;
                    addSprink.AdjustedRadius = addSprink.Radius * .75;
                }


                if (addSprink.AdjustedRadius >= addSprink.Radius)
                {
                    chekArcCol = 1;
                    addSprink.AdjustedRadius = addSprink.Radius;
                }

                var addedSprink = InsertSprinklerBlockAtPoint(addSprink.Definition, addSprink.Position, addSprink.rotation, addSprink.AdjustedRadius, chekArcCol);
                finalSprinks.Add(addedSprink);
            }


            return finalSprinks;
        }

        /// <summary>
        /// Keep adding more sprinklers until the closest point to a boundry curve is more than half the sprinkler radius.
        /// Offset the new sprinkler, temporarily back to the boundryCurve, then add it. We'll need to move mult sprinklers
        /// at once, so this should calculate all positions BEFORE moving any spriknlers.
        /// </summary>
        /// <param name="startSprink"></param>
        /// <param name="layoutCurve"></param>
        /// <param name="boundingCurve"></param>
        /// <param name="boundSprinkler">Sprinkler we are looking to fit, used to drop index down if need be.</param>
        /// <param name="posSprinks"></param>
        /// <param name="increment"></param>
        /// <returns>Internal sprinkler, or null if the end of the curve is reached.</returns>
        static Sprinkler GetInternalSprinkler(Sprinkler startSprink, Curve layoutCurve, Curve boundingCurve,
            Sprinkler boundSprinkler, List<SprinklerDefinition> posSprinks, double increment)
        {
            var oldDist = startSprink.Position.DistanceTo(boundSprinkler.Position);
            var startParam = layoutCurve.StartParam;
            var endParam = layoutCurve.EndParam;
            var distanceAtEndParam = layoutCurve.GetDistanceAtParameter(endParam);
            var startDis = layoutCurve.GetDistanceAtParameter(startParam);
            var totalDist = distanceAtEndParam - startDis;
            var back = false;
            Sprinkler addSpr = null;


            // Only when the two heads already sit closer than the sum of their catalogue radii is
            // a single fill-in head placed midway between their covered ends. Otherwise the loop
            // below walks along the curve.
            if (oldDist < startSprink.Radius + boundSprinkler.Radius)
            {
                double first;
                double last;
                // A negative increment means the search runs from the end of the curve back toward
                // the start, so the roles of the start head and the bound head swap when measuring
                // covered distances.
                if (increment < 0)
                {
                    first = GetDistanceToPoint(layoutCurve, boundSprinkler.Position) + boundSprinkler.AdjustedRadius;
                    last = GetDistanceToPoint(layoutCurve, startSprink.Position) - startSprink.AdjustedRadius;
                }
                else
                {
                    first = GetDistanceToPoint(layoutCurve, startSprink.Position) + startSprink.AdjustedRadius;
                    last = GetDistanceToPoint(layoutCurve, boundSprinkler.Position) - boundSprinkler.AdjustedRadius;
                }

                // Midpoint of the uncovered gap in distance along the curve. For example, if
                // coverage ends at 20 on one side and resumes at 30 on the other, the fill-in goes
                // at 25.
                var halfDist = (last + first) / 2;

                var midPt = GetPointAtDistance(layoutCurve, halfDist);
                // The required throw is the gap from the midpoint to the boundary curve, not the
                // gap to either neighbouring head.
                var distNeed = boundingCurve.GetClosestPointTo(midPt, false).DistanceTo(midPt);

                if (distNeed > startSprink.Position.DistanceTo(midPt))
                {
                    if (distNeed > boundSprinkler.Position.DistanceTo(midPt))
                    {
                        addSpr = GetTempSprinklerForDistance(distNeed, posSprinks, increment);
                        addSpr.Position = midPt;
                        addSpr.AdjustedRadius = distNeed;
                        back = true;
                    }
                    else
                    {
                        addSpr = GetTempSprinklerForDistance(distNeed, posSprinks, increment);
                        addSpr.Position = midPt;
                        addSpr.AdjustedRadius = distNeed;
                        back = true;
                    }
                }
                else
                {
                    addSpr = GetTempSprinklerForDistance(distNeed, posSprinks, increment);
                    addSpr.Position = midPt;
                    addSpr.AdjustedRadius = distNeed;
                    back = true;

                }
            }


            // essentially recreating arcLength
            var distanceAtParam = 0.0;
            distanceAtParam = GetDistanceToPoint(layoutCurve, startSprink.Position);
            // increment should be positive for counterclockwise vertices
            var targetDist = distanceAtParam + increment;
            // Clamping keeps the distance strictly inside the curve, because
            // GetParameterAtDistance throws for distances outside the curve's length.
            if (targetDist <= 0)
            {
                targetDist = .001; //start!
            }

            if (targetDist >= totalDist)
            {
                targetDist = totalDist - .001; //end...
            }

            var newPoint = GetPointAtDistance(layoutCurve, targetDist);

            var prevPoint = newPoint;
            // The list is sorted ascending by radius, so this is the largest available radius.
            // Passing beyond it means no head in the series can reach back to the start head.
            var smallestPosRad = posSprinks[posSprinks.Count - 1].Radius;
            // A head is never credited with less than three quarters of the smallest catalogue
            // radius. This matches the 0.75 floor applied when the heads are finally inserted.
            var lastPosRadius = posSprinks[0].Radius * .75;

            while (!back)
            {
                var closePoint = boundingCurve.GetClosestPointTo(newPoint, false);
                var curDistFromOrigin = newPoint.DistanceTo(closePoint);

                // sweet!  the sprinkler just keeps getting bigger!
                addSpr = GetTempSprinklerForDistance(curDistFromOrigin, posSprinks, increment);

                // The walk stops growing the candidate once it has moved too far from the start
                // head: farther than the boundary gap, the largest radius, or the start head's own
                // coverage. It also stops once it has entered the far head's coverage.
                if (newPoint.DistanceTo(startSprink.Position) > curDistFromOrigin
                    || newPoint.DistanceTo(startSprink.Position) > smallestPosRad
                    || newPoint.DistanceTo(startSprink.Position) > startSprink.AdjustedRadius
                    || newPoint.DistanceTo(boundSprinkler.Position) < boundSprinkler.AdjustedRadius
                        )
                {

                    // The step back to prevPoint is taken only when the boundary gap here is
                    // larger than the minimum allowed throw. Otherwise the walk continues, so very
                    // narrow spots never end the search.
                    if (curDistFromOrigin > lastPosRadius)
                    {
                        // we're done.
                        back = true;

                        // The head goes at the previous point, which still satisfied the limits
                        // above. The current point is the first one that broke them.
                        addSpr.Position = prevPoint;
                        closePoint = boundingCurve.GetClosestPointTo(prevPoint, false);
                        curDistFromOrigin = prevPoint.DistanceTo(closePoint);


                        addSpr.AdjustedRadius = curDistFromOrigin;
                        // The adjusted throw is capped to the definition's radius and floored to
                        // the minimum throw, so the design arc never exceeds what the nozzle can
                        // reach.
                        if (addSpr.AdjustedRadius > addSpr.Radius)
                        {
                            addSpr.AdjustedRadius = addSpr.Radius;
                        }

                        if (addSpr.AdjustedRadius < lastPosRadius)
                        {
                            addSpr.AdjustedRadius = lastPosRadius;
                        }
                    }
                }

                // end the loop if we've gone around the except once
                distanceAtParam += increment;
                // Returning null tells LayAlongBetween that this side has run off the curve, which
                // ends the layout loop.
                if (distanceAtParam <= 0 || distanceAtParam >= totalDist)
                {
                    return null;
                }


                prevPoint = newPoint;
                newPoint = GetPointAtDistance(layoutCurve, distanceAtParam);



            }
            return addSpr;
        }

        /// <summary>
        /// Return a distance along a given curve to the given point. Try to move
        /// the point onto the curve if it's not already there.
        /// </summary>
        /// <param name="curve">Curve</param>
        /// <param name="pt">Point</param>
        /// <returns></returns>
        public static double GetDistanceToPoint(Curve curve, Point3d pt)
        {
            var closestPoint = curve.GetClosestPointTo(pt, false);
            var ps = curve.GetParameterAtPoint(closestPoint);
            var lengthAt = curve.GetDistanceAtParameter(ps);
            // Subtracting the start distance makes the result relative to the curve start, which
            // may not lie at parameter 0.
            var distanceAtStart = curve.GetDistanceAtParameter(curve.StartParam);
            return lengthAt - distanceAtStart;
        }

        /// <summary>
        /// Get point at distance along curve.
        /// </summary>
        /// <param name="curve">Curve</param>
        /// <param name="dist">distance along curve.</param>
        /// <returns>Point at distance on curve.</returns>
        public static Point3d GetPointAtDistance(Curve curve, double dist)
        {
            var ps = curve.GetParameterAtDistance(dist);
            return curve.GetPointAtParameter(ps);
        }

        /// <summary>
        /// Move the handed in sprinkler perpendicular to the given curve, on the side of 
        /// the closest point.
        /// </summary>
        /// <param name="spk">Sprinkler to offset</param>
        /// <param name="curve">Curve to offset from.</param>
        /// <param name="closePoint">Point on curve to check dist from for offset.</param>
        /// <param name="rotate">Wether to rotate tht block reference.</param>
        static void Offset(Sprinkler spk, Curve curve, Point3d closePoint, bool rotate = true)
        {
            var ucs = Active.Editor.CurrentUserCoordinateSystem;
            var closestCpDis = closePoint.DistanceTo(spk.Position);

            try
            {
                var radFromX = curve.GetFirstDerivative(spk.Position).RadsFromXAxis();
                // Heads are pushed half the plotted symbol size off the curve, so the symbol sits
                // beside the line rather than on it.
                var offSetDis = spk.PlotSize * Active.DrawingScale / 2;
                var line = new Line();

                var perpVect = curve.GetFirstDerivative(spk.Position).GetPerpendicularVector();
                var cwPt = (spk.Position + (perpVect * offSetDis)).TransformBy(ucs);
                // If the first perpendicular moves away from the boundary point, the other side is
                // used and the head is turned 180 degrees to face the boundary.
                if (cwPt.DistanceTo(closePoint) > closestCpDis)
                {
                    cwPt = (spk.Position - (perpVect * offSetDis)).TransformBy(ucs);
                    radFromX += PI;
                }

                spk.Position = cwPt;
                if (rotate)
                {
                    spk.rotation = radFromX;
                }
            }
            catch (System.Exception ex)
            {
            }
        }

        static void OffsetWVector(Sprinkler spk, Polyline pLine, double offSetRotation, bool rotate = true)
        {
            var ucs = Active.Editor.CurrentUserCoordinateSystem;

            try
            {
                var radFromX = pLine.GetFirstDerivative(spk.Position).RadsFromXAxis();
                var offSetDis = spk.PlotSize * Active.DrawingScale / 2;

                var cwPt = spk.Position.Polar(radFromX + offSetRotation, offSetDis).TransformBy(ucs);
                spk.Position = cwPt;
                if (rotate)
                {
                    // Heads offset to the negative side are turned 180 degrees, so both sides face
                    // the line.
                    if (offSetRotation < 0)
                    {
                        spk.rotation = radFromX + PI;
                    }
                    else
                    {
                        spk.rotation = radFromX;
                    }
                }

            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// Given a list of sprinklers find the first one that is closest to the 
        /// given distance, with an optional fuzz factor for checking spans.
        /// </summary>
        /// <param name="distance">Distance to serach for.</param>
        /// <param name="list">List of  of sprinklers to search thorugh.</param>
        /// <param name="fuzz">Wiggle room for finding a close distance match</param>
        /// <returns>The sprinkler that better covers the space given, based on a distance.</returns>
        public static Sprinkler GetTempSprinklerForDistance(double distance, List<SprinklerDefinition> list, double fuzz = 0)
        {
            if (list.Count <= 0)
            {
                return null;
            }
            var sprinks = list.OrderBy(spr => spr.Radius).ToList();
            // Distances below the smallest radius still get the smallest head rather than null, so
            // callers always receive a sprinkler when the list is non-empty.
            if (distance < sprinks[0].Radius)
            {
                return new Sprinkler(sprinks[0]); //not sure this has ever happened
            }


            // With two or more definitions, any distance above the second-largest radius takes the
            // largest one. For example, radii 8, 12 and 15 with a distance of 13 return the 15
            // definition. With a single definition, Max(...) keeps the index at 0.
            if (distance > sprinks[Max(sprinks.Count - 2, 0)].Radius)
            {
                return new Sprinkler(sprinks[sprinks.Count - 1]);
            }

            // The list is sorted by radius, so this returns the smallest definition whose radius
            // plus fuzz reaches the distance. A positive fuzz (0.5) lets a slightly smaller head
            // qualify, and a negative fuzz (-0.5) demands a slightly larger one.
            return new Sprinkler(sprinks.FirstOrDefault(spk => spk.Radius + fuzz >= distance));
        }

        /// <summary>
        /// Show modal form for user to pick new sprinklers for active drawing.
        /// </summary>
        public static void SprinklerForm()
        {
            try
            {
                Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(new SprinklerForm(ZALBENEX_Application.ImperialSprinklers) { StartPosition = FormStartPosition.CenterScreen });
                ZALBENEX_Palettes.UpdateSprinklerList();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        /// <summary>
        /// For the given sprinkler create the necessary complex block.
        /// </summary>
        /// <param name="sprinkler">ZALBENEX_Sprinkler to create block for.</param>
        /// <param name="baseBlockName">Name of block to use as block itself! (ex. "ShapeCircle")</param>
        /// <returns></returns>
        public static ObjectId MakeSprinklerBlock(SprinklerDefinition sprinkler, string baseBlockName)
        {
            var blockId = Blocks.AddBlockDef(sprinkler.BlockName);
            if (blockId != ObjectId.Null)
            {
                blockId.WriteXData(sprinkler.XDataList());
                return blockId;
            }
            // Base names under 4 characters are rejected before any block lookup.
            if (baseBlockName.Length < 4)
            {
                return ObjectId.Null;
            }

            /// base block should be already in the current drawing database.
            var largeBaseBlockId = Blocks.AddBlockDef(baseBlockName);

            if (largeBaseBlockId == ObjectId.Null)
            {
                return ObjectId.Null;
            }

            var dbObjectCollection = new DBObjectCollection();

            // The base shape is nested on layer 0 so that it takes the layer of the sprinkler
            // insert.
            var blockRefBase = new BlockReference(Point3d.Origin, largeBaseBlockId) { Layer = "0" };
            dbObjectCollection.Add(blockRefBase);

            var txts = NozzleTexts(sprinkler.Nozzle);
            foreach (var txt in txts)
            {
                dbObjectCollection.Add(txt);
            }

            blockId = Blocks.CreateBlock(sprinkler.BlockName, dbObjectCollection, sprinkler.XDataList());
            return blockId;
        }

        /// <summary>
        /// Prompt user to enter sprinkler defintion of interest.
        /// </summary>
        /// <returns>Sprinkler definition from existing sprinkler.</returns>
        static SprinklerDefinition PickSprinkler()
        {
            SprinklerDefinition retSprink = null;
            var peo = new PromptEntityOptions("\nPick Sprinkler for Layout:");
            peo.SetRejectMessage("\nMust be a block reference...");
            peo.AddAllowedClass(typeof(BlockReference), true);

            var per = Active.Editor.GetEntity(peo);
            if (per.Status == PromptStatus.OK)
            {
                var xData = per.ObjectId.ReadString(ZALBENEX_AppName.SPRINKLER);
                if (xData.Length > 0)
                {
                    BlockReference blockRef;
                    using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
                    {
                        blockRef = per.ObjectId.GetObject(OpenMode.ForRead) as BlockReference;

                        tr.Commit();
                    }

                    // The indexer throws if the picked block's sprinkler ID has no entry in the
                    // drawing dictionary.
                    retSprink = DWGSprinklers()[xData];
                    retSprink.BlockName = blockRef.Name;
                }
            }
            return retSprink;
        }

        /// <summary>
        /// Create a list of Mtexts that will be used to descibe the sprinkler on 
        /// the complex block.
        /// </summary>
        /// <param name="nozzleString"></param>
        /// <returns></returns>
        private static List<DBText> NozzleTexts(string nozzleString)
        {
            var retList = new List<DBText>();
            var mTextLeftBottom = new DBText
            {
                Position = new Point3d(-.4, -.4, 0),
                Height = .8,
                TextString = nozzleString,
                TextStyleId = ZALBENEX.AutodeskUtility.Styles.GetTextStyleID("ZALBENEX_Blocks"),
                HorizontalMode = TextHorizontalMode.TextFit,
                AlignmentPoint = new Point3d(.4, -.4, 0),
                VerticalMode = TextVerticalMode.TextVerticalMid,
                Layer = "0"
            };
            retList.Add(mTextLeftBottom);
            return retList;
        }

        /// <summary>
        /// Use the baseSprinklers radius to go down the sprinkler ladder, selecting an alternative
        /// sprinkler that has a smaller yet closest radius than the baseSprinkler.
        /// </summary>
        /// <param name="baseSprink">Base SprinklerDefinition, used to find next lower radius one.</param>
        /// <returns>Sprinkler with a radius smaller than the baseSprinklers (if any).</returns>
        static SprinklerDefinition GetPreviousSprinklerInSeries(SprinklerDefinition baseSprink)
        {
            SprinklerDefinition retSprink = null;
            var seriesSprinks = GetSeriesSprinklers(baseSprink, false);
            var baseSprinkIndex = 0;
            try
            {
                baseSprinkIndex = seriesSprinks.FindIndex(s => s.ID.Equals(baseSprink.ID));
            }
            catch (System.Exception ex)
            {
            }

            // FindIndex returns -1 when the base is not in the series. The >= 1 test then yields
            // null, and index 0 has no smaller neighbour.
            if (baseSprinkIndex >= 1)
            {
                retSprink = seriesSprinks[baseSprinkIndex - 1];
            }
            return retSprink;
        }

        /// <summary>
        /// Use the baseSprinklers radius to go up the sprinkler ladder, selecting an alternative
        /// sprinkler that has a larger yet closest radius than the baseSprinkler.
        /// </summary>
        /// <param name="baseSprink">Base SprinklerDefinition, used to find next higher radius one.</param>
        /// <returns>Sprinkler with a radius larger than the baseSprinklers (if any).</returns>
        static SprinklerDefinition GetNextSprinklerInSeries(SprinklerDefinition baseSprink)
        {
            SprinklerDefinition retSprink = null;
            var seriesSprinks = GetSeriesSprinklers(baseSprink, false);
            var baseSprinkIndex = 0;
            try
            {
                baseSprinkIndex = seriesSprinks.FindIndex(s => s.ID.Equals(baseSprink.ID));
            }
            catch (Exception ex)
            {
            }

            // The last entry has no larger neighbour, so null is returned and the caller keeps the
            // current definition.
            if (baseSprinkIndex < seriesSprinks.Count - 1)
            {
                retSprink = seriesSprinks[baseSprinkIndex + 1];
            }

            return retSprink;
        }

        /// <summary>
        /// Given a base sprinkler return a list of all related (same series) ones.
        /// </summary>
        /// <param name="baseSprinkler">Base sprinkler to compare with the rest.</param>
        /// <param name="matchNozzle">Wether to look at the nozzle number in the comparison.</param>
        /// <returns>All sprinkler in the same series uknless matchNozzle=true, in which case
        /// only the ones from the same series and from the smae nozzle type.</returns>
        public static List<SprinklerDefinition> GetSeriesSprinklers(SprinklerDefinition baseSprinkler, bool matchNozzle)
        {
            var retList = new List<SprinklerDefinition>();
            // This captures the first run of non-digit characters in the nozzle text. That run is
            // then used as a regex pattern to find other nozzles containing the same text.
            var regex1 = new Regex(@"(\D+)");

            var numeric = regex1.Match(baseSprinkler.Nozzle).Groups[1].Value;
            var onlyNumbers = new Regex(numeric);

            foreach (var spr in DWGSprinklers().Values)
            {
                if (!spr.Series.Equals(baseSprinkler.Series, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (!matchNozzle)
                {
                    retList.Add(spr);
                    continue;
                }

                if (onlyNumbers.Match(spr.Nozzle).Success)
                {
                    retList.Add(spr);
                }
            }
            // The result is ordered by radius, then by flow. The Q/A stepping in
            // UserPlaceSprinkler moves one index up or down this order.
            return retList.OrderBy(s => s.Radius).ThenBy(s => s.Flow).ToList();
        }

        /// <summary>
        /// For users to interactively replace sprinklers on site.
        /// </summary>
        public static void SwapSprinklers()
        {
            var sprink = ZALBENEX_Palettes._sprinklerControl.SelSprinkler;
            var sprinks = UserSelectSprinklers("\nSelect sprinklers to swap:");
            foreach (var oldSprink in sprinks)
            {
                if (oldSprink.ObjID != ObjectId.Null)
                {
                    var rot = 0.0;
                    var radius = oldSprink.Radius;
                    var position = oldSprink.Position;
                    if (ZALBENEX_Settings.RotateSprinks)
                    {
                        rot = Utililty.PromptUserRotation(position, rot);
                    }
                    else
                    {
                        using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
                        {
                            if (oldSprink.ObjID.GetObject(OpenMode.ForRead, false) is BlockReference blockRef)
                            {
                                rot = blockRef.Rotation;
                            }


                            tr.Commit();
                        }
                    }

                    // Position, rotation and radius are read before erasing, because the old block
                    // cannot be read afterwards.
                    EraseSprinkler(oldSprink.ObjID);

                    InsertSprinklerBlockAtPoint(sprink, position, rot, radius);
                }
            }
        }

        /// <summary>
        /// Erase a sprinker based on Sprinkler objectId.
        /// </summary>
        /// <param name="sprinkID">ObjectId of sprinkler to erase.</param>
        private static void EraseSprinkler(ObjectId sprinkID)
        {
            using (var tr = Active.Database.TransactionManager.StartOpenCloseTransaction())
            {
                var eraseObjectIDs = new[] { sprinkID };
                var blockRef = (BlockReference)tr.GetObject(sprinkID, OpenMode.ForWrite);

                var groupDict = (DBDictionary)tr.GetObject(Active.Database.GroupDictionaryId, OpenMode.ForRead);
                foreach (var entry in groupDict)
                {
                    var group = (Group)tr.GetObject(entry.Value, OpenMode.ForRead);
                    // Only the first group containing the head is used, and all its members are
                    // erased with it, which removes the design arc too.
                    if (!group.GetAllEntityIds().Contains(blockRef.ObjectId))
                    {
                        continue;
                    }

                    // With no containing group, only the head itself is erased.
                    eraseObjectIDs = group.GetAllEntityIds();
                    group.UpgradeOpen();
                    group.Erase();
                    break;
                }

                foreach (var id in eraseObjectIDs)
                {
                    var eraseObject = (Entity)tr.GetObject(id, OpenMode.ForWrite);
                    eraseObject.Erase();
                }
                tr.Commit();
            }
        }

        public static void MeanderLayout(SprinklerDefinition sprink = null)
        {
            if (sprink == null)
            {
                sprink = ZALBENEX_Palettes._sprinklerControl.SelSprinkler;
            }

            if (sprink == null)
            {
                sprink = PickSprinkler();
            }

            if (sprink == null)
            {
                return;
            }

            var peo = new PromptEntityOptions("\nPick first bounding polyline:");
            peo.SetRejectMessage("Gotta be a polyline!");
            peo.AddAllowedClass(typeof(Polyline), true);
            peo.AddAllowedClass(typeof(Line), true);
            peo.AddAllowedClass(typeof(Arc), true);
            peo.AddAllowedClass(typeof(Curve), true);

            var first = Active.Editor.GetEntity(peo);
            if (first.Status != PromptStatus.OK)
            {
                return;
            }
            peo.Message = "\nPick second bounding polyline:";
            var second = Active.Editor.GetEntity(peo);
            if (second.Status != PromptStatus.OK)
            {
                return;
            }
            Curve firstLine;
            Curve secondLine;

            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {

                firstLine = tr.GetObject(first.ObjectId, OpenMode.ForRead) as Curve;
                secondLine = tr.GetObject(second.ObjectId, OpenMode.ForRead) as Curve;
                if (firstLine == null || secondLine == null)
                {
                    Active.WriteMessage(
                        "Problem laying sprinklers along object, it must be a line, polyline, spline or arc.");
                    return;
                }

                var addLats = Utililty.PromptUserYesNo("Draw lateral pipe to new sprinklers?",
                   ZALBENEX_Settings.LateralMeanderingSprinks);

                if (addLats == 1)
                {
                    ZALBENEX_Settings.LateralMeanderingSprinks = true;
                }

                if (addLats == 0)
                {
                    ZALBENEX_Settings.LateralMeanderingSprinks = false;
                }

                // Heads are inserted in their own transactions, while this outer transaction only
                // holds the curves open.
                var sprinkles = LayAlongBetween(firstLine, sprink, secondLine);
                // Each curve is laid out against the other, so heads are placed on both sides of
                // the strip.
                var otherSprinkles = LayAlongBetween(secondLine, sprink, firstLine);

                // Connect the sprinklers with pipe laterals
                if (addLats > 0)
                {
                    var points = sprinkles.Select(sprinkler => sprinkler.Position).ToList();
                    var otherPoints = otherSprinkles.Select(sprinkler => sprinkler.Position).ToList();

                    PipeDefinition latDef;
                    if (PipeFactory.ProjectPipes().TryGetValue(ZALBENEX_Settings.LateralPipe, out latDef))
                    {
                        PipeFactory.LateralSprinklers(points, latDef, false);
                        PipeFactory.LateralSprinklers(otherPoints, latDef, false);
                    }
                }

                tr.Commit();
            }

            Utililty.FixDrawOrder();
        }

        /// <summary>
        /// Allow user to select ZALBENEX sprinklers from a drawing and build a list of matching
        /// sprinkler defintions.
        /// </summary>
        /// <param name="msg">Message for user to see when PromptDialog pops open.</param>
        /// <returns></returns>
        public static List<Sprinkler> UserSelectSprinklers(string msg = "\nSelect Sprinklers")
        {
            var sprinkLocs = new List<Sprinkler>();
            var pso = new PromptSelectionOptions { MessageForAdding = msg };
            var pfSelResult = Active.Editor.GetSelection(pso, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.SprinklerBlocks));
            if (pfSelResult.Status == PromptStatus.OK)
            {
                foreach (var selectedId in pfSelResult.Value.GetObjectIds())
                {
                    var sprink = new Sprinkler(selectedId);
                    if (sprink.ID.Length > 0)
                    {
                        sprinkLocs.Add(sprink);
                    }
                }
            }
            return sprinkLocs;
        }

        /// <summary>
        /// Interactively add/change redius of design arcs.
        /// </summary>
        public static void SetDesignArcRadius()
        {
            var dOpt = new PromptDistanceOptions("\nEnter Design Arc Radius: (Enter for default)");
            dOpt.DefaultValue = 0;
            var dr = Active.Editor.GetDistance(dOpt);
            if (dr.Status != PromptStatus.OK)
            {
                return;
            }
            var radius = Math.Abs(dr.Value);

            var sprinks = UserSelectSprinklers("\nSelect Sprinklers:");
            foreach (var sprink in sprinks)
            {
                var arcRadius = radius;
                // Any entry below 3, including Enter for the default 0, resets each head to its
                // own catalogue radius.
                if (arcRadius < 3)
                {
                    arcRadius = sprink.Radius;
                }
                SetSprinklerRadius(sprink, arcRadius);
            }
        }

        public static void SetSprinklerRadius(Sprinkler sprink, double radius)
        {
            sprink.AdjustedRadius = radius;
            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                var blRf = tr.GetObject(sprink.ObjID, OpenMode.ForWrite) as BlockReference;
                if (blRf != null)
                {
                    var groupDict = (DBDictionary)Active.Database.GroupDictionaryId.GetObject(OpenMode.ForRead);
                    var found = false;
                    foreach (var entry in groupDict)
                    {
                        var group = (Group)entry.Value.GetObject(OpenMode.ForRead);
                        if (!group.GetAllEntityIds().Contains(blRf.ObjectId))
                        {
                            continue;
                        }

                        foreach (var id in group.GetAllEntityIds())
                        {
                            // Every circle in the head's group is resized. A new arc is made only
                            // when the group has no circle.
                            if (tr.GetObject(id, OpenMode.ForWrite) is Circle circle)
                            {
                                circle.Radius = radius;
                                found = true;
                            }
                        }

                        break;
                    }

                    if (!found)
                    {
                        MakeDesignArc(sprink, radius);
                    }
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// User interactive toggle between full/part sprinklers. 
        /// </summary>
        public static void SwapFullParts()
        {
            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                var sprinks = UserSelectSprinklers("\nSelect sprinklers to swap full/part:");
                foreach (var oldSprink in sprinks)
                {
                    string newSprinkName;

                    // A name with "_Full" is assumed to end with it, and those last 5 characters
                    // are stripped. Otherwise "_Full" is appended.
                    if (oldSprink.ID.Contains("_Full"))
                    {
                        newSprinkName = oldSprink.ID.Substring(0, oldSprink.ID.Length - 5);
                    }
                    else
                    {
                        newSprinkName = oldSprink.ID + "_Full";
                    }
                    SprinklerDefinition newSprinkDef;
                    // Heads are only swapped when the partner definition already exists in the
                    // drawing's dictionary.
                    if (!DWGSprinklers().TryGetValue(newSprinkName, out newSprinkDef))
                    {
                        continue;
                    }

                    var newSpr = InsertSprinklerBlockAtPoint(newSprinkDef, oldSprink.Position, oldSprink.rotation, oldSprink.Radius);
                    // The old head is erased only after the new one exists, so a failed insert
                    // leaves the drawing unchanged.
                    if (newSpr == null || newSpr.ObjID == ObjectId.Null)
                    {
                        continue;
                    }

                    EraseSprinkler(oldSprink.ObjID);
                }
                tr.Commit();
            }
        }

        /// <summary>Shapes available to display sprinkler types.</summary>
        public static readonly string[] SprinklerBlockShape =
          new string[] { "Circle", "Triangle", "Square", "Pentagon" };

        #endregion

        #region Private KeyFilter class

        /// <summary>
        /// Keys to use while running job for sprinkler series switch.
        /// </summary>
        class SprinkKeyFilter : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m)
            {
                // Only one message type is inspected, and every other message passes through
                // untouched.
                if (m.Msg != 0x0100)
                {
                    return false;
                }

                // The modifier bits are masked off, so Shift+Q and Ctrl+Q are treated the same as
                // Q.
                var keyPressed = (Keys)(int)m.WParam & Keys.KeyCode;

                if (keyPressed == Keys.Q)
                {
                    Active.Document.SendStringToExecute("_Q ", true, false, false);
                    // Returning true swallows the key, so it does not reach the command line as
                    // well as being sent as a keyword.
                    return true;
                }

                if (keyPressed == Keys.A)
                {

                    Active.Document.SendStringToExecute("_A ", true, false, false);
                    return true;
                }

                return false;
            }
        }

        #endregion

    }
}
