using System;
using System.Collections.Generic;
using System.IO;
using Bricscad.ApplicationServices;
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
        /// <summary>Titles of the modal dialogs shown (and closed) since the last NewDrawing.</summary>
        public static readonly List<string> Dialogs = new List<string>();

        static Cad()
        {
            HostSession.ModalDialogHandler = form => { Dialogs.Add(form.Text); form.Close(); };
            HostSession.Start(typeof(ZALBENEX_Application).Assembly);
        }

        /// <summary>Closes every drawing and opens a new one in a fresh folder.</summary>
        public static Document NewDrawing()
        {
            HostSession.CloseAll();
            Dialogs.Clear();
            var folder = Path.Combine(Path.GetTempPath(), "zalbenex-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return HostSession.New(Path.Combine(folder, "test.dwg"));
        }

        /// <summary>Types the lines on the command line; returns what was printed.</summary>
        public static string Run(params string[] lines) => HostSession.Run(string.Join("\n", lines) + "\n");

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
