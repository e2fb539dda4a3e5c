// Stand-in for the BricsCAD .NET API (Bricscad.ApplicationServices.Application): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Bricscad.Host;
using Bricscad.Windows;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;

namespace Bricscad.ApplicationServices
{
    /// <summary>Handler of <see cref="Application.PreTranslateMessage"/>.</summary>
    public delegate void PreTranslateMessageEventHandler(object sender, PreTranslateMessageEventArgs e);

    /// <summary>
    /// A window message as the CAD hands it to <see cref="Application.PreTranslateMessage"/>
    /// (the program reads <c>message</c> and <c>wParam</c>). The stand-in's own struct, so the
    /// stand-in needs no WPF assembly.
    /// </summary>
    public partial struct MSG
    {
        public IntPtr hwnd;
        public int message;
        public IntPtr wParam;
        public IntPtr lParam;
    }

    /// <summary>Arguments of <see cref="Application.PreTranslateMessage"/>.</summary>
    public partial class PreTranslateMessageEventArgs : EventArgs
    {
        internal PreTranslateMessageEventArgs(MSG message) { Message = message; }

        /// <summary>The message about to be dispatched.</summary>
        public MSG Message { get; }

        /// <summary>Set by a handler to stop the message from being dispatched.</summary>
        public bool Handled { get; set; }
    }

    /// <summary>
    /// The CAD application: documents, system variables, dialogs and context menus.
    /// </summary>
    public static partial class Application
    {
        private static readonly DocumentCollection documentManager = new DocumentCollection();
        private static readonly List<KeyValuePair<RXClass, ContextMenuExtension>> objectContextMenus = new List<KeyValuePair<RXClass, ContextMenuExtension>>();

        /// <summary>The open documents.</summary>
        public static DocumentCollection DocumentManager => documentManager;

        /// <summary>
        /// Raised before a window message is dispatched. The stand-in's host reads typed lines, not
        /// window messages, so it never raises this event; handlers may subscribe and unsubscribe.
        /// </summary>
        public static event PreTranslateMessageEventHandler PreTranslateMessage;

        /// <summary>Object context-menu extensions registered with <see cref="AddObjectContextMenuExtension"/>, in order.</summary>
        internal static IList<KeyValuePair<RXClass, ContextMenuExtension>> ObjectContextMenus => objectContextMenus;

        /// <summary>Adds a context-menu extension shown when objects of <paramref name="rxClass"/> are right-clicked.</summary>
        public static void AddObjectContextMenuExtension(RXClass rxClass, ContextMenuExtension extension)
        {
            if (rxClass == null || extension == null)
                throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
            objectContextMenus.Add(new KeyValuePair<RXClass, ContextMenuExtension>(rxClass, extension));
        }

        /// <summary>Reads a system variable (names are case-insensitive).</summary>
        public static object GetSystemVariable(string name) => SystemVariables.Get(name);

        /// <summary>Writes a system variable; the value is converted to the variable's type.</summary>
        public static void SetSystemVariable(string name, object value) => SystemVariables.Set(name, value);

        /// <summary>Shows a message to the user: on the command line and in a modal message box.</summary>
        public static void ShowAlertDialog(string message)
        {
            HostRuntime.WriteMessage("\n" + message);
            DialogWatch.Run(() => MessageBox.Show(message, "BricsCAD", MessageBoxButtons.OK));
        }

        /// <summary>Shows <paramref name="formToShow"/> modally; the caller waits until it is closed.</summary>
        public static DialogResult ShowModalDialog(Form formToShow) => ShowModalDialog(null, formToShow, true);

        /// <summary>Shows <paramref name="formToShow"/> modally over <paramref name="owner"/> (or the host when null).</summary>
        public static DialogResult ShowModalDialog(IWin32Window owner, Form formToShow, bool persist)
        {
            if (formToShow == null)
                throw new ArgumentNullException(nameof(formToShow));
            var result = DialogWatch.Run(() => owner == null ? formToShow.ShowDialog() : formToShow.ShowDialog(owner));
            // Once no dialog is left, the palettes take input again, also after a form that only hid itself.
            if (!System.Windows.Forms.Application.OpenForms.OfType<Form>().Any(f => f.Modal && f.Visible))
                foreach (var set in HostRuntime.PaletteSets) if (set.Visible) Control.FromHandle(set.Handle).Enabled = true;
            return result;
        }
    }

    /// <summary>The system-variable store behind Get/SetSystemVariable (stand-in internal).</summary>
    internal static class SystemVariables
    {
        // Application-wide variables (the per-drawing ones live on the Document).
        private static short pickStyle = 1;
        private static short osmode = 4133;
        private static Point2d screenSize = new Point2d(1600, 900);

        internal static Point2d ScreenSize => screenSize;

        private static Document ActiveDocument()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                throw new Teigha.Runtime.Exception(ErrorStatus.NotApplicable);
            return doc;
        }

        internal static object Get(string name)
        {
            switch ((name ?? "").ToUpperInvariant())
            {
                case "CLAYER": return ActiveDocument().CurrentLayerName;
                case "SCREENSIZE": return screenSize;
                case "VIEWSIZE": return ActiveDocument().View.Height;
                case "PICKSTYLE": return pickStyle;
                case "PLINEWID": return ActiveDocument().PlineWidth;
                case "OSMODE": return osmode;
                case "DIMTXT": return ActiveDocument().Database.Dimtxt;
                case "UCSXDIR":
                    {
                        var x = ActiveDocument().Editor.CurrentUserCoordinateSystem.CoordinateSystem3d.Xaxis;
                        return new Point3d(x.X, x.Y, x.Z);
                    }
                default: throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
            }
        }

        internal static void Set(string name, object value)
        {
            if (value == null)
                throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
            var inv = CultureInfo.InvariantCulture;
            switch ((name ?? "").ToUpperInvariant())
            {
                case "CLAYER":
                    ActiveDocument().CurrentLayerName = Convert.ToString(value, inv);
                    break;
                case "PICKSTYLE":
                    {
                        var v = ToShort(value);
                        if (v < 0 || v > 3) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
                        pickStyle = v;
                        break;
                    }
                case "OSMODE":
                    {
                        var v = ToShort(value);
                        if (v < 0) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
                        osmode = v;
                        break;
                    }
                case "PLINEWID":
                    {
                        var v = Convert.ToDouble(value, inv);
                        if (v < 0) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
                        ActiveDocument().PlineWidth = v;
                        break;
                    }
                case "DIMTXT":
                    {
                        var v = Convert.ToDouble(value, inv);
                        if (v <= 0) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
                        ActiveDocument().Database.Dimtxt = v;
                        break;
                    }
                case "SCREENSIZE":
                case "VIEWSIZE":
                case "UCSXDIR":
                    // Read-only in the CAD as well.
                    throw new Teigha.Runtime.Exception(ErrorStatus.NotApplicable);
                default:
                    throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
            }
        }

        private static short ToShort(object value)
        {
            try { return Convert.ToInt16(value, CultureInfo.InvariantCulture); }
            catch (System.Exception) { throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput); }
        }
    }
}
