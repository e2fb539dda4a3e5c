/*
 * Tests drive the irrigation add-in's palettes, forms, reports and small commands through a
 * scripted CAD host: Cad.Run feeds command names and prompt answers, while Cad.OnDialog and
 * HostSession.ModalDialogHandler callbacks answer the forms those commands open. Each test starts
 * with a new drawing and builds its content with helpers such as Lateral, which tags a polyline
 * with pipe extended data. It then asserts on the drawing database, the palettes' controls, the
 * files written or the command output. Forms that open a further modal box are answered by
 * WinForms timers polling Application.OpenForms, because the click that opens a modal form returns
 * only once that form closes. The read-only helpers at the end open a short transaction for each
 * call and materialise their results inside it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Bricscad.Host;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Xunit;
using ZALBENEX.Forms;
using ZALBENEX.Irrigation;
using ZALBENEX.Property_Wrappers;

namespace ZALBENEX.Tests
{
    /// <summary>The palettes, forms, reports, the start-up UI and the code's own test commands, run as a user does.</summary>
    public class PaletteFormReportTests
    {
        /// <summary>
        /// Catalogue sprinkler ID used throughout; it is looked up in ImperialSprinklers, and its
        /// inserted block is expected to be named "IR-S12H".
        /// </summary>
        const string S12H = "Generic_Spray_12H_30";

        // ---------------------------------------------------------------- palettes, ribbon, context menu

        [Fact]
        public void ToolPalette_shows_the_drawings_lists_its_buttons_run_their_commands_and_it_follows_document_switches()
        {
            // The palette's "Add..." flow puts this sprinkler in the drawing's list, so the
            // sprinkler control should later select it.
            var first = Cad.NewDrawing();
            AddSprinklers(S12H);
            // This drawing's valve list lacks one catalogue valve.
            var db = HostSession.ActiveDatabase;
            // Dropping the first catalogue key from the drawing's ZALBENEX_VALVES dictionary
            // should leave the valve grid one row shorter than the catalogue.
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                ((DBDictionary)tr.GetObject(nod.GetAt("ZALBENEX_VALVES"), OpenMode.ForWrite)).Remove(ZALBENEX_Application.ImperialValves.Keys.First());
                tr.Commit();
            }
            // The palettes open only after the drawing has been edited, so their lists load the
            // edited data.
            Cad.Run("IRRIGATIONTOOLS");

            var set = ZALBENEX_Palettes.ToolPaletteSet;
            Assert.True(set.Visible);
            // Tab names are compared by index, so the order of the tabs matters as well as their
            // names.
            Assert.Equal(new[] { "Sprinklers", "Pipes", "Valves", "Drip", "Miscellaneous" }, Enumerable.Range(0, set.Count).Select(i => set[i].Name));
            Assert.Equal(S12H, ZALBENEX_Palettes._sprinklerControl.SelSprinkler.ID);
            Assert.Equal(ZALBENEX_Application.ImperialPipes.Count, Grid(ZALBENEX_Palettes._pipeControl).Rows.Count);
            Assert.Equal(ZALBENEX_Application.ImperialValves.Count - 1, Grid(ZALBENEX_Palettes._valveControl).Rows.Count);

            // Another drawing has no sprinklers; switching back shows the first drawing's again.
            HostSession.New(Path.Combine(Path.GetDirectoryName(first.Name), "second.dwg"));
            // The new drawing is now active and has no sprinklers, so the sprinkler control has no
            // selection.
            Assert.Null(ZALBENEX_Palettes._sprinklerControl.SelSprinkler);
            HostSession.Activate(first);
            Assert.Equal(S12H, ZALBENEX_Palettes._sprinklerControl.SelSprinkler.ID);

            // Insert starts a placing prompt: 10,10 places one sprinkler and *Cancel* ends the
            // prompt, so exactly one block is expected.
            Click(ZALBENEX_Palettes._sprinklerControl, "btnInsert");
            Cad.Run("10,10", "*Cancel*");
            Assert.Single(Blocks(b => b.Name == "IR-S12H"));
        }

        [Fact]
        public void Ribbon_buttons_show_their_palettes_and_the_block_context_menu_alerts()
        {
            Cad.NewDrawing();
            Cad.Run("IRRIGATIONTOOLS");
            // The palette is hidden first so that the ribbon button is what shows it again.
            ZALBENEX_Palettes.ToolPaletteSet.Visible = false;

            // The ribbon press returns the command echo, which shows that it ran IRRIGATIONTOOLS.
            Assert.Contains("Command: IRRIGATIONTOOLS", HostSession.PressRibbonButton("Show Irrigation Tool Palette"));
            Assert.True(ZALBENEX_Palettes.ToolPaletteSet.Visible);
            HostSession.PressRibbonButton("Show Irrigation Properties Palette");
            Assert.True(ZALBENEX_Palettes.PropertyPaletteSet.Visible);

            // A plain block named B is picked at its own insertion point, so the context menu
            // applies to it.
            Cad.AddBlockReference("B", 5, 5);
            Cad.Run("5,5");
            var alerts = new List<string>();
            // Every modal form that opens is recorded by title and closed; the finally block
            // clears the handler so it does not answer later dialogs.
            HostSession.ModalDialogHandler = f => { alerts.Add(f.Text); f.Close(); };
            try { HostSession.ClickContextMenuItem("Size Valve"); }
            finally { HostSession.ModalDialogHandler = null; }
            // Exactly one alert is expected, titled with the platform's name.
            Assert.Equal(new[] { "BricsCAD" }, alerts);
        }

        [Fact]
        public void PropertyPalette_shows_the_picked_pipe_and_sprinkler_and_setting_the_pipe_class_resizes_the_pipe()
        {
            Cad.NewDrawing();
            // A 20-unit lateral on pipe index 3; its length is shown below as "20.00".
            var pipe = Lateral(0, 0, 20, 0, 3);
            Factories.SprinklerFactory.InsertSprinklerBlockAtPoint(ZALBENEX_Application.ImperialSprinklers[S12H], new Point3d(40, 0, 0), 0, 0);
            Cad.Run("IR_PROPPALETTE");

            // Picks the pipe at 10,0 and then the sprinkler at 40,0; the grid holds them in that
            // order, pipe first.
            Cad.Run("10,0", "40,0");
            var shown = ZALBENEX_Palettes._propertyGrid.PropGrid().SelectedObjects;
            var pipeProps = Assert.IsType<PropertyPipe>(shown[0]);
            Assert.IsType<PropertySprinkler>(shown[1]);
            Assert.Equal("20.00", pipeProps.DisplayLengthProperty);

            var five = ZALBENEX_Application.ImperialPipes[5];
            // The class is set as the display string "class: size" plus the lateral suffix, and
            // index 5 is expected back in the pipe's ZALBENEX_PIPE data as a short.
            pipeProps.PipeClass = five.PipeClass + ": " + five.NominalSize + ZALBENEX_Settings.LateralSuffix;
            Assert.Equal(new object[] { (short)5 }, XData(pipe, "ZALBENEX_PIPE"));
        }

        // ---------------------------------------------------------------- forms

        [Fact]
        public void Settings_form_saves_pipes_by_ID_and_layer_names_with_the_prefix_and_shows_them_again()
        {
            Cad.NewDrawing();
            // OK on the untouched form keeps the default lateral pipe.
            Cad.OnDialog = f => Control<Button>(f, "btnOK").PerformClick();
            Cad.Run("IR_Settings");
            // Pipe index 3 is the lateral pipe when nothing was changed.
            Assert.Equal(3, ZALBENEX_Settings.LateralPipe);

            var six = ZALBENEX_Application.ImperialPipes[6];
            Cad.OnDialog = f =>
            {
                var pipes = Control<ComboBox>(f, "cmbLateralPipe");
                // The combo items read "class: size" with no lateral suffix, so the entry is found
                // by that text.
                pipes.SelectedIndex = pipes.Items.IndexOf(six.PipeClass + ": " + six.NominalSize);
                Control<TextBox>(f, "txtLayerPrefix").Text = "AB-";
                // The lateral colour button opens the colour picker; index 5 is chosen.
                HostSession.ModalDialogHandler = picker => { Controls(picker).OfType<ListBox>().First().SelectedItem = (short)5; Controls(picker).OfType<Button>().First(b => b.Text == "OK").PerformClick(); };
                var color = Control<Button>(f, "btnLateralColor");
                // The colour button's Parent.Parent is the TabPage that holds it; that page is
                // selected before the click.
                Control<TabControl>(f, "tabControl1").SelectedTab = (TabPage)color.Parent.Parent;
                try { color.PerformClick(); }
                finally { HostSession.ModalDialogHandler = null; }
                Control<Button>(f, "btnOK").PerformClick();
            };
            Cad.Run("IR_Settings");

            Assert.Equal(5, ZALBENEX_Settings.LateralColor);
            Assert.Equal(6, ZALBENEX_Settings.LateralPipe);
            // The saved layer name is the prefix "AB-" followed by the name shown in the form.
            Assert.Equal("AB-Lateral Pipe", ZALBENEX_Settings.LateralLayerName);
            // The main line pipe was not touched in the form and stays 7.
            Assert.Equal(7, ZALBENEX_Settings.MainLinePipe);

            string shownPipe = null, shownLayer = null;
            // Reopening the form records what it shows: the chosen pipe and the layer name without
            // its prefix.
            Cad.OnDialog = f => { shownPipe = Control<ComboBox>(f, "cmbLateralPipe").Text; shownLayer = Control<TextBox>(f, "txtLateralLayer").Text; };
            Cad.Run("IR_Settings");
            Assert.Equal(six.PipeClass + ": " + six.NominalSize, shownPipe);
            Assert.Equal("Lateral Pipe", shownLayer);
        }

        [Fact]
        public void Settings_form_opens_on_a_layer_name_without_the_prefix_and_saves_defaults_for_new_drawings()
        {
            Cad.NewDrawing();
            // Stored without the prefix, the name should appear unchanged in the form.
            ZALBENEX_Settings.SetStringSetting("LateralLayerName", "Lat");
            string shown = null, question = null;
            Cad.OnDialog = f =>
            {
                shown = Control<TextBox>(f, "txtLateralLayer").Text;
                Control<NumericUpDown>(f, "numMaxLatVelocity").Value = 7.5m;
                // The form asks first in a message box of its own, answered Yes.
                var answer = new Timer { Interval = 50 };
                answer.Tick += (s, e) =>
                {
                    var box = Application.OpenForms.Cast<Form>().FirstOrDefault(m => m != f && m.Modal && m.Visible);
                    if (box == null) return;
                    answer.Stop();
                    question = box.Text;
                    Controls(box).OfType<Button>().First(b => b.Text == "Yes").PerformClick();
                };
                answer.Start();
                // This click does not return until the message box has been answered by the timer.
                Control<Button>(f, "btnSaveDefaults").PerformClick();
                answer.Dispose();
            };
            try
            {
                Cad.Run("IR_Settings");
                Assert.Equal("Lat", shown);
                Assert.Equal("Save Default", question);

                // A new drawing reads the saved defaults, so 7.5 carries over to it.
                Cad.NewDrawing();
                Assert.Equal(7.5, ZALBENEX_Settings.MaxLatVelocity);
            }
            finally { Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\ZALBENEX", false); }
        }

        [Fact]
        public void Activate_shows_the_activation_form_which_refuses_a_code_and_leaves_the_licence_closed()
        {
            Cad.NewDrawing();
            bool stillShown = false;
            Cad.OnDialog = f =>
            {
                // A 34-character code made of A's, which the form is expected to refuse.
                Control<TextBox>(f, "txtActivationCode").Text = new string('A', 34);
                Control<Button>(f, "btnActivate").PerformClick();
                // The form is still visible after Activate, which shows that the code was refused.
                stillShown = f.Visible;
            };

            Cad.Run("IR_Activate");

            Assert.Equal(new[] { "ZALBENEX Activation" }, Cad.Dialogs);
            Assert.True(stillShown);
            // The licence flag stays false after the refusal.
            Assert.False(ZALBENEX_Application.isGenuine);
        }

        [Fact]
        public void About_shows_the_about_box_without_holding_the_command()
        {
            Cad.NewDrawing();
            Cad.Run("IR_About");
            var about = Application.OpenForms.OfType<AboutBox>().Single();
            // The about box is shown modeless, so the command returns with it open and no modal
            // dialog is recorded.
            Assert.True(about.Visible && !about.Modal);
            about.Close();
            Assert.Empty(Cad.Dialogs);
        }

        [Fact]
        public void FS_selects_everything_on_the_picked_objects_layer_with_All()
        {
            Cad.NewDrawing();
            // Two polylines on AREAS and one on OTHER; 5,0 lies on the closed square's bottom
            // edge.
            var a = Cad.AddPolyline("AREAS", true, 0, 0, 10, 0, 10, 10, 0, 10);
            var b = Cad.AddPolyline("AREAS", false, 20, 0, 30, 0);
            Cad.AddPolyline("OTHER", false, 40, 0, 50, 0);
            Cad.OnDialog = f => Control<Button>(f, "btnAll").PerformClick();

            var output = Cad.Run("FS", "5,0");

            Assert.Equal(new[] { "Filter Select" }, Cad.Dialogs);
            // Only the two AREAS objects are counted.
            Assert.Contains("2 objects filtered for selection.", output);
            // The implied (pick-first) selection holds a and b in the order they were created.
            Assert.Equal(new[] { a, b }, Active.Editor.SelectImplied().Value.GetObjectIds());
        }

        [Fact]
        public void FS_on_a_block_filters_by_block_name_when_ticked_and_keeps_the_ticks_for_the_next_time()
        {
            Cad.NewDrawing();
            var b1 = Cad.AddBlockReference("B", 0, 0);
            Cad.AddBlockReference("C", 20, 0);
            var b2 = Cad.AddBlockReference("B", 40, 0);
            Cad.AddPolyline("OTHER", false, 0, 50, 1, 50);
            using (var tr = HostSession.ActiveDatabase.TransactionManager.StartTransaction())
            {
                ((Entity)tr.GetObject(b2, OpenMode.ForWrite)).Layer = "OTHER";
                tr.Commit();
            }
            Cad.OnDialog = f =>
            {
                Control<CheckBox>(f, "chkLayer").Checked = false;
                Control<CheckBox>(f, "chkBlockName").Checked = true;
                Control<Button>(f, "btnAll").PerformClick();
            };

            Cad.Run("FS", "1,0");
            Assert.Equal(new[] { b1, b2 }, Active.Editor.SelectImplied().Value.GetObjectIds());

            bool[] ticks = null;
            // Reopening FS records the ticks the form starts with, which should match the previous
            // run.
            Cad.OnDialog = f => ticks = new[] { Control<CheckBox>(f, "chkLayer").Checked, Control<CheckBox>(f, "chkBlockName").Checked };
            Cad.Run("*Cancel*", "FS", "1,0");
            Assert.Equal(new[] { false, true }, ticks);
        }

        // ---------------------------------------------------------------- reports

        [Fact]
        public void Quantify_writes_the_quantity_list_chosen_in_the_save_dialog_and_quantify_beside_the_drawing()
        {
            var doc = Cad.NewDrawing();
            // Two laterals of 20 and 12.5 units on the same pipe index sum to a single row of
            // 32.5.
            Lateral(0, 0, 20, 0, 3);
            Lateral(20, 0, 32.5, 0, 3);
            Factories.SprinklerFactory.InsertSprinklerBlockAtPoint(ZALBENEX_Application.ImperialSprinklers[S12H], new Point3d(40, 0, 0), 0, 0);
            var file = Path.Combine(Path.GetDirectoryName(doc.Name), "list.tsv");
            // The save dialog is answered with the path of the list file.
            Cad.OnDialog = f => SaveAs(f, file);

            // ALL selects everything and "" ends the selection.
            var output = Cad.Run("IR_Quantify", "ALL", "");

            // Explorer, started afterwards to show the file, is Windows' own: its failure is reported after the file is written.
            var lines = File.ReadAllLines(file);
            // Expected rows: the lateral header, the class-and-size total (its value has a leading
            // space), a blank line, the sprinkler header, the count per ID, and a trailing blank
            // line.
            Assert.Equal(new[] { "Sprinkler Laterals\tQuantity (LF)", "PVC Class 200 - 0.75\t 32.5", "", "Sprinkler\tQuantity", S12H + "\t1", "" }, lines);
            Assert.Contains("File written to " + file, output);

            Cad.Run("quantify", "ALL", "");
            // The lower-case command writes the same content to quantities.tsv in the drawing's
            // folder.
            Assert.Equal(lines, File.ReadAllLines(Path.Combine(Path.GetDirectoryName(doc.Name), "quantities.tsv")));
        }

        [Fact]
        public void ExportPrecipTable_writes_a_row_per_picked_valve_and_nothing_when_the_dialog_is_cancelled()
        {
            var doc = Cad.NewDrawing();
            // One drip valve at 50,50; the designator and a required depth of 0.25 are then
            // applied to everything.
            Cad.Run("IR_InsertDripValve", "50,50", "");
            Cad.Run("IR_ShowDesignator", "ALL", "");
            Cad.Run("IR_SetRequiredDepth", "0.25", "ALL", "");
            var file = Path.Combine(Path.GetDirectoryName(doc.Name), "precip.tsv");

            // With no dialog handler set, the save dialog is cancelled and no file is written.
            Cad.Run("IR_ExportPrecipTable", "ALL", "");
            Assert.False(File.Exists(file));

            Cad.OnDialog = f => SaveAs(f, file);
            Cad.Run("IR_ExportPrecipTable", "ALL", "");
            var lines = File.ReadAllLines(file);
            Assert.Equal("Controller\tStation\tFlow\tArea\tRequired Depth", lines[0]);
            // One row for the single valve: empty controller, station 0, flow and area 0.0, and
            // depth 0.25.
            Assert.Equal(new[] { "\t0\t0.0\t0.0\t0.25" }, lines.Skip(1));
        }

        [Fact]
        public void Legend_lists_the_picked_pipes_and_sprinklers_at_the_picked_point()
        {
            Cad.NewDrawing();
            Lateral(0, 0, 20, 0, 3);
            Factories.SprinklerFactory.InsertSprinklerBlockAtPoint(ZALBENEX_Application.ImperialSprinklers[S12H], new Point3d(40, 0, 0), 0, 0);

            // Selects everything, ends the selection, then places the legend at 200,200.
            Cad.Run("IR_Legend", "ALL", "", "200,200");

            var texts = Entities<MText>().Select(t => t.Contents).ToList();
            Assert.Equal("Irrigation Legend", texts[0]);
            // The title is the first MText, located at the picked point.
            Assert.Equal(new Point3d(200, 200, 0), Entities<MText>()[0].Location);
            Assert.Contains("Sprinkler Lateral: PVC Class 200, default 0.75 unless indicated otherwise", texts);
            Assert.Contains(texts, t => t.StartsWith("  Nozzle "));
            // Two polylines are drawn on the prefixed Legend Text layer.
            Assert.Equal(2, Entities<Polyline>().Count(p => p.Layer == ZALBENEX_Settings.IrrigationLayerPrefix + "Legend Text"));
        }

        [Fact]
        public void RotateLabels_turns_designators_to_the_given_angle_and_to_the_view_with_the_View_keyword()
        {
            Cad.NewDrawing();
            Cad.Run("IR_InsertDripValve", "50,50", "");
            Cad.Run("IR_ShowDesignator", "ALL", "");
            var designator = Blocks(b => b.Name == "IR-designator").Single();

            Cad.Run("IR_RotateLabels", "ALL", "", "45");
            // 45 degrees is stored as π/4 radians, compared to 9 decimals.
            Assert.Equal(System.Math.PI / 4, Blocks(b => b.Name == "IR-designator").Single().Rotation, 9);

            Cad.Run("IR_RotateLabels", "ALL", "", "View");
            // With View the sine of the rotation is 0, so the label lies horizontal; its position
            // is unchanged.
            Assert.Equal(0, System.Math.Sin(Blocks(b => b.Name == "IR-designator").Single().Rotation), 9);
            Assert.Equal(designator.Position, Blocks(b => b.Name == "IR-designator").Single().Position);
        }

        [Fact]
        public void FixDrawOrder_puts_sprinklers_above_pipes_and_MoveAbove_moves_the_first_pick_above_the_second()
        {
            Cad.NewDrawing();
            var sprinkler = Factories.SprinklerFactory.InsertSprinklerBlockAtPoint(ZALBENEX_Application.ImperialSprinklers[S12H], new Point3d(40, 0, 0), 0, 0).ObjID;
            var pipe = Lateral(0, 0, 40, 0, 3);
            var other = Cad.AddPolyline("OTHER", false, 0, 10, 40, 10);

            // The full draw order is filtered down to these three IDs.
            var ids = new[] { sprinkler, pipe, other };

            Cad.Run("IR_FixDrawOrder");
            // The sprinkler is drawn last, so it sits on top; the pipe and the other polyline keep
            // their creation order.
            Assert.Equal(new[] { pipe, other, sprinkler }, DrawOrder().Where(ids.Contains));

            // 20,0 picks the pipe and 20,10 picks the other polyline, so the pipe moves to just
            // above it.
            Cad.Run("MoveAbove", "20,0", "20,10");
            Assert.Equal(new[] { other, pipe, sprinkler }, DrawOrder().Where(ids.Contains));
        }

        // ---------------------------------------------------------------- small commands

        [Fact]
        public void InsertNote_alerts_CheckUpdates_only_looks_and_the_test_error_is_reported_and_logged()
        {
            Cad.NewDrawing();
            Cad.Run("IR_InsertNote");
            // The note command raises only a not-implemented alert.
            Assert.Equal(new[] { "Nope!: Command not implemented yet, sorry! (Get on it Alex)" }, Cad.Dialogs);

            Assert.DoesNotContain("error", Cad.Run("IR_CheckUpdates"));

            var output = Cad.Run("IRDB_TestError");
            // The test error is reported with the log file's path, and the exception text is found
            // in that log.
            Assert.Contains("ZALBENEX error: Test Error (details in " + ZALBENEX_Application.LogFilePath + ")", output);
            Assert.Contains("System.Exception: Test Error", File.ReadAllText(ZALBENEX_Application.LogFilePath));
        }

        [Fact]
        public void TestWrite_writes_two_applications_data_and_TestDelete_removes_the_first()
        {
            Cad.NewDrawing();
            // A plain polyline with no layer given, picked later at 5,0.
            var line = Cad.AddPolyline(null, false, 0, 0, 10, 0);

            Cad.Run("TestWrite", "5,0");
            // TestWrite stores "FOO" under TestApp and "BAR" under TestApp2.
            Assert.Equal(new object[] { "FOO" }, XData(line, "TestApp"));
            Assert.Equal(new object[] { "BAR" }, XData(line, "TestApp2"));

            Cad.Run("TestDelete", "5,0");
            // XData returns an empty array when the object has no data for the application.
            Assert.Empty(XData(line, "TestApp"));
            Assert.Equal(new object[] { "BAR" }, XData(line, "TestApp2"));
        }

        [Fact]
        public void LayerTest_thaws_and_turns_on_the_current_layer()
        {
            Cad.NewDrawing();
            var db = HostSession.ActiveDatabase;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // The current layer is turned off so that the command has something to turn back
                // on.
                var layer = (LayerTableRecord)tr.GetObject(db.Clayer, OpenMode.ForWrite);
                layer.IsOff = true;
                tr.Commit();
            }

            Cad.Run("LayerTest");

            using (var tr = db.TransactionManager.StartTransaction())
                Assert.False(((LayerTableRecord)tr.GetObject(db.Clayer, OpenMode.ForRead)).IsOff);
        }

        [Fact]
        public void Measp_ticks_and_labels_every_50_units_and_the_end_of_the_picked_polyline()
        {
            Cad.NewDrawing();
            Cad.AddPolyline(null, false, 0, 0, 120, 0);

            // Picked near x=0, so the stations run from the start: ticks every 50 units plus one
            // at the end, 120.
            Cad.Run("measp", "1,0");

            Assert.Equal(new[] { "0.00", "50.00", "100.00", "120.00" }, Entities<DBText>().Select(t => t.TextString));
            Assert.Equal(new[] { 0.0, 50, 100, 120 }, Entities<Line>().Select(l => l.StartPoint.X));
            // Picked near the far end, the stations are measured from the end back.
            Cad.AddPolyline(null, false, 0, 100, 120, 100);
            // Picked near x=120, so the stations run back from the end: 100 at x=20, 50 at x=70, 0
            // at x=120, and the end label 120 at x=0.
            Cad.Run("measp", "119,100");
            Assert.Equal(new[] { "100.00", "50.00", "0.00", "120.00" }, Entities<DBText>().Skip(4).Select(t => t.TextString));
            Assert.Equal(new[] { 20.0, 70, 120, 0 }, Entities<Line>().Skip(4).Select(l => l.StartPoint.X));
            // A label reads left to right: on a polyline rising at 45 degrees it turns to 315.
            Cad.AddPolyline(null, false, 200, 0, 300, 100);
            Cad.Run("measp", "201,1");
            // ElementAt(8) is the first label of the third run; 1.75π radians is 315 degrees.
            Assert.Equal(1.75 * System.Math.PI, Entities<DBText>().ElementAt(8).Rotation, 9);
            // 60,60 lies on none of the three polylines, so the command reports a wrong selection.
            Assert.Contains("Wrong selection!", Cad.Run("measp", "60,60"));
        }

        [Fact]
        public void TestYesNo_prints_1_for_Yes_and_Enter_and_0_for_No()
        {
            Cad.NewDrawing();
            // An empty answer takes the default Yes and prints 1; "No" prints 0.
            Assert.EndsWith("1", Cad.Run("TestYesNo", "").TrimEnd());
            Assert.EndsWith("0", Cad.Run("TestYesNo", "No").TrimEnd());
        }

        [Fact]
        public void TestMleader_adds_a_leader_from_40_40_to_its_text()
        {
            Cad.NewDrawing();
            Cad.Run("TestMleader");
            var leader = Entities<MLeader>().Single();
            Assert.Equal("BRX_APP", leader.MText.Contents);
            // The first vertex of leader 0 is at 40,40.
            Assert.Equal(new Point3d(40, 40, 0), leader.GetFirstVertex(0));
        }

        // ---------------------------------------------------------------- helpers

        /// <summary>Adds catalogue sprinklers to the drawing's list as a user does: the sprinkler tab's "Add..." button,
        /// the IDs picked in the form, "Add".</summary>
        private static void AddSprinklers(params string[] ids)
        {
            // A timer is needed because the click below opens SprinklerForm modally and returns
            // only once it closes; the ticks run while the form is open.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Until the form is visible the tick returns and the timer keeps polling.
                var form = Application.OpenForms.OfType<SprinklerForm>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                var list = Control<ListBox>(form, "lstSprinklers");
                for (int i = 0; i < list.Items.Count; i++)
                    list.SetSelected(i, ids.Contains(((SprinklerDefinition)list.Items[i]).ID));
                Control<Button>(form, "btnAdd").PerformClick();
            };
            timer.Start();
            // The finally block stops and disposes the timer even if the click throws.
            try { Click(ZALBENEX_Palettes._sprinklerControl, "btnAddSprinklers"); }
            finally { timer.Stop(); timer.Dispose(); }
        }

        /// <summary>Answers a save-file dialog: types the path as the file name and presses Save.</summary>
        private static void SaveAs(Form dialog, string path)
        {
            // The file-name box is taken to be the ComboBox whose text ends in ".tsv"; First
            // throws if there is none.
            var name = Controls(dialog).OfType<ComboBox>().First(c => c.Text.EndsWith(".tsv"));
            name.Text = path;
            Controls(dialog).OfType<Button>().First(b => b.Text == "Save").PerformClick();
        }

        /// <summary>
        /// Makes a lateral: a polyline on LAT carrying the pipe index under both
        /// ZALBENEX_SPRINKLER_LATERAL_PIPE and ZALBENEX_PIPE.
        /// </summary>
        private static ObjectId Lateral(double x1, double y1, double x2, double y2, short pipe)
        {
            var id = Cad.AddPolyline("LAT", false, x1, y1, x2, y2);
            var db = HostSession.ActiveDatabase;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var apps = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForWrite);
                var rb = new ResultBuffer();
                foreach (var app in new[] { "ZALBENEX_SPRINKLER_LATERAL_PIPE", "ZALBENEX_PIPE" })
                {
                    // An application name is registered before XData uses it, and only when it is
                    // missing, so repeated calls reuse the record.
                    if (!apps.Has(app)) { var r = new RegAppTableRecord { Name = app }; apps.Add(r); tr.AddNewlyCreatedDBObject(r, true); }
                    // Each group is a 1001 application name followed by a 1070 16-bit integer, the
                    // pipe index.
                    rb.Add(new TypedValue(1001, app));
                    rb.Add(new TypedValue(1070, pipe));
                }
                // Both groups are assigned in a single buffer.
                tr.GetObject(id, OpenMode.ForWrite).XData = rb;
                tr.Commit();
            }
            return id;
        }

        /// <summary>The values an object holds under the application name (none: empty).</summary>
        private static object[] XData(ObjectId id, string app)
        {
            using (var tr = HostSession.ActiveDatabase.TransactionManager.StartTransaction())
            {
                var rb = tr.GetObject(id, OpenMode.ForRead).GetXDataForApplication(app);
                // Skip(1) drops the 1001 application-name entry; for a Lateral this leaves a
                // single (short) pipe index.
                return rb == null ? new object[0] : rb.AsArray().Skip(1).Select(v => v.Value).ToArray();
            }
        }

        private static List<BlockReference> Blocks(System.Func<BlockReference, bool> which)
        {
            var db = HostSession.ActiveDatabase;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // Reads the current space and runs the query with ToList while the transaction is
                // still open.
                var ms = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead);
                return ms.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<BlockReference>().Where(which).ToList();
            }
        }

        private static List<T> Entities<T>() where T : Entity
        {
            var db = HostSession.ActiveDatabase;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead);
                return ms.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<T>().ToList();
            }
        }

        /// <summary>Model space in drawing order (the stand-in keeps it in the draw-order table; first drawn first).</summary>
        private static ObjectId[] DrawOrder()
        {
            var db = HostSession.ActiveDatabase;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead);
                var table = tr.GetObject(ms.DrawOrderTableId, OpenMode.ForRead);
                // The order list comes from a non-public FullOrder method, called by reflection on
                // the draw-order table object.
                var order = (List<ObjectId>)table.GetType().GetMethod("FullOrder", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(table, null);
                return order.ToArray();
            }
        }

        /// <summary>
        /// The first DataGridView found at any depth, in depth-first order.
        /// </summary>
        private static DataGridView Grid(Control c) => Controls(c).OfType<DataGridView>().First();

        private static void Click(Control c, string button) => Control<Button>(c, button).PerformClick();

        /// <summary>
        /// Find with searchAllChildren true searches nested controls; [0] throws if no control has
        /// that name.
        /// </summary>
        private static T Control<T>(Control c, string name) where T : Control => (T)c.Controls.Find(name, true)[0];

        private static IEnumerable<Control> Controls(Control c)
        {
            // Yields every descendant depth-first, each parent before its children.
            foreach (Control child in c.Controls) { yield return child; foreach (var g in Controls(child)) yield return g; }
        }
    }
}
