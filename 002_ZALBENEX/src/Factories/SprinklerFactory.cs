/*
 * Creates, looks up and places irrigation sprinkler blocks in a BricsCAD drawing. Definitions come
 * from tab-separated files on disk or from Xrecords in the drawing's "ZALBENEX_SPRINKLERS" named
 * dictionary. The refresh methods rebuild that dictionary from block xdata, and lookups check it
 * before the application-wide lists. Every placement path (the interactive jig, even spacing along
 * a polyline, and meandering between two bounding curves) ends in InsertSprinklerBlockAtPoint.
 * That method builds the block on demand, tags it with sprinkler xdata and can group it with a
 * design-radius circle. The editing methods find that group so a block and its circle are resized,
 * swapped or erased together.
 */
using ZALBENEX.AutoCAD_Extensions;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.Forms;
using ZALBENEX.Irrigation;
using ZALBENEX.Jigs;
using ZALBENEX.PolylineJig;
using GeometryExtensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.Colors;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace ZALBENEX.Factories
{
    public static class SprinklerFactory
    {
        /// <summary>
        /// Message filter that UserPlaceSprinkler installs while its jig runs. A plain Q or A key
        /// press is turned into a "_Q " or "_A " command string, so the jig receives it as a
        /// keyword without the user pressing Enter. Returning true swallows that key; every other
        /// message returns false and passes through unchanged.
        /// </summary>
        private class SprinkKeyFilter : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m)
            {
                // Only message code 256 is inspected; the key code sits in the low 16 bits of
                // WParam, which is why the value is masked with 65535 before the cast.
                if (m.Msg == 256)
                {
                    Keys keyCode = (Keys)((int)m.WParam & 65535);
                    if (keyCode == Keys.Q)
                    {
                        Active.Document.SendStringToExecute("_Q ",true,false,false);
                        return true;
                    }
                    if (keyCode == Keys.A)
                    {
                        Active.Document.SendStringToExecute("_A ", true, false, false);
                        return true;
                    }
                }
                return false;
            }
        }

        #region Strings
        public static readonly string[] SprinklerBlockShape = new[] { "Circle", "Triangle", "Square", "Pentagon" };
        #endregion

        /// <summary>
        /// Reads every file in path whose name matches "*Sprinkler*.tsv" and parses each line after
        /// the header into a SprinklerDefinition. IDs are shared across all files, so the first
        /// definition seen for an ID wins. A later duplicate or an empty ID is reported with its
        /// data-line number, counted from 1 after the header. Example: a header plus three data
        /// lines where the third repeats the first ID gives count 3, two entries and one error
        /// message.
        /// </summary>
        public static Dictionary<string, SprinklerDefinition> BuildSprinklerDictionary(string path)
        {
            string[] files = Directory.GetFiles(path, "*Sprinkler*.tsv");
            var sprinklerDictionary = new Dictionary<string, SprinklerDefinition>();
            foreach (string file in files)
            {
                if (File.Exists(file))
                {
                    int count = 0;
                    // An exception while reading a file abandons the rest of that file only.
                    // Entries already added stay in the dictionary, and the loop moves on to the
                    // next file.
                    try
                    {
                        using (var sr = new StreamReader(file))
                        {
                            // The first line is consumed unread as the column header; an empty
                            // file skips the loop entirely.
                            if (!sr.EndOfStream)
                                sr.ReadLine();
                            while (!sr.EndOfStream)
                            {
                                count++;
                                string line = sr.ReadLine();
                                var sprinkler = new SprinklerDefinition(line);
                                if (!sprinklerDictionary.ContainsKey(sprinkler.ID) && sprinkler.ID.Length > 0)
                                {
                                    sprinklerDictionary.Add(sprinkler.ID, sprinkler);
                                }
                                else
                                {
                                    Active.WriteMessage(string.Format("\nError Reading Sprinker at line {0}: {1}", count, line));
                                }
                            }
                        }
                        // The count is per file, but sprinklerDictionary.Count is the running
                        // total over all files read so far.
                        Active.WriteMessage("\nTotal Lines Read: " + count + " - " + sprinklerDictionary.Count + " sprinklers added");
                    }
                    catch (Exception ex)
                    {
                        Active.WriteMessage(string.Format("Error Reading {0}. Message: {1}", file, ex.Message));
                    }
                }
            }
            return sprinklerDictionary;
        }

        /// <summary>
        /// Rebuilds the drawing's sprinkler definitions from the Xrecords in "ZALBENEX_SPRINKLERS",
        /// keyed by sprinkler ID. A record with more than one value is a full serialized definition
        /// and is parsed directly. A single-value record holds only a block name, as written by
        /// RefreshDwgSprinklerDictionary and HardRefreshSprinklers. That name is resolved against
        /// ImperialSprinklers, and only block names longer than one character are used. Each call
        /// reads the dictionary afresh inside its own locked transaction.
        /// </summary>
        public static Dictionary<string, SprinklerDefinition> DWGSprinklers()
        {
            var returnList = new Dictionary<string, SprinklerDefinition>();
            // With no active document there is nothing to read, so an empty dictionary is returned
            // rather than starting a transaction.
            if (Active.Document == null)
                return returnList;  //could be just opening
            using (LockedTransaction lt = Active.Document.TransactionManager.StartLockedTransaction())
            {

                DBDictionary nsDict = Active.GetNamedDictionary("ZALBENEX_SPRINKLERS",lt);
                foreach(DBDictionaryEntry dictE in nsDict)
                {
                    var xRec = (Xrecord)lt.GetObject(dictE.Value,OpenMode.ForRead);
                    if (xRec == null)
                        continue;
                    TypedValueList valueList = (TypedValueList)xRec.Data;
                    if (valueList == null)
                        continue;
                    // A full record whose ID is already in returnList is not added here. Control
                    // falls through to the block-name handling below, which then uses the record's
                    // first value.
                    if(valueList.Count>1)
                    {
                        var d = new SprinklerDefinition(valueList);
                        if (!returnList.ContainsKey(d.ID))
                        {
                            returnList.Add(d.ID, d);
                            continue;
                        }
                    }
                    string name = dictE.Key;
                    string blockName = "";
                    var tv = valueList[0];
                    blockName = tv.Value.ToString();
                    if (name.Length >= 0 && blockName.Length > 1)
                    {
                        // The definition object taken from ImperialSprinklers gets its BlockName
                        // set in place. Because SprinklerDefinition is a reference type, the new
                        // name is also visible through ImperialSprinklers.
                        if (ZALBENEX_Application.ImperialSprinklers.ContainsKey(name))
                        {
                            var d = ZALBENEX_Application.ImperialSprinklers[name];
                            d.BlockName = blockName;
                            returnList.Add(name,d);
                        }
                    }
                }
                lt.Commit();
            }
            return returnList;
        }

        /// <summary>
        /// Returns null for an empty ID. A definition stored in the drawing takes precedence over
        /// one from AllSprinklers, and null is returned when neither has the ID.
        /// </summary>
        public static SprinklerDefinition FindSprinklerDefinition(string id)
        {
            if (id.Length == 0)
                return null;
            if (DWGSprinklers().ContainsKey(id))
            {
                return DWGSprinklers()[id];
            }
            else if (id.Length > 0 && ZALBENEX_Application.AllSprinklers().ContainsKey(id))
                return ZALBENEX_Application.AllSprinklers()[id];
            return null;
        }

        /// <summary>
        /// Scans every non-layout block definition for a SPRINKLER xdata string. For each tagged
        /// block it stores an Xrecord under that ID whose single text value is the block's name.
        /// These single-value records are what DWGSprinklers later resolves against
        /// ImperialSprinklers.
        /// </summary>
        public static void RefreshDwgSprinklerDictionary()
        {
            using (LockedTransaction lt = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (ObjectId blkId in (BlockTable)lt.GetObject(Active.Database.BlockTableId, OpenMode.ForRead))
                {
                    var blkRec = (BlockTableRecord)lt.GetObject(blkId, OpenMode.ForRead);
                    if (!blkRec.IsLayout)
                    {
                        string sprId = XData.ReadString(blkRec.Id, ZALBENEX_AppName.SPRINKLER);
                        if (sprId.Length > 0)
                        {
                            var tv = new TypedValue((int)DxfCode.Text, blkRec.Name);
                            var rb = new ResultBuffer(tv);
                            Active.AddXrecordToNamedDictionary("ZALBENEX_SPRINKLERS", sprId, rb);
                        }
                    }
                }
                lt.Commit();
            }
        }

        /// <summary>
        /// Works from the inserted sprinkler references instead of the block table. For each ID it
        /// writes the name Xrecord and also stamps the block definition with SPRINKLER xdata, so a
        /// later RefreshDwgSprinklerDictionary finds the block on its own. Nothing happens when the
        /// selection finds no sprinkler blocks.
        /// </summary>
        public static void HardRefreshSprinklers()
        {
            var processedSprinks = new List<string>();
            var transResult = Active.Editor.SelectAll(ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.SprinklerBlocks));
            if (transResult.Status == PromptStatus.OK)
            {
                using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
                {
                    foreach (var id in transResult.Value.GetObjectIds())
                    {
                        var bref = (BlockReference)tr.GetObject(id, OpenMode.ForRead);
                        Sprinkler spk = new Sprinkler(id);
                        // processedSprinks makes each ID handled once, so the first reference met
                        // for an ID decides which block name is recorded for it.
                        if (spk != null && !processedSprinks.Contains(spk.ID))
                        {
                            spk.Blockname = bref.Name;
                            processedSprinks.Add(spk.ID);
                            var tv = new TypedValue((int)DxfCode.Text, spk.Blockname);
                            var rb = new ResultBuffer(tv);
                            Active.AddXrecordToNamedDictionary("ZALBENEX_SPRINKLERS", spk.ID, rb);

                            BlockTable bTable = (BlockTable)tr.GetObject(Active.Database.BlockTableId, OpenMode.ForRead);
                            var resultBuffer = new ResultBuffer(new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.SPRINKLER),
                                                                new TypedValue(XData.CODE_STRING, spk.ID));
                            // The block table is indexed by the reference's block name; the xdata
                            // is written only when that lookup yields a non-null id.
                            ObjectId btrOid = bTable[spk.Blockname];
                            if (btrOid != ObjectId.Null)
                            {
                                XData.WriteXData(btrOid, resultBuffer);
                            }

                        }
                    }
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Inserts the palette's selected definition, or the one passed in, with interactive
        /// rotation. The block definition must already be available through Blocks.AddBlockDef;
        /// unlike InsertSprinklerBlockAtPoint, there is no fallback to building it from a base
        /// block. Scale is DrawingScale × PlotSize, so a drawing scale of 20 and a plot size of 0.5
        /// give a uniform scale of 10.
        /// </summary>
        public static void UserInsertRotateSprinklers(SprinklerDefinition sprink = null)
        {
            if (sprink == null)
                sprink = ZALBENEX_Palettes._sprinklerControl.SelSprinkler;

            ObjectId id = Blocks.AddBlockDef(sprink.BlockName);
            if (id == ObjectId.Null)
            {
                Active.WriteMessage(string.Format("\nError creating sprinkler block {0}", sprink.BlockName));
                return;
            }

            // The insert carries two xdata apps, SPRINKLER and IDT_INDEX, and both hold the
            // sprinkler ID.
            var resultBuffer = new ResultBuffer(
                new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.SPRINKLER),
                new TypedValue(XData.CODE_STRING, sprink.ID),
                new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.IDT_INDEX),
                new TypedValue(XData.CODE_STRING, sprink.ID)
                );

            // Xdata application names must be registered in the drawing's RegApp table before
            // xdata that uses them can be attached, so registration comes before the insert.
            XData.RegisterApps(resultBuffer);

            double scale = Active.DrawingScale * sprink.PlotSize;
            Scale3d scaleT = new Scale3d(scale, scale, scale);
            string layerName = ZALBENEX_Settings.SprinklerLayerName;
            // The block is inserted only when MakeLayer reports success for the sprinkler layer.
            if (Utililty.MakeLayer(layerName, ZALBENEX_Settings.SprinklerLayerColor))
            {
                Blocks.UserInsertBlockRotate(id, scaleT, layerName, 0, resultBuffer: resultBuffer);
            }
        }

        /// <summary>
        /// Runs a placement loop with SprinklerJig. Each pass builds a new jig from the current
        /// definition and the last rotation. Q and A keywords step to the next or previous
        /// definition in the series without placing anything. A picked point may first replace a
        /// nearby existing sprinkler, then inserts a new one and can prompt for rotation. Any
        /// status other than OK or Keyword ends the loop.
        /// </summary>
        public static void UserPlaceSprinkler(SprinklerDefinition sprDef = null)
        {
            if (sprDef == null)
                sprDef = ZALBENEX_Palettes._sprinklerControl.SelSprinkler;

            Bricscad.EditorInput.PromptResult promptResult;
            double rotation = 0;
            bool escape = false;
            var keyFilter = new SprinkKeyFilter();
            // The key filter is installed only for the life of the loop. The finally block removes
            // it even if the jig or an insert throws, so Q and A behave normally afterwards.
            System.Windows.Forms.Application.AddMessageFilter(keyFilter);
            try
            {
            do
            {
                SprinklerJig jig = new SprinklerJig(sprDef,rotation);
                promptResult = Active.Editor.Drag(jig);
                if (promptResult.Status == PromptStatus.Keyword)
                {
                    SprinklerDefinition newDefinition = null;
                    List<SprinklerDefinition> seriesSprinks = DWGSprinklers().Values.ToList();
                    switch (promptResult.StringResult)
                    {
                        case "Q":
                            // The series step starts from the jig's current definition. A null
                            // result at either end of the series leaves sprDef unchanged.
                            newDefinition = GetNextSprinklerInSeries(jig.Sprinkler);
                            break;
                        case "A":
                            newDefinition = GetPreviousSprinklerInSeries(jig.Sprinkler);
                            break;
                    }
                    if (newDefinition != null)
                        sprDef = newDefinition;
                }
                else if (promptResult.Status == PromptStatus.OK)
                {
                    var p = jig.LastPoint;
                    //Check if we are swapping out a sprinkler.
                    double distance = sprDef.PlotSize * Active.DrawingScale * .75;
                    Vector3d boundingVec = new Vector3d(distance, distance, 0);
                    var p1 = p - boundingVec;
                    var p2 = p + boundingVec;
                    var selResult = Active.Editor.SelectCrossingWindow(p2, p1, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.SprinklerBlocks));
                    if(selResult.Status == PromptStatus.OK && selResult.Value.Count > 0)
                    {
                        var oid = ObjectId.Null;
                        Point3d pt = p;
                        // Starting from the first selected reference, the loop below keeps the
                        // reference whose insertion point is closest to the pick.
                        double closestDist = -1;
                        using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
                        {
                            var bref = (BlockReference)tr.GetObject(selResult.Value.GetObjectIds()[0], OpenMode.ForRead);
                            oid = bref.ObjectId;
                            pt = bref.Position;
                            closestDist = bref.Position.DistanceTo(p);
                            for(int i = 1; i < selResult.Value.Count; i++)
                            {
                                var br = (BlockReference)tr.GetObject(selResult.Value.GetObjectIds()[i], OpenMode.ForRead);
                                if (p.DistanceTo(br.Position) < closestDist)
                                {
                                    closestDist = p.DistanceTo(br.Position);
                                    oid = br.ObjectId;
                                    pt = br.Position;
                                }
                            }
                            // Only a sprinkler that is nearer than the half-width (window corners
                            // reach about 1.41 times that) and not exactly at the picked point is
                            // swapped. It is erased together with its group, and the lateral pipes
                            // are moved from its old position to the new point.
                            if (closestDist > 0 && closestDist < distance)
                            {
                                Active.WriteMessage("Swapping sprinkler.");
                                EraseSprinkler(oid);
                                PipeFactory.TweakLateralPipes(pt, p, tr);
                            }
                            tr.Commit();
                        }
                    }
                    // The jig's rotation is kept so the next jig in the loop starts at the same
                    // angle.
                    rotation = jig._BlockRotation;
                    using (Transaction tr = Active.Database.TransactionManager.StartTransaction())
                    {
                        double designRadius = 0;
                        // designRadius stays 0 unless check arcs are shown; the transaction
                        // overload of InsertSprinklerBlockAtPoint draws no arc for a radius of 0.
                        if (ZALBENEX_Palettes._sprinklerControl.ShowCheckArcs)
                        {
                            designRadius = sprDef.Radius;
                        }
                        var id = InsertSprinklerBlockAtPoint(tr, sprDef, p, rotation, designRadius, 256)?.ObjID ?? ObjectId.Null;
                        // Blocks whose names end in "F" are never given a rotation prompt, and
                        // neither is any block when RotateSprinks is off. The prompted angle also
                        // becomes the starting rotation for the next pass.
                        if (!sprDef.BlockName.EndsWith("F") && ZALBENEX_Settings.RotateSprinks)
                        {
                            if (id != ObjectId.Null)
                            {
                                rotation = Utililty.PromptUserRotation(p, rotation);
                                var spk = (BlockReference)tr.GetObject(id, OpenMode.ForWrite);
                                spk.Rotation = rotation;
                            }
                        }
                        tr.Commit();
                    }
                }
                else
                {
                    // Any status other than OK or Keyword, such as None from pressing Enter, ends
                    // the loop.
                    escape = true;
                }
            } while (promptResult.Status != PromptStatus.Cancel && promptResult.Status != PromptStatus.Error && !escape);
            }
            finally
            {
                System.Windows.Forms.Application.RemoveMessageFilter(keyFilter);
            }
            return;
        }

        /// <summary>
        /// Inserts a sprinkler outside any caller transaction. If Blocks.AddBlockDef cannot supply
        /// the block, MakeSprinklerBlock builds it from a base block. The base name is the first 4
        /// characters of BlockName, or the first 6 when BlockName ends in "F". Example: a
        /// 7-character name ending in "F" uses its first six characters. MakeDesignArc is always
        /// called here, so an arcRadius of 0 still draws an arc at the definition radius when that
        /// radius is positive.
        /// </summary>
        public static Sprinkler InsertSprinklerBlockAtPoint(SprinklerDefinition sprinklerDef,
                                                            Point3d insPoint,
                                                            double rotation,
                                                            double arcRadius,
                                                            short checkArcColor = 256)

        {
            var id = Blocks.AddBlockDef(sprinklerDef.BlockName);
            if (id == ObjectId.Null)
            {
                string baseName = sprinklerDef.BlockName.Substring(0, 4);
                if (sprinklerDef.BlockName.EndsWith("F"))
                    baseName = sprinklerDef.BlockName.Substring(0, 6);
                id = MakeSprinklerBlock(sprinklerDef, baseName);
            }

            if (id == ObjectId.Null)
            {
                Active.WriteMessage("Error creating sprinkler block " + sprinklerDef.BlockName);
                return null;
            }

            var resultBuffer = new ResultBuffer(
                new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.SPRINKLER),
                new TypedValue(XData.CODE_STRING, sprinklerDef.ID)
                );

            XData.RegisterApps(resultBuffer);

            double scale = Active.DrawingScale * sprinklerDef.PlotSize;
            var scaleT = new Scale3d(scale, scale, scale);

            string layerName = ZALBENEX_Settings.SprinklerLayerName;
            Utililty.MakeLayer(layerName, ZALBENEX_Settings.SprinklerLayerColor);

            // AdjustedRadius is set in the initializer before MakeDesignArc runs, because
            // MakeDesignArc reads it when no explicit radius is passed.
            var sprink = new Sprinkler(Blocks.InsertBlockAtPoint(id,
                                                                 insPoint,
                                                                 scaleT,
                                                                 rotation,
                                                                 layerName,
                                                                 resultBuffer: resultBuffer)) { AdjustedRadius = arcRadius };
            MakeDesignArc(sprink);
            return sprink;
        }

        /// <summary>
        /// Same block lookup, fallback and xdata tagging as the overload above, but the reference
        /// is added inside the caller's transaction tr. A design arc is drawn only when arcRadius
        /// is positive, and the arc is given checkArcColor. MakeDesignArc starts its own locked
        /// transaction, which runs nested inside tr.
        /// </summary>
        public static Sprinkler InsertSprinklerBlockAtPoint(Transaction tr,
                                                            SprinklerDefinition sprinklerDef,
                                                            Point3d insPoint,
                                                            double rotation,
                                                            double arcRadius,
                                                            short checkArcColor = 256)

        {
            var id = Blocks.AddBlockDef(sprinklerDef.BlockName);
            if (id == ObjectId.Null)
            {
                string baseName = sprinklerDef.BlockName.Substring(0, 4);
                if (sprinklerDef.BlockName.EndsWith("F"))
                    baseName = sprinklerDef.BlockName.Substring(0, 6);
                id = MakeSprinklerBlock(sprinklerDef, baseName);
            }

            if (id == ObjectId.Null)
            {
                Active.WriteMessage("Error creating sprinkler block " + sprinklerDef.BlockName);
                return null;
            }

            var resultBuffer = new ResultBuffer(
                new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.SPRINKLER),
                new TypedValue(XData.CODE_STRING, sprinklerDef.ID)
                );

            XData.RegisterApps(resultBuffer);

            double scale = Active.DrawingScale * sprinklerDef.PlotSize;
            var scaleT = new Scale3d(scale, scale, scale);
            string layerName = ZALBENEX_Settings.SprinklerLayerName;
            Utililty.MakeLayer(layerName, ZALBENEX_Settings.SprinklerLayerColor);

            var sprink = new Sprinkler(Blocks.InsertBlockAtPoint(tr, id, insPoint, scaleT, rotation, layerName, resultBuffer: resultBuffer));
            if(arcRadius > 0)
                MakeDesignArc(sprink,arcRadius,checkArcColor);
            return sprink;
        }

        /// <summary>
        /// Draws a design circle around an inserted sprinkler and links the two. The radius is the
        /// explicit value, else AdjustedRadius, else the definition Radius; for example 0, 0 and 12
        /// give 12. The sprinkler reference gets RADIUS_HANDLE xdata with the circle's handle, and
        /// the circle gets SPRINKLER_HANDLE xdata with the reference's handle. Both are then put in
        /// an anonymous group, which EraseSprinkler and SetSprinklerRadius rely on to find the
        /// circle. Returns ObjectId.Null when nothing is drawn.
        /// </summary>
        private static ObjectId MakeDesignArc(Sprinkler spk, double arcRadius = 0, short color = 256)
        {
            ObjectId arcId = ObjectId.Null;
            if (arcRadius == 0)
                arcRadius = spk.AdjustedRadius;
            if (arcRadius == 0)
                arcRadius = spk.Radius;
            if (spk.ObjID != ObjectId.Null && arcRadius > 0)
            {
                var ids = new ObjectIdCollection();
                ids.Add(spk.ObjID);


                using (LockedTransaction lt = Active.Document.TransactionManager.StartLockedTransaction())
                {
                    string layerName = ZALBENEX_Settings.DesignArcLayerName;
                    Utililty.MakeLayer(layerName, ZALBENEX_Settings.DesignArcLayerColor);
                    var arc = new Circle { Center = spk.Position, Radius = arcRadius,Layer = layerName };
                    // Only colour indexes 1 to 255 are applied; 256, the default, and 0 leave the
                    // circle's colour untouched.
                    if (color < 256 && color > 0)
                    {
                        arc.ColorIndex = color;
                    }
                    // The circle goes into the current space, so it sits wherever the user is
                    // working rather than always in model space.
                    var btr = lt.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                    arcId = btr.AppendEntity(arc);
                    lt.AddNewlyCreatedDBObject(arc, true);
                    ids.Add(arcId);

                    string arcHandle = Utililty.GetHandle(arcId).ToString();
                    var rb = new TypedValueList(new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.RADIUS_HANDLE),
                                         new TypedValue(XData.CODE_STRING, arcHandle));

                    XData.WriteXData(spk.ObjID, rb);

                    string sprHandle = Utililty.GetHandle(spk.ObjID).ToString();
                    var rb2 = new TypedValueList(new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.SPRINKLER_HANDLE),
                                         new TypedValue(XData.CODE_STRING, sprHandle));

                    XData.WriteXData(arcId, rb2);


                    lt.Commit();
                }

                // The group is created after the commit, when both the reference and the circle
                // exist in the database.
                Utililty.CreateAnonymousGroup(ids, "ZALBENEX_SPRINK");
            }
            return arcId;
        }

        /// <summary>
        /// Lays out evenly spaced sprinklers along a picked or newly drawn polyline. The definition
        /// comes from the argument, then the palette, then a picked sprinkler block. The maximum
        /// spacing defaults to the definition's radius. The pick loop repeats until a layout
        /// returns no sprinklers or the prompt ends without a pick or keyword. A picked Line or Arc
        /// is not a Polyline, so DistributeSprinklersAlongPolyline returns an empty list and the
        /// loop ends.
        /// </summary>
        public static void LayoutSprinklersOnPolyline(SprinklerDefinition sprinkler = null)
        {
            if (sprinkler == null)
                sprinkler = ZALBENEX_Palettes._sprinklerControl.SelSprinkler;
            if(sprinkler == null)
                sprinkler = PickSprinkler();
            if (sprinkler != null)
            {
                var maxSpacingOpt = new PromptDistanceOptions("\nEnter Max Spacing (Enter for default)");
                maxSpacingOpt.DefaultValue = sprinkler.Radius;
                var maxSpacingResult = Active.Editor.GetDistance(maxSpacingOpt);
                // The sign of the entered distance is dropped, so -30 becomes a spacing of 30.
                // Magnitudes of 1 or less, such as 0.5, are rejected.
                if (maxSpacingResult.Status == PromptStatus.OK && Math.Abs(maxSpacingResult.Value) > 1)
                {
                    double spacing = Math.Abs(maxSpacingResult.Value);
                    var promptEntOpt = new PromptEntityOptions("\nPick Polyline for sprinkler layout or Draw new polyline:[D] ", "D");
                    promptEntOpt.SetRejectMessage("Gotta be a polyline!");
                    promptEntOpt.AddAllowedClass(typeof(Polyline), true);
                    promptEntOpt.AddAllowedClass(typeof(Line), true);
                    promptEntOpt.AddAllowedClass(typeof(Arc), true);
                    promptEntOpt.AddAllowedClass(typeof(Curve), true);

                    bool loop = true;
                    while (loop)
                    {
                        var result = new List<Sprinkler>();
                        var per = Active.Editor.GetEntity(promptEntOpt);
                        if (per.Status == PromptStatus.OK)
                        {
                            bool rotate = ZALBENEX_Settings.RotateSprinks;
                            var spks = DistributeSprinklersAlongPolyline(sprinkler, per.ObjectId, spacing, rotate);
                            if (spks.Count == 0)
                            {
                                loop = false;
                            }
                        }
                        else if (per.Status == PromptStatus.Keyword)
                        {
                            // New polylines are drawn on the layout layer. The previous current
                            // layer is saved here and restored once drawing ends.
                            string currentLayer = Active.GetCurrentLayer();
                            Utililty.SetLayer(ZALBENEX_Settings.LayoutLayerName, ZALBENEX_Settings.LayoutLayerColor, false);
                            var tempPolyJig = new BulgePolyJig(Active.Editor.CurrentUserCoordinateSystem);
                            var drawing = true;
                            while (drawing)
                            {
                                var promptPoint = Active.Editor.Drag(tempPolyJig);
                                switch (promptPoint.Status)
                                {
                                    // A keyword with IsUndoing set drops the last vertex; any
                                    // other keyword is ignored and drawing continues.
                                    case Bricscad.EditorInput.PromptStatus.Keyword:
                                        if (tempPolyJig.IsUndoing)
                                        {
                                            // Remove the last vertex
                                            tempPolyJig.RemoveLastVertex();
                                        }
                                        continue;
                                    // Pressing Enter finishes the current polyline. With at least
                                    // two real vertices it is appended and laid out, and a fresh
                                    // jig starts so the user can draw another polyline without
                                    // leaving the drawing loop.
                                    case Bricscad.EditorInput.PromptStatus.None:
                                        // Remove the vertex used for cursor tracking
                                        tempPolyJig.RemoveLastVertex();
                                        if (((Polyline)tempPolyJig.GetEntity()).NumberOfVertices > 1)
                                        {
                                            var newPolyId = tempPolyJig.Append();
                                            bool rotate = ZALBENEX_Settings.RotateSprinks;
                                            DistributeSprinklersAlongPolyline(sprinkler, newPolyId, spacing, rotate);
                                            //we have to dispose this jig to add another polyline
                                            tempPolyJig.GetEntity().Dispose();
                                            tempPolyJig = new BulgePolyJig(Active.Editor.CurrentUserCoordinateSystem);
                                        }
                                        continue;
                                    // A picked point is fixed in place, and a new dummy vertex is
                                    // added to follow the cursor.
                                    case Bricscad.EditorInput.PromptStatus.OK:
                                        tempPolyJig.AddDummyVertex();
                                        continue;
                                    // Cancel or any other status discards the unfinished polyline
                                    // and returns to the pick-or-draw prompt.
                                    default:
                                        tempPolyJig.GetEntity().Dispose();
                                        drawing = false;
                                        break;
                                }
                            }
                            Utililty.SetLayer(currentLayer, 7, true);

                        }
                        else
                        {
                            loop = false;
                        }
                    }
                }
                else
                {
                    Active.WriteMessage("\nSprinkler spacing must be greater than 1.");
                }
            }
        }

        /// <summary>
        /// Places sprinklers along an open polyline, splitting it at sharp vertices. Each piece
        /// gets evenly spaced heads no further apart than maxSpacing. Heads can be pushed to one
        /// side of the line, and lateral pipe can optionally be drawn through them. Null, erased,
        /// closed or too-short polylines yield an empty list before anything is inserted. All
        /// inserts share one locked transaction, which is committed before the lateral-pipe prompt.
        /// </summary>
        private static List<Sprinkler> DistributeSprinklersAlongPolyline(SprinklerDefinition sprinkDef, ObjectId polyId, double maxSpacing,bool rotate)
        {
            var allSprinks = new List<Sprinkler>();
            using (LockedTransaction lt = Active.Document.TransactionManager.StartLockedTransaction())
            {
                var polyline = lt.GetObject(polyId, OpenMode.ForRead, false, true) as Polyline;
                if (polyline == null)
                {
                    return allSprinks;
                }
                // A polyline shorter than the definition's radius is rejected with a message.
                if (polyline.Length < sprinkDef.Radius)
                {
                    Active.WriteMessage("Polyline too short to layout sprinklers.");
                    return allSprinks;
                }
                if (polyline.Closed)
                {
                    Active.WriteMessage("\nPolyline layout doesn't work on closed polylines yet.");
                    return allSprinks;
                }

                polyline.ListVertexAngles();
                // The break angle 2π/2.4 is about 2.618 radians, or 150 degrees. An empty result
                // stops the layout with a hint to clean the polyline.
                var polys = polyline.BreakAtAngle(Math.PI * 2 / 2.4);
                if (polys.Count == 0)
                {
                    Active.WriteMessage("\nProblem analyzing polyline, try running 'overkill' command on it an run again.");
                    return allSprinks;
                }
                var sidePr = new PromptPointOptions("\nPick side to offset or <Enter> for none:");
                sidePr.AllowNone = true;
                Point3d sidePoint = new Point3d();
                PromptPointResult sidePresult = Active.Editor.GetPoint(sidePr);
                if (sidePresult.Status == PromptStatus.OK)
                {
                    sidePoint = sidePresult.Value;
                }
                // When the side prompt ends with Enter, sidePoint stays at the origin. The side
                // computed from it then goes unused, because offsets are applied only when the
                // prompt returned OK.
                Point3d ptOnCurve = polyline.GetClosestPointTo(sidePoint, false);
                var startRads = polyline.GetFirstDerivative(ptOnCurve).RadsFromXAxis();
                // Points 1 unit either side of the start tangent decide the offset direction.
                // offsetRotation stays +π/2 unless the pick is farther from the +90° point than
                // from the −90° point, in which case it becomes −π/2.
                var ptRight = ptOnCurve.Polar(startRads + Math.PI / 2, 1);
                var ptLeft = ptOnCurve.Polar(startRads - Math.PI / 2, 1);
                double offsetRotation = Math.PI / 2; //always 90 degrees or 3.14159/2
                if (sidePoint.DistanceTo(ptRight) > sidePoint.DistanceTo(ptLeft))
                    offsetRotation = -Math.PI / 2;
                double totalFlow = 0;
                int quantity = 0;
                var lastSpr = new Point3d();
                double lastSprRotation = 0;
                // A nozzle ending in 'F' turns rotation off for the whole layout, whatever the
                // setting.
                if (sprinkDef.Nozzle[sprinkDef.Nozzle.Length - 1] == 'F')
                    rotate = false;
                foreach (var poly in polys)
                {
                    // Example: a piece 95 long with a maximum spacing of 30 gives num = 4 and a
                    // spacing of 23.75. Stations fall at 0, 23.75, 47.5, 71.25 and 95.
                    int num = (int)Math.Ceiling(poly.Length / maxSpacing);
                    poly.PrintDebugVertices();
                    double spacing = poly.Length / num;
                    // i runs to num inclusive, so each piece yields num + 1 points. The last point
                    // is the piece's end, which is also the start of the next piece.
                    for (int i = 0; i <= num; i++)
                    {
                        Sprinkler spk = new Sprinkler(sprinkDef);
                        spk.Position = poly.GetPointAtDist(i * spacing);
                        if (sidePresult.Status == PromptStatus.OK)
                        {
                            OffsetWVector(spk, poly, offsetRotation, rotate);
                        }
                        if (i < num) //This will avoid last ie 1st sprinkler of last poly in Polys
                        {
                            // The design arc radius passed is maxSpacing, not the definition
                            // radius.
                            InsertSprinklerBlockAtPoint(lt, sprinkDef, spk.Position, spk.rotation, maxSpacing);
                            allSprinks.Add(spk);
                            quantity += 1;
                            totalFlow += sprinkDef.Flow;
                        }
                        else
                        {
                            lastSpr = spk.Position;
                            lastSprRotation = spk.rotation;
                        }
                    }
                }
                // Only the end point of the final piece is inserted here. In the single-piece
                // example above, 4 heads come from the loop and this adds the fifth.
                if (quantity > 0) //Last sprinkler
                {
                    var lspk = InsertSprinklerBlockAtPoint(lt, sprinkDef, lastSpr, lastSprRotation, maxSpacing);
                    if (lspk != null)
                    {
                        allSprinks.Add(lspk);
                    }
                    quantity += 1;
                    totalFlow += sprinkDef.Flow;
                }
                lt.Commit();
                // Total flow is the head count times the definition's Flow; for example 5 heads at
                // 1.5 print as "7.5".
                Active.WriteMessage("\n" + quantity + " sprinklers, total flow: " + totalFlow.ToString("F1"));

                // Any positive answer draws pipe. Only 1 and 0 update the saved default; other
                // values leave it as it was.
                int usePolylineForLat = Utililty.PromptUserYesNo("Draw lateral pipe to new sprinklers?",ZALBENEX_Settings.LateralPolylineSprinks);
                if (usePolylineForLat > 0)
                {
                    var points = allSprinks.Select(sprinkler => sprinkler.Position).ToList();
                    // Pipe is drawn only when the configured lateral pipe exists among the project
                    // pipes.
                    if (PipeFactory.ProjectPipes().TryGetValue(ZALBENEX_Settings.LateralPipe, out var pLine))
                    {
                        PipeFactory.LateralSprinklers(points, pLine);
                    }
                }
                if (usePolylineForLat == 1)
                    ZALBENEX_Settings.LateralPolylineSprinks = true;
                if (usePolylineForLat == 0)
                    ZALBENEX_Settings.LateralPolylineSprinks = false;


                return allSprinks;
            }
        }

        /// <summary>
        /// Places heads along layoutCurve, each sized to its gap to boundingCurve. Candidates are
        /// same-series definitions with a matching nozzle, sorted by radius. Heads sized for the
        /// two ends serve only as anchors and are not inserted. Heads then step inward alternately
        /// from the front (+0.5) and back (−0.5) until their coverage meets. The remaining middle
        /// gap gets one or two heads. Each head is then offset toward the boundary, its arc radius
        /// is clamped, and it is inserted.
        /// </summary>
        public static List<Sprinkler> LayAlongBetween(Curve layoutCurve,
                                                        SprinklerDefinition sprink,
                                                        Curve boundingCurve)
        {
            var sprays = GetSeriesSprinklers(sprink, true)
                            .OrderBy(spr => spr.Radius)
                            .ToList();

            double largestRad = sprays[sprays.Count - 1].Radius;
            double smallestRad = sprays[0].Radius;

            var retList = new List<Sprinkler>();
            var crossPoints = new List<Sprinkler>();

            // The first head is sized from the gap between the layout start and the bounding
            // curve, the last from the gap at the layout end.
            var firstSprink = (Sprinkler)GetTempSprinklerForDistance(layoutCurve.StartPoint.DistanceTo(boundingCurve.GetClosestPointTo(layoutCurve.StartPoint, false)), sprays).Clone();
            firstSprink.Position = layoutCurve.StartPoint;


            var lastSprink = (Sprinkler)GetTempSprinklerForDistance(layoutCurve.EndPoint.DistanceTo(boundingCurve.GetClosestPointTo(layoutCurve.EndPoint, false)), sprays).Clone();
            lastSprink.Position = layoutCurve.EndPoint;


            // safeLoop caps the walk at 1000 rounds of front and back steps.
            int safeLoop = 0;
            bool hitRadius = false;

            do
            {
                // Walking stops once the distance between the working front and back heads is less
                // than the sum of their adjusted radii, meaning their coverage already overlaps.
                var interval = firstSprink.Position.DistanceTo(lastSprink.Position);
                if (interval < (firstSprink.AdjustedRadius + lastSprink.AdjustedRadius))
                {
                    hitRadius = true;
                    break;
                }
                // A null result means the walk ran off the curve before finding a place; that ends
                // the loop after this round.
                var nextSprink = GetInternalSprinkler(firstSprink, layoutCurve, boundingCurve, lastSprink, sprays, .5);
                if (nextSprink != null)
                {
                    retList.Add(nextSprink);
                    firstSprink = nextSprink;
                }
                else
                {
                    hitRadius = true;
                };
                interval = firstSprink.Position.DistanceTo(lastSprink.Position);

                if (interval < (firstSprink.AdjustedRadius + lastSprink.AdjustedRadius))
                {
                    hitRadius = true;
                    break;
                }
                if (!hitRadius)
                {
                    var nextSprink2 = GetInternalSprinkler(lastSprink, layoutCurve, boundingCurve, firstSprink, sprays, -.5);
                    if (nextSprink2 != null)
                    {

                        //Going backwards from last sprinkler, if we still haven't enough interval 
                        //for both sprinkers to fit.
                        //Then last sprink should already be at start point.
                        //Exclude big ones.
                        if (interval < firstSprink.AdjustedRadius && interval < nextSprink2.AdjustedRadius)
                        {
                            hitRadius = true;
                        }
                        else
                        {
                            retList.Add(nextSprink2);
                        } 
                        // The back anchor moves to the new head even when that head was excluded,
                        // so the next round measures from it.
                        lastSprink = nextSprink2;
                    }
                    else
                    {
                        hitRadius = true;
                    };
                }
                safeLoop++;
            } while (!hitRadius && safeLoop < 1000);

            var crossingIsCovered = false;


            double sideDistance = 0;
            double backDistance = 0;

            // Converts the uncovered gap into curve stations: the front head's station plus its
            // radius and the back head's station minus its radius. Example: a front head at 10
            // with radius 8 and a back head at 50 with radius 8 give 18 and 42, and a middle
            // station of 30.
            sideDistance = GetDistanceToPoint(layoutCurve, firstSprink.Position) + firstSprink.AdjustedRadius;
            backDistance = GetDistanceToPoint(layoutCurve, lastSprink.Position) - lastSprink.AdjustedRadius;
            double middleDistance = (backDistance + sideDistance) / 2;
            var middlePoint = GetPointAtDistance(layoutCurve, middleDistance);
            double distToRadius = boundingCurve.GetClosestPointTo(middlePoint, false).DistanceTo(middlePoint);
            // One middle head is enough when its distance to the boundary, plus 0.5, reaches both
            // the front and back head positions. Its arc radius is that boundary distance.
            if (distToRadius + .5 > firstSprink.Position.DistanceTo(middlePoint))
            {
                if (distToRadius + .5 > lastSprink.Position.DistanceTo(middlePoint))
                {
                    var tans = (Sprinkler)GetTempSprinklerForDistance(distToRadius, sprays).Clone();
                    tans.Position = middlePoint;
                    tans.AdjustedRadius = distToRadius;
                    retList.Add(tans);
                    crossingIsCovered = true;
                }
            }
            if (!crossingIsCovered)
            {
                // Otherwise two heads are placed at one third and two thirds of the gap; in the
                // example above, at stations 26 and 34.
                var totalInterval = backDistance - sideDistance;
                var pt1 = layoutCurve.GetPointAtDist(sideDistance + (totalInterval / 3));
                distToRadius = boundingCurve.GetClosestPointTo(pt1, false).DistanceTo(pt1);
                var tans = (Sprinkler)GetTempSprinklerForDistance(distToRadius, sprays).Clone();
                tans.Position = pt1;
                tans.AdjustedRadius = distToRadius;
                retList.Add(tans);

                var pt2 = layoutCurve.GetPointAtDist(sideDistance + (totalInterval * 2 / 3));
                distToRadius = boundingCurve.GetClosestPointTo(pt2, false).DistanceTo(pt2);
                var tans2 = (Sprinkler)GetTempSprinklerForDistance(distToRadius, sprays).Clone();
                tans2.Position = pt2;
                tans2.AdjustedRadius = distToRadius;
                retList.Add(tans2);
            }

            foreach (var sp in retList)
            {
                Point3d closePoint = boundingCurve.GetClosestPointTo(sp.Position, false);
                // Each head is pushed half its plotted size toward the nearest point on the
                // bounding curve.
                Offset(sp, layoutCurve, closePoint);
                short checkArcColor = 256;
                // Arc radii are clamped to between 0.75 × Radius and Radius, and clamped heads get
                // colour index 1. Example with Radius 10: 6 becomes 7.5 and 12 becomes 10, both
                // flagged; exactly 10 is flagged too because of >=; 8 is kept with the default
                // colour.
                if (sp.AdjustedRadius < sp.Radius * .75)
                {
                    checkArcColor = 1;
                    sp.AdjustedRadius = sp.Radius * .75;
                }
                if (sp.AdjustedRadius >= sp.Radius)
                {
                    checkArcColor = 1;
                    sp.AdjustedRadius = sp.Radius;
                }
                // The overload without a transaction is used, and its result is added even when it
                // is null because the block could not be made.
                var newSpk = InsertSprinklerBlockAtPoint(sp.Definition, sp.Position, sp.rotation, sp.AdjustedRadius, checkArcColor);
                crossPoints.Add(newSpk);
            }

            return crossPoints;
        }

        /// <summary>
        /// Finds the next head when stepping from startSprink toward boundSprinkler by increment
        /// along the curve; a negative increment walks backwards. If the two heads are within the
        /// sum of their definition radii, one head is placed at the middle of their uncovered gap,
        /// with the boundary distance as its radius. Otherwise it walks until the candidate leaves
        /// startSprink's reach or enters boundSprinkler's circle. The head is then set at the
        /// previous point. Returns null if the walk leaves the curve.
        /// </summary>
        private static Sprinkler GetInternalSprinkler(Sprinkler startSprink,
                                                        Curve layoutCurve,
                                                        Curve boundingCurve,
                                                        Sprinkler boundSprinkler,
                                                        List<SprinklerDefinition> posSprinks,
                                                        double increment)
        {
            var distToBoundary = startSprink.Position.DistanceTo(boundSprinkler.Position);
            var start = layoutCurve.StartParam;
            var end = layoutCurve.EndParam;
            var layoutLength = layoutCurve.GetDistanceAtParameter(end) - layoutCurve.GetDistanceAtParameter(start);

            var crossingIsCovered = false;

            Sprinkler crossingTan = null;

            if (distToBoundary < (startSprink.Radius + boundSprinkler.Radius))
            {
                double prevDistance = 0;
                double nextDistance = 0;
                // Walking backwards swaps the roles so prevDistance is still the lower station and
                // nextDistance the higher.
                if (increment < 0)
                {
                    prevDistance = GetDistanceToPoint(layoutCurve, boundSprinkler.Position) + boundSprinkler.AdjustedRadius;
                    nextDistance = GetDistanceToPoint(layoutCurve, startSprink.Position) - startSprink.AdjustedRadius;
                }
                else
                {
                    prevDistance = GetDistanceToPoint(layoutCurve, startSprink.Position) + startSprink.AdjustedRadius;
                    nextDistance = GetDistanceToPoint(layoutCurve, boundSprinkler.Position) - boundSprinkler.AdjustedRadius;
                }
                double middleDistance = (nextDistance + prevDistance) / 2;
                var middlePoint = GetPointAtDistance(layoutCurve, middleDistance);
                double distToRadius = boundingCurve.GetClosestPointTo(middlePoint, false).DistanceTo(middlePoint);
                if (distToRadius > startSprink.Position.DistanceTo(middlePoint))
                {
                    if (distToRadius > boundSprinkler.Position.DistanceTo(middlePoint))
                    {
                        crossingTan = GetTempSprinklerForDistance(distToRadius, posSprinks, increment);
                        crossingTan.Position = middlePoint;
                        crossingTan.AdjustedRadius = distToRadius;
                        crossingIsCovered = true;
                    }
                }
                // When the middle point does not reach both positions, the same middle head is
                // used anyway. So whenever the two heads are this close, the result is the middle
                // head and the walk below is skipped.
                if (!crossingIsCovered)
                {
                    crossingTan = GetTempSprinklerForDistance(distToRadius, posSprinks, increment);
                    crossingTan.Position = middlePoint;
                    crossingTan.AdjustedRadius = distToRadius;
                    crossingIsCovered = true;
                }
            }
            double interval = 0;
            interval = GetDistanceToPoint(layoutCurve, startSprink.Position);
            // The first candidate is one increment from the start head's station, kept inside the
            // curve by 0.001. Example: station 0 with increment −0.5 gives −0.5, which becomes
            // 0.001.
            double distance = interval + increment;
            if (distance <= 0)
                distance = 0.001;
            if (distance >= layoutLength)
                distance = layoutLength - 0.001;
            var newPoint = GetPointAtDistance(layoutCurve, distance);
            var prevPoint = newPoint;
            var largestRad = posSprinks[posSprinks.Count - 1].Radius;
            // The floor for an accepted arc is 0.75 × the smallest radius in the sorted list; a
            // smallest radius of 8 gives 6.
            var smallestRad = posSprinks[0].Radius * .75;
            while (!crossingIsCovered)
            {
                var borderPoint = boundingCurve.GetClosestPointTo(newPoint, false); ;
                var testDist = newPoint.DistanceTo(borderPoint);
                crossingTan = GetTempSprinklerForDistance(testDist, posSprinks, increment);
                // The candidate is past reach when it is farther from the start head than its own
                // gap to the boundary, than the largest series radius, or than the start head's
                // adjusted radius. It is also past reach when it lies inside boundSprinkler's
                // adjusted circle.
                if (newPoint.DistanceTo(startSprink.Position) > testDist ||
                    newPoint.DistanceTo(startSprink.Position) > largestRad ||
                    newPoint.DistanceTo(startSprink.Position) > startSprink.AdjustedRadius ||
                    newPoint.DistanceTo(boundSprinkler.Position) < boundSprinkler.AdjustedRadius)
                {
                    // The previous point is accepted only if the gap at the current candidate
                    // exceeds the floor; otherwise the walk continues past this spot.
                    if (testDist > smallestRad)
                    {
                        crossingIsCovered = true;
                        crossingTan.Position = prevPoint;
                        borderPoint = boundingCurve.GetClosestPointTo(prevPoint, false);
                        testDist = prevPoint.DistanceTo(borderPoint);
                        crossingTan.AdjustedRadius = testDist;
                        // The radius is remeasured at the accepted point, then clamped to the
                        // head's definition radius and raised to the floor. Example with radius 10
                        // and floor 6: 12 becomes 10, and 5 becomes 6.
                        if (crossingTan.AdjustedRadius > crossingTan.Radius)
                            crossingTan.AdjustedRadius = crossingTan.Radius;
                        if (crossingTan.AdjustedRadius < smallestRad)
                            crossingTan.AdjustedRadius = smallestRad;
                    }
                }
                // Stepping to a station at or beyond either end of the curve returns null, which
                // LayAlongBetween treats as no further head fitting.
                interval += increment;
                if (interval <= 0 || interval >= layoutLength)
                {
                    return null;
                }
                else
                {
                    prevPoint = newPoint;
                    newPoint = GetPointAtDistance(layoutCurve, interval);
                }
            }
            return crossingTan;
        }

        /// <summary>
        /// Returns the arc-length station of the curve point closest to pt, measured from the
        /// curve's start parameter, so pt need not lie on the curve.
        /// </summary>
        public static double GetDistanceToPoint(Curve curve, Point3d pt)
        {
            Point3d curPoint = curve.GetClosestPointTo(pt, false);
            double param = curve.GetParameterAtPoint(curPoint);
            double dist = curve.GetDistanceAtParameter(param);
            double startDist = curve.GetDistanceAtParameter(curve.StartParam);
            return dist - startDist;
        }

        /// <summary>
        /// Converts an arc-length station into a point through the curve parameter at that
        /// distance.
        /// </summary>
        public static Point3d GetPointAtDistance(Curve curve, double dist)
        {
            double param = curve.GetParameterAtDistance(dist);
            return curve.GetPointAtParameter(param);
        }

        /// <summary>
        /// Moves a head half its plotted size perpendicular to the curve, toward closePoint. The
        /// first side is tried; if it ends farther from closePoint than the head started, the other
        /// side is used and the rotation is turned by π. Example: a plot size of 0.5 at scale 20
        /// moves the head 5 units. An exception leaves the head where it was, because the position
        /// is assigned only at the end.
        /// </summary>
        private static void Offset(Sprinkler spk, Curve curve, Point3d closePoint, bool rotate = true)
        {
            Matrix3d ucs = Active.Editor.CurrentUserCoordinateSystem;

            double distToBorder = closePoint.DistanceTo(spk.Position);
            try
            {
                double curveRads = curve.GetFirstDerivative(spk.Position).RadsFromXAxis();
                double offset = spk.PlotSize * Active.DrawingScale / 2;
                Line line = new Line();
                Vector3d vec = curve.GetFirstDerivative(spk.Position).GetPerpendicularVector();
                var testPt1 = (spk.Position + (vec * offset)).TransformBy(ucs);
                if (testPt1.DistanceTo(closePoint) > distToBorder)
                {
                    testPt1 = (spk.Position - (vec * offset)).TransformBy(ucs);
                    curveRads += Math.PI;
                }
                spk.Position = testPt1;
                if (rotate)
                {
                    spk.rotation = curveRads;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Moves a head half its plotted size at the tangent angle plus offSetRotation, then maps
        /// the result through the current UCS. With rotation on, the head faces along the tangent,
        /// or the reverse direction (+π) on the negative side. Exceptions leave the head unchanged.
        /// </summary>
        private static void OffsetWVector(Sprinkler spk, Polyline pLine, double offSetRotation, bool rotate = true)
        {
            Matrix3d ucs = Active.Editor.CurrentUserCoordinateSystem;
            try
            {
                double curveRads = pLine.GetFirstDerivative(spk.Position).RadsFromXAxis();
                double offset = spk.PlotSize * Active.DrawingScale / 2;
                var p1 = spk.Position.Polar(curveRads + offSetRotation, offset).TransformBy(ucs);
                spk.Position = p1;
                if (rotate)
                {
                    if (offSetRotation < 0)
                        spk.rotation = curveRads + Math.PI;
                    else
                        spk.rotation = curveRads;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Picks the definition whose radius suits a distance, from the list sorted by radius.
        /// Distances below the smallest radius get the smallest; distances above the second-largest
        /// get the largest. Otherwise it takes the first radius for which radius + fuzz ≥ distance.
        /// Examples with radii 8, 12, 15 and 18: 5 gives 8, 16 gives 18 and 10 gives 12. A fuzz of
        /// −0.5 turns 11.8 into 15, because 11.5 &lt; 11.8. An empty list returns null.
        /// </summary>
        public static Sprinkler GetTempSprinklerForDistance(double distance, List<SprinklerDefinition> list, double fuzz = 0)
        {
            if (list.Count <= 0)
            {
                return null;
            }

            var sortedList = list.OrderBy(spr => spr.Radius).ToList();

            if (distance < sortedList[0].Radius)
            {
                return new Sprinkler(sortedList[0]);
            }
            if (sortedList.Count < 2 || distance > sortedList[sortedList.Count - 2].Radius)
            {
                return new Sprinkler(sortedList[sortedList.Count - 1]);
            }
            return new Sprinkler(sortedList.FirstOrDefault(spk => spk.Radius + fuzz >= distance));
        }

        #region Sprinkler Editing

        /// <summary>
        /// Shows the definition editor modally over ImperialSprinklers, then refreshes the palette
        /// list. Any exception is passed to HandleError instead of escaping the command.
        /// </summary>
        public static void SprinklerForm()
        {
            try
            {
                Bricscad.ApplicationServices.Application.ShowModalDialog(new SprinklerForm(ZALBENEX_Application.ImperialSprinklers){ StartPosition = FormStartPosition.CenterScreen});
                ZALBENEX_Palettes.UpdateSprinklerList();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            };

        }

        /// <summary>
        /// Returns an existing block definition after stamping it with the definition's xdata.
        /// Otherwise it needs a base name of at least 4 characters and an existing base block. It
        /// then creates BlockName from a reference to the base block at the origin on layer 0, plus
        /// a nozzle label. ObjectId.Null is returned when the base name is too short or the base
        /// block is missing.
        /// </summary>
        public static ObjectId MakeSprinklerBlock(SprinklerDefinition sprinkler, string baseBlockName)
        {
            var oId = Blocks.AddBlockDef(sprinkler.BlockName);
            if (oId != ObjectId.Null)
            {
                XData.WriteXData(oId, sprinkler.XDataList());
                return oId;
            }
            else if (baseBlockName.Length < 4)
            {
                return ObjectId.Null;
            }
            else
            {
                var sprayId = Blocks.AddBlockDef(baseBlockName);
                if (sprayId == ObjectId.Null)
                    return ObjectId.Null;
                DBObjectCollection dbo = new DBObjectCollection();
                var spray = new BlockReference(Point3d.Origin, sprayId) { Layer = "0" };
                dbo.Add(spray);
                foreach (var txt in NozzleTexts(sprinkler.Nozzle))
                {
                    dbo.Add(txt);
                }
                oId = Blocks.CreateBlock(sprinkler.BlockName, dbo, sprinkler.XDataList());
                return oId;
            }
        }

        /// <summary>
        /// Returns the drawing definition for a picked block reference that carries a SPRINKLER
        /// xdata ID. BlockName is replaced with the picked reference's block name. Returns null
        /// when the pick is cancelled or the block has no ID.
        /// </summary>
        static SprinklerDefinition PickSprinkler()
        {
            SprinklerDefinition ret = null;
            var entityOptions = new PromptEntityOptions("\nPick Sprinkler for Layout:");
            entityOptions.SetRejectMessage("\nMust be a block reference...");
            entityOptions.AddAllowedClass(typeof(BlockReference), true);

            var entity = Active.Editor.GetEntity(entityOptions);
            if (entity.Status == PromptStatus.OK)
            {
                var sprinkID = XData.ReadString(entity.ObjectId, ZALBENEX_AppName.SPRINKLER);
                if (sprinkID.Length > 0)
                {
                    BlockReference bref;
                    using(var tr = Active.Document.TransactionManager.StartLockedTransaction())
                    {
                        bref = (BlockReference)tr.GetObject(entity.ObjectId, OpenMode.ForRead);
                        tr.Commit();
                    }
                    ret = DWGSprinklers()[sprinkID];
                    ret.BlockName = bref.Name;
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds one nozzle label in block units: height 0.8, fitted between x = −0.4 and 0.4 at y
        /// = −0.4 and centred vertically. It is placed on layer 0 so it scales with the sprinkler
        /// block.
        /// </summary>
        static List<DBText> NozzleTexts(string nozzleString)
        {
            var textList = new List<DBText>();

            DBText txt1 = new DBText();
            txt1.Position = new Point3d(-.4, -.4, 0);
            txt1.Height = .8;
            txt1.TextString = nozzleString;
            txt1.TextStyleId = Styles.GetTextStyleID("ZALBENEX_Blocks");
            txt1.HorizontalMode = TextHorizontalMode.TextFit;
            txt1.AlignmentPoint = new Point3d(.4, -.4, 0);
            txt1.VerticalMode = TextVerticalMode.TextVerticalMid;
            txt1.Layer = "0";

            textList.Add(txt1);
            return textList;
        }

        /// <summary>
        /// Uses the series list sorted by radius, then flow, with nozzles ignored. It returns the
        /// entry before the base sprinkler, or null when the base sprinkler is first or not found.
        /// </summary>
        static SprinklerDefinition GetPreviousSprinklerInSeries(SprinklerDefinition baseSprink)
        {
            SprinklerDefinition ret = null;
            var sprinkList = GetSeriesSprinklers(baseSprink, false);
            int indexOfPrev = 0;
            try
            {
                indexOfPrev = sprinkList.FindIndex(s => s.ID.Equals(baseSprink.ID));
            }
            catch (Exception)
            {
            }
            if (indexOfPrev >= 1)
                ret = sprinkList[indexOfPrev - 1];
            return ret;
        }

        /// <summary>
        /// Returns the entry after the base sprinkler, or null when it is last. If the ID is not
        /// found, FindIndex gives −1, so the first entry in a non-empty list is returned.
        /// </summary>
        static SprinklerDefinition GetNextSprinklerInSeries(SprinklerDefinition baseSprink)
        {
            SprinklerDefinition ret = null;
            var sprinkList = GetSeriesSprinklers(baseSprink, false);
            int indexOfPrev = 0;
            try
            {
                indexOfPrev = sprinkList.FindIndex(s => s.ID.Equals(baseSprink.ID));
            }
            catch (Exception)
            {
            }
            if (indexOfPrev < sprinkList.Count - 1)
                ret = sprinkList[indexOfPrev + 1];
            return ret;
        }

        /// <summary>
        /// Collects the drawing definitions whose Series equals the base sprinkler's, ignoring
        /// case. With matchNozzle, the first run of non-digit characters in the base nozzle becomes
        /// a regex that must match somewhere in each candidate's nozzle. Example: a base nozzle
        /// "15H" gives "H", which matches "12H" and "8H". A nozzle with no non-digit characters
        /// gives an empty pattern, which matches every nozzle.
        /// </summary>
        public static List<SprinklerDefinition> GetSeriesSprinklers(SprinklerDefinition baseSprinkler, bool matchNozzle)
        {
            var allSprinkList = new List<SprinklerDefinition>();
            Regex rxAZ = new Regex(@"(\D+)");
            Regex rxNozz = new Regex(rxAZ.Match(baseSprinkler.Nozzle).Groups[1].Value);
            foreach (var spr in DWGSprinklers().Values)
            {
                if (spr.Series.Equals(baseSprinkler.Series, StringComparison.OrdinalIgnoreCase))
                {
                    if (matchNozzle == false)
                    {
                        allSprinkList.Add(spr);
                    }
                    else if (rxNozz.Match(spr.Nozzle).Success)
                    {
                        allSprinkList.Add(spr);
                    }
                }
            }
                // This radius-then-flow order defines what next and previous mean for the Q and A
                // keys.
                return allSprinkList.OrderBy(s => s.Radius).ThenBy(s => s.Flow).ToList();
        }

        /// <summary>
        /// Replaces each selected sprinkler with the palette's selected definition at the same
        /// point. The old head's Radius becomes the new design arc radius. The rotation is prompted
        /// when RotateSprinks is on; otherwise the old reference's rotation is kept.
        /// </summary>
        public static void SwapSprinklers()
        {
            var sprinkDef = ZALBENEX_Palettes._sprinklerControl.SelSprinkler;
            var selSprinks = UserSelectSprinklers("\nSelect sprinklers to swap:");
            foreach(var spk in selSprinks)
            {
                if (spk.ObjID != ObjectId.Null)
                {
                    double rot = 0;
                    double radius = spk.Radius;
                    Point3d pt = spk.Position;
                    if (ZALBENEX_Settings.RotateSprinks)
                    {
                        rot = Utililty.PromptUserRotation(pt, rot);
                    }
                    else
                    {
                        using (var lt = Active.Document.TransactionManager.StartLockedTransaction())
                        {
                            var sprinkler = lt.GetObject(spk.ObjID, OpenMode.ForRead, false) as BlockReference;
                            if (sprinkler != null)
                            {
                                rot = sprinkler.Rotation;
                            }
                            lt.Commit();
                        }
                    }
                    // The old head and its group are erased before the new one is inserted at the
                    // same point.
                    EraseSprinkler(spk.ObjID);
                    InsertSprinklerBlockAtPoint(sprinkDef, pt, rot, radius);
                }
            }
        }

        /// <summary>
        /// Erases a sprinkler together with the first group that contains it, which includes its
        /// design circle. If it belongs to no group, only the reference is erased. It uses an
        /// open-close transaction and is called from inside other open transactions, in
        /// UserPlaceSprinkler and SwapFullParts.
        /// </summary>
        private static void EraseSprinkler(ObjectId sprinkID)
        {
            using (var t = Active.Database.TransactionManager.StartOpenCloseTransaction())
            {

                ObjectId[] ids = new[] { sprinkID };
                var ent = (BlockReference)t.GetObject(sprinkID, OpenMode.ForWrite);

                var groupDict = (DBDictionary)t.GetObject(Active.Database.GroupDictionaryId, OpenMode.ForRead, false);
                foreach (var groupEntry in groupDict)
                {
                    var group = (Teigha.DatabaseServices.Group)t.GetObject(groupEntry.Value, OpenMode.ForRead);
                    if (group.GetAllEntityIds().Contains(ent.ObjectId))
                    {
                        ids = group.GetAllEntityIds();
                        group.UpgradeOpen();
                        group.Erase(true);
                        break;
                    }
                }
                foreach (var id in ids)
                {
                    var e = (Entity)t.GetObject(id, OpenMode.ForWrite);
                    e.Erase(true);
                }
                t.Commit();
            }
        }

        /// <summary>
        /// Fills the strip between two picked curves with meandering rows. Each curve is laid out
        /// with LayAlongBetween, using the other curve as its boundary, so each head's radius
        /// follows the gap across the strip. Lateral pipe is drawn along each side only when the
        /// user agrees and the configured lateral pipe exists. Draw order is fixed after the
        /// commit.
        /// </summary>
        public static void MeanderLayout(SprinklerDefinition sprink = null)
        {
            if (sprink == null)
                sprink = ZALBENEX_Palettes._sprinklerControl.SelSprinkler;
            if (sprink == null)
                sprink = PickSprinkler();
            if (sprink != null)
            {
                var entityOptions = new PromptEntityOptions("\nPick first bounding polyline:");
                entityOptions.SetRejectMessage("Gotta be a polyline!");
                entityOptions.AddAllowedClass(typeof(Polyline), true);
                entityOptions.AddAllowedClass(typeof(Line), true);
                entityOptions.AddAllowedClass(typeof(Arc), true);
                entityOptions.AddAllowedClass(typeof(Curve), true);
                var sLine = Active.Editor.GetEntity(entityOptions);
                if (sLine.Status == PromptStatus.OK)
                {
                    entityOptions.Message = "\nPick second bounding polyline:";
                    var nLine = Active.Editor.GetEntity(entityOptions);
                    if (nLine.Status == PromptStatus.OK)
                    {
                        using (LockedTransaction lt = Active.Document.TransactionManager.StartLockedTransaction())
                        {


                            var pline = lt.GetObject(sLine.ObjectId, OpenMode.ForRead) as Curve;
                            var nline = lt.GetObject(nLine.ObjectId, OpenMode.ForRead) as Curve;
                            if (pline == null || nline == null)
                            {
                                Active.WriteMessage("Problem laying sprinklers along object, it must be a line, polyline, spline or arc.");
                                return;
                            }


                            // Only answers 1 and 0 change the saved lateral preference; any
                            // positive answer draws pipe.
                            int lateral = Utililty.PromptUserYesNo("Draw lateral pipe to new sprinklers?",ZALBENEX_Settings.LateralMeanderingSprinks);
                            if(lateral == 1)
                                ZALBENEX_Settings.LateralMeanderingSprinks = true;
                            if (lateral == 0)
                                ZALBENEX_Settings.LateralMeanderingSprinks = false;


                            var side1Sprinks = LayAlongBetween(pline, sprink, nline);
                            var side2Sprinks = LayAlongBetween(nline, sprink, pline);

                            if (lateral > 0)
                            {
                                //Draw 2 lateral pipes - 1 along foreach side of row
                                var points = side1Sprinks.Select(sprinkler => sprinkler.Position).ToList();
                                var points2 = side2Sprinks.Select(sprinkler => sprinkler.Position).ToList();
                                if (PipeFactory.ProjectPipes().TryGetValue(ZALBENEX_Settings.LateralPipe, out var pLine))
                                {
                                    PipeFactory.LateralSprinklers(points, pLine);
                                    PipeFactory.LateralSprinklers(points2, pLine);
                                }
                            }
                            lt.Commit();
                        }
                        Utililty.FixDrawOrder();
                    }
                }
            }
        }

        /// <summary>
        /// Returns a Sprinkler for each selected sprinkler block whose ID is non-empty. A cancelled
        /// selection gives an empty list.
        /// </summary>
        public static List<Sprinkler> UserSelectSprinklers(string msg = "\nSelect Sprinklers")
        {
            var retList = new List<Sprinkler>();
            var selOpts = new PromptSelectionOptions() { MessageForAdding = msg };
            var selRes = Active.Editor.GetSelection(selOpts, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.SprinklerBlocks));
            if (selRes.Status == PromptStatus.OK)
            {
                foreach (var id in selRes.Value.GetObjectIds())
                {
                    Sprinkler sprink = new Sprinkler(id);
                    if (sprink.ID.Length > 0)
                    {
                        retList.Add(sprink);
                    }
                }
            }
            return retList;
        }

        /// <summary>
        /// The entered radius has its sign dropped. Any value below 3, including the default 0 from
        /// pressing Enter, resets each head to its own definition radius. Example: 2.5 uses each
        /// head's Radius, while 15 sets all selected heads to 15.
        /// </summary>
        public static void SetDesignArcRadius()
        {
            PromptDistanceOptions options = new PromptDistanceOptions("\nEnter Design Arc Radius: (Enter for default)");
            options.DefaultValue = 0;
            var result = Active.Editor.GetDistance(options);
            if (result.Status == PromptStatus.OK)
            {
                double newRadius = Math.Abs(result.Value);
                var sprinks = UserSelectSprinklers("\nSelect Sprinklers:");
                foreach (var spr in sprinks)
                {
                    SetSprinklerRadius(spr, newRadius < 3 ? spr.Radius : newRadius);
                }
            }
        }

        /// <summary>
        /// Sets the head's AdjustedRadius and resizes every Circle in the first group that contains
        /// its reference. If no such circle is found, MakeDesignArc draws a new circle at that
        /// radius and groups it.
        /// </summary>
        public static void SetSprinklerRadius(Sprinkler sprink, double radius)
        {
            sprink.AdjustedRadius = radius;
            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                var bref = (BlockReference)tr.GetObject(sprink.ObjID, OpenMode.ForWrite);
                if (bref != null)
                {
                    var groupDict = (DBDictionary)tr.GetObject(Active.Database.GroupDictionaryId, OpenMode.ForRead);
                    bool foundArc = false;
                    foreach (var groupEntry in groupDict)
                    {
                        var group = (Teigha.DatabaseServices.Group)tr.GetObject(groupEntry.Value, OpenMode.ForRead);
                        if (group.GetAllEntityIds().Contains(bref.ObjectId))
                        {

                            foreach (var id in group.GetAllEntityIds())
                            {
                                if (tr.GetObject(id, OpenMode.ForWrite) is Circle c)
                                {
                                    c.Radius = radius;
                                    foundArc = true;
                                }
                            }
                            break;
                        }
                    }
                    if (!foundArc)
                    {
                        MakeDesignArc(sprink, radius);
                    }
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Toggles each selected head between a definition and its "_Full" variant. An ID
        /// containing "_Full" loses its last five characters (for example "X_Full" becomes "X");
        /// any other ID gets "_Full" appended. The new definition must exist in the drawing's
        /// dictionary. The old head is erased only after the new insert returns a valid id, and the
        /// design arc keeps the old Radius.
        /// </summary>
        public static void SwapFullParts()
        {
            using (LockedTransaction lt = Active.Document.TransactionManager.StartLockedTransaction())
            {
                var selSprinks = UserSelectSprinklers("\nSelect sprinklers to swap full/part:");
                foreach (var spk in selSprinks)
                {
                    string newId;
                    if (spk.ID.Contains("_Full"))
                    {
                        newId = spk.ID.Substring(0, spk.ID.Length - 5); 
                    }
                    else
                    {
                        newId = spk.ID + "_Full"; 
                    }
                    if (DWGSprinklers().TryGetValue(newId, out var newDef))
                    {
                        if ((InsertSprinklerBlockAtPoint(newDef, spk.Position, spk.rotation, spk.Radius)?.ObjID ?? ObjectId.Null) != ObjectId.Null)
                        {
                            EraseSprinkler(spk.ObjID);
                        }
                    }
                }
                lt.Commit();
            }

        }

        #endregion
    }
}
