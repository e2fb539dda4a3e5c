// Stand-in for the BricsCAD .NET API (Bricscad.Windows context menus): plain in-memory objects the host can
// list and run. BricsCAD can't be had here.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Bricscad.Windows
{
    /// <summary>A right-click menu item.</summary>
    public partial class MenuItem
    {
        public MenuItem(string value) { Text = value; }

        public string Text { get; set; }

        /// <summary>Raised when the item is chosen.</summary>
        public event EventHandler Click;

        /// <summary>Chooses the item (stand-in internal: the host's way to click it).</summary>
        internal void PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The items of a context menu.</summary>
    public partial class MenuItemCollection : IList, IEnumerable
    {
        private readonly List<MenuItem> items = new List<MenuItem>();

        internal MenuItemCollection() { }

        public int Add(MenuItem value)
        {
            items.Add(value);
            return items.Count - 1;
        }

        public int Count => items.Count;
        public IEnumerator GetEnumerator() => items.GetEnumerator();

        int IList.Add(object value) => Add((MenuItem)value);
        object IList.this[int index] { get => items[index]; set => items[index] = (MenuItem)value; }
        public void Clear() => items.Clear();
        bool IList.Contains(object value) => items.Contains(value as MenuItem);
        int IList.IndexOf(object value) => items.IndexOf(value as MenuItem);
        void IList.Insert(int index, object value) => items.Insert(index, (MenuItem)value);
        void IList.Remove(object value) => items.Remove(value as MenuItem);
        public void RemoveAt(int index) => items.RemoveAt(index);
        bool IList.IsFixedSize => false;
        bool IList.IsReadOnly => false;
        void ICollection.CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => this;
    }

    /// <summary>Items added to the CAD's right-click menu.</summary>
    public partial class ContextMenuExtension : IDisposable
    {
        public ContextMenuExtension() { }

        public MenuItemCollection MenuItems { get; } = new MenuItemCollection();

        public void Dispose() { }
    }
}
