// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices.Filters): plain in-memory replacement, BricsCAD can't be had here.
namespace Teigha.DatabaseServices.Filters
{
    /// <summary>Base of the spatial/layer index filters; the program only names the type.</summary>
    public abstract partial class Filter : DBObject
    {
        protected Filter() { }
    }
}
