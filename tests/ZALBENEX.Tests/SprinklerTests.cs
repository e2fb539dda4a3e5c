/*
 * Exercises the sprinkler commands through Cad.Run on drawings prepared by NewDrawing. NewDrawing
 * fills the drawing's sprinkler list by driving the palette's add form and selects the first ID in
 * the palette. Results are read back as Head and Arc snapshots: block references tagged with the
 * sprinkler application, and circles tagged with their head's handle. Every read goes through
 * Read, which locks the document and commits, so the same helper also serves direct edits made
 * inside a test. Select changes the palette sprinkler between commands, and the placement commands
 * use the selected one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Bricscad.Host;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Xunit;
using ZALBENEX.Forms;
using ZALBENEX.Irrigation;

namespace ZALBENEX.Tests
{
    /// <summary>The sprinkler commands, typed on a drawing whose sprinkler list was filled from the catalogue
    /// with the sprinkler tab's "Add..." button.</summary>
    public class SprinklerTests
    {
        /// <summary>
        /// Catalogue sprinkler IDs; each test's NewDrawing adds only the ones it needs.
        /// </summary>
        const string S12H = "Generic_Spray_12H_30", S12F = "Generic_Spray_12F_30", S15H = "Generic_Spray_15H_30";

        [Fact]
        public void InsSprinkler_places_the_palette_sprinkler_built_with_its_nozzle_text_and_design_arc_and_Q_steps_the_series()
        {
            // With arcs on, every placed head also gets a circle.
            NewDrawing(arcs: true, S12H, S12F);

            // Q steps the palette to the next sprinkler in the list, S12F, before the second pick;
            // *Cancel* ends the placement.
            Cad.Run("IR_InsSprinkler", "10,10", "Q", "30,10", "*Cancel*");

            var heads = Heads();
            Assert.Equal(new[] { S12H, S12F }, heads.Select(h => h.Id));
            Assert.Equal(new Point3d(10, 10, 0), heads[0].Position);
            Assert.Equal("IR-S12H", heads[0].Block);
            // The head's block definition holds a single text, the nozzle text.
            Assert.Equal(new[] { "12H" }, Read(tr => BlockTexts(tr, "IR-S12H")));
            var arcs = Arcs();
            Assert.Equal(2, arcs.Count);
            // The circle takes the catalogue radius, 12, and records its head's handle.
            Assert.Equal(12, arcs[0].Radius);
            Assert.Equal(heads[0].Handle, arcs[0].Head);
        }

        [Fact]
        public void InsSprinkler_swaps_a_head_placed_near_another_but_not_one_placed_on_it()
        {
            NewDrawing(arcs: true, S12H);

            // The pick 11,10 is one unit from the head at 10,10, so that head is swapped to the
            // new point. The two picks at 40,10 land on the same point, and both heads are kept.
            Cad.Run("IR_InsSprinkler", "10,10", "11,10", "40,10", "40,10", "*Cancel*");

            Assert.Equal(new[] { new Point3d(11, 10, 0), new Point3d(40, 10, 0), new Point3d(40, 10, 0) }, Heads().Select(h => h.Position));
            Assert.Equal(3, Arcs().Count);
        }

        [Fact]
        public void InsSprinkler_with_rotation_on_asks_the_angle_of_part_circle_heads_only()
        {
            NewDrawing(arcs: false, S12H, S12F);
            // Turning rotation on makes placement ask an angle, which the test expects only for
            // part-circle heads.
            ZALBENEX_Settings.RotateSprinks = true;

            // "90" answers the Rotation prompt for S12H; after Q, S12F is placed without a prompt.
            var output = Cad.Run("IR_InsSprinkler", "10,10", "90", "Q", "30,10", "*Cancel*");

            // Exactly one output line starts with Rotation, which proves the second head asked
            // nothing.
            Assert.Single(output.Split('\n'), l => l.StartsWith("Rotation"));
            var heads = Heads();
            // The angle typed less 1.572, as PromptUserRotation turns it.
            Assert.Equal(System.Math.PI / 2 - 1.572, heads[0].Rotation, 9);
            Assert.Equal(S12F, heads[1].Id);
        }

        [Fact]
        public void PolylineLayout_spaces_heads_evenly_at_most_the_spacing_apart_offset_to_the_picked_side()
        {
            NewDrawing(arcs: false, S12H);
            Cad.AddPolyline(null, false, 0, 100, 100, 100);

            // The empty answer keeps the default spacing. 50,100 picks the polyline, 50,110 picks
            // the side above it, and No answers the yes/no prompt that follows.
            var output = Cad.Run("IR_PolylineLayout", "", "50,100", "50,110", "No", "");

            Assert.Contains("10 sprinklers, total flow: 13.0", output);
            var heads = Heads();
            Assert.Equal(10, heads.Count);
            // Every head is offset 1.25 toward the picked side, so all sit at y=101.25.
            Assert.All(heads, h => Assert.Equal(101.25, h.Position.Y, 6));
            // Covering 100 units at no more than 12 apart takes 9 intervals, so 10 heads stand
            // 100/9 ≈ 11.11 apart.
            Assert.Equal(100.0 / 9, heads[1].Position.X - heads[0].Position.X, 6);
            // The layout passes the spacing as design-arc radius.
            Assert.All(Arcs(), a => Assert.Equal(12, a.Radius));
        }

        [Fact]
        public void PolylineLayout_refuses_a_spacing_of_one_and_a_closed_polyline()
        {
            NewDrawing(arcs: false, S12H);
            Cad.AddPolyline(null, true, 0, 0, 50, 0, 50, 50, 0, 50);

            // A spacing of 1 is rejected before anything is picked.
            Assert.Contains("Sprinkler spacing must be greater than 1.", Cad.Run("IR_PolylineLayout", "1"));
            // The closed square is rejected after the pick at 25,0, and no heads are placed by
            // either command.
            Assert.Contains("doesn't work on closed polylines", Cad.Run("IR_PolylineLayout", "10", "25,0"));
            Assert.Empty(Heads());
        }

        [Fact]
        public void LayoutOnPolyline_refuses_with_an_alert_and_the_activation_form_when_not_activated()
        {
            NewDrawing(arcs: false, S12H);
            Cad.AddPolyline(null, false, 0, 100, 100, 100);

            // These are the same answers the PolylineLayout test types, but this command stops at
            // the activation check.
            Cad.Run("IR_LayoutOnPolyline", "", "50,100", "", "No", "");

            Assert.Contains(Cad.Dialogs, d => d.StartsWith("Activation Error"));
            // The activation form's title appears among the recorded dialogs.
            Assert.Contains("ZALBENEX Activation", Cad.Dialogs);
            Assert.Empty(Heads());
        }

        [Fact]
        public void MeanderLayout_lays_a_row_along_each_bounding_curve_sized_to_the_strip()
        {
            NewDrawing(arcs: false, S12H, S15H, "Generic_Spray_10H_30");
            Cad.AddPolyline(null, false, 0, 200, 100, 200);
            Cad.AddPolyline(null, false, 0, 220, 100, 220);

            // Both bounding curves are picked; No answers the last prompt.
            Cad.Run("IR_MeanderLayout", "50,200", "50,220", "No");

            var heads = Heads();
            // One row of 8 heads runs along each curve, 1.25 inside it at 201.25 and 218.75, and
            // every head is S15H.
            Assert.Equal(16, heads.Count);
            Assert.Equal(8, heads.Count(h => h.Position.Y == 201.25));
            Assert.Equal(8, heads.Count(h => h.Position.Y == 218.75));
            Assert.All(heads, h => Assert.Equal(S15H, h.Id));
            // A head at x=0.5 shows a row starting half a unit in from the curves' ends.
            Assert.Contains(heads, h => h.Position.X == 0.5);
        }

        [Fact]
        public void SwapSprinkler_replaces_the_picked_head_and_its_arc_by_the_palette_sprinkler()
        {
            NewDrawing(arcs: true, S12H, S15H);
            Cad.Run("IR_InsSprinkler", "10,10", "40,10", "*Cancel*");
            // The palette is switched to S15H before the swap.
            Select(S15H);

            Cad.Run("IR_SwapSprinkler", "10,10", "");

            var heads = Heads();
            // The replacement is added after the untouched head, so the S15H head at 10,10 comes
            // second. Two arcs remain, so the old arc was replaced rather than kept.
            Assert.Equal(new[] { S12H, S15H }, heads.Select(h => h.Id));
            Assert.Equal(new Point3d(10, 10, 0), heads[1].Position);
            Assert.Equal(2, Arcs().Count);
        }

        [Fact]
        public void SwapFullPart_swaps_to_the_drawing_sprinkler_whose_ID_adds_Full_and_leaves_a_head_without_one()
        {
            NewDrawing(arcs: false, S12H, S15H);
            // A drawing's list may hold a full-circle variant recorded under the part-circle ID plus "_Full".
            var full = ZALBENEX_Application.ImperialSprinklers[S12F].XRecordData();
            full[0] = new TypedValue((int)DxfCode.Text, S12H + "_Full");
            Active.AddXrecordToNamedDictionary("ZALBENEX_SPRINKLERS", S12H + "_Full", full);
            Cad.Run("IR_InsSprinkler", "10,10", "*Cancel*");
            Select(S15H);
            Cad.Run("IR_InsSprinkler", "40,10", "*Cancel*");

            // Both heads are picked in one selection.
            Cad.Run("IR_SwapFullPart", "10,10", "40,10", "");

            // The S15H head stays as it is; the S12H head is replaced by its _Full variant, which
            // is added last and uses the S12F block from the copied data.
            Assert.Equal(new[] { S15H, S12H + "_Full" }, Heads().Select(h => h.Id));
            Assert.Equal("IR-S12F", Heads()[1].Block);
        }

        [Fact]
        public void HardRefresh_records_each_placed_sprinkler_by_its_block_and_marks_the_block()
        {
            NewDrawing(arcs: false, S12H, S15H);
            Cad.Run("IR_InsSprinkler", "10,10", "*Cancel*");

            Cad.Run("IR_HardRefresh");

            // After the refresh, the placed S12H's record holds a single value, its block name,
            // while the unplaced S15H keeps its six values.
            Assert.Equal(new[] { "IR-S12H" }, Read(tr => Record(tr, S12H)));
            Assert.Equal(6, Read(tr => Record(tr, S15H)).Length);
            // The head's block definition is marked with ZALBENEX_SPRINKLER XData naming the
            // sprinkler.
            Assert.Equal(S12H, Read(tr => XString(tr.GetObject(Heads()[0].BlockId, OpenMode.ForRead), "ZALBENEX_SPRINKLER")));
            // The sprinkler factory's drawing list now maps S12H to that block.
            Assert.Equal("IR-S12H", Factories.SprinklerFactory.DWGSprinklers()[S12H].BlockName);
        }

        [Fact]
        public void SetRadius_sets_the_arc_radius_makes_a_missing_arc_and_takes_the_catalogue_radius_under_3()
        {
            NewDrawing(arcs: false, S12H, S15H);
            Cad.Run("IR_InsSprinkler", "10,10", "*Cancel*");
            Select(S15H);
            Cad.Run("IR_InsSprinkler", "40,10", "*Cancel*");

            // "20" sets the radius for the picked head at 10,10. With arcs off, this creates the
            // only circle.
            Cad.Run("IR_SetRadius", "20", "10,10", "");
            Assert.Equal(20, Arcs().Single().Radius);

            // Enter: each head its own catalogue radius.
            Cad.Run("IR_SetRadius", "", "10,10", "40,10", "");
            // The existing arc is reset to 12, and a new 15 arc is made for the second head,
            // listed in drawing order.
            Assert.Equal(new[] { 12.0, 15.0 }, Arcs().Select(a => a.Radius));
        }

        [Fact]
        public void SumSprinklers_counts_the_selected_heads_and_totals_their_flow()
        {
            NewDrawing(arcs: false, S12H, S12F);
            Cad.Run("IR_InsSprinkler", "10,10", "Q", "30,10", "*Cancel*");
            // This block has no sprinkler XData, so it must not be counted.
            Cad.AddBlockReference("OTHER", 50, 10);

            // ALL also picks OTHER, but only the two tagged heads are summed.
            Assert.Contains("2 sprinklers, total flow: 3.9 GPM", Cad.Run("IR_SumSprinklers", "ALL", ""));
            Assert.Contains("0 sprinklers, total flow: 0.0 GPM", Cad.Run("IR_SumSprinklers", "50,10", ""));
        }

        [Fact]
        public void EraseOrphanArcs_erases_arcs_of_erased_heads_and_puts_the_others_back_on_their_head()
        {
            NewDrawing(arcs: true, S12H);
            Cad.Run("IR_InsSprinkler", "10,10", "40,10", "*Cancel*");
            var heads = Heads();
            var arcs = Arcs();
            // Read locks the document, so the erase and the move can be made outside any command.
            Read(tr =>
            {
                tr.GetObject(heads[0].ObjectId, OpenMode.ForWrite).Erase();
                ((Circle)tr.GetObject(arcs[1].ObjectId, OpenMode.ForWrite)).Center = new Point3d(45, 15, 0);
                return 0;
            });

            Cad.Run("IR_ERASEORPHANARCS");

            var left = Arcs().Single();
            Assert.Equal(heads[1].Handle, left.Head);
            // The surviving arc is back at its head's insertion point.
            Assert.Equal(new Point3d(40, 10, 0), left.Center);
        }

        // ---------------------------------------------------------------- helpers

        /// <summary>A new drawing whose sprinkler list holds the catalogue sprinklers <paramref name="ids"/>, added as a
        /// user does (the sprinkler tab's "Add..." button, the IDs picked in the form, "Add"); the first is selected in
        /// the palette and its "show check arcs" box set.</summary>
        private static void NewDrawing(bool arcs, params string[] ids)
        {
            Cad.NewDrawing();
            var palette = ZALBENEX_Palettes._sprinklerControl;
            // The timer polls every 50 ms for the add form while the palette button's click is
            // running.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Until a SprinklerForm is visible, the tick returns and waits for the next poll.
                var form = Application.OpenForms.OfType<SprinklerForm>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                var list = (ListBox)form.Controls.Find("lstSprinklers", true)[0];
                for (int i = 0; i < list.Items.Count; i++)
                    list.SetSelected(i, ids.Contains(((SprinklerDefinition)list.Items[i]).ID));
                ((Button)form.Controls.Find("btnAdd", true)[0]).PerformClick();
            };
            timer.Start();
            // try/finally stops and disposes the timer even if the click throws, so no tick fires
            // during later tests.
            try { ((Button)palette.Controls.Find("btnAddSprinklers", true)[0]).PerformClick(); }
            finally { timer.Stop(); timer.Dispose(); }
            ((CheckBox)palette.Controls.Find("chkShowCheckArcs", true)[0]).Checked = arcs;
            // The first ID becomes the palette's selected sprinkler, which placement uses.
            Select(ids[0]);
        }

        private static void Select(string id)
        {
            var list = (ListBox)ZALBENEX_Palettes._sprinklerControl.Controls.Find("lstSprinklers", true)[0];
            // First throws if the ID is not in the palette list.
            list.SelectedItem = list.Items.Cast<SprinklerDefinition>().First(d => d.ID == id);
        }

        /// <summary>
        /// The values are copied inside Read's transaction, so the snapshot stays usable after the
        /// transaction closes.
        /// </summary>
        private class Head { public ObjectId ObjectId, BlockId; public string Id, Block, Handle; public Point3d Position; public double Rotation; }
        private class Arc { public ObjectId ObjectId; public string Head; public double Radius; public Point3d Center; }

        /// <summary>
        /// A head is any block reference with a ZALBENEX_SPRINKLER string, and that string is its
        /// Id.
        /// </summary>
        private static List<Head> Heads() => Read(tr => ModelSpace(tr).OfType<BlockReference>()
            .Where(b => XString(b, "ZALBENEX_SPRINKLER") != null)
            .Select(b => new Head { ObjectId = b.ObjectId, BlockId = b.BlockTableRecord, Id = XString(b, "ZALBENEX_SPRINKLER"), Block = b.Name, Handle = b.Handle.ToString(), Position = b.Position, Rotation = b.Rotation })
            .ToList());

        /// <summary>
        /// Every circle counts as an arc; Head is null when the circle carries no handle.
        /// </summary>
        private static List<Arc> Arcs() => Read(tr => ModelSpace(tr).OfType<Circle>()
            .Select(c => new Arc { ObjectId = c.ObjectId, Head = XString(c, "ZALBENEX_SPRINKLER_HANDLE"), Radius = c.Radius, Center = c.Center })
            .ToList());

        private static IEnumerable<DBObject> ModelSpace(Transaction tr)
        {
            var ms = (BlockTableRecord)tr.GetObject(HostSession.ActiveDatabase.CurrentSpaceId, OpenMode.ForRead);
            // ToList opens every object while the transaction is still open.
            return ms.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).ToList();
        }

        private static string[] BlockTexts(Transaction tr, string block)
        {
            var bt = (BlockTable)tr.GetObject(HostSession.ActiveDatabase.BlockTableId, OpenMode.ForRead);
            // The indexer throws if the block is missing.
            var btr = (BlockTableRecord)tr.GetObject(bt[block], OpenMode.ForRead);
            return btr.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<DBText>().Select(t => t.TextString).ToArray();
        }

        private static object[] Record(Transaction tr, string key)
        {
            var nod = (DBDictionary)tr.GetObject(HostSession.ActiveDatabase.NamedObjectsDictionaryId, OpenMode.ForRead);
            var dict = (DBDictionary)tr.GetObject(nod.GetAt("ZALBENEX_SPRINKLERS"), OpenMode.ForRead);
            // GetAt throws if either the dictionary or the key is missing.
            return ((Xrecord)tr.GetObject(dict.GetAt(key), OpenMode.ForRead)).Data.AsArray().Select(v => v.Value).ToArray();
        }

        /// <summary>
        /// Skip(1) drops the application-name entry; the result is the next value as a string, or
        /// null without XData or when that value is not a string.
        /// </summary>
        private static string XString(DBObject obj, string app) =>
            obj.GetXDataForApplication(app)?.AsArray().Skip(1).Select(v => v.Value as string).FirstOrDefault();

        private static T Read<T>(System.Func<Transaction, T> read)
        {
            // The document lock is needed because some callers write through this helper.
            using (HostSession.ActiveDocument.LockDocument())
            using (var tr = HostSession.ActiveDatabase.TransactionManager.StartTransaction())
            {
                var result = read(tr);
                // The commit keeps any writes made by the callback.
                tr.Commit();
                return result;
            }
        }
    }
}
