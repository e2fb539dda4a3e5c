using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Bricscad.Host;
using Teigha.DatabaseServices;
using Xunit;

namespace ZALBENEX.Tests
{
    /// <summary>The valve, controller and zone-sizing commands, typed on a drawing with one zone.</summary>
    public class ValveZoneTests
    {
        const string RCV = "ZALBENEX_RCVALVE", DESIGNATOR = "ZALBENEX_DESIGNATOR", HYDRO = "ZALBENEX_HYDRO_PROPS";

        [Fact]
        public void IR_InsValve_places_the_palette_valve_on_the_mainline_and_splits_it()
        {
            Cad.NewDrawing();
            var main = Cad.AddPolyline("MAIN", false, 0, 50, 100, 50);
            SetXData(main, "ZALBENEX_PIPE", Int(7), "ZALBENEX_MAIN_PIPE", Int(7));
            var grid = AllControls(ZALBENEX_Palettes._valveControl).OfType<DataGridView>().Single();
            grid.ClearSelection();
            grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[2].Value == "IR-GV").Selected = true;

            Cad.Run("IR_InsValve", "50,50.5");

            var valve = All("ZALBENEX_MAINVALVE").Single();
            Assert.Equal("IR-GV", Get(valve, o => ((BlockReference)o).Name));
            Assert.Equal(new[] { 50.0, 50.0 }, Get(valve, o => new[] { ((BlockReference)o).Position.X, ((BlockReference)o).Position.Y }));
            Assert.Equal(new[] { 50.0, 100.0 }, All("ZALBENEX_MAIN_PIPE").Select(id => Get(id, o => ((Curve)o).EndPoint.X)).OrderBy(x => x));
        }

        [Fact]
        public void IR_InsValve_with_no_valve_tab_makes_the_tool_palette_instead_of_failing()
        {
            Cad.NewDrawing();
            var control = ZALBENEX_Palettes._valveControl;
            ZALBENEX_Palettes._valveControl = null;
            try
            {
                var output = Cad.Run("IR_InsValve");

                Assert.DoesNotContain("ZALBENEX error", output);
                Assert.NotNull(ZALBENEX_Palettes._valveControl);
                Assert.Empty(All("ZALBENEX_VALVE"));
            }
            finally { ZALBENEX_Palettes._valveControl = control; }
        }

        [Fact]
        public void IR_InsertDripValve_and_IR_InsertDripCap_insert_a_control_valve_and_a_main_valve()
        {
            Cad.NewDrawing();
            Cad.Run("IR_InsertDripValve", "10,10", "180", "IR_InsertDripCap", "30,10", "");

            var drip = All(RCV).Single();
            Assert.Equal("IR-DRCV", Get(drip, o => ((BlockReference)o).Name));
            Assert.Equal(Math.PI - 1.572, Get(drip, o => ((BlockReference)o).Rotation), 6);   // the rotation prompt takes 1.572 off
            var cap = All("ZALBENEX_MAINVALVE").Single();
            Assert.Equal("IR-FLUSHCAP", Get(cap, o => ((BlockReference)o).Name));
            Assert.Equal(20 * 0.1, Get(cap, o => ((BlockReference)o).ScaleFactors.X), 6);
        }

