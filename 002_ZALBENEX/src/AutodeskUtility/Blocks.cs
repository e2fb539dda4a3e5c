using System;
using System.Collections.Generic;
using System.IO;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using ZALBENEX.AutoCAD_Extensions;

namespace ZALBENEX.AutodeskUtility
{
    /// <summary>
    /// Block definitions and block references in the active drawing. Missing definitions are
    /// loaded from the template drawings in the data folder.
    /// </summary>
    public static class Blocks
    {
        /// <summary> Returns the block definition of the given name, loading it from the template
        /// drawing (then the custom drawing) when the active drawing lacks it; ObjectId.Null when
        /// neither has it. </summary>
        public static ObjectId AddBlockDef(string blockName)
        {
            if (Active.Document == null || string.IsNullOrEmpty(blockName))
                return ObjectId.Null;

            ObjectId blockDefId = GetBlockDefId(blockName);
            if (blockDefId != ObjectId.Null)
                return blockDefId;

            foreach (string sourceFile in new[] { ZALBENEX_Application.TemplateDWTPath, ZALBENEX_Application.CustomDWGPath })
            {
                if (CloneBlockDefFrom(sourceFile, blockName))
                {
                    blockDefId = GetBlockDefId(blockName);
                    if (blockDefId != ObjectId.Null)
                        return blockDefId;
                }
            }
            return ObjectId.Null;
        }

        /// <summary> The block definition of the given name in the active drawing, or
        /// ObjectId.Null. </summary>
        private static ObjectId GetBlockDefId(string blockName)
        {
            ObjectId blockDefId = ObjectId.Null;
            using (LockedTransaction trans = Active.Document.TransactionManager.StartLockedTransaction())
            {
                BlockTable blockTable = (BlockTable)trans.GetObject(Active.Database.BlockTableId, OpenMode.ForRead);
                if (blockTable.Has(blockName))
                    blockDefId = blockTable[blockName];
                trans.Commit();
            }
            return blockDefId;
        }

