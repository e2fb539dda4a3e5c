// Stand-in for the BricsCAD .NET API (Bricscad.EditorInput jigs): plain in-memory replacement, BricsCAD can't be had here.
using System;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.GraphicsInterface;

namespace Bricscad.EditorInput
{
    /// <summary>What a jig's Sampler reports.</summary>
    public enum SamplerStatus
    {
        OK = 0,
        NoChange = 1,
        Cancel = 2
    }

    /// <summary>Input controls of jig prompts.</summary>
    [Flags]
    public enum UserInputControls
    {
        GovernedByUCSDetect = 0,
        GovernedByOrthoMode = 1,
        NullResponseAccepted = 2,
        DontEchoCancelForCtrlC = 4,
        DontUpdateLastPoint = 8,
        NoDwgLimitsChecking = 16,
        NoZeroResponseAccepted = 32,
        NoNegativeResponseAccepted = 64,
        Accept3dCoordinates = 128,
        AcceptMouseUpAsPoint = 256,
        AnyBlankTerminatesInput = 512,
        InitialBlankTerminatesInput = 1024,
        AcceptOtherInputString = 2048,
        NoZDirectionOrtho = 8192,
        UseBasePointElevation = 32768
    }

    /// <summary>Options of jig prompts.</summary>
    public partial class JigPromptOptions : PromptOptions
    {
        protected JigPromptOptions(string message) : base(message) { }

        public UserInputControls UserInputControls { get; set; }
    }

    /// <summary>Options of jig prompts that work from a base point.</summary>
    public partial class JigPromptGeometryOptions : JigPromptOptions
    {
        protected JigPromptGeometryOptions(string message) : base(message) { }

        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }

    /// <summary>Options of JigPrompts.AcquirePoint.</summary>
    public partial class JigPromptPointOptions : JigPromptGeometryOptions
    {
        public JigPromptPointOptions() : base("") { }
        public JigPromptPointOptions(string message) : base(message) { }
    }

    /// <summary>Options of JigPrompts.AcquireAngle (radians).</summary>
    public partial class JigPromptAngleOptions : JigPromptGeometryOptions
    {
        private double defaultValue;
        public JigPromptAngleOptions(string message) : base(message) { }

        public double DefaultValue { get => defaultValue; set { defaultValue = value; HasDefault = true; } }
        internal bool HasDefault { get; private set; }
        internal override string DefaultDisplay => HasDefault ? HostFormat.Number(defaultValue * 180.0 / Math.PI) : null;
    }

    /// <summary>The input a jig's Sampler asks for; each Acquire reads the next answered line.</summary>
    public partial class JigPrompts
    {
        private readonly Editor editor;

        internal JigPrompts(Editor editor) { this.editor = editor; }

        /// <summary>The status of the last Acquire call of this sampling.</summary>
        internal PromptResult LastResult { get; private set; }

        public PromptPointResult AcquirePoint(JigPromptPointOptions options)
        {
            var r = editor.AcquirePointCore(options, options.UseBasePoint, options.BasePoint);
            LastResult = r;
            return r;
        }

        public PromptDoubleResult AcquireAngle(JigPromptAngleOptions options)
        {
            var r = editor.AcquireAngleCore(options, options.UseBasePoint, options.BasePoint, options.HasDefault, options.DefaultValue,
                (options.UserInputControls & UserInputControls.NoZeroResponseAccepted) == 0,
                (options.UserInputControls & UserInputControls.NoNegativeResponseAccepted) == 0);
            LastResult = r;
            return r;
        }
    }

    /// <summary>Base of jigs run by Editor.Drag.</summary>
    public abstract partial class Jig
    {
        protected Jig() { }

        /// <summary>Asks for input through <paramref name="prompts"/> and reports whether anything changed.</summary>
        protected abstract SamplerStatus Sampler(JigPrompts prompts);

        internal SamplerStatus CallSampler(JigPrompts prompts) => Sampler(prompts);

        /// <summary>Shows the new state after a successful sample (Update or WorldDraw).</summary>
        internal abstract void Refresh();
    }

    /// <summary>A jig that moves one entity.</summary>
    public abstract partial class EntityJig : Jig
    {
        private readonly Entity entity;

        protected EntityJig(Entity entity) { this.entity = entity; }

        /// <summary>The entity being dragged.</summary>
        protected Entity Entity => entity;

        /// <summary>The entity being dragged.</summary>
        public Entity GetEntity() => entity;

        /// <summary>Applies the last sample to the entity.</summary>
        protected abstract bool Update();

        internal override void Refresh() { Update(); }
    }

    /// <summary>A jig that draws its own graphics.</summary>
    public abstract partial class DrawJig : Jig
    {
        protected DrawJig() { }

        /// <summary>Draws the jig's current state.</summary>
        protected virtual bool WorldDraw(WorldDraw draw) => true;

        internal override void Refresh()
        {
            var draw = HostGraphics.CreateWorldDraw();
            if (draw != null)
                WorldDraw(draw);
        }
    }

    /// <summary>Creates the drawing context jigs draw into (stand-in internal).</summary>
    internal static class HostGraphics
    {
        private static Type worldDrawType;

        /// <summary>A WorldDraw of the stand-in's graphics part, or null when it offers none.</summary>
        internal static WorldDraw CreateWorldDraw()
        {
            if (worldDrawType == null)
            {
                var baseType = typeof(WorldDraw);
                foreach (var t in baseType.Assembly.GetTypes())
                {
                    if (!t.IsAbstract && baseType.IsAssignableFrom(t) &&
                        t.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    {
                        worldDrawType = t;
                        break;
                    }
                }
                if (worldDrawType == null) return null;
            }
            return (WorldDraw)Activator.CreateInstance(worldDrawType, true);
        }
    }
}
