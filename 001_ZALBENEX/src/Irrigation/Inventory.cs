/*
 * Tallies irrigation objects for a material takeoff and writes them out as a tab-separated file.
 * Either constructor walks the given object IDs and reads each one's registered application names.
 * It files each object into one list by the first matching tag in a fixed order, wrapping it as a
 * Pipe, Sprinkler, ControlValve, Valve or Controller. WriteTSVFile then writes one section per
 * non-empty list: pipe lengths summed per pipe ID, sprinklers counted per ID, valves counted per
 * block name, size and description, and one control wire total.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.AutoCAD_Extensions;
using static ZALBENEX.AutoCAD_Extensions.TransactionManagerExtensions;

namespace ZALBENEX.Irrigation
{
    public class Inventory
    {
        public List<Pipe> mainline = new List<Pipe>();
        public List<Pipe> sprinklerLats = new List<Pipe>();
        public List<Pipe> polydrip = new List<Pipe>();
        public List<Pipe> treeLats = new List<Pipe>();
        public List<Pipe> shrubLats = new List<Pipe>();
        public List<Sprinkler> sprinks = new List<Sprinkler>();
        public List<ControlValve> rcvs = new List<ControlValve>();
        public List<Valve> mainValves = new List<Valve>();
        /// <summary>
        /// Filled only by the single-argument constructor; the two-argument one has no control wire
        /// branch.
        /// </summary>
        public List<Polyline> ControlWire = new List<Polyline>();
        public List<Pipe> sleeves = new List<Pipe>();
        /// <summary>
        /// Each Controller here has already built its station map from the drawing while being
        /// constructed.
        /// </summary>
        public List<Controller> controllers = new List<Controller>();

        /// <summary>
        /// Reads each object's app list separately, without a shared transaction. An object whose
        /// tags match several categories lands only in the first one tested, so the order of the
        /// else-if chain decides its category.
        /// </summary>
        public Inventory(IEnumerable<ObjectId> ids)
        {
            var stopwatch = Stopwatch.StartNew();
            Active.WriteMessage($"\nQuantifying {ids.Count()} irrigation objects.");
            foreach (ObjectId id in ids)
            {
                List<string> header = XData.AppList(id);

                // Control wire is tested before any pipe tag, so a polyline carrying both tags
                // counts only as wire.
                if (header.Contains(ZALBENEX_AppName.CONTROL_WIRE))
                {
                    // Copies of the polylines are kept past this transaction so their lengths can be summed
                    // later when writing the file.
                    using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
                    {
                        if (tr.GetObject(id, OpenMode.ForRead) is Polyline pline)
                            ControlWire.Add((Polyline)pline.Clone());

                        tr.Commit();
                    }
                }
                else if (header.Contains(ZALBENEX_AppName.MAIN_PIPE))
                    mainline.Add(new Pipe(id));
                else if (header.Contains(ZALBENEX_AppName.SLEEVE_PIPE))
                    sleeves.Add(new Pipe(id));
                else if (header.Contains(ZALBENEX_AppName.SPRINKLER_LATERAL_PIPE))
                    sprinklerLats.Add(new Pipe(id));
                else if (header.Contains(ZALBENEX_AppName.POLYDRIP_PIPE))
                    polydrip.Add(new Pipe(id));
                else if (header.Contains(ZALBENEX_AppName.TREE_LATERAL_PIPE))
                    treeLats.Add(new Pipe(id));
                else if (header.Contains(ZALBENEX_AppName.SHRUB_LATERAL_PIPE))
                    shrubLats.Add(new Pipe(id));
                else if (header.Contains(ZALBENEX_AppName.SPRINKLER))
                    sprinks.Add(new Sprinkler(id));
                else if (header.Contains(ZALBENEX_AppName.RCVALVE))
                    rcvs.Add(new ControlValve(id));
                else if (header.Contains(ZALBENEX_AppName.MAINVALVE))
                {
                    // Main valves are kept only when a definition was resolved for them.
                    Valve v = new Valve(id);
                    if (v != null && v.Definition != null)
                        mainValves.Add(v);
                }
                else if (header.Contains(ZALBENEX_AppName.CONTROLLER))
                {
                    // Each Controller built here scans the whole drawing for remote control
                    // valves, so every controller found costs one full pass over those valves.
                    Controller c = new Controller(id);
                    controllers.Add(c);
                }
            }
            stopwatch.Stop();
        }

        /// <summary>
        /// Reads all app lists inside one transaction, committed once after the loop. It sorts
        /// objects differently from the other constructor. There is no control wire branch, and
        /// sprinklers with no resolved block name are dropped. Valves are matched on the VALVE tag
        /// rather than MAINVALVE and are kept without a definition check.
        /// </summary>
        public Inventory(IEnumerable<ObjectId> ids, bool x)  //bool for overloading
        {
            var stopwatch = Stopwatch.StartNew();
            Active.WriteMessage($"\nQuantifying {ids.Count()} irrigation objects.");
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (ObjectId id in ids)
                {
                    // The same transaction is passed to XData.AppList for every object instead of
                    // one being opened per object.
                    List<string> header = XData.AppList(id, tr);

                    if (header.Contains(ZALBENEX_AppName.MAIN_PIPE))
                        mainline.Add(new Pipe(id));
                    else if (header.Contains(ZALBENEX_AppName.SLEEVE_PIPE))
                        sleeves.Add(new Pipe(id));
                    else if (header.Contains(ZALBENEX_AppName.SPRINKLER_LATERAL_PIPE))
                        sprinklerLats.Add(new Pipe(id));
                    else if (header.Contains(ZALBENEX_AppName.POLYDRIP_PIPE))
                        polydrip.Add(new Pipe(id));
                    else if (header.Contains(ZALBENEX_AppName.TREE_LATERAL_PIPE))
                        treeLats.Add(new Pipe(id));
                    else if (header.Contains(ZALBENEX_AppName.SHRUB_LATERAL_PIPE))
                        shrubLats.Add(new Pipe(id));
                    else if (header.Contains(ZALBENEX_AppName.SPRINKLER))
                    {
                        Sprinkler spr = new Sprinkler(id);
                        if (spr.Blockname != null)
                            sprinks.Add(spr);
                    }
                    else if (header.Contains(ZALBENEX_AppName.RCVALVE))
                    {
                        ControlValve rcv = new ControlValve(id);
                        rcvs.Add(rcv);
                    }
                    else if (header.Contains(ZALBENEX_AppName.VALVE))
                    {
                        Valve v = new Valve(id);
                        mainValves.Add(v);
                    }
                    else if (header.Contains(ZALBENEX_AppName.CONTROLLER))
                    {
                        Controller c = new Controller(id);
                        controllers.Add(c);
                    }
                }

                tr.Commit();
            }
            stopwatch.Stop();
        }

        /// <summary>
        /// Sections are written in a fixed order and only when they have content, so an empty
        /// inventory gives an empty file. Any exception, such as from a path that cannot be opened,
        /// is caught and shown to the user as an alert instead of being thrown to the caller.
        /// </summary>
        public void WriteTSVFile(string path)
        {
            try
            {
                // Summed from the clones before the writer opens and printed with one decimal;
                // e.g. wire lengths 120.2 and 30.5 give 150.7.
                double controlWireLength = ControlWire.Sum(polyline => polyline.Length);

                using (StreamWriter file = new StreamWriter(path))
                {
                    if (mainline.Count > 0)
                        file.Write(TSVLines("Mainline", mainline));
                    if (sleeves.Count > 0)
                        file.Write(TSVLines("Sleeving", sleeves));
                    if (sprinklerLats.Count > 0)
                        file.Write(TSVLines("Sprinkler Laterals", sprinklerLats));
                    if (polydrip.Count > 0)
                        file.Write(TSVLines("Poly Drip", polydrip));
                    if (treeLats.Count > 0)
                        file.Write(TSVLines("Tree Laterals", treeLats));
                    if (shrubLats.Count > 0)
                        file.Write(TSVLines("Shrub Laterals", shrubLats));
                    if (sprinks.Count > 0)
                        file.Write(SprinklerTSVLines());
                    if (rcvs.Count > 0)
                        file.Write(RCVTSVLines());
                    if (mainValves.Count > 0)
                        file.Write(MainValveTSVLines());
                    if (controlWireLength > 0)
                        file.Write($"Control Wire\t{controlWireLength.ToString("F1")}\n");

                    // Reported inside the using block, so the message appears before the writer is
                    // flushed and closed.
                    Active.WriteMessage($"File written to {path}");
                }
            }
            catch (Exception ex) { Active.AlertUser("Error", $"Error Writing Inventory File:{ex.Message}"); }
        }

        /// <summary>
        /// Pipes are sorted by InnerDiameter and then grouped by ID. GroupBy keeps the order in
        /// which each ID first appears, so rows run by each ID's smallest inner diameter.
        /// </summary>
        string TSVLines(string title, List<Pipe> pipes)
        {
            string tsv = $"{title}\tQuantity (LF)\n";

            var order = pipes.OrderBy(a => a.InnerDiameter).ToList();
            var grouped = order.GroupBy(a => a.ID);
            foreach (var group in grouped)
            {
                if (group.ToList().Count == 0)
                    continue;
                // The figure is the total Length of the group, e.g. three pipes of one ID at 40,
                // 25.5 and 10 give 75.5.
                double length = group.Sum(a => a.Length);
                // The row label comes from the group's first pipe only, so all pipes sharing an ID
                // are reported under that pipe's class and size.
                Pipe pipe = group.ElementAt(0);

                string line = $"{pipe.PipeClass} - {pipe.NominalSize}";
                // The quantity column starts with a space after the tab.
                string newLine = $"{line}\t {length.ToString("F1")}\n";
                tsv += newLine;
            }
            tsv += "\n";
            return tsv;
        }

        /// <summary>
        /// Sorting by ID before grouping lists each sprinkler ID once, in sorted order, with the
        /// number of sprinklers that carry it.
        /// </summary>
        string SprinklerTSVLines()
        {
            string tsv = $"Sprinkler\tQuantity\n";

            var spr = sprinks.OrderBy(a => a.ID).ToList();
            var grouped = spr.GroupBy(s => s.ID);

            foreach (var group in grouped)
            {
                Sprinkler s = group.FirstOrDefault();
                tsv += $"{s.ID}\t{group.ToList().Count}\n";
            }
            tsv += "\n";
            return tsv;
        }

        /// <summary>
        /// Valves are counted per distinct combination of block name, nominal size and description,
        /// so one block at two sizes gives two rows. Rows follow the order in which each
        /// combination first occurs in rcvs, with no sorting.
        /// </summary>
        string RCVTSVLines()
        {
            string tsv = $"Remote Control Valves\tDescription\tSize\tQuantity\n";
            var grouped = from v in rcvs
                          group v by new { v.Blockname, Size = v.NominalSize, v.Description } into g
                          select new
                          {
                              blockname = g.Key.Blockname,
                              g.Key.Description,
                              size = g.Key.Size,
                              count = g.Count()
                          };
            foreach (var group in grouped)
                tsv += $"{group.blockname}\t{group.Description}\t{group.size}\t{group.count}\n";
            tsv += "\n";
            return tsv;
        }

        /// <summary>
        /// Same grouping and columns as RCVTSVLines, applied to mainValves.
        /// </summary>
        string MainValveTSVLines()
        {
            string tsv = $"Mainline Valves\tDescription\tSize\tQuantity\n";
            var grouped = from v in mainValves
                          group v by new { v.Blockname, Size = v.NominalSize, v.Description } into g
                          select new
                          {
                              blockname = g.Key.Blockname,
                              g.Key.Description,
                              size = g.Key.Size,
                              count = g.Count()
                          };
            foreach (var group in grouped)
                tsv += $"{group.blockname}\t{group.Description}\t{group.size}\t{group.count}\n";
            tsv += "\n";
            return tsv;
        }
    }
}
