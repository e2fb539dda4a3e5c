// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Teigha.Runtime;

namespace Teigha.DatabaseServices
{
    /// <summary>
    /// Copies objects between in-memory databases. Each source object is either deep-copied under
    /// the target owner or mapped onto a same-named record or dictionary entry, and the
    /// source-to-target ids are kept in an IdMapping. Once all primary objects are placed, the ids
    /// inside every copy are translated. During translation, objects owned by a copied object are
    /// copied along, and referenced records and styles are matched by name.
    /// </summary>
    public enum DuplicateRecordCloning
    {
        NotApplicable = 0,
        Ignore = 1,
        Replace = 2,
        XrefMangleName = 3,
        MangleName = 4,
    }

    public partial struct IdPair
    {
        private readonly ObjectId _key;
        private readonly ObjectId _value;
        private readonly bool _isCloned;

        internal IdPair(ObjectId key, ObjectId value, bool isCloned)
        {
            _key = key; _value = value; _isCloned = isCloned;
        }

        internal ObjectId Key => _key;
        public ObjectId Value => _value;
        internal bool IsCloned => _isCloned;
    }

    /// <summary>Source id → copy id of a clone operation.</summary>
    public partial class IdMapping : DisposableWrapper, IEnumerable
    {
        private readonly Dictionary<ObjectId, IdPair> _pairs = new Dictionary<ObjectId, IdPair>();
        private readonly List<ObjectId> _order = new List<ObjectId>();

        public IdMapping() { }

        public IdPair this[ObjectId key]
        {
            get
            {
                if (!_pairs.TryGetValue(key, out IdPair p)) throw new Runtime.Exception(ErrorStatus.KeyNotFound);
                return p;
            }
        }

        internal bool Contains(ObjectId key) => _pairs.ContainsKey(key);

        internal void Add(IdPair pair)
        {
            if (!_pairs.ContainsKey(pair.Key)) _order.Add(pair.Key);
            _pairs[pair.Key] = pair;
        }

        internal bool TryGet(ObjectId key, out ObjectId value)
        {
            if (_pairs.TryGetValue(key, out IdPair p)) { value = p.Value; return true; }
            value = ObjectId.Null;
            return false;
        }

        public IEnumerator GetEnumerator() => _order.Select(k => _pairs[k]).ToList().GetEnumerator();
    }

    public partial class Database
    {
        /// <summary>
        /// Copies objects (with what they need: a block's entities, the records and styles they
        /// refer to, their extension dictionaries) into the database that owns ownerId. The
        /// owner is a symbol table (records go in by name), a dictionary (entries go in under
        /// the key they have in their source dictionary) or a block (entities are appended).
        /// A record or entry whose name already exists is kept (Ignore) or overwritten with the
        /// source's content (Replace); records merely referred to map onto same-named ones.
        /// The source objects may come from this or another database.
        /// </summary>
        public void WblockCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, DuplicateRecordCloning cloning, bool deferTranslation)
        {
            if (identifiers == null || mapping == null) throw new Runtime.Exception(ErrorStatus.NullObjectPointer);
            if (!id.IsValid) throw new Runtime.Exception(ErrorStatus.NullObjectId);
            // deferTranslation is never passed on, so ids are always translated at the end of Run;
            // in the library, true leaves that translation to a later step instead.
            new Cloner(id, mapping, cloning).Run(identifiers);
        }

        private sealed class Cloner
        {
            private readonly Database _target;
            private readonly ObjectId _ownerId;
            private readonly IdMapping _mapping;
            private readonly DuplicateRecordCloning _drc;
            private readonly List<KeyValuePair<DBObject, DBObject>> _toTranslate = new List<KeyValuePair<DBObject, DBObject>>();
            private readonly bool _intoTransaction;
            private Database _source;

            internal Cloner(ObjectId ownerId, IdMapping mapping, DuplicateRecordCloning drc)
            {
                _ownerId = ownerId; _target = ownerId.Database; _mapping = mapping; _drc = drc;
                _intoTransaction = _target.TopState != null;
            }