        [Fact]
        public void IR_AggressiveSizeValves_sizes_the_zone_from_the_sprinkler_flows_and_shows_the_designator()
        {
            Cad.NewDrawing();
            var valve = Zone(3);

            Cad.Run("IR_AggressiveSizeValves", "0,0", "");

            Assert.Equal(5.2, (double)Xd(valve, RCV)[1], 6);
            Assert.Equal("5.2", Attributes(All(DESIGNATOR).Single())["FLOW"]);
            Assert.All(All("ZALBENEX_SPRINKLER"), s => Assert.NotNull(Xd(s, "ZALBENEX-V-" + valve.Handle)));
            // The link next to the valve carries both flows, at 3/4" (pipe 3): 0.4085 * 5.2 / 0.93² ft/s.
            var first = All("ZALBENEX_SPRINKLER_LATERAL_PIPE").Single(id => Get(id, o => ((Curve)o).StartPoint.X) == 0);
            Assert.Equal(0.4085 * 5.2 / (0.93 * 0.93), (double)Xd(first, HYDRO)[0], 2);
            // Each head keeps the pressure computed at the end of the lateral that feeds it.
            Assert.Equal(All("ZALBENEX_SPRINKLER_LATERAL_PIPE").OrderBy(id => Get(id, o => ((Curve)o).StartPoint.X)).Select(id => Xd(id, HYDRO)[3]),
                All("ZALBENEX_SPRINKLER").OrderBy(id => Get(id, o => ((BlockReference)o).Position.X)).Select(id => Xd(id, "ZALBENEX_SPRINKLERNODE")[1]));
        }

