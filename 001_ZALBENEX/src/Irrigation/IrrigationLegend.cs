using System;
using System.Collections.Generic;
using System.Linq;

using ZALBENEX.AutodeskUtility;
using ZALBENEX.AutoCAD_Extensions;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using ZALBENEX.Factories;


namespace ZALBENEX.Irrigation
{
    /// <summary>
    /// Builds an irrigation legend from one Inventory, either as a drawn list of sample entities or
    /// as a table of pipe lengths; every drawn entity id is kept in _legendObjects so the boxing
    /// lines can be sized to the legend.
    /// </summary>
    public class IrrigationLegend
    {
        //slots for variables used throughout class
        private Inventory _inventory;
        private double _textHeight;         //computed from DrawingStyle
        private double _rowHeight;          //computed from DrawingStyle
        private string _legendLayer;
        private List<ObjectId> _legendObjects;      //to track the extents of the generated legend, for the sidebar

        //contructor: default method
        public IrrigationLegend(Inventory inv)
        {
            _inventory = inv;
            _legendObjects = new List<ObjectId>();
            // One eighth of a drawing unit per scale unit, e.g. a scale of 48 gives text 6 units
            // high.
            _textHeight = Active.DrawingScale * 0.125;
        }

        /// <summary>
        /// Draws the legend top-down from a picked point: title, pipes, valves, controller and
        /// sprinklers, then a line above and below whose width comes from the measured extents.
        /// </summary>
        public void GeneratePeicemealLegend()
        {
            PromptPointOptions ppo = new PromptPointOptions("\n Pick insertion for legend:");
            PromptPointResult ppr = Active.Editor.GetPoint(ppo.Message);
            // Cancelling the pick leaves the drawing untouched.
            if (ppr.Status != PromptStatus.OK) return;
            Point3d pt = ppr.Value;

            // Set text style...
            ObjectId txtStyle = Styles.GetTextStyleID("ZALBENEX_Blocks");
            // The layer must be set before any helper runs, because every text placement below
            // reads _legendLayer.
            _legendLayer = ZALBENEX_Settings.IrrigationLayerPrefix + "Legend Text";
            Utililty.MakeLayer(_legendLayer, 7, true);

            //draw title
            _legendObjects.Add(Utililty.InsertMText("Irrigation Legend", pt, _textHeight, _legendLayer, txtStyle));

            //move to first line location
            Vector3d PlusY = new Vector3d(0.0, -(_textHeight * 1.5), 0.0);
            // Negative Y, so each added step moves the next entry down one and a half text
            // heights.
            pt = pt.Add(PlusY);

            //store the point immediately below title for later, when extents are available
            Point3d mainlineExamplePt = pt;
            Vector3d PlusX = new Vector3d(Active.DrawingScale * 1.5, 0.0, 0.0);
            // Entries start 1.5 scale units right of the title, leaving room on the left for the
            // sample pipe or block.
            pt = pt.Add(PlusX);

            //add the pipe lines for Mainline, Sprinklers, ShrubDrip, TreeDrip, Drip, Sleeving
            using (LockedTransaction ltr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                // Each call returns the last row it drew, so the next group continues below it; an
                // empty collection returns the point unchanged.
                pt = PipeLegendLines(pt, PlusY, "Mainline", _inventory.mainline, ltr);
                pt = PipeLegendLines(pt, PlusY, "Sprinkler Lateral", _inventory.sprinklerLats, ltr);
                pt = PipeLegendLines(pt, PlusY, "Shrub Drip Lateral", _inventory.shrubLats, ltr);
                pt = PipeLegendLines(pt, PlusY, "Tree Drip Lateral", _inventory.treeLats, ltr);
                pt = PipeLegendLines(pt, PlusY, "Drip Tubing", _inventory.polydrip, ltr);
                pt = PipeLegendLines(pt, PlusY, "Sleeving", _inventory.sleeves, ltr);
                ltr.Commit();
            }// dispose ltr

            //make new colleciton of valves
            Dictionary<string, ValveDefinition> vdDic = new Dictionary<string, ValveDefinition>();
            //test main valves
            foreach (Valve valve in _inventory.mainValves)
            {
                // Valves without a definition are skipped, and definitions sharing a block name
                // show only once.
                if (valve.Definition != null && !vdDic.ContainsKey(valve.Definition.Blockname))
                {
                    // hash by block name, because it is frequently the same, even though the ID is not
                    vdDic.Add(valve.Definition.Blockname, valve.Definition);
                }
            }
            // Main valves are listed before remote control valves, each set with its own dedupe.
            pt = ValveLegendLines(pt, PlusY, vdDic.Values.ToList());

            //test rcvs in their own collection
            vdDic = new Dictionary<string, ValveDefinition>();
            foreach (ControlValve rcv in _inventory.rcvs)
            {
                if (rcv.Definition != null && !vdDic.ContainsKey(rcv.Definition.Blockname))
                {
                    // hash by block name, because it is frequently the same though the ID is not
                    vdDic.Add(rcv.Definition.Blockname, rcv.Definition);
                }
            }
            pt = ValveLegendLines(pt, PlusY, vdDic.Values.ToList());

            pt = ControllerLegendLines(pt, PlusY);
            pt = SprinklerLegendLines(pt, PlusY);

            //measure the generated legend, for the sidebar
            Extents3d legendExtents = Utililty.ExtentsFromIDs(_legendObjects);
            // Adds one text height of margin on the right of the measured width.
            double legendWidth = Math.Abs(legendExtents.MaxPoint.X - legendExtents.MinPoint.X) + _textHeight;
            // One extra step down so the bottom line clears the last entry.
            pt = pt.Add(PlusY);

            // The top line sits at the first-entry row, just below the title, and starts at the
            // title's X, not the indented entry X.
            Point2d topLeft = GeometryExtensions.Point3dExtensions.Convert2D(mainlineExamplePt);
            Point2d topRight = new Point2d(topLeft.X + legendWidth, topLeft.Y);
            Point2d bottomLeft = new Point2d(topLeft.X, pt.Y);
            Point2d bottomRight = new Point2d(topLeft.X + legendWidth, bottomLeft.Y);

            //draw a line above and below the legend entries
            using (LockedTransaction ltr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                // Lines are a quarter of a text height wide.
                double lineWidth = _textHeight * 0.25;

                Polyline topLine = new Polyline();
                topLine.AddVertexAt(0, topLeft, 0.0, lineWidth, lineWidth);
                topLine.AddVertexAt(1, topRight, 0.0, lineWidth, lineWidth);
                topLine.Layer = _legendLayer;

                Polyline bottomLine = new Polyline();
                bottomLine.AddVertexAt(0, bottomLeft, 0.0, lineWidth, lineWidth);
                bottomLine.AddVertexAt(1, bottomRight, 0.0, lineWidth, lineWidth);
                bottomLine.Layer = _legendLayer;

                BlockTableRecord ms = (BlockTableRecord)ltr.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite);
                ms.AppendEntity(topLine);
                ltr.AddNewlyCreatedDBObject(topLine, true);
                ms.AppendEntity(bottomLine);
                ltr.AddNewlyCreatedDBObject(bottomLine, true);
                ltr.Commit();
            }//dispose ltr
        }

