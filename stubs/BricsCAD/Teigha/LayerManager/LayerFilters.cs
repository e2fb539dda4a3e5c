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

        internal LayerFilterTree() { root = new LayerFilter { Name = "All" }; }

        public LayerFilter Root => root;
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

        public void Add(LayerFilter filter)
        {
            if (filter == null) throw new Exception(ErrorStatus.NullObjectPointer);
            filters.Add(filter);
        }

        public IEnumerator GetEnumerator() => filters.GetEnumerator();
    }
}