            internal void Run(ObjectIdCollection ids)
            {
                var owner = _ownerId.Target;
                foreach (ObjectId src in ids)
                {
                    if (!src.IsValid) throw new Runtime.Exception(ErrorStatus.NullObjectId);
                    if (_source == null) _source = src.Database;
                    if (_mapping.Contains(src)) continue;
                    var srcObj = src.Target;
                    if (owner is SymbolTable table && srcObj is SymbolTableRecord rec)
                        ClonePrimaryRecord(src, rec, table);
                    else if (owner is DBDictionary dict)
                        ClonePrimaryEntry(src, srcObj, dict);
                    else if (owner is BlockTableRecord btr && srcObj is Entity)
                    {
                        var copy = CloneInto(src, srcObj, _ownerId, true);
                        Touch(btr);
                        btr.EntitiesRaw.Add(copy.ObjectId);
                    }
                    else CloneInto(src, srcObj, _ownerId, true);
                }
                for (int i = 0; i < _toTranslate.Count; i++)
                {
                    var pair = _toTranslate[i];
                    FieldCopier.TranslateIds(pair.Value, Resolve);
                    pair.Value.ExtensionDictionaryRaw = Resolve(pair.Key.ExtensionDictionaryRaw);
                }
            }

            private void Touch(DBObject obj) => _target.RecordWrite(obj);

            private DBObject CloneInto(ObjectId src, DBObject srcObj, ObjectId owner, bool primary)
            {
                var copy = (DBObject)FieldCopier.DeepCopyObject(srcObj);
                var newId = _target.AddObject(copy, owner, 0, _intoTransaction);
                _mapping.Add(new IdPair(src, newId, true));
                _toTranslate.Add(new KeyValuePair<DBObject, DBObject>(srcObj, copy));
                return copy;
            }

            /// <summary>Overwrites an existing object with the source's state (Replace).</summary>
            private void Overwrite(ObjectId src, DBObject srcObj, DBObject existing, bool primary)
            {
                Touch(existing);
                if (existing is BlockTableRecord oldBlock)
                    foreach (var eid in oldBlock.EntitiesRaw)
                        if (eid.IsValid && !eid.IsErased) { Touch(eid.Target); eid.Target.SetErasedInternal(true); }
                FieldCopier.CopyState(srcObj, existing);
                _mapping.Add(new IdPair(src, existing.ObjectId, true));
                _toTranslate.Add(new KeyValuePair<DBObject, DBObject>(srcObj, existing));
            }

            /// <summary>
            /// A primary object the target already holds under the same name: overwritten (Replace) or mapped to the
            /// existing one. False when the target holds none.
            /// </summary>
            private bool UseExisting(ObjectId src, DBObject srcObj, ObjectId existing)
            {
                if (existing.IsNull) return false;
                // Every DuplicateRecordCloning value other than Replace acts as Ignore in this
                // stub; in the library, MangleName and XrefMangleName copy the record under a
                // changed name rather than mapping onto the existing one.
                if (_drc == DuplicateRecordCloning.Replace) Overwrite(src, srcObj, existing.Target, true);
                else _mapping.Add(new IdPair(src, existing, false));
                return true;
            }

            private void ClonePrimaryRecord(ObjectId src, SymbolTableRecord rec, SymbolTable table)
            {
                if (UseExisting(src, rec, table.FindRecord(rec.Name))) return;
                CopyIntoTable(src, rec, table, true);
            }

            /// <summary>Copies a record into a target table; returns the copy's id.</summary>
            private ObjectId CopyIntoTable(ObjectId src, SymbolTableRecord rec, SymbolTable table, bool primary)
            {
                var copy = CloneInto(src, rec, table.ObjectId, primary);
                Touch(table);
                table.RecordsRaw.Add(copy.ObjectId);
                return copy.ObjectId;
            }

            /// <summary>Copies an object into a target dictionary under the key; returns the copy's id.</summary>
            private ObjectId CopyIntoDictionary(ObjectId src, DBObject srcObj, DBDictionary dict, string key, bool primary)
            {
                var copy = CloneInto(src, srcObj, dict.ObjectId, primary);
                Touch(dict);
                dict.SetRaw(key, copy.ObjectId);
                return copy.ObjectId;
            }

