// Stand-in for the BricsCAD .NET API (Teigha.Geometry): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Teigha.Geometry
{
    /// <summary>An ordered list of integers (IList, enumerates int, collection initializers work).</summary>
    public partial class IntegerCollection : IList
    {
        private List<int> values = new List<int>();

        public IntegerCollection()
        {
        }

        public int Count => values.Count;

        public int this[int index]
        {
            get => values[CheckIndex(index)];
            set => values[CheckIndex(index)] = value;
        }

        public int Add(int value)
        {
            values.Add(value);
            return values.Count - 1;
        }

        public bool Contains(int value) => values.Contains(value);
        public int IndexOf(int value) => values.IndexOf(value);

        public void Insert(int index, int value)
        {
            if (index < 0 || index > values.Count) throw new ArgumentOutOfRangeException(nameof(index));
            values.Insert(index, value);
        }

        public void Remove(int value) => values.Remove(value);
        public void RemoveAt(int index) => values.RemoveAt(CheckIndex(index));
        public void Clear() => values.Clear();

        public IEnumerator GetEnumerator() => values.GetEnumerator();

        private int CheckIndex(int index)
        {
            if (index < 0 || index >= values.Count) throw new ArgumentOutOfRangeException(nameof(index));
            return index;
        }

        #region IList (object)

        bool IList.IsFixedSize => false;
        bool IList.IsReadOnly => false;
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => this;

        object IList.this[int index]
        {
            get => this[index];
            set => this[index] = Convert.ToInt32(value);
        }

        int IList.Add(object value) => Add(Convert.ToInt32(value));
        bool IList.Contains(object value) => value is int i && Contains(i);
        int IList.IndexOf(object value) => value is int i ? IndexOf(i) : -1;
        void IList.Insert(int index, object value) => Insert(index, Convert.ToInt32(value));
        void IList.Remove(object value)
        {
            if (value is int i) Remove(i);
        }

        void ICollection.CopyTo(Array array, int index)
        {
            foreach (int i in values) array.SetValue(i, index++);
        }

        #endregion
    }
}
