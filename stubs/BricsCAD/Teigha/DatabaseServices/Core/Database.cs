// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Teigha.LayerManager;
using Teigha.Runtime;

namespace Teigha.DatabaseServices
{
    /// <summary>
    /// Holds a drawing in memory: each object lives in a slot keyed by its handle, the header keeps
    /// the ids of the standard tables and dictionaries, and EnsureStandardObjects creates missing
    /// standard records and hands objects without a valid owner to their container. Transactions
    /// nest on a stack: a write snapshots the object into the top transaction, a commit passes its
    /// opens, snapshots and additions to the parent, and an abort restores the snapshots and
    /// removes added objects in reverse order.
    /// </summary>
    public enum FileOpenMode
    {
        OpenTryForReadShare = 1,
        OpenForReadAndReadShare = 2,
        OpenForReadAndWriteNoShare = 3,
        OpenForReadAndAllShare = 4,
    }

    /// <summary>The drawing-wide settings and the ids of the standard objects (saved as the
    /// HEADER block of a drawing file).</summary>
    internal sealed class DatabaseHeader
    {
        internal ObjectId blockTable;
        internal ObjectId layerTable;
        internal ObjectId textStyleTable;
        internal ObjectId linetypeTable;
        internal ObjectId regAppTable;
        internal ObjectId namedObjects;
        internal ObjectId clayer;
        internal ObjectId textStyle;
        internal ObjectId mleaderStyle;
        internal ObjectId tableStyle;
        internal double textSize = 0.2;
        internal double dimtxt = 0.18;
        internal Handle handSeed;
        internal LayerFilterTree layerFilters;
    }

    /// <summary>
    /// An in-memory drawing database: objects by handle, the standard tables and dictionaries,
    /// transactions with roll-back. Drawings are read and written as text (see DrawingFile.cs).
    /// </summary>
    public partial class Database : RXObject
    {
        internal const long FirstUserHandle = 0x100;

        [NonSerialized] internal readonly Dictionary<long, DbSlot> _byHandle = new Dictionary<long, DbSlot>();
        [NonSerialized] internal long _nextHandle = FirstUserHandle;
        [NonSerialized] private long _nextLowHandle = 1;
        [NonSerialized] internal DatabaseHeader _header = new DatabaseHeader();
        [NonSerialized] private readonly List<TransactionState> _stack = new List<TransactionState>();
        [NonSerialized] private readonly List<TransactionState> _openClose = new List<TransactionState>();
        [NonSerialized] private readonly TransactionManager _transactionManager;
        [NonSerialized] private string _filename = "";

        /// <summary>
        /// Both arguments are ignored, and the standard tables and records are always built, unlike
        /// BricsCAD, where false for buildDefaultDrawing leaves the database empty for ReadDwgFile
        /// to fill.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            _transactionManager = new TransactionManager(this);
            // The standard tables are made even without a default drawing, so a database whose
            // ReadDwgFile failed still answers table look-ups (empty).
            EnsureStandardObjects();
        }

        // ---------------------------------------------------------------- ids and settings

        public ObjectId BlockTableId => _header.blockTable;
        public ObjectId LayerTableId => _header.layerTable;
        public ObjectId TextStyleTableId => _header.textStyleTable;
        public ObjectId RegAppTableId => _header.regAppTable;
        public ObjectId NamedObjectsDictionaryId => _header.namedObjects;
        public ObjectId GroupDictionaryId => NamedEntry("ACAD_GROUP");
        public ObjectId MLeaderStyleDictionaryId => NamedEntry("ACAD_MLEADERSTYLE");

        /// <summary>The space new entities go to: model space.</summary>
        public ObjectId CurrentSpaceId => SymbolTableOf(_header.blockTable)?.FindRecord(BlockTableRecord.ModelSpace) ?? ObjectId.Null;

        /// <summary>The current layer.</summary>
        public ObjectId Clayer
        {
            get => _header.clayer;
            set
            {
                if (!value.IsValid || value.Database != this || !(value.Target is LayerTableRecord) || value.IsErased)
                    throw new Runtime.Exception(ErrorStatus.InvalidInput);
                _header.clayer = value;
            }
        }

        public ObjectId MLeaderstyle
        {
            get => _header.mleaderStyle;
            set
            {
                if (!value.IsNull && (!value.IsValid || value.Database != this)) throw new Runtime.Exception(ErrorStatus.InvalidInput);
                _header.mleaderStyle = value;
            }
        }

