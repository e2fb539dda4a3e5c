// Stand-in for the BricsCAD .NET API (Bricscad.DatabaseServices): BricsCAD can't be had here.
// The program imports this namespace (SwampCode.cs, TestCode.cs) but uses nothing from it; the
// namespace only has to exist, so it holds one internal marker type.
namespace Bricscad.DatabaseServices
{
    internal static class NamespaceMarker { }
}