        [Fact]
        public void Sizing_upsizes_a_lateral_to_the_last_pipe_of_the_catalogue()
        {
            Cad.NewDrawing();
            var valve = Zone(74);
            ZALBENEX_Settings.LateralPipe = 74;   // 1/2" poly drip tubing: 5.2 gpm runs at 5.5 ft/s, over the 5 ft/s limit
            ZALBENEX_Settings.SetStringSetting("LatLabelLayerName", "03284-Lateral Labels");   // as the settings form saves it

            Cad.Run("IR_AggressiveSizeValves", "0,0", "");

            Assert.Empty(Cad.Dialogs);
            Assert.Equal(5.2, (double)Xd(valve, RCV)[1], 6);
            var ids = All("ZALBENEX_SPRINKLER_LATERAL_PIPE").OrderBy(id => Get(id, o => ((Curve)o).StartPoint.X))
                .Select(id => Convert.ToInt32(Xd(id, "ZALBENEX_PIPE")[0]));
            Assert.Equal(new[] { 75, 74 }, ids);
            var db = HostSession.ActiveDatabase;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var labels = ((BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead)).Cast<ObjectId>()
                    .Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<MLeader>().ToList();
                Assert.NotEmpty(labels);
                Assert.All(labels, l => Assert.Equal("03284-Lateral Labels", l.Layer));
            }
        }

        [Fact]
        public void Sizing_and_evaluating_refuse_a_valve_with_two_laterals_on_it_or_two_heads_on_one_node()
        {
            Cad.NewDrawing();
            var valve = Zone(3);
            var second = Lateral(0, 0, 0, 20, 3);

            var output = Cad.Run("IR_AggressiveSizeValves", "0,0", "", "IR_EvaluateValves", "0,0", "");

            Assert.Equal(2, output.Split(new[] { "Too many source sections on valve!" }, StringSplitOptions.None).Length - 1);
            Assert.Equal(10, Get(second, o => ((Entity)o).ColorIndex));
            Assert.Equal(0.0, (double)Xd(valve, RCV)[1]);
            Assert.Empty(All(DESIGNATOR));

            Cad.NewDrawing();
            Zone(3);
            SetXData(Cad.AddBlockReference("IR-S12F", 40, 0), "ZALBENEX_SPRINKLER", Text("Generic_Spray_12F_30"));
            Assert.Contains("Duplicate sprinkler found, zone network invalid!", Cad.Run("IR_EvaluateValves", "0,0", ""));
        }

        [Fact]
        public void IR_SizeValves_shows_the_activation_form_and_sizes_nothing_while_not_activated()
        {
            Cad.NewDrawing();
            var valve = Zone(3);

            Cad.Run("IR_SizeValves", "0,0", "");

            Assert.False(ZALBENEX_Application.isGenuine);
            Assert.Contains(Cad.Dialogs, d => d.StartsWith("ZALBENEX Activation"));
            Assert.Equal(0.0, (double)Xd(valve, RCV)[1]);
        }

        [Fact]
        public void IR_EvaluateValves_computes_the_drawn_pipes_without_resizing_them()
        {
            Cad.NewDrawing();
            var valve = Zone(1);   // 1/4" tubing, far too small
            Cad.Run("IR_InsertDripValve", "0,-50", "");   // a valve with no laterals, picked first, is passed over

            Cad.Run("IR_EvaluateValves", "0,-50", "0,0", "");

            Assert.Equal(5.2, (double)Xd(valve, RCV)[1], 6);
            var pipes = All("ZALBENEX_SPRINKLER_LATERAL_PIPE");
            Assert.All(pipes, id => Assert.Equal(1, Convert.ToInt32(Xd(id, "ZALBENEX_PIPE")[0])));
            Assert.Contains(pipes, id => Math.Abs((double)Xd(id, HYDRO)[0] - 0.4085 * 5.2 / (0.17 * 0.17)) < 0.01);
        }

        [Fact]
        public void IR_ClearSizingData_and_SSN_act_on_the_zone_of_the_picked_object_only()
        {
            Cad.NewDrawing();
            var valve = Zone(3);
            var other = Cad.AddPolyline("OTHER", false, 0, -30, 50, -30);
            Cad.Run("IR_AggressiveSizeValves", "0,0", "");

            var none = Cad.Run("SSN", "25,-30", "IR_ClearSizingData", "25,-30");
            Cad.Run("SSN", "30,0");
            var selected = HostSession.ActiveDocument.Editor.SelectImplied().Value.GetObjectIds();

            Assert.Equal(2, none.Split(new[] { "No ValveID found on object." }, StringSplitOptions.None).Length - 1);
            Assert.Equal(6, selected.Length);   // valve, designator, 2 laterals, 2 sprinklers
            Assert.DoesNotContain(other, selected);

            Cad.Run("IR_ClearSizingData", "30,0");

            Assert.Equal(0.0, (double)Xd(valve, RCV)[1]);
            Assert.Empty(All(DESIGNATOR));
            Assert.Empty(All(HYDRO));
            Assert.All(All("ZALBENEX_SPRINKLER"), s => Assert.Null(Xd(s, "ZALBENEX-V-" + valve.Handle)));
        }

        [Fact]
        public void IR_AreaLayer2Valves_sums_each_areas_polygon_into_the_valve_of_its_sprinkler()
        {
            Cad.NewDrawing();
            var valve = Zone(3);
            Cad.Run("IR_AggressiveSizeValves", "0,0", "");
            Cad.AddPolyline("AREAS", true, 10, -10, 30, -10, 30, 10, 10, 10);
            Cad.AddPolyline("AREAS", true, 30, -5, 50, -5, 50, 5, 30, 5);
            var empty = Cad.AddPolyline("AREAS", true, 100, 0, 110, 0, 110, 10, 100, 10);

            Cad.Run("IR_AreaLayer2Valves", "10,-10");

            Assert.Equal(400.0 + 200.0, (double)Xd(valve, RCV)[0], 6);
            Assert.Equal("600.00", Attributes(All(DESIGNATOR).Single())["AREA"]);
            Assert.Equal(1, Get(empty, o => ((Entity)o).ColorIndex));
        }

        [Fact]
        public void IR_Areas2SingleValve_assigns_the_closed_polylines_total_and_refuses_an_open_one()
        {
            Cad.NewDrawing();
            var valve = Zone(3);
            Cad.AddPolyline("AREAS", true, 100, 0, 110, 0, 110, 10, 100, 10);
            Cad.AddPolyline("AREAS", true, 120, 0, 125, 0, 125, 4, 120, 4);
            Cad.AddPolyline("AREAS", false, 140, 0, 150, 0, 150, 10);

            var output = Cad.Run("IR_Areas2SingleValve", "145,0", "", "IR_Areas2SingleValve", "100,5", "120,2", "", "0,1");

            Assert.Contains("Polylines must be closed.", output);
            Assert.Contains("(120.0)", output);
            Assert.Equal(120.0, (double)Xd(valve, RCV)[0], 6);
            Assert.Equal("120.00", Attributes(All(DESIGNATOR).Single())["AREA"]);
        }

        [Fact]
        public void IR_WeightedArea_shares_each_polygon_among_its_sprinklers_by_their_coverage()
        {
            Cad.NewDrawing();
            var valve = Zone(3);
            Cad.Run("IR_AggressiveSizeValves", "0,0", "");
            Cad.AddPolyline("AREAS", true, 10, -10, 45, -10, 45, 10, 10, 10);

            var output = Cad.Run("IR_WeightedArea", "10,-10");

            Assert.Contains("1 valves (2 sprinklers) updated with 700 area", output);
            Assert.Equal(700.0, (double)Xd(valve, RCV)[0], 6);
            // Each sprinkler keeps its share (weighted area) and its coverage inside the polygon (area);
            // the one at 20,0 covers more of it than the one at 40,0, 5 from the edge.
            var data = All("ZALBENEX_SPRINKLER").OrderBy(s => Get(s, o => ((BlockReference)o).Position.X))
                .Select(s => Xd(s, "ZALBENEX_SPRINKLER")).ToList();
            double covered = (double)data[0][3] + (double)data[1][3];
            Assert.True((double)data[0][3] > (double)data[1][3]);
            Assert.All(data, d => Assert.Equal(700.0 * (double)d[3] / covered, (double)d[1], 6));
        }

        [Fact]
        public void IR_InsertController_and_IR_NumberValves_number_valves_to_the_controllers_stations()
        {
            Cad.NewDrawing();
            Assert.Contains("No irrigation controllers found", Cad.Run("IR_NumberValves"));
            var valve = Zone(3);
            Cad.Run("IR_AggressiveSizeValves", "0,0", "", "IR_InsertController", "A", "100,100");

            // Enter keeps the offered station and the Single option; the designator is picked.
            Cad.Run("IR_NumberValves", "", "", "0,-3", "");
            var output = Cad.Run("IR_NumberValves", "*Cancel*");

            Assert.Equal("A", Get(All("ZALBENEX_CONTROLLER").Single(), o => Attributes(o.ObjectId)["ID"]));
            Assert.Equal(new object[] { "A", (short)1 }, Xd(valve, RCV).Skip(5).Take(2));
            Assert.Contains("Station number to start from <2>", output);
        }

        [Fact]
        public void IR_NumberValves_Multiple_numbers_the_selected_valves_nearest_the_picked_point_first()
        {
            Cad.NewDrawing();
            Cad.Run("IR_InsertDripValve", "0,0", "", "IR_InsertDripValve", "50,0", "", "IR_InsertController", "C", "100,100");

            Cad.Run("IR_NumberValves", "5", "M", "W -10,-10 60,10", "", "60,0", "");

            var stations = All(RCV).OrderBy(v => Get(v, o => ((BlockReference)o).Position.X)).Select(v => Xd(v, RCV)[6]);
            Assert.Equal(new object[] { (short)6, (short)5 }, stations);
            Assert.Equal(2, All(DESIGNATOR).Count);
        }

        [Fact]
        public void IR_ShowDesignator_shows_flow_size_area_controller_and_station()
        {
            Cad.NewDrawing();
            var valve = Zone(3);
            SetXData(valve, "ZALBENEX_RCVALVE", Real(150), Real(30), Text(""), Real(30), Real(0), Text("B"), Int(4), Real(0));

            Cad.Run("IR_ShowDesignator", "0,0", "");

            var atts = Attributes(All(DESIGNATOR).Single());
            Assert.Equal(new[] { "30", "1.5\"", "150.00", "B", "4" }, new[] { "FLOW", "SIZE", "AREA", "CONTROLLER", "STATIONID" }.Select(t => atts[t]));
        }

        [Fact]
        public void IR_SetRequiredDepth_refuses_zero_and_sets_the_depth_of_the_picked_designators_valve()
        {
            Cad.NewDrawing();
            var valve = Zone(3);
            Cad.Run("IR_AggressiveSizeValves", "0,0", "");

            var output = Cad.Run("IR_SetRequiredDepth", "0", "0.3", "0,-3", "");

            Assert.Contains("Value must be positive and nonzero.", output);
            Assert.Equal(0.3, (double)Xd(valve, RCV)[7], 6);
        }

        // A drip control valve typed at the origin feeding two 12F sprays (2.6 gpm each) at 20,0 and
        // 40,0 through laterals of the given pipe.
        static ObjectId Zone(int pipe)
        {
            Cad.Run("IR_InsertDripValve", "0,0", "");
            Lateral(0, 0, 20, 0, pipe);
            Lateral(20, 0, 40, 0, pipe);
            foreach (var x in new[] { 20, 40 })
                SetXData(Cad.AddBlockReference("IR-S12F", x, 0), "ZALBENEX_SPRINKLER", Text("Generic_Spray_12F_30"));
            return All(RCV).Single();
        }

        static ObjectId Lateral(double x1, double y1, double x2, double y2, int pipe)
        {
            var id = Cad.AddPolyline("LAT", false, x1, y1, x2, y2);
            SetXData(id, "ZALBENEX_SPRINKLER_LATERAL_PIPE", Int(pipe), "ZALBENEX_PIPE", Int(pipe));
            return id;
        }

        static TypedValue Int(int v) => new TypedValue(1070, (short)v);
        static TypedValue Real(double v) => new TypedValue(1040, v);
        static TypedValue Text(string v) => new TypedValue(1000, v);

        /// <summary>Replaces the object's xdata with the application names (strings) and values given.</summary>
        static void SetXData(ObjectId id, params object[] items)
        {
            var db = HostSession.ActiveDatabase;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var apps = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForWrite);
                var rb = new ResultBuffer();
                foreach (var item in items)
                {
                    if (item is string app && !apps.Has(app))
                    {
                        var rec = new RegAppTableRecord { Name = app };
                        apps.Add(rec);
                        tr.AddNewlyCreatedDBObject(rec, true);
                    }
                    rb.Add(item is string name ? new TypedValue(1001, name) : (TypedValue)item);
                }
                tr.GetObject(id, OpenMode.ForWrite).XData = rb;
                tr.Commit();
            }
        }

        /// <summary>The values the object holds under the application (without its name), or null.</summary>
        static object[] Xd(ObjectId id, string app) =>
            Get(id, o => o.GetXDataForApplication(app)?.AsArray().Skip(1).Select(v => v.Value).ToArray());

        static T Get<T>(ObjectId id, Func<DBObject, T> read)
        {
            using (var tr = HostSession.ActiveDatabase.TransactionManager.StartTransaction())
                return read(tr.GetObject(id, OpenMode.ForRead));
        }

        /// <summary>Model-space entities that carry xdata of the application.</summary>
        static List<ObjectId> All(string app)
        {
            var db = HostSession.ActiveDatabase;
            using (var tr = db.TransactionManager.StartTransaction())
                return ((BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead)).Cast<ObjectId>()
                    .Where(id => tr.GetObject(id, OpenMode.ForRead).GetXDataForApplication(app) != null).ToList();
        }

        static Dictionary<string, string> Attributes(ObjectId blockReference)
        {
            using (var tr = HostSession.ActiveDatabase.TransactionManager.StartTransaction())
                return ((BlockReference)tr.GetObject(blockReference, OpenMode.ForRead)).AttributeCollection.Cast<ObjectId>()
                    .Select(id => (AttributeReference)tr.GetObject(id, OpenMode.ForRead)).ToDictionary(a => a.Tag, a => a.TextString);
        }

        static IEnumerable<Control> AllControls(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));
    }
}
