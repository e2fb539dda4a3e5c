// Stand-in for the BricsCAD .NET API (Teigha.LayerManager): plain in-memory replacement, BricsCAD can't be had here.
using System.Collections;
using System.Collections.Generic;
using Teigha.Runtime;

namespace Teigha.LayerManager
{
    /// <summary>The layer filters of a drawing (Database.LayerFilters).</summary>
    public partial class LayerFilterTree : RXObject
    {
        private LayerFilter root;
        private LayerFilter current;

        public LayerFilterTree() : this(new LayerFilter { Name = "All" }, null) { }

        public LayerFilterTree(LayerFilter root, LayerFilter current)
        {
            this.root = root;
            this.current = current;
        }

        public LayerFilter Root => root;

        public LayerFilter Current => current;
    }

    /// <summary>A named layer filter with its expression (e.g. NAME=="ABC*") and sub-filters.</summary>
    public partial class LayerFilter : RXObject
    {
        private string name = "";
        private string filterExpression = "";
        private LayerFilterCollection nestedFilters = new LayerFilterCollection();

        public LayerFilter() { }

        public string Name { get => name; set => name = value ?? ""; }

        public string FilterExpression { get => filterExpression; set => filterExpression = value ?? ""; }

        public LayerFilterCollection NestedFilters => nestedFilters;
    }

    public partial class LayerFilterCollection : IEnumerable
    {
        private List<LayerFilter> filters = new List<LayerFilter>();

        public LayerFilterCollection() { }

        public int Count => filters.Count;

        public LayerFilter this[int index] => filters[index];

        public void Add(LayerFilter filter)
        {
            if (filter == null) throw new Exception(ErrorStatus.NullObjectPointer);
            filters.Add(filter);
        }

        public void Remove(LayerFilter filter) => filters.Remove(filter);

        public IEnumerator GetEnumerator() => filters.GetEnumerator();
    }
}
