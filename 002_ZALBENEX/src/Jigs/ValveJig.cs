using ZALBENEX.AutodeskUtility;
using ZALBENEX.Irrigation;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using Bricscad.EditorInput;
using System.Collections.Generic;

namespace ZALBENEX.Jigs
{
    /// <summary>
    /// Drags a preview of a catalogue valve block to its insertion point. The caller reads
    /// LastPoint once the drag returns OK, then snaps, rotates and inserts the valve itself.
    /// </summary>
    public class ValveJig : DrawJig
    {
        public ValveDefinition Valve { get; set; }
        public BlockReference br { get; set; }
        public Point3d LastPoint { get; set; }


        #region Main Methods

        public ValveJig(ValveDefinition valve)
        {
            // LastPoint starts at the origin until the first sample arrives.
            LastPoint = Point3d.Origin;
            Valve = valve;
            CreateDragEntities();
        }
        #endregion


        List<Entity> _entities;
        Matrix3d xForm;

        private void CreateDragEntities()
        {
            _entities = new List<Entity>();

            //create Valve Block Reference
            ObjectId valveBlockID = Blocks.AddBlockDef(Valve.Blockname);
            if (valveBlockID != ObjectId.Null)
            {
                // Same scale as ValveFactory.InsertValve gives the inserted block.
                double newScaleFactor = Active.DrawingScale * Valve.Plotsize;
                Scale3d scaleFactor = new Scale3d(newScaleFactor, newScaleFactor, newScaleFactor);

                BlockReference brC = new BlockReference(Point3d.Origin, valveBlockID);
                // Only a preview: InsertValve puts the inserted block on the valve layer.
                brC.ScaleFactors = scaleFactor;
                br = brC;
                _entities.Add(br);
            }
            else
            {
                Active.WriteMessage("Problem creating block " + Valve.Blockname);
            }
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            //Ask for Valve location
            JigPromptPointOptions valveLocationOptions = new JigPromptPointOptions("\nPick valve location: ");
            valveLocationOptions.UserInputControls = UserInputControls.Accept3dCoordinates;
            PromptPointResult result = prompts.AcquirePoint(valveLocationOptions);

            // Anything but a point (Escape) cancels the drag, and the caller inserts nothing.
            if (result.Status != Bricscad.EditorInput.PromptStatus.OK)
                return (SamplerStatus.Cancel);

            // A move shorter than 0.01 drawing units gives NoChange, so cursor jitter does not
            // redraw.
            if (result.Value.DistanceTo(LastPoint) < 0.01)
                return (SamplerStatus.NoChange);

            LastPoint = result.Value;
            return (SamplerStatus.OK);
        }

        /// <summary>
        /// The block is built at the origin; one displacement to LastPoint moves the preview to the
        /// cursor.
        /// </summary>
        protected override bool WorldDraw(Teigha.GraphicsInterface.WorldDraw draw)
        {
            WorldGeometry geo = draw.Geometry;
            xForm = Matrix3d.Displacement(Point3d.Origin.GetVectorTo(LastPoint));
            geo.PushModelTransform(xForm);
            foreach (Entity ent in _entities)
            {
                geo.Draw(ent);
            }
            geo.PopModelTransform();
            return true;
        }
    }
}
