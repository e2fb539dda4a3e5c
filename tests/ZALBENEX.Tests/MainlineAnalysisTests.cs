/*
 * Checks the mainline hydraulic commands and the analysis palette by typing commands on the host's
 * command line and pressing palette controls by reflection on their private fields. Each test
 * opens a new drawing, directly or through MainlineWithOneValve, so state left in the static Cad
 * helpers and in the palette does not carry between tests. The set-up draws a polyline mainline
 * tagged with pipe XData, a valve block carrying its zone flow in XData, and a point of
 * connection, then saves, so a solve writes its files into the drawing's folder. Results are read
 * back from XData, block references, attributes, grid rows and files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Bricscad.Host;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using ZALBENEX.Hydraulic;
using Xunit;

namespace ZALBENEX.Tests
{
    /// <summary>
    /// Mainline hydraulic analysis: points of connection, demands and the analysis palette, whose
    /// solve runs the EPANET toolkit (the epanet2 stand-in) on a drawing saved in a folder.
    /// </summary>
    public class MainlineAnalysisTests
    {
        /// <summary>
        /// 184.8 is 80 psi times 2.31, the feet of head per psi that the reservoir XData holds.
        /// </summary>
        [Fact]
        public void InsPOC_places_a_point_of_connection_of_80_psi_at_the_point_and_rotation_given()
        {
            Cad.NewDrawing();

            // Each argument is one command-line answer: the command, the insertion point, then the
            // angle; 90 ends up as π/2 radians before the 1.572 is taken off.
            Cad.Run("IR_InsPOC", "10,10", "90");

            var poc = Single("IR-POC");
            Assert.Equal(new[] { 10.0, 10.0 }, new[] { poc.Position.X, poc.Position.Y });
            Assert.Equal(ZALBENEX_Settings.IrrigationLayerPrefix + "POC", poc.Layer);
            Assert.Equal(Active.DrawingScale * 0.15, poc.ScaleFactors.X, 6);
            Assert.Equal(184.8, Real(poc.ObjectId, "ZALBENEX_RESERVOIR"), 6);
            // The typed angle less 1.572, as PromptUserRotation turns it.
            Assert.Equal(System.Math.PI / 2 - 1.572, poc.Rotation, 6);
        }

        [Fact]
        public void PresserPOC_sets_the_head_and_SetActivePOC_ClearActivePOCs_choose_the_active_ones()
        {
            Cad.NewDrawing();
            // Two POCs 50 units apart; Single picks each one by its exact X position.
            Cad.Run("IR_InsPOC", "0,0");
            Cad.Run("IR_InsPOC", "50,0");
            var first = Single("IR-POC", 0).ObjectId;
            var second = Single("IR-POC", 50).ObjectId;

            // Only the POC at 0,0 is given 50 psi, so its head becomes 115.5 ft while the other
            // keeps 184.8.
            Cad.Run("IR_PresserPOC", "0,0", "50");
            Assert.Equal(50 * 2.31, Real(first, "ZALBENEX_RESERVOIR"), 6);
            Assert.Equal(184.8, Real(second, "ZALBENEX_RESERVOIR"), 6);

            // The first selection marks both POCs and the second marks only the one at 50,0; the
            // later call leaves the first POC without the active-POC XData. The empty answer ends
            // each selection.
            Cad.Run("IR_SetActivePOC", "0,0", "50,0", "");
            Cad.Run("IR_SetActivePOC", "50,0", "");
            Assert.False(Has(first, "ZALBENEX_ACTIVE_POC"));
            Assert.True(Has(second, "ZALBENEX_ACTIVE_POC"));

            Cad.Run("IR_ClearActivePOCs");
            Assert.False(Has(second, "ZALBENEX_ACTIVE_POC"));
        }

        [Fact]
        public void AddDemands_offers_the_valve_flow_keeps_the_demand_on_zero_and_ClearDemands_removes_it()
        {
            Cad.NewDrawing();
            // One valve flows 12 GPM, the other 0.
            var valve = AddValve(100, 50, 12);
            var other = AddValve(200, 50, 0);

            // An empty answer takes the offered default, the valve's own flow of 12.
            Cad.Run("IR_AddDemands", "100,50", "");
            Assert.Equal(12, Real(valve, "ZALBENEX_EPANET_DEMAND"));

            // Answering 0 leaves the demand at 12; the prompt shows the default in angle brackets.
            var output = Cad.Run("IR_AddDemands", "100,50", "0");
            Assert.Contains("Enter Demand (GPM) for valve <12>:", output);
            Assert.Equal(12, Real(valve, "ZALBENEX_EPANET_DEMAND"));

            // One selection, here a window, may hold several valves.
            Assert.Contains("Enter Demand (GPM) for 2 valves:", Cad.Run("IR_AddMultipleDemands", "W 90,40 210,60", "7.5"));
            // The window from 90,40 to 210,60 holds both valves, at 100,50 and 200,50, so both get
            // 7.5.
            Assert.Equal(7.5, Real(valve, "ZALBENEX_EPANET_DEMAND"));
            Assert.Equal(7.5, Real(other, "ZALBENEX_EPANET_DEMAND"));

            Cad.Run("IR_ClearDemands", "100,50", "200,50", "");
            Assert.False(Has(valve, "ZALBENEX_EPANET_DEMAND"));
            Assert.False(Has(other, "ZALBENEX_EPANET_DEMAND"));
        }

        [Fact]
        public void Solve_runs_epanet_beside_the_drawing_and_shows_the_results()
        {
            // MainlineWithOneValve returns the saved drawing's folder, where the solve writes its
            // input file and log.
            var folder = MainlineWithOneValve(12);
            Cad.Run("IR_MainlineAnalysis");
            Assert.True(ZALBENEX_Palettes._MainlineAnalyzeControl.Visible);

            Press("btnSolve");

            Assert.True(File.Exists(Path.Combine(folder, "ZALBENEX.inp")));
            Assert.Contains("Analysis begun", File.ReadAllText(Path.Combine(folder, "ZALBENEX.log")));
            // The set-up has one pipe and one valve, so each grid shows a single row.
            var link = Rows<HydraulicLink>("grdLinks").Single();
            Assert.Equal(12, link.Flow, 3);
            // Hazen-Williams in US units: 150 ft of 2.149 in pipe, C = 150.
            double feetLost = 4.727 * 150 * Math.Pow(12 / 448.831, 1.852) / Math.Pow(150, 1.852) / Math.Pow(2.149 / 12, 4.871);
            // 12 GPM is about 0.0267 cfs and the pipe bore about 0.179 ft, so about 0.35 ft is
            // lost and the valve sees about (184.8 − 0.35) / 2.31 ≈ 79.85 psi.
            double psi = (184.8 - feetLost) / 2.31;
            var node = Rows<HydraulicNode>("grdNodes").Single();
            Assert.Equal(psi, node.Pressure, 2);
            // Flow in cfs over the bore's area: about 0.0267 / 0.0252 ≈ 1.06 ft/s.
            Assert.Equal(12 / 448.831 / (Math.PI * Math.Pow(2.149 / 24, 2)), link.Velocity, 3);
            Assert.Equal("Finished.", Text("lblStatus"));
            // The grids' cells show the bound items' values.
            Assert.Equal(new object[] { link.ID, link.Length, link.NominalSize, link.Flow, link.Velocity }, Cells("grdLinks"));
            // Cells reads the first row only, in column order.
            Assert.Equal(new object[] { node.ID, node.Pressure, node.RequiredPressure, node.Demand }, Cells("grdNodes"));

            // Results on the drawing: the valve's pressure, its label, the link label and the flow arrow.
            Assert.Equal(psi, Real(node.ObjId, "ZALBENEX_EPANET_PRESSURE"), 2);
            Assert.Equal(psi.ToString("F2") + "PSI", Attribute(Single("IR-NodeLabel"), "PRESSURE"));
            // Colour 5 here, for a positive pressure; the negative-pressure test expects colour 1.
            Assert.Equal(5, Single("IR-NodeLabel").ColorIndex);
            Assert.Equal("12 GPM", Attribute(Single("IR-LinkLabel"), "FLOW"));
            // The arrow on the first leg (0,0 to 100,0) points with the flow, along +X.
            var arrow = Single("ZALBENEX_FLOWARROW");
            // The unit vector from the insertion point to the tip must be +X, the direction of the
            // first leg.
            Assert.Equal(1, (Tip(arrow) - arrow.Position).GetNormal().X, 6);

            // Saved and opened again: the replaced labels' attributes went with them.
            var drawing = HostSession.ActiveDatabase.Filename;
            // Saving and opening the drawing again checks what is stored, not what is held in
            // memory.
            Cad.Run("save");
            HostSession.CloseAll();
            HostSession.Open(drawing);
            // No loose DBText is left in the current space after reopening, and exactly one node
            // label survives.
            using (var tr = HostSession.ActiveDatabase.TransactionManager.StartTransaction())
                Assert.DoesNotContain(((BlockTableRecord)tr.GetObject(HostSession.ActiveDatabase.CurrentSpaceId, OpenMode.ForRead)).Cast<ObjectId>(), id => tr.GetObject(id, OpenMode.ForRead) is DBText);
            Assert.Single(Blocks("IR-NodeLabel"));
        }

        [Fact]
        public void Palette_buttons_run_the_demand_and_POC_commands_and_solve_again()
        {
            MainlineWithOneValve(12);
            Cad.Run("IR_MainlineAnalysis");
            Press("btnSolve");
            double before = Rows<HydraulicNode>("grdNodes").Single().Pressure;

            // The palette button runs the demand command; the two answers pick the valve and give
            // it 40 GPM. More flow loses more head, so the pressure falls.
            Press("btnAddDemand", "100,50", "40");
            Assert.Equal(40, Rows<HydraulicNode>("grdNodes").Single().Demand, 3);
            Assert.True(Rows<HydraulicNode>("grdNodes").Single().Pressure < before);

            // The POC is set to 60 psi; friction keeps the valve's pressure below that, and the
            // total-flow label sums the one 40 GPM demand.
            Press("btnPOCPressure", "0,0", "60");
            Assert.Equal("40.00", Text("lblTotalFlow"));
            Assert.True(Rows<HydraulicNode>("grdNodes").Single().Pressure < 60);

            Press("btnClearActivePOCs");
            Assert.False(Has(Single("IR-POC").ObjectId, "ZALBENEX_ACTIVE_POC"));
            Press("btnSetActivePOC", "0,0", "");
            Assert.True(Has(Single("IR-POC").ObjectId, "ZALBENEX_ACTIVE_POC"));

            // With its only demand cleared, the valve no longer appears in the node grid as Rows
            // reads it.
            Press("btnClearDemands", "100,50", "");
            Assert.Empty(Rows<HydraulicNode>("grdNodes"));
        }

        [Fact]
        public void Size_scenario_upsizes_a_fast_pipe_and_Report_writes_the_results_beside_the_drawing()
        {
            // 60 GPM in the pipe of ID 4 gives a velocity above 5 ft/s after the first solve.
            var folder = MainlineWithOneValve(60, pipeId: 4);
            Cad.Run("IR_MainlineAnalysis");
            Press("btnSolve");
            Assert.True(Rows<HydraulicLink>("grdLinks").Single().Velocity > 5);

            Press("cmdSizeScenario");

            // 60 GPM runs at 5.3 fps in 2" (ID 7) and at 3.6 fps in 2.5" (ID 8).
            var link = Rows<HydraulicLink>("grdLinks").Single();
            Assert.Equal("2.5", link.NominalSize);
            Assert.True(link.Velocity < 5);
            // The new size is also written back to the pipe's XData as ID 8.
            Assert.Equal(8, Int(link.Pipe.ObjID, "ZALBENEX_PIPE"));

            Press("btnReport");
            var report = File.ReadAllLines(Path.Combine(folder, "Hydraulic Report.tsv"));
            Assert.Equal("[DEMANDS]", report[0]);
            Assert.StartsWith("N1\t60.00\t", report[2]);
            Assert.StartsWith("L0\t150.00\t60.00\t" + link.Velocity.ToString("F2"), report[6]);

            // 600 GPM runs too fast in the largest pipe of its class (6", ID 11): sizing gives up.
            MainlineWithOneValve(600, pipeId: 11);
            Cad.Run("IR_MainlineAnalysis");
            // With no larger size to go to, an error window titled "Mainline Velocity Error" is
            // shown and the pipe keeps ID 11.
            Press("cmdSizeScenario");
            Assert.Contains("Mainline Velocity Error", Cad.Dialogs);
            Assert.Equal(11, Int(Rows<HydraulicLink>("grdLinks").Single().Pipe.ObjID, "ZALBENEX_PIPE"));
        }

        [Fact]
        public void Step_buttons_solve_one_flowing_valve_at_a_time()
        {
            MainlineWithOneValve(12);
            // A second leg from the first valve up to a second valve of 20 GPM.
            AddMainline(7, 100, 50, 100, 100);
            AddValve(100, 100, 20);
            Cad.Run("IR_MainlineAnalysis");
            Press("btnSolve");

            Press("btnNextTimeStep");
            // The label shows the step and the number of flowing valves; each step keeps only one
            // valve's demand, with the other at 0.
            Assert.Equal("2/2", Text("lblValveCount"));
            Assert.Equal(new[] { 0.0, 20.0 }, Rows<HydraulicNode>("grdNodes", all: true).Select(n => n.Demand));

            Press("btnPrevTimeStep");
            Assert.Equal("1/2", Text("lblValveCount"));
            Assert.Equal(new[] { 12.0, 0.0 }, Rows<HydraulicNode>("grdNodes", all: true).Select(n => n.Demand));
        }

        [Fact]
        public void Label_check_boxes_erase_and_redraw_the_labels_and_arrows()
        {
            MainlineWithOneValve(12);
            Cad.Run("IR_MainlineAnalysis");
            Press("btnSolve");

            // Unchecking erases every arrow, link label and node label, and checking again redraws
            // exactly one of each.
            Check("chkShowArrows", false);
            Check("chkShowLinkLabels", false);
            Check("chkShowNodeLabels", false);
            Assert.Empty(Blocks("ZALBENEX_FLOWARROW").Concat(Blocks("IR-LinkLabel")).Concat(Blocks("IR-NodeLabel")));

            Check("chkShowArrows", true);
            Check("chkShowLinkLabels", true);
            Check("chkShowNodeLabels", true);
            Assert.Single(Blocks("ZALBENEX_FLOWARROW"));
            Assert.Single(Blocks("IR-LinkLabel"));
            Assert.Single(Blocks("IR-NodeLabel"));
        }

        [Fact]
        public void A_warning_from_epanet_keeps_the_results_and_valves_numbered_alike_get_distinct_junction_IDs()
        {
            // 200 GPM through 150 ft of 2" pipe from a 5 psi POC: negative pressure, EPANET warning 6.
            MainlineWithOneValve(200);
            // Only 5 psi at the POC for 200 GPM: the pressure goes negative, yet the results stay.
            Cad.Run("IR_PresserPOC", "0,0", "5");
            Cad.Run("IR_MainlineAnalysis");
            Press("btnSolve");
            Assert.True(Rows<HydraulicNode>("grdNodes").Single().Pressure < 0);
            // A negative pressure tints the grid row and turns the label to colour 1.
            Assert.Equal(System.Drawing.Color.PaleVioletRed, Field<DataGridView>("grdNodes").Rows[0].DefaultCellStyle.BackColor);
            Assert.Equal(1, Single("IR-NodeLabel").ColorIndex);
            Assert.Equal("200 GPM", Attribute(Single("IR-LinkLabel"), "FLOW"));

            // Two valves numbered alike: the second junction's ID is stepped on, and the solver gives results.
            var folder = MainlineWithOneValve(12, station: "A");
            AddMainline(7, 100, 50, 100, 100);
            // Both valves use station "A" with number 1, so their junction IDs would clash.
            AddValve(100, 100, 20, station: "A");
            Cad.Run("IR_AddDemands", "100,100", "");
            Cad.Run("IR_MainlineAnalysis");
            Assert.DoesNotContain("EPANET ERROR", Press("btnSolve"));
            var junctions = File.ReadAllText(Path.Combine(folder, "ZALBENEX.inp")).Split('\n');
            // The input file keeps "A1" for one junction and gives the other "A1a".
            Assert.Single(junctions, l => l.StartsWith("A1\t"));
            Assert.Single(junctions, l => l.StartsWith("A1a\t"));
        }

        [Fact]
        public void Solve_without_demand_a_single_pipe_at_the_POC_or_an_active_POC_reports_an_invalid_model()
        {
            // Demand 0 skips IR_AddDemands in the set-up, so no valve has a demand.
            var folder = MainlineWithOneValve(0);
            Cad.Run("IR_MainlineAnalysis");

            // No input file is written when the model is rejected.
            Assert.Contains("Invalid Mainline Model", Press("btnSolve"));
            Assert.False(File.Exists(Path.Combine(folder, "ZALBENEX.inp")));

            // A second pipe starting at the POC gives it two connections, and the model is
            // rejected again even with a demand.
            AddMainline(7, 0, 0, 0, 80);
            Cad.Run("IR_AddDemands", "100,50", "10");
            var output = Press("btnSolve");
            Assert.Contains("Too many connectionions to POC!", output);
            Assert.Contains("Invalid Mainline Model", output);

            // Of two POCs none is active: none is taken.
            Cad.Run("IR_InsPOC", "-50,0");
            // Adding a second POC and clearing the active flags leaves none to take, so no input
            // file is written.
            Cad.Run("IR_ClearActivePOCs");
            Assert.Contains("No Active POCs found in drawing", Press("btnSolve"));
            Assert.False(File.Exists(Path.Combine(folder, "ZALBENEX.inp")));
        }

        [Fact]
        public void A_saved_demand_scenario_is_offered_and_gives_its_demands_back_when_the_palette_is_made()
        {
            MainlineWithOneValve(10);
            AddMainline(7, 100, 50, 100, 100);
            AddValve(100, 100, 30);
            Cad.Run("IR_AddDemands", "100,100", "");
            Cad.Run("IR_MainlineAnalysis");
            Press("btnSaveDemandScenario");
            // Each press saves under the next name: Scenario1, then Scenario2.
            Press("btnSaveDemandScenario");
            Assert.Equal(new[] { "Scenario1", "Scenario2" }, Field<ComboBox>("cboScenarios").Items.Cast<object>().Select(s => s.ToString()));

            // The palette made again (as in a new session) reads the scenarios back and applies the first.
            Cad.Run("IR_ClearDemands", "100,50", "100,100", "");
            // Disposing the palette set and nulling both statics makes the next
            // IR_MainlineAnalysis build the palette again.
            ZALBENEX_Palettes.MainlineAnalysisPaletteSet.Dispose();
            ZALBENEX_Palettes._MainlineAnalyzeControl = null;
            ZALBENEX_Palettes.MainlineAnalysisPaletteSet = null;
            Cad.Run("IR_MainlineAnalysis");

            Assert.Equal("Scenario1", Field<ComboBox>("cboScenarios").Text);
            // The first scenario is applied on load and brings back the 10 and 30 GPM demands that
            // IR_ClearDemands removed.
            Assert.Equal(new[] { 10.0, 30.0 }, Rows<HydraulicNode>("grdNodes").Select(n => n.Demand));
        }

        // ---- drawing set-up: a POC at 0,0, 150 ft of mainline to a valve at 100,50; saved in its folder ----

        static string MainlineWithOneValve(double demand, int pipeId = 7, string station = null)
        {
            Cad.NewDrawing();
            // 100 units along X, then 50 up to the valve: 150 units of pipe, the length the tests
            // check against.
            AddMainline(pipeId, 0, 0, 100, 0, 100, 50);
            AddValve(100, 50, demand, station);
            Cad.Run("IR_InsPOC", "0,0");
            // Without a demand, the valve gets no ZALBENEX_EPANET_DEMAND XData.
            if (demand > 0) Cad.Run("IR_AddDemands", "100,50", "");
            // Saving gives the drawing a file path; the returned folder is where the solve writes
            // its files.
            Cad.Run("save");
            return Path.GetDirectoryName(HostSession.ActiveDatabase.Filename);
        }

        static void AddMainline(int pipeId, params double[] xy)
        {
            var id = Cad.AddPolyline(null, false, xy);
            // The pipe ID goes into both applications as a 16-bit integer (1070).
            SetXData(id, "ZALBENEX_PIPE", new TypedValue(1070, (short)pipeId), "ZALBENEX_MAIN_PIPE", new TypedValue(1070, (short)pipeId));
        }

        /// <summary>A remote control valve of the given zone flow; with a station, numbered as station 1 of that controller.</summary>
        static ObjectId AddValve(double x, double y, double flow, string station = null)
        {
            var id = Cad.AddBlockReference("IR-RCV", x, y);
            // XData layout: app name, a real 0.0, the zone flow, and an empty string; a station
            // adds two reals, the station text and the number 1 as a 16-bit integer.
            var values = new List<object> { "ZALBENEX_RCVALVE", new TypedValue(1040, 0.0), new TypedValue(1040, flow), new TypedValue(1000, "") };
            if (station != null)
                values.AddRange(new object[] { new TypedValue(1040, 30.0), new TypedValue(1040, 0.0), new TypedValue(1000, station), new TypedValue(1070, (short)1) });
            SetXData(id, values.ToArray());
            return id;
        }

        /// <summary>
        /// A string starts a new application (1001) and is registered in the RegApp table first,
        /// since XData may only name registered applications; every other item is added as it is.
        /// </summary>
        static void SetXData(ObjectId id, params object[] appsAndValues)
        {
            var db = HostSession.ActiveDatabase;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var apps = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForWrite);
                var rb = new ResultBuffer();
                foreach (var item in appsAndValues)
                {
                    if (item is string app)
                    {
                        if (!apps.Has(app))
                        {
                            var rec = new RegAppTableRecord { Name = app };
                            apps.Add(rec);
                            tr.AddNewlyCreatedDBObject(rec, true);
                        }
                        rb.Add(new TypedValue(1001, app));
                    }
                    else rb.Add((TypedValue)item);
                }
                tr.GetObject(id, OpenMode.ForWrite).XData = rb;
                tr.Commit();
            }
        }

        // ---- the palette, as a user presses it ----

        static T Field<T>(string name) =>
            (T)typeof(ZALBENEX.Palettes.MainlineAnalyzeControl).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ZALBENEX_Palettes._MainlineAnalyzeControl);

        /// <summary>Clicks a palette button; the lines answer the command it sends. Returns what was printed.</summary>
        static string Press(string button, params string[] answers)
        {
            // OnClick is protected, so it is called by reflection to raise the button's Click
            // handlers as a real click would.
            var click = typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance);
            // Message boxes are noted in Cad.Dialogs and closed, as Cad.Run does.
            var timer = new Timer { Interval = 50 };
            // A modal window runs its own message loop, so the timer ticks while it is open; only
            // the window title is recorded, not the message text that Cad.Run adds.
            timer.Tick += (s, e) =>
            {
                foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
                {
                    Cad.Dialogs.Add(form.Text);
                    form.Close();
                }
            };
            timer.Start();
            // The click runs inside the host session, with the answers fed as command-line input;
            // the printed output is returned.
            try { return HostSession.Run(() => click.Invoke(Field<Button>(button), new object[] { EventArgs.Empty }), string.Join("\n", answers) + "\n"); }
            finally { timer.Dispose(); }
        }

        /// <summary>
        /// The box is changed inside the host session with no input, so its CheckedChanged handlers
        /// run while the drawing is active.
        /// </summary>
        static void Check(string box, bool value) => HostSession.Run(() => Field<CheckBox>(box).Checked = value, "");

        static string Text(string label) => Field<Label>(label).Text;

        static object[] Cells(string grid) => Field<DataGridView>(grid).Rows[0].Cells.Cast<DataGridViewCell>().Select(c => c.Value).ToArray();

        /// <summary>The items a grid's rows hold.</summary>
        static List<T> Rows<T>(string grid, bool all = false)
        {
            // Unchecking the demand-only box lets the grid list nodes with no demand too, as the
            // step test's 0.0 rows need; it is checked again afterwards.
            if (all) Field<CheckBox>("chkDemandOnly").Checked = false;
            try { return Field<DataGridView>(grid).Rows.Cast<DataGridViewRow>().Select(r => r.DataBoundItem).OfType<T>().ToList(); }
            finally { if (all) Field<CheckBox>("chkDemandOnly").Checked = true; }
        }

        // ---- reading the drawing ----

        static List<BlockReference> Blocks(string name)
        {
            var db = HostSession.ActiveDatabase;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead);
                // Block references in the current space are matched by their definition's name.
                return ms.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<BlockReference>()
                    .Where(b => ((BlockTableRecord)tr.GetObject(b.BlockTableRecord, OpenMode.ForRead)).Name == name).ToList();
            }
        }

        /// <summary>
        /// Throws unless exactly one block matches; X is compared exactly.
        /// </summary>
        static BlockReference Single(string name, double? x = null) => Blocks(name).Single(b => x == null || b.Position.X == x);

        static string Attribute(BlockReference block, string tag)
        {
            using (var tr = HostSession.ActiveDatabase.TransactionManager.StartTransaction())
                return block.AttributeCollection.Cast<ObjectId>().Select(a => (AttributeReference)tr.GetObject(a, OpenMode.ForRead)).Single(a => a.Tag == tag).TextString;
        }

        /// <summary>The point of an arrow block in the drawing: its definition's vertex on the X axis.</summary>
        static Point3d Tip(BlockReference arrow)
        {
            using (var tr = HostSession.ActiveDatabase.TransactionManager.StartTransaction())
            {
                var def = (BlockTableRecord)tr.GetObject(arrow.BlockTableRecord, OpenMode.ForRead);
                // The arrow definition must hold exactly one polyline, and the tip is its one
                // vertex lying exactly on Y = 0.
                var outline = def.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<Polyline>().Single();
                var tip = Enumerable.Range(0, outline.NumberOfVertices).Select(i => outline.GetPoint3dAt(i)).Single(p => p.Y == 0);
                // BlockTransform carries the tip from the definition into drawing coordinates.
                return tip.TransformBy(arrow.BlockTransform);
            }
        }

        static TypedValue[] XData(ObjectId id, string app)
        {
            // An application with no XData gives an empty array instead of null.
            using (var tr = id.Database.TransactionManager.StartTransaction())
                return tr.GetObject(id, OpenMode.ForRead).GetXDataForApplication(app)?.AsArray() ?? new TypedValue[0];
        }

        static bool Has(ObjectId id, string app) => XData(id, app).Length > 0;
        /// <summary>
        /// Index 0 is the 1001 application entry, so index 1 is the first value after it.
        /// </summary>
        static double Real(ObjectId id, string app) => (double)XData(id, app)[1].Value;
        /// <summary>
        /// A 1070 value comes back as a short, so it is converted to int.
        /// </summary>
        static int Int(ObjectId id, string app) => Convert.ToInt32(XData(id, app)[1].Value);
    }
}