        public ObjectId Tablestyle => _header.tableStyle;

        public double Textsize => _header.textSize;

        public double Dimtxt { get => _header.dimtxt; set => _header.dimtxt = value; }

        /// <summary>The layer filters. The tree handed out is a copy: assigning a tree back is
        /// what stores it in the drawing.</summary>
        public LayerFilterTree LayerFilters
        {
            get => _header.layerFilters == null ? new LayerFilterTree() : (LayerFilterTree)FieldCopier.DeepCopyObject(_header.layerFilters);
            set => _header.layerFilters = value == null ? null : (LayerFilterTree)FieldCopier.DeepCopyObject(value);
        }

        public TransactionManager TransactionManager => _transactionManager;

        /// <summary>The file the drawing was read from or last saved to ("" for a new one).</summary>
        public string Filename => _filename;

        /// <summary>The id of the object with this handle; an unknown handle throws UnknownHandle.</summary>
        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            // createIfNotFound and identifier are ignored here, so an unknown handle always
            // throws, whereas in BricsCAD a true createIfNotFound makes an id for a handle not yet
            // in the database.
            if (_byHandle.TryGetValue(objHandle.Value, out DbSlot slot) && !slot.Removed) return new ObjectId(slot);
            throw new Runtime.Exception(ErrorStatus.UnknownHandle);
        }

        // ---------------------------------------------------------------- files

        public void ReadDwgFile(string fileName, FileShare fileSharing, bool allowCPConversion, string password)
            => ReadFile(fileName);

        /// <summary>
        /// Every argument but the file name is ignored in this stub, and the file is read as text
        /// through DrawingFile, unlike BricsCAD, which reads a DWG file and honours the sharing
        /// mode and password.
        /// </summary>
        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password)
            => ReadFile(fileName);

        private void ReadFile(string fileName)
        {
            string path = DrawingFile.MapPath(fileName);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                throw new Runtime.Exception(ErrorStatus.FileNotFound, "eFileNotFound: " + fileName);
            string text;
            try { text = File.ReadAllText(path); }
            catch (IOException) { throw new Runtime.Exception(ErrorStatus.FileAccessErr); }
            catch (UnauthorizedAccessException) { throw new Runtime.Exception(ErrorStatus.FileAccessErr); }
            DrawingFile.Load(this, text);
            _filename = path;
        }

        /// <summary>Stand-in only (the host's open): reads a text drawing into a new database.</summary>
        public static Database Open(string path)
        {
            var db = new Database(false, true);
            db.ReadFile(path);
            return db;
        }

        /// <summary>Stand-in only (the host's save): writes the drawing as text to path and makes
        /// it the database's file name.</summary>
        public void Save(string path)
        {
            string mapped = DrawingFile.MapPath(path);
            File.WriteAllText(mapped, DrawingFile.Write(this));
            _filename = mapped;
        }

        // ---------------------------------------------------------------- objects

        internal IEnumerable<DBObject> AllObjects =>
            _byHandle.Values.Where(s => !s.Removed && s.Obj != null).OrderBy(s => s.Handle).Select(s => s.Obj).ToList();

        internal ObjectId AddObject(DBObject obj, ObjectId ownerId, long handle = 0, bool intoTransaction = true)
        {
            if (obj == null) throw new Runtime.Exception(ErrorStatus.NullObjectPointer);
            if (obj._slot != null) throw new Runtime.Exception(ErrorStatus.AlreadyInDb);
            long h = handle > 0 ? handle : NextHandle(false);
            if (_byHandle.TryGetValue(h, out DbSlot existing) && !existing.Removed) throw new Runtime.Exception(ErrorStatus.DuplicateKey);
            if (h >= _nextHandle) _nextHandle = h + 1;
            var slot = new DbSlot(this, h, obj);
            _byHandle[h] = slot;
            obj._slot = slot;
            obj._ownerId = ownerId;
            obj._openers = null;
            obj._newlyOpen = intoTransaction;
            if (intoTransaction) TopState?.AddNew(obj);
            obj.OnAddedToDatabase();
            return new ObjectId(slot);
        }

        private long NextHandle(bool low)
        {
            if (low)
            {
                while (_nextLowHandle < FirstUserHandle && _byHandle.ContainsKey(_nextLowHandle)) _nextLowHandle++;
                if (_nextLowHandle < FirstUserHandle) return _nextLowHandle++;
            }
            while (_byHandle.ContainsKey(_nextHandle)) _nextHandle++;
            return _nextHandle++;
        }

        /// <summary>Takes an object back out of the database (an aborted addition).</summary>
        internal void RemoveObject(DBObject obj)
        {
            var slot = obj._slot;
            if (slot == null) return;
            slot.Removed = true;
            if (_byHandle.TryGetValue(slot.Handle, out DbSlot s) && ReferenceEquals(s, slot)) _byHandle.Remove(slot.Handle);
            obj._slot = null;
            obj._newlyOpen = false;
            obj._ownerId = ObjectId.Null;
        }

        internal void Clear()
        {
            foreach (var st in _stack.ToList()) EndTransaction(st, false);
            foreach (var st in _openClose.ToList()) EndTransaction(st, false);
            foreach (var slot in _byHandle.Values) { slot.Removed = true; if (slot.Obj != null) slot.Obj._slot = null; }
            _byHandle.Clear();
            _header = new DatabaseHeader();
            _nextHandle = FirstUserHandle;
            _nextLowHandle = 1;
        }

        internal void SetHandSeed(long seed)
        {
            if (seed > _nextHandle) _nextHandle = seed;
        }

        internal long HandSeed => _nextHandle;

        internal bool IsRegApp(string name) => SymbolTableOf(_header.regAppTable)?.FindRecord(name).IsNull == false;

        internal SymbolTable SymbolTableOf(ObjectId id) => id.Target as SymbolTable;

        private ObjectId NamedEntry(string key)
        {
            var nod = _header.namedObjects.Target as DBDictionary;
            return nod == null ? ObjectId.Null : nod.Find(key);
        }

        // ---------------------------------------------------------------- standard objects

        private ObjectId EnsureTable<T>(ObjectId current) where T : SymbolTable, new()
        {
            if (current.IsValid && current.Target is T && current.Database == this) return current;
            var found = AllObjects.OfType<T>().FirstOrDefault();
            if (found != null) return found.ObjectId;
            return AddObject(new T(), ObjectId.Null, NextHandle(true), false);
        }

        private void EnsureRecord<TRec>(ObjectId tableId, string name, Action<TRec> init = null) where TRec : SymbolTableRecord, new()
        {
            var table = (SymbolTable)tableId.Target;
            if (!table.FindRecord(name).IsNull) return;
            var rec = new TRec();
            rec.NameRaw = name;
            init?.Invoke(rec);
            AddObject(rec, tableId, NextHandle(true), false);
            table.RecordsRaw.Add(rec.ObjectId);
        }

        private void EnsureDictionaryEntry(DBDictionary dict, string key)
        {
            if (!dict.Find(key).IsNull) return;
            var sub = new DBDictionary();
            var id = AddObject(sub, dict.ObjectId, NextHandle(true), false);
            dict.SetRaw(key, id);
        }

        /// <summary>
        /// Makes sure the standard objects exist (block table with *Model_Space and *Paper_Space,
        /// layer "0", text style "Standard", linetypes ByBlock/ByLayer/Continuous, regapp
        /// "ACAD", the named-objects dictionary with ACAD_GROUP and ACAD_MLEADERSTYLE) and puts
        /// records and entities whose owner is missing where they belong.
        /// </summary>
        internal void EnsureStandardObjects()
        {
            _header.blockTable = EnsureTable<BlockTable>(_header.blockTable);
            _header.layerTable = EnsureTable<LayerTable>(_header.layerTable);
            _header.textStyleTable = EnsureTable<TextStyleTable>(_header.textStyleTable);
            _header.linetypeTable = EnsureTable<LinetypeTable>(_header.linetypeTable);
            _header.regAppTable = EnsureTable<RegAppTable>(_header.regAppTable);

            // objects listed by a dictionary, or named as an object's extension dictionary, belong to it
            foreach (var obj in AllObjects)
            {
                if (obj is DBDictionary dict)
                    foreach (var kv in dict.RawEntries)
                    {
                        var child = kv.Value.Target;
                        if (child != null && child.Database == this && !child.OwnerId.IsValid) child._ownerId = dict.ObjectId;
                    }
                var ext = obj.ExtensionDictionaryRaw.Target;
                if (ext != null && ext.Database == this && !ext.OwnerId.IsValid) ext._ownerId = obj.ObjectId;
            }

            if (!(_header.namedObjects.IsValid && _header.namedObjects.Target is DBDictionary && _header.namedObjects.Database == this))
            {
                var nod = AllObjects.OfType<DBDictionary>().FirstOrDefault(d => !d.OwnerId.IsValid);
                _header.namedObjects = nod != null ? nod.ObjectId : AddObject(new DBDictionary(), ObjectId.Null, NextHandle(true), false);
            }

            // records and entities without a valid owner go to their standard container
            foreach (var obj in AllObjects)
            {
                if (obj.OwnerId.IsValid && obj.OwnerId.Database == this) continue;
                ObjectId container = ObjectId.Null;
                switch (obj)
                {
                    case BlockTableRecord _: container = _header.blockTable; break;
                    case LayerTableRecord _: container = _header.layerTable; break;
                    case TextStyleTableRecord _: container = _header.textStyleTable; break;
                    case LinetypeTableRecord _: container = _header.linetypeTable; break;
                    case RegAppTableRecord _: container = _header.regAppTable; break;
                }
                if (!container.IsNull) obj._ownerId = container;
            }
            EnsureRecord<BlockTableRecord>(_header.blockTable, BlockTableRecord.ModelSpace);
            EnsureRecord<BlockTableRecord>(_header.blockTable, BlockTableRecord.PaperSpace);
            foreach (var obj in AllObjects)
            {
                if (obj is Entity && !(obj.OwnerId.IsValid && obj.OwnerId.Database == this))
                    obj._ownerId = ((SymbolTable)_header.blockTable.Target).FindRecord(BlockTableRecord.ModelSpace);
            }
            // owners list the objects that name them as owner
            foreach (var obj in AllObjects)
            {
                var owner = obj.OwnerId.Target;
                if (owner is SymbolTable table && obj is SymbolTableRecord)
                {
                    if (!table.RecordsRaw.Contains(obj.ObjectId)) table.RecordsRaw.Add(obj.ObjectId);
                }
                else if (owner is BlockTableRecord btr && obj is Entity)
                {
                    if (!btr.EntitiesRaw.Contains(obj.ObjectId)) btr.EntitiesRaw.Add(obj.ObjectId);
                }
            }
            foreach (var obj in AllObjects) obj.AfterLoad();

            EnsureRecord<LayerTableRecord>(_header.layerTable, "0");
            EnsureRecord<TextStyleTableRecord>(_header.textStyleTable, "Standard");
            EnsureRecord<LinetypeTableRecord>(_header.linetypeTable, "ByBlock");
            EnsureRecord<LinetypeTableRecord>(_header.linetypeTable, "ByLayer");
            EnsureRecord<LinetypeTableRecord>(_header.linetypeTable, "Continuous");
            EnsureRecord<RegAppTableRecord>(_header.regAppTable, "ACAD");
            var nodObj = (DBDictionary)_header.namedObjects.Target;
            EnsureDictionaryEntry(nodObj, "ACAD_GROUP");
            EnsureDictionaryEntry(nodObj, "ACAD_MLEADERSTYLE");
            // a multileader style without owner goes into ACAD_MLEADERSTYLE under its name
            var styles = (DBDictionary)nodObj.Find("ACAD_MLEADERSTYLE").Target;
            foreach (var obj in AllObjects)
            {
                if (obj is MLeaderStyle style && !(obj.OwnerId.IsValid && obj.OwnerId.Database == this))
                {
                    style._ownerId = styles.ObjectId;
                    styles.SetRaw(string.IsNullOrEmpty(style.Name) ? style.Handle.ToString() : style.Name, style.ObjectId);
                }
            }

            // an entity read without a layer is on layer "0"
            foreach (var obj in AllObjects)
            {
                if (obj is Entity ent && string.IsNullOrEmpty(ent.Layer))
                {
                    bool open = ent._newlyOpen;
                    ent._newlyOpen = true;
                    try { ent.Layer = "0"; } finally { ent._newlyOpen = open; }
                }
            }

            if (!(_header.clayer.IsValid && _header.clayer.Target is LayerTableRecord && !_header.clayer.IsErased))
                _header.clayer = ((SymbolTable)_header.layerTable.Target).FindRecord("0");
            if (!(_header.textStyle.IsValid && _header.textStyle.Target is TextStyleTableRecord))
                _header.textStyle = ((SymbolTable)_header.textStyleTable.Target).FindRecord("Standard");
        }

        // ---------------------------------------------------------------- transactions

        internal TransactionState TopState => _stack.Count == 0 ? null : _stack[_stack.Count - 1];

        internal Transaction BeginTransaction(TransactionManager manager, bool openClose)
        {
            var st = new TransactionState(this, manager, openClose);
            if (openClose)
            {
                _openClose.Add(st);
                return new OpenCloseTransaction(st);
            }
            st.Parent = TopState;
            _stack.Add(st);
            return new Transaction(st);
        }

        internal DBObject OpenObject(TransactionState st, ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            if (id.IsNull) throw new Runtime.Exception(ErrorStatus.NullObjectId);
            if (!id.IsValid) throw new Runtime.Exception(ErrorStatus.WasErased);
            DBObject obj = id.Slot.Obj;
            if (obj.IsErased && !openErased) throw new Runtime.Exception(ErrorStatus.WasErased);
            if (mode == OpenMode.ForWrite && !forceOpenOnLockedLayer && obj is Entity ent)
            {
                var layerId = ent.LayerId;
                if (layerId.IsValid && layerId.Target is LayerTableRecord ltr && ltr.IsLocked)
                    throw new Runtime.Exception(ErrorStatus.OnLockedLayer);
            }
            st.MarkOpen(obj, mode == OpenMode.ForWrite ? OpenMode.ForWrite : OpenMode.ForRead);
            return obj;
        }

        /// <summary>A write is about to happen: the top transaction keeps the object's state for
        /// its roll-back if it has none yet.</summary>
        internal void RecordWrite(DBObject obj)
        {
            var top = TopState;
            if (top != null && !top.Ended) top.Snapshot(obj);
        }

        internal void EndTransaction(TransactionState st, bool commit)
        {
            if (st.Ended) return;
            TransactionState parent = null;
            if (st.OpenClose) _openClose.Remove(st);
            else
            {
                int idx = _stack.IndexOf(st);
                if (idx >= 0)
                {
                    while (_stack.Count - 1 > idx) EndTransaction(_stack[_stack.Count - 1], false);
                    _stack.RemoveAt(idx);
                }
                parent = st.Parent;
            }

            if (commit && parent != null && !parent.Ended)
            {
                foreach (var kv in st.Opened)
                {
                    var obj = kv.Key;
                    obj._openers?.Remove(st);
                    if (obj._slot == null) continue;
                    bool had = parent.Opened.TryGetValue(obj, out OpenMode pm);
                    parent.Opened[obj] = had && pm == OpenMode.ForWrite ? OpenMode.ForWrite : kv.Value;
                    if (obj._openers == null) obj._openers = new List<TransactionState>();
                    if (!obj._openers.Contains(parent)) obj._openers.Add(parent);
                }
                foreach (var kv in st.Snapshots)
                    if (!parent.Snapshots.ContainsKey(kv.Key) && !parent.AddedSet.Contains(kv.Key))
                        parent.Snapshots[kv.Key] = kv.Value;
                foreach (var obj in st.Added)
                {
                    if (obj._slot == null) continue;
                    if (parent.AddedSet.Add(obj)) parent.Added.Add(obj);
                    parent.Snapshots.Remove(obj);
                }
            }
            else if (commit)
            {
                foreach (var obj in st.Opened.Keys) obj._openers?.Remove(st);
                foreach (var obj in st.Added) obj._newlyOpen = false;
            }
            else
            {
                foreach (var kv in st.Snapshots)
                    if (kv.Key._slot != null) FieldCopier.Restore(kv.Key, kv.Value);
                for (int i = st.Added.Count - 1; i >= 0; i--)
                {
                    var obj = st.Added[i];
                    if (obj._slot != null && ReferenceEquals(obj._slot.Db, this)) RemoveObject(obj);
                }
                foreach (var obj in st.Opened.Keys) obj._openers?.Remove(st);
            }
            st.Ended = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var st in _stack.ToList()) EndTransaction(st, false);
                foreach (var st in _openClose.ToList()) EndTransaction(st, false);
            }
            base.Dispose(disposing);
        }
    }
}