            private void ClonePrimaryEntry(ObjectId src, DBObject srcObj, DBDictionary dict)
            {
                string key = (srcObj.OwnerId.Target as DBDictionary)?.RawEntries.FirstOrDefault(e => e.Value == src).Key;
                if (key == null) key = (srcObj as SymbolTableRecord)?.Name ?? srcObj.Handle.ToString();
                if (UseExisting(src, srcObj, dict.Find(key))) return;
                CopyIntoDictionary(src, srcObj, dict, key, true);
            }

            /// <summary>The target id for an id found inside a copied object.</summary>
            private ObjectId Resolve(ObjectId id)
            {
                if (id.IsNull) return id;
                if (!id.IsValid) return ObjectId.Null;
                if (id.Database == _target && _source != _target) return id;
                if (_mapping.TryGet(id, out ObjectId mapped)) return mapped;
                var srcObj = id.Target;
                if (srcObj.IsErased) return ObjectId.Null;

                // owned by something that was copied: copy it along, owned by the copy
                if (_mapping.Contains(srcObj.OwnerId) && _mapping[srcObj.OwnerId].IsCloned)
                    return CloneInto(id, srcObj, _mapping[srcObj.OwnerId].Value, false).ObjectId;

                // a named record: the same-named one of the target, or a copy of it
                if (srcObj is SymbolTableRecord rec && srcObj.OwnerId.Target is SymbolTable srcTable)
                {
                    var table = TargetTableFor(srcTable);
                    if (table == null) return ObjectId.Null;
                    var existing = table.FindRecord(rec.Name);
                    if (!existing.IsNull)
                    {
                        _mapping.Add(new IdPair(id, existing, false));
                        return existing;
                    }
                    return CopyIntoTable(id, rec, table, false);
                }

                // an entry of a named dictionary (a style): the same entry of the target
                if (srcObj.OwnerId.Target is DBDictionary srcDict)
                {
                    var path = PathFromRoot(srcDict);
                    if (path == null) return ObjectId.Null;
                    var dict = TargetDictionary(path);
                    string key = srcDict.RawEntries.FirstOrDefault(e => e.Value == id).Key;
                    if (dict == null || key == null) return ObjectId.Null;
                    var existing = dict.Find(key);
                    if (!existing.IsNull)
                    {
                        _mapping.Add(new IdPair(id, existing, false));
                        return existing;
                    }
                    return CopyIntoDictionary(id, srcObj, dict, key, false);
                }
                return ObjectId.Null;
            }

            private SymbolTable TargetTableFor(SymbolTable srcTable)
            {
                switch (srcTable)
                {
                    case BlockTable _: return _target._header.blockTable.Target as SymbolTable;
                    case LayerTable _: return _target._header.layerTable.Target as SymbolTable;
                    case TextStyleTable _: return _target._header.textStyleTable.Target as SymbolTable;
                    case LinetypeTable _: return _target._header.linetypeTable.Target as SymbolTable;
                    case RegAppTable _: return _target._header.regAppTable.Target as SymbolTable;
                }
                return null;
            }

            /// <summary>Keys from the named-objects dictionary down to this dictionary (null when
            /// it isn't reachable that way).</summary>
            private List<string> PathFromRoot(DBDictionary dict)
            {
                var path = new List<string>();
                var current = dict;
                for (int guard = 0; guard < 32; guard++)
                {
                    if (current.ObjectId == _source._header.namedObjects) { path.Reverse(); return path; }
                    var parent = current.OwnerId.Target as DBDictionary;
                    if (parent == null) return null;
                    string key = parent.RawEntries.FirstOrDefault(e => e.Value == current.ObjectId).Key;
                    if (key == null) return null;
                    path.Add(key);
                    current = parent;
                }
                return null;
            }

            private DBDictionary TargetDictionary(List<string> path)
            {
                var current = _target._header.namedObjects.Target as DBDictionary;
                foreach (var key in path)
                {
                    if (current == null) return null;
                    var next = current.Find(key);
                    if (next.IsNull)
                    {
                        var created = new DBDictionary();
                        Touch(current);
                        var nid = _target.AddObject(created, current.ObjectId, 0, _intoTransaction);
                        current.SetRaw(key, nid);
                        current = created;
                    }
                    else current = next.Target as DBDictionary;
                }
                return current;
            }
        }
    }
}
