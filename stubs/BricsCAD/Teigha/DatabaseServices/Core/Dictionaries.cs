// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Teigha.Runtime;

namespace Teigha.DatabaseServices
{
    public partial struct DBDictionaryEntry
    {
        private readonly string _key;
        private readonly ObjectId _value;

        public DBDictionaryEntry(string key, ObjectId value) { _key = key; _value = value; }

        public string Key => _key;

        public ObjectId Value => _value;
    }

    /// <summary>A dictionary of objects by name (keys case-insensitive, kept in sorted order;
    /// entries whose object is erased are skipped).</summary>
    public partial class DBDictionary : DBObject, IEnumerable
    {
        /// <summary>One entry, as saved in a drawing: { key = "NAME" value = #handle }.</summary>
        internal sealed class Entry
        {
            internal string key;
            internal ObjectId value;
        }

        private List<Entry> entries = new List<Entry>();

        public DBDictionary() { }

        private Entry FindEntry(string key) =>
            key == null ? null : entries.FirstOrDefault(e => string.Equals(e.key, key, StringComparison.OrdinalIgnoreCase) && e.value.IsValid && !e.value.IsErased);

        internal ObjectId Find(string key) => FindEntry(key)?.value ?? ObjectId.Null;

        private IEnumerable<Entry> Live => entries.Where(e => e.value.IsValid && !e.value.IsErased);

        public int Count => Live.Count();

        public bool Contains(string key) => FindEntry(key) != null;

        public ObjectId GetAt(string key)
        {
            var e = FindEntry(key);
            if (e == null) throw new Runtime.Exception(ErrorStatus.KeyNotFound);
            return e.value;
        }

        /// <summary>Puts the object under the key (adding it to the database if it is new); an
        /// object already under that key is erased.</summary>
        public ObjectId SetAt(string searchKey, DBObject newValue)
        {
            if (newValue == null) throw new Runtime.Exception(ErrorStatus.NullObjectPointer);
            if (string.IsNullOrEmpty(searchKey)) throw new Runtime.Exception(ErrorStatus.InvalidKey);
            AssertWriteEnabled();
            var db = Database;
            if (db == null) throw new Runtime.Exception(ErrorStatus.NotInDatabase);
            ObjectId id;
            if (newValue.Database == null) id = db.AddObject(newValue, ObjectId);
            else
            {
                if (newValue.Database != db) throw new Runtime.Exception(ErrorStatus.WrongDatabase);
                id = newValue.ObjectId;
                newValue._ownerId = ObjectId;
            }
            var old = entries.FirstOrDefault(e => string.Equals(e.key, searchKey, StringComparison.OrdinalIgnoreCase));
            if (old != null)
            {
                if (old.value != id && old.value.IsValid && !old.value.IsErased)
                {
                    var oldObj = old.value.Target;
                    db.RecordWrite(oldObj);
                    oldObj.SetErasedInternal(true);
                }
                entries.Remove(old);
            }
            Insert(new Entry { key = searchKey, value = id });
            return id;
        }

        private void Insert(Entry entry)
        {
            int i = 0;
            while (i < entries.Count && string.Compare(entries[i].key, entry.key, StringComparison.OrdinalIgnoreCase) < 0) i++;
            entries.Insert(i, entry);
        }

        internal void SetRaw(string key, ObjectId id)
        {
            entries.RemoveAll(e => string.Equals(e.key, key, StringComparison.OrdinalIgnoreCase));
            Insert(new Entry { key = key, value = id });
        }

        /// <summary>Takes the entry out of the dictionary (the object itself stays).</summary>
        public ObjectId Remove(string key)
        {
            AssertWriteEnabled();
            var e = FindEntry(key);
            if (e == null) throw new Runtime.Exception(ErrorStatus.KeyNotFound);
            entries.Remove(e);
            return e.value;
        }

        /// <summary>The entries (key and object id), in key order.</summary>
        public IEnumerator<DBDictionaryEntry> GetEnumerator() => Live.Select(e => new DBDictionaryEntry(e.key, e.value)).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override void AfterLoad() => entries.RemoveAll(e => e == null || e.key == null || !e.value.IsValid);

        internal IEnumerable<KeyValuePair<string, ObjectId>> RawEntries => entries.Select(e => new KeyValuePair<string, ObjectId>(e.key, e.value));
    }

    /// <summary>A record of typed values kept in a dictionary.</summary>
    public partial class Xrecord : DBObject
    {
        private List<TypedValue> data = new List<TypedValue>();

        public Xrecord() { }

