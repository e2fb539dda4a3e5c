// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Teigha.Runtime;

namespace Teigha.DatabaseServices
{
    internal sealed class RefComparer : IEqualityComparer<DBObject>
    {
        internal static readonly RefComparer Instance = new RefComparer();
        public bool Equals(DBObject x, DBObject y) => ReferenceEquals(x, y);
        public int GetHashCode(DBObject obj) => RuntimeHelpers.GetHashCode(obj);
    }

    /// <summary>
    /// The state of one transaction, found from the transaction's UnmanagedObject pointer: a
    /// Transaction rebuilt from that pointer (new Transaction(ptr, autoDelete)) works on the
    /// same state.
    /// </summary>
    internal sealed class TransactionState
    {
        private static readonly Dictionary<IntPtr, TransactionState> Registry = new Dictionary<IntPtr, TransactionState>();
        private static long _nextPtr = 0x10000;

        internal readonly Database Db;
        internal readonly TransactionManager Manager;
        internal readonly bool OpenClose;
        internal readonly IntPtr Ptr;
        internal TransactionState Parent;
        internal bool Ended;
        internal Transaction Wrapper;
        internal readonly Dictionary<DBObject, OpenMode> Opened = new Dictionary<DBObject, OpenMode>(RefComparer.Instance);
        internal readonly Dictionary<DBObject, object[]> Snapshots = new Dictionary<DBObject, object[]>(RefComparer.Instance);
        internal readonly List<DBObject> Added = new List<DBObject>();
        internal readonly HashSet<DBObject> AddedSet = new HashSet<DBObject>(RefComparer.Instance);

        internal TransactionState(Database db, TransactionManager manager, bool openClose)
        {
            Db = db; Manager = manager; OpenClose = openClose;
            lock (Registry)
            {
                Ptr = new IntPtr(_nextPtr++);
                Registry[Ptr] = this;
            }
        }

        internal static TransactionState Find(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero) return null;
            lock (Registry) return Registry.TryGetValue(ptr, out TransactionState s) ? s : null;
        }

        internal void Unregister()
        {
            lock (Registry) Registry.Remove(Ptr);
        }

        internal void MarkOpen(DBObject obj, OpenMode mode)
        {
            bool had = Opened.TryGetValue(obj, out OpenMode old);
            OpenMode m = had && old == OpenMode.ForWrite ? OpenMode.ForWrite : mode;
            Opened[obj] = m;
            if (obj._openers == null) obj._openers = new List<TransactionState>();
            if (!obj._openers.Contains(this)) obj._openers.Add(this);
            if (m == OpenMode.ForWrite) Snapshot(obj);
        }

        /// <summary>Keeps the object's fields as they were before this transaction changed it.</summary>
        internal void Snapshot(DBObject obj)
        {
            if (AddedSet.Contains(obj) || Snapshots.ContainsKey(obj)) return;
            Snapshots[obj] = FieldCopier.Capture(obj);
        }

        internal void AddNew(DBObject obj)
        {
            if (AddedSet.Add(obj)) Added.Add(obj);
            Snapshots.Remove(obj);
            MarkOpen(obj, OpenMode.ForWrite);
        }
    }

    public partial class Transaction : DisposableWrapper
    {
        internal Transaction(TransactionState state) : base(state.Ptr, true)
        {
            state.Wrapper = this;
        }

        /// <summary>Wraps the transaction whose pointer is given (see Interop.DetachUnmanagedObject).</summary>
        protected internal Transaction(IntPtr unmanagedObject, bool autoDelete) : base(unmanagedObject, autoDelete)
        {
            var st = TransactionState.Find(unmanagedObject);
            if (st != null) st.Wrapper = this;
        }

        internal TransactionState State => TransactionState.Find(UnmanagedObject);

        private TransactionState LiveState
        {
            get
            {
                var st = State;
                if (st == null || st.Ended) throw new Runtime.Exception(ErrorStatus.InvalidOpenState, "The transaction has ended.");
                return st;
            }
        }

        public TransactionManager TransactionManager => State?.Manager;

        public virtual DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);

        public virtual DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => GetObject(id, mode, openErased, false);

        public virtual DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            var st = LiveState;
            return st.Db.OpenObject(st, id, mode, openErased, forceOpenOnLockedLayer);
        }

        /// <summary>Hands a newly added object to the transaction (add=false takes it back out of
        /// the database).</summary>
        public virtual void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            var st = LiveState;
            if (obj == null) throw new Runtime.Exception(ErrorStatus.NullObjectPointer);
            if (add)
            {
                if (obj._slot == null) throw new Runtime.Exception(ErrorStatus.NotInDatabase);
                if (obj._newlyOpen) st.AddNew(obj);
            }
            else if (obj._slot != null && obj._newlyOpen)
            {
                obj._slot.Db.RemoveObject(obj);
            }
        }

        public virtual void Commit()
        {
            var st = State;
            if (st == null || st.Ended) return;
            st.Db.EndTransaction(st, true);
        }

        public virtual void Abort()
        {
            var st = State;
            if (st == null || st.Ended) return;
            st.Db.EndTransaction(st, false);
        }

        /// <summary>Disposing a transaction that was not committed aborts it.</summary>
        protected override void Dispose(bool disposing)
        {
            var st = State;
            if (st != null)
            {
                if (!st.Ended) st.Db.EndTransaction(st, false);
                st.Unregister();
                if (ReferenceEquals(st.Wrapper, this)) st.Wrapper = null;
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>A transaction outside the nesting of the others (objects opened and closed one by one).</summary>
    public partial class OpenCloseTransaction : Transaction
    {
        internal OpenCloseTransaction(TransactionState state) : base(state) { }
    }

    public partial class TransactionManager : RXObject
    {
        [NonSerialized] private readonly Database _db;

        protected internal TransactionManager(Database database) { _db = database; }

        public virtual Transaction StartTransaction() => _db.BeginTransaction(this, false);

        public virtual OpenCloseTransaction StartOpenCloseTransaction() => (OpenCloseTransaction)_db.BeginTransaction(this, true);

        /// <summary>Nothing is drawn by the stand-in: there is nothing to flush.</summary>
        public virtual void QueueForGraphicsFlush() { }

        public Transaction TopTransaction => _db.TopState?.Wrapper ?? (_db.TopState == null ? null : new Transaction(_db.TopState.Ptr, false));
    }
}
