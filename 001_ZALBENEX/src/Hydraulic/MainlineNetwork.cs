/*
 * Builds a tree-shaped model of the mainline pipes drawn in the drawing, solves it with the EPANET
 * library, and writes the results back to drawing objects. The constructor first drops near-zero
 * pipes. It then grows a branch outward from each point of connection by attaching pipes whose
 * ends touch a known downstream node. After that it names nodes that sit on control valves and
 * loads demands. Every point match uses the fuzz tolerance. RunEPANETSolver writes an input file
 * whose junction and pipe order matches Nodes and Links, so results can be read back by index;
 * SizeForVelocity and HealLinks both change Links in place, and IsSolved controls whether
 * WriteToDrawing writes anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZALBENEX.AutoCAD_Extensions;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.EPANet;
using ZALBENEX.Factories;
using ZALBENEX.Irrigation;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace ZALBENEX.Hydraulic
{
    public class MainlineNetwork
    {
        public List<HydraulicLink> Links { get; set; }
        public List<HydraulicNode> Nodes { get; set; }
        public List<HydraulicReservoir> Reservoirs { get; set; }
        public List<HydraulicPump> Pumps { get; set; }
        /// <summary>
        /// Control valve positions are used to name nodes and, together with MainValves, mark the
        /// points HealLinks will not merge across.
        /// </summary>
        public List<ControlValve> RCVs;
        public List<Valve> MainValves;

        /// <summary>
        /// Snap tolerance of 0.075 drawing units per unit of DrawingScale, taken once when the
        /// network is built; every point-to-point match in this class compares against it. For
        /// example, scale 20 gives 1.5.
        /// </summary>
        private double fuzz = Active.DrawingScale * 0.075;

        public double LinkLabelSize = 0.2;
        public double ArrowSize = 0.2;
        public double DemandLabelSize = 5;

        /// <summary>
        /// Becomes true only after a full EPANET run succeeds; it is reset by a failed IsValid, by
        /// SetDemandNodes and at the start of each solver run.
        /// </summary>
        public bool IsSolved;

        public MainlineNetwork(List<HydraulicReservoir> pocs, List<Pipe> unAttachedPipes, List<Valve> mainValves,
                               List<ControlValve> rcvs, List<HydraulicNode> demandNodes)
        {
            IsSolved = false;
            Links = new List<HydraulicLink>();
            Nodes = new List<HydraulicNode>();
            Reservoirs = pocs;
            Pumps = new List<HydraulicPump>();
            RCVs = rcvs;
            MainValves = mainValves;

            var problemPipes = new List<Pipe>();
            var newPipeList = new List<Pipe>();

            // Iterates a copy so that removing from unAttachedPipes inside the loop is allowed;
            // pipes shorter than 0.0001 are erased from the drawing and never enter newPipeList.
            foreach (var pipe in unAttachedPipes.ToList())
            {
                if (pipe.Length < .0001)
                {
                    unAttachedPipes.Remove(pipe);
                    Utililty.Erase(pipe.ObjID);
                    continue;
                }
                newPipeList.Add(pipe);
            }

            int newid = 1; //Used for numbering new nodes.

            foreach (HydraulicReservoir poc in Reservoirs) //Loop through every POC looking for matching mainline.
            {
                if (poc.ObjID != ObjectId.Null && poc.IsActive) //Ignore POC's that have been erased from database.
                {
                    // Counts the pipes with either end within fuzz of the POC; the last such pipe
                    // is kept in tmpPipe.
                    int attachments = 0;
                    Pipe tmpPipe = null;
                    foreach (Pipe pipe in unAttachedPipes)
                    {
                        if (pipe.StartPoint.DistanceTo(poc.Position) < fuzz ||
                            pipe.EndPoint.DistanceTo(poc.Position) < fuzz)
                        {
                            attachments++;
                            tmpPipe = pipe;
                        }
                    }
                    // A POC touched by two or more pipes gets no branch at all.
                    if (attachments > 1)
                    {
                        Active.WriteMessage("Too many connectionions to POC!");
                        foreach (Pipe problemPipe in problemPipes)
                            Utililty.SetColor(problemPipe.ObjID, 10);
                        continue;
                    }
                    if (attachments >= 1) //Found POC match
                    {
                        Point3d downstreamPoint;
                        // The pipe end away from the POC becomes the first junction of the branch.
                        if (tmpPipe.StartPoint.DistanceTo(poc.Position) < fuzz)
                        {
                            downstreamPoint = tmpPipe.EndPoint;
                        }
                        else
                        {
                            downstreamPoint = tmpPipe.StartPoint;
                        }

                        //Create a new node at the first intersection.
                        var pocNode = new HydraulicNode(poc.Position);
                        pocNode.ObjId = poc.ObjID; //Associate the POC node with the DB POC object.
                        // Head is divided by 2.31 feet of water per psi to give pressure. pocNode
                        // is never added to Nodes, so the POC reaches EPANET only as a reservoir,
                        // not as a junction.
                        pocNode.Pressure = poc.Head/2.31; //Used for hydraulic calculations.
                        pocNode.ID = poc.Id;

                        var dsNode = new HydraulicNode(downstreamPoint);
                        //Set node ID.
                        dsNode.ID = "N" + (Nodes.Count + 1);

                        //Create a link from POC to downstream node using pipe with unique id.
                        var link = new HydraulicLink(new Pipe(tmpPipe.ObjID), pocNode, dsNode, Links.Count);
                        // The link index is Links.Count, so link ids follow insertion order.
                        Links.Add(link);

                        //Linear networks are small in terms of nodes compared to possible number of links.
                        //Save time by tracking the nodes the 'branch' moves through.
                        //Add this downstream node to our list of nodes for easier/faster lookup.
                        Nodes.Add(dsNode);

                        //Remove this polyline which has been used for this branch.
                        newPipeList.Remove(tmpPipe);

                        //Loop through every polyline and add a node if the polyline intersects with it.
                        //Otherwise the polyline can be saved for another branch.
                        //This method is repeated until no polylines intersect with any nodes.
                        var someIntersections = true;
                        // Each pass tries every remaining pipe against the growing branch, and a
                        // pipe attaches at once, so order matters. With list [C-D, B-C, A-B] and
                        // the branch ending at A: pass 1 attaches only A-B, pass 2 attaches B-C,
                        // pass 3 attaches C-D, and pass 4 attaches nothing and stops.
                        while (someIntersections)
                        {
                            var list = new List<Pipe>();

                            someIntersections = false;

                            foreach (var pipe in newPipeList)
                            {
                                if (AddPolyline(pipe))
                                {
                                    someIntersections = true;
                                    unAttachedPipes.Remove(pipe);
                                }
                                //No intersections, save it for another branch.
                                else list.Add(pipe);
                            }
                            // Only pipes left unattached carry over to the next pass and to later
                            // POCs.
                            newPipeList = list;
                        }
                        newid++;
                    }
                }
            }

            // This list is shared by all valves, so an ID already given to a node is not given
            // to another.
            var idList = new List<string>();
            // Gives each node that sits on a control valve a station-based ID and that valve's
            // required pressure.
            foreach (ControlValve rcv in RCVs)
            {
                var id = rcv.ControllerID + rcv.StationNumber;
                // Valves whose ID is one character or shorter, or whose ID is already taken, are
                // skipped entirely.
                if (id.Length > 1 && !idList.Contains(id))
                {
                    foreach (HydraulicNode node in Nodes)
                    {
                        if (node.Position.DistanceTo(rcv.Position) < fuzz)
                        {
                            // If two nodes lie within fuzz of valve "A1", the first gets "A1" and
                            // the second gets "A1a".
                            while (idList.Contains(id))
                            {
                                id = IterateStationID(id);
                            }
                            node.ID = id;
                            node.RequiredPressure = rcv.RequiredPressure;
                            idList.Add(id);
                        }
                    }
                }
            }

            // Demands are assigned last, after every node exists.
            SetDemandNodes(demandNodes);
        }

        /// <summary>
        /// Makes a new candidate ID from a taken one: an ID ending in digits gets "a" appended,
        /// otherwise its last character is raised by one char code. Example: "A12" becomes "A12a",
        /// then "A12b", then "A12c".
        /// </summary>
        private string IterateStationID(string id)
        {
            int num;
            var match = System.Text.RegularExpressions.Regex.Match(id, @"\d+$").Value;
            if (Int32.TryParse(match, out num))
            {
                id += "a";
            }
            else
            {
                char[] charOfID = id.ToCharArray();
                charOfID[charOfID.Length - 1]++;
                id = new string(charOfID);
            }
            return id;
        }

        /// <summary>
        /// True only when there is at least one node, link and reservoir and node demands sum above
        /// zero; a false result also clears IsSolved.
        /// </summary>
        public bool IsValid()
        {
            var validDemand = Nodes.Sum(node => node.Demand) > 0;
            if (Nodes.Count > 0 && Links.Count > 0 && Reservoirs.Count > 0 && validDemand)
            {
                return true;
            }
            IsSolved = false;
            return false;
        }

        /// <summary>
        /// Tries to attach one pipe by matching either of its ends to the downstream node of an
        /// existing link, so the POC node, which is only ever upstream, is never matched here.
        /// Returns true after adding the first link found; the caller then drops the pipe from its
        /// pending list.
        /// </summary>
        private bool AddPolyline(Pipe _pipe)
        {
            //Loop through array of nodes
            //Set bolean to true if intersected
            //Check node to determine if it is part of the same branch.
            //If intersects add node, add polyline
            foreach (HydraulicLink link in Links)
            {
                var intersected = false;
                HydraulicNode newNode = null;
                HydraulicNode upstreamNode = null;
                if (_pipe.StartPoint.DistanceTo(link.DownstreamNode.Position) < fuzz)
                {
                    // A pipe is never joined to its own link.
                    if (link.Pipe.ObjID == _pipe.ObjID)
                        continue;
                    newNode = new HydraulicNode(_pipe.EndPoint);
                    upstreamNode = link.DownstreamNode;
                    intersected = true;
                }
                // If both ends touch this link's downstream node, this check runs second and wins,
                // placing the new node at the start point.
                if (_pipe.EndPoint.DistanceTo(link.DownstreamNode.Position) < fuzz)
                {
                    if (link.Pipe.ObjID == _pipe.ObjID) continue;
                    newNode = new HydraulicNode(_pipe.StartPoint);
                    upstreamNode = link.DownstreamNode;
                    intersected = true;
                }

                if (intersected)
                {
                    var exists = false;
                    // Reuses an existing node within fuzz of the far end, so pipes meeting at one
                    // point share one node; only a new point gets the next "N" number.
                    foreach (HydraulicNode node in Nodes)
                    {
                        if (node.Position.DistanceTo(newNode.Position) < fuzz)
                        {
                            exists = true;
                            newNode = node;
                            break;
                        }
                    }
                    if (!exists)
                    {
                        //Name node is 'Junction Number'.
                        newNode.ID = "N" + (Nodes.Count + 1);
                        Nodes.Add(newNode);
                    }

                    //Catch duplicated polylines in database.
                    if (upstreamNode.ID.Equals(newNode.ID))
                    {
                        Utililty.Erase(_pipe.ObjID);
                        return false;
                    }
                    var newLink = new HydraulicLink(new Pipe(_pipe.ObjID), upstreamNode, newNode, Links.Count);
                    // Hydraulic length builds up along the branch: the new node's value is the
                    // upstream node's value plus this pipe's length, for example 120 + 35 = 155.
                    newNode.HydraulicLength = upstreamNode.HydraulicLength + newLink.Pipe.Length;
                    Links.Add(newLink);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Zeroes every node's demand and clears XData on nodes tied to a drawing object.
        /// </summary>
        public void ClearDemands()
        {
            foreach (HydraulicNode node in Nodes)
            {
                node.Demand = 0;
                if (node.ObjId != ObjectId.Null) //Node is database attached, so we write demand data to drawing.
                {
                    node.ClearXData();
                }
            }
        }

        /// <summary>
        /// Clears all demands, then copies each nonzero demand onto every node within fuzz of it,
        /// also taking the drawing object and required pressure when they are present. Returns the
        /// demand of the last match, or 0 if nothing matched.
        /// </summary>
        public double SetDemandNodes(List<HydraulicNode> demands)
        {
            ClearDemands();
            IsSolved = false;

            //DX Return is no longer needed, put here as remanant.
            double demand = 0;

            foreach (HydraulicNode dx in demands)
            {
                foreach (HydraulicNode node in Nodes)
                {
                    if (node.Position.DistanceTo(dx.Position) < fuzz && dx.Demand != 0)
                    {
                        node.Demand = dx.Demand;
                        // Giving the node the drawing object's id lets WriteXData, and later
                        // WriteToDrawing, store data on that object.
                        if (dx.ObjId != ObjectId.Null)
                        {
                            node.ObjId = dx.ObjId;
                            node.WriteXData();
                        }
                        // A zero or negative required pressure keeps any value already set from a
                        // control valve.
                        if (dx.RequiredPressure > 0)
                        {
                            node.RequiredPressure = dx.RequiredPressure;
                        }
                        demand = dx.Demand;
                    }
                }
            }
            WriteToDrawing();
            return demand;
        }

        /// <summary>
        /// Writes a tab-separated text report: [DEMANDS] lists only nodes with positive demand, and
        /// [LINKS] lists every link. Any exception, including failing to open the path, returns
        /// false.
        /// </summary>
        public bool SaveReportFile(string path)
        {

            try
            {
                using (var outputFile = new StreamWriter(path))
                {
                    outputFile.WriteLine("[DEMANDS]");
                    outputFile.WriteLine(String.Format("ID{0}DEMAND{1}PRESSURE{2}REQUIRED PRESSURE", "\t", "\t", "\t"));
                    foreach (HydraulicNode node in Nodes)
                    {
                        if (node.Demand > 0)
                            outputFile.WriteLine(node.ReportString("\t"));
                    }
                    outputFile.WriteLine();

                    outputFile.WriteLine("[LINKS]");
                    outputFile.WriteLine(String.Format("ID{0}LENGTH{1}FLOW{2}VELOCITY{3}UPSTREAM PRESSURE{4}DOWNSTREAM PRESSURE{5}PRESSURE LOSS", "\t", "\t","\t","\t","\t","\t"));
                    foreach (HydraulicLink link in Links)
                        outputFile.WriteLine(link.ReportString("\t"));
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes an EPANET input file with junctions in Nodes order and pipes in Links order.
        /// EPANET numbers nodes and links by their order in the file, which RunEPANETSolver relies
        /// on when it reads result i+1 into Nodes[i] and Links[i]. On failure the user is alerted
        /// and false is returned.
        /// </summary>
        private bool SaveInputFile(string path, string title = "")
        {
            try
            {
                using (var outputFile = new StreamWriter(path))
                {
                    outputFile.WriteLine("[TITLE]");
                    outputFile.WriteLine(title);
                    outputFile.WriteLine();

                    outputFile.WriteLine("[JUNCTIONS]");
                    outputFile.WriteLine(";ID\tElev\tDemand\tPattern");
                    foreach (HydraulicNode node in Nodes)
                    {
                        outputFile.WriteLine(node.EPANetJunctionString("\t"));
                    }
                    outputFile.WriteLine();

                    outputFile.WriteLine("[RESERVOIRS]");
                    outputFile.WriteLine(";ID\tHead\tPattern");
                    foreach (HydraulicReservoir res in Reservoirs)
                        outputFile.WriteLine(res.EPANetInputLine("\t"));
                    outputFile.WriteLine();

                    outputFile.WriteLine("[Pipes]");
                    outputFile.WriteLine(";ID\tNode1\tNode2\tLength\tDiameter\tRoughness\tMinorLoss\tStatus;");
                    foreach (HydraulicLink hlink in Links)
                        outputFile.WriteLine(hlink.EPANetPipeString("\t"));
                    outputFile.WriteLine();

                    outputFile.WriteLine("[PUMPS]");
                    outputFile.WriteLine(";ID\tHead\tPattern");
                    foreach (HydraulicPump pump in Pumps)
                        outputFile.WriteLine(pump.EPANetInputLine("\t"));
                }
                return true;
            }
            catch (Exception ex)
            {
                Active.AlertUser("EPANet Error","Error writing EPANet Input File:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Validates the model, writes the input file, solves hydraulics and copies results into
        /// nodes and links; IsSolved becomes true only if every step succeeds.
        /// </summary>
        public void RunEPANETSolver()
        {
            IsSolved = false;
            if (!IsValid())
            {
                Active.WriteMessage("Invalid Mainline Model");
                return;
            }

            var temp = Path.GetTempPath();
            // Files are written to the drawing's own folder under fixed names, so each run
            // overwrites the previous run's files.
            var tempFolder = Path.GetDirectoryName(Active.Database.Filename);
            var inputPath = tempFolder + @"\ZALBENEX.inp";
            var logPath = tempFolder + @"\ZALBENEX.log";
            var reportPath = tempFolder + @"\ZALBENEX.rpt";
            if (!SaveInputFile(inputPath, "Test Title"))
                return;
            try
            {
                // Each EPANET call goes through Check; an EpanetException from any of them skips
                // the remaining reads and leaves IsSolved false.
                EpanetException.Check(UnsafeNativeMethods.ENopen(inputPath, logPath, ""));
                EpanetException.Check(UnsafeNativeMethods.ENsolveH());
                int nodecount;
                EpanetException.Check(UnsafeNativeMethods.ENgetcount(CountType.Node, out nodecount));
                int linkcount;
                EpanetException.Check(UnsafeNativeMethods.ENgetcount(CountType.Link, out linkcount));


                for (int i = 0; i < Nodes.Count; i++)
                {
                    var dx = Nodes[i];
                    float pressurex;
                    // Index i+1 matches Nodes[i] because junctions were written first and in list
                    // order; head is divided by 2.31, the same conversion used for POC head.
                    EpanetException.Check(UnsafeNativeMethods.ENgetnodevalue(i + 1, NodeValue.Head, out pressurex));
                    float demand;
                    EpanetException.Check(UnsafeNativeMethods.ENgetnodevalue(i + 1, NodeValue.Demand, out demand));
                    dx.Pressure = pressurex / 2.31;
                    dx.Demand = demand;
                }
                for (int i = 0; i < Links.Count; i++)
                {
                    var dx = Links[i];
                    float speed;
                    EpanetException.Check(UnsafeNativeMethods.ENgetlinkvalue(i + 1, LinkValue.Velocity, out speed));
                    float flow;
                    EpanetException.Check(UnsafeNativeMethods.ENgetlinkvalue(i + 1, LinkValue.Flow, out flow));
                    float headloss;
                    EpanetException.Check(UnsafeNativeMethods.ENgetlinkvalue(i + 1, LinkValue.HeadLoss, out headloss));
                    dx.Velocity = speed;
                    dx.Flow = flow;
                    // Pressure loss is computed only after Velocity and Flow have been set from
                    // the solver.
                    dx.CalculatePressureLoss();
                }
                IsSolved = true;
            }
            catch (EpanetException epex)
            {
                Active.WriteMessage("EPANET ERROR: " + epex.Message);
            }
            finally
            {
                // Closing in finally releases the EPANET project whether or not solving worked.
                EpanetException.Check(UnsafeNativeMethods.ENclose());
            }
            // Scans the log file that ENopen wrote for this run.
            CheckEPANETErrors(logPath);
        }

        /// <summary>
        /// Collects every line containing "Error" from the given text file and prints them
        /// together; nothing is printed if there are none.
        /// </summary>
        private void CheckEPANETErrors(string reportPath)
        {
            var reportFile = new StreamReader(reportPath);
            var lineCount = 0;
            string line;
            var errors = "";
            while ((line = reportFile.ReadLine()) != null)
            {
                if (line.Contains("Error"))
                {
                    errors += line;
                    errors += "\n";
                }
                lineCount++;
            }
            reportFile.Close();
            if (errors.Length > 1)
                Active.WriteMessage(String.Format("EPANet Errors:{0}", errors));
        }

        /// <summary>
        /// Alternates solving and upsizing pipes until no link exceeds maxVelocity or some pipe
        /// cannot be made larger.
        /// </summary>
        public void SizeForVelocity(double maxVelocity)
        {
            RunEPANETSolver();
            // Appending a single 0 keeps Max from throwing when Links is empty and means the
            // result is never below 0.
            var maxV = Links.Select(link => link.Velocity).Concat(new double[1]).Max();

            var failed = false;
            while (maxV > maxVelocity && !failed)
            {
                foreach (var link in Links)
                {
                    if (link.Velocity > maxVelocity)
                    {
                        bool passed = false;
                        // Keeps upsizing this link until its velocity falls below the limit; if
                        // UpsizePipe returns false, the pipe cannot grow and the whole sizing is
                        // marked failed, which also ends the outer loop.
                        while (link.Velocity >= maxVelocity && !passed)
                        {
                            if (PipeFactory.UpsizePipe(link.Pipe))
                            {
                                link.CalculateHazenLoss();
                            }
                            else
                            {
                                passed = true;
                                failed = true;
                            }
                        }

                    }
                }
                // Re-solves with the new sizes, because changing one pipe changes flows in others.
                RunEPANETSolver();
                maxV = Links.Select(link => link.Velocity).Concat(new double[1]).Max();
            }
            // On success, writes results and updates every pipe's size data, label, color and
            // arrow inside one locked transaction.
            if (!failed && IsSolved)
            {
                WriteToDrawing();
                using (var trans = Active.Document.TransactionManager.StartLockedTransaction())
                {
                    foreach (var hLink in Links)
                    {
                        hLink.Pipe.WritePipeSizeData();
                        hLink.Pipe.UpdateLabel();
                        hLink.ColorByVelocity();
                        hLink.ShowFlowArrow("", trans, 256, ArrowSize);
                    }
                    trans.Commit();
                }
                IsSolved = true;
                return;
            }
            // Reached when a pipe could not be upsized or the last solve did not succeed.
            IsSolved = false;
            Active.AlertUser("Mainline Velocity Error", "Problem sizing mainline for velocity!");
        }

        #region ONSCREEN REPRESENTATION OF VALUES

        /// <summary>
        /// Does nothing until a solve has succeeded; then it stores each demand node's computed
        /// pressure as XData on its drawing object, and each link writes its own results.
        /// </summary>
        public void WriteToDrawing()
        {
            if (!IsSolved)
                return;

            foreach (HydraulicNode node in Nodes)
            {
                if (node.Demand > 0 && node.ObjId != ObjectId.Null)
                {
                    node.ShowNodeLabel(5, 0.15);
                    //Write EpaNext Pressure Output to Pipe.
                    var rb = new ResultBuffer(new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.EPANET_PRESSURE),
                                              new TypedValue(XData.CODE_REAL, node.Pressure));
                    XData.WriteXData(node.ObjId, rb);
                }
            }
            foreach (HydraulicLink link in Links)
            {
                link.WriteHydraulicData();
            }
        }

        /// <summary>
        /// Erases each object that GetAllObjectIDs returns for the node label block name.
        /// </summary>
        public void EraseAllNodeLabels()
        {
            var dmandLabels = Active.GetAllObjectIDs(ZALBENEX_AppName.NODE_LABEL_BLOCK, true);
            foreach (ObjectId label in dmandLabels)
                Utililty.Erase(label);
        }

        public void EraseAllLinkLabels()
        {
            var dmandLabels = Active.GetAllObjectIDs(ZALBENEX_AppName.LINK_LABEL_BLOCK, true);
            foreach (ObjectId label in dmandLabels)
                Utililty.Erase(label);
        }

        /// <summary>
        /// Removes the arrow sub-entity from each link's pipe object.
        /// </summary>
        public void EraseAllLinkArrows()
        {
            foreach (HydraulicLink link in Links)
                Utililty.EraseSubEntity(link.Pipe.ObjID, ZALBENEX_AppName.ARROW_HANDLE);
        }

        public void ShowLinkLabels()
        {
            using (LockedTransaction trans = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (HydraulicLink hlink in Links)
                {
                    // The color ColorByVelocity returns is used as the label color.
                    hlink.ShowLinkLabel("", trans, hlink.ColorByVelocity(), LinkLabelSize);
                }
                trans.Commit();
            }
        }

        public void ShowLinkArrows()
        {
            using (LockedTransaction trans = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (HydraulicLink hlink in Links)
                {
                    // Arrows also take their color from ColorByVelocity.
                    hlink.ShowFlowArrow("", trans, hlink.ColorByVelocity(), ArrowSize);
                }
                trans.Commit();
            }
        }

        public void ShowDemandLabels()
        {
            foreach (HydraulicNode node in Nodes)
            {
                if (node.Demand > 0 && node.ObjId != ObjectId.Null)
                {
                    node.ShowNodeLabel(5, DemandLabelSize);
                }
            }
        }

        #endregion

        /// <summary>
        /// Merges chains of links into single links wherever a node has exactly one downstream link
        /// and no main valve or control valve sits on it. The old pipe entities of merged links are
        /// erased at the end.
        /// </summary>
        public void HealLinks()
        {
            var pipesToErase = new ObjectIdCollection();
            var validList = new Point3dCollection();

            foreach (Valve mv in MainValves)
            {
                validList.Add(mv.Position);
            }

            foreach (ControlValve rcv in RCVs)
            {
                validList.Add(rcv.Position);
            }

            bool somethingHealed;
            int round = 0;
            do
            {
                somethingHealed = false;
                var healed = new List<HydraulicLink>();
                var newLinks = new List<HydraulicLink>();
                Active.WriteMessage(String.Format("Checking for links to heal, {0} links in current network.", Links.Count));
                // Links that end at a valve are kept as they are and never merged across.
                foreach (HydraulicLink hLink in Links)
                {
                    // Valve positions are matched within the snap tolerance, so a valve blocks
                    // merging where it sits on the node.
                    if (validList.Cast<Point3d>().Any(pt => pt.DistanceTo(hLink.DownstreamNode.Position) < fuzz))
                    {
                        newLinks.Add(hLink);
                        continue;
                    }
                    // A link already absorbed into an earlier link this round is skipped.
                    if (healed.Contains(hLink))
                        continue;
                    var downstreamLinks = hLink.DownstreamLinks(Links);
                    if (downstreamLinks.Count == 1)
                    {
                        var hLink2 = downstreamLinks[0];
                        var xtra = Utililty.ReadDbObject(hLink.Pipe.ObjID).XData;
                        var id1 = hLink.Pipe.ObjID;
                        var id2 = hLink2.Pipe.ObjID;
                        var midNode = hLink.DownstreamNode;
                        // On a successful merge, hLink now spans both pipes; the middle node is
                        // dropped and both old pipe entities are queued for erasure.
                        if(hLink.MergeWith(hLink2))
                        {
                            Nodes.Remove(midNode);
                            pipesToErase.Add(id1);
                            pipesToErase.Add(id2);
                            healed.Add(hLink2);
                            newLinks.Add(hLink);
                            hLink.Pipe.WritePipeSizeData();
                            somethingHealed = true;
                        }
                    }
                    else
                    {
                        newLinks.Add(hLink);
                    }
                }

                // hLink2 may already be in newLinks if it came before hLink in the list, so
                // absorbed links are removed here.
                foreach (var hlink in healed)
                    newLinks.Remove(hlink);

                Links = newLinks;
                round++;
                Active.WriteMessage(String.Format("Finished {0} rounds of healing, {1} removed. {2} links in current network.",round, healed.Count,Links.Count));
            } while (somethingHealed && round < 10000);

            foreach (ObjectId id in pipesToErase)
                Utililty.Erase(id);
        }
    }
}
