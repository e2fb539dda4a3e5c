/*
 * Builds a hydraulic model of a mainline from drawn pipes, points of connection and valves, solves
 * it with the EPANET library and writes the results back to the drawing. The constructor walks
 * outward from each point of connection, turning pipes whose ends meet within the snap tolerance
 * into links and nodes, then names nodes at control valves and applies demands. RunEPANETSolver
 * writes an input file from Nodes, Reservoirs and Links in list order and reads results back in
 * that same order, so the lists must not be reordered between writing and reading. SizeForVelocity
 * alternates solving and upsizing, and HealLinks merges chains of single links so fewer pipes
 * remain.
 */
using ZALBENEX.AutoCAD_Extensions;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.EPANet;
using ZALBENEX.Factories;
using ZALBENEX.Irrigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace ZALBENEX.Hydraulic
{
    public class MainlineNetwork
    {
        /// <summary>
        /// Links in the order they were added; position i matches EPANET link index i+1 when
        /// results are read back.
        /// </summary>
        public List<HydraulicLink> Links { get; set; }
        /// <summary>
        /// Junction nodes only; the point-of-connection nodes built in the constructor are never
        /// added here, so points of connection reach the input file only through Reservoirs.
        /// </summary>
        public List<HydraulicNode> Nodes { get; set; }
        public List<HydraulicReservoir> Reservoirs { get; set; }
        public List<HydraulicPump> Pumps { get; set; }

        public List<ControlValve> RCVs;
        public List<Valve> MainValves;
        
        
        /// <summary>
        /// Set true only after a full EPANET solve succeeds; IsValid failure, SetDemandNodes and a
        /// failed sizing run clear it, and WriteToDrawing does nothing while it is false.
        /// </summary>
        public bool IsSolved;

        /// <summary>
        /// Snap tolerance for every point match in this class, scaled with the drawing; a drawing
        /// scale of 48 gives 48 × 0.075 = 3.6 drawing units.
        /// </summary>
        double fuzz = Active.DrawingScale * 0.075;
        public double LinkLabelSize = 0.2;
        public double ArrowSize = 0.2;
        public double DemandLabelSize = 5;
        
        public MainlineNetwork(List<HydraulicReservoir> pocs, List<Pipe> unAttachedPipes, List<Valve> mainValves, List<ControlValve> rcvs, List<HydraulicNode> demandNodes)
        {
            IsSolved = false;
            Links = new List<HydraulicLink>();
            Nodes = new List<HydraulicNode>();
            Reservoirs = pocs;
            Pumps = new List<HydraulicPump>();
            RCVs = rcvs;
            MainValves = mainValves;


            var usedPipes = new List<Pipe>();
            var workingPipes = new List<Pipe>();

            // Iterates a copy so zero-length pipes can be removed from unAttachedPipes inside the
            // loop; such pipes are also erased from the drawing and never become links.
            foreach (var pipe in unAttachedPipes.ToList())
            {
                if (pipe.Length < 0.0001)
                {
                    unAttachedPipes.Remove(pipe);
                    Utililty.Erase(pipe.ObjID);
                }
                else workingPipes.Add(pipe);
            }

            int count = 1;
            
            foreach (HydraulicReservoir p in Reservoirs)
            {

                // Points of connection with no drawing object, or marked inactive, contribute no
                // links.
                if (p.ObjID == ObjectId.Null || p.IsActive == false)
                {
                    continue;
                }
                int attachers = 0;
                Pipe pipe = null;
                
                // Counts pipes with either end within tolerance of the point of connection; pipe
                // holds the last one found.
                foreach(Pipe line in unAttachedPipes)
                {
                    if(line.StartPoint.DistanceTo(p.Position) <fuzz || line.EndPoint.DistanceTo(p.Position) <fuzz)
                    {
                        attachers += 1;
                        pipe = line;
                        
                    }
                }
                // A point of connection touched by two or more pipes is reported and skipped, so
                // none of its pipes are traced from it.
                if(attachers >1)
                {
                    Active.WriteMessage("Too many connectionions to POC!");
                    foreach (Pipe pi in usedPipes)
                    {
                        Utililty.SetColor(pi.ObjID, 10);
                    }
                    continue;
                }
                if (attachers >= 1)
                {
                    Point3d endpoint;
                    // The pipe end nearest the point of connection is taken as upstream, so the
                    // far end becomes the first junction.
                    if(pipe.StartPoint.DistanceTo(p.Position)<fuzz)
                    {
                        endpoint = pipe.EndPoint;
                        
                    }
                    else
                    {
                        endpoint = pipe.StartPoint;
                    }
                    HydraulicNode pocNode = new HydraulicNode(p.Position);
                    pocNode.ObjId = p.ObjID;
                    // Starting pressure is the reservoir head divided by 2.31; a head of 115.5
                    // gives 50.
                    pocNode.Pressure = p.Head / 2.31;
                    pocNode.ID = p.Id;
                    
                    HydraulicNode endOfLine = new HydraulicNode(endpoint);
                    // Node IDs are "N" plus one more than the current node count, so the first
                    // junction is N1.
                    endOfLine.ID = "N" + (Nodes.Count + 1).ToString();

                    
                    var line1 = new HydraulicLink(new Pipe(pipe.ObjID), pocNode, endOfLine, Links.Count);
                    Links.Add(line1);
                    Nodes.Add(endOfLine);
                    // workingPipes carries over to later points of connection, so a pipe claimed
                    // here cannot be traced again from another one.
                    workingPipes.Remove(pipe);
                    bool keepGoing = true;
                    // Repeats full passes over the remaining pipes until a pass attaches nothing;
                    // a pipe whose neighbour is attached later in a pass is picked up on the next
                    // pass, so pipes may be drawn in any order.
                    while (keepGoing)
                    {
                        List<Pipe> newUnused = new List<Pipe>();
                        keepGoing = false;
                        foreach (Pipe p1 in workingPipes)
                        {
                            if (AddPolyline(p1))
                            {
                                keepGoing = true;
                                unAttachedPipes.Remove(p1);
                            }
                            else
                                newUnused.Add(p1);
                        }
                        workingPipes = newUnused;
                    }
                    
                    count += 1;

                }


            }
            

            // This list is shared by all valves, so the duplicate-name check sees every name
            // already given.
            List<string> named = new List<string>();
            foreach (ControlValve cv in RCVs)
            {
                // Node name is the controller ID followed by the station number; names of one
                // character or fewer are skipped.
                string cvName = cv.ControllerID + cv.StationNumber;
               
                if (cvName.Length > 1)
                {
                    foreach (var node in Nodes)
                    {
                        // Every node within tolerance of the valve takes the name, each first made
                        // unique against named.
                        if (node.Position.DistanceTo(cv.Position) < fuzz)
                        {
                            // Clashing names are altered until unused; with "A12" taken the next
                            // try is "A12a", and if that is taken too, "A12b".
                            while (named.Contains(cvName))
                            {
                                cvName = IterateStationID(cvName);
                            }
                            node.ID = cvName;
                            node.RequiredPressure = cv.RequiredPressure;
                            named.Add(cvName);
                        }
                    }
                }
            }
            // Demands are applied after naming, so a positive required pressure on a demand node
            // overrides the one taken from a control valve.
            SetDemandNodes(demandNodes);

        }

        /// <summary>
        /// An ID ending in digits gets "a" appended; otherwise its last character is advanced by
        /// one, so "A12a" becomes "A12b".
        /// </summary>
        string IterateStationID(string id)
        {
            if (int.TryParse(Regex.Match(id, @"\d+$").Value, out int i))
            {
                id += "a";
            }
            else
            {
                var a = id.ToCharArray();
                a[a.Length - 1]++;
                id = new string(a);
            }

            return id;
        }


        /// <summary>
        /// A model needs at least one node, link and reservoir and a positive total demand; failing
        /// resets IsSolved so stale results are not written.
        /// </summary>
        public bool IsValid()
        {
            double sumDemands = Nodes.Sum(node => node.Demand);

            if(Nodes.Count > 0 && Links.Count > 0 && Reservoirs.Count > 0 && sumDemands > 0)
            {
                return true;

            }
            else
            {
                IsSolved = false;
                return false;
            }
        }


        /// <summary>
        /// Attaches a pipe to the first link whose downstream node lies within tolerance of either
        /// pipe end; only downstream nodes are checked, so the network grows away from the point of
        /// connection. Returns true when a link is added, false when nothing matches or the pipe
        /// loops back onto its start node.
        /// </summary>
        bool AddPolyline(Pipe _pipe)
        {
            foreach (HydraulicLink p in Links)
            {
                bool found = false;
                HydraulicNode newNode = null;
                HydraulicNode oldDownstream= null;

                
                if (_pipe.StartPoint.DistanceTo(p.DownstreamNode.Position) < fuzz && p.Pipe.ObjID != _pipe.ObjID)
                {
                    newNode = new HydraulicNode(_pipe.EndPoint);
                    oldDownstream = p.DownstreamNode;
                    found = true;
                }
                // When both ends touch the same downstream node this second test wins and the
                // pipe's start point becomes the new node.
                if (_pipe.EndPoint.DistanceTo(p.DownstreamNode.Position) < fuzz && p.Pipe.ObjID != _pipe.ObjID)
                {
                    newNode = new HydraulicNode(_pipe.StartPoint);
                    oldDownstream = p.DownstreamNode;
                    found = true;
                }

                if (found)
                {
                    bool foundNode = false;
                    // Reuses an existing node at the far end so pipes meeting at one point share a
                    // node instead of creating duplicates.
                    foreach (HydraulicNode node in Nodes)
                    { if (node.Position.DistanceTo(newNode.Position) < fuzz)
                        {
                            foundNode = true;
                            newNode = node;
                            break;
                        }

                    }
                    if (foundNode == false)
                    {
                        newNode.ID = "N" + (Nodes.Count + 1).ToString();
                        Nodes.Add(newNode);
                    }

                    // A pipe whose far end snaps back onto the node it starts from is erased from
                    // the drawing and rejected.
                    if (oldDownstream.ID.Equals(newNode.ID))
                    {
                        Utililty.Erase(_pipe.ObjID);
                        return false;
                    }
                    
                    // The link ID is the link count before adding, so IDs run 0, 1, 2 in order of
                    // discovery.
                    HydraulicLink upperLink = new HydraulicLink(new Pipe(_pipe.ObjID), oldDownstream, newNode, Links.Count);
                    // Hydraulic length accumulates away from the point of connection; a node at
                    // 100 plus a pipe 25 long gives 125.
                    newNode.HydraulicLength = oldDownstream.HydraulicLength + upperLink.Pipe.Length;
                    Links.Add(upperLink);
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Zeroes every node's demand and clears extended data on nodes tied to a drawing object.
        /// </summary>
        public void ClearDemands()
        {
            foreach(HydraulicNode node in Nodes)
            {
                node.Demand = 0;
                if(node.ObjId != ObjectId.Null)
                {
                    node.ClearXData();
                }
            }
        }

        /// <summary>
        /// Replaces all demands: existing ones are cleared first, then each nonzero demand is
        /// copied to every node within tolerance of its position. IsSolved is reset because earlier
        /// results no longer match the demands.
        /// </summary>
        public double SetDemandNodes(List<HydraulicNode> demands)
        {
            ClearDemands();
            IsSolved = false;
            double totalDemand = 0.0;

            foreach(HydraulicNode newDemand in demands)
            {
                foreach (HydraulicNode node in Nodes)
                {
                    if (node.Position.DistanceTo(newDemand.Position) < fuzz && newDemand.Demand != 0.0)
                    {
                        node.Demand = newDemand.Demand;
                        // The node adopts the demand's drawing object and rewrites its extended
                        // data, which lets WriteToDrawing and ShowDemandLabels label it.
                        if(newDemand.ObjId != ObjectId.Null)
                        {
                            node.ObjId = newDemand.ObjId;
                            node.WriteXData();

                        }
                        // Required pressure is copied only when positive, so a zero keeps any
                        // value already set from a control valve.
                        if (newDemand.RequiredPressure > 0)
                        {
                            node.RequiredPressure = newDemand.RequiredPressure;
                        }
                        totalDemand = newDemand.Demand;
                    }
                }


            }

            WriteToDrawing();
            return totalDemand;
            
        }

        /// <summary>
        /// Writes a tab-separated report of nodes with positive demand and of every link; returns
        /// false on any exception without reporting the error.
        /// </summary>
        public bool SaveReportFile(string path)
        {
            try
            {
                using (var outputFile = new System.IO.StreamWriter(path))
                {
                    outputFile.WriteLine("[DEMANDS]");
                    outputFile.WriteLine(string.Format(@"ID{0}DEMAND{1}PRESSURE{2}REQUIRED PRESSURE", "\t", "\t", "\t"));
                    foreach (HydraulicNode node in Nodes)
                    {
                        if(node.Demand>0)
                        outputFile.WriteLine(node.ReportString("\t"));
                    }
                    outputFile.WriteLine();
                    outputFile.WriteLine("[LINKS]");
                    outputFile.WriteLine(string.Format(@"ID{0}LENGTH{1}FLOW{2}VELOCITY{3}UPSTREAM PRESSURE{4}DOWNSTREAM PRESSURE{5}PRESSURE LOSS", "\t","\t","\t","\t","\t","\t"));
                    foreach (HydraulicLink link in Links)
                    {
                        outputFile.WriteLine(link.ReportString("\t"));
                    }

                }
                return true;
            }
            catch(Exception)
            {
                return false;
            }

            

        }


        /// <summary>
        /// Writes an EPANET input file with junction, reservoir, pipe and pump sections, each
        /// record formatted by the element itself; a failure alerts the user and returns false.
        /// </summary>
        bool SaveInputFile(string path, string title = "")
        {
            try

            {
                using (var outputFile = new System.IO.StreamWriter(path))
                {
                    outputFile.WriteLine("[TITLE]");
                    outputFile.WriteLine(title);
                    outputFile.WriteLine();
                    outputFile.WriteLine("[JUNCTIONS]");
                    outputFile.WriteLine(";ID\tElev\tDemand\tPattern");
                    // Junctions are written in Nodes order, which RunEPANETSolver relies on when
                    // reading results by index.
                    foreach (HydraulicNode node in Nodes)
                    {
                        outputFile.WriteLine(node.EPANetJunctionString("\t"));
                    }
                    outputFile.WriteLine();
                    outputFile.WriteLine("[RESERVOIRS]");
                    outputFile.WriteLine(";ID\tHead\tPattern");
                    foreach (var res in Reservoirs)
                    {
                        outputFile.WriteLine(res.EPANetInputLine("\t"));
                    }
                    outputFile.WriteLine();
                    outputFile.WriteLine("[Pipes]");
                    outputFile.WriteLine(";ID\tNode1\tNode2\tLength\tDiameter\tRoughness\tMinorLoss\tStatus;");
                    foreach(var link in Links)
                    {
                        outputFile.WriteLine(link.EPANetPipeString("\t"));
                    }
                    outputFile.WriteLine();
                    outputFile.WriteLine("[PUMPS]");
                    outputFile.WriteLine(";ID\tHead\tPattern");
                    foreach (var pump in Pumps)
                    {
                        outputFile.WriteLine(pump.EPANetInputLine("\t"));
                    }
                }
                return true;
            }
            catch(Exception ex)
            {
                Active.AlertUser("EPANet Error", "Error writing EPANet Input File:" + ex.Message);
                return false;
            }
                
            
            
        }


        /// <summary>
        /// Validates the model, writes the input file beside the drawing, solves hydraulics and
        /// copies head, demand, velocity and flow back into Nodes and Links.
        /// </summary>
        public void RunEPANETSolver()
        {
            IsSolved = false;
            if (!IsValid())
            {
                Active.WriteMessage("Invalid Mainline Model");
                return;
            }
            string tempFolder = System.IO.Path.GetTempPath();
            string drawingFolder = System.IO.Path.GetDirectoryName(Active.Database.Filename);
            // File names are fixed and placed in the drawing's folder, so each run overwrites the
            // previous input and log.
            string inputFile = drawingFolder + "\\" + "ZALBENEX" + ".inp";
            string logFile = drawingFolder + "\\" + "ZALBENEX" + ".log";
            string reportPath = drawingFolder + "\\" + "ZALBENEX" + ".rpt";

            if (!SaveInputFile(inputFile, "Test Title"))
                return;

            try
            {
                EpanetException.Check(UnsafeNativeMethods.ENopen(inputFile, logFile, string.Empty));
                EpanetException.Check(UnsafeNativeMethods.ENsolveH());
                int nodeCount;
                EpanetException.Check(UnsafeNativeMethods.ENgetcount(CountType.Node, out nodeCount));
                int linkCount;
                EpanetException.Check(UnsafeNativeMethods.ENgetcount(CountType.Link, out linkCount));
                // EPANET numbers junctions first, from 1 in input order, so node i+1 is Nodes[i];
                // pipes map to Links the same way.
                for (int i = 0; i < Nodes.Count; i++)
                {
                    HydraulicNode node = Nodes[i];
                    float head;
                    EpanetException.Check(UnsafeNativeMethods.ENgetnodevalue(i + 1, NodeValue.Head, out head));
                    float dem;
                    EpanetException.Check(UnsafeNativeMethods.ENgetnodevalue(i + 1, NodeValue.Demand, out dem));
                    // The solver's demand replaces the entered demand, and head is converted with
                    // the same 2.31 divisor used for points of connection.
                    node.Pressure = head / 2.31;
                    node.Demand = dem;


                }
                for (int i = 0; i < Links.Count; i++)
                {
                    HydraulicLink link = Links[i];
                    float vel;
                    EpanetException.Check(UnsafeNativeMethods.ENgetlinkvalue(i + 1, LinkValue.Velocity, out vel));
                    float flow;
                    EpanetException.Check(UnsafeNativeMethods.ENgetlinkvalue(i + 1, LinkValue.Flow, out flow));
                    float loss;
                    EpanetException.Check(UnsafeNativeMethods.ENgetlinkvalue(i + 1, LinkValue.HeadLoss, out loss));
                    link.Velocity = vel;
                    link.Flow = flow;
                    
                    // Pressure loss is derived by the link from its stored values; the solver's
                    // head loss is not stored.
                    link.CalculatePressureLoss();
                }
                // Reached only when every read succeeded; any EPANET error leaves IsSolved false.
                IsSolved = true;
            }
            catch (EpanetException ex)
            {
                Active.WriteMessage("EPANET ERROR: " + ex.Message);
            }
            finally
            {
                // Closing in finally releases the EPANET project even after a failed solve.
                EpanetException.Check(UnsafeNativeMethods.ENclose());
            }
            // The log is scanned even when solving failed, so EPANET's own messages reach the
            // user.
            CheckEPANETErrors(logFile);
        }

        /// <summary>
        /// Collects every log line containing "Error" (case-sensitive) and prints them together in
        /// one message.
        /// </summary>
        private void CheckEPANETErrors(string reportPath)
        {
            System.IO.StreamReader file = new System.IO.StreamReader(reportPath);
            int counter = 0;
            string line;
            string outputstring = "";
            while ((line = file.ReadLine()) != null)
            {
                if (line.Contains("Error"))
                {
                    outputstring += line;
                    outputstring += "\n";

                }
                counter++;
            }

            file.Close();
            if (outputstring.Length > 1)
            {
                Active.WriteMessage(String.Format(@"EPANet Errors:{0}", outputstring));
            }
        }

        /// <summary>
        /// Solves, upsizes each link faster than maxVelocity, then solves again, repeating until no
        /// link exceeds the limit. A failed upsize or failed solve ends the loop and alerts the
        /// user instead of drawing results.
        /// </summary>
        public void SizeForVelocity(double maxVelocity)
        {
            RunEPANETSolver();

            // Appending a zero keeps Max from throwing on an empty list; with no links maxVel is 0
            // and the loop is skipped.
            double maxVel = Links.Select(link => link.Velocity).Concat(new double[1]).Max();
            bool QuittingTime = !IsSolved;
            while (maxVel > maxVelocity && !QuittingTime)
            {
                
                    
                
                foreach (HydraulicLink link in Links)
                {
                    if (link.Velocity > maxVelocity)
                    {

                        bool piperesize = false;
                        // Steps one link up through pipe sizes, recomputing its loss after each
                        // step, until it is below the limit or no larger size exists.
                        while (link.Velocity >= maxVelocity &&!piperesize)
                        {

                            var result = PipeFactory.UpsizePipe(link.Pipe);
                            if (result == true)
                            {
                                link.CalculateHazenLoss();
                                
                            }
                            else
                            {
                                piperesize = true;
                                QuittingTime = true;
                            }
                        }
                    }
                }
                RunEPANETSolver();
                // A failed solve ends sizing just as a failed upsize does.
                QuittingTime = QuittingTime || !IsSolved;
                maxVel = Links.Select(link => link.Velocity).Concat(new double[1]).Max();
            }

            if (!QuittingTime)
            {
                WriteToDrawing();

                // Pipe data, labels, colours and arrows for all links are written in one locked
                // transaction and committed together.
                using (var myLock = Active.Document.TransactionManager.StartLockedTransaction())
                {
                    foreach (HydraulicLink link in Links)
                    {
                        link.Pipe.WritePipeSizeData();
                        link.Pipe.UpdateLabel(); 
                        link.ColorByVelocity();
                        link.ShowFlowArrow("", myLock, 256, ArrowSize);


                    }
                    myLock.Commit();
                } 
                IsSolved = true;
                
            }
            else
            {
                IsSolved = false;
                Active.AlertUser("Mainline Velocity Error", "Problem sizing mainline for velocity!");
            }
        }

        /// <summary>
        /// Does nothing until solved; then labels demand nodes tied to drawing objects, stores
        /// their pressure as extended data, and has each link write its own results.
        /// </summary>
        public void WriteToDrawing()
        {
            if (IsSolved == false)
                return;
           
                foreach(HydraulicNode node in Nodes)
                {
                    if (node.Demand > 0 && node.ObjId != ObjectId.Null)
                    {

                        node.ShowNodeLabel(5, 0.15);
                        var pressureData = new ResultBuffer(new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.EPANET_PRESSURE), new TypedValue(XData.CODE_REAL, node.Pressure));
                        XData.WriteXData(node.ObjId, (TypedValueList)pressureData);
                    }
                }

            

                foreach(HydraulicLink link in Links)
                {
                link.WriteHydraulicData();
                }

            
        }

        /// <summary>
        /// Erases every node label block in the drawing, not only those of this network.
        /// </summary>
        public void EraseAllNodeLabels()
        {
            var objs = Active.GetAllObjectIDs(ZALBENEX_AppName.NODE_LABEL_BLOCK, true);
            foreach(ObjectId id in objs)
            {
                Utililty.Erase(id);
            }
        }

        public void EraseAllLinkLabels()
        {
            var objs = Active.GetAllObjectIDs(ZALBENEX_AppName.LINK_LABEL_BLOCK, true);
            foreach (ObjectId id in objs)
            {
                Utililty.Erase(id);
            }
        }

        /// <summary>
        /// Removes only the arrows attached to pipes of links in this network.
        /// </summary>
        public void EraseAllLinkArrows()
        {
            foreach (HydraulicLink link in Links)
            {
                Utililty.EraseSubEntity(link.Pipe.ObjID, ZALBENEX_AppName.ARROW_HANDLE);
            }
        }

    /// <summary>
    /// Labels are coloured by each link's velocity and created in one locked transaction.
    /// </summary>
    public void ShowLinkLabels()
        {
            using (var myLock = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (HydraulicLink link in Links)
                {

                    link.ShowLinkLabel("", myLock, link.ColorByVelocity(), LinkLabelSize);
                }
                myLock.Commit();
            }
        }

        public void ShowLinkArrows()
        {
            using (var myLock = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (HydraulicLink link in Links)
                {
                    link.ShowFlowArrow("", myLock, link.ColorByVelocity(), ArrowSize);
                }
                myLock.Commit();
            }
        }

        /// <summary>
        /// Uses DemandLabelSize, whereas WriteToDrawing labels the same nodes at 0.15.
        /// </summary>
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


        /// <summary>
        /// Merges each link with its only downstream link, in rounds until a round merges nothing,
        /// then erases the pipes merged away from the drawing. Links ending at a main valve or
        /// control valve are kept, so valves stay as nodes.
        /// </summary>
        public void HealLinks()
        {
            var deletes = new ObjectIdCollection();
            var connectionNodesPoints = new Point3dCollection();
            foreach(Valve v in MainValves)
            {
                connectionNodesPoints.Add(v.Position);
            }
            foreach(Valve v in RCVs)
            {
                connectionNodesPoints.Add(v.Position);
            }

            bool linksStillHealable; //controls if we need another loop to recheck for merges
            int loopCount = 0;
            do
            {
                linksStillHealable = false;
                var linksToDelete = new List<HydraulicLink>(); //marked for bulk deletetion
                var healedLinks = new List<HydraulicLink>(); //collects the final list of links for the network.
                Active.WriteMessage(String.Format("Checking for links to heal, {0} links in current network.", Links.Count));

                foreach (HydraulicLink link in Links)
                {
                    // Links ending at a main valve or control valve are never merged, so valve
                    // positions stay as nodes; matching uses the snap tolerance.
                    if(connectionNodesPoints.Cast<Point3d>().Any(pt => pt.DistanceTo(link.DownstreamNode.Position) < fuzz))
                    {
                        healedLinks.Add(link);
                        continue;
                    }
                    // A link absorbed earlier in this pass is skipped so it is not merged twice.
                    if (!linksToDelete.Contains(link))
                    {
                        var downstreamLinks = link.DownstreamLinks(Links);
                        if (downstreamLinks.Count == 1)
                        {
                            HydraulicLink downstreamLink = downstreamLinks[0];
                            ObjectId linkToDel1 = link.Pipe.ObjID;
                            ObjectId linkToDel2 = downstreamLink.Pipe.ObjID;
                            var upPipe = Utililty.ReadDbObject(link.Pipe.ObjID).XData;
                            // Both original pipe objects are queued for erasure only when the
                            // merge succeeds.
                            if (link.MergeWith(downstreamLink))
                            {
                                deletes.Add(linkToDel1); deletes.Add(linkToDel2);
                                linksToDelete.Add(downstreamLink);
                                healedLinks.Add(link);
                                // The merged link's pipe size data is written back after
                                // MergeWith.
                                link.Pipe.WritePipeSizeData();
                                linksStillHealable = true;
                            }
                        }
                        else
                        {
                            //no down stream links or too many downstream links for a simple merge
                            healedLinks.Add(link);
                        }
                    }
                }
                //now lets clean up all the merged links.
                foreach (HydraulicLink link in linksToDelete)
                {
                    // Absorbed links are removed only after the pass, so Links is not modified
                    // while it is being iterated.
                    healedLinks.Remove(link);
                }
                this.Links = healedLinks;
                loopCount++;
                Active.WriteMessage(String.Format("Finished {0} rounds of healing, {1} removed. {2} links in current network.", loopCount, linksToDelete.Count, Links.Count));
            } while (linksStillHealable == true && loopCount < 10000); //there is a maximum of 10000 rounds of healing.
            //delete all the pipes we healed out of existence.
            foreach (ObjectId id in deletes)
            {
                Utililty.Erase(id);
            }
        }

    }

}
