// Stand-in for the BricsCAD .NET API (Bricscad.Windows palettes): a palette set is a real Windows Forms tool
// window holding the controls as tabs. BricsCAD can't be had here.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Bricscad.Host;

namespace Bricscad.Windows
{
    /// <summary>Palette-set window decorations.</summary>
    [Flags]
    public enum PaletteSetStyles
    {
        NameEditable = 1,
        ShowPropertiesMenu = 2,
        ShowAutoHideButton = 4,
        ShowCloseButton = 8,
        Snappable = 16,
        ShowTabForSingle = 64,
        UsePaletteNameAsTitleForSingle = 128,
        SingleRowDock = 512,
        SingleColDock = 4096,
        NoTitleBar = 32768,
        Notify = 65536
    }

    /// <summary>One tab of a palette set.</summary>
    public partial class Palette
    {
        internal Palette(TabPage page) { Page = page; }

        /// <summary>The tab's name.</summary>
        public string Name
        {
            get => Page.Text;
            set => Page.Text = value;
        }

        internal TabPage Page { get; }
    }

    /// <summary>A dockable tool window holding controls as tabs (here: a top-most tool window form).</summary>
    public partial class PaletteSet : IWin32Window, IDisposable
    {
        private readonly Form form;
        private readonly TabControl tabs;
        private readonly List<Palette> palettes = new List<Palette>();

        public PaletteSet(string name, Guid toolId)
        {
            ToolId = toolId;
            form = new Form
            {
                Text = name ?? "",
                FormBorderStyle = FormBorderStyle.SizableToolWindow,
                TopMost = true,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.Manual,
                Location = new Point(20, 20),
                Size = new Size(420, 600)
            };
            tabs = new TabControl { Dock = DockStyle.Fill };
            form.Controls.Add(tabs);
            // Closing the window hides it, as the CAD's palette close button does.
            form.FormClosing += (s, e) =>
            {
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    form.Hide();
                }
            };
            HostRuntime.RegisterPaletteSet(this);
        }

        /// <summary>The id the palette set was created with.</summary>
        internal Guid ToolId { get; }

        /// <summary>The window title.</summary>
        public string Name
        {
            get => form.Text;
            set => form.Text = value ?? "";
        }

        public PaletteSetStyles Style { get; set; }

        public Size MinimumSize
        {
            get => form.MinimumSize;
            set
            {
                form.MinimumSize = value;
                if (form.Width < value.Width || form.Height < value.Height)
                    form.Size = new Size(Math.Max(form.Width, value.Width), Math.Max(form.Height, value.Height));
            }
        }

        public Icon Icon
        {
            get => form.Icon;
            set => form.Icon = value;
        }

        /// <summary>Shows or hides the window.</summary>
        public bool Visible
        {
            get => form.Visible;
            set
            {
                if (value) { if (!form.Visible) form.Show(); }
                else form.Hide();
            }
        }

        /// <summary>Number of palettes (tabs).</summary>
        public int Count => palettes.Count;

        public Palette this[int index]
        {
            get
            {
                if (index < 0 || index >= palettes.Count)
                    throw new Teigha.Runtime.Exception(Teigha.Runtime.ErrorStatus.InvalidIndex);
                return palettes[index];
            }
        }

        /// <summary>Adds <paramref name="control"/> as a new tab named <paramref name="name"/>.</summary>
        public Palette Add(string name, Control control)
        {
            if (control == null) throw new Teigha.Runtime.Exception(Teigha.Runtime.ErrorStatus.InvalidInput);
            var page = new TabPage(name ?? "");
            control.Dock = DockStyle.Fill;
            page.Controls.Add(control);
            tabs.TabPages.Add(page);
            var palette = new Palette(page);
            palettes.Add(palette);
            return palette;
        }

        /// <summary>Brings the tab at <paramref name="index"/> to the front.</summary>
        public void Activate(int index)
        {
            tabs.SelectedTab = this[index].Page;
        }

        public IntPtr Handle => form.Handle;

        public void Dispose()
        {
            HostRuntime.UnregisterPaletteSet(this);
            form.Dispose();
        }
    }
}
