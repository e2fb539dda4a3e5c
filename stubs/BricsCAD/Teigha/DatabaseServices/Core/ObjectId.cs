// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Teigha.Runtime;

namespace Teigha.DatabaseServices
{
    /// <summary>The database's record of one object: its handle and the live object.</summary>
    internal sealed class DbSlot
    {
        private static int _nextSerial = 1;
        internal readonly Database Db;
        internal readonly long Handle;
        internal readonly int Serial;
        internal DBObject Obj;
        internal bool Removed;

        internal DbSlot(Database db, long handle, DBObject obj)
        {
            Db = db; Handle = handle; Obj = obj;
            Serial = System.Threading.Interlocked.Increment(ref _nextSerial);
        }
    }

    public partial struct Handle : IEquatable<Handle>
    {
        private readonly long _value;

        public Handle(long value) { _value = value; }

        public long Value => _value;

        public bool Equals(Handle other) => _value == other._value;
        public override bool Equals(object obj) => obj is Handle h && h._value == _value;
        public override int GetHashCode() => _value.GetHashCode();

        /// <summary>Upper-case hexadecimal, as the CAD shows handles ("1A3").</summary>
        public override string ToString() => _value.ToString("X", CultureInfo.InvariantCulture);
    }

    public partial struct ObjectId : IComparable<ObjectId>, IEquatable<ObjectId>
    {
        [NonSerialized] internal readonly DbSlot Slot;

        internal ObjectId(DbSlot slot) { Slot = slot; }

        public static ObjectId Null => default(ObjectId);

        public bool IsNull => Slot == null;

        public bool IsValid => Slot != null && !Slot.Removed && Slot.Obj != null;

        public bool IsErased => IsValid && Slot.Obj.IsErased;

        /// <summary>Erased itself, or owned (directly or further up) by an erased object.</summary>
        public bool IsEffectivelyErased
        {
            get
            {
                if (!IsValid) return false;
                DBObject o = Slot.Obj;
                for (int guard = 0; o != null && guard < 64; guard++)
                {
                    if (o.IsErased) return true;
                    ObjectId owner = o.OwnerId;
                    if (!owner.IsValid) break;
                    o = owner.Slot.Obj;
                }
                return false;
            }
        }

        public RXClass ObjectClass => IsValid ? RXObject.GetClass(Slot.Obj.GetType()) : null;

        public Database Database => Slot?.Db;

        public Handle Handle => Slot == null ? new Handle(0) : new Handle(Slot.Handle);

        /// <summary>Opens the object in the top transaction of its database.</summary>
        public DBObject GetObject(OpenMode mode)
        {
            if (Slot == null) throw new Runtime.Exception(ErrorStatus.NullObjectId);
            Transaction top = Slot.Db.TransactionManager.TopTransaction;
            if (top == null) throw new Runtime.Exception(ErrorStatus.NoActiveTransactions);
            return top.GetObject(this, mode);
        }

        public int CompareTo(ObjectId other)
        {
            int a = Slot == null ? 0 : Slot.Serial, b = other.Slot == null ? 0 : other.Slot.Serial;
            return a.CompareTo(b);
        }

        public bool Equals(ObjectId other) => ReferenceEquals(Slot, other.Slot);
        public override bool Equals(object obj) => obj is ObjectId o && ReferenceEquals(o.Slot, Slot);
        public override int GetHashCode() => Slot == null ? 0 : Slot.Serial;
        public static bool operator ==(ObjectId a, ObjectId b) => ReferenceEquals(a.Slot, b.Slot);
        public static bool operator !=(ObjectId a, ObjectId b) => !ReferenceEquals(a.Slot, b.Slot);

        /// <summary>"(n)" with a number unique to the object, as the CAD prints ids.</summary>
        public override string ToString() => "(" + (Slot == null ? 0 : Slot.Serial).ToString(CultureInfo.InvariantCulture) + ")";

        internal DBObject Target => IsValid ? Slot.Obj : null;
    }

    public partial class ObjectIdCollection : DisposableWrapper, IList
    {
        private readonly List<ObjectId> _ids = new List<ObjectId>();

        public ObjectIdCollection() { }

        public ObjectIdCollection(ObjectId[] ids) { if (ids != null) _ids.AddRange(ids); }

        public int Count => _ids.Count;

        public ObjectId this[int index]
        {
            get { CheckIndex(index); return _ids[index]; }
        }

        private void CheckIndex(int index)
        {
            if (index < 0 || index >= _ids.Count) throw new Runtime.Exception(ErrorStatus.InvalidIndex);
        }

        public int Add(ObjectId value) { _ids.Add(value); return _ids.Count - 1; }

        public bool Contains(ObjectId value) => _ids.Contains(value);

        public void CopyTo(ObjectId[] array, int index) => _ids.CopyTo(array, index);

        public IEnumerator GetEnumerator() => _ids.GetEnumerator();

        object IList.this[int index] { get => this[index]; set { CheckIndex(index); _ids[index] = (ObjectId)value; } }
        bool IList.IsReadOnly => false;
        bool IList.IsFixedSize => false;
        int IList.Add(object value) => Add((ObjectId)value);
        bool IList.Contains(object value) => value is ObjectId id && Contains(id);
        int IList.IndexOf(object value) => value is ObjectId id ? _ids.IndexOf(id) : -1;
        void IList.Insert(int index, object value) => _ids.Insert(index, (ObjectId)value);
        void IList.Remove(object value) { if (value is ObjectId id) _ids.Remove(id); }
        void IList.RemoveAt(int index) { CheckIndex(index); _ids.RemoveAt(index); }
        void IList.Clear() => _ids.Clear();
        void ICollection.CopyTo(Array array, int index) => ((ICollection)_ids).CopyTo(array, index);
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => this;
    }
}
