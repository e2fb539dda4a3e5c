// Stand-in for the BricsCAD .NET API (Teigha.GraphicsInterface): plain in-memory replacement, BricsCAD can't be had here.
namespace Teigha.GraphicsInterface
{
    /// <summary>How a transient is drawn. The stand-in draws nothing; the mode is only recorded.</summary>
    public enum TransientDrawingMode
    {
        Main = 0,
        Sprite = 1,
        DirectShortTerm = 2,
        Highlight = 3,
        DirectTopmost = 4,
        Contrast = 5
    }
}
