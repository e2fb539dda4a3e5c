/*
 * Builds a drag preview for placing a sprinkler: a circle at the full radius and one at 75% of it,
 * labels for both radii and the flow, and a scaled block reference, all made around the origin.
 * Sampler works in one of two modes set by CurrentInputValue: it either follows the cursor into
 * LastPoint or reads a rotation angle about that point. WorldDraw moves every preview entity from
 * the origin to LastPoint. UpdateSprinkler swaps the definition and rebuilds the preview.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using ZALBENEX.Irrigation;
using AutodeskUtil = ZALBENEX.AutodeskUtility;

namespace ZALBENEX.Jigs
{
    public class SprinklerJig : DrawJig
    {
        /// <summary>
        /// Every entity is built around the origin, and CreateDragEntities replaces the whole list.
        /// </summary>
        private List<Entity> _entities;
        private Matrix3d xForm;

        public SprinklerDefinition Sprinkler { get; set; }
        public BlockReference br { get; set; }
        public double _BlockRotation { get; set; }
        public Point3d LastPoint { get; set; }
        /// <summary>
        /// A value of 1 selects point input and any other value selects angle input.
        /// </summary>
        public int CurrentInputValue { get; set; }

        public SprinklerJig(SprinklerDefinition sprinkler, double rotation)
        {
            CurrentInputValue = 1;

            _BlockRotation = rotation;
            LastPoint = Point3d.Origin;
            Sprinkler = sprinkler;

            // Sprinkler must be set before this call, because the build reads its radius, plot
            // size, flow and block name.
            CreateDragEntities();
        }

        private void CreateDragEntities()
        {
            // A fresh list on each call means UpdateSprinkler replaces the earlier preview instead
            // of adding to it.
            _entities = new List<Entity>();

            //outer-circle
            var outerCircle = new Circle(Point3d.Origin, Vector3d.ZAxis, Sprinkler.Radius)
            {
                ColorIndex = 3
            };
            _entities.Add(outerCircle);

            //inner-circle
            var innerSize = Sprinkler.Radius * 0.75;
            // The inner circle is 75% of the radius, so a radius of 40 gives 30, labelled "30.0'".
            var innerCircle = new Circle(Point3d.Origin, Vector3d.ZAxis, innerSize)
            {
                ColorIndex = 1
            };
            _entities.Add(innerCircle);

            // The text height is in drawing units, so a plot size of 0.1 at a scale of 20 gives 2.
            var textSize = Sprinkler.PlotSize * Active.DrawingScale;

            //outer text
            var textStyleId = AutodeskUtil.Styles.GetTextStyleID("ZALBENEX_Blocks");

            // The labels use the negated view twist, and their positions are swung about the
            // origin by the same angle to counter it.
            var angle = -(Active.ViewTwist());

            var rotation = new Matrix3d();
            rotation = Matrix3d.Rotation(angle, Vector3d.ZAxis, Point3d.Origin);

            var outerText = new DBText()
            {
                TextStyleId = textStyleId,
                HorizontalMode = TextHorizontalMode.TextRight,
                VerticalMode = TextVerticalMode.TextBottom,
                Height = textSize,
                Position = new Point3d(0, Sprinkler.Radius + 0.1, 0).TransformBy(rotation),
                TextString = Sprinkler.Radius.ToString("F1") + "'",
                ColorIndex = 7,
                Rotation = angle
            };
            // The outer label sits 0.1 above the top of the outer circle.
            _entities.Add(outerText);

            //inner text
            var innerText = new DBText()
            {
                TextStyleId = textStyleId,
                HorizontalMode = TextHorizontalMode.TextRight,
                VerticalMode = TextVerticalMode.TextTop,
                Height = textSize * 0.75,
                Position = new Point3d(0, innerSize - (textSize), 0).TransformBy(rotation),
                AlignmentPoint = new Point3d(0, innerSize - (textSize), 0),
                TextString = innerSize.ToString("F1") + "'",
                ColorIndex = 1,
                Rotation = angle
            };
            // The inner label sits one text height below the top of the inner circle.
            _entities.Add(innerText);

            //flow text
            var flowText = new DBText()
            {
                TextStyleId = textStyleId,
                HorizontalMode = TextHorizontalMode.TextRight,
                VerticalMode = TextVerticalMode.TextTop,
                AlignmentPoint = new Point3d(textSize, textSize * 2, 0),
                Position = new Point3d(textSize, textSize * 2, 0).TransformBy(rotation),
                Height = textSize,
                TextString = Sprinkler.Flow.ToString("F1") + " GPM",
                ColorIndex = 140,
                Rotation = angle
            };
            // Before rotation the flow label sits at (textSize, 2 × textSize), so a height of 2
            // puts it at (2, 4).
            _entities.Add(flowText);

            //block
            var blockId = AutodeskUtil.Blocks.AddBlockDef(Sprinkler.BlockName);

            // The block reference is added only when a block definition id comes back; otherwise
            // the preview shows only circles and text.
            if (blockId != ObjectId.Null)
            {
                // The block uses the same factor as the text height, so the symbol scales with its
                // labels.
                var scaleFactor = Active.DrawingScale * Sprinkler.PlotSize;
                var scl = new Scale3d(scaleFactor, scaleFactor, scaleFactor);

                // The layer is made before the reference is assigned to it.
                Utililty.MakeLayer(ZALBENEX_Settings.SprinklerLayerName, ZALBENEX_Settings.SprinklerLayerColor, true);

                br = new BlockReference(Point3d.Origin, blockId)
                {
                    ColorIndex = 4,
                    ScaleFactors = scl,
                    Layer = ZALBENEX_Settings.SprinklerLayerName,
                    Rotation = _BlockRotation
                };
                _entities.Add(br);
            }
            else
            {
                Active.WriteMessage("Problem creating block " +
                                    Sprinkler.BlockName);
            }
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            if (CurrentInputValue == 1)
            {
                //Get if we are updating the point
                var jpo = new JigPromptPointOptions();
                // Accepting a null response lets Enter end point input without an error.
                jpo.UserInputControls = UserInputControls.NullResponseAccepted;
                jpo.SetMessageAndKeywords("\n Q/A to change Nozzle[Q/A]", "Q A");
                var pr = prompts.AcquirePoint(jpo);

                //Only move when a point was picked
                if (pr.Status != PromptStatus.Cancel && pr.Status == PromptStatus.OK)
                {
                    //Exit if too close (sometimes jig moves a few microns)
                    var tol = 0.01;
                    // Moves shorter than 0.01 units return NoChange, which skips a redraw.
                    if (pr.Value.DistanceTo(LastPoint) < tol)
                        return SamplerStatus.NoChange;

                    //Assign new location if this is a valid move
                    LastPoint = pr.Value;
                }
            }
            else
            {
                var jpo = new JigPromptAngleOptions("\n Rotation:");
                // The entities are built around the origin, so the base point is the picked point.
                jpo.BasePoint = LastPoint;
                jpo.UseBasePoint = true;
                jpo.DefaultValue = _BlockRotation;

                // With the base point set, the angle is measured from LastPoint.
                var prd = prompts.AcquireAngle(jpo);

                // An unchanged angle reports no change, and this check runs before the status
                // check.
                if (prd.Value == _BlockRotation)
                {
                    return SamplerStatus.NoChange;
                }

                // Only an accepted angle updates _BlockRotation and the preview block.
                if (prd.Status == PromptStatus.OK)
                {
                    // Only the block turns, and the circles and labels keep their orientation.
                    _BlockRotation = prd.Value;
                    if (br != null)
                        br.Rotation = _BlockRotation;
                }
            }

            return SamplerStatus.OK;
        }

        protected override bool WorldDraw(WorldDraw draw)
        {
            var worldGeometry = draw.Geometry;
            // The displacement runs from the origin to LastPoint, so (100, 50, 0) shifts every
            // entity by that vector.
            xForm = Matrix3d.Displacement(Point3d.Origin.GetVectorTo(LastPoint));

            //Move it everywhere
            worldGeometry.PushModelTransform(xForm);

            foreach (var entities in _entities)
            {
                worldGeometry.Draw(entities);
            }

            //Move it back
            worldGeometry.PopModelTransform();
            // Returning true marks the drawing as complete, so no viewport-specific drawing is
            // requested.
            return true;
        }

        /// <summary>
        /// LastPoint and _BlockRotation are kept, so the rebuilt preview appears at the same spot
        /// with the same block rotation.
        /// </summary>
        public void UpdateSprinkler(SprinklerDefinition newSprinkler)
        {
            Sprinkler = newSprinkler;
            CreateDragEntities();
        }
    }
}
