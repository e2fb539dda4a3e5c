using System;
using System.Collections.Generic;
using Teigha.Runtime;
using Teigha.DatabaseServices;
using Teigha.Geometry;


namespace ZALBENEX.AutoCAD_Extensions {
    /// <summary> Methods for accessing, managing and storing information in databases other than the current open drawing </summary>
    public static class SideDatabase {

        /// <summary> Returns a dictionary object from a named dictionary stored in the named objects dictionary of a database, creating it if missing </summary>
        public static DBDictionary GetNamedDictionary(Database db, string dictionaryName) {
            DBDictionary resultantDictionary;
            using (Transaction trans = db.TransactionManager.StartTransaction()) {
                DBDictionary nod = trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;
                if (nod == null) return null;

                if (nod.Contains(dictionaryName))
                    resultantDictionary = (DBDictionary)trans.GetObject(nod.GetAt(dictionaryName), OpenMode.ForRead);
                else {
                    resultantDictionary = new DBDictionary();
                    nod.SetAt(dictionaryName, resultantDictionary);
                    trans.AddNewlyCreatedDBObject(resultantDictionary, true);
                }
                resultantDictionary = (DBDictionary)resultantDictionary.Clone();
                trans.Commit();
            }
            return resultantDictionary;
        }

        /// <summary> Replaces or Creates a new dictionary of the given name with the objects provided </summary>
        public static void SetNamedDictionary(Database db, string dictionaryName, DBDictionary dictionary) {
            using (Transaction trans = db.TransactionManager.StartTransaction()) {
                DBDictionary nod = trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;
                if (nod == null) return;

                if (nod.Contains(dictionaryName)) nod.Remove(dictionaryName);
                nod.SetAt(dictionaryName, dictionary);
                trans.AddNewlyCreatedDBObject(dictionary, true);

                trans.Commit();
            }
        }

        /// <summary> Erases all entries stored within the named dictionary </summary>
        public static void ClearNamedDictionary(Database db, string dictionaryName) {
            using (Transaction trans = db.TransactionManager.StartTransaction()) {
                DBDictionary nod = trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;
                if (nod == null) return;

                if (nod.Contains(dictionaryName)) nod.Remove(dictionaryName);

                DBDictionary dict = new DBDictionary();
                nod.SetAt(dictionaryName, dict);
                trans.AddNewlyCreatedDBObject(dict, true);

                trans.Commit();
            }
        }

        /// <summary> Recreates an Xrecord in a given dictionary </summary>
        public static void AddXrecordToNamedDictionary(Database db, string dictionaryName, string key, ResultBuffer data) {
            using (Transaction trans = db.TransactionManager.StartTransaction()) {
                DBDictionary nod = trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;
                if (nod == null) return;

                DBDictionary zalbenexDictionary;
                if (nod.Contains(dictionaryName)) {
                    zalbenexDictionary = (DBDictionary)trans.GetObject(nod.GetAt(dictionaryName), OpenMode.ForWrite);
                }
                else {
                    zalbenexDictionary = new DBDictionary();
                    nod.SetAt(dictionaryName, zalbenexDictionary);
                    trans.AddNewlyCreatedDBObject(zalbenexDictionary, true);
                }

                if (zalbenexDictionary.Contains(key)) {
                    Xrecord tx = (Xrecord)trans.GetObject(zalbenexDictionary.GetAt(key), OpenMode.ForWrite);
                    tx.Data = data;
                }
                else {
                    Xrecord tx = new Xrecord();
                    tx.Data = data;
                    zalbenexDictionary.SetAt(key, tx);
                    trans.AddNewlyCreatedDBObject(tx, true);
                }
                trans.Commit();
            }
        }

        /// <summary> Returns the objectID of the block definition. ObjectID.Null if not found in db   </summary>
        public static ObjectId GetBlockDefId(Database db, string blockName){
            ObjectId id = ObjectId.Null;
            using (Transaction trans = db.TransactionManager.StartTransaction()){
                BlockTable bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead, false);
                if (bt.Has(blockName)) {
                    id = trans.GetObject(bt[blockName], OpenMode.ForRead, false).ObjectId;
                    trans.Commit();
                    return id;
                }
                trans.Commit();
            }
            return id;
        }

        /// <summary> Copies a block definition from the current Active Database to a secondary database </summary>
        public static ObjectId CopyBlockDefFromActive(Database sideDb, string blockName){
            ObjectId id = ObjectId.Null;

            ObjectIdCollection ids = new ObjectIdCollection();

            //check the host database for the named block and put the blockdef into ids
            using (LockedTransaction trans = Active.Document.TransactionManager.StartLockedTransaction()) {
                BlockTable bt = (BlockTable)trans.GetObject(Active.Database.BlockTableId, OpenMode.ForRead, false);
                if (bt.Has(blockName)) ids.Add(bt[blockName]);
                trans.Commit();
            }

            if (ids.Count > 0) { //copy the blockdef from the host database to the side database
                IdMapping mapping = new IdMapping();
                Active.Database.WblockCloneObjects(ids, sideDb.BlockTableId, mapping, DuplicateRecordCloning.Ignore, false);

                using (Transaction trans = sideDb.TransactionManager.StartTransaction()) {
                    BlockTable bt = (BlockTable)trans.GetObject(sideDb.BlockTableId, OpenMode.ForRead);
                    if (bt.Has(blockName)) id = trans.GetObject(bt[blockName], OpenMode.ForRead).ObjectId;
                }
            }
            return id;
        }
    }
}
