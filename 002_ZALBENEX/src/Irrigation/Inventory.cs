/*
 * Builds a material takeoff from a set of drawing objects and writes it out as a tab-separated
 * text file. Either constructor walks the ids, reads each object's registered application names
 * and sorts the object into at most one category list, taking the first matching name in a fixed
 * order. WriteTSVFile then emits one section per non-empty list. TSVLines totals pipe lengths per
 * pipe ID, and the other helpers count sprinklers and valves by type.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;

using ZALBENEX;
using ZALBENEX.AutoCAD_Extensions;
using ZALBENEX.AutodeskUtility;

using Teigha.DatabaseServices;

namespace ZALBENEX.Irrigation
{
    /// <summary>
    /// Collects drawing objects by the ZALBENEX application name in their XData and groups them into
    /// per-category lists for the quantity report.
    /// </summary>
    public class Inventory
    {
        /// <summary>
        /// Category lists are filled by the constructors and read by WriteTSVFile; they are public,
        /// so callers can read or change them between construction and output.
        /// </summary>
        public List<Pipe> mainline = new List<Pipe>();
        public List<Pipe> sprinklerLats = new List<Pipe>();
        public List<Pipe> polydrip = new List<Pipe>();
        public List<Pipe> treeLats = new List<Pipe>();
        public List<Pipe> shrubLats = new List<Pipe>();
        public List<Sprinkler> sprinks = new List<Sprinkler>();
        public List<ControlValve> rcvs = new List<ControlValve>();
        public List<Valve> mainValves = new List<Valve>();
        /// <summary>
        /// Holds clones of the wire polylines so their lengths can be summed after the reading
        /// transaction has ended.
        /// </summary>
        public List<Polyline> ControlWire = new List<Polyline>();
        public List<Pipe> sleeves = new List<Pipe>();
        public List<Controller> controllers = new List<Controller>();

        /// <summary>
        /// Control wires are checked first. Every other object falls into the first matching branch
        /// of the else-if chain, so an object carrying several names is counted only once, and an
        /// object matching no name is skipped.
        /// </summary>
        public Inventory(IEnumerable<ObjectId> ids)
        {
            Stopwatch st = Stopwatch.StartNew();
            Active.WriteMessage(string.Format("\nQuantifying {0} irrigation objects.", ids.Count()));

            foreach (ObjectId id in ids)
            {
                // The names from AppList are tested by membership only; the XData values
                // themselves are not read here.
                List<string> xdatas = XData.AppList(id);
                if (xdatas.Contains(ZALBENEX_AppName.CONTROL_WIRE))
                {
                    // Each control wire gets its own locked transaction, opened only for reading.
                    using (LockedTransaction lt = Active.Document.TransactionManager.StartLockedTransaction())
                    {
                        Polyline polyline = lt.GetObject(id, OpenMode.ForRead) as Polyline;
                        if (polyline != null)
                        {
                            // The clone is kept, not the opened object, because the opened object
                            // belongs to the transaction committed just below.
                            ControlWire.Add(polyline.Clone() as Polyline);
                        }
                        lt.Commit();
                        // Any object with the CONTROL_WIRE name skips the categories below, even
                        // when it does not open as a Polyline; leaving the using block here still
                        // disposes the transaction.
                        continue;//Continue on to next object!
                    }
                }
                if (xdatas.Contains(ZALBENEX_AppName.MAIN_PIPE))
                {
                    // Pipe, Sprinkler, ControlValve, Valve and Controller each load their own data
                    // from the id.
                    mainline.Add(new Pipe(id));
                }
                else if (xdatas.Contains(ZALBENEX_AppName.SLEEVE_PIPE))
                {
                    sleeves.Add(new Pipe(id));
                }
                else if (xdatas.Contains(ZALBENEX_AppName.SPRINKLER_LATERAL_PIPE))
                {
                    sprinklerLats.Add(new Pipe(id));
                }
                else if (xdatas.Contains(ZALBENEX_AppName.POLYDRIP_PIPE))
                {
                    polydrip.Add(new Pipe(id));
                }
                else if (xdatas.Contains(ZALBENEX_AppName.TREE_LATERAL_PIPE))
                {
                    treeLats.Add(new Pipe(id));
                }
                else if (xdatas.Contains(ZALBENEX_AppName.SHRUB_LATERAL_PIPE))
                {
                    shrubLats.Add(new Pipe(id));
                }
                else if (xdatas.Contains(ZALBENEX_AppName.SPRINKLER))
                {
                    sprinks.Add(new Sprinkler(id));
                }
                else if (xdatas.Contains(ZALBENEX_AppName.RCVALVE))
                {
                    rcvs.Add(new ControlValve(id));
                }
                else if (xdatas.Contains(ZALBENEX_AppName.MAINVALVE))
                {
                    Valve v = new Valve(id);
                    // Main valves without a definition are left out of the report.
                    if (v != null && v.Definition != null)
                    {
                        mainValves.Add(v);
                    }
                }
                else if (xdatas.Contains(ZALBENEX_AppName.CONTROLLER))
                {
                    Controller controller = new Controller(id);
                    controllers.Add(controller);
                }
            }
            st.Stop();
        }

        /// <summary>
        /// Variant that opens one locked transaction for all ids and differs from the first
        /// constructor in three ways. Control wires are not collected, so ControlWire stays empty
        /// and no wire line is written. Sprinklers without a block name are skipped. Valves are
        /// matched by VALVE rather than MAINVALVE, with no definition check.
        /// </summary>
        public Inventory(IEnumerable<ObjectId> ids, bool x)
        {
            Stopwatch st = Stopwatch.StartNew();
            Active.WriteMessage(string.Format("\nQuantifying {0} irrigation objects.", ids.Count()));

            using (LockedTransaction lt = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (ObjectId id in ids)
                {
                    // Reusing the one open transaction avoids starting a new transaction for each
                    // object.
                    List<string> xdatas = XData.AppList(id, lt);

                    if (xdatas.Contains(ZALBENEX_AppName.MAIN_PIPE))
                    {
                        mainline.Add(new Pipe(id));
                    }
                    else if (xdatas.Contains(ZALBENEX_AppName.SLEEVE_PIPE))
                    {
                        sleeves.Add(new Pipe(id));
                    }
                    else if (xdatas.Contains(ZALBENEX_AppName.SPRINKLER_LATERAL_PIPE))
                    {
                        sprinklerLats.Add(new Pipe(id));
                    }
                    else if (xdatas.Contains(ZALBENEX_AppName.POLYDRIP_PIPE))
                    {
                        polydrip.Add(new Pipe(id));
                    }
                    else if (xdatas.Contains(ZALBENEX_AppName.TREE_LATERAL_PIPE))
                    {
                        treeLats.Add(new Pipe(id));
                    }
                    else if (xdatas.Contains(ZALBENEX_AppName.SHRUB_LATERAL_PIPE))
                    {
                        shrubLats.Add(new Pipe(id));
                    }
                    else if (xdatas.Contains(ZALBENEX_AppName.SPRINKLER))
                    {
                        Sprinkler s = new Sprinkler(id);
                        // A sprinkler whose block name could not be resolved is dropped here,
                        // unlike in the first constructor.
                        if (s.Blockname != null) { sprinks.Add(s); }
                    }
                    else if (xdatas.Contains(ZALBENEX_AppName.RCVALVE))
                    {
                        ControlValve v = new ControlValve(id);
                        rcvs.Add(v);
                    }
                    else if (xdatas.Contains(ZALBENEX_AppName.VALVE))
                    {
                        Valve v = new Valve(id);
                        mainValves.Add(v);
                    }
                    else if (xdatas.Contains(ZALBENEX_AppName.CONTROLLER))
                    {
                        Controller controller = new Controller(id);
                        controllers.Add(controller);
                    }
                }
                // All objects are read inside this single transaction, which is committed once at
                // the end.
                lt.Commit();
            }
            st.Stop();
        }

        /// <summary> Output the Inventory to a Text File </summary>
        /// <param name="path"></param>
        public void WriteTSVFile(string path)
        {
            try
            {
                // Computed before the file is opened; with no control wires the sum is 0 and the
                // wire line is left out.
                double controlWireLength = ControlWire.Sum(polyline => polyline.Length);

                // Sections appear in this fixed order, and an empty category writes no header at
                // all.
                using (StreamWriter sw = new StreamWriter(path))
                {
                    if (mainline.Count > 0)
                        sw.Write(TSVLines("Mainline", mainline));

                    if (sleeves.Count > 0)
                        sw.Write(TSVLines("Sleeving", sleeves));

                    if (sprinklerLats.Count > 0)
                        sw.Write(TSVLines("Sprinkler Laterals", sprinklerLats));

                    if (polydrip.Count > 0)
                        sw.Write(TSVLines("Poly Drip", polydrip));

                    if (treeLats.Count > 0)
                        sw.Write(TSVLines("Tree Laterals", treeLats));

                    if (shrubLats.Count > 0)
                        sw.Write(TSVLines("Shrub Laterals", shrubLats));

                    if (sprinks.Count > 0)
                        sw.Write(SprinklerTSVLines());

                    if (rcvs.Count > 0)
                        sw.Write(RCVTSVLines());

                    if (mainValves.Count > 0)
                        sw.Write(MainValveTSVLines());

                    if (controlWireLength > 0)
                        sw.Write(string.Format("Control Wire\t{0}\n", controlWireLength.ToString("F1")));

                    Active.WriteMessage("File written to " + path);
                }
            }
            catch (Exception ex)
            {
                // Any failure, from opening the path to formatting a section, is shown to the user
                // instead of reaching the caller.
                Active.AlertUser("Error", "Error Writing Inventory File:" + ex.Message);
            }

        }
        /// <summary> Consolidated output lines </summary>
        /// <param name="title"></param>
        /// <param name="pipes"></param>
        /// <returns></returns>
        private string TSVLines(string title, List<Pipe> pipes)
        {
            // Returns a header, one line per pipe ID and a trailing blank line.
            string lines = title + "\tQuantity (LF)\n";

            // Sorting by inner diameter before grouping orders the groups by the smallest diameter
            // seen for each ID, because GroupBy keeps the order in which keys first appear.
            var groupedlines = pipes.OrderBy(a => a.InnerDiameter).ToList().GroupBy(a => a.ID);

            foreach (var group in groupedlines)
            {
                var list = group.ToList();

                if (list.Count != 0)
                {
                    // Example: two pipes sharing one ID with lengths 10.0 and 25.5, plus one pipe
                    // with another ID and length 4.0, give two lines totalling 35.5 and 4.0.
                    double sum = group.Sum(a => a.Length);

                    // The label comes from the first pipe in the group, so pipes sharing an ID are
                    // reported under that one pipe's class and size.
                    Pipe pipe = group.ElementAt(0);

                    string linetitle = string.Format("{0} - {1}", pipe.PipeClass, pipe.NominalSize);
                    // The line has a space after the tab, before the total.
                    string line = string.Format("{0}\t {1}\n", linetitle, sum.ToString("F1"));
                    lines += line;
                }
            }

            lines += "\n";

            return lines;
        }
        /// <summary> Consolidated Sprinkler line outputs </summary>
        /// <returns></returns>
        private string SprinklerTSVLines()
        {
            string lines = "Sprinkler\tQuantity\n";

            // Ordering by ID lists sprinkler types alphabetically, one line per ID with its count;
            // e.g. IDs X, Y, X give X with 2 and Y with 1.
            var sprinkList = sprinks.OrderBy(a => a.ID).ToList();

            var groupedSprinks = sprinkList.GroupBy(s => s.ID);

            foreach (var group in groupedSprinks)
            {
                var list = group.ToList();

                Sprinkler sprinkler = group.FirstOrDefault();

                lines += string.Format("{0}\t{1}\n", sprinkler.ID, list.Count);
            }

            lines += "\n";

            return lines;
        }
        /// <summary> Consolidated RCV line outputs </summary>
        /// <returns></returns>
        private string RCVTSVLines()
        {
            string lines = "Remote Control Valves\tDescription\tSize\tQuantity\n";

            // The anonymous-type key compares block name, size and description by value, so valves
            // equal in all three merge into one counted line; groups keep first-appearance order.
            var groups = rcvs.GroupBy(v => new { v.Blockname, Size = v.NominalSize, v.Description }).Select(
                g => new { blockname = g.Key.Blockname, Description = g.Key.Description, size = g.Key.Size, count = g.Count() });

            foreach (var g in groups)
            {
                lines += string.Format("{0}\t{1}\t{2}\t{3}\n", g.blockname, g.Description, g.size, g.count);
            }
            lines += "\n";

            return lines;
        }
        /// <summary> Consolidated Main Valve line outputs </summary>
        /// <returns></returns>
        private string MainValveTSVLines()
        {
            string lines = "Mainline Valves\tDescription\tSize\tQuantity\n";

            // The same grouping as for control valves, applied to the main valve list.
            var groups = mainValves.GroupBy(v => new { v.Blockname, Size = v.NominalSize, v.Description }).Select(
                g => new { blockname = g.Key.Blockname, Description = g.Key.Description, size = g.Key.Size, count = g.Count() });

            foreach (var g in groups)
            {
                lines += string.Format("{0}\t{1}\t{2}\t{3}\n", g.blockname, g.Description, g.size, g.count);
            }
            lines += "\n";

            return lines;
        }

    }
}
