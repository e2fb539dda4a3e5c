// Stand-in for the BricsCAD .NET API (Bricscad.Windows.ColorDialog): a real modal Windows Forms dialog listing
// the colour indices. BricsCAD can't be had here.
using System;
using System.Drawing;
using System.Windows.Forms;
using Bricscad.Host;
using Teigha.Colors;

namespace Bricscad.Windows
{
    /// <summary>The CAD's colour picker: pick one of the 255 colour indices.</summary>
    public partial class ColorDialog : IDisposable
    {
        public ColorDialog() { }

        /// <summary>The colour chosen (or preset before showing).</summary>
        public Teigha.Colors.Color Color { get; set; } = Teigha.Colors.Color.FromColorIndex(ColorMethod.ByAci, 7);

        /// <summary>Shows the dialog modally; OK sets <see cref="Color"/>.</summary>
        public DialogResult ShowDialog()
        {
            // Offers only the 255 index colours, while BricsCAD's colour dialog also has
            // true-colour and colour-book tabs and ByLayer/ByBlock buttons; here a preset ByLayer,
            // ByBlock or true colour shows with nothing selected, and OK then returns Cancel.
            using (var form = new Form())
            using (var list = new ListBox())
            using (var ok = new Button())
            using (var cancel = new Button())
            {
                form.Text = "Select Color";
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = form.MaximizeBox = false;
                form.ClientSize = new Size(260, 340);
                list.SetBounds(10, 10, 240, 280);
                list.DrawMode = DrawMode.OwnerDrawFixed;
                for (short i = 1; i <= 255; i++) list.Items.Add(i);
                list.DrawItem += (s, e) =>
                {
                    if (e.Index < 0) return;
                    e.DrawBackground();
                    var index = (short)list.Items[e.Index];
                    using (var brush = new SolidBrush(Teigha.Colors.Color.FromColorIndex(ColorMethod.ByAci, index).ColorValue))
                        e.Graphics.FillRectangle(brush, e.Bounds.X + 2, e.Bounds.Y + 2, 24, e.Bounds.Height - 4);
                    using (var brush = new SolidBrush(e.ForeColor))
                        e.Graphics.DrawString("Index color " + index, e.Font, brush, e.Bounds.X + 32, e.Bounds.Y);
                };
                var current = Color.ColorIndex;
                if (current >= 1 && current <= 255) list.SelectedIndex = current - 1;
                ok.Text = "OK"; ok.DialogResult = DialogResult.OK; ok.SetBounds(90, 300, 75, 28);
                cancel.Text = "Cancel"; cancel.DialogResult = DialogResult.Cancel; cancel.SetBounds(175, 300, 75, 28);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                form.Controls.AddRange(new Control[] { list, ok, cancel });
                var result = DialogWatch.Run(() => form.ShowDialog());
                if (result == DialogResult.OK && list.SelectedItem != null)
                    Color = Teigha.Colors.Color.FromColorIndex(ColorMethod.ByAci, (short)list.SelectedItem);
                else if (result == DialogResult.OK)
                    result = DialogResult.Cancel;
                return result;
            }
        }

        public void Dispose() { }
    }
}
