using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Bricscad.Host;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace ZALBENEX.Tests
{
    /// <summary>
    /// The plug-in started once in the host, as bricscad.exe starts it; each test opens a new drawing
    /// and types its commands on the host's command line.
    /// </summary>
    public static class Cad
    {
        /// <summary>Title and text of each modal window shown (and closed) since the last NewDrawing.</summary>
        public static readonly List<string> Dialogs = new List<string>();

        /// <summary>Answers a modal window before it is closed (set by a test; cleared by NewDrawing).</summary>
        public static Action<Form> OnDialog;

        static Cad()
        {
            HostSession.Start(typeof(ZALBENEX_Application).Assembly);
        }

        /// <summary>Closes every drawing and opens a new one in a fresh folder.</summary>
        public static Bricscad.ApplicationServices.Document NewDrawing()
        {
            HostSession.CloseAll();
            Dialogs.Clear();
            OnDialog = null;
            var folder = Path.Combine(Path.GetTempPath(), "zalbenex-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return HostSession.New(Path.Combine(folder, "test.dwg"));
        }

        /// <summary>
        /// Types the lines on the command line; returns what was printed. A modal window (a form, an
        /// alert, a message box) is recorded in <see cref="Dialogs"/>, handed to <see cref="OnDialog"/>
        /// and closed, as a user would.
        /// </summary>
        public static string Run(params string[] lines)
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) => CloseModalWindows();
            timer.Start();
            try { return HostSession.Run(string.Join("\n", lines) + "\n"); }
            finally { timer.Stop(); timer.Dispose(); }
        }

        static void CloseModalWindows()
        {
            foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
            {
                // A message box keeps its text in a field of its own.
                var text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form);
                Dialogs.Add(form.Text + (text == null ? "" : ": " + text));
                OnDialog?.Invoke(form);
                form.Close();
            }
        }

        /// <summary>Adds a closed polyline through the points to model space on the layer.</summary>
        public static ObjectId AddPolyline(string layer, bool closed, params double[] xy)
        {
            var db = HostSession.ActiveDatabase;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                var pl = new Polyline();
                for (int i = 0; i < xy.Length / 2; i++)
                    pl.AddVertexAt(i, new Point2d(xy[2 * i], xy[2 * i + 1]), 0, 0, 0);
                pl.Closed = closed;
                if (layer != null) pl.Layer = MakeLayer(tr, db, layer);
                var id = ms.AppendEntity(pl);
                tr.AddNewlyCreatedDBObject(pl, true);
                tr.Commit();
                return id;
            }
        }

        /// <summary>Inserts a reference to block <paramref name="name"/> (made with one circle when missing).</summary>
        public static ObjectId AddBlockReference(string name, double x, double y)
        {
            var db = HostSession.ActiveDatabase;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
                if (!bt.Has(name))
                {
                    var def = new BlockTableRecord { Name = name };
                    bt.Add(def);
                    tr.AddNewlyCreatedDBObject(def, true);
                    var circle = new Circle(Point3d.Origin, Vector3d.ZAxis, 1);
                    def.AppendEntity(circle);
                    tr.AddNewlyCreatedDBObject(circle, true);
                }
                var ms = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                var br = new BlockReference(new Point3d(x, y, 0), bt[name]);
                var id = ms.AppendEntity(br);
                tr.AddNewlyCreatedDBObject(br, true);
                tr.Commit();
                return id;
            }
        }

        static string MakeLayer(Transaction tr, Database db, string name)
        {
            var lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
            if (!lt.Has(name))
            {
                lt.UpgradeOpen();
                var rec = new LayerTableRecord { Name = name };
                lt.Add(rec);
                tr.AddNewlyCreatedDBObject(rec, true);
            }
            return name;
        }
    }
}
