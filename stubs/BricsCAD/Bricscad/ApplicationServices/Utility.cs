// Stand-in for the BricsCAD .NET API (Bricscad.ApplicationServices.Utility): BricsCAD can't be had here.
// SwampCode.cs and TestCode.cs declare the alias `Utility = Bricscad.ApplicationServices.Utility`
// and never use it; the alias only needs a type of that name.
namespace Bricscad.ApplicationServices
{
    /// <summary>Placeholder for the CAD's utility class; nothing in the program calls a member of it.</summary>
    public static partial class Utility
    {
    }
}
