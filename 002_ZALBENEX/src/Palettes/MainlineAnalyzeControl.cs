/*
 * A WinForms palette that shows the mainline network built by IrrigationModel in a node grid and a
 * link grid, runs the hydraulic solver, and draws results, labels and flow arrows into the open
 * drawing. The constructor builds the network, binds both grids through BindingSources and loads
 * saved demand scenarios into the combo box. A solve always goes through SolveActiveNetwork: sum
 * demand, run the solver, write to the drawing, then rebind the grids. Scenarios, the valve
 * stepper and zone sizing all replace the network's demand nodes and then solve or size. Several
 * buttons only queue command strings on the document's command line instead of changing the model
 * directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using ZALBENEX.Hydraulic;
using ZALBENEX.Irrigation;
using ZALBENEX.Demand_Scenarios;
using Teigha.Runtime;
using Teigha.DatabaseServices;

namespace ZALBENEX.Palettes
{
    public partial class MainlineAnalyzeControl : UserControl
    {
        /// <summary>
        /// Replaced by every RefreshNetwork call, so label, sizing and solve handlers always act on
        /// the most recently built instance.
        /// </summary>
        private MainlineNetwork _network;
        /// <summary>
        /// Zero-based position in the list of control valves with Flow &gt; 0. That list is queried
        /// again on each use rather than stored, and the index starts at 0.
        /// </summary>
        private int rcvIndex;
        /// <summary>
        /// Must wrap the same list that pipeBind shows, because LinkDoubleClick looks up links by
        /// grid row index in this list.
        /// </summary>
        private BindingList<HydraulicLink> linkBind;
        /// <summary>
        /// Bound directly as the combo box's data source, so the combo's SelectedIndex is also an
        /// index into this list.
        /// </summary>
        private BindingList<DemandScenario> demandScenarios = new BindingList<DemandScenario>();
        /// <summary>
        /// The grids stay bound to these two sources; handlers swap their DataSource and reset
        /// them, so the columns are never rebuilt.
        /// </summary>
        private readonly BindingSource pipeBind = new BindingSource();
        private readonly BindingSource nodeBind = new BindingSource();
        private List<Pipe> mainlinePipeTypes = new List<Pipe>();

        public MainlineAnalyzeControl()
        {
            // Must run first because every later step touches designer-created controls.
            InitializeComponent();

            this._network = IrrigationModel.MainlineModel();

            // Gives both grids empty lists and a "Unsolved." status before their columns are
            // added.
            this.ClearGrids();
            this.SetupLinkGrid();
            this.SetupNodeGrid();

            // With rcvIndex at 0 this disables the previous-step button and sets the "1/n" label.
            RefreshStepButtons();


            ReadScenarios();

            // The size handlers are attached here and only run on Scroll, so nothing is redrawn
            // until the user moves a slider.
            trkbarLinkLabelSize.Scroll += LinkLabelSizer;
            trkbarArrowSize.Scroll += ArrowSizer;
            trkbarDemandLabelSize.Scroll += DemandSizer;
        }

        private void DemandSizer(object sender, EventArgs eventArgs)
        {
            // Slider values run from the designer Minimum of 1 to TrackBar's default Maximum of
            // 10. The default value 5 gives 5 / 3.5 ≈ 1.43 as the label size.
            double value = this.trkbarDemandLabelSize.Value / 3.5;
            this._network.DemandLabelSize = value;
            this._network.ShowDemandLabels();

            Active.Editor.Regen();
        }

        private void ArrowSizer(object sender, EventArgs eventArgs)
        {
            // The default value 5 gives an arrow size of 5 / 20 = 0.25.
            double value = this.trkbarArrowSize.Value / 20.0; 
            this._network.ArrowSize = value;
            this._network.ShowLinkArrows();

            Active.Editor.Regen();
        }

        private void LinkLabelSizer(object sender, EventArgs eventArgs)
        {
            // The default value 5 gives a link label size of 5 / 15 ≈ 0.33.
            double value = this.trkbarLinkLabelSize.Value / 15.0;
            this._network.LinkLabelSize = value;
            this._network.ShowLinkLabels();

            // Regen makes the redrawn labels visible in the drawing.
            Active.Editor.Regen();
        }

        /// <summary>
        /// Each entry in the named dictionary is opened as an Xrecord, and the entry key becomes
        /// the scenario name. Entries that do not cast to Xrecord are skipped by the null check.
        /// </summary>
        private void ReadScenarios()
        {
            using (Transaction myTransaction = Active.TransactionManager.StartTransaction())
            {
                foreach (DBDictionaryEntry de in Active.GetNamedDictionary("ZALBENEX_DEMAND_SCENARIOS", myTransaction))
                {
                   var myxRecord = (Xrecord)myTransaction.GetObject(de.Value, OpenMode.ForRead);
                    if (myxRecord != null)
                    {
                        var data = myxRecord.Data; //Get the resbuf
                        var newScenario = new DemandScenario(de.Key, myxRecord);
                                                             

                        this.demandScenarios.Add(newScenario);
                    }

                }
                // The transaction only reads objects, and committing it closes it normally.
                myTransaction.Commit();


            }
            this.cboScenarios. DataSource = demandScenarios;
        }

        /// <summary>
        /// Discards the previous network and its solved results. The grids keep showing the old
        /// lists until RefreshPipeGrid and RefreshNodeGrid run.
        /// </summary>
        public void RefreshNetwork()
        {
            this._network = IrrigationModel.MainlineModel();
            RefreshTotalFlow();
        }

        public void RefreshTotalFlow()
        {
            // This sums every node, not only the filtered grid rows. For example, demands of 3.5
            // and 6.25 display as "9.75".
            double totalFlow = 0;
            foreach (HydraulicNode node in _network.Nodes)
            {
                totalFlow += node.Demand;
            }
            lblTotalFlow.Text = totalFlow.ToString("F2");
        }

        /// <summary>
        /// Public entry point that does the same work as the Solve button and then also applies the
        /// active-zone display setting.
        /// </summary>
        public void UpdateModel()
        {
            this.RefreshNetwork();
            this.SolveActiveNetwork();
            this.HighlightActiveZones();
        }

        public void SolveActiveNetwork()
        {
            // Get and display active flow
            double totalFlow = _network.Nodes.Sum(node => node.Demand);
            lblTotalFlow.Text = totalFlow.ToString("F2");

            // Update Status and run solver
            this.lblStatus.Text = "Solving for Total Demand: " + totalFlow.ToString("F2") + " GPM"; 

            // The solver must run before WriteToDrawing and the grid refresh, so both of them show
            // solved values.
            this._network.RunEPANETSolver();

            // Write Pipes and Nodes to the Drawing
            this._network.WriteToDrawing();
            // Each overlay is redrawn only if its checkbox is on, so the drawing matches the
            // palette settings after every solve.
            if (this.chkShowLinkLabels.Checked)
                this._network.ShowLinkLabels();
            if (this.chkShowArrows.Checked)
                this._network.ShowLinkArrows();
            if(this.chkShowNodeLabels.Checked)
                this._network.ShowDemandLabels();

            // Load results into grids
            this.RefreshPipeGrid();
            this.RefreshNodeGrid();
            this.RefreshTotalFlow();

            this.lblStatus.Text = "Finished.";

        }

        public void ClearGrids()
        {
            // Fresh empty lists mean the grids have zero rows before the first solve.
            this.linkBind = new BindingList<HydraulicLink>(new List<HydraulicLink>());
            this.pipeBind.DataSource = this.linkBind;
            this.pipeBind.ResetBindings(false);
            this.nodeBind.DataSource = new List<HydraulicNode>();
            this.nodeBind.ResetBindings(false);

            this.lblStatus.Text = "Unsolved.";
        }

        /// <summary>
        /// The trailing space in the command string acts as Enter on the CAD command line. The
        /// command runs after this handler returns.
        /// </summary>
        private void btnAddDemand_Click(object sender, EventArgs e)
        {
            // Run in the BricsCAD Command Line
            Active.Document.SendStringToExecute("IR_AddDemands ", true, false, false);
        }

        private void btnClearDemands_Click(object sender, EventArgs e)
        {
            // Run in the BricsCAD Command Line
            Active.Document.SendStringToExecute("IR_ClearDemands ", true, false, false);
        }

        /// <summary>
        /// The network is rebuilt first so that demands changed by the command-line buttons are
        /// picked up. Zone highlighting is not reapplied here, unlike UpdateModel.
        /// </summary>
        private void cmdRefresh_Click(object sender, EventArgs e)
        {
            this.RefreshNetwork();
            this.SolveActiveNetwork();
        }

        private void RefreshNodeGrid()
        {
            
            // Before any network exists, the grid keeps its current source.
            if (this._network == null)
            {
                return;
            }
            else if (chkDemandOnly.Checked)
            {
                // Filter out the nodes that don't have a demand assigned
                {
                    var newNodes = new List<HydraulicNode>();

                    foreach (HydraulicNode node in this._network.Nodes)
                    {
                        // Only strictly positive demand counts, so nodes with zero or negative
                        // demand are hidden while the checkbox is on.
                        if (node.Demand > 0)
                            newNodes.Add(node);
                    }

                    this.nodeBind.DataSource = newNodes;
                }
            }
            else
            {
                this.nodeBind.DataSource = this._network.Nodes; // default
            }

            // Rows are colored after the reset so that the coloring applies to the rows just
            // bound.
            nodeBind.ResetBindings(false);

            foreach (DataGridViewRow dgr in this.grdNodes.Rows)
            {
                // Cells 1 and 2 are Pressure and Required Pressure, in the column order set by
                // SetupNodeGrid. A row with pressure 38.2 and a requirement of 40 is tinted red.
                // An empty cell converts to 0.
                if (Convert.ToDouble(dgr.Cells[1].Value) < Convert.ToDouble(dgr.Cells[2].Value))
                {
                    dgr.DefaultCellStyle.BackColor = System.Drawing.Color.PaleVioletRed;
                }
            }
        }

        private void RefreshPipeGrid()
        {
            this.pipeBind.DataSource = this._network.Links;
            // The BindingList wraps the network's Links list, so grid rows line up with the
            // network links used by LinkDoubleClick.
            linkBind = new BindingList<HydraulicLink>(this._network.Links);
            this.pipeBind.DataSource = this.linkBind;
            this.pipeBind.ResetBindings(false);
        }

        private void SetupLinkGrid()
        {
            // With auto-generation off, only the columns added below appear. Each DataPropertyName
            // must match a HydraulicLink property.
            this.grdLinks.AutoGenerateColumns = false;

            this.grdLinks.AutoSize = true;
            this.grdLinks.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;

            this.grdLinks.DataSource = this.pipeBind;

            var idCol = new DataGridViewTextBoxColumn();
            idCol.DataPropertyName = "ID";
            idCol.Name = "Link";
            idCol.ReadOnly = true;
            idCol.SortMode = DataGridViewColumnSortMode.Automatic;
            this.grdLinks.Columns.Add(idCol);

            var lenCol = new DataGridViewTextBoxColumn();
            lenCol.DataPropertyName = "Length";
            lenCol.Name = "Length";
            lenCol.ReadOnly = true;
            lenCol.DefaultCellStyle.Format = "F2";
            this.grdLinks.Columns.Add(lenCol);

            var sizeCol = new DataGridViewTextBoxColumn();
            sizeCol.DataPropertyName = "NominalSize";
            sizeCol.Name = "Size";
            // This column is not read-only, so users can edit NominalSize from the grid.
            this.grdLinks.Columns.Add(sizeCol);

            var flowCol = new DataGridViewTextBoxColumn();
            flowCol.DataPropertyName = "Flow";
            flowCol.Name = "Flow(GPM)";
            flowCol.DefaultCellStyle.Format = "F2";
            flowCol.ReadOnly = true;
            flowCol.SortMode = DataGridViewColumnSortMode.Automatic;
            this.grdLinks.Columns.Add(flowCol);

            var velCol = new DataGridViewTextBoxColumn();
            velCol.DataPropertyName = "Velocity";
            velCol.Name = "Velocity (FPS)";
            velCol.DefaultCellStyle.Format = "F2";
            velCol.ReadOnly = true;
            velCol.SortMode = DataGridViewColumnSortMode.Automatic;
            this.grdLinks.Columns.Add(velCol);
        }

        /// <summary>
        /// The column order here is relied on by RefreshNodeGrid, which reads cells 1 and 2. The
        /// Demand column is left editable.
        /// </summary>
        private void SetupNodeGrid()
        {
            this.grdNodes.AutoGenerateColumns = false;

            this.grdNodes.AutoSize = true;
            this.grdNodes.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;

            this.grdNodes.DataSource = this.nodeBind;

            var idCol = new DataGridViewTextBoxColumn();
            idCol.Name = "ID";
            idCol.DataPropertyName = "ID";
            idCol.ReadOnly = true;
            idCol.SortMode = DataGridViewColumnSortMode.Automatic;
            this.grdNodes.Columns.Add(idCol);

            var pressureCol = new DataGridViewTextBoxColumn();
            pressureCol.DataPropertyName = "Pressure";
            pressureCol.Name = "Pressure";
            pressureCol.DefaultCellStyle.Format = "F2";
            pressureCol.ReadOnly = true;
            pressureCol.SortMode = DataGridViewColumnSortMode.Automatic;
            this.grdNodes.Columns.Add(pressureCol);

            var minPressureCol = new DataGridViewTextBoxColumn();
            minPressureCol.DataPropertyName = "RequiredPressure";
            minPressureCol.Name = "Required Pressure";
            minPressureCol.DefaultCellStyle.Format = "F2";
            minPressureCol.ReadOnly = true;
            minPressureCol.SortMode = DataGridViewColumnSortMode.Automatic;
            this.grdNodes.Columns.Add(minPressureCol);

            var demandCol = new DataGridViewTextBoxColumn();
            demandCol.Name = "Demand";
            demandCol.DataPropertyName = "Demand";
            demandCol.DefaultCellStyle.Format = "F2";
            demandCol.SortMode = DataGridViewColumnSortMode.Automatic;
            this.grdNodes.Columns.Add(demandCol);
        }

        private void chkDemandOnly_CheckedChanged(object sender, EventArgs e)
        {
            this.RefreshNodeGrid();
        }

        private void chkActiveOnly_CheckedChanged(object sender, EventArgs e)
        {
            this.HighlightActiveZones();
        }

        private void HighlightActiveZones()
        {
            if (this.chkActiveOnly.Checked)
            {
                // All zones are dimmed first so that only the active ones end up highlighted.
                IrrigationModel.DimAllZones();
                IrrigationModel.HighlightActiveZones();
            }
            else
            {
                IrrigationModel.ShowAllZones();
            }
        }

        private void btnPOCPressure_Click(object sender, EventArgs e)
        {
            // Run in the BricsCAD Command Line
            Active.Document.SendStringToExecute("IR_PresserPOC ", true, false, false);
        }

        private void btnNextTimeStep_Click(object sender, EventArgs e)
        {
            // At index 3 of 4 valves the test 3 < 3 fails, so nothing changes at the last valve.
            List<ControlValve> valves = IrrigationModel.GetAllControlValves().Where(cv => cv.Flow > 0).ToList();

            if (rcvIndex < valves.Count - 1)
            {
                rcvIndex += 1;
                this.StepSolve();
            }

        }

        private void btnPrevTimeStep_Click(object sender, EventArgs e)
        {
            if (rcvIndex > 0)
            {
                rcvIndex -= 1;
                this.StepSolve();
            }
        }

        private void StepSolve()
        {
            // Called first so the label and button states reflect the new index before the solve
            // starts.
            this.RefreshStepButtons();

            var valves = IrrigationModel.GetAllControlValves().Where(cv => cv.Flow > 0).ToList();
            ControlValve currentValve = valves[rcvIndex];

            HydraulicNode currNode = currentValve.Node();

            // Clears the previous valve's labels, because the node labels change with each new
            // demand node.
            this._network.EraseAllNodeLabels();
            // The selected valve's node becomes the only demand node. No RefreshNetwork follows,
            // so this demand stays on the current network.
            this._network.SetDemandNodes(new List<HydraulicNode> { currNode });
            
            this.SolveActiveNetwork();

            Active.Editor.Regen();
        }

        private void RefreshStepButtons()
        {
            int count = IrrigationModel.GetAllControlValves().Where(cv => cv.Flow > 0).ToList().Count;

            // The label shows a one-based position: index 2 of 5 valves reads "3/5". With no
            // flowing valves it reads "1/0", both buttons stop at their guards, and next leaves
            // the index at 0.
            this.lblValveCount.Text = (this.rcvIndex + 1) + "/" + count;

            if (this.rcvIndex == 0)
                btnPrevTimeStep.Enabled = false;
            else
                btnPrevTimeStep.Enabled = true;

            if (this.rcvIndex == count - 1)
                btnNextTimeStep.Enabled = false;
            else
                btnNextTimeStep.Enabled = true;


        }

        /// <summary>
        /// Sizes the current network toward a 5.0 velocity target without solving again. Only the
        /// grids are refreshed to show the new sizes.
        /// </summary>
        private void cmdSizeScenario_Click(object sender, EventArgs e)
        {
            // Loop the network and increase the pipeSize to whatever is greater to get ~5FPS
            // Single scenario only
            this._network.SizeForVelocity(5.0);

            // Update the grids.
            this.RefreshPipeGrid();
            this.RefreshNodeGrid();
            this.RefreshTotalFlow();
        }

        private void btnReport_Click(object sender, EventArgs e)
        {
            // The report goes into the drawing's own folder, for example next to the .dwg as
            // "Hydraulic Report.tsv".
            string path = Path.GetDirectoryName(Active.Document.Name);
            path += "\\Hydraulic Report.tsv";

            this._network.SaveReportFile(path);
        }



        private void btnSizeIndividualZones_Click(object sender, EventArgs e)
        {
            // The meter limit is 100, and MeterProgress is called once per valve.
            var pm = new Teigha.Runtime.ProgressMeter();
            pm.SetLimit(100); // %
            this._network.EraseAllNodeLabels();
            var loopValves = IrrigationModel.GetAllControlValves().Where(cv => cv.Flow > 0).ToList();

            foreach (ControlValve cv in loopValves)
            {
                Active.WriteMessage($"Processing Valve: {cv.ControllerID}{cv.StationNumber}");
                pm.MeterProgress();

                // Lets pending window messages run so the palette and CAD stay responsive during
                // the loop.
                Application.DoEvents();

                // Each valve's node in turn is the only demand before sizing, so every flowing
                // valve is sized on its own.
                this._network.SetDemandNodes(new List<HydraulicNode> { cv.Node() });
                this._network.SizeForVelocity(5.0);

                if(chkShowNodeLabels.Checked)
                this._network.ShowDemandLabels();

            }

            // The grids show the network after the last valve's pass.
            this.RefreshPipeGrid();
            this.RefreshNodeGrid();
            this.RefreshTotalFlow();

            Active.Editor.Regen();

            pm.Stop();
        }

        /// <summary>
        /// Each label toggle draws or erases its overlay on the current network, then regenerates
        /// the drawing so the change shows.
        /// </summary>
        private void chkShowArrows_CheckedChanged(object sender, EventArgs e)
        {
            if (this.chkShowArrows.Checked)
                this._network.ShowLinkArrows();
            else
                this._network.EraseAllLinkArrows();

            Active.Editor.Regen();
        }

        private void chkShowLinkLabels_CheckedChanged(object sender, EventArgs e)
        {
            if (chkShowLinkLabels.Checked)
                this._network.ShowLinkLabels();
            else
                this._network.EraseAllLinkLabels();

            Active.Editor.Regen();
        }

        private void chkShowNodeLabels_CheckedChanged(object sender, EventArgs e)
        {

            if (chkShowNodeLabels.Checked)
                this._network.ShowDemandLabels();
            else
                this._network.EraseAllNodeLabels();

            Active.Editor.Regen();
        }

        private void applyScenario(DemandScenario scenario)
        {
            // Replaces the network's demand nodes with the nodes saved in the scenario, then
            // solves and redraws.
            this._network.SetDemandNodes(scenario.Demands);
            this.SolveActiveNetwork();
            Active.Editor.Regen();
        }

        private void cboScenario_change(object sender, EventArgs e)
        {
            DemandScenario scenario;
            // An empty list exits, so a change event with no scenarios loaded does nothing.
            if (this.demandScenarios.Count > 0)
            {
                scenario = this.demandScenarios[this.cboScenarios.SelectedIndex];
                this.applyScenario(scenario);
            }
            else
                return;
        }


        private void btnSaveDemandScenario_Click(object sender, EventArgs e)
        {
            // Create the new scenario
            string name = "Scenario" + (demandScenarios.Count + 1);

            // Copies, as the drawing keeps them: clearing the network's demands leaves the scenario's.
            List<HydraulicNode> nodeList = this._network.Nodes.Where(node => node.Demand > 0)
                .Select(node => new HydraulicNode(node.Position) { ID = node.ID, Demand = node.Demand }).ToList();

            DemandScenario scenario = new DemandScenario(name, nodeList);
            // Saved to the drawing first; adding it to the bound list then shows it in the combo
            // box.
            scenario.SaveToNOD();
            this.demandScenarios.Add(scenario);
        }

        private void NodeDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            var rowIndex = e.RowIndex;
            if (rowIndex < 0)
                return;
            // Indexes nodeBind, the same source the grid shows, so a filtered row maps to the
            // correct node. Header clicks have a row index of -1.
            var clickedNode = nodeBind[rowIndex] as HydraulicNode;

            if (clickedNode == null) // No node or header
                return;

            ObjectId nodeLabelId = clickedNode.ShowNodeLabel(5, 0.2);

            // Zooms only when a label object was created.
            if (nodeLabelId != ObjectId.Null)
            {
                Utililty.ZoomToAndHighlight(nodeLabelId, 8);
                Active.Editor.Regen();
            }

        }

        private void LinkDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            var rowIndex = e.RowIndex;
            if (rowIndex < 0)
                return;
            // Looks up the clicked row in linkBind, which RefreshPipeGrid keeps aligned with the
            // grid.
            var clickedLink = linkBind[rowIndex] as HydraulicLink;

            if (clickedLink == null)
                return;

            // Links whose pipe has no drawing object are ignored.
            if (clickedLink.Pipe.ObjID != ObjectId.Null)
            {
                Utililty.ZoomToAndHighlight(clickedLink.Pipe.ObjID, 3); 
            }

        }

        private void btnSetActivePOC_Click(object sender, EventArgs e)
        {
             Active.Document.SendStringToExecute("IR_SetActivePOC ", true, false, false);
        }

        private void btnClearActivePOCs_Click(object sender, EventArgs e)
        {
            Active.Document.SendStringToExecute("IR_ClearActivePOCs ", true, false, false);
        }
    }
}
