/*
 * Draws an irrigation legend for the pipes, valves, controllers and sprinklers held in an
 * Inventory. It comes either as loose text, swatches and blocks stacked down from a picked point,
 * or as a Table of pipe totals. In the loose form, each row helper takes the current point and
 * moves it down one row spacing per row it draws. It records what it creates in _legendObjects and
 * returns the new point, so the next helper carries on below. The recorded objects' extents then
 * size the lines drawn above and below the legend. The table form lists pipes only, one row per
 * layer and pipe ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Bricscad.ApplicationServices;
using Bricscad.EditorInput;

using Teigha.DatabaseServices;
using Teigha.Geometry;

using ZALBENEX.AutoCAD_Extensions;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.Factories;
using Teigha.Runtime;
using System.Windows.Forms;

namespace ZALBENEX.Irrigation
{
    public class IrrigationLegend
    {
        private Inventory _inventory;
        /// <summary>
        /// Set to 0.125 of the drawing scale, e.g. a scale of 20 gives 2.5 units.
        /// </summary>
        private double _textHeight;
        private double _rowHeight;
        private string _legendLayer;
        /// <summary>
        /// Objects whose extents count toward the box width in GeneratePeicemealLegend.
        /// </summary>
        private List<ObjectId> _legendObjects;

        public IrrigationLegend(Inventory inv)
        {
            _inventory = inv;
            _legendObjects = new List<ObjectId>();
            _textHeight = Active.DrawingScale * 0.125;
        }

        /// <summary>
        /// Asks for an insertion point and builds the legend row by row; a cancelled pick ends with
        /// nothing drawn.
        /// </summary>
        public void GeneratePeicemealLegend()
        {
            PromptPointResult insPtr = Active.Editor.GetPoint("\n Pick insertion for legend:");
            if ((insPtr.Status != PromptStatus.OK)) { return; }

            Point3d insPt = insPtr.Value;
            ObjectId idTextStyleBlocks = Styles.GetTextStyleID("ZALBENEX_Blocks");
            _legendLayer = ZALBENEX_Settings.IrrigationLayerPrefix+ "Legend Text";
            Utililty.MakeLayer(_legendLayer, 7, true);
           

            _legendObjects.Add(Utililty.InsertMText("Irrigation Legend", insPt, _textHeight, _legendLayer, idTextStyleBlocks));
            
            // Each row sits 1.5 text heights below the previous one, e.g. 3.75 units down for a
            // 2.5 text height.
            Vector3d spcVect = new Vector3d(0, -_textHeight * 1.5, 0);
            insPt = insPt.Add(spcVect);

            Point3d startPt = insPt; //Save for a box around the legend:
            // Text starts 1.5 drawing-scale units right of startPt. This leaves room on the left
            // for pipe swatches, placed 1.5 to 0.5 units left of the text point, and for block
            // symbols, placed 1 unit left.
            Vector3d swatchSpacingVect = new Vector3d(Active.DrawingScale * 1.5, 0, 0);
            insPt = insPt.Add(swatchSpacingVect);

            // All pipe rows share one transaction, because PipeLegendLines opens pipe entities and
            // swatches through it. The call order sets the row order.
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                insPt = PipeLegendLines(insPt, spcVect, "Mainline", _inventory.mainline, tr);
                insPt = PipeLegendLines(insPt, spcVect, "Sprinkler Lateral", _inventory.sprinklerLats, tr);
                insPt = PipeLegendLines(insPt, spcVect, "Shrub Drip Lateral", _inventory.shrubLats, tr);
                insPt = PipeLegendLines(insPt, spcVect, "Tree Drip Lateral", _inventory.treeLats, tr);
                insPt = PipeLegendLines(insPt, spcVect, "Drip Tubing", _inventory.polydrip, tr);
                insPt = PipeLegendLines(insPt, spcVect, "Sleeving", _inventory.sleeves, tr);
                tr.Commit();
            }

            // Valve types are listed once per block name, and the first definition met wins.
            // Valves with no definition are left out. Main valves and control valves are collected
            // separately, so each kind forms its own run of rows.
            Dictionary<string, ValveDefinition> valveDefs = new Dictionary<string, ValveDefinition>();
            foreach (Valve curValve in _inventory.mainValves)
            {
                if (curValve.Definition != null && !valveDefs.ContainsKey(curValve.Definition.Blockname))
                {
                    valveDefs.Add(curValve.Definition.Blockname, curValve.Definition);
                }
            }
            insPt = ValveLegendLines(insPt, spcVect, valveDefs.Values.ToList<ValveDefinition>());

            valveDefs = new Dictionary<string, ValveDefinition>();
            foreach (ControlValve curRcv in _inventory.rcvs)
            {
                if (curRcv.Definition != null && !valveDefs.ContainsKey(curRcv.Definition.Blockname))
                {
                    valveDefs.Add(curRcv.Definition.Blockname, curRcv.Definition);
                }
            }
            insPt = ValveLegendLines(insPt, spcVect, valveDefs.Values.ToList<ValveDefinition>());

            insPt = ControllerLegendLines(insPt, spcVect);
            insPt = SprinklerLegendLines(insPt, spcVect);

            // The width covers everything recorded in _legendObjects plus one text height of
            // margin. E.g. extents from x=100 to x=180 with a 2.5 text height give 82.5.
            Extents3d legendExtents = Utililty.ExtentsFromIDs(_legendObjects);
            double boxWidth = Math.Abs(legendExtents.MaxPoint.X - legendExtents.MinPoint.X) + _textHeight;
            // One extra row spacing below the last row sets the bottom edge.
            insPt = insPt.Add(spcVect);

            // Both lines start at the x of startPt, the point just below the title, so the title
            // stays above the top line.
            Point2d topLeft = global::GeometryExtensions.Point3dExtensions.Convert2D(startPt);
            Point2d topRight = new Point2d(topLeft.X + boxWidth, topLeft.Y);
            Point2d bottomLeft = new Point2d(topLeft.X, insPt.Y);
            Point2d bottomRight = new Point2d(topLeft.X + boxWidth, bottomLeft.Y);

            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                // Lines are a quarter of the text height wide, e.g. 0.625 for 2.5 text.
                double lineWidth = _textHeight * 0.25;

                Polyline topLine = new Polyline();
                topLine.AddVertexAt(0, topLeft, 0, lineWidth, lineWidth);
                topLine.AddVertexAt(1, topRight, 0, lineWidth, lineWidth);
                topLine.Layer = _legendLayer;

                Polyline bottomLine = new Polyline();
                bottomLine.AddVertexAt(0, bottomLeft, 0, lineWidth, lineWidth);
                bottomLine.AddVertexAt(1, bottomRight, 0, lineWidth, lineWidth);
                bottomLine.Layer = _legendLayer;

                BlockTableRecord cs = (BlockTableRecord)tr.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite);
                cs.AppendEntity(topLine);
                tr.AddNewlyCreatedDBObject(topLine, true);
                cs.AppendEntity(bottomLine);
                tr.AddNewlyCreatedDBObject(bottomLine, true);
                tr.Commit();
            }
        }

        #region Table

        /// <summary>
        /// Builds a Table of pipe totals at a picked point and adds it to the current space; a
        /// cancelled pick creates nothing.
        /// </summary>
        public void GenerateLegendTable()
        {
            this._textHeight = Active.DrawingScale * 0.125;
            // Rows are twice the text height, e.g. 5 units for a 2.5 text height.
            this._rowHeight = _textHeight * 2;

            PromptPointResult ptr = Active.Editor.GetPoint("\nEnter legend insertion point");
            if ((ptr.Status != PromptStatus.OK)) { return; }

            string irrigLegendLayer = ZALBENEX_Settings.IrrigationLayerPrefix + "Legend";
            Utililty.MakeLayer(irrigLegendLayer, 7, true);

            Table tb = new Table();
            tb.Layer = irrigLegendLayer;
            tb.TableStyle = Active.Database.Tablestyle;
            tb.SetRowHeight(_rowHeight);
            // After the two inserts below, column 1 is 6 drawing-scale units wide and column 2 is
            // 1 unit wide. They hold the pipe label and its total length.
            tb.SetColumnWidth(Active.DrawingScale);

            tb.Position = ptr.Value;
            tb.InsertColumns(1, Active.DrawingScale * 6, 1);
            tb.InsertColumns(2, Active.DrawingScale, 1);

            // Put a title in the first row
            CellRange titleCells = CellRange.Create(tb, 0, 0, 0, 3);
            // Only cell [0,0] receives the title text.
            Cell bigTitleCell = tb.Cells[0, 0];
            bigTitleCell.Value = "Irrigation  Legend";
            bigTitleCell.Alignment = CellAlignment.MiddleCenter;
            bigTitleCell.TextHeight = _textHeight;

            // Rows are appended in call order. A pipe list that is empty adds no rows.
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                PipeLegendLines("Mainline", _inventory.mainline, tb, tr);
                PipeLegendLines("Sprinkler Lateral", _inventory.sprinklerLats, tb, tr);
                PipeLegendLines("Shrub Drip Lateral", _inventory.shrubLats, tb, tr);
                PipeLegendLines("Tree Drip Lateral", _inventory.treeLats, tb, tr);
                PipeLegendLines("Drip Tubing", _inventory.polydrip, tb, tr);
                PipeLegendLines("Sleeving", _inventory.sleeves, tb, tr);
                tr.Commit();
            }


            // The table is added to the current space only after all its rows are filled.
            using (LockedTransaction ltr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                if (Active.Database.CurrentSpaceId.GetObject(OpenMode.ForWrite) is BlockTableRecord cs)
                {
                    cs.AppendEntity(tb);
                    ltr.AddNewlyCreatedDBObject(tb, true);
                }
                ltr.Commit();
            }
        }

        /// <summary>
        /// Adds one row per layer and pipe ID. Pipes on each layer are sorted by inner diameter,
        /// grouped by ID and their lengths summed. E.g. three pipes with ID 5 on layer X, measuring
        /// 10, 20 and 12.5, give one row labelled Mainline(X) with 42.5' in column 2. An empty list
        /// adds nothing.
        /// </summary>
        private void PipeLegendLines(string description, List<Pipe> pipes, Table tb, Transaction tr)
        {
            if (pipes.Count == 0) { return; }


            var layers = GetPipeLayers(pipes, tr);

            foreach (string layerName in layers)
                foreach (var grp in pipes.Where(x => (tr.GetObject(x.ObjID, OpenMode.ForRead, false) is Entity ent && ent.Layer.Equals(layerName)))
                    .OrderBy(a => a.InnerDiameter).ToList().GroupBy(a => a.ID))
                {
                    if (grp.ToList().Count == 0) continue;

                    tb.InsertRows(tb.Rows.Count, _rowHeight, 1);
                    int rInt = tb.Rows.Count - 1;

                    Cell classCell = tb.Cells[rInt, 0];
                    Cell totLenCell = tb.Cells[rInt, 1];
                    double tLeng = grp.Sum(a => a.Length);
                    var pipe0 = grp.ElementAt(0);

                    // Class and nominal size come from the first pipe of the group. Column 1 gets
                    // the label, and column 2 gets the total in feet to one decimal.
                    string tlc = string.Format("{0}({1}): {2}-{3}", description, layerName, pipe0.PipeClass, pipe0.NominalSize);
                    string tlcLen = string.Format("{0}'", tLeng.ToString("F1"));

                    totLenCell.Value = tlc;
                    totLenCell.Alignment = CellAlignment.MiddleLeft;
                    totLenCell.TextHeight = _textHeight;

                    Cell totallengthCell = tb.Cells[rInt, 2];
                    totallengthCell.Value = tlcLen;

                    totallengthCell.Alignment = CellAlignment.MiddleLeft;
                    totallengthCell.TextHeight = _textHeight;
                }
        }

        /// <summary>
        /// Draws one row per layer the pipes sit on and returns the point of the last row, or
        /// startPt when the list is empty. On each layer, the pipe with the smallest inner diameter
        /// stands for the layer. Its class and nominal size go in the text, and its definition
        /// drives the swatch.
        /// </summary>
        private Point3d PipeLegendLines(Point3d startPt, Vector3d spcVect, string description, IEnumerable<Pipe> pipes, Transaction tr)
        {
            Point3d curPoint = startPt;
            if (!pipes.Any()) { return curPoint; }

            var layers = GetPipeLayers(pipes, tr);

            foreach (string layerName in layers)
            {

                var g0 = pipes.Where(x => (tr.GetObject(x.ObjID, OpenMode.ForRead, false) is Entity ent && ent.Layer.Equals(layerName)));
                var g1 = g0.OrderBy(a => a.InnerDiameter);
                var g2 = g1.ToList();
                if (g2.Count <= 0) continue;

                Pipe pipe0 = g2[0];
                string pDesc = string.Format("{0}: {1}, default {2} unless indicated otherwise", description, pipe0.PipeClass, pipe0.NominalSize);
                // The layer name is prefixed only when the pipes span more than one layer.
                if (layers.Count > 1)
                    pDesc = string.Format("{0} {1}: {2}, default {3} unless indicated otherwise", layerName, description, pipe0.PipeClass, pipe0.NominalSize);

                curPoint = curPoint.Add(spcVect);
                // Text is placed half a text height above the row point.
                Point3d centText = curPoint.Add(new Vector3d(0, _textHeight / 2, 0));
                _legendObjects.Add(Utililty.InsertMText(pDesc, centText, _textHeight, _legendLayer, Styles.GetTextStyleID("ZALBENEX_Blocks")));
                // The swatch runs from 1.5 to 0.5 drawing-scale units left of the text point, e.g.
                // from x-30 to x-10 at scale 20.
                Point3d pntStart = curPoint.Add(new Vector3d(-Active.DrawingScale * 1.5, 0, 0));
                Point3d pntEnd = curPoint.Add(new Vector3d(-Active.DrawingScale * 0.5, 0, 0));

                Point3dCollection pts = new Point3dCollection() { pntStart, pntEnd };
                ObjectId idSwatch = ObjectId.Null;

                // Only these four descriptions get a swatch; shrub and tree drip laterals get text
                // only.
                if (description == "Sprinkler Lateral")
                    idSwatch = PipeFactory.DrawLateralWithPoints(pts, pipe0.PipeDefinition, 256);
                if (description == "Mainline")
                    idSwatch = PipeFactory.DrawMainlineWithPoints(pts, pipe0.PipeDefinition, 256);
                if (description == "Drip Tubing")
                    idSwatch = PipeFactory.DrawPolyDripWithPoints(pts, pipe0.PipeDefinition);
                if (description == "Sleeving")
                    idSwatch = PipeFactory.DrawSleeveWithPoints(pts, pipe0.PipeDefinition, "");

                // The swatch takes the layer of the pipe it stands for, and that pipe's constant
                // width when both are polylines.
                if (idSwatch != ObjectId.Null)
                {
                    Entity swatch = tr.GetObject(idSwatch, OpenMode.ForWrite) as Entity;
                    Entity cur = tr.GetObject(pipe0.ObjID, OpenMode.ForRead, false) as Entity;

                    if (swatch != null)
                        swatch.Layer = cur.Layer;

                    if (swatch is Polyline a && cur is Polyline b)
                        a.ConstantWidth = b.ConstantWidth;

                    this._legendObjects.Add(idSwatch);
                }
            }

            return curPoint;
        }

        /// <summary>
        /// Sorts sprinklers by ID, groups them by model and writes a heading row per model with
        /// manufacturer, model and pressure. Under each heading comes one row per nozzle of that
        /// model, with the sprinkler symbol 1 drawing-scale unit left of the text. E.g. one model
        /// with nozzles 10 and 12 takes three rows. The first sprinkler by ID stands for each model
        /// and each nozzle.
        /// </summary>
        private Point3d SprinklerLegendLines(Point3d startPt, Vector3d spcVect)
        {
            Point3d curPoint = startPt;
            var orderedSpks = _inventory.sprinks.OrderBy(a => a.ID).ToList();

            foreach (var grp in orderedSpks.GroupBy(s => s.Model)) // one for each model
            {
                curPoint = curPoint.Add(spcVect);
                Sprinkler itm = grp.FirstOrDefault();

                if (itm != null)
                {
                    // Pressure is shown with no decimals; flow and radius further down use one.
                    string pDesc = string.Format("{0}-{1}  {2} PSI", itm.Manufacturer, itm.Model, itm.Pressure.ToString("F0"));
                    Point3d centText = curPoint.Add(new Vector3d(0, _textHeight / 2, 0));
                    Utililty.InsertMText(pDesc, centText, _textHeight, _legendLayer, Styles.GetTextStyleID("ZALBENEX_Blocks"));

                    foreach (var grp2 in orderedSpks.Where(s => s.Model == itm.Model).GroupBy(s => s.Nozzle)) // one for each nozzle
                    {
                        itm = grp2.FirstOrDefault();
                        if (itm != null)
                        {
                            curPoint = curPoint.Add(spcVect);
                            centText = curPoint.Add(new Vector3d(0, _textHeight / 2, 0));
                            Point3d pntCenter = curPoint.Add(new Vector3d(-Active.DrawingScale * 1, 0, 0));

                            _legendObjects.Add(SprinklerFactory.InsertSprinklerBlockAtPoint(itm.Definition, pntCenter, 0, 0, 256).ObjID);
                            string pN = string.Format("  Nozzle {0}:  {1} GPM,  {2}'", itm.Nozzle, itm.Flow.ToString("F1"), itm.Radius.ToString("F1"));
                            _legendObjects.Add(Utililty.InsertMText(pN, centText, _textHeight, _legendLayer, Styles.GetTextStyleID("ZALBENEX_Blocks")));
                        }
                    }
                }
            }
            return curPoint;
        }

        /// <summary>
        /// Adds one row per valve definition, with its block 1 drawing-scale unit left of the text.
        /// The text is the description, or the block name when the description is an empty string.
        /// </summary>
        private Point3d ValveLegendLines(Point3d startPt, Vector3d spcVect, List<ValveDefinition> valves)
        {
            Point3d curPoint = startPt;

            foreach (var vl in valves)
            {
                curPoint = curPoint.Add(spcVect);

                Point3d centText = curPoint.Add(new Vector3d(0, _textHeight / 2, 0));
                Point3d pntCenter = curPoint.Add(new Vector3d(-Active.DrawingScale * 1, 0, 0));

                _legendObjects.Add(ValveFactory.InsertValve(vl, pntCenter, 0));

                string pG = vl.Description;
                if (pG == "") pG = vl.Blockname;
                _legendObjects.Add(Utililty.InsertMText(pG, centText, _textHeight, _legendLayer, Styles.GetTextStyleID("ZALBENEX_Blocks")));
            }
            return curPoint;
        }

        /// <summary>
        /// Adds a single row only when at least one controller exists, and uses the first
        /// controller's ID for the symbol.
        /// </summary>
        private Point3d ControllerLegendLines(Point3d startPt, Vector3d spcVect)
        {
            Point3d curPoint = startPt;

            if (_inventory.controllers.Count > 0)
            {
                curPoint = curPoint.Add(spcVect);

                Point3d centText = curPoint.Add(new Vector3d(0, _textHeight / 2, 0));
                Controller ctrl = _inventory.controllers[0];

                _legendObjects.Add(Utililty.InsertMText("Irrigation Controller", centText, _textHeight, _legendLayer, Styles.GetTextStyleID("ZALBENEX_Blocks")));

                Point3d pntCenter = curPoint.Add(new Vector3d(-Active.DrawingScale * 1, 0, 0));
                _legendObjects.Add(ControllerFactory.InsertController(ctrl.ID, pntCenter, 0));
            }

            return curPoint;
        }
        #endregion // Table
        /// <summary>
        /// Returns each layer name once, in the order first met. Pipes whose ObjID does not open as
        /// an entity are left out.
        /// </summary>
        private List<string> GetPipeLayers(IEnumerable<Pipe> pipes, Transaction tr)
        {
            List<string> layers = new List<string>();
            foreach (var p in pipes)
            {
                if (tr.GetObject(p.ObjID, OpenMode.ForRead, false) is Entity ent && !layers.Contains(ent.Layer))
                    layers.Add(ent.Layer);
            }
            return layers;
        }
    }
}
