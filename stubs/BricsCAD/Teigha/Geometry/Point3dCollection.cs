// Stand-in for the BricsCAD .NET API (Teigha.Geometry): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Teigha.Geometry
{
    /// <summary>
    /// An ordered list of points (IList, enumerates Point3d, collection initializers work).
    /// Contains(Point3d, Tolerance) is not a member here: the plug-in supplies it as an extension method.
    /// </summary>
    public partial class Point3dCollection : IList
    {
        private List<Point3d> points = new List<Point3d>();

        public Point3dCollection()
        {
        }

        public Point3dCollection(Point3d[] points)
        {
            if (points == null) throw new ArgumentNullException(nameof(points));
            this.points.AddRange(points);
        }

        public int Count => points.Count;

        public Point3d this[int index]
        {
            get => points[CheckIndex(index)];
            set => points[CheckIndex(index)] = value;
        }

        public int Add(Point3d value)
        {
            points.Add(value);
            return points.Count - 1;
        }

        /// <summary>True when the collection holds a point equal to this one within the global tolerance.</summary>
        public bool Contains(Point3d value) => IndexOf(value) >= 0;

        /// <summary>The index of the first point equal to this one within the global tolerance, or -1.</summary>
        public int IndexOf(Point3d value)
        {
            for (int i = 0; i < points.Count; i++)
                if (points[i].IsEqualTo(value)) return i;
            return -1;
        }

        public void Insert(int index, Point3d value)
        {
            if (index < 0 || index > points.Count) throw new ArgumentOutOfRangeException(nameof(index));
            points.Insert(index, value);
        }

        public void Remove(Point3d value)
        {
            int i = IndexOf(value);
            if (i >= 0) points.RemoveAt(i);
        }

        public void RemoveAt(int index) => points.RemoveAt(CheckIndex(index));

        public void Clear() => points.Clear();

        public IEnumerator GetEnumerator() => points.GetEnumerator();

        private int CheckIndex(int index)
        {
            if (index < 0 || index >= points.Count) throw new ArgumentOutOfRangeException(nameof(index));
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
            set => this[index] = (Point3d)value;
        }

        int IList.Add(object value) => Add((Point3d)value);
        bool IList.Contains(object value) => value is Point3d p && Contains(p);
        int IList.IndexOf(object value) => value is Point3d p ? IndexOf(p) : -1;
        void IList.Insert(int index, object value) => Insert(index, (Point3d)value);
        void IList.Remove(object value)
        {
            if (value is Point3d p) Remove(p);
        }

        void ICollection.CopyTo(Array array, int index)
        {
            foreach (Point3d p in points) array.SetValue(p, index++);
        }

        #endregion
    }
}
