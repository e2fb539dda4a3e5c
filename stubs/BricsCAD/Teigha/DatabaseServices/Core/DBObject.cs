// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections;
using System.Collections.Generic;
using Teigha.GraphicsInterface;
using Teigha.Runtime;

namespace Teigha.DatabaseServices
{
    public enum OpenMode
    {
        ForRead = 0,
        ForWrite = 1,
        ForNotify = 2,
    }

    /// <summary>
    /// Base of every database object. Its state is its instance fields (saved to drawings,
    /// snapshotted for Abort and copied for clones by reflection); the fields below marked
    /// [NonSerialized] are the database's bookkeeping.
    /// </summary>
    public abstract partial class DBObject : Drawable
    {
        [NonSerialized] internal DbSlot _slot;
        [NonSerialized] internal ObjectId _ownerId;
        /// <summary>Added to a database and still open for write from that (no transaction
        /// closed it yet).</summary>
        [NonSerialized] internal bool _newlyOpen;
        /// <summary>Transactions in which the object is open (any mode).</summary>
        [NonSerialized] internal List<TransactionState> _openers;

        private bool erased;
        private List<TypedValue> xdata;
        private ObjectId extensionDictionary;

        protected DBObject() { }

        public ObjectId ObjectId => _slot == null || _slot.Removed ? ObjectId.Null : new ObjectId(_slot);

        public ObjectId Id => ObjectId;

        public Database Database => _slot == null || _slot.Removed ? null : _slot.Db;

        public Handle Handle => _slot == null ? new Handle(0) : new Handle(_slot.Handle);

        public ObjectId OwnerId => _ownerId;

        public bool IsErased => erased;

        public bool IsWriteEnabled
        {
            get
            {
                if (_slot == null || _newlyOpen) return true;
                if (_openers == null) return false;
                foreach (var s in _openers)
                    if (!s.Ended && s.Opened.TryGetValue(this, out OpenMode m) && m == OpenMode.ForWrite) return true;
                return false;
            }
        }

        /// <summary>Throws NotOpenForWrite when the object is in a database and not open for
        /// write; otherwise records the coming change for the top transaction's roll-back.</summary>
        protected internal void AssertWriteEnabled()
        {
            if (_slot == null) return;
            if (!IsWriteEnabled) throw new Runtime.Exception(ErrorStatus.NotOpenForWrite);
            _slot.Db.RecordWrite(this);
        }

        public void UpgradeOpen()
        {
            if (_slot == null || _newlyOpen) return;
            TransactionState st = InnermostOpener();
            if (st == null) throw new Runtime.Exception(ErrorStatus.InvalidOpenState);
            if (IsWriteEnabled) return;
            if (this is Entity ent && ent.LayerId.Target is LayerTableRecord layer && layer.IsLocked)
                throw new Runtime.Exception(ErrorStatus.OnLockedLayer);
            st.MarkOpen(this, OpenMode.ForWrite);
        }

        internal TransactionState InnermostOpener()
        {
            if (_openers == null) return null;
            for (int i = _openers.Count - 1; i >= 0; i--)
                if (!_openers[i].Ended) return _openers[i];
            return null;
        }

        public void Erase() => Erase(true);

        public void Erase(bool erasing)
        {
            if (erased == erasing) return;
            AssertWriteEnabled();
            erased = erasing;
            // A block reference's attributes go with it.
            if (this is BlockReference insert)
                foreach (ObjectId id in insert.AttributeIds)
                    if (EntDb.Open(id) is DBObject attribute) { _slot?.Db.RecordWrite(attribute); attribute.erased = erasing; }
        }

        internal void SetErasedInternal(bool value) => erased = value;

        // ---- XData ----

        /// <summary>All application sections: (1001, app) followed by that app's values.</summary>
        public ResultBuffer XData
        {
            get
            {
                if (xdata == null || xdata.Count == 0) return null;
                return new ResultBuffer(xdata.ToArray());
            }
            set
            {
                AssertWriteEnabled();
                xdata = XDataRules.Merge(xdata, value, Database);
            }
        }

        public ResultBuffer GetXDataForApplication(string applicationName)
        {
            if (xdata == null || applicationName == null) return null;
            var section = XDataRules.Section(xdata, applicationName);
            return section == null ? null : new ResultBuffer(section.ToArray());
        }

        // ---- extension dictionary ----

        internal ObjectId ExtensionDictionaryRaw { get => extensionDictionary; set => extensionDictionary = value; }

        /// <summary>Called once the object has its id in a database.</summary>
        internal virtual void OnAddedToDatabase() { }

        /// <summary>Called after a drawing was read (drops references to objects that aren't there).</summary>
        internal virtual void AfterLoad() { }

        /// <summary>A deep copy that is in no database (no extension dictionary, not erased).</summary>
        public override object Clone()
        {
            var copy = (DBObject)base.Clone();
            copy.extensionDictionary = ObjectId.Null;
            copy.erased = false;
            return copy;
        }
    }

    public partial class DBObjectCollection : DisposableWrapper, IList
    {
        private readonly List<DBObject> _items = new List<DBObject>();

        public DBObjectCollection() { }

        public int Count => _items.Count;

        public DBObject this[int index]
        {
            get
            {
                if (index < 0 || index >= _items.Count) throw new Runtime.Exception(ErrorStatus.InvalidIndex);
                return _items[index];
            }
        }

        public int Add(DBObject value) { _items.Add(value); return _items.Count - 1; }

        public IEnumerator GetEnumerator() => _items.GetEnumerator();

        object IList.this[int index] { get => this[index]; set => _items[index] = (DBObject)value; }
        bool IList.IsReadOnly => false;
        bool IList.IsFixedSize => false;
        int IList.Add(object value) => Add((DBObject)value);
        bool IList.Contains(object value) => value is DBObject o && _items.Contains(o);
        int IList.IndexOf(object value) => value is DBObject o ? _items.IndexOf(o) : -1;
        void IList.Insert(int index, object value) => _items.Insert(index, (DBObject)value);
        void IList.Remove(object value) { if (value is DBObject o) _items.Remove(o); }
        void IList.RemoveAt(int index) => _items.RemoveAt(index);
        void IList.Clear() => _items.Clear();
        void ICollection.CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => this;
    }
}
