/*
 * Builds a hydraulic model of one irrigation zone from drawing entities: a tree of pipe links
 * rooted at a control valve, the sprinklers sitting on link nodes, and "routes", which are chains
 * of links used for pressure checks and labelling. The constructor finds the one pipe touching the
 * valve, then keeps attaching pipes whose end meets a known link's downstream node, so Links grows
 * outward from the source. AddSprinklers then sums demand from the far end back. The sizing
 * methods size every link for velocity, recompute pressures through ApplyDownStreamPressure,
 * upsize along routes until the lowest node pressure is high enough, and write results into the
 * drawing. AttachedIDs collects the entities the zone uses or creates, and GetAllEntities finds
 * entities tagged with the zone's ValveIDApp.
 */
using ZALBENEX.Irrigation;
using ZALBENEX.AutoCAD_Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Utility = ZALBENEX.Utililty;
using System.Windows.Forms;
using ZALBENEX.Factories;
namespace ZALBENEX.Hydraulic
{
    public class ZoneNetwork
    {
        /// <summary>
        /// Distance tolerance, in drawing units, for deciding that two points coincide: pipe ends,
        /// the valve position, node positions and sprinkler positions.
        /// </summary>
        const double fuzz = 0.1;
        public List<SprinklerLink> Links { get; set; }
        public List<SprinklerNode> Nodes { get; set; }
        public SprinklerLink SourceLink { get; set; }
        public string ValveIDApp { get; set; }
        public string ValveHandle { get; set; }
        public ControlValve RCV { get; set; }
        public ObjectIdCollection AttachedIDs { get; set; }
        public bool IsValid { get; set; }
        /// <summary>
        /// Each inner list is a chain of consecutive links in source-to-tip order. The first route
        /// holds only the source link, and AddPolyline extends routes or starts new ones.
        /// </summary>
        List<List<HydraulicLink>> _routes = new List<List<HydraulicLink>>();

        /// <summary>
        /// Builds a zone from a link that already exists. The cast to SprinklerLink throws
        /// InvalidCastException if sourceLink is another HydraulicLink type. SourceLink is a new
        /// SprinklerLink built from it, so the entry in Links and SourceLink are different objects.
        /// </summary>
        public ZoneNetwork(HydraulicLink sourceLink, ObjectId valveObjID)
        {
            Links = new List<SprinklerLink>() { (SprinklerLink)sourceLink };
            Nodes = new List<SprinklerNode>();

            SourceLink = new SprinklerLink(sourceLink);
            RCV = new ControlValve(valveObjID);
            ValveHandle = RCV.Handle;
            // The app name is the fixed prefix plus the valve's handle. GetAllEntities selects by
            // this name, so it is what ties drawing entities to this zone.
            ValveIDApp = "ZALBENEX-V-" + ValveHandle;

            // The source pipe's downstream node starts the cumulative distance from the valve;
            // each pipe attached later adds its own length to the node it reaches.
            SourceLink.DownstreamNode.HydraulicLength = SourceLink.Pipe.Length;
            _routes.Add(new List<HydraulicLink>() { sourceLink });

            // Create collection of Lat and RCV for erasing
            ObjectIdCollection collection = new ObjectIdCollection();
            collection.Add(sourceLink.Pipe.ObjID);
            collection.Add(RCV.ObjID);
            AttachedIDs = collection;
        }

