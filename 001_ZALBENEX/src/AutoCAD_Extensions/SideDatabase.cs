using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace ZALBENEX.AutoCAD_Extensions
{
    using Application = Autodesk.AutoCAD.ApplicationServices.Application;
    using Transaction = Autodesk.AutoCAD.DatabaseServices.Transaction;

    /// <summary>
    /// A collection of functions used to setup and modify a side database.
    /// </summary>
    public static class SideDatabase
    {
        /// <summary>
        /// Gets the (external to the AutoCAD database) named dictionary from the active drawing.
        /// If the dictionary does not exist, it is created.
        /// </summary>
        /// <param name="db">The database to pull the named dictionary from.</param>
        /// <param name="dictionaryName">The name of the named dictionary to retrieve.</param>
        /// <returns>The named dictionary.</returns>
        /// <remarks>This does not create an Xrecord to store data. Use
        /// ModifyNamedDictionary() for that.</remarks>
        public static DBDictionary GetNamedDictionary(Database db, string dictionaryName)
        {
            // Left unassigned until the named objects dictionary is found; the early null return
            // leaves the transaction uncommitted, so it is rolled back when disposed.
            DBDictionary dictionary;

            using (Transaction transaction = db.TransactionManager.StartTransaction())
            {
                DBDictionary nod =
                    transaction.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;
                if (nod == null)
                {
                    return null;
                }

                if (nod.Contains(dictionaryName))
                {
                    // The existing dictionary is opened read-only, so a caller that needs to
                    // change it has to reopen it for write in its own transaction.
                    dictionary = (DBDictionary)transaction.GetObject(nod.GetAt(dictionaryName), OpenMode.ForRead);
                }
                else
                {
                    // A missing dictionary is created, which is why this getter needs the named
                    // objects dictionary opened for write.
                    dictionary = new DBDictionary();
                    nod.SetAt(dictionaryName, dictionary);
                    transaction.AddNewlyCreatedDBObject(dictionary, true);
                }

                // A copy is returned, so its entries can still be read after the transaction
                // ends; a caller that changes the dictionary reopens it in its own transaction.
                dictionary = (DBDictionary)dictionary.Clone();
                transaction.Commit();
            }

            return dictionary;
        }

        /// <summary>
        /// Sets the (external to the AutoCAD database) named dictionary from the active drawing.
        /// If the dictionary already exists, it is replaced.
        /// </summary>
        /// <param name="db">The database to pull the named dictionary from.</param>
        /// <param name="dictionaryName">The name of the named dictionary to set.</param>
        /// <param name="dictionary">The dictionary to set.</param>
        public static void SetNamedDictionary(Database db, string dictionaryName, DBDictionary dictionary)
        {
            using (Transaction transaction = db.TransactionManager.StartTransaction())
            {
                DBDictionary nod =
                    transaction.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;
                if (nod == null)
                {
                    return;
                }

                if (nod.Contains(dictionaryName))
                {
                    // Removing the old entry before calling SetAt keeps two entries from sharing
                    // one name; if the key is missing, nothing is removed.
                    nod.Remove(dictionaryName);
                }

                nod.SetAt(dictionaryName, dictionary);
                // This registers the passed dictionary as a new object, so it has to be a fresh
                // DBDictionary that is not yet part of any database.
                transaction.AddNewlyCreatedDBObject(dictionary, true);

                transaction.Commit();
            }
        }

        /// <summary>
        /// Clears a dictionary of its subentries.  If the dictionary already exists, it is overwritten with an
        /// empty one.
        /// </summary>
        /// <param name="db">The database to pull the named dictionary from.</param>
        /// <param name="dictionaryName">The name of the dictionary to clear out.</param>
        public static void ClearNamedDictionary(Database db, string dictionaryName)
        {
            using (Transaction transaction = db.TransactionManager.StartTransaction())
            {
                DBDictionary nod =
                    transaction.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;
                if (nod == null)
                {
                    return;
                }

                if (nod.Contains(dictionaryName))
                {
                    nod.Remove(dictionaryName);
                }

                // Clearing works by swapping in a new empty dictionary under the same name rather
                // than erasing each entry, so anything that still holds the old dictionary's
                // ObjectId is left pointing at the detached object.
                var dictionary = new DBDictionary();
                nod.SetAt(dictionaryName, dictionary);
                transaction.AddNewlyCreatedDBObject(dictionary, true);

                transaction.Commit();
            }
        }

        /// <summary>
        /// Adds an Xrecord to a named dictionary from the active drawing at the specified key.
        /// If the dictionary does not already exist, it is created.
        /// </summary>
        /// <param name="db">The database to pull the named dictionary from.</param>
        /// <param name="dictionaryName">The name of the named dictionary to retrieve.</param>
        /// <param name="key">The key to add the Xrecord at.</param>
        /// <param name="data">The Xrecord data to associate with the key.</param>
        public static void AddXrecordToNamedDictionary(Database db, string dictionaryName,
                                                       string key, ResultBuffer data)
        {
            using (Transaction transaction = db.TransactionManager.StartTransaction())
            {
                DBDictionary nod =
                    transaction.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;
                if (nod == null)
                {
                    return;
                }

                DBDictionary dictionary;
                if (nod.Contains(dictionaryName))
                {
                    // Opened for write because a new key may be added to it below.
                    dictionary = (DBDictionary)transaction.GetObject(nod.GetAt(dictionaryName), OpenMode.ForWrite);
                }
                else
                {
                    dictionary = new DBDictionary();
                    nod.SetAt(dictionaryName, dictionary);
                    transaction.AddNewlyCreatedDBObject(dictionary, true);
                }

                // at this point, we should have a dictionary to work with.  So, regardless of whether it
                // will be a new dictionary or not, add the key.
                if (dictionary.Contains(key))
                {
                    ((Xrecord)transaction.GetObject(dictionary.GetAt(key), OpenMode.ForWrite)).Data = data;
                }
                else
                {
                    // For a new key, the Xrecord is created and given its data before it is added,
                    // and it is registered with the transaction so it is written when the commit
                    // happens.
                    var keyEntry = new Xrecord {Data = data};
                    dictionary.SetAt(key, keyEntry);
                    transaction.AddNewlyCreatedDBObject(keyEntry, true);
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Gets the object ID of the specified BlockDef in the specified database.  Blocks can be database-specific.
        /// If the BlockDef does not exist, an empty ObjectId (ObjectId.Null) is returned.
        /// </summary>
        /// <param name="db">The database to search for the blockdef in.</param>
        /// <param name="blockName">The name of the blockdef to seach for.</param>
        /// <returns>The matching ObjectId, or an empty ObjectId if no match was found.</returns>
        public static ObjectId GetBlockDefId(Database db, string blockName)
        {
            ObjectId id = ObjectId.Null;
            using (Transaction transaction = db.TransactionManager.StartTransaction())
            {
                var bt = (BlockTable)transaction.GetObject(db.BlockTableId, OpenMode.ForRead, false);
                if (bt.Has(blockName))
                {
                    // Opening the object only returns the same id that bt[blockName] already
                    // gives; the result is ObjectId.Null when the name is missing.
                    id = transaction.GetObject(bt[blockName], OpenMode.ForRead, false).ObjectId;
                    transaction.Commit();
                    return id;
                }

                transaction.Commit();
            }

            return id;
        }

        /// <summary>
        /// Creates a copy of a BlockDef from the active document in the side database.
        /// </summary>
        /// <param name="sideDb">The side database to create the blockdef in.</param>
        /// <param name="blockName">The name of the blockdef to copy over.</param>
        /// <returns>The ObjectId of the newly created blockdef in the side database.</returns>
        public static ObjectId CopyBlockDefFromActive(Database sideDb, string blockName)
        {
            ObjectId id = ObjectId.Null;
            var objectIds = new ObjectIdCollection();
            // This takes a lock on the active document, and the lock is released when the
            // transaction is disposed, not at commit, so it is held only while the id is looked
            // up.
            using (var transaction = Active.Document.TransactionManager.StartLockedTransaction())
            {
                var bt = (BlockTable)transaction.GetObject(Active.Database.BlockTableId, OpenMode.ForRead, false);
                if (bt.Has(blockName))
                {
                    objectIds.Add(bt[blockName]);
                }

                transaction.Commit();
            }

            // If the block does not exist in the active drawing, nothing is cloned and
            // ObjectId.Null is returned.
            if (objectIds.Count > 0)
            {
                var mapping = new IdMapping();
                // With DuplicateRecordCloning.Ignore, a block that already exists in the side
                // database is kept as it is, and its id is the one returned below. The clone is
                // done outside the transaction above.
                Active.Database.WblockCloneObjects(objectIds, sideDb.BlockTableId, mapping,
                                                   DuplicateRecordCloning.Ignore, false);

                // This transaction is never committed, so it aborts when disposed; that is
                // harmless here because it only reads.
                using (Transaction transaction = sideDb.TransactionManager.StartTransaction())
                {
                    var bt = (BlockTable)transaction.GetObject(sideDb.BlockTableId, OpenMode.ForRead, false);
                    if (bt.Has(blockName))
                    {
                        id = transaction.GetObject(bt[blockName], OpenMode.ForRead, false).ObjectId;
                    }
                }
            }

            return id;
        }
    }
}
