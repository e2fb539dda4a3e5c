/*
 * Models the lateral pipe network fed by one remote control valve in an AutoCAD drawing, then
 * sizes its pipes and writes hydraulic results, labels and valve tags back to the drawing. The
 * list-based constructor finds the single pipe touching the valve and chains the remaining pipes
 * onto it with AddPolyline. AddPolyline appends each link after the link it hangs from and records
 * valve-to-tip routes. The constructor then calls AddSprinklers to attach sprinklers and total
 * their flow toward the valve. The sizing methods upsize for velocity, then walk routes longest
 * first, upsizing and matching diameters to keep nodes above a minimum pressure. Pressure
 * recalculation and route building both depend on the order of Links, and points are matched
 * within the fuzz tolerance throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALBENEX.Irrigation;
using ZALBENEX.Factories;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using ZALBENEX.AutoCAD_Extensions;
using Autodesk.AutoCAD.EditorInput;
using System.Windows.Forms;
using ZALBENEX.AutodeskUtility;

namespace ZALBENEX.Hydraulic
{
    public class ZoneNetwork
    {
        /// <summary>
        /// Links in the order they were chained: the source link first, and every later link after
        /// the link it connects to, so a link's index is never below its parent's.
        /// ApplyDownStreamPressure and AddSprinklers rely on this order.
        /// </summary>
        public List<SprinklerLink> Links { get; set; }
        public List<SprinklerNode> Nodes { get; set; }
        /// <summary>
        /// The link whose upstream end sits at the valve; its upstream pressure is the starting
        /// pressure the sizing methods measure losses against.
        /// </summary>
        public SprinklerLink SourceLink { get; set; }
        /// <summary>
        /// Registered XData application name built from the valve handle in each constructor;
        /// GetAllEntities selects drawing entities carrying it.
        /// </summary>
        public string ValveIDApp { get; set; }
        public string ValveHandle { get; set; }
        public ControlValve RCV { get; set; }
        /// <summary>
        /// Object IDs tied to this valve: the valve, chained pipes, matched sprinklers, and labels,
        /// property blocks and flow arrows created during sizing.
        /// </summary>
        public ObjectIdCollection AttachedIDs { get; set; }
        /// <summary>
        /// Distance tolerance, in drawing units, for treating two points as the same node; pipe
        /// ends, the valve position and sprinkler positions are all matched with it.
        /// </summary>
        const double fuzz = 0.1;
        /// <summary>
        /// Set true at the start of the list-based constructor and cleared when the source pipe
        /// cannot be found uniquely or a link gets two sprinklers.
        /// </summary>
        public bool IsValid { get; set; }
        /// <summary>
        /// Each route is an ordered path of links from the source link out to one tip; routes share
        /// their leading links, and the sizing and labelling methods walk them.
        /// </summary>
        private List<List<HydraulicLink>> _routes = new List<List<HydraulicLink>>();


        /// <summary>
        /// Constructor for ZoneNetwork, takes a sourceLink and a valve objectid
        /// </summary>
        /// <param name="sourceLink">Single source line that receives the flow and distributes the pressure to the rest of the system</param>
        /// <param name="valveObjID">The objectid to the valve this network attaches to</param>
        public ZoneNetwork(HydraulicLink sourceLink, ObjectId valveObjID)
        {
            Links = new List<SprinklerLink>() { (SprinklerLink)sourceLink };
            Nodes = new List<SprinklerNode>();
            SourceLink = new SprinklerLink(sourceLink);
            RCV = new ControlValve(valveObjID);
            ValveHandle = RCV.Handle;
            ValveIDApp = "ZALBENEX-V-" + ValveHandle;
            // Hydraulic length is the pipe distance from the valve; for the source link it is just
            // its own length, and AddPolyline adds onto it from here.
            SourceLink.DownstreamNode.HydraulicLength = SourceLink.Pipe.Length;
            _routes.Add(new List<HydraulicLink>() { sourceLink });
            AttachedIDs = new ObjectIdCollection();
            AttachedIDs.Add(sourceLink.Pipe.ObjID);
            AttachedIDs.Add(RCV.ObjID);

        }
        /// <summary>
        /// Constructor for ZoneNetwork, takes a list of unattached laterals pipes, a list of sprinklers and an RCV
        /// </summary>
        /// <param name="unAttachedLatPipes">List of lateral pipes to be chained together from the valve</param>
        /// <param name="sprinks">List of sprinklers  to be chained together</param>
        /// <param name="rcv">the remote control valve to be assigned to this network</param>
        public ZoneNetwork(List<Pipe> unAttachedLatPipes, List<Sprinkler> sprinks, ControlValve rcv)
        {
            Links = new List<SprinklerLink>();
            RCV = rcv;
            Nodes = new List<SprinklerNode>();
            ValveHandle = RCV.Handle;
            ValveIDApp = "ZALBENEX-V-" + ValveHandle;
            // IsValid starts true; only the failure branches below clear it.
            IsValid = true;

            #region Find Source line
            //grab all lines that touch valve
            List<Pipe> closestLines = new List<Pipe>();
            List<Pipe> pipes = new List<Pipe>();
            List<Pipe> zeroLengthpipes = new List<Pipe>();

            Pipe chainStartLine = null;
            // Each pipe is sorted once: zero-length pipes are set aside, pipes with either end
            // within fuzz of the valve become source candidates, and every nonzero pipe,
            // candidates included, goes into the list the chaining loop uses.
            foreach (Pipe pipe in unAttachedLatPipes)
            {
                if (pipe.Length < 1e-6)
                {
                    zeroLengthpipes.Add(pipe);
                    continue;
                }
                if (pipe.StartPoint.DistanceTo(RCV.Position) < fuzz || pipe.EndPoint.DistanceTo(RCV.Position) < fuzz)
                {
                    chainStartLine = pipe;
                    closestLines.Add(chainStartLine);
                }
                pipes.Add(pipe);
            }

            // Zero-length pipes are removed from the caller's list and erased from the drawing, so
            // they never take part in chaining.
            foreach (Pipe zeroLengthpipe in zeroLengthpipes)
            {
                unAttachedLatPipes.Remove(zeroLengthpipe);
                Utililty.Erase(zeroLengthpipe.ObjID);
            }

            // Exactly one pipe may touch the valve. With two or more, each candidate is colored 10
            // to mark it; with none, there is nothing to chain from. Returning early leaves
            // SourceLink and AttachedIDs unset, so IsValid must be checked before the network is
            // used.
            if (closestLines.Count > 1)
            {
                Active.WriteMessage("Too many source sections on valve!");
                foreach (Pipe line in closestLines)
                {
                    Utililty.SetColor(line.ObjID, 10);
                }
                IsValid = false;
                return;
            }
            if (closestLines.Count == 0)
            {
                Active.WriteMessage("No laterals found on valve");
                IsValid = false;
                return;
            }
            //find closest point
            Point3d firstDownStreamPt;
            // The pipe end at the valve becomes the upstream point and the other end the first
            // downstream node, where chaining continues; that node's hydraulic length starts the
            // running distance AddPolyline extends.
            if (chainStartLine.StartPoint.DistanceTo(RCV.Position) < fuzz) firstDownStreamPt = chainStartLine.EndPoint;
            else firstDownStreamPt = chainStartLine.StartPoint;
            SourceLink = new SprinklerLink(new Pipe(chainStartLine.ObjID), RCV.Position, firstDownStreamPt);
            SourceLink.DownstreamNode.HydraulicLength = SourceLink.Pipe.Length;

            Links.Add(SourceLink);
            _routes.Add(new List<HydraulicLink>() { SourceLink });
            AttachedIDs = new ObjectIdCollection();
            AttachedIDs.Add(SourceLink.Pipe.ObjID);
            AttachedIDs.Add(RCV.ObjID);

            #endregion

            // Repeats passes over the remaining pipes until a pass attaches nothing, because a
            // pipe can attach only once a link ending at its near end exists. Example: pipes
            // listed as C, B, A, where A touches the source's end, B touches A and C touches B,
            // take three attaching passes plus a final empty one. Attached pipes are removed from
            // the caller's list; pipes that never touch the network stay in it.
            bool chainFlag = true;
            while (chainFlag)
            {
                List<Pipe> leftoverPipes = new List<Pipe>();
                chainFlag = false;
                foreach (Pipe pipe in pipes)
                {
                    if (AddPolyline(pipe))
                    {
                        chainFlag = true;
                        unAttachedLatPipes.Remove(pipe);
                    }
                    else leftoverPipes.Add(pipe);
                }
                pipes = leftoverPipes;
            }
            #region Add Sprinklers to laterals(sprinklerlinks)

            // Sprinklers are attached only after the whole pipe tree exists, because AddSprinklers
            // pushes demand from the outermost links back toward the valve.
            AddSprinklers(sprinks);


            #endregion
        }

        /// <summary>
        /// Attaches a pipe to the first link whose downstream node lies within fuzz of either pipe
        /// end, returning false when none does. The pipe's other end becomes a new node whose
        /// hydraulic length is the shared node's plus this pipe's length; a 6-unit pipe off a node
        /// at 10 gets 16. The existing DownstreamNode object is handed to the new link, which
        /// AddSprinklers relies on when it adds a child's flow to its UpstreamNode.
        /// </summary>
        public bool AddPolyline(Pipe _pipe)
        {
            foreach (HydraulicLink link in Links)
            {
                bool chainFlag = false;
                HydraulicNode upNode = null;
                HydraulicNode downNode = null;
                // The ObjID check stops a pipe from chaining onto its own link, which matters for
                // the source pipe because it remains in the constructor's pipe list. If both ends
                // lie on the same node, the end-point test below runs second and decides the
                // orientation.
                if (_pipe.StartPoint.DistanceTo(link.DownstreamNode.Position) < fuzz && link.Pipe.ObjID != _pipe.ObjID)
                {
                    upNode = new SprinklerNode(_pipe.EndPoint);
                    downNode = (SprinklerNode)link.DownstreamNode;
                    chainFlag = true;
                }

                if (_pipe.EndPoint.DistanceTo(link.DownstreamNode.Position) < fuzz && link.Pipe.ObjID != _pipe.ObjID)
                {
                    upNode = new SprinklerNode(_pipe.StartPoint);
                    downNode = (SprinklerNode)link.DownstreamNode;
                    chainFlag = true;
                }
                if (!chainFlag) continue;
                // The index argument is Links.Count, the position the new link is about to take;
                // ApplyDownStreamPressure reads link.ID as an index into Links.
                var newLink = new SprinklerLink(new Pipe(_pipe.ObjID), downNode, upNode, Links.Count);
                upNode.HydraulicLength = downNode.HydraulicLength + newLink.Pipe.Length;
                Links.Add(newLink);
                var routeFound = false;
                // If the new link starts where some route currently ends, it extends that route;
                // only the first such route is extended.
                foreach (var route in _routes)
                {
                    if (newLink.UpstreamNode.Position.DistanceTo(route[route.Count - 1].DownstreamNode.Position) < fuzz)
                    {
                        route.Add(newLink);
                        routeFound = true;
                        break;
                    }

                }
                // Otherwise the link branches off partway along a route, so a new route is built.
                // Scanning Links backward, each link whose downstream node meets the upstream node
                // of the route's current head is added; because parents precede children, one pass
                // collects the whole chain. Example: with route [S, L1, L2] and a new L3 starting
                // at L1's end, the scan skips L3 and L2, adds L1 then S, and the reversal gives
                // [S, L1, L3].
                if (!routeFound)
                {
                    List<HydraulicLink> route = new List<HydraulicLink>();
                    route.Add(newLink);
                    for (int counter = Links.Count - 1; counter >= 0; counter--)
                    {
                        var dummy = Links[counter];
                        if (dummy.DownstreamNode.Position.DistanceTo(route[route.Count - 1].UpstreamNode.Position) < fuzz)
                        {
                            route.Add(dummy);
                        }
                    }
                    route.Reverse();
                    _routes.Add(route);
                }
                AttachedIDs.Add(_pipe.ObjID);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks Links from last to first so every child link is handled before the link it hangs
        /// from. A link's flow is its downstream node's demand plus any sprinkler there, and that
        /// flow is added to its upstream node's demand. Example: L2 ending at a 2-flow sprinkler
        /// and L3 ending at a 3-flow sprinkler, both off L1's end, leave L1 carrying 5. Links is
        /// reversed back at the end, restoring the order ApplyDownStreamPressure uses.
        /// </summary>
        public void AddSprinklers(List<Sprinkler> sprinklers)
        {
            Links.Reverse();
            foreach (SprinklerLink link in Links)
            {
                // Starts from the demand already pushed into this node by links further out,
                // before any sprinkler here is counted.
                link.Flow = link.DownstreamNode.Demand;
                foreach (Sprinkler sprinkler in sprinklers.ToList())
                {

                    if (sprinkler.Position.DistanceTo(link.DownstreamNode.Position) < fuzz)
                    {
                        // A link may carry only one sprinkler at its downstream end. A second one
                        // marks both in color 10, leaves a leader note, invalidates the network
                        // and stops scanning sprinklers for this link.
                        if (link.DownStreamSprinkID != ObjectId.Null)
                        {
                            string message = "Duplicate sprinkler found, zone network invalid!";
                            Utililty.SetColor(link.DownStreamSprinkID, 10);
                            Utililty.SetColor(sprinkler.ObjID, 10);
                            Utililty.MleaderNote(sprinkler.Position, message);
                            IsValid = false;
                            Active.WriteMessage(message);
                            break;
                        }

                        // A separate node built from the sprinkler is collected in Nodes, while
                        // the demand goes onto the link's own downstream node.
                        var node = new SprinklerNode(sprinkler);

                        link.DownstreamNode.Demand += sprinkler.Flow;
                        link.Flow = link.DownstreamNode.Demand;
                        link.DownStreamSprinkID = sprinkler.ObjID;

                        AttachedIDs.Add(sprinkler.ObjID);

                        Nodes.Add(node);
                        // Each matched sprinkler overwrites the source pressure and the valve's
                        // required pressure, so the last sprinkler matched sets the pressure that
                        // sizing starts from.
                        SourceLink.UpstreamNode.Pressure = sprinkler.Pressure;
                        RCV.RequiredPressure = sprinkler.Pressure;
                        Utililty.WriteValveIDXdata(sprinkler.ObjID, ValveHandle);
                        // The foreach runs over a copy, so removing the sprinkler from the list is
                        // safe. It also stops the sprinkler from matching another link.
                        sprinklers.Remove(sprinkler);
                    }
                }
                link.UpstreamNode.Demand += link.Flow;
            }
            Links.Reverse();
        }
        /// <summary>
        /// Calculates hydraulic profile of valve and writes all data to labels and pipes
        /// Sizes pipes by generating the longest route and going from the back up to find smallest pressure
        /// if it's under a set loss factor it resizes
        /// </summary>
        /// <param name="defaultPipe">the pipe definition that chosen for the first guess</param>
        /// <param name="maxVelocity">if velocities over this amount, velocity colors are active</param>
        /// <param name="allowableLossFactor">how much pressure can be lost 0.20 = 20% pressure loss</param>
        public void SizeFromDefaultPipe(PipeDefinition defaultPipe, double maxVelocity, double allowableLossFactor, bool showProperties)
        {
            // Hydraulic data is cleared on every link first, and their pipe IDs are collected so
            // the next loop can pick out tagged pipes that are not in Links.
            ObjectIdCollection Lines = new ObjectIdCollection();
            #region erase hydraulics
            foreach (HydraulicLink link in Links)
            {
                link.ClearHydraulicData();
                Lines.Add(link.Pipe.ObjID);
            }
            // Entities tagged with this valve's application name that carry pipe XData but are not
            // in Links get their hydraulic data and label cleared.
            foreach (ObjectId item in GetAllEntities())
            {
                if (XData.HasAppName(item, ZALBENEX_AppName.PIPE) && !Lines.Contains(item))
                {
                    HydraulicLink link = new HydraulicLink(item);
                    link.ClearHydraulicData();
                    link.Pipe.ClearLabel();
                }
            }
            #endregion
            //run velocity check
            if (!SizeForVelocity(defaultPipe, maxVelocity))
            {
                // Velocity sizing has already alerted the user, so no pressure sizing, labels or
                // designator are produced.
                return;
            }
            // Recomputes pressure on every link, since starting from index 0 covers all of Links.
            ApplyDownStreamPressure(Links[0]);
            // Example: a source pressure of 50 with allowableLossFactor 0.2 allows a loss of 10,
            // so every downstream node must stay at or above 40.
            var allowedPressureLoss = SourceLink.UpstreamNode.Pressure * allowableLossFactor;
            var minPressure = SourceLink.UpstreamNode.Pressure - allowedPressureLoss;
            var minRoutePressure = Links.Min(ln => ln.DownstreamNode.Pressure);
            var pressureFlag = minRoutePressure >= minPressure;
            if (!pressureFlag)
            {
                // Routes are sized longest first, measured by the greatest hydraulic length on
                // each, so the longest path sets the larger diameters that shorter routes sharing
                // its links then keep.
                foreach (var route in _routes.OrderByDescending(r => r.Max(ln => ln.DownstreamNode.HydraulicLength)).ToList())
                {
                    var allowedRoutePressureLoss = allowedPressureLoss;
                    var pipeRouteLength = route.Max(ln => ln.DownstreamNode.HydraulicLength);
                    var pressureLossFactor = allowedPressureLoss / pipeRouteLength;
                    var minRoutePressureRoute = route.Min(ln => ln.DownstreamNode.Pressure);
                    var pressureRouteFlag = minRoutePressureRoute >= minPressure;
                    var routeUpsizedPipes = new List<HydraulicLink>();
                    PipeDefinition routeSmallestPipe = defaultPipe;
                    var failureFlag = false;
                    // Walks the route from its tip toward the valve.
                    for (int routeCounter = route.Count - 1; routeCounter >= 0; routeCounter--)
                    {
                        HydraulicLink dummy = route[routeCounter];
                        var dummyLength = dummy.DownstreamNode.HydraulicLength;
                        // Allowed loss per 100 units of pipe for this link: the remaining
                        // allowance spread over the distance from the valve to this link's
                        // downstream end. Example: 10 remaining at a node 250 from the valve gives
                        // 4.
                        var allowedFrictionFactor = allowedRoutePressureLoss / dummyLength * 100;

                        // Upsizes this link until its friction factor fits. The loop stops early
                        // once the route meets the minimum pressure, or after any upsize on this
                        // route has failed; each step recomputes pressures from this link outward.
                        while (dummy.FrictionFactor > allowedFrictionFactor && !failureFlag && !pressureRouteFlag)
                        {
                            var sizeSuccess = PipeFactory.UpsizePipe(dummy.Pipe);
                            if (sizeSuccess)
                            {
                                dummy.CalculateHazenLoss();
                                ApplyDownStreamPressure(dummy);
                                minRoutePressureRoute = route.Min(ln => ln.DownstreamNode.Pressure);
                                // routeSmallestPipe, despite its name, holds the widest definition
                                // chosen so far on this route.
                                if (dummy.Pipe.InnerDiameter > routeSmallestPipe.InnerDiameter) routeSmallestPipe = dummy.Pipe.PipeDefinition;
                            }
                            else
                            {
                                failureFlag = true;
                                Utililty.SetColor(dummy.Pipe.ObjID, 10);
                                MessageBox.Show("Error in Sizing Algorithm, couldn't size pipe large enough!", "Burp", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }

                        }
                        pressureRouteFlag = minRoutePressureRoute >= minPressure;
                        // The loss this link actually takes is charged against the allowance left
                        // for the links nearer the valve.
                        allowedRoutePressureLoss -= dummy.PressureLoss;
                        // A link nearer the valve than a wider one is raised to that width, so
                        // diameters never shrink going toward the valve along a route.
                        if (dummy.Pipe.InnerDiameter < routeSmallestPipe.InnerDiameter)
                        {
                            dummy.Pipe.InheritProperties(routeSmallestPipe);
                            dummy.CalculateHazenLoss();
                            ApplyDownStreamPressure(dummy);
                            routeUpsizedPipes.Add(dummy);
                        }
                    }


                    // Pressures are recomputed for the whole network after each route, and the
                    // overall check is redone; later routes still run, but their upsizing loop
                    // stops once the route meets the minimum.
                    ApplyDownStreamPressure(Links[0]);
                    minRoutePressure = Links.Min(ln => ln.DownstreamNode.Pressure);
                    pressureFlag = minRoutePressure >= minPressure;
                }

            }
            if (!pressureFlag)
            {
                MessageBox.Show("Error in Sizing Algorithm! min calculated pressure: " + minRoutePressure.ToString("f2") + ", min Allowed pressure: " + minPressure.ToString("F2"), "Burp", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            LabelPipes(defaultPipe);
            #region Write to drawing labels
            // Drawing output happens only when MakeLayer reports success for the lateral label
            // layer; all writes share one locked transaction committed at the end.
            if (Utililty.MakeLayer(ZALBENEX_Settings.LatLabelLayer, ZALBENEX_Settings.LatLabelColor))
            {
                using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
                {
                    foreach (var link in Links)
                    {
                        // A link ending at a sprinkler writes that sprinkler's node results into
                        // the sprinkler's XData.
                        if (link.DownStreamSprinkID != ObjectId.Null)
                        {
                            Sprinkler sprink = new Sprinkler(link.DownStreamSprinkID);
                            SprinklerNode sprinkNode = new SprinklerNode(sprink, link.DownstreamNode);
                            XData.WriteXData(sprink.ObjID, sprinkNode.SaveTypedValueList());
                        }
                        // Only links carrying flow get the valve tag, size and hydraulic data.
                        // Each pipe is grouped with its property block and flow arrow when either
                        // is shown, and zero-flow links get a leader note instead.
                        if (link.Flow > 0)
                        {
                            Utililty.WriteValveIDXdata(link.Pipe.ObjID, ValveHandle);
                            link.Pipe.WritePipeSizeData();
                            link.WriteHydraulicData();
                            int primeColor = link.ColorByVelocity();
                            var groupIDs = new ObjectIdCollection();
                            groupIDs.Add(link.Pipe.ObjID);
                            if (ZALBENEX_Settings.ShowPipeProp)
                            {
                                var propertyID = link.ShowProperties(ValveHandle, tr, 256);
                                AttachedIDs.Add(propertyID);
                                groupIDs.Add(propertyID);
                            }
                            if (ZALBENEX_Settings.ShowFlowArrow)
                            {
                                var flowArrow = link.ShowFlowArrow(ValveHandle, tr, primeColor, 0.05);
                                groupIDs.Add(flowArrow);
                                AttachedIDs.Add(flowArrow);
                            }
                            if (groupIDs.Count > 1) Utililty.CreateAnonymousGroup(groupIDs, "ZALBENEX_LAT");
                        }
                        else
                        {
                            Utililty.MleaderNote(link.DownstreamNode.Position, "Zero flow sprinkler lateral found?");
                        }
                    }
                    tr.Commit();
                }
            }
            #endregion
            // The source link carries the total zone flow, which becomes the valve's flow shown by
            // the designator.
            RCV.Flow = Links[0].Flow;
            var designatorPt = RCV.Position;
            AttachedIDs.Add(RCV.ShowDesignator(designatorPt));
        }
        /// <summary>
        /// Sizes like SizeFromDefaultPipe, then tries to win back pipe size on each route. An
        /// upsize failure stops work only on the current link and shows no message box. Labels and
        /// data are written for every link regardless of flow.
        /// </summary>
        public void AggressiveSizeFromDefaultPipe(PipeDefinition defaultPipe, double maxVelocity, double allowableLossFactor, bool showProperties)
        {
            ObjectIdCollection Lines = new ObjectIdCollection();
            #region erase hydraulics
            foreach (HydraulicLink link in Links)
            {
                link.ClearHydraulicData();
                Lines.Add(link.Pipe.ObjID);
            }

            foreach (ObjectId item in GetAllEntities())
            {
                if (XData.HasAppName(item, ZALBENEX_AppName.PIPE) && !Lines.Contains(item))
                {
                    HydraulicLink link = new HydraulicLink(item);
                }
            }

            #endregion
            //run velocity check
            if (!SizeForVelocity(defaultPipe, maxVelocity))
            {
                return;
            }
            ApplyDownStreamPressure(Links[0]);
            var allowedPressureLoss = SourceLink.UpstreamNode.Pressure * allowableLossFactor;
            var minPressure = SourceLink.UpstreamNode.Pressure - allowedPressureLoss;
            var minRoutePressure = Links.Min(ln => ln.DownstreamNode.Pressure);
            var pressureFlag = minRoutePressure >= minPressure;
            if (!pressureFlag)
            {
                foreach (var route in _routes.OrderByDescending(r => r.Max(ln => ln.DownstreamNode.HydraulicLength)).ToList())
                {
                    var allowedRoutePressureLoss = allowedPressureLoss;
                    var pipeRouteLength = route.Max(ln => ln.DownstreamNode.HydraulicLength);
                    var pressureLossFactor = allowedPressureLoss / pipeRouteLength;
                    var minRoutePressureRoute = route.Min(ln => ln.DownstreamNode.Pressure);
                    var pressureRouteFlag = minRoutePressureRoute >= minPressure;
                    var routeUpsizedPipes = new List<int>();
                    PipeDefinition routeSmallestPipe = defaultPipe;
                    for (int routeCounter = route.Count - 1; routeCounter >= 0; routeCounter--)
                    {
                        HydraulicLink dummy = route[routeCounter];
                        // failureFlag is reset for each link here, so one link that cannot be
                        // upsized does not stop upsizing of the links nearer the valve.
                        var failureFlag = false;
                        var dummyLength = dummy.DownstreamNode.HydraulicLength;
                        var allowedFrictionFactor = allowedRoutePressureLoss / dummyLength * 100;

                        while (dummy.FrictionFactor > allowedFrictionFactor && failureFlag == false && !pressureRouteFlag)
                        {
                            var sizeSuccess = PipeFactory.UpsizePipe(dummy.Pipe);
                            if (sizeSuccess)
                            {
                                dummy.CalculateHazenLoss();
                                ApplyDownStreamPressure(dummy);
                                minRoutePressureRoute = route.Min(ln => ln.DownstreamNode.Pressure);
                                if (dummy.Pipe.InnerDiameter > routeSmallestPipe.InnerDiameter) routeSmallestPipe = dummy.Pipe.PipeDefinition;
                            }
                            else
                            {
                                failureFlag = true;
                            }

                        }
                        pressureRouteFlag = minRoutePressureRoute >= minPressure;
                        allowedRoutePressureLoss -= dummy.PressureLoss;
                        if (dummy.Pipe.InnerDiameter < routeSmallestPipe.InnerDiameter)
                        {
                            dummy.Pipe.InheritProperties(routeSmallestPipe);
                            dummy.CalculateHazenLoss();
                            ApplyDownStreamPressure(dummy);
                            // Records the route index of each link raised to match a wider pipe
                            // further out, ordered from the tip toward the valve.
                            routeUpsizedPipes.Add(routeCounter);
                        }
                    }

                    // For each matched link, while the route meets the minimum pressure, tries one
                    // size smaller on the next link out along the route. The smaller size is kept
                    // if the route still passes; otherwise the previous definition is restored and
                    // no further downsizing is tried on this route.
                    foreach (var ID in routeUpsizedPipes)
                    {
                        ApplyDownStreamPressure(Links[0]);
                        minRoutePressureRoute = route.Min(ln => ln.DownstreamNode.Pressure);
                        pressureRouteFlag = minRoutePressureRoute >= minPressure;
                        if (pressureRouteFlag)
                        {
                            var downstreamLink = route[ID + 1];
                            var downStreamPipeDef = downstreamLink.Pipe.PipeDefinition;
                            var resizeSucces = PipeFactory.DownsizePipe(downstreamLink.Pipe);
                            if (resizeSucces)
                            {
                                downstreamLink.CalculateHazenLoss();
                                ApplyDownStreamPressure(Links[0]);
                                minRoutePressureRoute = route.Min(ln => ln.DownstreamNode.Pressure);
                            }
                            pressureRouteFlag = minRoutePressureRoute >= minPressure;
                            if (pressureRouteFlag)
                            {
                                Active.WriteMessage("\nLink Aggressively downsized: " + downstreamLink.ToString());
                                Active.WriteMessage("\nminRoutePressure:" + minRoutePressureRoute.ToString("F2"));
                            }
                            else
                            {
                                downstreamLink.Pipe.InheritProperties(downStreamPipeDef);
                                downstreamLink.CalculateHazenLoss();
                                break;
                            }

                        }
                    }
                    // Recalculates all pressures, which also applies any definition restored
                    // above, before the overall check.
                    ApplyDownStreamPressure(Links[0]);
                    minRoutePressure = Links.Min(ln => ln.DownstreamNode.Pressure);
                    minRoutePressureRoute = route.Min(ln => ln.DownstreamNode.Pressure);
                    pressureFlag = minRoutePressure >= minPressure;
                }

            }
            if (!pressureFlag)
            {
                MessageBox.Show("Error in Sizing Algorithm! min calculated pressure: " + minRoutePressure.ToString("f2") + ", min Allowed pressure: " + minPressure.ToString("F2"), "Burp", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            LabelPipes(defaultPipe);
            #region Write to drawing labels
            if (Utililty.MakeLayer(ZALBENEX_Settings.LatLabelLayer, ZALBENEX_Settings.LatLabelColor))
            {
                using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
                {
                    // Unlike SizeFromDefaultPipe, every link is tagged and written here whatever
                    // its flow, with no note for zero-flow laterals.
                    foreach (var link in Links)
                    {
                        Utililty.WriteValveIDXdata(link.Pipe.ObjID, ValveHandle);
                        link.Pipe.WritePipeSizeData();
                        link.WriteHydraulicData();
                        int primeColor = link.ColorByVelocity();
                        var groupIDs = new ObjectIdCollection();
                        groupIDs.Add(link.Pipe.ObjID);
                        if (ZALBENEX_Settings.ShowPipeProp)
                        {
                            var propertyID = link.ShowProperties(ValveHandle, tr, 256);
                            AttachedIDs.Add(propertyID);
                            groupIDs.Add(propertyID);
                        }
                        if (ZALBENEX_Settings.ShowFlowArrow)
                        {
                            var flowArrow = link.ShowFlowArrow(ValveHandle, tr, primeColor, 0.05);
                            groupIDs.Add(flowArrow);
                            AttachedIDs.Add(flowArrow);
                        }
                        if (groupIDs.Count > 1) Utililty.CreateAnonymousGroup(groupIDs, "ZALBENEX_LAT");
                    }
                    // Sprinkler node results are written in a second pass over the links that end
                    // at a sprinkler.
                    foreach (var link in Links.Where(ln => ln.DownStreamSprinkID != ObjectId.Null))
                    {
                        SprinklerNode sprinkNode = new SprinklerNode(new Sprinkler(link.DownStreamSprinkID), link.DownstreamNode);
                        XData.WriteXData(link.DownStreamSprinkID, sprinkNode.SaveTypedValueList());
                    }
                    tr.Commit();
                }
            }
            #endregion
            RCV.Flow = Links[0].Flow;
            var designatorPt = RCV.Position;
            AttachedIDs.Add(RCV.ShowDesignator(designatorPt));
        }

        /// <summary>
        /// For each route, labels the first link when it is not the default pipe or LabelLastPipe
        /// is set. It then labels both sides of every change of pipe ID along the route and clears
        /// the label of a link matching the one before it. Example: with default 1 and sizes 1.5,
        /// 1.5, 1, 1, the first link is labelled, the second cleared and then labelled again when
        /// the third differs, the third labelled only if LabelSmallestPipe is set, and the fourth
        /// cleared.
        /// </summary>
        private void LabelPipes(PipeDefinition defaultPipe)
        {
            if (Utililty.MakeLayer(ZALBENEX_Settings.LatLabelLayer, ZALBENEX_Settings.LatLabelColor))
            {
                using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
                {
                    foreach (var route in _routes)
                    {
                        var smallestLink = route[0];
                        if (smallestLink.Pipe.ID != defaultPipe.ID || ZALBENEX_Settings.LabelLastPipe)
                        {
                            AttachedIDs.Add(smallestLink.Pipe.ShowLabel(tr, ZALBENEX_Settings.LatLabelLayer, ValveHandle));

                        }
                        Pipe smallestPipe = smallestLink.Pipe;
                        foreach (var link in route.Skip(1))
                        {
                            if (link.Pipe.ID != smallestPipe.ID)
                            {
                                if (link.Pipe.ID != defaultPipe.ID || ZALBENEX_Settings.LabelSmallestPipe)
                                {
                                    AttachedIDs.Add(link.Pipe.ShowLabel(tr, ZALBENEX_Settings.LatLabelLayer, ValveHandle));
                                }
                                if (smallestPipe.ID != defaultPipe.ID || ZALBENEX_Settings.LabelSmallestPipe)
                                {
                                    AttachedIDs.Add(smallestPipe.ShowLabel(tr, ZALBENEX_Settings.LatLabelLayer, ValveHandle));
                                }

                            }
                            else
                            {
                                link.Pipe.ClearLabel();
                            }
                            smallestPipe = link.Pipe;
                        }
                    }
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Resets every link to the default pipe, then upsizes each until its velocity is below
        /// maxVelocity. The first link that cannot be upsized far enough is colored 1 and the user
        /// is alerted. Returning false stops the caller before any pressure sizing, and links
        /// handled earlier keep their new sizes.
        /// </summary>
        private bool SizeForVelocity(PipeDefinition defaultPipe, double maxVelocity)
        {
            for (int linkcounter = Links.Count - 1; linkcounter >= 0; linkcounter--)
            {
                var dummy = Links[linkcounter];
                dummy.Pipe.InheritProperties(defaultPipe);
                dummy.CalculateHazenLoss();
                var failureFlag = false;
                while (dummy.Velocity >= maxVelocity && !failureFlag)
                {
                    var sizeSuccess = PipeFactory.UpsizePipe(dummy.Pipe);
                    if (sizeSuccess)
                    {
                        dummy.CalculateHazenLoss();
                    }
                    else failureFlag = true;
                }
                if (failureFlag)
                {
                    Active.AlertUser("Sizing Error", "Error sizing pipe large enough for velocity, is the pipe class correct?");
                    Utililty.SetColor(dummy.Pipe.ObjID, 1);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Recomputes friction loss for each link on its current pipe sizes and writes the results.
        /// Each pipe is colored by velocity, or by pipe size when colorByVelocity is false, and the
        /// pipes and valve are tagged with the valve handle before the designator is refreshed. No
        /// upsizing happens here.
        /// </summary>
        public void CalculateHydraulics(bool colorByVelocity = true)
        {
            #region Write to drawing labels
            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (var link in Links)
                {
                    link.CalculateHazenLoss();
                    link.WriteHydraulicData();
                    int primeColor = 256;
                    if (colorByVelocity) primeColor = link.ColorByVelocity();
                    else primeColor = link.Pipe.ColorBySize();
                    var groupIDs = new ObjectIdCollection();
                    groupIDs.Add(link.Pipe.ObjID);
                    if (ZALBENEX_Settings.ShowPipeProp)
                    {
                        var propertyID = link.ShowProperties(ValveHandle, tr, 256);
                        groupIDs.Add(propertyID);
                    }
                    if (ZALBENEX_Settings.ShowFlowArrow)
                    {
                        var flowArrow = link.ShowFlowArrow(ValveHandle, tr, primeColor, 0.05);
                        groupIDs.Add(flowArrow);
                    }
                    Utililty.SetColor(link.Pipe.ObjID, primeColor);
                    if (groupIDs.Count > 1) Utililty.CreateAnonymousGroup(groupIDs, "ZALBENEX_LAT");
                    Utililty.WriteValveIDXdata(link.Pipe.ObjID, ValveHandle);
                }
                tr.Commit();
            }
            RCV.Flow = Links[0].Flow;
            RCV.ShowDesignator(RCV.Position);
            Utililty.WriteValveIDXdata(RCV.ObjID, ValveHandle);
            #endregion
        }


        /// <summary>
        /// Recalculates pressure on the given link and every link after it in Links, reading
        /// link.ID as an index. Children are appended after their parents, so this reaches
        /// everything downstream of the link, and passing Links[0] covers the whole network.
        /// </summary>
        private void ApplyDownStreamPressure(HydraulicLink link)
        {
            for (int counter = link.ID; counter < Links.Count; counter++)
            {
                Links[counter].CalculatePressure();
            }
        }

        public void HandleShoutOut()
        {
            foreach (var link in Links)
            {

            }
        }
        private void EraseExtras(bool eraseLabels)
        {
            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (ObjectId objID in GetAllEntities())
                {
                    var ent = tr.GetObject(objID, OpenMode.ForRead);
                    if (ent is MLeader && eraseLabels)
                    {
                        ent.UpgradeOpen();
                        ent.Erase();
                    }
                    if (ent is BlockReference)
                    {
                        var blkRef = (BlockReference)ent;
                        if ((blkRef.Name.Equals("IR-designator", StringComparison.OrdinalIgnoreCase) && eraseLabels) || blkRef.Name.Equals("IR-PipeProps", StringComparison.OrdinalIgnoreCase))
                        {
                            ent.UpgradeOpen();
                            ent.Erase();
                        }
                    }
                    if (XData.ReadInt(objID, ZALBENEX_AppName.FLOW_ARROW) > 0)
                    {
                        ent.UpgradeOpen();
                        ent.Erase();
                    }
                }
                tr.Commit();
            }
        }

        private void ResetEntities()
        {
            foreach (ObjectId objID in GetAllEntities())
            {
                Utililty.ClearValveIDXdata(objID);
                if (XData.ReadInt(objID, ZALBENEX_AppName.SPRINKLER_LATERAL_PIPE) > 0)
                {
                    Utililty.SetColor(objID, 256);
                    XData.DeleteXData(objID, ZALBENEX_AppName.HYDRO_PROPS);
                }

            }
        }

        /// <summary>
        /// Basic search for all entities that have this network's valveID attached via XData
        /// </summary>
        /// <returns>Objectid array of entities attached</returns>
        public ObjectId[] GetAllEntities()
        {
            // Filters on the XData application name alone, so any entity in the drawing registered
            // with this valve's name is selected; a status other than OK, as when nothing matches,
            // returns an empty array.
            TypedValue[] filterValues = new TypedValue[1]{
                        new TypedValue((int)DxfCode.ExtendedDataRegAppName, ValveIDApp)};
            PromptSelectionResult result = Active.Editor.SelectAll(new SelectionFilter(filterValues));
            if (result.Status != PromptStatus.OK) return new ObjectId[0];
            return result.Value.GetObjectIds();
        }
    }
}