        /// <summary>
        /// Constructor for irrigation zone, uses attached lateral sections list
        /// </summary>
        /// <param name="unAttachedLatPipes"></param>
        /// <param name="sprinks"></param>
        /// <param name="rcv"></param>
        public ZoneNetwork(List<Pipe> unAttachedLatPipes, List<Sprinkler> sprinks, ControlValve rcv)
        {
            Links = new List<SprinklerLink>();
            RCV = rcv;
            Nodes = new List<SprinklerNode>();
            ValveHandle = RCV.Handle;
            ValveIDApp = "ZALBENEX-V-" + ValveHandle;
            IsValid = true;
            // Verify lateral segments on valve
            List<Pipe> attachedLats = new List<Pipe>();
            List<Pipe> allLat = new List<Pipe>();
            List<Pipe> zeroLengthPipes = new List<Pipe>();
            Pipe root = null;
            foreach (Pipe p in unAttachedLatPipes)
            {
                // Use Epsilon for note double comparison
                if (p.Length < 0.000001)
                {
                    zeroLengthPipes.Add(p);
                    continue;
                }
                // A pipe is a root candidate if either of its ends lies within fuzz of the valve
                // position. Every non-zero pipe, including the root, also goes into allLat.
                if (p.StartPoint.DistanceTo(RCV.Position) < fuzz || p.EndPoint.DistanceTo(RCV.Position) < fuzz)
                {
                    root = p;
                    attachedLats.Add(root);
                }
                allLat.Add(p);
            }
            // Clean up pipes that have zero length
            foreach (Pipe item in zeroLengthPipes)
            {
                unAttachedLatPipes.Remove(item);
                Utility.Erase(item.ObjID);
            }
            // Invalid network, too many source sections on valve
            if (attachedLats.Count > 1)
            {
                Active.WriteMessage("Too many source sections on valve!");
                foreach (Pipe p in attachedLats)
                {
                    Utility.SetColor(p.ObjID, 10);
                }
                IsValid = false;
                return;
            }
            else if (attachedLats.Count == 0)
            {
                Active.WriteMessage("No laterals found on valve");
                IsValid = false;
                return;
            }

            // Create Sprinkler Lateral links, From upstream pipe link
            Point3d end;
            // Orients the root pipe: the end at the valve is upstream and the other end becomes
            // the link's far end, whichever way the polyline was drawn.
            if (root.StartPoint.DistanceTo(this.RCV.Position) < fuzz)
            {
                end = root.EndPoint;
            }
            else
            {
                end = root.StartPoint;
            }
            // add link to list of valve links and attached lines list
            SourceLink = new SprinklerLink(new Pipe(root.ObjID), RCV.Position, end);
            SourceLink.DownstreamNode.HydraulicLength = SourceLink.Pipe.Length;
            Links.Add(SourceLink);
            _routes.Add(new List<HydraulicLink> { SourceLink });
            // Create collection of Lat and RCV for erasing
            ObjectIdCollection collection = new ObjectIdCollection();
            collection.Add(SourceLink.Pipe.ObjID);
            collection.Add(RCV.ObjID);
            AttachedIDs = collection;

            // Sort Laterals to lateral link
            bool foundLinks = true;
            // Repeats full passes over the remaining pipes until a pass attaches nothing. Example:
            // pipes C (P2–P3) and B (P1–P2) are listed in that order, and the root ends at P1.
            // Pass 1 skips C because P2 is not known yet, then attaches B. Pass 2 attaches C. Pass
            // 3 attaches nothing and stops. The root stays in allLat on every pass, because
            // AddPolyline refuses to match a pipe to its own link.
            while (foundLinks)
            {
                List<Pipe> unused = new List<Pipe>();
                foundLinks = false;
                foreach (Pipe line in allLat)
                {
                    if (this.AddPolyline(line))
                    {
                        foundLinks = true;
                        unAttachedLatPipes.Remove(line);
                    }
                    else
                    {
                        unused.Add(line);
                    }
                }
                allLat = unused;
            }
            // Sprinklers are placed only after the whole tree is built, because demand is summed
            // from the far end back.
            AddSprinklers(sprinks);
        }

