// Stand-in for the BricsCAD .NET API (Bricscad.Internal): BricsCAD can't be had here.
// The program imports this namespace (Forms/FastSelectForm.cs) but uses nothing from it; the
// namespace only has to exist, so it holds one internal marker type.
namespace Bricscad.Internal
{
    internal static class NamespaceMarker { }
}
