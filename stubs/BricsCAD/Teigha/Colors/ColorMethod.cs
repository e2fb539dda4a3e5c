// Stand-in for the BricsCAD .NET API (Teigha.Colors): plain in-memory replacement, BricsCAD can't be had here.
namespace Teigha.Colors
{
    /// <summary>How a colour is given.</summary>
    public enum ColorMethod : byte
    {
        ByLayer = 192,
        ByBlock = 193,
        ByColor = 194,
        ByAci = 195,
        ByPen = 196,
        Foreground = 197,
        LayerOff = 198,
        LayerFrozen = 199,
        None = 200
    }
}