        /// <summary>
        /// Attaches a pipe to the first link in Links whose downstream node lies within fuzz of
        /// either end of the pipe, ignoring the link made from the same pipe. It returns false when
        /// nothing matches. The matched node is shared with the new link, and a new node is made at
        /// the pipe's other end.
        /// </summary>
        public bool AddPolyline(Pipe _pipe)
        {
            foreach (HydraulicLink link in Links)
            {
                bool found = false;
                HydraulicNode upnode = null;
                HydraulicNode downNode = null;
                if (_pipe.StartPoint.DistanceTo(link.DownstreamNode.Position) < fuzz && link.Pipe.ObjID != _pipe.ObjID)
                {
                    upnode = new SprinklerNode(_pipe.EndPoint);
                    downNode = (SprinklerNode)link.DownstreamNode;
                    found = true;
                }
                // If both ends of the pipe touch the same downstream node, this second test runs
                // last and wins, so the start point becomes the new node.
                if (_pipe.EndPoint.DistanceTo(link.DownstreamNode.Position) < fuzz && link.Pipe.ObjID != _pipe.ObjID)
                {
                    upnode = new SprinklerNode(_pipe.StartPoint);
                    downNode = (SprinklerNode)link.DownstreamNode;
                    found = true;
                }

                if (found)
                {
                    // The new link is appended after the link it hangs from, and the count passed
                    // here equals its index in Links. ApplyDownStreamPressure uses link.ID as a
                    // start index into Links.
                    SprinklerLink newLink = new SprinklerLink(new Pipe(_pipe.ObjID), downNode, upnode, Links.Count);
                    // Cumulative distance from the valve. Example: the shared node is 40 from the
                    // valve and the pipe is 15 long, so the new far node gets 55.
                    upnode.HydraulicLength = downNode.HydraulicLength + newLink.Pipe.Length;
                    Links.Add(newLink);

                    // Add to lateral routes for hydraulic pressure and loss calculations
                    // see if we can add to existing root
                    bool found2 = false;
                    foreach (List<HydraulicLink> route in _routes)
                    {
                        // Extends the first route whose last link ends where the new link begins,
                        // so a straight run stays in one route.
                        if (newLink.UpstreamNode.Position.DistanceTo(route[route.Count - 1].DownstreamNode.Position) < fuzz)
                        {
                            route.Add(newLink);
                            found2 = true;
                            break;
                        }
                    }
                    // Create new route
                    if (!found2)
                    {
                        // Start New route
                        List<HydraulicLink> newRoute = new List<HydraulicLink>();
                        newRoute.Add(newLink);
                        // Look for other links attached to this within a fuzz distance
                        for (int i = Links.Count - 1; i >= 0; i--)
                        {
                            HydraulicLink otherLink = Links[i];
                            double dist = otherLink.DownstreamNode.Position.DistanceTo(newRoute[newRoute.Count - 1].UpstreamNode.Position);
                            if (dist < fuzz)
                            {
                                newRoute.Add(otherLink);
                            }
                        }
                        newRoute.Reverse();
                        _routes.Add(newRoute);
                    }
                    // add new lateral to attachedIDS
                    this.AttachedIDs.Add(_pipe.ObjID);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Places sprinklers on link downstream nodes and accumulates flow. Links is reversed so
        /// that links added later, which lie farther from the valve than their parents, are visited
        /// first. Each link's flow is then pushed into its upstream node before the parent link
        /// reads it. Example: valve→L1→L2, sprinklers of 2 and 3 at their far ends, with the links
        /// sharing the middle node object. L2 gets flow 3 and adds 3 to that node, so L1 gets
        /// 2+3=5. The second Reverse restores source-first order, which ApplyDownStreamPressure and
        /// Links[0] depend on.
        /// </summary>
        public void AddSprinklers(List<Sprinkler> sprinklers)
        {
            Links.Reverse();
            // Find Sprinklers
            foreach (SprinklerLink link in Links)
            {
                // Starts the link's flow from demand already pushed into its downstream node by
                // links further out. A link with no sprinkler and no children therefore keeps flow
                // 0.
                link.Flow = link.DownstreamNode.Demand;
                foreach (Sprinkler sprink in sprinklers.ToList())
                {
                    // Does sprinkler lie on the downstream node of linK?
                    if (sprink.Position.DistanceTo(link.DownstreamNode.Position) < fuzz)
                    {
                        // A second sprinkler at the same node is an error: both are recoloured and
                        // noted, the zone is marked invalid, and the scan for this link stops. The
                        // link's flow still propagates upstream below.
                        if (link.DownStreamSprinkID != ObjectId.Null)
                        {
                            string error = "Duplicate sprinkler found, zone network invalid!";
                            Utility.SetColor(link.DownStreamSprinkID, 10);
                            Utility.SetColor(sprink.ObjID, 10);
                            Utility.MleaderNote(sprink.Position, error);
                            IsValid = false;
                            Active.WriteMessage(error);
                            break;
                        }
                        SprinklerNode nde = new SprinklerNode(sprink);
                        link.DownstreamNode.Demand += sprink.Flow;
                        link.Flow = link.DownstreamNode.Demand;
                        link.DownStreamSprinkID = sprink.ObjID;
                        this.AttachedIDs.Add(sprink.ObjID);
                        this.Nodes.Add(nde);
                        // Every sprinkler placed overwrites the source pressure and the valve's
                        // required pressure, so the value left is the pressure of the last
                        // sprinkler matched.
                        this.SourceLink.UpstreamNode.Pressure = sprink.Pressure;
                        this.RCV.RequiredPressure = sprink.Pressure;
                        Utility.WriteValveIDXdata(sprink.ObjID, ValveHandle);
                        // The sprinkler is removed from the list while a copy is enumerated, and
                        // the scan goes on so a second sprinkler on the same node is caught.
                        sprinklers.Remove(sprink);
                        continue;
                    }
                }
                // add link flow to upstream node
                link.UpstreamNode.Demand += link.Flow;
            }
            Links.Reverse();
        }
        /// <summary>
        /// Sizes the zone's pipes from a default definition, then writes sizes, hydraulic data,
        /// labels, arrows and the valve designator. If velocity sizing fails it returns before
        /// anything is written. If the pressure target still cannot be met, it shows a message and
        /// then writes the results anyway.
        /// </summary>
        public void SizeFromDefaultPipe(
            PipeDefinition defaultPipe,
            double maxVelocity,
            double allowableLossFactor,
            bool showProperties)
        {
            ObjectIdCollection networkObjids = new ObjectIdCollection();
            // Clear previous hydraulic Data
            foreach (HydraulicLink link in Links)
            {
                link.ClearHydraulicData();
                networkObjids.Add(link.Pipe.ObjID);
            }
            // Entities tagged with this zone's app name as pipes but no longer in Links have their
            // hydraulic data and labels cleared, so they do not keep results from an earlier run.
            foreach (ObjectId item in GetAllEntities())
            {
                if (AutodeskUtility.XData.HasAppName(item, AutodeskUtility.ZALBENEX_AppName.PIPE) &&
                    !networkObjids.Contains(item))
                {
                    HydraulicLink lnd = new HydraulicLink(item);
                    lnd.ClearHydraulicData();
                    lnd.Pipe.ClearLabel();
                }
            }
            if (!this.SizeForVelocity(defaultPipe, maxVelocity))
            {
                return;
            }
            // Recomputes pressure for every link, starting from the first.
            this.ApplyDownStreamPressure(this.Links[0]);
            // Allowed loss is a fraction of the source pressure. Example: 30 at the source with a
            // factor of 0.2 allows a loss of 6, so every node must stay at 24 or above.
            double allowablehl = SourceLink.UpstreamNode.Pressure * allowableLossFactor;
            double minAllowablePressure = SourceLink.UpstreamNode.Pressure - allowablehl;
            double minRoutePressure = Links.Min<SprinklerLink>(ln => ln.DownstreamNode.Pressure);
            bool resultRoute = minRoutePressure >= minAllowablePressure;

            if (!resultRoute)
            {
                // Sort routes by length and work on longest route first
                foreach (List<HydraulicLink> route in _routes.OrderByDescending(r => r.Max<HydraulicLink>(ln => ln.DownstreamNode.HydraulicLength)).ToList())
                {
                    // allowable hl is reset at the start of every route
                    double allowablehl1 = allowablehl;
                    double maxHydraulicLength = route.Max<HydraulicLink>(ln => ln.DownstreamNode.HydraulicLength);
                    double maxAllowableLossPerFoot = allowablehl1 / maxHydraulicLength;

                    double minRoutePressure1 = route.Min<HydraulicLink>(ln => ln.DownstreamNode.Pressure);
                    bool resultRoute1 = minRoutePressure1 >= minAllowablePressure;
                    List<HydraulicLink> links = new List<HydraulicLink>();
                    PipeDefinition largestPipe = defaultPipe;
                    bool maxSize = false;
                    // Go backwards to upsize the upstream pipe?
                    for (int i = route.Count - 1; i >= 0; i--)
                    {
                        HydraulicLink link = route[i];
                        double downstreamHydraulicLength = link.DownstreamNode.HydraulicLength;
                        // Target for the link's FrictionFactor: the remaining allowed loss over
                        // the link's distance from the valve, times 100. Example: 6 remaining at a
                        // node 200 away gives 3.
                        double s = (allowablehl1 / downstreamHydraulicLength) * 100;

                        // Upsizes one step at a time, recalculating Hazen loss and downstream
                        // pressures after each step. Any size reached above the route's largest so
                        // far becomes the new largestPipe.
                        while (link.FrictionFactor > s && !maxSize && !resultRoute1)
                        {
                            if (PipeFactory.UpsizePipe(link.Pipe))
                            {
                                link.CalculateHazenLoss();
                                this.ApplyDownStreamPressure(link);
                                minRoutePressure1 = route.Min<HydraulicLink>(ln => ln.DownstreamNode.Pressure);

                                if (link.Pipe.InnerDiameter > largestPipe.InnerDiameter)
                                {
                                    largestPipe = link.Pipe.PipeDefinition;
                                }
                            }
                            else
                            {
                                maxSize = true;
                                Utility.SetColor(link.Pipe.ObjID, 10);
                                MessageBox.Show("Error in Sizing Algorithm, couldn't size pipe large enough!", "Burp", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                            }
                        }
                        resultRoute1 = minRoutePressure1 >= minAllowablePressure;
                        // subtractFrictionlosshl
                        allowablehl1 = allowablehl1 - link.PressureLoss;

                        // Raises any link smaller than the largest size already chosen further out
                        // on this route. Sizes therefore never shrink moving toward the valve
                        // along a route.
                        if (link.Pipe.InnerDiameter < largestPipe.InnerDiameter)
                        {
                            link.Pipe.InheritProperties(largestPipe);
                            link.CalculateHazenLoss();
                            this.ApplyDownStreamPressure(link);
                            links.Add(link);
                        }
                    }
                    // Recomputes the whole network after each route, because one route's upsizing
                    // changes pressures on routes that share its links.
                    this.ApplyDownStreamPressure(Links[0]);
                    minRoutePressure = Links.Min<SprinklerLink>(ln => ln.DownstreamNode.Pressure);
                    resultRoute = minRoutePressure >= minAllowablePressure;
                }
            }
            if (!resultRoute)
            {
                MessageBox.Show("Error in Sizing Algorithm! min calculated pressure: " + minRoutePressure.ToString("f2") +
                    ", min Allowed pressure: " + minAllowablePressure.ToString("F2"), "Burp", MessageBoxButtons.OK,
                    MessageBoxIcon.Stop);
            }
            this.LabelPipes(defaultPipe);
            if (ZALBENEX.Utililty.MakeLayer(ZALBENEX_Settings.LatLabelLayer.ToString(), ZALBENEX_Settings.LatLabelColor, true))
            {
                using (LockedTransaction trans = Active.Document.TransactionManager.StartLockedTransaction())
                {
                    // Links that feed a sprinkler store the node's computed results on the
                    // sprinkler entity. Links with positive flow get valve, size and hydraulic
                    // data written, plus optional property and arrow entities grouped with the
                    // pipe. Zero-flow links get only a note.
                    foreach (SprinklerLink link in Links)
                    {
                        if (link.DownStreamSprinkID != ObjectId.Null)
                        {
                            Sprinkler spray = new Sprinkler(link.DownStreamSprinkID);
                            SprinklerNode node = new SprinklerNode(spray, link.DownstreamNode);
                            // Write data to sprinkler node
                            AutodeskUtility.XData.WriteXData(spray.ObjID, node.SaveTypedValueList());
                        }

                        // Can't create reducers on zero flow point?
                        if (link.Flow > 0)
                        {
                            Utility.WriteValveIDXdata(link.Pipe.ObjID, this.ValveHandle);
                            link.Pipe.WritePipeSizeData();
                            link.WriteHydraulicData();

                            int layerColor = 256;
                            layerColor = link.ColorByVelocity();
                            ObjectIdCollection attachedGroupEnts = new ObjectIdCollection() { link.Pipe.ObjID };
                            // Show pipe properties
                            if (ZALBENEX_Settings.ShowPipeProp)
                            {
                                ObjectId propID = link.ShowProperties(this.ValveHandle, trans, 256);
                                this.AttachedIDs.Add(propID);
                                attachedGroupEnts.Add(propID);
                            }
                            // Show Flow Arrow
                            if (ZALBENEX_Settings.ShowFlowArrow)
                            {
                                ObjectId arrowID = link.ShowFlowArrow(ValveHandle, trans, layerColor, 0.05);
                                attachedGroupEnts.Add(arrowID);
                                this.AttachedIDs.Add(arrowID);
                            }
                            if (attachedGroupEnts.Count > 1)
                            {
                                Utility.CreateAnonymousGroup(attachedGroupEnts, "ZALBENEX_LAT");

                            }
                        }
                        else
                        {
                            Utility.MleaderNote(link.DownstreamNode.Position, "Zero flow sprinkler lateral found?");
                        }
                    }
                    trans.Commit();
                }
            }
            // The first link is the source link and carries the zone's total flow after
            // AddSprinklers.
            this.RCV.Flow = this.Links[0].Flow;
            Point3d ptd = this.RCV.Position;
            this.AttachedIDs.Add(this.RCV.ShowDesignator(ptd));
        }
        /// <summary>
        /// Follows the same steps as SizeFromDefaultPipe, with these differences. Another
        /// zone-tagged pipe is only constructed here, not cleared. maxSize resets for every link,
        /// with no message when a pipe is at its largest size. It records the links it raised and
        /// then tries to downsize their neighbours. Every link is written regardless of flow.
        /// </summary>
        public void AggressiveSizeFromDefaultPipe(
            PipeDefinition defaultPipe,
            double maxVelocity,
            double allowableLossFactor,
            bool showProperties)
        {
            ObjectIdCollection networkObjids = new ObjectIdCollection();
            // Clear previous hydraulic Data
            foreach (HydraulicLink link in Links)
            {
                link.ClearHydraulicData();
                networkObjids.Add(link.Pipe.ObjID);
            }
            foreach (ObjectId item in GetAllEntities())
            {
                if (AutodeskUtility.XData.HasAppName(item, AutodeskUtility.ZALBENEX_AppName.PIPE) &&
                    !networkObjids.Contains(item))
                {
                    HydraulicLink lnd = new HydraulicLink(item);
                }
            }
            if (!this.SizeForVelocity(defaultPipe, maxVelocity))
            {
                return;
            }
            this.ApplyDownStreamPressure(this.Links[0]);
            double allowablehl = SourceLink.UpstreamNode.Pressure * allowableLossFactor;
            double minAllowablePressure = SourceLink.UpstreamNode.Pressure - allowablehl;
            double minRoutePressure = Links.Min<SprinklerLink>(ln => ln.DownstreamNode.Pressure);
            bool resultRoute = minRoutePressure >= minAllowablePressure;

            if (!resultRoute)
            {
                // Sort routes by length and work on longest route first
                foreach (List<HydraulicLink> route in _routes.OrderByDescending(r => r.Max<HydraulicLink>(ln => ln.DownstreamNode.HydraulicLength)).ToList())
                {
                    // allowable hl is reset at the start of every route
                    double allowablehl1 = allowablehl;
                    double maxHydraulicLength = route.Max<HydraulicLink>(ln => ln.DownstreamNode.HydraulicLength);
                    double maxAllowableLossPerFoot = allowablehl1 / maxHydraulicLength;

                    double minRoutePressure1 = route.Min<HydraulicLink>(ln => ln.DownstreamNode.Pressure);
                    bool resultRoute1 = minRoutePressure1 >= minAllowablePressure;
                    // Holds the route indices of links raised to the largest size, in the order
                    // they were visited, which is from the tip toward the valve.
                    List<int> links = new List<int>();
                    PipeDefinition largestPipe = defaultPipe;
                    // Go backwards to upsize the upstream pipe?
                    for (int i = route.Count - 1; i >= 0; i--)
                    {
                        HydraulicLink link = route[i];
                        bool maxSize = false;
                        double downstreamHydraulicLength = link.DownstreamNode.HydraulicLength;
                        double s = (allowablehl1 / downstreamHydraulicLength) * 100;

                        while (link.FrictionFactor > s && !maxSize && !resultRoute1)
                        {
                            if (PipeFactory.UpsizePipe(link.Pipe))
                            {
                                link.CalculateHazenLoss();
                                this.ApplyDownStreamPressure(link);
                                minRoutePressure1 = route.Min<HydraulicLink>(ln => ln.DownstreamNode.Pressure);

                                if (link.Pipe.InnerDiameter > largestPipe.InnerDiameter)
                                {
                                    largestPipe = link.Pipe.PipeDefinition;
                                }
                            }
                            else
                            {
                                maxSize = true;
                            }
                        }
                        resultRoute1 = minRoutePressure1 >= minAllowablePressure;
                        // subtractFrictionlosshl
                        allowablehl1 = allowablehl1 - link.PressureLoss;

                        if (link.Pipe.InnerDiameter < largestPipe.InnerDiameter)
                        {
                            link.Pipe.InheritProperties(largestPipe);
                            link.CalculateHazenLoss();
                            this.ApplyDownStreamPressure(link);
                            links.Add(i);
                        }
                    }

                    // For each raised link, while the route still meets the minimum pressure,
                    // tries one downsize step on the link just after it in route order. If the
                    // route then fails, the previous definition is restored and no further links
                    // on this route are tried.
                    foreach (int path in links)
                    {
                        this.ApplyDownStreamPressure(Links[0]);
                        minRoutePressure1 = route.Min<HydraulicLink>(ln => ln.DownstreamNode.Pressure);
                        resultRoute1 = minRoutePressure1 >= minAllowablePressure;
                        // When the route is already failing, that link is skipped without any
                        // downsizing.
                        if (!resultRoute1)
                            continue;
                        HydraulicLink link = route[path + 1];
                        PipeDefinition temp = link.Pipe.PipeDefinition;
                        if (PipeFactory.DownsizePipe(link.Pipe))
                        {
                            link.CalculateHazenLoss();
                            this.ApplyDownStreamPressure(Links[0]);
                            minRoutePressure1 = route.Min<HydraulicLink>(ln => ln.DownstreamNode.Pressure);

                            resultRoute1 = minRoutePressure1 >= minAllowablePressure;
                        }

                        if (!resultRoute1)
                        {
                            link.Pipe.InheritProperties(temp);
                            link.CalculateHazenLoss();
                            break;
                        }
                        Active.WriteMessage("\nLink Aggressively downsized: " + link.ToString());
                        Active.WriteMessage("\nminRoutePressure:" + minRoutePressure1.ToString("F2"));
                    }

                    // Recomputes network-wide pressure, which decides whether later routes need to
                    // run and whether the final error message is shown.
                    this.ApplyDownStreamPressure(Links[0]);
                    minRoutePressure = Links.Min<SprinklerLink>(ln => ln.DownstreamNode.Pressure);

                    minRoutePressure1 = route.Min<HydraulicLink>(ln => ln.DownstreamNode.Pressure);


                    resultRoute = minRoutePressure >= minAllowablePressure;
                }
            }
            if (!resultRoute)
            {
                MessageBox.Show("Error in Sizing Algorithm! min calculated pressure: " + minRoutePressure.ToString("f2") +
                    ", min Allowed pressure: " + minAllowablePressure.ToString("F2"), "Burp", MessageBoxButtons.OK,
                    MessageBoxIcon.Stop);
            }
            this.LabelPipes(defaultPipe);
            if (ZALBENEX.Utililty.MakeLayer(ZALBENEX_Settings.LatLabelLayer.ToString(), ZALBENEX_Settings.LatLabelColor, true))
            {
                using (LockedTransaction trans = Active.Document.TransactionManager.StartLockedTransaction())
                {
                    // Writes every link, whatever its flow, unlike SizeFromDefaultPipe. Sprinkler
                    // node data follows in a separate loop in the same transaction.
                    foreach (HydraulicLink link in Links)
                    {
                        Utility.WriteValveIDXdata(link.Pipe.ObjID, this.ValveHandle);
                        link.Pipe.WritePipeSizeData();
                        link.WriteHydraulicData();

                        int layerColor = 256;
                        layerColor = link.ColorByVelocity();
                        ObjectIdCollection attachedGroupEnts = new ObjectIdCollection() { link.Pipe.ObjID };
                        // Show pipe properties
                        if (ZALBENEX_Settings.ShowPipeProp)
                        {
                            ObjectId propID = link.ShowProperties(this.ValveHandle, trans, 256);
                            this.AttachedIDs.Add(propID);
                            attachedGroupEnts.Add(propID);
                        }
                        // Show Flow Arrow
                        if (ZALBENEX_Settings.ShowFlowArrow)
                        {
                            ObjectId arrowID = link.ShowFlowArrow(ValveHandle, trans, layerColor, 0.05);
                            attachedGroupEnts.Add(arrowID);
                            this.AttachedIDs.Add(arrowID);
                        }
                        if (attachedGroupEnts.Count > 1)
                        {
                            Utility.CreateAnonymousGroup(attachedGroupEnts, "ZALBENEX_LAT");

                        }
                    }
                    foreach (SprinklerLink link in Links.Where(l => l.DownStreamSprinkID != ObjectId.Null))
                    {
                        SprinklerNode node = new SprinklerNode(new Sprinkler(link.DownStreamSprinkID), link.DownstreamNode);
                        AutodeskUtility.XData.WriteXData(link.DownStreamSprinkID, node.SaveTypedValueList());
                    }
                    trans.Commit();
                }
            }
            this.RCV.Flow = this.Links[0].Flow;
            Point3d ptd = this.RCV.Position;
            this.AttachedIDs.Add(this.RCV.ShowDesignator(ptd));
        }
        /// <summary>
        /// Labels each route. The first link is labelled unless it is the default size and
        /// LabelLastPipe is off. Further along, a change in pipe ID labels both sides, skipping the
        /// default size unless LabelSmallestPipe is on, and the same size as the previous link
        /// clears the label. Example with default 1 and sizes 1.5, 1.5, 1, 1: the first is
        /// labelled, the second is cleared, and at the third only the 1.5 link before it is
        /// labelled. The fourth is cleared.
        /// </summary>
        private void LabelPipes(PipeDefinition defaultPipe)
        {
            if (ZALBENEX.Utililty.MakeLayer(ZALBENEX_Settings.LatLabelLayer.ToString(), ZALBENEX_Settings.LatLabelColor, true))
            {
                using (LockedTransaction trans = Active.Document.TransactionManager.StartLockedTransaction())
                {
                    foreach (List<HydraulicLink> route in _routes)
                    {
                        HydraulicLink link = route[0];
                        // A link shared by several routes can be visited once per route.
                        if (link.Pipe.ID != defaultPipe.ID || ZALBENEX_Settings.LabelLastPipe)
                        {
                            this.AttachedIDs.Add(link.Pipe.ShowLabel(trans, ZALBENEX_Settings.LatLabelLayer.ToString(), ValveHandle, null));
                        }
                        Pipe previousPipe = link.Pipe;


                        foreach (HydraulicLink subsequentLink in route.Skip(1))
                        {
                            // skip Downstream Pipe if same pipe size, if laterals just created then labels will be different
                            // not labelling every changing diameter, like a reducer for a big pipe
                            if (subsequentLink.Pipe.ID != previousPipe.ID)
                            {
                                if (subsequentLink.Pipe.ID != defaultPipe.ID || ZALBENEX_Settings.LabelSmallestPipe)
                                {
                                    this.AttachedIDs.Add(
                                    subsequentLink.Pipe.ShowLabel(trans, ZALBENEX_Settings.LatLabelLayer.ToString(), ValveHandle, null));
                                }
                                if (previousPipe.ID != defaultPipe.ID || ZALBENEX_Settings.LabelSmallestPipe)
                                {
                                    this.AttachedIDs.Add(
                                    previousPipe.ShowLabel(trans, ZALBENEX_Settings.LatLabelLayer.ToString(), ValveHandle, null));
                                }
                            }
                            else
                            {
                                subsequentLink.Pipe.ClearLabel();
                            }
                            previousPipe = subsequentLink.Pipe;
                        }
                    }
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// Resets every link to the default definition, working from the last link to the first,
        /// and upsizes it while velocity is at or above the limit. On the first link that cannot be
        /// upsized, it alerts the user, recolours that pipe and returns false. Links with higher
        /// indices keep their new sizes and links with lower indices are left as they were.
        /// </summary>
        private bool SizeForVelocity(PipeDefinition defaultPipe, double maxVelocity)
        {
            // we need to work from the most downstream pipe?
            for (int i = Links.Count - 1; i >= 0; i--)
            {
                HydraulicLink link = Links[i];
                // check to see if pipe is large enough per user's max velocity
                link.Pipe.InheritProperties(defaultPipe);
                link.CalculateHazenLoss();
                bool invalid = false;
                while (link.Velocity >= maxVelocity && !invalid)
                {
                    if (PipeFactory.UpsizePipe(link.Pipe))
                    {
                        link.CalculateHazenLoss();
                    }
                    else
                    {
                        invalid = true;
                    }
                }
                if (invalid)
                {
                    Active.AlertUser("Sizing Error", "Error sizing pipe large enough for velocity, is the pipe class correct?");
                    Utility.SetColor(link.Pipe.ObjID, 1);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Recalculates Hazen loss for each link in Links order and writes the results. The pipe is
        /// coloured by velocity or by size, and any property block and flow arrow are grouped with
        /// it. These new entities are not added to AttachedIDs.
        /// </summary>
        public void CalculateHydraulics(bool colorByVelocity = true)
        {
            using (LockedTransaction trans = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (HydraulicLink link in Links)
                {
                    link.CalculateHazenLoss();
                    link.WriteHydraulicData();
                    int layerColor = 256;
                    if (colorByVelocity)
                    {
                        layerColor = link.ColorByVelocity();
                    }
                    else
                    {
                        layerColor = link.Pipe.ColorBySize();
                    }
                    ObjectIdCollection attachedGroupEnts = new ObjectIdCollection() { link.Pipe.ObjID };
                    // Show pipe properties
                    if (ZALBENEX_Settings.ShowPipeProp)
                    {
                        ObjectId propID = link.ShowProperties(ValveHandle, trans, 256);
                        attachedGroupEnts.Add(propID);
                    }
                    // Show Flow Arrow
                    if (ZALBENEX_Settings.ShowFlowArrow)
                    {
                        ObjectId arrowID = link.ShowFlowArrow(ValveHandle, trans, layerColor, 0.05);
                        attachedGroupEnts.Add(arrowID);
                    }
                    Utility.SetColor(link.Pipe.ObjID, layerColor);
                    if (attachedGroupEnts.Count > 1)
                    {
                        Utility.CreateAnonymousGroup(attachedGroupEnts, "ZALBENEX_LAT");
                    }

                    Utility.WriteValveIDXdata(link.Pipe.ObjID, ValveHandle);
                }
                trans.Commit();
            }
            // The valve takes the first link's flow and is tagged with this zone's handle.
            this.RCV.Flow = this.Links[0].Flow;
            this.RCV.ShowDesignator(this.RCV.Position);
            Utility.WriteValveIDXdata(this.RCV.ObjID, ValveHandle);
        }
        /// <summary>
        /// Recalculates pressure for the link at index link.ID and every later index. Each link is
        /// appended after the link it hangs from, so this covers everything downstream of it, plus
        /// any later branches. The result is only right if link.ID equals the link's index in
        /// Links.
        /// </summary>
        private void ApplyDownStreamPressure(HydraulicLink link)
        {
            for (int i = link.ID; i < Links.Count; i++)
            {
                Links[i].CalculatePressure();
            }
        }
        public void HandleShoutOut()
        {
            foreach (SprinklerLink link in Links)
            {
            }
        }
        /// <summary>
        /// Erases generated annotations among this zone's entities. MLeaders and designator blocks
        /// go only when eraseLabels is true. Pipe-property blocks and flow-arrow entities are
        /// always erased. Each object is opened for read and upgraded only when it is to be erased.
        /// </summary>
        private void EraseExtras(bool eraseLabels)
        {
            // Clean up
            using (LockedTransaction trans = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (ObjectId po in GetAllEntities())
                {
                    DBObject obj = trans.GetObject(po, OpenMode.ForRead);

                    if (obj is MLeader && eraseLabels)
                    {
                        obj.UpgradeOpen();
                        obj.Erase(true);
                    }
                    if (obj is BlockReference)
                    {
                        BlockReference br = (BlockReference)obj;
                        if ((br.Name.Equals("IR-designator", StringComparison.OrdinalIgnoreCase) && eraseLabels) ||
                            br.Name.Equals("IR-PipeProps", StringComparison.OrdinalIgnoreCase))
                        {
                            obj.UpgradeOpen();
                            obj.Erase(true);
                        }
                    }
                    if(AutodeskUtility.XData.HasAppName(po, AutodeskUtility.ZALBENEX_AppName.FLOW_ARROW))
                    {
                        obj.UpgradeOpen();
                        obj.Erase(true);
                    }
                }
                trans.Commit();
            }
        }
        /// <summary>
        /// Removes the zone's valve ID from each of its entities. Entities whose lateral-pipe value
        /// is above zero are also set to layer colour and lose their hydraulic properties data.
        /// </summary>
        private void ResetEntities()
        {
            foreach (ObjectId item in GetAllEntities())
            {
                Utility.ClearValveIDXdata(item);

                if (AutodeskUtility.XData.ReadInt(item, AutodeskUtility.ZALBENEX_AppName.SPRINKLER_LATERAL_PIPE) > 0)
                {
                    // reset coloring to layer color
                    Utility.SetColor(item, 256);
                    //cleanup
                    AutodeskUtility.XData.DeleteXData(item, AutodeskUtility.ZALBENEX_AppName.HYDRO_PROPS);
                }
            }
        }

        /// <summary>
        /// Returns the IDs of every entity carrying extended data registered under this zone's
        /// ValveIDApp name. Any status other than OK, including no matches, gives an empty array,
        /// not null.
        /// </summary>
        public ObjectId[] GetAllEntities()
        {
            // Select all with ZALBENEX-V-appname
            TypedValue[] filterList = new TypedValue[1] { new TypedValue((int)DxfCode.ExtendedDataRegAppName, this.ValveIDApp) };
            Bricscad.EditorInput.PromptSelectionResult psr = Active.Editor.SelectAll(new Bricscad.EditorInput.SelectionFilter(filterList));
            if (psr.Status != Bricscad.EditorInput.PromptStatus.OK)
                return new ObjectId[0];

            return psr.Value.GetObjectIds();
        }
    }
}
