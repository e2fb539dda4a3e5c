// Stand-in for the BricsCAD .NET API (Teigha.GraphicsInterface.Drawable): plain in-memory replacement, BricsCAD can't be had here.
using Teigha.Runtime;

namespace Teigha.GraphicsInterface
{
    /// <summary>Anything that can draw itself. Nothing is drawn by the stand-in; WorldDraw
    /// reports that the object drew itself completely.</summary>
    public abstract partial class Drawable : RXObject
    {
        protected Drawable() { }

        public virtual bool WorldDraw(WorldDraw wd) => true;
    }
}