        /// <summary>The values; each is stored in its group code's type (70 → short, 40 → double, ...).</summary>
        public ResultBuffer Data
        {
            get => data == null || data.Count == 0 ? null : new ResultBuffer(data.ToArray());
            set
            {
                AssertWriteEnabled();
                data = value == null ? new List<TypedValue>() : value.Values.Select(GroupCodes.Normalize).ToList();
            }
        }
    }

    /// <summary>A named group of entities, kept in the group dictionary.</summary>
    public partial class Group : DBObject
    {
        private string description = "";
        private bool selectable = true;
        private List<ObjectId> entities = new List<ObjectId>();

        public Group() { }

        public Group(string description, bool selectable)
        {
            this.description = description ?? "";
            this.selectable = selectable;
        }

        private void CheckIds(ObjectIdCollection ids)
        {
            if (ids == null) throw new Runtime.Exception(ErrorStatus.NullObjectPointer);
            foreach (ObjectId id in ids)
            {
                if (id.IsNull) throw new Runtime.Exception(ErrorStatus.NullObjectId);
                if (!id.IsValid) throw new Runtime.Exception(ErrorStatus.WasErased);
                if (Database != null && id.Database != Database) throw new Runtime.Exception(ErrorStatus.WrongDatabase);
                if (!(id.Target is Entity)) throw new Runtime.Exception(ErrorStatus.WrongObjectType);
            }
        }

        public void InsertAt(int index, ObjectIdCollection ids)
        {
            AssertWriteEnabled();
            CheckIds(ids);
            if (index < 0 || index > entities.Count) throw new Runtime.Exception(ErrorStatus.InvalidIndex);
            int i = index;
            foreach (ObjectId id in ids)
                if (!entities.Contains(id)) entities.Insert(i++, id);
        }

        /// <summary>The ids of the group's entities that are not erased, in group order.</summary>
        public ObjectId[] GetAllEntityIds() => entities.Where(id => id.IsValid && !id.IsErased).ToArray();

        internal override void AfterLoad() => entities.RemoveAll(id => !id.IsValid);
    }

    /// <summary>The draw order of a block's entities (first drawn first; "top" is drawn last).
    /// Entities not yet ordered follow in the block's own order.</summary>
    public partial class DrawOrderTable : DBObject
    {
        private List<ObjectId> sortOrder = new List<ObjectId>();

        public DrawOrderTable() { }

        /// <summary>All the block's entities in drawing order.</summary>
        internal List<ObjectId> FullOrder()
        {
            var btr = OwnerId.Target as BlockTableRecord;
            var inBlock = btr == null ? new List<ObjectId>() : btr.EntitiesRaw.Where(id => id.IsValid && !id.IsErased).ToList();
            var set = new HashSet<ObjectId>(inBlock);
            var result = sortOrder.Where(id => set.Contains(id)).Distinct().ToList();
            var placed = new HashSet<ObjectId>(result);
            result.AddRange(inBlock.Where(id => !placed.Contains(id)));
            return result;
        }

        private List<ObjectId> Moving(ObjectIdCollection ids, List<ObjectId> order)
        {
            if (ids == null) throw new Runtime.Exception(ErrorStatus.NullObjectPointer);
            var moving = new List<ObjectId>();
            foreach (ObjectId id in ids)
            {
                if (!order.Contains(id)) throw new Runtime.Exception(ErrorStatus.InvalidInput);
                if (!moving.Contains(id)) moving.Add(id);
            }
            return moving;
        }

        public void MoveToTop(ObjectIdCollection ids)
        {
            AssertWriteEnabled();
            var order = FullOrder();
            var moving = Moving(ids, order);
            order.RemoveAll(moving.Contains);
            order.AddRange(moving);
            sortOrder = order;
        }

        public void MoveToBottom(ObjectIdCollection ids)
        {
            AssertWriteEnabled();
            var order = FullOrder();
            var moving = Moving(ids, order);
            order.RemoveAll(moving.Contains);
            order.InsertRange(0, moving);
            sortOrder = order;
        }

        public void MoveAbove(ObjectIdCollection ids, ObjectId target)
        {
            AssertWriteEnabled();
            var order = FullOrder();
            var moving = Moving(ids, order);
            if (!order.Contains(target) || moving.Contains(target)) throw new Runtime.Exception(ErrorStatus.InvalidInput);
            order.RemoveAll(moving.Contains);
            order.InsertRange(order.IndexOf(target) + 1, moving);
            sortOrder = order;
        }

        internal override void AfterLoad() => sortOrder.RemoveAll(id => !id.IsValid);
    }
}