        /// <summary> Copies the named block definition from a drawing file into the active drawing.
        /// Returns false when the file cannot be read or holds no such block. </summary>
        private static bool CloneBlockDefFrom(string sourceFile, string blockName)
        {
            if (string.IsNullOrEmpty(sourceFile))
                return false;

            try
            {
                using (Database sourceDb = new Database(false, true))
                {
                    sourceDb.ReadDwgFile(sourceFile, FileShare.Read, true, "");

                    ObjectId sourceBlockId = SideDatabase.GetBlockDefId(sourceDb, blockName);
                    if (sourceBlockId == ObjectId.Null)
                        return false;
                    ObjectIdCollection ids = new ObjectIdCollection();
                    ids.Add(sourceBlockId);

                    // Cloning writes to the active drawing, so it runs under the document lock.
                    using (LockedTransaction trans = Active.Document.TransactionManager.StartLockedTransaction())
                    {
                        IdMapping mapping = new IdMapping();
                        sourceDb.WblockCloneObjects(ids, Active.Database.BlockTableId, mapping, DuplicateRecordCloning.Ignore, false);
                        trans.Commit();
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                // A missing or unreadable template only means the block is not available.
                ZALBENEX_Application.CaptureErrorQuietly(ex);
                return false;
            }
        }

        /// <summary> Inserts a block reference with its attributes into the current space, in its own
        /// transaction. </summary>
        /// <param name="blockDefId">Block table record of the definition</param>
        /// <param name="position">Insertion point (WCS)</param>
        /// <param name="scale">Scale factors</param>
        /// <param name="rotation">Rotation in radians</param>
        /// <param name="layer">Layer of the reference; it must exist</param>
        /// <param name="attributes">Attribute values by tag; tags not listed keep the definition's default</param>
        /// <param name="resultBuffer">XData for the reference; its applications are registered first</param>
        /// <param name="color">Colour index of the reference (256 = ByLayer)</param>
        /// <returns>The new block reference, or ObjectId.Null when blockDefId is null</returns>
        public static ObjectId InsertBlockAtPoint(ObjectId blockDefId, Point3d position, Scale3d scale, double rotation, string layer,
            Dictionary<string, string> attributes = null, ResultBuffer resultBuffer = null, int color = 256)
        {
            if (blockDefId == ObjectId.Null)
                return ObjectId.Null;

            ObjectId blockRefId;
            using (LockedTransaction trans = Active.Document.TransactionManager.StartLockedTransaction())
            {
                blockRefId = InsertBlockAtPoint(trans, blockDefId, position, scale, rotation, layer, attributes, resultBuffer, color);
                trans.Commit();
            }
            return blockRefId;
        }

        /// <summary> Inserts a block reference with its attributes into the current space inside the
        /// caller's transaction, which the caller commits. </summary>
        public static ObjectId InsertBlockAtPoint(Transaction tr, ObjectId blockDefId, Point3d position, Scale3d scale, double rotation, string layer,
            Dictionary<string, string> attributes = null, ResultBuffer resultBuffer = null, int color = 256)
        {
            if (blockDefId == ObjectId.Null)
                return ObjectId.Null;

            if (resultBuffer != null)
                XData.RegisterApps(resultBuffer);

            BlockTableRecord space = (BlockTableRecord)tr.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite);
            BlockTableRecord blockDef = (BlockTableRecord)tr.GetObject(blockDefId, OpenMode.ForRead);

            BlockReference blockRef = new BlockReference(position, blockDefId);
            blockRef.SetDatabaseDefaults();
            blockRef.ScaleFactors = scale;
            blockRef.Rotation = rotation;
            if (!string.IsNullOrEmpty(layer))
                blockRef.Layer = layer;
            blockRef.ColorIndex = color;

            ObjectId blockRefId = space.AppendEntity(blockRef);
            tr.AddNewlyCreatedDBObject(blockRef, true);

            // One attribute reference per non-constant attribute definition, placed by the
            // reference's transform.
            foreach (ObjectId entityId in blockDef)
            {
                AttributeDefinition attDef = tr.GetObject(entityId, OpenMode.ForRead) as AttributeDefinition;
                if (attDef == null || attDef.Constant)
                    continue;

                AttributeReference attRef = new AttributeReference();
                attRef.SetAttributeFromBlock(attDef, blockRef.BlockTransform);
                string value;
                if (TryGetTagValue(attributes, attDef.Tag, out value))
                    attRef.TextString = value;

                blockRef.AttributeCollection.AppendAttribute(attRef);
                tr.AddNewlyCreatedDBObject(attRef, true);
            }

            if (resultBuffer != null)
                blockRef.XData = resultBuffer;

            return blockRefId;
        }

        /// <summary> Asks the user for the insertion point and the rotation (the given rotation is
        /// the default), then inserts the block there. </summary>
        /// <param name="message">Point prompt; null gives the default prompt</param>
        /// <returns>The new block reference, or ObjectId.Null when cancelled</returns>
        public static ObjectId UserInsertBlockRotate(ObjectId blockDefId, Scale3d scale, string layer, double rotation,
            Dictionary<string, string> attributes = null, ResultBuffer resultBuffer = null, string message = null)
        {
            if (blockDefId == ObjectId.Null)
                return ObjectId.Null;

            PromptPointResult pointResult = Active.Editor.GetPoint(message ?? "\nInsertion point:");
            if (pointResult.Status != PromptStatus.OK)
                return ObjectId.Null;

            rotation = Utililty.PromptUserRotation(pointResult.Value, rotation);
            return InsertBlockAtPoint(blockDefId, pointResult.Value, scale, rotation, layer, attributes, resultBuffer);
        }

        /// <summary> The block reference with the given id, or null if it is not one. </summary>
        public static BlockReference GetBlockRef(ObjectId id, Transaction tr)
        {
            if (id == ObjectId.Null)
                return null;

            return tr.GetObject(id, OpenMode.ForRead) as BlockReference;
        }

        /// <summary> Sets the attributes of a block reference from tag/value pairs; tags not listed
        /// are left alone. </summary>
        public static void UpdateAttributes(ObjectId blockRefId, Dictionary<string, string> tagValues)
        {
            if (blockRefId == ObjectId.Null || tagValues == null)
                return;

            using (LockedTransaction trans = Active.Document.TransactionManager.StartLockedTransaction())
            {
                BlockReference blockRef = trans.GetObject(blockRefId, OpenMode.ForRead) as BlockReference;
                if (blockRef != null)
                {
                    foreach (ObjectId attId in blockRef.AttributeCollection)
                    {
                        AttributeReference attRef = trans.GetObject(attId, OpenMode.ForRead) as AttributeReference;
                        string value;
                        if (attRef != null && TryGetTagValue(tagValues, attRef.Tag, out value))
                        {
                            attRef.UpgradeOpen();
                            attRef.TextString = value;
                        }
                    }
                }
                trans.Commit();
            }
        }

        /// <summary> Creates a block definition from the given entities, with the XData on the block
        /// table record. An existing definition of that name is returned unchanged. </summary>
        public static ObjectId CreateBlock(string blockName, DBObjectCollection entities, TypedValueList blockXData)
        {
            ObjectId blockDefId = GetBlockDefId(blockName);
            if (blockDefId != ObjectId.Null)
                return blockDefId;

            XData.RegisterApps(blockXData);

            using (LockedTransaction trans = Active.Document.TransactionManager.StartLockedTransaction())
            {
                BlockTable blockTable = (BlockTable)trans.GetObject(Active.Database.BlockTableId, OpenMode.ForWrite);
                BlockTableRecord blockDef = new BlockTableRecord();
                blockDef.Name = blockName;
                blockDef.Origin = Point3d.Origin;

                blockDefId = blockTable.Add(blockDef);
                trans.AddNewlyCreatedDBObject(blockDef, true);

                foreach (DBObject obj in entities)
                {
                    Entity entity = obj as Entity;
                    if (entity == null)
                        continue;
                    blockDef.AppendEntity(entity);
                    trans.AddNewlyCreatedDBObject(entity, true);
                }

                if (blockXData != null && blockXData.Count > 0)
                    blockDef.XData = blockXData;

                trans.Commit();
            }
            return blockDefId;
        }

        /// <summary> Looks a tag up ignoring case, as attribute tags are case-insensitive. </summary>
        private static bool TryGetTagValue(Dictionary<string, string> tagValues, string tag, out string value)
        {
            value = null;
            if (tagValues == null || tag == null)
                return false;

            foreach (KeyValuePair<string, string> pair in tagValues)
            {
                if (string.Equals(pair.Key, tag, StringComparison.OrdinalIgnoreCase))
                {
                    value = pair.Value;
                    return true;
                }
            }
            return false;
        }
    }
}
