/*
 * Drives the pipe, drip and labelling commands through Cad.Run with the answers a user would type
 * at each prompt, then reads the drawing back to check geometry, layers, widths and XData. Each
 * test starts with Cad.NewDrawing and builds its fixtures with the Sprinkler and Pipe helpers,
 * which attach XData through Tag. It then inspects the results with Pipes, All, Read and X. X
 * returns the values stored after an application name, so pipe IDs and hydraulic results are
 * compared as plain object arrays. Some tests also set palette controls or settings before running
 * a command.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Bricscad.Host;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Xunit;
using ZALBENEX.AutodeskUtility;

namespace ZALBENEX.Tests
{
    /// <summary>The pipe and drip commands, typed as a user does.</summary>
    public class PipeTests
    {
        /// <summary>
        /// Application name under which a lateral keeps its pipe ID; fixtures are tagged with it
        /// and the asserts read it back.
        /// </summary>
        const string Lateral = ZALBENEX_AppName.SPRINKLER_LATERAL_PIPE;

        /// <summary>
        /// Three heads sit 20 apart. The picks 0.2,0.1 and 20.1,0 land on heads, so the first pipe
        /// runs 0,0-10,5-20,0, and the snap at 40,0.2 ends a second pipe from 20,0. The second
        /// command's picks snap to nothing, so only End draws that run.
        /// </summary>
        [Fact]
        public void DrawLateral_draws_a_pipe_each_time_a_pick_snaps_and_End_draws_the_rest_hopping_crossed_pipes()
        {
            Cad.NewDrawing();
            Sprinkler(0, 0); Sprinkler(20, 0); Sprinkler(40, 0);

            // The empty answer ends the first command; the second command's run is closed with the
            // End keyword instead.
            Cad.Run("IR_DrawLateral", "0.2,0.1", "10,5", "20.1,0", "40,0.2", "",
                    "IR_DrawLateral", "10,10", "10,-10", "End");

            var pipes = Pipes();
            Assert.Equal(3, pipes.Count);
            // Snapped picks are stored at the sprinkler's insertion point, so the pick 0.2,0.1
            // becomes 0,0.
            Assert.Equal(new[] { P(0, 0), P(10, 5), P(20, 0) }, Vertices(pipes[0]));
            Assert.Equal(new[] { P(20, 0), P(40, 0) }, Vertices(pipes[1]));
            Assert.All(pipes, p => Assert.Equal("03284-Lateral Pipe", p.Layer));
            // The new lateral carries pipe ID 3 under both the generic pipe application and the
            // lateral one.
            Assert.Equal(new object[] { (short)3 }, X(pipes[0], ZALBENEX_AppName.PIPE));
            Assert.Equal(new object[] { (short)3 }, X(pipes[0], Lateral));
            // The unsnapped run ended with End crosses the first pipe at (10,5): a hop of radius 1.25 is cut into it.
            Assert.Equal(new[] { P(10, 10), P(10, 6.25), P(10, 3.75), P(10, -10) }, Vertices(pipes[2]));
            // A bulge of magnitude 1 is a half circle, so the segment from 10,6.25 to 10,3.75 is a
            // semicircular arc; Abs accepts either turning direction.
            Assert.Equal(1.0, System.Math.Abs(pipes[2].GetBulgeAt(1)));
        }

        [Fact]
        public void DrawMainline_draws_a_mainline_to_a_snapped_mainline_splitting_it_and_hops_the_laterals_it_crosses()
        {
            Cad.NewDrawing();
            var lateral = Pipe(Lateral, 3, 0, 0, 40, 0);
            Pipe(ZALBENEX_AppName.MAIN_PIPE, 7, 0, 30, 40, 30);

            // The pick 10,29.9 lies next to the main at y=30, so the run snaps to 10,30, and the
            // empty answer ends the command.
            Cad.Run("IR_DrawMainline", "10,-10", "10,29.9", "");

            var mains = Pipes().Where(p => X(p, ZALBENEX_AppName.MAIN_PIPE) != null).ToList();
            // The existing main is split at the snap point into 0,30-10,30 and 10,30-40,30. The
            // new main is listed after both pieces.
            Assert.Equal(new[] { "0,30 10,30", "10,30 40,30", "10,-10 10,30" }, mains.Select(Text));
            Assert.Equal("03284-Mainline", mains[2].Layer);
            Assert.Equal(new object[] { (short)7 }, X(mains[2], ZALBENEX_AppName.PIPE));
            // Without a settings change, the new main is 0.025 × 20 = 0.5 wide; the settings test
            // below checks the same scaling with 0.1.
            Assert.Equal(0.025 * 20, mains[2].ConstantWidth, 6);
            // The new main crosses the lateral at x=10, so a hop of radius 1.25 replaces the
            // stretch from 8.75 to 11.25.
            Assert.Equal(new[] { P(0, 0), P(8.75, 0), P(11.25, 0), P(40, 0) }, Vertices(Read<Polyline>(lateral)));
        }

        [Fact]
        public void The_sleeve_and_mainline_widths_set_in_the_settings_form_are_the_ones_drawn()
        {
            Cad.NewDrawing();
            // OnDialog runs for each dialog a command shows. Only the settings form has
            // numSleeveWidth, so the pattern match skips every other dialog.
            Cad.OnDialog = form =>
            {
                if (form.Controls.Find("numSleeveWidth", true).FirstOrDefault() is NumericUpDown sleeve)
                {
                    sleeve.Value = 0.25m;
                    ((NumericUpDown)form.Controls.Find("numMainWidth", true)[0]).Value = 0.1m;
                    ((Button)form.Controls.Find("btnOK", true)[0]).PerformClick();
                }
            };
            Cad.Run("IR_Settings");

            // End closes the mainline run so the sleeve command can follow in the same Run call.
            Cad.Run("IR_DrawMainline", "0,0", "50,0", "End", "IR_DrawSleeve", "20,-5", "20,5");

            var pipes = Pipes();
            // The 0.1 set in the form draws a 2.0-wide main, and 0.25 draws a 5.0-wide sleeve.
            Assert.Equal(0.1 * 20, pipes.Single(p => X(p, ZALBENEX_AppName.MAIN_PIPE) != null).ConstantWidth, 6);
            Assert.Equal(0.25 * 20, pipes.Single(p => X(p, ZALBENEX_AppName.SLEEVE_PIPE) != null).ConstantWidth, 6);
        }

        [Fact]
        public void DrawSleeve_draws_the_default_sleeve_pipe_between_the_two_points()
        {
            Cad.NewDrawing();

            Cad.Run("IR_DrawSleeve", "5,-5", "5,5");

            var sleeve = Pipes().Single();
            Assert.Equal(new[] { P(5, -5), P(5, 5) }, Vertices(sleeve));
            Assert.Equal("03284-Sleeve", sleeve.Layer);
            Assert.Equal(new object[] { (short)9 }, X(sleeve, ZALBENEX_AppName.SLEEVE_PIPE));
            // With no settings change, the sleeve is 0.125 × 20 = 2.5 wide and carries ID 9 under
            // the sleeve application.
            Assert.Equal(0.125 * 20, sleeve.ConstantWidth, 6);
        }

        [Fact]
        public void Hop_cuts_a_hop_into_a_picked_pipe_and_leaves_other_polylines_alone()
        {
            Cad.NewDrawing();
            var pipe = Pipe(Lateral, 3, 0, 0, 40, 0);
            var other = Cad.AddPolyline(null, false, 0, 10, 40, 10);

            // Each Hop takes one pick on a polyline; the pick at 30,10 lands on the untagged
            // polyline, which must stay unchanged.
            Cad.Run("Hop", "30,0", "Hop", "30,10");

            // The pick at x=30 cuts out 28.75 to 31.25, the same 1.25 radius as the hops drawn by
            // the pipe commands.
            Assert.Equal(new[] { P(0, 0), P(28.75, 0), P(31.25, 0), P(40, 0) }, Vertices(Read<Polyline>(pipe)));
            // Here the bulge sign is checked too: it is +1 for this pipe, which is drawn left to
            // right.
            Assert.Equal(1.0, Read<Polyline>(pipe).GetBulgeAt(1));
            Assert.Equal(2, Read<Polyline>(other).NumberOfVertices);
        }

        [Fact]
        public void LateralMultiple_chains_the_selected_sprinklers_and_LatStrips_branches_them_off_a_trunk()
        {
            Cad.NewDrawing();
            Sprinkler(0, 0); Sprinkler(20, 0); Sprinkler(40, 0);

            // "C -1,-1 41,1" is a crossing window around all three heads; the empty answer ends
            // the selection.
            Cad.Run("IR_LateralMultiple", "C -1,-1 41,1", "");

            // Neighbouring heads are chained in order, giving one two-point pipe per pair.
            Assert.Equal(new[] { "0,0 20,0", "20,0 40,0" }, Pipes().Select(Text));

            Cad.NewDrawing();
            Sprinkler(0, 0); Sprinkler(10, 5); Sprinkler(20, 0); Sprinkler(30, 5); Sprinkler(40, 0);

            // ALL selects every object in the drawing, and the empty answer ends the selection.
            Cad.Run("IR_LatStrips", "ALL", "");

            // Trunk 10,5-30,5 split at the branch from 20,0; 40,0 branches to the trunk's end.
            Assert.Equal(new[] { "0,0 10,5", "20,0 20,5", "10,5 20,5", "20,5 30,5", "40,0 30,5" }, Pipes().Select(Text));

            // Three heads give no trunk: the third branches to the first.
            Cad.NewDrawing();
            Sprinkler(0, 0); Sprinkler(10, 5); Sprinkler(20, 0);
            Cad.Run("IR_LatStrips", "ALL", "");
            Assert.Equal(new[] { "0,0 10,5", "20,0 0,0" }, Pipes().Select(Text));
        }

        [Fact]
        public void PaintLats_paints_sprinklers_into_laterals_Q_and_A_size_the_brush_and_V_ends_the_run_at_a_valve()
        {
            Cad.NewDrawing();
            Sprinkler(0, 0); Sprinkler(20, 0); Sprinkler(40, 0);

            // The picks at 0,3 and 20,3 paint laterals that pass through them. Q, Q and A resize
            // the brush. V asks for a valve at 30,10, where the second lateral ends. The later
            // 40,3 pick adds no pipe.
            var output = Cad.Run("IR_PaintLats", "0,3", "20,3", "Q", "Q", "A", "V", "30,10", "", "40,3", "");

            // The command output reports the painted heads and their total flow.
            Assert.Contains("2 Sprinklers (2.10 GPM)", output);
            Assert.Equal(new[] { "0,0 0,3 20,0", "20,0 20,3 30,10" }, Pipes().Select(Text));
            // After two Q answers and one A answer, the brush radius setting reads 5.0.
            Assert.Equal(5.0, ZALBENEX_Settings.PaintRadius);
            // The valve is the only block reference carrying RCVALVE XData.
            var valve = Read<BlockReference>(All<BlockReference>().Single(id => X(Read<DBObject>(id), ZALBENEX_AppName.RCVALVE) != null));
            Assert.Equal(new Point3d(30, 10, 0), valve.Position);
            Assert.Equal("IR-RCV", valve.Name);
        }

        [Fact]
        public void LabelPipe_labels_a_lateral_and_a_mainline_each_on_its_own_layer()
        {
            Cad.NewDrawing();
            var lateral = Pipe(Lateral, 3, 0, 0, 40, 0);
            var main = Pipe(ZALBENEX_AppName.MAIN_PIPE, 7, 0, 20, 40, 20);

            // Each label takes a pick on the pipe and then a landing point for the leader.
            Cad.Run("IR_LabelPipe", "30,0", "30,10", "IR_LabelPipe", "10,20", "10,30");

            var labels = All<MLeader>().Select(Read<MLeader>).ToList();
            // Lateral ID 3 is labelled 0.75" and main ID 7 is labelled 2", each on its own layer
            // and in its own multileader style.
            Assert.Equal(new[] { "0.75\"", "2\"" }, labels.Select(l => l.MText.Contents));
            Assert.Equal(new[] { "03284-Lateral Size", "03284-MainSize" }, labels.Select(l => l.Layer));
            Assert.Equal(new[] { "ZALBENEX_PipeSize", "ZALBENEX_MainlineSize" }, labels.Select(l => Read<MLeaderStyle>(l.MLeaderStyle).Name));
            // The label's handle is stored on its pipe under LABEL_HANDLE; the SetPipeSize test
            // relies on that label being updated in place.
            Assert.Equal(new object[] { labels[0].Handle.ToString() }, X(Read<DBObject>(lateral), ZALBENEX_AppName.LABEL_HANDLE));
            Assert.Equal(new object[] { labels[1].Handle.ToString() }, X(Read<DBObject>(main), ZALBENEX_AppName.LABEL_HANDLE));
        }

        [Fact]
        public void SetPipeSize_gives_the_pickfirst_pipes_the_palette_pipe_relabels_them_and_clears_their_hydraulics()
        {
            Cad.NewDrawing();
            var pipe = Pipe(Lateral, 3, 0, 0, 40, 0);
            // Hydraulic results are attached first so the test can see them cleared.
            Tag(pipe, Hydraulics(2.5));
            Cad.Run("IR_LabelPipe", "30,0", "30,10");
            // This is the pipe palette grid; the row whose first cell is 4 holds the pipe ID to
            // apply.
            var grid = (DataGridView)ZALBENEX_Palettes._pipeControl.Controls.Find("grdPipes", true)[0];
            grid.ClearSelection();
            grid.Rows.Cast<DataGridViewRow>().Single(r => Equals(r.Cells[0].Value, 4)).Selected = true;

            // The pick 10,0 is typed before the command, so the pipe is already selected when
            // IR_SetPipeSize starts.
            Cad.Run("10,0", "IR_SetPipeSize");

            var line = Read<Polyline>(pipe);
            Assert.Equal(new object[] { (short)4 }, X(line, ZALBENEX_AppName.PIPE));
            Assert.Equal(new object[] { (short)4 }, X(line, Lateral));
            Assert.Null(X(line, ZALBENEX_AppName.HYDRO_PROPS));
            // The existing label now shows the new ID's size, 1".
            Assert.Equal("1\"", Read<MLeader>(All<MLeader>().Single()).MText.Contents);
        }

        [Fact]
        public void ColorPipesBySize_colours_each_selected_pipe_by_its_inner_diameter()
        {
            Cad.NewDrawing();
            var lateral = Pipe(Lateral, 3, 0, 0, 40, 0);
            var main = Pipe(ZALBENEX_AppName.MAIN_PIPE, 7, 0, 20, 40, 20);

            Cad.Run("IR_ColorPipesBySize", "ALL", "");

            // ID 3 takes colour 150 and ID 7 takes colour 40, which ties each colour to the pipe's
            // catalogue entry.
            Assert.Equal(150, Read<Polyline>(lateral).ColorIndex);
            Assert.Equal(40, Read<Polyline>(main).ColorIndex);
        }

        [Fact]
        public void ColorLinksByVelocity_colours_the_pipes_that_hold_hydraulic_results_only()
        {
            Cad.NewDrawing();
            var solved = Pipe(Lateral, 3, 0, 0, 40, 0);
            Tag(solved, Hydraulics(3.5));
            var unsolved = Pipe(Lateral, 3, 0, 20, 40, 20);

            Cad.Run("IR_ColorLinksByVelocity", "ALL", "");

            // A velocity of 3.5 maps to colour 60. Colour index 256 is ByLayer, so the pipe
            // without results was left untouched.
            Assert.Equal(60, Read<Polyline>(solved).ColorIndex);
            Assert.Equal(256, Read<Polyline>(unsolved).ColorIndex);
        }

        [Fact]
        public void DrawPolyPipe_draws_a_poly_drip_spline_through_every_pick_and_a_cancel_draws_nothing()
        {
            Cad.NewDrawing();

            // The empty answer ends the first spline with four fit points; *Cancel* aborts the
            // second, so Single finds exactly one spline.
            Cad.Run("IR_DrawPolyPipe", "0,0", "10,10", "20,0", "30,5", "",
                    "IR_DrawPolyPipe", "0,50", "10,60", "*Cancel*");

            var spline = Read<Spline>(All<Spline>().Single());
            Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(10, 10, 0), new Point3d(20, 0, 0), new Point3d(30, 5, 0) },
                Enumerable.Range(0, spline.NumFitPoints).Select(spline.GetFitPointAt));
            Assert.Equal("03284-Poly Drip", spline.Layer);
            // The spline carries the value 74 under POLYDRIP_PIPE.
            Assert.Equal(new object[] { (short)74 }, X(spline, ZALBENEX_AppName.POLYDRIP_PIPE));
        }

        [Fact]
        public void TestSplineJig3_draws_a_spline_through_the_picks()
        {
            Cad.NewDrawing();

            Cad.Run("TestSplineJig3", "0,50", "10,60", "20,50", "");

            var spline = Read<Spline>(All<Spline>().Single());
            Assert.Equal(new[] { new Point3d(0, 50, 0), new Point3d(10, 60, 0), new Point3d(20, 50, 0) },
                Enumerable.Range(0, spline.NumFitPoints).Select(spline.GetFitPointAt));
        }

        [Fact]
        public void Drip_flows_go_on_the_picked_or_all_same_named_blocks_and_their_total_onto_a_valve()
        {
            Cad.NewDrawing();
            Cad.AddBlockReference("TREE", 0, 0); Cad.AddBlockReference("TREE", 10, 0); Cad.AddBlockReference("SHRUB", 20, 0);
            var valve = Cad.AddBlockReference("IR-RCV", 50, 0);
            // The valve starts with zeroed RCVALVE values so the assigned total can be read back
            // at index 1.
            Tag(valve, new TypedValue(1001, ZALBENEX_AppName.RCVALVE), new TypedValue(1040, 0.0), new TypedValue(1040, 0.0), new TypedValue(1000, ""));

            // Before any flows are assigned, the valve command finds nothing to total.
            Assert.Contains("No flow blocks found", Cad.Run("IR_AssignDripFlowsToValves", ""));
            // The first assignment gives the SHRUB at 20,0 a flow of 30. Picking a TREE, giving 60
            // and answering Yes applies 60 to both TREE blocks. The last command selects
            // everything and picks the valve at 50,0.
            Cad.Run("IR_AssignDripFlows", "20,0", "", "30",
                    "IR_AssignDripFlows", "0,0", "", "60", "Yes",
                    "IR_AssignDripFlowsToValves", "ALL", "", "50,0");

            var flows = All<BlockReference>().Select(Read<BlockReference>).Where(b => b.Name == "ZALBENEX_DRIPFLOW").ToList();
            // The flow markers are listed in drawing order: the shrub's first, then the picked
            // tree's, then the other tree's, totalling 30 + 60 + 60 = 150 GPH.
            Assert.Equal(new[] { 30.0, 60.0, 60.0 }, flows.Select(b => (double)X(b, ZALBENEX_AppName.POLYDRIP_FLOW)[0]));
            Assert.Equal(new[] { 20.0, 0.0, 10.0 }, flows.Select(b => b.Position.X));
            // 150 GPH is 2.5 GPM.
            Assert.Equal(2.5, (double)X(Read<DBObject>(valve), ZALBENEX_AppName.RCVALVE)[1]);
            // Exactly one designator block is placed.
            Assert.Single(All<BlockReference>().Select(Read<BlockReference>), b => b.Name == "IR-designator");
        }

        [Fact]
        public void testJoin_heals_a_straight_mainline_run_into_one_mainline()
        {
            Cad.NewDrawing();
            // A point of connection is inserted before the mains; the empty answer ends that
            // command.
            Cad.Run("IR_InsPOC", "0,0", "");
            Pipe(ZALBENEX_AppName.MAIN_PIPE, 7, 0, 0, 50, 0);
            Pipe(ZALBENEX_AppName.MAIN_PIPE, 7, 50, 0, 100, 0);
            Pipe(ZALBENEX_AppName.MAIN_PIPE, 7, 100, 0, 150, 0);

            var output = Cad.Run("testJoin");

            // The three collinear mains are healed into one, and the output reports the rounds and
            // the removals.
            Assert.Contains("Finished 2 rounds of healing, 1 removed. 1 links in current network.", output);
            Assert.Equal(new[] { "0,0 50,0 100,0 150,0" }, Pipes().Select(Text));
            Assert.Equal(new object[] { (short)7 }, X(Pipes()[0], ZALBENEX_AppName.MAIN_PIPE));
            // A second run finds the single remaining link.
            Assert.Contains("Checking for links to heal, 1 links in current network.", Cad.Run("testJoin"));
        }

        [Fact]
        public void The_drip_commands_not_yet_written_say_so_in_an_alert()
        {
            Cad.NewDrawing();

            // The three commands, typed one after another, each raise one alert.
            Cad.Run("IR_DrawTreeDrip", "IR_DrawShrubDrip", "IR_InsertFlushCap");

            Assert.Equal(Enumerable.Repeat("Not Implemented: Not implemented, get on it Alex!", 3), Cad.Dialogs);
        }

        // ------------------------------------------------------------------ helpers

        static Point2d P(double x, double y) => new Point2d(x, y);

        /// <summary>
        /// Vertices are rounded to 6 decimals so results like 10 - 1.25 compare exactly with
        /// Point2d equality.
        /// </summary>
        static IEnumerable<Point2d> Vertices(Polyline p) =>
            Enumerable.Range(0, p.NumberOfVertices).Select(i => Round(p.GetPoint2dAt(i)));

        static Point2d Round(Point2d p) => new Point2d(System.Math.Round(p.X, 6), System.Math.Round(p.Y, 6));

        /// <summary>
        /// Vertices are rendered as "x,y" and joined by spaces, for example "0,30 10,30", so a
        /// whole drawing's pipes compare as one string sequence.
        /// </summary>
        static string Text(Polyline p) => string.Join(" ", Vertices(p).Select(v => v.X + "," + v.Y));

        /// <summary>The values an object holds under the application, or null without any.</summary>
        static object[] X(DBObject o, string app)
        {
            // An object without XData gives an empty array, so X returns null.
            var values = o.XData?.AsArray() ?? new TypedValue[0];
            // 1001 is the DXF group code of an application name; that application's values run
            // until the next 1001 entry.
            var start = System.Array.FindIndex(values, v => v.TypeCode == 1001 && (string)v.Value == app);
            // For [1001 PIPE, 1070 3, 1001 lateral, 1070 3], X(o, PIPE) returns { (short)3 }.
            return start < 0 ? null : values.Skip(start + 1).TakeWhile(v => v.TypeCode != 1001).Select(v => v.Value).ToArray();
        }

        static T Read<T>(ObjectId id) where T : DBObject
        {
            // The transaction is disposed without a commit, since the helper only reads.
            using (var tr = HostSession.ActiveDatabase.TransactionManager.StartTransaction())
                return (T)tr.GetObject(id, OpenMode.ForRead);
        }

        /// <summary>The model-space entities of the type, in drawing order.</summary>
        static List<ObjectId> All<T>() where T : Entity
        {
            var db = HostSession.ActiveDatabase;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead);
                // Each ID is opened to test its type; enumerating the space's record gives the
                // entities in drawing order.
                return ms.Cast<ObjectId>().Where(id => tr.GetObject(id, OpenMode.ForRead) is T).ToList();
            }
        }

        static List<Polyline> Pipes() => All<Polyline>().Select(Read<Polyline>).ToList();

        /// <summary>Adds the XData, registering its applications.</summary>
        static void Tag(ObjectId id, params TypedValue[] values)
        {
            var db = HostSession.ActiveDatabase;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // The table is opened for write so missing application names can be registered;
                // the database does not accept XData whose application is not registered.
                var apps = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForWrite);
                foreach (var v in values.Where(v => v.TypeCode == 1001 && !apps.Has((string)v.Value)))
                {
                    var app = new RegAppTableRecord { Name = (string)v.Value };
                    apps.Add(app);
                    tr.AddNewlyCreatedDBObject(app, true);
                }
                var o = tr.GetObject(id, OpenMode.ForWrite);
                // The new values are appended after any existing XData, so each Tag call adds its
                // own application groups.
                o.XData = new ResultBuffer((o.XData?.AsArray() ?? new TypedValue[0]).Concat(values).ToArray());
                // The commit keeps both the new table records and the XData.
                tr.Commit();
            }
        }

        static ObjectId Sprinkler(double x, double y)
        {
            var id = Cad.AddBlockReference("IR-S08F", x, y);
            // Sprinkler XData: the catalogue ID as a string, then three reals, all zero.
            Tag(id, new TypedValue(1001, ZALBENEX_AppName.SPRINKLER), new TypedValue(1000, "Generic_Spray_8F_30"),
                new TypedValue(1040, 0.0), new TypedValue(1040, 0.0), new TypedValue(1040, 0.0));
            return id;
        }

        /// <summary>A pipe of the type with the catalogue pipe ID, through the points.</summary>
        static ObjectId Pipe(string type, short pipeId, params double[] xy)
        {
            var id = Cad.AddPolyline(null, false, xy);
            // The generic PIPE group comes first, then the pipe type's group; each holds the ID as
            // a 16-bit integer (group code 1070).
            Tag(id, new TypedValue(1001, ZALBENEX_AppName.PIPE), new TypedValue(1070, pipeId), new TypedValue(1001, type), new TypedValue(1070, pipeId));
            return id;
        }

        /// <summary>HYDRO_PROPS as sizing writes them (velocity, friction, direction, pressures, flow, lengths).</summary>
        static TypedValue[] Hydraulics(double velocity) => new[]
        {
            new TypedValue(1001, ZALBENEX_AppName.HYDRO_PROPS), new TypedValue(1040, velocity), new TypedValue(1040, 0.5),
            new TypedValue(1070, (short)1), new TypedValue(1040, 40.0), new TypedValue(1040, 5.0), new TypedValue(1040, 10.0),
            new TypedValue(1040, 45.0), new TypedValue(1040, 5.0), new TypedValue(1040, 0.0)
        };
    }
}
