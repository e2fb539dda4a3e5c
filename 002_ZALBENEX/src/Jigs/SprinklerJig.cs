/*
 * Shows a live preview of a sprinkler while the user places it. The preview is a set of entities
 * built around the origin and shifted to the last sampled point on every redraw. The constructor
 * and UpdateSprinkler build that list from the sprinkler definition. Sampler then reads either a
 * location or, in its second mode, an angle around that location, and WorldDraw draws the list.
 * LastPoint and _BlockRotation are the state shared between sampling and drawing, and the block
 * reference br is the only preview entity that follows a sampled angle.
 */
using ZALBENEX.AutodeskUtility;
using ZALBENEX.Irrigation;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using Bricscad.EditorInput;
using System.Collections.Generic;

namespace ZALBENEX.Jigs
{
    public class SprinklerJig : DrawJig
    {
        public SprinklerDefinition Sprinkler { get; set; }
        public BlockReference br { get; set; }
        /// <summary>
        /// Angle given to the block reference. It starts from the constructor argument, is offered
        /// as the default at the rotation prompt, and is replaced by each accepted angle.
        /// </summary>
        public double _BlockRotation { get; set; }
        public Point3d LastPoint { get; set; }
        /// <summary>
        /// Chooses the prompt Sampler issues: 1 asks for a location and any other value asks for a
        /// rotation. This class only ever sets it to 1.
        /// </summary>
        public int CurrentInputValue { get; set; }
        

        #region Main Methods

        public SprinklerJig(SprinklerDefinition sprinkler, double rotation)
        {
            CurrentInputValue = 1;
            _BlockRotation = rotation;
            LastPoint = Point3d.Origin;
            Sprinkler = sprinkler;
            CreateDragEntities();
        }
        #endregion


        /// <summary>
        /// Preview entities, all placed relative to the origin. Each CreateDragEntities call
        /// replaces the whole list.
        /// </summary>
        List<Entity> _entities;
        Matrix3d xForm;

