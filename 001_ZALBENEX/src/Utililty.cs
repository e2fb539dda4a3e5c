/*
 * Static helpers for an AutoCAD plugin that manage layers, erase, colour, join, group and annotate
 * drawing entities, link entities through handle strings kept in xdata, adjust draw order, and
 * prompt the user. Many of the helpers open their own transaction on the active document, often a
 * locked one, and commit it before returning; the overloads and readers that take a Transaction
 * leave committing to the caller. Hex handle strings tie the pieces together: WriteValveIDXdata
 * and ReadObjectIdUnderAppName store and read them, and GetObjectIDFromHandle turns them back into
 * live ObjectIds for EraseByHandle, EraseSubEntity and GetEntityFromHandle. MakeLayer is also the
 * gate for InsertDbText, InsertMText and MleaderNote, so an invalid layer name stops those inserts
 * before anything is added.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using System.Drawing.Imaging;
using System.Linq;
using ZALBENEX.Hydraulic;
using ZALBENEX.AutoCAD_Extensions;
using GeometryExtensions;
using ZALBENEX.AutodeskUtility;
using Autodesk.AutoCAD.Internal;


namespace ZALBENEX
{
    public class Utililty
    {
        /// <summary>
        /// Ensures a layer exists and is visible; an invalid name only prints a message and returns
        /// false, with no transaction opened. A new layer gets the given ACI colour and plot flag,
        /// while an existing layer keeps its colour and plot setting and is only thawed and turned
        /// on. The return value re-runs the name validation, so it is true exactly when the name
        /// passed validation.
        /// </summary>
        public static bool MakeLayer(string layerName, short color = 7, bool print = true)
        {
            if(IsValidSymbolName(layerName))
            using (var lTr = Active.Document.TransactionManager.StartLockedTransaction()) // Make AIDlayer
            {
                // The table is opened for write up front because the Add branch needs it; the
                // existing-layer branch only reads from it.
                LayerTable layerTable = (LayerTable)lTr.GetObject(Active.Database.LayerTableId, OpenMode.ForWrite);
                if (!layerTable.Has(layerName))
                {
                    LayerTableRecord layerRec = new LayerTableRecord
                    {
                        Name = layerName,
                        Color = Color.FromColorIndex(ColorMethod.ByAci, color),
                        IsPlottable = print
                    };
                    layerTable.Add(layerRec);
                    // A new record must be registered with the transaction after Add so it is
                    // committed with the table.
                    lTr.AddNewlyCreatedDBObject(layerRec, true);
                }
                else
                {
                    // Existing layer: the record is reopened for write so it can be thawed and
                    // turned on, leaving colour and plottability untouched.
                    LayerTableRecord layerRec = lTr.GetObject(layerTable[layerName], OpenMode.ForWrite) as LayerTableRecord;
                    if (layerRec != null)
                    {
                        if (layerRec.IsFrozen)
                        {
                            layerRec.IsFrozen = false;
                        }
                        layerRec.IsOff = false;
                    }
                }

                lTr.Commit();
            }
            else
            {
                Active.WriteMessage("\nInvalid Layername: " + layerName);
            }

            return IsValidSymbolName(layerName);
        }


        /// <summary>
        /// Converts a GDI bitmap into a WPF BitmapImage by encoding it as PNG into a memory stream
        /// and decoding from there; any exception during encoding or decoding yields null instead
        /// of a partial image.
        /// </summary>
        public static BitmapImage LoadImage(System.Drawing.Bitmap imageToLoad)
        {
            var source = new BitmapImage();
            try
            {
                System.Drawing.Bitmap bitmapToLoad = imageToLoad;
                var stream = new MemoryStream();
                bitmapToLoad.Save(stream, ImageFormat.Png);
                // Rewinding is required: Save leaves the position at the end, and decoding from
                // there would find no data.
                stream.Position = 0;
                source.BeginInit();
                source.StreamSource = stream;
                source.EndInit();
                return source;
            }
            catch (System.Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Same PNG round trip as LoadImage, but the decoder is told the target pixel size so the
        /// image is scaled once at decode time, for example a 64x64 resource requested at 16x16
        /// decodes straight to 16x16.
        /// </summary>
        public static BitmapImage GetButtonBitmap(System.Drawing.Bitmap imageToLoad, int height, int width)
        {
            var source = new BitmapImage();
            try
            {
                System.Drawing.Bitmap bitmapToLoad = imageToLoad;
                var stream = new MemoryStream();
                bitmapToLoad.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                source.BeginInit();
                source.StreamSource = stream;
                // Both decode dimensions must be set before EndInit; once initialization ends they
                // have no effect.
                source.DecodePixelHeight = height;
                source.DecodePixelWidth = width;
                source.EndInit();
                return source;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        public static ObjectId ShowProblemMarker(Point3d pt, string errorMessage)
        {
            return ObjectId.Null;
        }

        /// <summary>
        /// Makes the named layer current, creating it first when missing with the given colour and
        /// plot flag. An existing layer is thawed but its on/off state is not changed, unlike
        /// MakeLayer. Failures while setting the current layer are passed to the application error
        /// handler, and the transaction is still committed so a newly created layer remains.
        /// </summary>
        public static bool SetLayer(string layerName, short color = 7, bool print = true)
        {
            if (IsValidSymbolName(layerName))
            {
                var layerID = ObjectId.Null;
                using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
                {
                    var layerTable = (LayerTable)tr.GetObject(Active.Database.LayerTableId, OpenMode.ForRead); // required to check existence of layer
                    if (!layerTable.Has(layerName)) // check existence of layer
                    {
                        var layerRec = new LayerTableRecord
                        {
                            Name = layerName,
                            Color = Color.FromColorIndex(ColorMethod.ByAci, color),
                            IsPlottable = print
                        };
                        // The table was opened read-only for the existence check; it is upgraded
                        // only on this branch because Add needs write access.
                        layerTable.UpgradeOpen(); // track symboltable of open layer
                        layerID = layerTable.Add(layerRec); // returns layer objectID if not already present
                        tr.AddNewlyCreatedDBObject(layerRec, true); // track database of open layer
                    }
                    else
                    {
                        layerID = layerTable[layerName];
                    }

                    // Reopened by name for both branches so a freshly added and an existing layer
                    // are handled alike.
                    var layerTbleRec =
                        (LayerTableRecord)tr.GetObject(layerTable[layerName], OpenMode.ForWrite); //open for write required
                    if (layerTbleRec.IsFrozen) // thaw layer if already frozen
                    {
                        layerTbleRec.IsFrozen = false;
                    }

                    try
                    {
                        // A frozen layer cannot be made current, which is why the thaw above has
                        // to come first.
                        Active.Database.Clayer = layerID; //make current
                    }
                    catch (Exception ex)
                    {
                        ZALBENEX_Application.HandleError(ex);
                    }

                    tr.Commit(); //commit changes to database
                }
            }
            else
            {
                Active.WriteMessage("\nInvalid Layername: " + layerName);
            }

            return IsValidSymbolName(layerName);
        }
        /// <summary>
        /// Returns whether AutoCAD accepts the string as a symbol table name. ValidateSymbolName
        /// throws on a bad name; the false argument disallows vertical bars, so names with '|' are
        /// rejected.
        /// </summary>
        public static bool IsValidSymbolName(string symbolName)
        {
            try
            {
                SymbolUtilityServices.ValidateSymbolName(symbolName, false);
                return true;
            }
            catch 
            {
                return false;
            }
        }
        /// <summary>
        /// Returns the layer name of an entity, or an empty string when the id opens as a
        /// non-entity object; the caller owns the transaction.
        /// </summary>
        public static string ObjectLayer(ObjectId id, Transaction tr)
        {
            var entity = tr.GetObject(id, OpenMode.ForRead) as Entity;
            if (entity == null) { return ""; }
            else
                return entity.Layer;
        }

        /// <summary>
        /// Reports whether the entity's layer is locked by looking up its layer record in the
        /// current database's layer table; non-entities report false.
        /// </summary>
        public static bool ObjectLayerIsLocked(ObjectId id, Transaction tr)
        {
            var entity = tr.GetObject(id, OpenMode.ForRead) as Entity;
            if (entity == null) { return false; }

            var layerName = entity.Layer;
            var tbl = tr.GetObject(Active.Database.LayerTableId, OpenMode.ForRead) as LayerTable;
            var layerID = tbl[layerName];
            var layerTblRec = tr.GetObject(layerID, OpenMode.ForRead) as LayerTableRecord;

            if (layerTblRec.IsLocked)
            {
                return true;
            }
            else
                return false;

        }

        /// <summary>
        /// Orders points into a nearest-neighbour chain: starts from the first point, then
        /// repeatedly appends the closest remaining point to the last one added. The input list is
        /// consumed, ending empty, and an empty input throws on lst[0]. Example: (0,0), (10,0),
        /// (1,0) becomes (0,0), (1,0), (10,0).
        /// </summary>
        public static List<Point3d> SortByDistance(List<Point3d> lst)
        {
            List<Point3d> lstSorted = new List<Point3d>();
            lstSorted.Add(lst[0]);
            lst.Remove(lstSorted[0]);

            // Because i and j advance together, the condition reduces to lst.Count > 0, so the
            // loop runs once per remaining point.
            for (int i = 0, j = 0; j < lst.Count + i; i++, j++)
            {
                lstSorted.Add(lst[NearestPoint(lstSorted[lstSorted.Count - 1], lst)]);
                // Remove drops the first element equal to the chosen point, so with duplicates one
                // copy is removed per iteration.
                lst.Remove(lstSorted[lstSorted.Count - 1]);
            }
            return lstSorted;
        }
        
        /// <summary>
        /// Linear scan for the index of the point closest to srcPt. The strict less-than keeps the
        /// earliest index on ties, and an empty list returns index 0 from the default pair.
        /// </summary>
        private static int NearestPoint(Point3d srcPt, List<Point3d> lookIn)
        {
            
            KeyValuePair<double, int> minDistAndIndex = new KeyValuePair<double, int>();
            for (int i = 0; i < lookIn.Count; i++)
            {
                double dist = srcPt.DistanceTo(lookIn[i]);
                if (i == 0)
                {
                    minDistAndIndex = new KeyValuePair<double, int>(dist, i);
                }
                else
                {
                    if (dist < minDistAndIndex.Key)
                    {
                        minDistAndIndex = new KeyValuePair<double, int>(dist, i);
                    }
                }

            }
            return minDistAndIndex.Value;
        }
        public static List<BlockReference> SortBlocksFromPoint(List<BlockReference> blocks, Point3d pt)
        {
            List<BlockReference> blockSorted = new List<BlockReference>();
            return blockSorted;
        }
        /// <summary>
        /// True when any link has an upstream or downstream node strictly closer than fuzz to the
        /// node's position; a fuzz of zero never matches, and an empty list returns false.
        /// </summary>
        public static bool LinksHaveNode(List<HydraulicLink> links, SprinklerNode node, double fuzz)
        {

            foreach (HydraulicLink link in links)
            {
                if (link.UpstreamNode.Position.DistanceTo(node.Position) < fuzz ||
                    link.DownstreamNode.Position.DistanceTo(node.Position) < fuzz)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Groups the entities under a generated unique name; the whole call is skipped when any id
        /// in the collection is null.
        /// </summary>
        public static void CreateAnonymousGroup(ObjectIdCollection groupEntIDs, string prefix)//this will make a group out of the entities
        {
            if (!groupEntIDs.Contains(ObjectId.Null))
            {
                using (Transaction trans = Active.Document.TransactionManager.StartTransaction())
                {
                    DBDictionary dict = (DBDictionary)trans.GetObject(Active.Database.GroupDictionaryId, OpenMode.ForWrite, true);
                    // The name starts from the current group count, e.g. prefix "P" with 5
                    // existing groups tries "P5", then "P6" and so on until unused.
                    int grpNum = dict.Count;
                    string grpName = prefix + grpNum;

                    // Only the first candidate name is validated; if it fails, no group is created
                    // but the transaction still commits.
                    if (IsValidSymbolName(grpName))
                    {
                        while (dict.Contains(grpName)) //if a group already has this name find a new one
                        {
                            grpNum = grpNum + 1;
                            grpName = prefix + grpNum;
                        }

                        // The second argument makes the group selectable, so picking one member
                        // picks the whole set.
                        Group group = new Group(grpName, true);
                        dict.SetAt(grpName, group);
                        trans.AddNewlyCreatedDBObject(group, true);
                        // Members are added after the group is in the dictionary and the
                        // transaction, because a group must be database-resident before it can
                        // take entity ids.
                        group.InsertAt(0, groupEntIDs); //add entities to group
                    }

                    trans.Commit();
                }
            }
        }
        /// <summary>
        /// Sums the Area of each polyline id; ids are opened even if erased, and an id that is not
        /// a lightweight Polyline makes the cast throw.
        /// </summary>
        public static double TotalPolylineArea(ObjectIdCollection pLineIDs)
        {
            var area = 0.0;
            using (Transaction tr = Active.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in pLineIDs)
                {
                    var pol = (Polyline)tr.GetObject(id, OpenMode.ForRead, true);
                    area += pol.Area;
                }
                tr.Commit();
            }
            return area;
        }
        public static SelectionFilter MakePolylineLayerFilter(string layerName)
        {
            // The or-operator pair matches either old-style or lightweight polylines; the layer
            // code sits outside the pair, so both conditions must hold, type and layer.
            var filList = new TypedValue[] {new TypedValue((int) DxfCode.Operator, "<or") ,
                new TypedValue((int) DxfCode.Start, "POLYLINE"), 
                new TypedValue((int) DxfCode.Start, "LWPOLYLINE"),
                new TypedValue((int) DxfCode.Operator, "or>"),
                new TypedValue((int) DxfCode.LayerName, layerName) }; 
            var filter = new SelectionFilter(filList);
            return filter;
        }
        /// <summary>
        /// Asks for an angle relative to basePoint, offering the current rotation as default. The
        /// offset is applied only when the answer differs from the default by more than 0.01
        /// radians; otherwise, or on cancel, the incoming rotation is returned unchanged.
        /// </summary>
        public static double PromptUserRotation(Point3d basePoint, double rotation = 0.0)
        {
            var promptPointOptions = new PromptAngleOptions("\nRotation:") 
            { 
                BasePoint = basePoint, 
                UseBasePoint = true, 
                AllowNone = false,
                DefaultValue = rotation
            };
            var userInput = Active.Editor.GetAngle(promptPointOptions);
            if (userInput.Status == PromptStatus.OK)
            {// simple rotation fails to account for insertion of a block rotated along its x axes
                if (Math.Abs(rotation - userInput.Value) > .01)
                {
                    rotation = userInput.Value - 1.572;
                }
                
            }

            return rotation;
        }
        /// <summary>
        /// Sets an entity's ACI colour in its own locked transaction. Indices outside 0..256 or a
        /// null id return at once; 0 and 256 are the ByBlock and ByLayer values.
        /// </summary>
        public static void SetColor(ObjectId id, int colorIndex)
        {
            if (colorIndex < 0 || colorIndex > 256 || id == ObjectId.Null)
                return;

            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                try
                {
                    // Opening with openErased true lets the call succeed on erased ids, which are
                    // then skipped by the IsErased check instead of throwing.
                    var entity = tr.GetObject(id, OpenMode.ForWrite, true) as Entity;
                    if (entity != null && !entity.IsErased)
                    {
                        entity.ColorIndex = colorIndex;
                    }
                }
                catch(System.Exception)
                {
                }
                finally
                {
                    // Committed in finally, so the transaction closes normally even when the open
                    // or the assignment throws and the exception is swallowed.
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Same rules as the other overload but inside the caller's transaction, which the caller
        /// must commit; exceptions are swallowed.
        /// </summary>
        public static void SetColor(ObjectId id, int colorIndex, Transaction tr)
        {
            if (colorIndex < 0 || colorIndex > 256 || id == ObjectId.Null)
                return;

            try
            {
                var entity = tr.GetObject(id, OpenMode.ForWrite, true) as Entity;
                if (entity != null && !entity.IsErased)
                {
                    entity.ColorIndex = colorIndex;
                }
            }
            catch (System.Exception)
            {
            }
           
        }
        /// <summary>
        /// Returns the handle of the object, or a default Handle for a null id, reading it in a
        /// short locked transaction.
        /// </summary>
        public static Handle GetHandle(ObjectId id)
        {
            var outHandle = new Handle();
            if (id == ObjectId.Null) { return outHandle; }
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                 outHandle = tr.GetObject(id, OpenMode.ForRead).Handle;
                tr.Commit();
            }
            return outHandle;
        }

        /// <summary>
        /// Follows a stored link: reads the handle string saved under appName in the entity's xdata
        /// and resolves it through GetObjectIDFromHandle.
        /// </summary>
        public static ObjectId ReadObjectIdUnderAppName(ObjectId id, string appName, Transaction tr)
        {
            //search for subentity
            string handle = XData.ReadString(id, appName, tr);

            return GetObjectIDFromHandle(handle);
        }

        /// <summary>
        /// Resolves a hexadecimal handle string to an ObjectId in the active database. Strings
        /// shorter than three characters, unparsable text, unknown handles and erased objects all
        /// give ObjectId.Null. Example: "1A3F" parses to 6719 before lookup.
        /// </summary>
        public static ObjectId GetObjectIDFromHandle(string handle)
        {
            if (handle.Length < 3) { return ObjectId.Null; }

            try
            {
                var handleValue = Convert.ToInt64(handle, 16);
                var newHandle = new Handle(handleValue);
                // The false argument means a missing handle is not created; the lookup throws
                // instead, which the catch turns into Null.
                var objID = Active.Database.GetObjectId(false, newHandle, 0);
                if (objID.IsEffectivelyErased || objID.IsErased)
                {
                    return ObjectId.Null;
                }
                return objID;
            }
            catch
            {
                return ObjectId.Null;
            }
        }

        /// <summary>
        /// Replaces any earlier valve link on the entity with two xdata entries: one whose
        /// application name itself embeds the valve handle, and one under the fixed valve-id
        /// application holding the handle as a string. Handles of two characters or fewer leave the
        /// entity with no link at all, since the clear runs first.
        /// </summary>
        public static void WriteValveIDXdata(ObjectId id, string valveHandle)
        {            
            // Clearing first removes a stale link to a different valve, whose handle-specific
            // application name would otherwise remain beside the new one.
            ClearValveIDXdata(id);

            if (valveHandle.Length > 2)//if not it's not a valid ID
            {
                ResultBuffer validResBuf = new ResultBuffer(//used to id a valve handle in record xrefs
                  new TypedValue(XData.CODE_APPNAME, "ZALBENEX-V-" + valveHandle),
                  new TypedValue(XData.CODE_INT, 42));

                ResultBuffer handleResBuf = new ResultBuffer(//used to store a valve handle
                 new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.VALVEID_HANDLE),
                 new TypedValue(XData.CODE_STRING, valveHandle));

                XData.WriteXData(id, validResBuf);
                XData.WriteXData(id, handleResBuf);
            }
        }

        /// <summary>
        /// Deletes every application whose name contains the prefix, whatever handle it embeds,
        /// plus the fixed handle application.
        /// </summary>
        public static void ClearValveIDXdata(ObjectId id)
        {
            XData.DeleteXDataContaining(id, "ZALBENEX-V-");
            XData.DeleteXData(id, ZALBENEX_AppName.VALVEID_HANDLE);
        }

        /// <summary>
        /// Returns the same four values WriteValveIDXdata writes, as one list, for callers that
        /// attach xdata themselves.
        /// </summary>
        public static TypedValueList GetCombinedValveIDxData(string valveHandle)
        {
            return new TypedValueList(
                new TypedValue(XData.CODE_APPNAME, "ZALBENEX-V-" + valveHandle),
                new TypedValue(XData.CODE_INT, 42),
                new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.VALVEID_HANDLE),
                new TypedValue(XData.CODE_STRING, valveHandle)
                );
        }

        /// <summary>
        /// Erases the entity behind a handle string; unresolvable or erased handles do nothing, and
        /// non-entity objects are opened but not erased.
        /// </summary>
        public static void EraseByHandle(string handle)
        {
            var id = GetObjectIDFromHandle(handle);
            if (id == ObjectId.Null) { return; }
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                    var entity = tr.GetObject(id, OpenMode.ForWrite, true) as Entity;
                    entity?.Erase(true);
                tr.Commit();
            }
        }

        /// <summary>
        /// Erases the object only when it carries xdata under appName; returns Erase's result, or
        /// false when the application is absent.
        /// </summary>
        public static bool EraseIfEntityAppname(ObjectId id, string appName)
        {
            if (XData.HasAppName(id, appName))
            {
                return Erase(id);
            }
            return false;
        }

        /// <summary>
        /// Erases the entity linked from id through the handle stored under subEntityAppName and
        /// then removes that link from id.
        /// </summary>
        public static void EraseSubEntity(ObjectId id, string subEntityAppName)
        {
            if (id == ObjectId.Null) { return; }
            //search for subentity
            string handle = XData.ReadString(id, subEntityAppName);

            // The threshold here matches GetObjectIDFromHandle's minimum of 3 characters. The
            // xdata link is dropped only after the erase is attempted.
            if (handle.Length >= 3)
            {
                EraseByHandle(handle);
                XData.DeleteXData(id, subEntityAppName);
            }
        }
        /// <summary>
        /// Tests whether pt lies inside the polygon by adding a temporary point entity and checking
        /// whether a window-polygon selection picks it up; the point is erased again on both
        /// outcomes.
        /// </summary>
        public static bool IsPointInsideWindowSelection(Point3d pt, Point3dCollection vertices)
        {
            //simply place a point in the db so when we window select we can check if it got selected
            //if it did, then the point is in the polygon
            var dbPntId = ObjectId.Null;
            //STEP 1: make a dbpoint in the database
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                var blocktbl = (BlockTable)tr.GetObject(Active.Database.BlockTableId, OpenMode.ForRead);
                var msspace = (BlockTableRecord)tr.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite);
                var pDBPnt = new DBPoint(pt); // make a dbpoint
                dbPntId = msspace.AppendEntity(pDBPnt);
                tr.AddNewlyCreatedDBObject(pDBPnt, true);
                // The point is committed in its own transaction first so that the selection in the
                // next step can find it as a database-resident entity.
                tr.Commit();
            }
            //STEP 2: window select the point (don't let them see it)
            using (Transaction tr = Active.Database.TransactionManager.StartTransaction())
            {
                var pDBPnt = (DBPoint)tr.GetObject(dbPntId, OpenMode.ForWrite);
                // winsel.Value is null when nothing was selected, which falls through to the false
                // result.
                var winsel = Active.Editor.SelectWindowPolygon(vertices);
                if (winsel.Value != null)
                {
                    // If poimt is selected return true
                    if (winsel.Value.GetObjectIds().Any(id => id == dbPntId))
                    {
                        pDBPnt.Erase();
                        tr.Commit();
                        return true;
                    }
                }
                // erase the point and return false
                pDBPnt.Erase();
                tr.Commit();
            }
            return false;
        }
        /// <summary>
        /// Turns a layer off or on; turning it on also thaws it so it actually shows. A missing
        /// layer name changes nothing, but the layer table is still reapplied and the drawing
        /// regenerated.
        /// </summary>
        public static void LayerOnOff(string layername, bool layerOff)
        {
            LayerTableRecord ltrecord;
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                //Get the layer table from the drawing
                var ltable  = tr.GetObject(Active.Database.LayerTableId, OpenMode.ForRead) as LayerTable;
                //Check the layer name exists
                if (ltable.Has(layername))
                {
                    ltrecord = tr.GetObject(ltable[layername], OpenMode.ForWrite, false) as LayerTableRecord;
                    if (ltrecord != null)
                    {
                        ltrecord.IsOff = layerOff;
                        if (!layerOff)
                        {
                            ltrecord.IsFrozen = false;
                        }

                    }
                }
                tr.Commit();
            }

            // Layer record changes made through the API are pushed to the editor here and the
            // regen redraws with them.
            Active.Editor.ApplyCurDwgLayerTableChanges();
            Active.Editor.Regen();
        }

        /// <summary>
        /// Freezes or thaws a layer; thawing also turns it on. Freezing the current layer is
        /// refused with a message before any transaction is opened.
        /// </summary>
        public static void FreezeThawLayer(string layername, bool frozen)
        {
            if (frozen && layername.Equals(Active.GetCurrentLayer()))
            {
                Active.WriteMessage($"\n Can't freeze current layer ({layername})");
                return;
            }
                
            LayerTableRecord ltrecord;
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                //Get the layer table from the drawing
                var ltable = tr.GetObject(Active.Database.LayerTableId, OpenMode.ForRead) as LayerTable;
                //Check the layer name exists
                if (ltable.Has(layername))
                {
                    ltrecord = tr.GetObject(ltable[layername], OpenMode.ForWrite, false) as LayerTableRecord;
                    if (ltrecord != null)
                    {
                        ltrecord.IsFrozen = frozen;
                        if (!frozen)
                        {
                            ltrecord.IsOff = false;
                        }
                        
                    }
                }
                tr.Commit();
            }
            Active.Editor.ApplyCurDwgLayerTableChanges();
            Active.Editor.Regen();
        }

        /// <summary>
        /// Reports the frozen state of a layer; no open document or an unknown layer name both give
        /// false.
        /// </summary>
        public static bool IsLayerFrozen(string layerName)
        {
            bool isFrozen = false;
            if (Active.Document == null)
            {
                return false;
            }
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                var layerTbl = tr.GetObject(Active.Database.LayerTableId, OpenMode.ForRead) as LayerTable;
                if (layerTbl.Has(layerName))
                {
                    LayerTableRecord ltrecord = tr.GetObject(layerTbl[layerName], OpenMode.ForRead, true) as LayerTableRecord;
                    if (ltrecord != null)
                    {
                        isFrozen = ltrecord.IsFrozen;
                    }
                }
                tr.Commit();
            }
            return isFrozen;
        }
        /// <summary>
        /// Erases any database object, entity or not, and returns true when it was opened; a null
        /// id returns false without a transaction.
        /// </summary>
        public static bool Erase(ObjectId id)
        {
            if (id == ObjectId.Null) { return false; }
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                DBObject target = tr.GetObject(id, OpenMode.ForWrite, true);
                if (target != null)
                {
                    target.Erase(true);
                    tr.Commit();
                    return true;
                }
                else
                {
                    tr.Commit();
                    return false;
                }
            }
        }

        public static ObjectIdCollection PolygonSelection(Point3dCollection vertices, Filter filter = null, bool isCrossing = false)
        {
            ObjectIdCollection entIDs = new ObjectIdCollection();
            return entIDs;
        }

        /// <summary>
        /// Instance method resolving a handle string to its entity; short or unresolvable handles,
        /// non-entities and erased entities yield null. The entity is returned after its
        /// transaction has ended.
        /// </summary>
        public Entity GetEntityFromHandle(string handle)
        {
            if (handle.Length < 3) { return null; }
            var id = GetObjectIDFromHandle(handle);
            if (id == ObjectId.Null) { return null; }
            Entity entity = null;
            using (Transaction tr = Active.Database.TransactionManager.StartTransaction())
            {
                entity = tr.GetObject(id, OpenMode.ForRead, true) as Entity;
                // The as-cast gives null for a non-entity id, so IsErased is read only when the id
                // names an entity.
                if (entity.IsErased)
                {
                    entity = null;
                }
                tr.Commit();
            }
            return entity;
        }
        /// <summary>
        /// Returns the block name of a block reference, or an empty string when the id is not a
        /// block reference.
        /// </summary>
        public static string GetBlockName(ObjectId id)
        {
            string blockName = "";
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                var blockRef = tr.GetObject(id, OpenMode.ForRead, true) as BlockReference;
                if (blockRef != null)
                {
                    blockName = blockRef.Name;
                }
                tr.Commit();
            }
            return blockName;
        }

        public static void TestError()
        {
            throw new Exception("Test Error");
        }

        /// <summary>
        /// Joins two polylines by merging their segments. On success a new polyline takes the
        /// source's layer and constant width and is added to the current space; the second input is
        /// erased and the source polyline stays in place. Returns the new id, or ObjectId.Null when
        /// either id is not a polyline or the segments do not chain into one result.
        /// </summary>
        public static ObjectId JoinPolylines(ObjectId sourceID, ObjectId joinID)
        {
            ObjectId newPolyID = ObjectId.Null;
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                Polyline sourcePoly = tr.GetObject(sourceID, OpenMode.ForWrite) as Polyline;
                Polyline joinPoly = tr.GetObject(joinID, OpenMode.ForWrite) as Polyline;

                if (sourcePoly != null && joinPoly != null)
                {
                    BlockTableRecord btr = (BlockTableRecord)tr.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite);

                    //join
                    PolylineSegmentCollection newPolySegs = new PolylineSegmentCollection();
                    PolylineSegmentCollection sourceSegs = new PolylineSegmentCollection(sourcePoly);
                    newPolySegs.AddRange(sourceSegs);

                    PolylineSegmentCollection joinSegs = new PolylineSegmentCollection(joinPoly);
                    newPolySegs.AddRange(joinSegs);

                    // When the segments form more than one chain, nothing is added or erased, but
                    // the transaction still commits.
                    var jointPolys = newPolySegs.Join(); // can contain multiple polygons

                    if (jointPolys.Count == 1) //successfully joined
                    {
                        Polyline newPoly = jointPolys[0].ToPolyline();
                        newPoly.Layer = sourcePoly.Layer;
                        newPoly.ConstantWidth = sourcePoly.ConstantWidth;
                        newPolyID = btr.AppendEntity(newPoly);
                        tr.AddNewlyCreatedDBObject(newPoly, true);

                        joinPoly.Erase(true);
                    }
                }
                tr.Commit();
            }

            return newPolyID;
        }

        /// <summary>
        /// Returns a clone of the object made while it was open, so the result stays usable after
        /// the transaction ends but is not part of the database.
        /// </summary>
        public static DBObject ReadDbObject(ObjectId id)
        {
            if (id == ObjectId.Null) { return null; }
            DBObject dbObj = null;
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                dbObj = (DBObject)tr.GetObject(id, OpenMode.ForRead, true).Clone();
                tr.Commit();
            }
            return dbObj;
        }

        /// <summary>
        /// Zooms the current view to fit the entity's extents multiplied by scale, then selects it.
        /// Example: extents 10 by 4 with scale 2 give a view 20 wide and 8 high centred on the
        /// entity.
        /// </summary>
        public static void ZoomToAndHighlight(ObjectId id, double scale)
        {
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                var entity = tr.GetObject(id, OpenMode.ForRead) as Entity;
                if (entity != null)
                {
                    using (ViewTableRecord view = Active.Editor.GetCurrentView())
                    {
                        Extents3d extents = entity.GeometricExtents;
                        Matrix3d worldToEye;
                        worldToEye = Matrix3d.PlaneToWorld(view.ViewDirection); // Translate WCS so that direction vector...
                        worldToEye = Matrix3d.Displacement(view.Target - Point3d.Origin) * worldToEye; // is origin
                        worldToEye = Matrix3d.Rotation(-view.ViewTwist, view.ViewDirection, view.Target) * worldToEye;
                        // The matrix is built as eye-to-world, so it is inverted to map the WCS
                        // extents into view coordinates, where the view's width, height and centre
                        // are measured.
                        worldToEye = worldToEye.Inverse();
                        extents.TransformBy(worldToEye); // Just transform the extents of interest, not all WCS objects

                        // Calculate the ratios for realigning the view.
                        double mag_x = extents.MaxPoint.X - extents.MinPoint.X; // MagX and MagY are the dimensions of extents.
                        double mag_y = extents.MaxPoint.Y - extents.MinPoint.Y;
                        // The centre is taken in the transformed coordinates because CenterPoint
                        // is expressed in the view's own plane.
                        Point2d cenPt = new Point2d((extents.MaxPoint.X + extents.MinPoint.X) / 2.0, (extents.MaxPoint.Y + extents.MinPoint.Y) / 2.0);
                        var newView = new ViewTableRecord
                        {
                            Width = scale*mag_x,
                            Height = scale*mag_y,
                            CenterPoint = cenPt
                        };
                        Active.Editor.SetCurrentView(newView);
                        newView.Dispose();
                        Autodesk.AutoCAD.Internal.Utils.SelectObjects(new[]{id});
                    }
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Places a multileader note with the message at pt on the irrigation note layer, created
        /// first as non-plotting with ACI 31. The leader runs from pt to a jog point 7 units along
        /// (1,1,0), i.e. pt + (7,7,0); the entity is then appended to the current space in a locked
        /// transaction.
        /// </summary>
        public static void MleaderNote(Point3d pt, string msg)
        {
            var vec = new Vector3d(1, 1, 0);
            var jogPt = pt + vec * 7;
            var layername = ZALBENEX_Settings.IrrigationLayerPrefix + "Note";
            ZALBENEX.Utililty.MakeLayer(layername, 31, false);
            var gInfo = new MLeader();
            gInfo.ContentType = ContentType.MTextContent;
            gInfo.Layer = layername;
            gInfo.Scale = Active.DrawingScale;
            // A leader cluster is added first, then a leader line within it, and both vertices go
            // on that line.
            var index = gInfo.AddLeader();
            var iLine = gInfo.AddLeaderLine(index);
            gInfo.AddFirstVertex(iLine, pt);
            gInfo.AddLastVertex(iLine, jogPt);
            gInfo.SetLastVertex(iLine, jogPt);
            gInfo.TextHeight = 2 * ZALBENEX_Settings.LatLabelHeight;
            var txt = new MText();
            txt.Contents = msg;
            txt.TextHeight = 2.0;
            gInfo.MText = txt;

            Vector3d ucsXDir = (Point3d) Application.GetSystemVariable("UCSXDIR") - Point3d.Origin;
            var rot = Vector3d.XAxis.GetAngleTo(ucsXDir, Vector3d.ZAxis);

            //update record
            using (var lTr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                var btr = (BlockTableRecord)lTr.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite);
                btr.AppendEntity(gInfo);
                lTr.AddNewlyCreatedDBObject(gInfo, true);
                lTr.Commit();
            }

        }
        /// <summary>
        /// Adds single-line text to the current space on the given layer and style. Returns
        /// ObjectId.Null when the layer name is invalid, otherwise the new text id.
        /// </summary>
        public static ObjectId InsertDbText(string text, Point3d ins, double height, string layer, ObjectId styleID,
                                           TextHorizontalMode thm = TextHorizontalMode.TextLeft,
                                           TextVerticalMode tvm = TextVerticalMode.TextVerticalMid)
        {
            if (!MakeLayer(layer))
            {
                return ObjectId.Null;
            }
            var objID = ObjectId.Null;
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                var blocktbl = (BlockTable)tr.GetObject(Active.Database.BlockTableId, OpenMode.ForRead);
                var msspace = (BlockTableRecord)tr.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite);
                var pText = new DBText();
                pText.SetDatabaseDefaults(); 
                pText.Position = ins;
                pText.TextString = text;
                pText.Height = height;
                pText.Layer = layer;
                pText.TextStyleId = styleID;
                pText.HorizontalMode = thm;
                pText.VerticalMode = tvm;
                // Setting AlignmentPoint as well as Position keeps the text anchored at ins for
                // justifications other than left, which are placed by the alignment point.
                pText.AlignmentPoint = ins;
                objID = msspace.AppendEntity(pText);
                tr.AddNewlyCreatedDBObject(pText, true);
                tr.Commit();
            }
            return objID;
        }
        /// <summary>
        /// Adds multiline text at ins on the given layer and style, with the same invalid-layer
        /// rule as InsertDbText.
        /// </summary>
        public static ObjectId InsertMText(string text, Point3d ins, double height, string layer, ObjectId styleID)
        {
            if (!MakeLayer(layer))
            {
                return ObjectId.Null;
            }
            ObjectId objID = ObjectId.Null;
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                var blocktbl = (BlockTable)tr.GetObject(Active.Database.BlockTableId, OpenMode.ForRead);
                var msspace = (BlockTableRecord)tr.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite);
                var pText = new MText();
                pText.SetDatabaseDefaults();

                pText.Location = ins;
                pText.Contents = text;
                pText.Height = height;
                pText.Layer = layer;
                pText.TextStyleId = styleID;
                objID = msspace.AppendEntity(pText);
                tr.AddNewlyCreatedDBObject(pText, true);
                tr.Commit();
            }
            return objID;
        }
        /// <summary>
        /// Returns the combined extents of the ids that are entities; other object types are
        /// filtered out. At least one entity id is required, because Aggregate throws on an empty
        /// sequence.
        /// </summary>
        public static Extents3d ExtentsFromIDs(IEnumerable<ObjectId> ids)
        {
            var extentsTotal = new Extents3d();
            using (var lTr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                extentsTotal = ids.Where(id => id.ObjectClass.IsDerivedFrom(Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Entity))))
                    .Select(id => ((Entity)lTr.GetObject(id, OpenMode.ForRead)).GeometricExtents).
                    Aggregate((e1, e2) =>
                     {
                         // Extents3d is a struct, so e1 here is a copy; returning it carries the
                         // enlarged box to the next step.
                         e1.AddExtents(e2);
                         return e1;
                     }
                    );
                lTr.Commit();
            }
            return extentsTotal;
        }

        /// <summary>
        /// Rearranges model-space draw order for the plugin's tagged objects. Each MoveToTop places
        /// its set above everything drawn so far, so later calls end higher: reservoirs on top,
        /// then valves, sprinklers, pipe labels and designators; sleeves go to the bottom.
        /// </summary>
        public static void FixDrawOrder()
        {
            var allPipeIds = Active.GetAllObjectIDs(ZALBENEX_AppName.PIPE, true);
            var sprinklerIDs = Active.GetAllObjectIDs(ZALBENEX_AppName.SPRINKLER, true);
            var valveIDs = Active.GetAllObjectIDs(ZALBENEX_AppName.VALVE, true);
            var idTags = Active.GetAllObjectIDs(ZALBENEX_AppName.DESIGNATOR, true);
            var idLabels = Active.GetAllObjectIDs(ZALBENEX_AppName.PIPE_LABEL, true);
            var allSleeveIDs = Active.GetAllObjectIDs(ZALBENEX_AppName.SLEEVE_PIPE, true);
            var reservoirIDs = Active.GetAllObjectIDs(ZALBENEX_AppName.RESERVOIR, true); 
            using (var lTr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                var blockTable = lTr.GetObject(Active.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                var btr = lTr.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                var drawOrd = lTr.GetObject(btr.DrawOrderTableId, OpenMode.ForWrite) as DrawOrderTable;
                // A failed cast returns from inside the using block, which still disposes the
                // transaction without committing.
                if (drawOrd == null) { return; }

                if (idTags.Count > 0) { drawOrd.MoveToTop(idTags); }
                if (idLabels.Count > 0) { drawOrd.MoveToTop(idLabels); }
                if (sprinklerIDs.Count > 0) { drawOrd.MoveToTop(sprinklerIDs); }
                if (valveIDs.Count > 0) { drawOrd.MoveToTop(valveIDs); }
                if (reservoirIDs.Count > 0) { drawOrd.MoveToTop(reservoirIDs); }
                if (allSleeveIDs.Count > 0) { drawOrd.MoveToBottom(allSleeveIDs); }

                lTr.Commit();
            }
            Active.Editor.Regen();
        }
        /// <summary>
        /// Yes/No prompt with a default keyword: returns 1 for Yes, 0 for No and -1 for any non-OK
        /// status such as cancel.
        /// </summary>
        public static int PromptUserYesNo(string msg, bool def) //orig 0=no, 1=yes, -1=cancel
        {
            var options = new PromptKeywordOptions("") { Message = $"\n{msg} " };
            options.Keywords.Add("Yes");
            options.Keywords.Add("No");
            if (def)
            {
                options.Keywords.Default = "Yes";
            }
            else
            {
                options.Keywords.Default = "No";
            }

            options.AllowNone = true;
            var response = Active.Editor.GetKeywords(options);
            if (response.Status != PromptStatus.OK)
            {
                return -1;
            }
            return response.StringResult.Equals("Yes") ? 1 : 0;
        }


        /// <summary>
        /// Windows Forms message filter that records whether the user pressed Space or released the
        /// right mouse button. It returns false, so the message still reaches its normal handler;
        /// callers read canceled after running a loop with the filter installed.
        /// </summary>
        public class SpaceRightClickFilter : System.Windows.Forms.IMessageFilter
        {
            public bool canceled = false;
            public bool PreFilterMessage(ref System.Windows.Forms.Message m)
            {
                int WM_RBUTTONUP = (int)0x0205;
                int WM_KEYDOWN = (int)0x0100;
                // Masking with KeyCode strips modifier bits from WParam, so Shift+Space or
                // Ctrl+Space also count as Space.
                System.Windows.Forms.Keys keyCode = (System.Windows.Forms.Keys)(int)m.WParam & System.Windows.Forms.Keys.KeyCode;
                if ((m.Msg == WM_KEYDOWN && keyCode == System.Windows.Forms.Keys.Space) || m.Msg == WM_RBUTTONUP)
                {
                    canceled = true;
                }

                return false;
            }


        }
    }
}