        /// <summary>
        /// Builds a table with a title row and one row per pipe type and layer, with the total
        /// length of each.
        /// </summary>
        public void GenerateLegendTable()
        {
            // reset this formula in case the user changed the drawing style prior
            _textHeight = Active.DrawingScale * 0.125;
            // Rows are twice the text height.
            _rowHeight = _textHeight * 2;

            //prompt for insertion point
            PromptPointOptions ppo = new PromptPointOptions("\nEnter legend insertion point");
            PromptPointResult ppr = Active.Editor.GetPoint(ppo);
            if(ppr.Status != PromptStatus.OK) return;

            string layername = ZALBENEX.ZALBENEX_Settings.IrrigationLayerPrefix + "Legend";
            Utililty.MakeLayer(layername, 7, true);

            //create top level key and title row
            Table tb = new Table();
            tb.Layer = layername;
            tb.TableStyle = Active.Database.Tablestyle;
            tb.SetRowHeight(_rowHeight);
            // Every column starts one scale unit wide; the inserts below add a six-unit
            // description column and a one-unit length column.
            tb.SetColumnWidth(Active.DrawingScale);
            tb.Position = ppr.Value;
            tb.InsertColumns(1, Active.DrawingScale * 6, 1);
            tb.InsertColumns(2, Active.DrawingScale, 1);

            // titleRange is created but never merged or used; only cell 0,0 receives the title.
            CellRange titleRange = CellRange.Create(tb, 0,0,0,3);
            Cell titleCell = tb.Cells[0, 0];
            titleCell.Value = "Irrigation  Legend";
            titleCell.Alignment = CellAlignment.MiddleCenter;
            titleCell.TextHeight = _textHeight;

            using (LockedTransaction ltr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                //1.add the pipe sections for Mainline, Sprinklers, ShrubDrip, TreeDrip, Drip, Sleeving
                PipeLegendLines("Mainline", _inventory.mainline, tb, ltr);
                PipeLegendLines("Sprinkler Lateral", _inventory.sprinklerLats, tb, ltr);
                PipeLegendLines("Shrub Drip Lateral", _inventory.shrubLats, tb, ltr);
                PipeLegendLines("Tree Drip Lateral", _inventory.treeLats, tb, ltr);
                PipeLegendLines("Drip Tubing", _inventory.polydrip, tb, ltr);
                PipeLegendLines("Sleeving", _inventory.sleeves, tb, ltr);

                ltr.Commit();
            }// dispose ltr


            //add table to db --------------------------------------
            using (LockedTransaction ltr = Active.Document.TransactionManager.StartLockedTransaction())
            {

                // The table is appended to the current space only after all rows are filled.
                BlockTableRecord ms = (ltr.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite)) as BlockTableRecord;
                ms.AppendEntity(tb);
                ltr.AddNewlyCreatedDBObject(tb, true);
                ltr.Commit();
            }//dispose ltr
        }

        /// <summary>
        /// Adds one table row per pipe ID on each layer the pipes use; pipes whose entity cannot be
        /// opened are left out.
        /// </summary>
        private void PipeLegendLines(string description, List<Pipe> pipes, Table tb, Transaction tr)
        {
            if (pipes.Count == 0) return;
            //look through the pipes for descriptions
            List<string> layers = GetPipeLayers(pipes, tr);
            //below, if no layers, no lines, except that the block loop wouldn't run anyway
            
            //capture descriptions per layer 
            foreach (string layer in layers)
            {
                List<Pipe> layerpipes = new List<Pipe>();
                foreach (Pipe mpipe in pipes)
                {
                    // Erased pipes are skipped before opening, and the null check skips the rest.
                    if (mpipe.ObjID.IsErased) continue;
                    Entity e = tr.GetObject(mpipe.ObjID, OpenMode.ForRead, false) as Entity;
                    if (e != null && e.Layer.Equals(layer))
                    {
                        layerpipes.Add(mpipe);
                    }
                }

                //which legend lines do we need?
                //you need a separate line for each type of pipe on a layer
                //e.g. parent/child PolyPressure tubing

                
                var deftypes = layerpipes.OrderBy(a => a.InnerDiameter).ToList().GroupBy(a => a.ID);
                // Pipes are sorted by inner diameter before grouping, so groups and their first
                // members follow that order.
                foreach (var pipeSet in deftypes)
                {
                    //is there anything in it?
                    if (pipeSet.ToList().Count == 0) continue;
                    //if so, add a travel down legend line to the table
                    tb.InsertRows(tb.Rows.Count, _rowHeight, 1);

                    //compute values
                    int rowindex = tb.Rows.Count - 1;

                    Cell firstcell = tb.Cells[rowindex, 0];            // leave empty. Legend lines do not need keys

                    Cell secondcell = tb.Cells[rowindex, 1];           //the actual legend line text
                    // Lengths are summed per group and printed with one decimal and a foot mark,
                    // e.g. 120.25 gives "120.2'" or "120.3'" by .NET rounding.
                    double maintlength = pipeSet.Sum(a => a.Length);

                    // Class and size labels come from the first pipe of the group only.
                    Pipe run = pipeSet.ElementAt(0);
                    string desc = String.Format("{0}({1}): {2}-{3}", description, layer, run.PipeClass, run.NominalSize);
                    string value = String.Format("{0}'", maintlength.ToString("F1"));
                    secondcell.Value = desc;
                    secondcell.Alignment = CellAlignment.MiddleLeft;
                    secondcell.TextHeight = _textHeight;

                    Cell cell3rd = tb.Cells[rowindex, 2];
                    cell3rd.Value = value;
                    cell3rd.Alignment = CellAlignment.MiddleLeft;
                    cell3rd.TextHeight = _textHeight;
                }
            }

        }

        /// <summary>
        /// Draws one text line and a short sample pipe per layer the pipes use, returning the last
        /// row point so callers can chain.
        /// </summary>
        private Point3d PipeLegendLines(Point3d startPt, Vector3d spcVect, string description, IEnumerable<Pipe> pipes, Transaction tr)
        {
            Point3d ret = startPt;
            //if there are no pipes, just return
            if (!pipes.Any()) return ret;

            //look through the pipes for descriptions
            List<string> layers = GetPipeLayers(pipes, tr);

            //draw each different type of pipe per layer on its own line
            foreach (string layer in layers)
            {
                //sort the pipes into those that match this layer
                List<Pipe> layerpipes = new List<Pipe>();
                foreach (Pipe mpipe in pipes)
                {
                    if (mpipe.ObjID.IsErased) continue;
                    Entity e = tr.GetObject(mpipe.ObjID, OpenMode.ForRead, false) as Entity;
                    if (e != null && e.Layer.Equals(layer))
                    {
                        layerpipes.Add(mpipe);
                    }
                }

                //should only have 1 pipetype (there are different diams, but overflow can have 2 diam, so we just want the one)
                List<Pipe> layerGrouped = layerpipes.OrderBy(a => a.InnerDiameter).ToList();
                // A layer whose pipes all failed to open is skipped.
                if (layerGrouped.Count <= 0) continue;

                //descriptors
                Pipe pipe = layerGrouped[0];
                string desc = String.Format("{0}: {1}, default {2} unless indicated otherwise", description, pipe.PipeClass, pipe.NominalSize);
                // The layer name prefixes the text only when the pipes use more than one layer.
                if(layers.Count > 1) desc = String.Format("{0} {1}: {2}, default {3} unless indicated otherwise", layer, description, pipe.PipeClass, pipe.NominalSize);
                ret = ret.Add(spcVect);

                //place the text
                Point3d textPt = ret.Add(new Vector3d(0.0, _textHeight / 2, 0.0));
                _legendObjects.Add(Utililty.InsertMText(desc, textPt, _textHeight, _legendLayer, Styles.GetTextStyleID("ZALBENEX_Blocks")));

                //draw a horizontal polyline from this spot to just downstage of it, using the layer and width of this pipe type
                Point3d pt1 = ret.Add(new Vector3d(-Active.DrawingScale*1.5, 0.0, 0.0));
                // The sample runs from 1.5 to 0.5 scale units left of the text.
                Point3d pt2 = ret.Add(new Vector3d(-Active.DrawingScale*.5, 0.0, 0.0));
                Point3dCollection verts = new Point3dCollection() { pt1, pt2 };

                //select the right pipe type to use to generate the segments
                ObjectId plId = ObjectId.Null;
                // Only these four descriptions get a sample; shrub and tree laterals get text
                // only.
                if (description == "Sprinkler Lateral") plId = PipeFactory.DrawLateralWithPoints(verts, pipe.PipeDefinition, 256);
                if (description == "Mainline") plId = PipeFactory.DrawMainlineWithPoints(verts, pipe.PipeDefinition, 256);
                if (description == "Drip Tubing") plId = PipeFactory.DrawPolyDripWithPoints(verts, pipe.PipeDefinition);
                if (description == "Sleeving") plId = PipeFactory.DrawSleeveWithPoints(verts, pipe.PipeDefinition, "");

                if (plId != ObjectId.Null)
                {
                    //need to explicitly set the layer, because this is not a block reference
                    Entity drawnLine = tr.GetObject(plId, OpenMode.ForWrite) as Entity;
                    Entity pipeEnt = tr.GetObject(pipe.ObjID, OpenMode.ForRead, false) as Entity;
                    if (drawnLine != null)
                    {
                        // pipeEnt is assumed to open here since the pipe passed the layer match.
                        drawnLine.Layer = pipeEnt.Layer;
                    }

                    Polyline newLine = drawnLine as Polyline;
                    Polyline measure = pipeEnt as Polyline;
                    if (newLine != null && measure != null)
                    {
                        // The width is copied from the real pipe so the sample looks the same.
                        newLine.ConstantWidth = measure.ConstantWidth;
                    }
                    _legendObjects.Add(plId);

                }

            }

            return ret;

        }

        /// <summary>
        /// Lists a heading per sprinkler model, then one block and nozzle line per nozzle in that
        /// model.
        /// </summary>
        private Point3d SprinklerLegendLines(Point3d startPt, Vector3d spcVect)
        {
            Point3d ret = startPt;

            // list sprinklers grouped by model, then grouped by nozzle
            List<Sprinkler> spks = _inventory.sprinks.OrderBy(a => a.ID).ToList();
            var pressures = spks.GroupBy(s => s.Model);

            foreach (var pre in pressures)
            {
                //state
                ret = ret.Add(spcVect);
                Sprinkler spk = pre.FirstOrDefault();

                if (spk != null)
                {
                    //place the text
                    string textvalue = String.Format("{0}-{1}  {2} PSI", spk.Manufacturer, spk.Model, spk.Pressure.ToString("F0"));
                    Point3d textPt = ret.Add(new Vector3d(0.0, _textHeight / 2, 0.0));
                    // The model heading is not added to _legendObjects, so it does not count
                    // toward the legend width.
                    Utililty.InsertMText(textvalue, textPt, _textHeight, _legendLayer, Styles.GetTextStyleID("ZALBENEX_Blocks"));

                    //within each model group, group by nozzle
                    foreach (var noz in spks.Where(s => s.Model == spk.Model).GroupBy(s => s.Nozzle))
                    {
                        // spk is reused here; the outer filter captured the model before this
                        // reassignment.
                        spk = noz.FirstOrDefault(); // the new spk from this group
                        if (spk != null)
                        {
                            //Reset text location for this text
                            textPt = ret.Add(spcVect);
                            textPt = textPt.Add(new Vector3d(0.0, _textHeight / 2, 0.0));

                            //place it
                            ret = ret.Add(spcVect);
                            Point3d blkPt = ret.Add(new Vector3d(-Active.DrawingScale*1, 0.0, 0.0));
                            _legendObjects.Add(SprinklerFactory.InsertSprinklerBlockAtPoint(spk.Definition, blkPt, 0.0, 0.0, 256).ObjID);

                            // Flow and radius come from the first sprinkler with that nozzle.
                            textvalue = String.Format("  Nozzle {0}:  {1} GPM,  {2}'", spk.Nozzle, spk.Flow.ToString("F1"), spk.Radius.ToString("F1"));
                            _legendObjects.Add(Utililty.InsertMText(textvalue, textPt, _textHeight, _legendLayer, Styles.GetTextStyleID("ZALBENEX_Blocks")));

                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Places one block and description per valve definition, one row each.
        /// </summary>
        private Point3d ValveLegendLines(Point3d startPt, Vector3d spcVect, List<ValveDefinition> valves)
        {
            Point3d ret = startPt;

            //for each valvedefinition, place a valve and text
            foreach(ValveDefinition vdef in valves)
            {
                //place the text
                ret = ret.Add(spcVect);
                Point3d textPt = ret.Add(new Vector3d(0.0, _textHeight / 2, 0.0));

                //place the valve
                Point3d blkPt = ret.Add(new Vector3d(-Active.DrawingScale* 1, 0.0, 0.0));
                _legendObjects.Add(ValveFactory.InsertValve(vdef, blkPt, 0.0));

                string txt = vdef.Description;
                // An empty description falls back to the block name.
                if (txt == "") txt = vdef.Blockname;
                _legendObjects.Add(Utililty.InsertMText(txt, textPt, _textHeight, _legendLayer, Styles.GetTextStyleID("ZALBENEX_Blocks")));


            }

            return ret;
        }

        /// <summary>
        /// Only the first controller in the inventory is shown, whatever the count.
        /// </summary>
        private Point3d ControllerLegendLines(Point3d startPt, Vector3d spcVect)
        {
            Point3d ret = startPt;

            //for the first controller, place a controller and text
            if(_inventory.controllers.Count > 0)
            {
                ret = ret.Add(spcVect);
                Point3d textPt = ret.Add(new Vector3d(0.0, _textHeight / 2, 0.0));
                Controller controller = _inventory.controllers[0];

                _legendObjects.Add(Utililty.InsertMText("Irrigation Controller", textPt, _textHeight, _legendLayer, Styles.GetTextStyleID("ZALBENEX_Blocks")));

                //place the controller
                Point3d blkPt = ret.Add(new Vector3d(-Active.DrawingScale * 1, 0.0, 0.0));
                _legendObjects.Add(ControllerFactory.InsertController(controller.ID, blkPt, 0.0));
            }

            return ret;
        }

        /// <summary>
        /// Returns distinct layer names in first-seen order; erased or unopenable pipes add
        /// nothing.
        /// </summary>
        private List<String> GetPipeLayers(IEnumerable<Pipe> pipes, Transaction tr)
        {
            List<string> layers = new List<string>();
            foreach (Pipe mpipe in pipes)
            {
                if (mpipe.ObjID.IsErased) continue;
                Entity e = tr.GetObject(mpipe.ObjID, OpenMode.ForRead, false) as Entity;
                if (e != null && !layers.Contains(e.Layer))
                {
                    layers.Add(e.Layer);
                }
            }
            return layers;

        }



    }

}