        private void CreateDragEntities()
        {

            _entities = new List<Entity>();

            //insert Radius circle
            Circle RadiusCircle = new Circle(
                 Point3d.Origin,
                 Vector3d.ZAxis,
                 Sprinkler.Radius
                 );
            RadiusCircle.ColorIndex = (int)ZALBENEX_Settings.Colors.Green;
            _entities.Add(RadiusCircle);


            //insert Throw circle
            double ThrowCircleR = Sprinkler.Radius * .75;
            Circle ThrowCircle = new Circle(
                 Point3d.Origin,
                 Vector3d.ZAxis,
                 ThrowCircleR
                 );
            ThrowCircle.ColorIndex = (int)ZALBENEX_Settings.Colors.Red;
            _entities.Add(ThrowCircle);

            //insert Radius Text
            double radiusTextHeight = Sprinkler.PlotSize * Active.DrawingScale;
            ObjectId radiusTextStyle = Styles.GetTextStyleID("ZALBENEX_Blocks");
            // Label positions and rotations are turned by the negated view twist, so every label
            // and its offset turns together against the view rotation.
            double viewRot = -Active.ViewTwist();
            Matrix3d ucsRouteMatrix = new Matrix3d();
            ucsRouteMatrix = Matrix3d.Rotation(viewRot, Vector3d.ZAxis, Point3d.Origin);
            // The radius label sits on its bottom edge just outside the outer circle. With a
            // radius of 12 its point is (0, 12.1) before the twist rotation.
            DBText radiusText = new DBText()
            {
                TextStyleId = radiusTextStyle,
                HorizontalMode = TextHorizontalMode.TextCenter,
                VerticalMode = TextVerticalMode.TextBottom,
                Height = radiusTextHeight,
                Position = new Point3d(0, Sprinkler.Radius + .1, 0).TransformBy(ucsRouteMatrix),
                TextString = Sprinkler.Radius.ToString("F1") + "'"

            };
            radiusText.ColorIndex = (int)ZALBENEX_Settings.Colors.White;
            radiusText.Rotation = viewRot;
            _entities.Add(radiusText);


            //insert Throw Text
            DBText throwText = new DBText()
            {
                TextStyleId = radiusTextStyle,
                HorizontalMode = TextHorizontalMode.TextCenter,
                VerticalMode = TextVerticalMode.TextTop,
                Height = radiusTextHeight * .75,
                Position = new Point3d(0, ThrowCircleR - radiusTextHeight, 0).TransformBy(ucsRouteMatrix),
                AlignmentPoint = new Point3d(0, ThrowCircleR - radiusTextHeight, 0),
                TextString = ThrowCircleR.ToString("F1") + "'"
            };

            // The throw label hangs from its top edge one label height inside the throw circle, at
            // three quarters of the radius label's height. With a throw radius of 9 and a height
            // of 2, its position is (0, 7) before rotation.
            throwText.ColorIndex =(int)ZALBENEX_Settings.Colors.Red;
            throwText.Rotation = viewRot;
            _entities.Add(throwText);

            //insert Flow Text
            DBText flowText = new DBText()
            {
                TextStyleId = radiusTextStyle,
                HorizontalMode = TextHorizontalMode.TextCenter,
                VerticalMode = TextVerticalMode.TextTop,
                AlignmentPoint = new Point3d(radiusTextHeight, radiusTextHeight * 2, 0),
                Position = new Point3d(radiusTextHeight, radiusTextHeight * 2, 0).TransformBy(ucsRouteMatrix),
                Height = radiusTextHeight,
                TextString = Sprinkler.Flow.ToString("F1") + " GPM"
            };

            // The flow label sits near the centre at (h, 2h); a label height of 2 puts it at (2,
            // 4) before rotation.
            flowText.ColorIndex = 140;
            flowText.Rotation = viewRot;
            _entities.Add(flowText);

            //create Sprinkler Block Reference
            ObjectId sprinklerBlockID = Blocks.AddBlockDef(Sprinkler.BlockName);
            // If the block definition can't be added, only a message is written. The circles and
            // labels still preview, but no block entity joins the list.
            if (sprinklerBlockID != ObjectId.Null)
            {
                double newScaleFactor = Active.DrawingScale * Sprinkler.PlotSize;
                Scale3d scaleFactor = new Scale3d(newScaleFactor, newScaleFactor, newScaleFactor);

                //make sprinkler layer
                Utililty.MakeLayer(ZALBENEX_Settings.SprinklerLayerName, ZALBENEX_Settings.SprinklerLayerColor, true);

                BlockReference brC = new BlockReference(Point3d.Origin, sprinklerBlockID);
                brC.ColorIndex = 4;
                brC.ScaleFactors = scaleFactor;
                brC.Layer = ZALBENEX_Settings.SprinklerLayerName;
                brC.Rotation = _BlockRotation;
                // The reference is kept in br so a new angle can turn it without rebuilding the
                // list.
                br = brC;
                _entities.Add(br);

            }
            else
            {
                Active.WriteMessage("Problem creating block " + Sprinkler.BlockName);
            }
        }
        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            if (CurrentInputValue == 1)
            {
                
                //Ask for Sprinkler location
                JigPromptPointOptions sprinklerLocationOptions = new JigPromptPointOptions();
                // Enter is accepted at the location prompt instead of being rejected.
                sprinklerLocationOptions.UserInputControls = UserInputControls.NullResponseAccepted;

                sprinklerLocationOptions.SetMessageAndKeywords(
                    "\n Q/A to change Nozzle[Q/A]",
                    "Q A");
                PromptPointResult result = prompts.AcquirePoint(sprinklerLocationOptions);

                // Only an OK point moves the preview. A keyword or an Enter response leaves
                // LastPoint as it was and still returns OK.
                if (result.Status != Bricscad.EditorInput.PromptStatus.Keyword
                    && result.Status == Bricscad.EditorInput.PromptStatus.OK)
                {
                    // Cursor moves shorter than 0.01 units are ignored. A point 0.005 from the
                    // last one returns NoChange, so no redraw happens.
                    if (result.Value.DistanceTo(LastPoint) < 0.01)
                        return (SamplerStatus.NoChange);

                    LastPoint = result.Value;

                }
                
                
            }
            else
            {
                JigPromptAngleOptions jigRotationOpts = new JigPromptAngleOptions(
                "\n Rotation:");
                // The entities are built around the origin, so the base point is the picked point.
                jigRotationOpts.BasePoint = LastPoint;
                jigRotationOpts.UseBasePoint = true;
                // Pressing Enter offers the current rotation, whether it came from the constructor
                // or a previous sample.
                jigRotationOpts.DefaultValue = _BlockRotation;
                PromptDoubleResult rotation_result = prompts.AcquireAngle(jigRotationOpts);
                // NoChange is returned before Status is checked, and only when the new angle equals
                // the old one.
                if (rotation_result.Value == _BlockRotation)
                    return (SamplerStatus.NoChange);

                if (rotation_result.Status == Bricscad.EditorInput.PromptStatus.OK)
                {
                    _BlockRotation = rotation_result.Value;
                    // br is null when the block failed on the first build, so only the labels and
                    // circles are drawn.
                    if (br != null)
                        br.Rotation = _BlockRotation;
                }


                
                
            }
            
           


            // Reached after every sample that was not filtered out, including keyword and Enter
            // responses in location mode.
            return (SamplerStatus.OK);


        }

        /// <summary>
        /// Every entity is built around the origin; one displacement to LastPoint moves the whole
        /// preview to the cursor, so the entities are never edited while dragging. Rotation is not
        /// part of this transform and only reaches the preview through br.Rotation, set when the
        /// entities are built and when a new angle is sampled.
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
            // Returning true tells the host that drawing finished here.
            return true;
        }


        /// <summary>
        /// Rebuilds every preview entity for the new definition, reusing the current
        /// _BlockRotation. LastPoint is not touched, so the new preview appears at the same place.
        /// </summary>
        public void UpdateSprinkler(SprinklerDefinition newSprinkler)
        {
            Sprinkler = newSprinkler;
            CreateDragEntities();
        }



    }
}
