// Stand-in for the BricsCAD .NET API (Teigha.GraphicsInterface): plain in-memory replacement, BricsCAD can't be had here.
// There is no screen: drawing calls are inert, they only keep track of what was handed to them.
using System.Collections.Generic;
using Teigha.Colors;
using Teigha.Geometry;
using Teigha.Runtime;

namespace Teigha.GraphicsInterface
{
    /// <summary>Traits (colour) applied to what is drawn next.</summary>
    public partial class SubEntityTraits : RXObject
    {
        private EntityColor _trueColor;
        private short _color = 256;

        protected internal SubEntityTraits() { }

        public EntityColor TrueColor { get { return _trueColor; } set { _trueColor = value; } }
    }

    /// <summary>Drawing context shared by world and viewport drawing.</summary>
    public abstract partial class CommonDraw : RXObject
    {
        private readonly SubEntityTraits _traits = new SubEntityTraits();

        protected internal CommonDraw() { }

        public SubEntityTraits SubEntityTraits { get { return _traits; } }
    }

    /// <summary>Geometry sink. Nothing is drawn; the drawables and the model transform stack are tracked.</summary>
    public partial class Geometry : RXObject
    {
        private readonly Stack<Matrix3d> _transforms = new Stack<Matrix3d>();
        private readonly List<Drawable> _drawn = new List<Drawable>();

        protected internal Geometry() { }

        public bool Draw(Drawable value)
        {
            if (value == null) return false;
            _drawn.Add(value);
            return true;
        }

        public bool PushModelTransform(Matrix3d matrix)
        {
            _transforms.Push(matrix);
            return true;
        }

        public bool PopModelTransform()
        {
            if (_transforms.Count == 0) return false;
            _transforms.Pop();
            return true;
        }
    }

    /// <summary>World geometry sink.</summary>
    public partial class WorldGeometry : Geometry
    {
        protected internal WorldGeometry() { }
    }

    /// <summary>World drawing context handed to WorldDraw (the jig runner in the host makes one).</summary>
    public partial class WorldDraw : CommonDraw
    {
        private readonly WorldGeometry _geometry = new WorldGeometry();

        protected internal WorldDraw() { }

        public WorldGeometry Geometry { get { return _geometry; } }
    }

    /// <summary>Transient graphics: a list of what is shown; nothing is drawn.</summary>
    public partial class TransientManager : RXObject
    {
        private sealed class Entry
        {
            internal Drawable Drawable;
            internal TransientDrawingMode Mode;
            internal int SubDrawingMode;
        }

        private static readonly TransientManager _current = new TransientManager();
        private readonly List<Entry> _entries = new List<Entry>();

        protected internal TransientManager() { }

        public static TransientManager CurrentTransientManager { get { return _current; } }

        public bool AddTransient(Drawable drawable, TransientDrawingMode mode, int subDrawingMode, IntegerCollection viewportNumbers)
        {
            if (drawable == null) return false;
            _entries.Add(new Entry { Drawable = drawable, Mode = mode, SubDrawingMode = subDrawingMode });
            return true;
        }

        public void UpdateTransient(Drawable drawable, IntegerCollection viewportNumbers)
        {
            // Nothing to redraw: the drawable itself already holds its new state.
        }

        public void EraseTransients(TransientDrawingMode mode, int subDrawingMode, IntegerCollection viewportNumbers)
        {
            _entries.RemoveAll(e => e.Mode == mode && e.SubDrawingMode == subDrawingMode);
        }
    }
}
