/*
 * Static helpers for a BricsCAD drawing: they create and switch layers, turn bitmaps into WPF
 * images, store and resolve object handles in xdata, erase, select, measure and zoom to entities,
 * place text and leaders, reorder drawing, and prompt the user. Most helpers that touch the
 * database open their own locked transaction on the active document and commit it before
 * returning. The SetColor overload and the handle readers that take a Transaction run inside the
 * caller's transaction instead. Object links are kept as hexadecimal handle strings in xdata, and
 * GetObjectIDFromHandle turns them back into ids for ReadObjectIdUnderAppName, EraseByHandle,
 * GetEntityFromHandle and, through EraseByHandle, EraseSubEntity. The text inserters and
 * MleaderNote call MakeLayer first so the layer they assign is present.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Application = Bricscad.ApplicationServices.Application;
using Teigha.Colors;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
using ZALBENEX.AutoCAD_Extensions;


namespace ZALBENEX
{
    /// <summary>
    /// Holds only static helpers, apart from GetEntityFromHandle, which needs an instance, and the
    /// nested message filter.
    /// </summary>
    public class Utililty
    {
        /// <summary>
        /// Ensures a layer exists and is visible. A new layer gets ACI color and plot flag from the
        /// arguments; for an existing layer the color and plot arguments are ignored, and the layer
        /// is only thawed and turned on. Returns whether the name is valid, so callers can treat
        /// false as "no layer".
        /// </summary>
        public static bool MakeLayer(string layerName, short color = 7, bool print = true)
        {
            // An invalid name skips the database entirely and only writes a message; the method
            // still returns false below.
            if (Utililty.IsValidSymbolName(layerName))
            {
                using (LockedTransaction lockedTransaction = Active.Document.TransactionManager.StartLockedTransaction())
                {
                    // The table is opened for write up front because a new record may be added to
                    // it.
                    LayerTable layerTable = lockedTransaction.GetObject(Active.Database.LayerTableId, OpenMode.ForWrite) as LayerTable;
                    if (!layerTable.Has(layerName))
                    {
                        LayerTableRecord layerTableRecord = new LayerTableRecord()
                        {
                            Name = layerName,
                            Color = Color.FromColorIndex(ColorMethod.ByAci, color),
                            IsPlottable = print
                        };
                        layerTable.Add(layerTableRecord);
                        // The record must be added to the table and then registered with the
                        // transaction; otherwise it is not committed with the rest.
                        lockedTransaction.AddNewlyCreatedDBObject(layerTableRecord, true);
                    }
                    else
                    {
                        LayerTableRecord tableRecord = lockedTransaction.GetObject(layerTable[layerName], OpenMode.ForWrite) as LayerTableRecord;
                        if ((DisposableWrapper)tableRecord != (DisposableWrapper)null)
                        {
                            // Thawing and turning on are both needed: a frozen layer stays hidden
                            // even when IsOff is false.
                            if (tableRecord.IsFrozen)
                            {
                                tableRecord.IsFrozen = false;
                            }
                            tableRecord.IsOff = false;
                        }
                    }
                    lockedTransaction.Commit();
                }
            }
            else
            {
                Active.WriteMessage("\nInvalid Layername: " + layerName);
            }
            // The name is validated again rather than cached; the result matches the first check
            // for the same string.
            return Utililty.IsValidSymbolName(layerName);
        }

        /// <summary>
        /// Converts a System.Drawing bitmap to a WPF BitmapImage by encoding it as PNG into memory
        /// and decoding that stream. Any exception during encoding or decoding makes it return
        /// null.
        /// </summary>
        public static BitmapImage LoadImage(System.Drawing.Bitmap imageToLoad)
        {
            try
            {
                System.Drawing.Bitmap picture = imageToLoad;
                MemoryStream memoryStream = new MemoryStream();
                picture.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                // Save leaves the stream position at its end; rewinding to 0 lets BitmapImage read
                // the PNG from its first byte.
                memoryStream.Position = 0;
                bitmapImage.StreamSource = memoryStream;
                bitmapImage.EndInit();
                return bitmapImage;
            }
            catch (System.Exception ex)
            {
                return (BitmapImage)null;
            }
        }

        /// <summary>
        /// Same PNG round trip as LoadImage, but decodes to the given pixel size. Setting both
        /// DecodePixelHeight and DecodePixelWidth makes WPF scale to exactly that size, so a 32x16
        /// source asked for 24x24 is stretched rather than kept in proportion.
        /// </summary>
        public static BitmapImage GetButtonBitmap(System.Drawing.Bitmap imageToLoad, int height, int width)
        {
            try
            {
                System.Drawing.Bitmap picture = imageToLoad;
                MemoryStream memoryStream = new MemoryStream();
                picture.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                memoryStream.Position = 0;
                bitmapImage.StreamSource = memoryStream;
                // Decode sizes must be set between BeginInit and EndInit for them to take effect.
                bitmapImage.DecodePixelHeight = height;
                bitmapImage.DecodePixelWidth = width;
                bitmapImage.EndInit();
                return bitmapImage;
            }
            catch (System.Exception ex)
            {
                return (BitmapImage)null;
            }
        }

        /// <summary>
        /// Returns ObjectId.Null for every input; neither pt nor errorMessage is read.
        /// </summary>
        public static ObjectId ShowProblemMarker(Point3d pt, string errorMessage)
        {
            var id = ObjectId.Null;
            return id;
        }

        /// <summary>
        /// Like MakeLayer, ensures the layer exists and is thawed, then makes it the current layer.
        /// Unlike MakeLayer, an existing layer that is off is left off.
        /// </summary>
        public static bool SetLayer(string layerName, short color = 7, bool print = true)
        {
            if (Utililty.IsValidSymbolName(layerName))
            {
                ObjectId id = ObjectId.Null;
                using (LockedTransaction lockedTransaction = Active.Document.TransactionManager.StartLockedTransaction())
                {
                    // Opened for read first; UpgradeOpen below switches to write only when a new
                    // record has to be added.
                    LayerTable layerTable = (LayerTable)lockedTransaction.GetObject(Active.Database.LayerTableId, OpenMode.ForRead);
                    LayerTableRecord layerTableRecord;
                    if (!layerTable.Has(layerName))
                    {
                        layerTableRecord = new LayerTableRecord()
                        {
                            Name = layerName,
                            Color = Color.FromColorIndex(ColorMethod.ByAci, color),
                            IsPlottable = print
                        };
                        layerTable.UpgradeOpen();
                        // id ends up as the layer record's id on both branches, so Clayer receives
                        // the same record that is thawed below.
                        id = layerTable.Add(layerTableRecord);
                        lockedTransaction.AddNewlyCreatedDBObject((DBObject)layerTableRecord, true);
                    }
                    else
                        id = layerTable[layerName];
                    // The record is reopened through the table lookup by name so the freeze check
                    // covers both new and existing layers.
                    layerTableRecord = (LayerTableRecord)lockedTransaction.GetObject(layerTable[layerName], OpenMode.ForWrite);
                    if (layerTableRecord.IsFrozen)
                        layerTableRecord.IsFrozen = false;
                    try
                    {
                        // A failure to set the current layer goes to the application error
                        // handler, and the transaction is still committed so the layer creation
                        // and thaw persist.
                        Active.Database.Clayer = id;
                    }
                    catch (System.Exception ex)
                    {
                        ZALBENEX_Application.HandleError(ex);
                    }
                    lockedTransaction.Commit();
                }
            }
            else
                Active.WriteMessage("\nInvalid Layername: " + layerName);
            return Utililty.IsValidSymbolName(layerName);
        }

        /// <summary>
        /// Validates a name through SymbolUtilityServices.ValidateSymbolName, which throws on a bad
        /// name; the throw is turned into false. Passing false means a vertical bar is not
        /// accepted.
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
        /// Returns the layer name of the object in the caller's transaction, or an empty string
        /// when the id does not open as an Entity.
        /// </summary>
        public static string ObjectLayer(ObjectId id, Transaction tr)
        {
            Entity entity = tr.GetObject(id, OpenMode.ForRead) as Entity;
            if ((DisposableWrapper)entity == (DisposableWrapper)null)
                return "";
            return entity.Layer;
        }

        /// <summary>
        /// Looks up the entity's layer record by name in the layer table and reports its IsLocked
        /// flag. A non-entity id gives false.
        /// </summary>
        public static bool ObjectLayerIsLocked(ObjectId id, Transaction tr)
        {
            Entity entity = tr.GetObject(id, OpenMode.ForRead) as Entity;
            if ((DisposableWrapper)entity == (DisposableWrapper)null)
                return false;
            string Layer = entity.Layer;
            if (((LayerTableRecord)tr.GetObject((tr.GetObject((ObjectId)Active.Database.LayerTableId, OpenMode.ForRead) as LayerTable)[Layer], OpenMode.ForRead)).IsLocked)
                return true;
            return false;
        }

        /// <summary>
        /// Orders points as a nearest-neighbour chain: starting from lst[0], each step appends the
        /// remaining point closest to the last one added. The caller's list is emptied as points
        /// are moved, and it must hold at least one point, because lst[0] is read unconditionally.
        /// </summary>
        public static List<Point3d> SortByDistance(List<Point3d> lst)
        {
            List<Point3d> point3dList = new List<Point3d>();
            point3dList.Add(lst[0]);
            // Remove deletes the first matching point only, so a duplicate of the start point
            // stays in lst and is visited later at distance zero.
            lst.Remove(point3dList[0]);
            int num = 0;
            int index = 0;
            // lst.Count drops by one and num rises by one on every pass, so lst.Count + num stays
            // at the starting count minus one; with 5 input points the loop runs 4 times and
            // consumes every remaining point.
            while (index < lst.Count + num)
            {
                point3dList.Add(lst[Utililty.NearestPoint(point3dList[point3dList.Count - 1], lst)]);
                lst.Remove(point3dList[point3dList.Count - 1]);
                ++num;
                ++index;
            }
            return point3dList;
        }

        /// <summary>
        /// Linear scan for the index of the point in lookIn closest to srcPt. The first element
        /// seeds the best distance, and a strict less-than keeps the earlier index on ties. An
        /// empty list returns 0 from the default pair.
        /// </summary>
        private static int NearestPoint(Point3d srcPt, List<Point3d> lookIn)
        {
            KeyValuePair<double, int> keyValuePair = new KeyValuePair<double, int>();
            for (int index = 0; index < lookIn.Count; ++index)
            {
                double num = srcPt.DistanceTo(lookIn[index]);
                if (index == 0)
                    keyValuePair = new KeyValuePair<double, int>(num, index);
                else if (num < keyValuePair.Key)
                    keyValuePair = new KeyValuePair<double, int>(num, index);
            }
            return keyValuePair.Value;
        }

        /// <summary>
        /// Returns a new empty list for every input; blocks and pt are not read.
        /// </summary>
        public static List<BlockReference> SortBlocksFromPoint(List<BlockReference> blocks, Point3d pt)
        {
            return new List<BlockReference>();
        }

        /// <summary>
        /// True as soon as any link has its upstream or downstream node strictly closer than fuzz
        /// to the node's position. An empty list, or a fuzz of 0 or less, gives false.
        /// </summary>
        public static bool LinksHaveNode(List<Hydraulic.HydraulicLink> links, Hydraulic.SprinklerNode node, double fuzz)
        {
            foreach (Hydraulic.HydraulicLink link in links)
            {
                if (link.UpstreamNode.Position.DistanceTo(node.Position) < fuzz || link.DownstreamNode.Position.DistanceTo(node.Position) < fuzz)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a drawing group from the given ids under a key made of prefix and a number.
        /// Nothing is done when any id in the collection is ObjectId.Null.
        /// </summary>
        public static void CreateAnonymousGroup(ObjectIdCollection groupEntIDs, string prefix)
        {
            if (groupEntIDs.Contains(ObjectId.Null))
                return;
            using (Transaction transaction = Active.Document.TransactionManager.StartTransaction())
            {
                DBDictionary dbDictionary = (DBDictionary)transaction.GetObject(Active.Database.GroupDictionaryId, OpenMode.ForWrite, true);
                // Numbering starts at the dictionary's current entry count: with prefix "P" and 3
                // groups present the first try is "P3", and if "P3" is taken the loop moves on to
                // "P4", "P5" and so on.
                int num = dbDictionary.Count;
                string key = prefix + (object)num;
                // Only the first key is checked for validity; when it fails, no group is made but
                // the transaction still commits.
                if (Utililty.IsValidSymbolName(key))
                {
                    while (dbDictionary.Contains(key))
                    {
                        ++num;
                        key = prefix + (object)num;
                    }
                    // The key is passed as the Group constructor's text and also used as the
                    // dictionary key, and the group is selectable.
                    Group group = new Group(key, true);
                    dbDictionary.SetAt(key, (DBObject)group);
                    transaction.AddNewlyCreatedDBObject((DBObject)group, true);
                    // Entities are inserted only after the group is in the dictionary and
                    // registered with the transaction.
                    group.InsertAt(0, groupEntIDs);
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Sums the Area of each id opened as a lightweight Polyline, including erased ones because
        /// openErased is true. An empty collection gives 0; an id of any other type makes the cast
        /// throw.
        /// </summary>
        public static double TotalPolylineArea(ObjectIdCollection pLineIDs)
        {
            double num = 0.0;
            using (Transaction transaction = Active.TransactionManager.StartTransaction())
            {
                foreach (ObjectId pLineID in pLineIDs)
                    num += ((Polyline)transaction.GetObject(pLineID, OpenMode.ForRead, true)).Area;
                transaction.Commit();
            }
            return num;
        }

        /// <summary>
        /// Selection filter matching old-style POLYLINE or LWPOLYLINE entities on the given layer:
        /// -4 entries bracket the OR, code 0 is the entity type and code 8 the layer name. The
        /// top-level entries are ANDed, so the layer test applies to both types.
        /// </summary>
        public static SelectionFilter MakePolylineLayerFilter(string layerName)
        {
            return new SelectionFilter(new Teigha.DatabaseServices.TypedValue[5]
            {
         new Teigha.DatabaseServices.TypedValue(-4, (object) "<or"),
         new Teigha.DatabaseServices.TypedValue(0, (object) "POLYLINE"),
         new Teigha.DatabaseServices.TypedValue(0, (object) "LWPOLYLINE"),
         new Teigha.DatabaseServices.TypedValue(-4, (object) "or>"),
         new Teigha.DatabaseServices.TypedValue(8, (object) layerName)
            });
        }

        /// <summary>
        /// Asks for an angle from basePoint with the passed rotation offered as default. When the
        /// user gives an angle more than 0.01 away from that default, the entered angle minus 1.572
        /// is returned; otherwise rotation comes back unchanged. For example, rotation 0 and an
        /// entry of 2.0 return 0.428, while an entry of 0.005 returns 0.
        /// </summary>
        public static double PromptUserRotation(Point3d basePoint, double rotation = 0.0)
        {
            PromptAngleOptions options = new PromptAngleOptions("\nRotation:")
            {
                BasePoint = basePoint,
                UseBasePoint = true,
                AllowNone = false,
                DefaultValue = rotation
            };
            PromptDoubleResult angle = Active.Editor.GetAngle(options);
            if (angle.Status == PromptStatus.OK && Math.Abs(rotation - angle.Value) > 0.01)
                rotation = angle.Value - 1.572;
            return rotation;
        }

        public static void SetColor(ObjectId id, int colorIndex)
        {
            // Index 0 to 256 is the accepted ACI range; anything outside it, or a null id, returns
            // without opening a transaction.
            if (colorIndex < 0 || colorIndex > 256 || id == ObjectId.Null)
                return;
            using (LockedTransaction lockedTransaction = Active.Document.TransactionManager.StartLockedTransaction())
            {
                try
                {
                    // Erased objects are opened but then skipped by the IsErased check, and
                    // non-entities fail the cast and are skipped.
                    Entity entity = lockedTransaction.GetObject(id, OpenMode.ForWrite, true) as Entity;
                    if ((DisposableWrapper)entity != (DisposableWrapper)null && !entity.IsErased)
                        entity.ColorIndex = colorIndex;
                }
                catch (System.Exception ex)
                {
                }
                finally
                {
                    // Commit sits in finally so the transaction ends committed even when opening
                    // or coloring threw and the exception was swallowed.
                    lockedTransaction.Commit();
                }
            }
        }

        /// <summary>
        /// Same color rule as the overload above, but runs in the caller's transaction and leaves
        /// committing to the caller.
        /// </summary>
        public static void SetColor(ObjectId id, int colorIndex, Transaction tr)
        {
            if (colorIndex < 0 || colorIndex > 256 || id == ObjectId.Null)
                return;
            try
            {
                Entity entity = tr.GetObject(id, OpenMode.ForWrite, true) as Entity;
                if ((DisposableWrapper)entity != (DisposableWrapper)null && !entity.IsErased)
                    entity.ColorIndex = colorIndex;
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns the handle of the object, or a default Handle for a null id without opening
        /// anything.
        /// </summary>
        public static Handle GetHandle(ObjectId id)
        {
            Handle handle = new Handle();
            
            if (id != ObjectId.Null)
            {
                using (LockedTransaction lockedTransaction = Active.Document.TransactionManager.StartLockedTransaction())
                {
                    handle = lockedTransaction.GetObject(id, OpenMode.ForRead).Handle;
                    lockedTransaction.Commit();
                }
            }
            return handle;
        }

        /// <summary>
        /// Reads a handle string stored under appName in the entity's xdata and resolves it to an
        /// id; an unreadable or stale handle gives ObjectId.Null through GetObjectIDFromHandle.
        /// </summary>
        public static ObjectId ReadObjectIdUnderAppName(ObjectId id, string appName, Transaction tr)
        {
            return Utililty.GetObjectIDFromHandle(AutodeskUtility.XData.ReadString(id, appName, tr));
        }

        public static ObjectId GetObjectIDFromHandle(string handle)
        {
            // Strings shorter than 3 characters are treated as no handle.
            if (handle.Length < 3)
                return ObjectId.Null;
            Handle handle1;
            try
            {
                // The string is parsed as base 16: "1A3F" gives 6719. A string that is not
                // hexadecimal throws here and yields ObjectId.Null.
                long hex = Convert.ToInt64(handle, 16);
                handle1 = new Handle(hex);
            }
            catch
            {
                return ObjectId.Null;
            }
            ObjectId objectId;
            try
            {
                // false asks the database not to create an id for an unknown handle; a lookup that
                // throws, or an id that is erased or effectively erased, all map to ObjectId.Null.
                objectId = Active.Database.GetObjectId(false, handle1, 0);
                if (objectId.IsEffectivelyErased || objectId.IsErased)
                    return ObjectId.Null;
            }
            catch
            {
                return ObjectId.Null;
            }
            return objectId;
        }

        /// <summary>
        /// Links an entity to a valve by writing two xdata sets: one whose app name carries the
        /// valve handle with a fixed integer 42, and one under VALVEID_HANDLE holding the handle as
        /// a string.
        /// </summary>
        public static void WriteValveIDXdata(ObjectId id, string valveHandle)
        {
            // Old valve xdata is cleared before the length check, so a handle of 2 characters or
            // fewer removes any existing link and writes nothing.
            Utililty.ClearValveIDXdata(id);
            if (valveHandle.Length <= 2)
                return;
            ResultBuffer from1 = new ResultBuffer(new Teigha.DatabaseServices.TypedValue[2]
            {
        new Teigha.DatabaseServices.TypedValue(AutodeskUtility.XData.CODE_APPNAME, (object) ("ZALBENEX-V-" + valveHandle)),
        new Teigha.DatabaseServices.TypedValue(AutodeskUtility.XData.CODE_INT, (object) 42)
            });
            ResultBuffer from2 = new ResultBuffer(new Teigha.DatabaseServices.TypedValue[2]
            {
        new Teigha.DatabaseServices.TypedValue(AutodeskUtility.XData.CODE_APPNAME, (object) AutodeskUtility.ZALBENEX_AppName.VALVEID_HANDLE),
        new Teigha.DatabaseServices.TypedValue(AutodeskUtility.XData.CODE_STRING, (object) valveHandle)
            });
            AutodeskUtility.XData.WriteXData(id, (AutodeskUtility.TypedValueList)from1);
            AutodeskUtility.XData.WriteXData(id, (AutodeskUtility.TypedValueList)from2);
        }

        /// <summary>
        /// Removes both sets written by WriteValveIDXdata: every app name containing "ZALBENEX-V-"
        /// and the VALVEID_HANDLE entry.
        /// </summary>
        public static void ClearValveIDXdata(ObjectId id)
        {
            AutodeskUtility.XData.DeleteXDataContaining(id, "ZALBENEX-V-");
            AutodeskUtility.XData.DeleteXData(id, AutodeskUtility.ZALBENEX_AppName.VALVEID_HANDLE);
        }

        /// <summary>
        /// Builds the same four values WriteValveIDXdata writes as one list, without writing them
        /// and without checking the handle's length.
        /// </summary>
        public static AutodeskUtility.TypedValueList GetCombinedValveIDxData(string valveHandle)
        {
            return new AutodeskUtility.TypedValueList(new Teigha.DatabaseServices.TypedValue[4]
            {
        new Teigha.DatabaseServices.TypedValue(AutodeskUtility.XData.CODE_APPNAME, (object) ("ZALBENEX-V-" + valveHandle)),
        new Teigha.DatabaseServices.TypedValue(AutodeskUtility.XData.CODE_INT, (object) 42),
        new Teigha.DatabaseServices.TypedValue(AutodeskUtility.XData.CODE_APPNAME, (object) AutodeskUtility.ZALBENEX_AppName.VALVEID_HANDLE),
        new Teigha.DatabaseServices.TypedValue(AutodeskUtility.XData.CODE_STRING, (object) valveHandle)
            });
        }

        /// <summary>
        /// Resolves the handle and erases the object when it opens as an Entity; a null-resolving
        /// handle returns early, and a non-entity is left untouched.
        /// </summary>
        public static void EraseByHandle(string handle)
        {
            ObjectId id = Utililty.GetObjectIDFromHandle(handle);
            if (id == ObjectId.Null)
                return;
            using (LockedTransaction lockedTransaction = Active.Document.TransactionManager.StartLockedTransaction())
            {
                (lockedTransaction.GetObject(id, OpenMode.ForWrite, true) as Entity)?.Erase(true);
                lockedTransaction.Commit();
            }
        }

        /// <summary>
        /// Erases only when the entity carries xdata under appName; the &amp;&amp; stops before
        /// Erase otherwise. Returns Erase's result, or false when the app name is absent.
        /// </summary>
        public static bool EraseIfEntityAppname(ObjectId id, string appName)
        {
            return AutodeskUtility.XData.HasAppName(id, appName) && Utililty.Erase(id);
        }

        /// <summary>
        /// Erases the entity whose handle the parent stores under subEntityAppName, then removes
        /// that xdata from the parent so the link does not remain.
        /// </summary>
        public static void EraseSubEntity(ObjectId id, string subEntityAppName)
        {
            if (id == ObjectId.Null)
                return;
            string handle = AutodeskUtility.XData.ReadString(id, subEntityAppName);
            // Handles shorter than 3 characters are ignored, as in GetObjectIDFromHandle.
            if (handle.Length < 3)
                return;
            Utililty.EraseByHandle(handle);
            AutodeskUtility.XData.DeleteXData(id, subEntityAppName);
        }

        /// <summary>
        /// Tests whether a point lies in a polygon by placing a temporary DBPoint there, running a
        /// window-polygon selection and checking whether the point's id was selected.
        /// </summary>
        public static bool IsPointInsideWindowSelection(Point3d pt, Point3dCollection vertices)
        {
            ObjectId dbPntId = ObjectId.Null;
            using (LockedTransaction lockedTransaction = Active.Document.TransactionManager.StartLockedTransaction())
            {
                BlockTable blockTable = (BlockTable)lockedTransaction.GetObject(Active.Database.BlockTableId, OpenMode.ForRead);
                BlockTableRecord blockTableRecord = (BlockTableRecord)lockedTransaction.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite);
                DBPoint dbPoint = new DBPoint(pt);
                dbPntId = blockTableRecord.AppendEntity((Entity)dbPoint);
                lockedTransaction.AddNewlyCreatedDBObject((DBObject)dbPoint, true);
                // The point is committed in its own transaction first so it is in the drawing when
                // the editor runs the selection.
                lockedTransaction.Commit();
            }
            using (Transaction transaction = Active.Database.TransactionManager.StartTransaction())
            {
                DBPoint dbPoint = (DBPoint)transaction.GetObject(dbPntId, OpenMode.ForWrite);
                Bricscad.EditorInput.SelectionSet selectionSet = Active.Editor.SelectWindowPolygon(vertices).Value;
                // Value is null when the selection finds nothing, which counts as outside.
                if (selectionSet != null)
                {
                    if (((IEnumerable<ObjectId>)selectionSet.GetObjectIds()).Any<ObjectId>((Func<ObjectId, bool>)(id => id == dbPntId)))
                    {
                        // The temporary point is erased on both paths before returning, so the
                        // drawing gains no lasting entity.
                        dbPoint.Erase();
                        transaction.Commit();
                        return true;
                    }
                }
                dbPoint.Erase();
                transaction.Commit();
                return false;
            }
        }

        /// <summary>
        /// Turns a layer off when layerOff is true, and on otherwise; turning it on also thaws it
        /// so it actually shows. A missing layer changes nothing, but the regen still runs.
        /// </summary>
        public static void LayerOnOff(string layername, bool layerOff)
        {
            using (LockedTransaction lockedTransaction = Active.Document.TransactionManager.StartLockedTransaction())
            {
                LayerTable layerTable = lockedTransaction.GetObject(Active.Database.LayerTableId, OpenMode.ForRead) as LayerTable;
                if (layerTable.Has(layername))
                {
                    LayerTableRecord layerTableRecord = lockedTransaction.GetObject(layerTable[layername], OpenMode.ForWrite, false) as LayerTableRecord;
                    if ((DisposableWrapper)layerTableRecord != (DisposableWrapper)null)
                    {
                        layerTableRecord.IsOff = layerOff;
                        if (!layerOff)
                            layerTableRecord.IsFrozen = false;
                    }
                }
                lockedTransaction.Commit();
            }
            // Regen after the commit so the display reflects the changed layer state.
            Active.Editor.Regen();
        }

        public static void FreezeThawLayer(string layername, bool frozen)
        {
            // The current layer cannot be frozen, so that request is refused with a message before
            // any transaction starts.
            if (frozen && layername.Equals(Active.GetCurrentLayer()))
            {
                Active.WriteMessage($"\n Can't freeze current layer ({layername})");
            }
            else
            {
                using (LockedTransaction lockedTransaction = Active.Document.TransactionManager.StartLockedTransaction())
                {
                    LayerTable layerTable = lockedTransaction.GetObject(Active.Database.LayerTableId, OpenMode.ForRead) as LayerTable;
                    if (layerTable.Has(layername))
                    {
                        LayerTableRecord layerTableRecord = lockedTransaction.GetObject(layerTable[layername], OpenMode.ForWrite, false) as LayerTableRecord;
                        if ((DisposableWrapper)layerTableRecord != (DisposableWrapper)null)
                        {
                            layerTableRecord.IsFrozen = frozen;
                            // Thawing also turns the layer on, matching LayerOnOff where turning
                            // on also thaws.
                            if (!frozen)
                                layerTableRecord.IsOff = false;
                        }
                    }
                    lockedTransaction.Commit();
                }
                Active.Editor.Regen();
            }
        }

        /// <summary>
        /// Reports the frozen flag of a layer. With no active document, or no layer of that name,
        /// it returns false.
        /// </summary>
        public static bool IsLayerFrozen(string layerName)
        {
            bool flag1 = false;
            if ((DisposableWrapper)Active.Document == (DisposableWrapper)null)
                return false;
            using (LockedTransaction lockedTransaction = Active.Document.TransactionManager.StartLockedTransaction())
            {
                LayerTable layerTable = lockedTransaction.GetObject(Active.Database.LayerTableId, OpenMode.ForRead) as LayerTable;
                if (layerTable.Has(layerName) && lockedTransaction.GetObject(layerTable[layerName], OpenMode.ForRead, true) is LayerTableRecord layerTableRecord)
                    flag1 = layerTableRecord.IsFrozen;
                lockedTransaction.Commit();
            }
            return flag1;
        }

        /// <summary>
        /// Erases any database object, including one already marked erased since openErased is
        /// true. Returns true when the object opened, false for a null id or an object that did not
        /// open.
        /// </summary>
        public static bool Erase(ObjectId id)
        {
            if (id == ObjectId.Null)
                return false;
            using (LockedTransaction lockedTransaction = Active.Document.TransactionManager.StartLockedTransaction())
            {
                DBObject dbObject = lockedTransaction.GetObject(id, OpenMode.ForWrite, true);
                if ((DisposableWrapper)dbObject != (DisposableWrapper)null)
                {
                    dbObject.Erase();
                    lockedTransaction.Commit();
                    return true;
                }
                lockedTransaction.Commit();
                return false;
            }
        }

        /// <summary>
        /// Returns a new empty collection for every input; vertices, filter and isCrossing are not
        /// read.
        /// </summary>
        public static ObjectIdCollection PolygonSelection(Point3dCollection vertices, Teigha.DatabaseServices.Filters.Filter filter = null, bool isCrossing = false)
        {
            ObjectIdCollection objects = new ObjectIdCollection();
            return objects;
        }

        /// <summary>
        /// Resolves a handle to the Entity it names. Returns null for a handle under 3 characters,
        /// one that does not resolve, an object that is not an Entity, or an erased entity.
        /// </summary>
        public Entity GetEntityFromHandle(string handle)
        {
            if (handle.Length < 3)
                return (Entity)null;
            ObjectId toGetEntity = Utililty.GetObjectIDFromHandle(handle);
            if (toGetEntity == ObjectId.Null)
                return (Entity)null;
            Entity entity = (Entity)null;
            using (Transaction transaction = Active.Database.TransactionManager.StartTransaction())
            {
                entity = transaction.GetObject(toGetEntity, OpenMode.ForRead, true) as Entity;
                if ((DisposableWrapper)entity != (DisposableWrapper)null && entity.IsErased)
                    entity = (Entity)null;
                transaction.Commit();
            }
            return entity;
        }

        /// <summary>
        /// Returns the block reference's Name, or an empty string when the id is not a
        /// BlockReference.
        /// </summary>
        public static string GetBlockName(ObjectId id)
        {
            string str = "";
            using (LockedTransaction lockedTransaction = Active.Document.TransactionManager.StartLockedTransaction())
            {
                BlockReference blockReference = lockedTransaction.GetObject(id, OpenMode.ForRead, true) as BlockReference;
                if ((DisposableWrapper)blockReference != (DisposableWrapper)null)
                    str = blockReference.Name;
                lockedTransaction.Commit();
            }
            return str;
        }

        /// <summary>
        /// Throws a plain exception on every call.
        /// </summary>
        public static void TestError()
        {
            throw new System.Exception("Test Error");
        }

        /// <summary>
        /// Merges two polylines by pooling the segments of both and joining them into chains. Only
        /// when the segments form exactly one chain is a new polyline added to the current space
        /// with the source's layer and constant width, and the join polyline erased. The source
        /// polyline is left as it is. Returns the new id, or ObjectId.Null when either id is not a
        /// Polyline or the segments form two or more chains.
        /// </summary>
        public static ObjectId JoinPolylines(ObjectId sourceID, ObjectId joinID)
        {
            ObjectId objectId = ObjectId.Null;
            using (LockedTransaction lockedTransaction = Active.Document.TransactionManager.StartLockedTransaction())
            {
                Polyline polyline1 = lockedTransaction.GetObject(sourceID, OpenMode.ForWrite) as Polyline;
                Polyline polyline2 = lockedTransaction.GetObject(joinID, OpenMode.ForWrite) as Polyline;
                if ((DisposableWrapper)polyline1 != (DisposableWrapper)null && (DisposableWrapper)polyline2 != (DisposableWrapper)null)
                {
                    BlockTableRecord blockTableRecord = (BlockTableRecord)lockedTransaction.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite);
                    global::GeometryExtensions.PolylineSegmentCollection source = new global::GeometryExtensions.PolylineSegmentCollection();
                    global::GeometryExtensions.PolylineSegmentCollection polylineSegmentCollection1 = new global::GeometryExtensions.PolylineSegmentCollection(polyline1);
                    source.AddRange((IEnumerable<global::GeometryExtensions.IPolylineSegment>)polylineSegmentCollection1);
                    global::GeometryExtensions.PolylineSegmentCollection polylineSegmentCollection2 = new global::GeometryExtensions.PolylineSegmentCollection(polyline2);
                    source.AddRange((IEnumerable<global::GeometryExtensions.IPolylineSegment>)polylineSegmentCollection2);
                    List<global::GeometryExtensions.PolylineSegmentCollection> polylineSegmentCollectionList = source.Join();
                    // Two chains means the polylines do not share an end point, so nothing is
                    // created and the transaction commits unchanged.
                    if (polylineSegmentCollectionList.Count == 1)
                    {
                        Polyline from = polylineSegmentCollectionList[0].ToPolyline();
                        from.Layer = polyline1.Layer;
                        from.ConstantWidth = polyline1.ConstantWidth;
                        objectId = blockTableRecord.AppendEntity((Entity)from);
                        lockedTransaction.AddNewlyCreatedDBObject((DBObject)from, true);
                        polyline2.Erase(true);
                    }
                }
                lockedTransaction.Commit();
            }
            return objectId;
        }

        /// <summary>
        /// Opens the object, including an erased one, and returns the result of Clone on it rather
        /// than the opened object. A null id returns null without a transaction.
        /// </summary>
        public static DBObject ReadDbObject(ObjectId id)
        {
            if (id == ObjectId.Null)
                return (DBObject)null;
            DBObject dbObject = (DBObject)null;
            using (LockedTransaction lockedTransaction = Active.Document.TransactionManager.StartLockedTransaction())
            {
                dbObject = (DBObject)lockedTransaction.GetObject(id, OpenMode.ForRead, true).Clone();
                lockedTransaction.Commit();
            }
            return dbObject;
        }

        /// <summary>
        /// Sets the view so the entity's extents fill it, multiplied by scale. An erased or
        /// non-entity id leaves the view unchanged.
        /// </summary>
        public static void ZoomToAndHighlight(ObjectId id, double scale)
        {
            using (LockedTransaction lockedTransaction = Active.Document.TransactionManager.StartLockedTransaction())
            {
                Entity entity = lockedTransaction.GetObject(id, OpenMode.ForRead, false) as Entity;
                if ((DisposableWrapper)entity != (DisposableWrapper)null)
                {
                    using (ViewTableRecord viewTableRecord = Active.Editor.GetCurrentView())
                    {
                        Extents3d extents3d = entity.GeometricExtents;
                        // This matrix maps display coordinates to world (plane to world, shift to
                        // target, undo twist); its inverse below takes the world extents into the
                        // view's own plane, where width and height are measured.
                        Matrix3d inverse1 = Matrix3d.Rotation(-viewTableRecord.ViewTwist, viewTableRecord.ViewDirection, viewTableRecord.Target) * Matrix3d.Displacement(viewTableRecord.Target - Point3d.Origin) * Matrix3d.PlaneToWorld(viewTableRecord.ViewDirection);
                        Matrix3d inverse2 = inverse1.Inverse();
                        extents3d.TransformBy(inverse2);
                        double num1 = extents3d.MaxPoint.X - extents3d.MinPoint.X;
                        double num2 = extents3d.MaxPoint.Y - extents3d.MinPoint.Y;
                        Point2d center = new Point2d((extents3d.MaxPoint.X + extents3d.MinPoint.X) / 2.0, (extents3d.MaxPoint.Y + extents3d.MinPoint.Y) / 2.0);
                        using (ViewTableRecord newView = new ViewTableRecord())
                        {
                            // With extents 10 wide and 4 high and scale 1.5, the new view is 15 by
                            // 6 centered on the box's midpoint.
                            newView.Width = scale * num1;
                            newView.Height = scale * num2;
                            newView.CenterPoint = center;
                            Active.Editor.SetCurrentView(newView);
                        }
                    }
                }
                lockedTransaction.Commit();
            }
        }

        /// <summary>
        /// Places a multileader note whose arrow starts at pt and whose landing ends 7 units along
        /// X and 7 along Y from it, on a non-plotting layer named from the irrigation prefix plus
        /// "Note" with ACI 31.
        /// </summary>
        public static void MleaderNote(Point3d pt, string msg)
        {
            Vector3d vector3d1 = new Vector3d(1.0, 1.0, 0.0);
            Point3d vertex = pt + vector3d1 * 7.0;
            string str = ZALBENEX_Settings.IrrigationLayerPrefix + "Note";
            Utililty.MakeLayer(str, (short)31, false);
            MLeader mleader = new MLeader();
            mleader.ContentType = ContentType.MTextContent;
            mleader.Layer = str;
            int index1 = mleader.AddLeader();
            int index2 = mleader.AddLeaderLine(index1);
            mleader.AddFirstVertex(index2, pt);
            mleader.SetLastVertex(index2, vertex);
            // The leader's TextHeight is twice the lateral label height, while the attached MText
            // is given a height of 2.0.
            mleader.TextHeight = 2.0 * ZALBENEX_Settings.LatLabelHeight;
            MText mtext = new MText();
            mtext.Contents = msg;
            mtext.TextHeight = 2.0;
            mleader.MText = mtext;
            Vector3d vector3d2 = (Point3d)Bricscad.ApplicationServices.Application.GetSystemVariable("UCSXDIR") - Point3d.Origin;
            ((Vector3d)Vector3d.XAxis).GetAngleTo(vector3d2, Vector3d.ZAxis);
            using (LockedTransaction lockedTransaction = Active.Document.TransactionManager.StartLockedTransaction())
            {
                ((BlockTableRecord)lockedTransaction.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite)).AppendEntity((Entity)mleader);
                lockedTransaction.AddNewlyCreatedDBObject((DBObject)mleader, true);
                lockedTransaction.Commit();
            }
        }

        /// <summary>
        /// Creates single-line text in the current space. The layer is made or turned on first, and
        /// an invalid layer name returns ObjectId.Null with nothing drawn.
        /// </summary>
        public static ObjectId InsertDbText(string text, Point3d ins, double height, string layer, ObjectId styleID, Teigha.DatabaseServices.TextHorizontalMode thm = TextHorizontalMode.TextLeft, Teigha.DatabaseServices.TextVerticalMode tvm = TextVerticalMode.TextVerticalMid)
        {
            if (!Utililty.MakeLayer(layer, (short)7, true))
                return ObjectId.Null;
            ObjectId objectId = ObjectId.Null;
            using (LockedTransaction lockedTransaction = Active.Document.TransactionManager.StartLockedTransaction())
            {
                BlockTable blockTable = (BlockTable)lockedTransaction.GetObject(Active.Database.BlockTableId, OpenMode.ForRead);
                BlockTableRecord blockTableRecord = (BlockTableRecord)lockedTransaction.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite);
                DBText dbText = new DBText();
                ((Entity)dbText).SetDatabaseDefaults();
                dbText.Position = ins;
                dbText.TextString = text;
                dbText.Height = height;
                ((Entity)dbText).Layer = layer;
                dbText.TextStyleId = styleID;
                dbText.HorizontalMode = thm;
                dbText.VerticalMode = tvm;
                // AlignmentPoint is set to the same point as Position so the text anchors at ins
                // for any horizontal or vertical mode, not only left and baseline.
                dbText.AlignmentPoint = ins;
                objectId = blockTableRecord.AppendEntity((Entity)dbText);
                lockedTransaction.AddNewlyCreatedDBObject((DBObject)dbText, true);
                lockedTransaction.Commit();
            }
            return objectId;
        }

        /// <summary>
        /// Creates multiline text at ins in the current space, using the same layer check and early
        /// return as InsertDbText.
        /// </summary>
        public static ObjectId InsertMText(string text, Point3d ins, double height, string layer, ObjectId styleID)
        {
            if (!Utililty.MakeLayer(layer, (short)7, true))
                return ObjectId.Null;
            ObjectId objectId = ObjectId.Null;
            using (LockedTransaction lockedTransaction = Active.Document.TransactionManager.StartLockedTransaction())
            {
                BlockTable blockTable = (BlockTable)lockedTransaction.GetObject(Active.Database.BlockTableId, OpenMode.ForRead);
                BlockTableRecord blockTableRecord = (BlockTableRecord)lockedTransaction.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite);
                MText mtext = new MText();
                ((Entity)mtext).SetDatabaseDefaults();
                mtext.Location = ins;
                mtext.Contents = text;
                mtext.Height = height;
                ((Entity)mtext).Layer = layer;
                mtext.TextStyleId = styleID;
                objectId = blockTableRecord.AppendEntity((Entity)mtext);
                lockedTransaction.AddNewlyCreatedDBObject((DBObject)mtext, true);
                lockedTransaction.Commit();
            }
            return objectId;
        }

        /// <summary>
        /// Returns the combined bounding box of the ids whose class derives from Entity; other ids
        /// are skipped before opening. If none of the ids is an entity, Aggregate has nothing to
        /// fold and throws InvalidOperationException.
        /// </summary>
        public static Extents3d ExtentsFromIDs(IEnumerable<ObjectId> ids)
        {
            Extents3d extent3d = new Extents3d();
            using (LockedTransaction lTr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                extent3d = ids.Where<ObjectId>((Func<ObjectId, bool>)(id => id.ObjectClass.IsDerivedFrom(RXObject.GetClass(typeof(Entity))))).Select<ObjectId, Extents3d>((Func<ObjectId, Extents3d>)(id => ((Entity)lTr.GetObject(id, OpenMode.ForRead)).GeometricExtents)).Aggregate<Extents3d>((Func<Extents3d, Extents3d, Extents3d>)((e1, e2) =>
                {
                    // AddExtents grows e1 to enclose e2, and the grown box is passed on as the
                    // running total.
                    e1.AddExtents(e2);
                    return e1;
                }));
                lTr.Commit();
            }
            return extent3d;
        }

        /// <summary>
        /// Reorders model-space objects by their app name. Each MoveToTop places its set above all
        /// earlier ones, so from the top down the order ends as reservoirs, valves, sprinklers,
        /// pipe labels, designators, then everything else, with sleeve pipes moved below all of it.
        /// </summary>
        public static void FixDrawOrder()
        {
            // The id sets are collected before the transaction opens.
            ObjectIdCollection allObjectIds1 = Active.GetAllObjectIDs(AutodeskUtility.ZALBENEX_AppName.PIPE, true);
            ObjectIdCollection allObjectIds2 = Active.GetAllObjectIDs(AutodeskUtility.ZALBENEX_AppName.SPRINKLER, true);
            ObjectIdCollection allObjectIds3 = Active.GetAllObjectIDs(AutodeskUtility.ZALBENEX_AppName.VALVE, true);
            ObjectIdCollection allObjectIds4 = Active.GetAllObjectIDs(AutodeskUtility.ZALBENEX_AppName.DESIGNATOR, true);
            ObjectIdCollection allObjectIds5 = Active.GetAllObjectIDs(AutodeskUtility.ZALBENEX_AppName.PIPE_LABEL, true);
            ObjectIdCollection allObjectIds6 = Active.GetAllObjectIDs(AutodeskUtility.ZALBENEX_AppName.SLEEVE_PIPE, true);
            ObjectIdCollection allObjectIds7 = Active.GetAllObjectIDs(AutodeskUtility.ZALBENEX_AppName.RESERVOIR, true);
            using (LockedTransaction lockedTransaction = Active.Document.TransactionManager.StartLockedTransaction())
            {
                BlockTable blockTable = lockedTransaction.GetObject(Active.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord tableRecord = lockedTransaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                DrawOrderTable drawOrderTable = lockedTransaction.GetObject(tableRecord.DrawOrderTableId, OpenMode.ForWrite) as DrawOrderTable;
                // Without a draw-order table the method returns before committing or regenerating.
                if ((DisposableWrapper)drawOrderTable == (DisposableWrapper)null)
                    return;
                if (allObjectIds4.Count > 0)
                    drawOrderTable.MoveToTop(allObjectIds4);
                if (allObjectIds5.Count > 0)
                    drawOrderTable.MoveToTop(allObjectIds5);
                if (allObjectIds2.Count > 0)
                    drawOrderTable.MoveToTop(allObjectIds2);
                if (allObjectIds3.Count > 0)
                    drawOrderTable.MoveToTop(allObjectIds3);
                if (allObjectIds7.Count > 0)
                    drawOrderTable.MoveToTop(allObjectIds7);
                if (allObjectIds6.Count > 0)
                    drawOrderTable.MoveToBottom(allObjectIds6);
                lockedTransaction.Commit();
            }
            Active.Editor.Regen();
        }

        /// <summary>
        /// Asks a Yes/No question with the given default. Returns 1 for Yes, 0 for No, and -1 when
        /// the prompt status is not OK, such as after cancel.
        /// </summary>
        public static int PromptUserYesNo(string msg, bool def)
        {
            PromptKeywordOptions options = new PromptKeywordOptions("");
            options.Message = string.Format("\n{0} ", (object)msg);
            options.Keywords.Add("Yes");
            options.Keywords.Add("No");
            if (def)
                options.Keywords.Default = "Yes";
            else
                options.Keywords.Default = "No";
            options.AllowNone = true;
            PromptResult keywords = Active.Editor.GetKeywords(options);
            if (keywords.Status != PromptStatus.OK)
                return -1;
            if (keywords.StringResult.Equals("Yes"))
                return 1;
            return 0;
        }

        /// <summary>
        /// Message filter that records when the user presses Space or releases the right mouse
        /// button. It always returns false, so those messages are still delivered to the
        /// application.
        /// </summary>
        public class SpaceRightClickFilter : System.Windows.Forms.IMessageFilter
        {
            /// <summary>
            /// Set to true by the filter and never reset here; the caller reads it and must reset
            /// it before reuse.
            /// </summary>
            public bool canceled = false;

            public bool PreFilterMessage(ref System.Windows.Forms.Message m)
            {
                int WM_RBUTTONUP = 0x205;
                int WM_KEYDOWN = 0x100;
                // The mask drops modifier bits from WParam, so Shift+Space or Ctrl+Space also
                // count as Space.
                System.Windows.Forms.Keys keyCode = (System.Windows.Forms.Keys)(int)m.WParam & System.Windows.Forms.Keys.KeyCode;

                if ((m.Msg == WM_KEYDOWN && keyCode == System.Windows.Forms.Keys.Space) || m.Msg == WM_RBUTTONUP)
                    this.canceled = true;

                return false;
            }
        }
    }

    
}
