/*
 * Models one pipe segment of an irrigation network as a link between an upstream and a downstream
 * node. It computes Hazen-Williams friction loss, velocity and downstream pressure from the link's
 * Flow and its Pipe's dimensions. Results persist as extended data on the pipe's drawing entity:
 * WriteHydraulicData stores them and the ObjectId constructor reads them back in the same slot
 * order. Each Show method erases the annotation block whose handle the pipe already stores,
 * inserts a fresh block on the pipe curve, then records the new handle on the pipe. SprinklerNode
 * supplies the node objects the links connect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.Irrigation;
using GeometryExtensions;
using Active = ZALBENEX.AutodeskUtility.Autodesk_Get;
using Utililty = ZALBENEX.AutodeskUtility.Autodesk_Get;
using ZALBENEX.TransformStartup;

namespace ZALBENEX.Hydraulic
{
    /// <summary>
    /// Pressure results live on the node objects, not on the link. When neighbouring links share
    /// one node object, CalculatePressure writing this link's DownstreamNode.Pressure also changes
    /// the upstream pressure the next link reads.
    /// </summary>
    public class HydraulicLink
    {
        /// <summary>
        /// Browsable(false) keeps the node out of a PropertyGrid; StartPressure and EndPressure
        /// expose its pressure instead.
        /// </summary>
        [Browsable(false)]
        public HydraulicNode UpstreamNode { get; set; }

        [Browsable(false)]
        public HydraulicNode DownstreamNode { get; set; }

        /// <summary>
        /// Every dimension property below reads through Pipe, so they throw NullReferenceException
        /// while Pipe is unset.
        /// </summary>
        [Browsable(false)]
        public Pipe Pipe { get; set; }

        public int ID { get; set; }

        [Browsable(false)]
        public string Handle { get; set; }

        public string PipeClass
        {
            get
            {
                return Pipe.PipeClass;
            }
        }

        public string NominalSize
        {
            get
            {
                return Pipe.NominalSize;
            }
        }

        [Description("HLInner Diameter")]
        [Category("Dimensions")]
        [ReadOnly(true)]
        public double InnerDiameter
        {
            get
            {
                return Pipe.InnerDiameter;
            }
        }

        [Description("Outer Diameter")]
        [Category("Dimensions")]
        [ReadOnly(true)]
        public double OuterDiameter
        {
            get
            {
                return Pipe.OuterDiameter;
            }
        }

        /// <summary>
        /// Returned as text with two decimals, so ReportString can insert it as is.
        /// </summary>
        [Description("DisplayLength")]
        [Category("Dimensions")]
        [ReadOnly(true)]
        public string Length
        {
            get
            {
                return Pipe.Length.ToString("F2");
            }
        }

        [Description("Roughness")]
        [Category("Dimensions")]
        [ReadOnly(true)]
        public string Roughness
        {
            get
            {
                return Pipe.Roughness.ToString("F0");
            }
        }

        [Category("Hydraulics")]
        [ReadOnly(true)]
        public double Flow { get; set; }

		/// <summary>
		/// Protected backing field that the ObjectId constructor, CalculateHazenLoss and
		/// ColorByVelocity read or write directly, bypassing the Velocity setter.
		/// </summary>
		protected double velocity;
        [Category("Hydraulics")]
        [ReadOnly(true)]
        public double Velocity { get { return velocity; } set { velocity = value; } }

        [Category("Hydraulics")]
        [ReadOnly(true)]
        public double FrictionFactor { get; set; }

        /// <summary>
        /// Hidden from the grid; set by CalculateHazenLoss or CalculatePressureLoss and consumed by
        /// CalculatePressure.
        /// </summary>
        [Browsable(false)]
        public double PressureLoss { get; set; }

        /// <summary>
        /// Public field written as is into the minor-loss column of EPANetPipeString; nothing in
        /// this class sets it.
        /// </summary>
        public double MinorLoss;

        /// <summary>
        /// Both pressure properties read live node state, so they reflect the most recent
        /// CalculatePressure on this or any link sharing the node.
        /// </summary>
        [Category("Hydraulics")]
        [ReadOnly(true)]
        public double StartPressure { get { return UpstreamNode.Pressure; } }

        [Category("Hydraulics")]
        [ReadOnly(true)]
        public double EndPressure { get { return DownstreamNode.Pressure; } }

        /// <summary>
        /// Leaves Pipe and both nodes null, so the caller must assign them before using any
        /// pass-through property or calculation.
        /// </summary>
        public HydraulicLink()
        {

        }

        /// <summary>
        /// Creates two new SprinklerNode objects, so this link shares no node with any other link
        /// and its ID stays 0.
        /// </summary>
        public HydraulicLink(Pipe myPipe, Point3d upstreamPoint, Point3d downstreamPoint)
        {
            Pipe = myPipe;
            UpstreamNode = new SprinklerNode(upstreamPoint);
            DownstreamNode = new SprinklerNode(downstreamPoint);
        }

        /// <summary>
        /// Keeps the caller's node objects rather than copying them; this is what lets pressure
        /// flow from link to link.
        /// </summary>
        public HydraulicLink(Pipe myPipe, HydraulicNode upstreamNode, HydraulicNode downstreamNode, int id)
        {
            Pipe = myPipe;
            UpstreamNode = upstreamNode;
            DownstreamNode = downstreamNode;
            this.ID = id;
        }

        /// <summary>
        /// Rebuilds a link from a pipe entity. Hydraulic values are restored only when the
        /// HYDRO_PROPS extended data holds exactly ten values: the app name plus the nine that
        /// WriteHydraulicData writes. Otherwise the nodes stay null.
        /// </summary>
        public HydraulicLink(ObjectId id)
        {
            this.Pipe = new Pipe(id);
            if (Pipe.ID > -1)
            {
                using (Transaction tr = Active.Document.TransactionManager.StartTransaction())
                {
                    var xdata = XData.ReadXData(id, ZALBENEX_AppName.HYDRO_PROPS);
                    // Slot order here must match WriteHydraulicData: 1 velocity, 2 friction
                    // factor, 3 direction, 4 downstream pressure, 5 flow, 6 downstream hydraulic
                    // length, 7 upstream pressure, 8 upstream demand, 9 upstream hydraulic length.
                    if (xdata.Count == 10)
                    {
                        Curve cv = tr.GetObject(id, OpenMode.ForRead, true) as Curve;
                        // A direction of 1 means the upstream node was away from the curve end, so
                        // it sits at the start point. Any other value puts the upstream node at
                        // the end point.
                        if ((short)xdata[3].Value == 1)
                        {
                            UpstreamNode = new SprinklerNode(cv.StartPoint);
                            DownstreamNode = new SprinklerNode(cv.EndPoint);
                        }
                        else
                        {
                            UpstreamNode = new SprinklerNode(cv.EndPoint);
                            DownstreamNode = new SprinklerNode(cv.StartPoint);
                        }
                        this.velocity = (double)xdata[1].Value;
                        this.FrictionFactor = (double)xdata[2].Value;
                        DownstreamNode.Pressure = (double)xdata[4].Value;
                        this.Flow = (double)xdata[5].Value;
                        DownstreamNode.HydraulicLength = (double)xdata[6].Value;
                        UpstreamNode.Pressure = (double)xdata[7].Value;
                        UpstreamNode.Demand = (double)xdata[8].Value;
                        UpstreamNode.HydraulicLength = (double)xdata[9].Value;
                    }
                    // The transaction is only read from, and it is committed whether or not data
                    // was found.
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Example: upstream 50 psi with PressureLoss 3.03 sets downstream to 46.97. It overwrites
        /// whatever pressure the downstream node held before.
        /// </summary>
        public void CalculatePressure()
        {
            DownstreamNode.Pressure = UpstreamNode.Pressure - PressureLoss;
        }

        /// <summary>
        /// Derives the loss from two known node pressures instead of from pipe friction. If the
        /// downstream node is higher, the nodes are swapped first, so the loss is never negative.
        /// Example: upstream 40 and downstream 45 become upstream 45 and downstream 40, giving loss
        /// 5.
        /// </summary>
        public void CalculatePressureLoss()
        {
            if (DownstreamNode.Pressure > UpstreamNode.Pressure)
            {
                HydraulicNode Node = UpstreamNode;
                UpstreamNode = DownstreamNode;
                DownstreamNode = Node;
            }
            PressureLoss = UpstreamNode.Pressure - DownstreamNode.Pressure;
        }

        /// <summary>
        /// Hazen-Williams with Q in gallons per minute, inner diameter d in inches and roughness as
        /// the C factor. Head loss in feet per 100 feet is 0.2083·(100/C)^1.852·Q^1.852/d^4.8655,
        /// and multiplying by 0.433 turns feet of water into psi. FrictionFactor therefore holds
        /// psi per 100 feet.
        /// </summary>
        public void CalculateHazenLoss()
        {
            //Check for zero values...
            if (Pipe.Roughness < 1e-10 || Pipe.InnerDiameter < 1e-10 || Pipe.Length < 1e-10)
            {
                // On the zero guard, the method returns before CalculatePressure, so the
                // downstream node keeps its previous pressure.
                this.PressureLoss = 0;
                this.FrictionFactor = 0;
                this.velocity = 0;
                return;
            }

            double numerator = 0.2083 * Math.Pow(100 / Pipe.Roughness, 1.852);
            double nhalf = Math.Pow(this.Flow, 1.852);
            double innerD = Math.Pow(Pipe.InnerDiameter, 4.8655);
            // Example: C 150, Q 10, d 1 gives 71.12 · 0.0983 / 1 · 0.433 ≈ 3.03 psi per 100 feet,
            // so a 100-foot pipe loses about 3.03 psi.
            double pipeFrictionFactor = nhalf * (numerator / innerD) * 0.433;
            FrictionFactor = pipeFrictionFactor;
            PressureLoss = pipeFrictionFactor * (Pipe.Length / 100);
            double num = 0.4085 * Flow;
            double den = Math.Pow(Pipe.InnerDiameter, 2);
            // 0.4085·Q/d² gives feet per second for gallons per minute and inches; the example
            // above gives 4.085 fps.
            velocity = num / den;

            CalculatePressure();
        }

        /// <summary>
        /// Replaces the pipe's property block with a new one carrying flow, velocity, size,
        /// hydraulic length and pressures. It returns the new block's id, or ObjectId.Null when the
        /// layer or block definition can't be made or the pipe is not a Curve.
        /// </summary>
        public ObjectId ShowProperties(string valveHandle, Transaction tr, int velocityColor = 256)
        {
            // Recomputes downstream pressure first so that the DOWNSTREAM_PRESSURE attribute
            // agrees with PressureLoss.
            CalculatePressure();

            //Delete if previously made
            string existingHandle = XData.ReadString(Pipe.ObjID, ZALBENEX_AppName.PROP_HANDLE);
            // A stored handle of two characters or fewer is treated as absent, and nothing is
            // erased.
            if (existingHandle.Length > 2)
            {
                ObjectId oldPropBlockID = Utililty.GetObjectIDFromHandle(existingHandle);
                if (oldPropBlockID != ObjectId.Null)
                {
                    Utililty.Erase(oldPropBlockID);
                }
            }

            ObjectId blockID = Blocks.AddBlockDef("IR-PipeProps");
            var propertiesDict = new Dictionary<string, string>(7);
            // The custom format "#.##" prints nothing for zero, so zero flow shows as just " GPM".
            propertiesDict.Add("FLOW", Flow.ToString("#.##") + " GPM");
            propertiesDict.Add("VELOCITY", Velocity.ToString("#.##") + " FPS");
            propertiesDict.Add("LINKID", "" + ID);
            propertiesDict.Add("PIPESIZE", Pipe.NominalSize.ToString() + "\" " + Pipe.PipeClass);
            propertiesDict.Add("HYDRAULIC_LENGTH", DownstreamNode.HydraulicLength.ToString("#.#") + "'");
            propertiesDict.Add("UPSTREAM_PRESSURE", UpstreamNode.Pressure.ToString("#.##") + " PSI");
            propertiesDict.Add("PRESSURELOSS", PressureLoss.ToString("#.##") + " PSI");
            propertiesDict.Add("DOWNSTREAM_PRESSURE", DownstreamNode.Pressure.ToString("#.##") + " PSI");

            double realBlockScale = Active.DrawingScale * 0.15;
            var newScale = new Scale3d(realBlockScale, realBlockScale, realBlockScale);

            if (Utililty.MakeLayer(ZALBENEX_Settings.HydraulicPropertyLayer, 7, true) && blockID != ObjectId.Null)
            {
                // The block sits one third of the way along the pipe. This keeps it away from the
                // midpoint, where ShowFlowArrow places its arrow.
                double PositionAlongPipe = Pipe.Length / 3;
                double propertyBlockRotation = 0.0;

                Curve _pipelineCurve = tr.GetObject(Pipe.ObjID, OpenMode.ForRead, true) as Curve;
                if (_pipelineCurve == null)
                {
                    return ObjectId.Null;
                }
                Point3d insertPoint = _pipelineCurve.GetPointAtDist(PositionAlongPipe);
                try
                {
                    // The block is aligned with the pipe's tangent at that point. If the
                    // derivative call throws, the rotation stays 0.
                    propertyBlockRotation = _pipelineCurve.GetFirstDerivative(insertPoint).RadsFromXAxis();
                }
                catch (Exception)
                {

                }

                var newPropBlockID = Blocks.InsertBlockAtPoint(blockID, insertPoint, 
                    newScale, propertyBlockRotation, ZALBENEX_Settings.HydraulicPropertyLayer, 
                    propertiesDict, null, velocityColor);

                // Valve identification data is attached only when a valve handle of two or more
                // characters is given.
                if (valveHandle.Length > 1)
                {
                    var valveIDxdata = Utililty.GetCombinedValveIDxData(valveHandle);
                    valveIDxdata.Add(XData.CODE_APPNAME, ZALBENEX_AppName.PIPE_PROP_BLOCK);
                    valveIDxdata.Add(XData.CODE_STRING, 42);
                    XData.WriteXData(newPropBlockID, valveIDxdata);
                }

                Handle handle = Utililty.GetHandle(newPropBlockID);

                //Write ZALBENEX XDATA to Pipe
                var propHandleXdata = new ResultBuffer(new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.PROP_HANDLE),
                    new TypedValue(XData.CODE_STRING, handle.ToString()));
                // Storing the new handle under PROP_HANDLE is what lets the next call, or
                // ClearHydraulicData, find and erase this block.
                XData.WriteXData(Pipe.ObjID, propHandleXdata);

                return newPropBlockID;
            }
            return ObjectId.Null;
        }

        /// <summary>
        /// Same replace-then-record cycle as ShowProperties, but for the smaller link label under
        /// LINK_LABEL_HANDLE. It shows only flow, velocity, an L-prefixed ID and size, with a
        /// caller-chosen scale.
        /// </summary>
        public ObjectId ShowLinkLabel(string valveHandle, Transaction tr, int velocityColor = 256, double blockScale = 0.30)
        {

            //Delete if previously made
            string existingHandle = XData.ReadString(Pipe.ObjID, ZALBENEX_AppName.LINK_LABEL_HANDLE);
            if (existingHandle.Length > 2)
            {
                ObjectId oldBlockID = Utililty.GetObjectIDFromHandle(existingHandle);
                if (oldBlockID != ObjectId.Null)
                {
                    Utililty.Erase(oldBlockID);
                }
            }

            ObjectId blockID = Blocks.AddBlockDef("IR-LinkLabel");
            var propertiesDict = new Dictionary<string, string>(7);
            propertiesDict.Add("FLOW", Flow.ToString("#.##") + " GPM");
            propertiesDict.Add("VELOCITY", Velocity.ToString("#.##") + " FPS");
            // The L prefix matches the link IDs that EPANetPipeString and ReportString write.
            propertiesDict.Add("LINKID", "L" + ID);
            propertiesDict.Add("PIPESIZE", Pipe.NominalSize.ToString() + "\" " + Pipe.PipeClass);

            double realBlockScale = Active.DrawingScale * blockScale;
            var newScale = new Scale3d(realBlockScale, realBlockScale, realBlockScale);


            if (Utililty.MakeLayer(ZALBENEX_Settings.HydraulicPropertyLayer, 7, true) && blockID != ObjectId.Null)
            {
                double PositionAlongPipe = Pipe.Length / 3;

                Curve _pipelineCurve = tr.GetObject(Pipe.ObjID, OpenMode.ForRead, true) as Curve;
                if (_pipelineCurve == null)
                {
                    return ObjectId.Null;
                }
                Point3d insertPoint = _pipelineCurve.GetPointAtDist(PositionAlongPipe);
                double blockRotation = 0.0;

                try
                {
                    blockRotation = _pipelineCurve.GetFirstDerivative(insertPoint).RadsFromXAxis();
                }
                catch (Exception)
                {

                }

                string pipeHandle = Utililty.GetHandle(Pipe.ObjID).ToString();

                //Xdata for link
                ResultBuffer LinkLabel = new ResultBuffer(new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.LINK_LABEL_BLOCK),
                        new TypedValue(XData.CODE_STRING, pipeHandle));

                ObjectId labelID = Blocks.InsertBlockAtPoint(blockID, insertPoint, newScale,
                    blockRotation, ZALBENEX_Settings.HydraulicPropertyLayer, propertiesDict, LinkLabel, velocityColor);

                if (valveHandle.Length > 1)
                {
                    var valveIDxdata = Utililty.GetCombinedValveIDxData(valveHandle);
                    valveIDxdata.Add(XData.CODE_APPNAME, ZALBENEX_AppName.PIPE_PROP_BLOCK);
                    valveIDxdata.Add(XData.CODE_STRING, 42);
                    XData.WriteXData(labelID, valveIDxdata);
                }

                //Write ZALBENEX XDATA to Pipe
                Handle handle = Utililty.GetHandle(labelID);
                ResultBuffer propHandleXdata = new ResultBuffer(new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.LINK_LABEL_HANDLE),
                        new TypedValue(XData.CODE_STRING, handle.ToString()));
                XData.WriteXData(Pipe.ObjID, propHandleXdata);
                return labelID;
            }
            return ObjectId.Null;
        }

        /// <summary>
        /// Places a flow arrow at the pipe's midpoint and records its handle under ARROW_HANDLE.
        /// Pipes of length 3 or less get no arrow and return ObjectId.Null, though any old arrow is
        /// still erased first.
        /// </summary>
        public ObjectId ShowFlowArrow(string valveHandle, Transaction tr, int colorIndex = 256, double arrowScale = 0.05)
        {
            //Delete if previously made
            string existingHandle = XData.ReadString(Pipe.ObjID, ZALBENEX_AppName.ARROW_HANDLE);
            if (existingHandle.Length > 2)
            {
                ObjectId oldarrowID = Utililty.GetObjectIDFromHandle(existingHandle);
                if (oldarrowID != ObjectId.Null)
                {
                    Utililty.Erase(oldarrowID);
                }
            }

            if (Utililty.MakeLayer(ZALBENEX_Settings.FlowArrowLayer, 2, false) && Pipe.Length > 3)
            {
                Curve _pipelineCurve = tr.GetObject(Pipe.ObjID, OpenMode.ForRead, true) as Curve;
                if (_pipelineCurve == null)
                {
                    return ObjectId.Null;
                }

                // The midpoint is found by distance and then turned into a curve parameter, so the
                // point and the tangent come from the same parameter.
                double position = _pipelineCurve.GetParameterAtDistance(Pipe.Length / 2);
                Point3d insertPoint = _pipelineCurve.GetPointAtParameter(position);
                double flowRotation = _pipelineCurve.GetFirstDerivative(position).RadsFromXAxis();
                double distTo = DownstreamNode.Position.DistanceTo(_pipelineCurve.EndPoint);
                double distFrom = DownstreamNode.Position.DistanceTo(_pipelineCurve.StartPoint);
                // The tangent follows the curve's drawing direction. The rotation is turned half a
                // turn when the downstream node lies nearer the curve's end point than its start,
                // so the arrow's direction depends on which end is downstream.
                if (distTo < distFrom)
                {
                    flowRotation = flowRotation + Math.PI;
                }

                ObjectId blockID = Blocks.AddBlockDef("ZALBENEX_FLOWARROW");
                if (blockID == ObjectId.Null)
                {
                    return ObjectId.Null;
                }

                double realBlockScale = Active.DrawingScale * arrowScale;
                Scale3d myScale = new Scale3d(realBlockScale);

                Autodesk.AutoCAD.DatabaseServices.ObjectId arrowID = Blocks.InsertBlockAtPoint(blockID, insertPoint, myScale,
                    flowRotation, ZALBENEX_Settings.FlowArrowLayer, null, null, colorIndex);

                Handle handle = Utililty.GetHandle(arrowID);
                ResultBuffer arrowXdata = new ResultBuffer(new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.FLOW_ARROW),
                                new TypedValue(XData.CODE_STRING, handle.ToString()));
                // The arrow also stores its own handle under FLOW_ARROW, in addition to the copy
                // written onto the pipe below.
                XData.WriteXData(arrowID, arrowXdata);

                //Add valve ID eXdata to flow arrow
                Utililty.WriteValveIDXdata(arrowID, valveHandle);

                //Write ZALBENEX XDATA to Pipe
                ResultBuffer flowArrowXdata = new ResultBuffer(new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.ARROW_HANDLE),
                        new TypedValue(XData.CODE_STRING, handle.ToString()));
                XData.WriteXData(Pipe.ObjID, flowArrowXdata);

                return arrowID;
            }
            return ObjectId.Null;
        }

        /// <summary>
        /// Persists the results onto the pipe in the slot order the ObjectId constructor expects.
        /// It calls CalculatePressure first, so the stored downstream pressure is upstream pressure
        /// minus PressureLoss.
        /// </summary>
        public void WriteHydraulicData()
        {
            CalculatePressure();

            int direction = -1;
            // Direction stays -1 only when the upstream node lies within 0.0001 of the pipe's end
            // point. The HydraulicLink(ObjectId) constructor reads this flag back.
            if (UpstreamNode.Position.DistanceTo(Pipe.EndPoint) > 0.0001)
            {
                direction = 1;
            }

            var hydroXdata = new ResultBuffer(new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.HYDRO_PROPS),
                    new TypedValue(XData.CODE_REAL, Velocity),
                    new TypedValue(XData.CODE_REAL, FrictionFactor),
                    new TypedValue(XData.CODE_INT, direction),
                    new TypedValue(XData.CODE_REAL, DownstreamNode.Pressure),
                    new TypedValue(XData.CODE_REAL, Flow),
                    new TypedValue(XData.CODE_REAL, DownstreamNode.HydraulicLength),
                    new TypedValue(XData.CODE_REAL, UpstreamNode.Pressure),
                    new TypedValue(XData.CODE_REAL, UpstreamNode.Demand),
                    new TypedValue(XData.CODE_REAL, UpstreamNode.HydraulicLength));
            XData.WriteXData(Pipe.ObjID, hydroXdata);
        }

        /// <summary>
        /// Removes the stored results and erases the arrow and property block whose handles the
        /// pipe holds, leaving the pipe's size data intact.
        /// </summary>
        public void ClearHydraulicData()
        {
            XData.DeleteXData(Pipe.ObjID, ZALBENEX_AppName.HYDRO_PROPS);

            //Clear any pipe property blocks
            Utililty.EraseSubEntity(Pipe.ObjID, ZALBENEX_AppName.ARROW_HANDLE);
            Utililty.EraseSubEntity(Pipe.ObjID, ZALBENEX_AppName.PROP_HANDLE);
        }

        /// <summary>
        /// Each threshold overrides the one before it, so the highest band reached wins: up to 1.0
        /// gives 150, above 1.0 gives 110, above 2.0 gives 55, above 3.0 gives 60, above 4.0 gives
        /// 40, and 5.0 or more gives 10. Example: 4.0 exactly gives 60, because only the strict
        /// test against 3.0 passes.
        /// </summary>
        public int ColorByVelocity()
        {
            int colorNum = 150;
            if (velocity > 1.0)
            {
                colorNum = 110;
            }
            if (velocity > 2.0)
            {
                colorNum = 55;
            }
            if(velocity > 3.0)
            {
                colorNum = 60;
            }
            if (velocity > 4.0)
            {
                colorNum = 40;
            }
            if (velocity >= 5.0)
            {
                colorNum = 10;
            }
            // Sets the pipe entity's colour and also returns the index so callers can colour
            // annotations to match.
            Utililty.SetColor(Pipe.ObjID, colorNum);
            return colorNum;
        }

        public override string ToString()
        {
            // Calling ToString changes state, because it overwrites the downstream node's
            // pressure.
            CalculatePressure();
            return "ID:" + ID + ", Size:" + Pipe.NominalSize + ", FLOW:" + Flow.ToString("F1") +
                ", Velocity:" + Velocity.ToString("F1") + ", FF:" + FrictionFactor.ToString("F2");
        }

        /// <summary>
        /// Builds one row of the EPANET [PIPES] section, joined by the caller's delimiter, with the
        /// status fixed as OPEN. Node IDs come from the node objects, so linked nodes must already
        /// have IDs.
        /// </summary>
        public string EPANetPipeString(string DL)
        {
            string handle = Utililty.GetHandle(Pipe.ObjID).ToString();
            return ("L" + ID + DL +              //Link ID
                UpstreamNode.ID + DL +           //Upstream Node
                DownstreamNode.ID + DL +         //Downstream Node
                Pipe.Length.ToString("F2") + DL +  //Length
                Pipe.InnerDiameter.ToString("F3") + DL +//Diameter
                Pipe.Roughness.ToString("F3") + DL +  //Roughness
                MinorLoss + DL +            //Minor Loss
                "OPEN");                //Link Status
        }

        public string ReportString(string dl)
        {
            string startPressure = UpstreamNode.Pressure.ToString("F2");
            string endPressure = DownstreamNode.Pressure.ToString("F2");
            // The loss column comes from the node pressures, not from PressureLoss, so it reflects
            // any later change to the nodes.
            string lostPressure = (UpstreamNode.Pressure - DownstreamNode.Pressure).ToString("F2");
            return (string.Format("L{0}{1}{2}{3}{4}{5}{6} ", ID, dl, Length, dl, Flow.ToString("F2"), dl, Velocity.ToString("F2"))
                  + string.Format("{0}{1}{2}{3}{4}{5}", dl, startPressure, dl, endPressure, dl, lostPressure));
        }

        /// <summary>
        /// Finds links that touch this link's downstream point within the drawing tolerance,
        /// whether at their upstream or their downstream node. The pipe is matched by ObjID, so a
        /// second link object for the same pipe is also skipped. The continue statements add each
        /// link at most once.
        /// </summary>
        public List<HydraulicLink> DownstreamLinks(List<HydraulicLink> linksToCheck)
        {
            List<HydraulicLink> downstreamLinks = new List<HydraulicLink>();
            foreach (HydraulicLink hl in linksToCheck)
            {
                if (hl.Pipe.ObjID == this.Pipe.ObjID)
                {
                    continue;
                }
                if (hl.UpstreamNode.Position.DistanceTo(this.DownstreamNode.Position) < Active.Fuzz())
                {
                    downstreamLinks.Add(hl);
                    continue;
                }
                if (hl.DownstreamNode.Position.DistanceTo(this.DownstreamNode.Position) < Active.Fuzz())
                {
                    downstreamLinks.Add(hl);
                    continue;
                }
            }
            return downstreamLinks;
        }

        /// <summary>
        /// Joins addLink's pipe onto this one and keeps this link's PIPE extended data. It returns
        /// false if either id is null or the join fails, leaving this link unchanged.
        /// </summary>
        public bool MergeWith(HydraulicLink addLink)
        {
            if (this.Pipe.ObjID == ObjectId.Null || addLink.Pipe.ObjID == ObjectId.Null)
            {
                return false;
            }

            //Get XDATA from current link
            ResultBuffer pipeXdata = (ResultBuffer)XData.ReadXData(this.Pipe.ObjID, ZALBENEX_AppName.PIPE);

            ObjectId joinResult = Utililty.JoinPolylines(this.Pipe.ObjID, addLink.Pipe.ObjID);
            if (joinResult == ObjectId.Null)
            {
                return false;
            }

            //Write XDATA of first link to combined link
            XData.WriteXData(joinResult, pipeXdata);

            //Create a new pipeLink object for the two joined pipe links
            this.Pipe = new Pipe(joinResult);
            // Runs after Pipe is reassigned, so the clear acts on the joined entity.
            this.ClearHydraulicData(); //Units are no longer valid with joined pipes due to increased length.

            //Check for upstream/downstream node orientation
            if (addLink.UpstreamNode.Position.DistanceTo(this.DownstreamNode.Position) < Active.Fuzz())
            {
                //Position order should then be joined pipe start-> addLink.UpstreamNode pos == this.DownstreamNode.Pos -> addLink.DownstreamNode pos
                this.DownstreamNode = addLink.DownstreamNode;
            }

            else if (addLink.DownstreamNode.Position.DistanceTo(this.DownstreamNode.Position) < Active.Fuzz())
            {
                //Position order should then be joined pipe start-> this.DownstreamNode.Pos == addLink.DownstreamNode pos -> addLink.UpstreamNode.Pos
                this.DownstreamNode = addLink.UpstreamNode;
            }
            return true;
        }
    }

    /// <summary>
    /// Node at a sprinkler head or a bare point. Demand is the flow drawn there, and CalculatedFlow
    /// starts at 0.
    /// </summary>
    public class SprinklerNode : HydraulicNode
    {
        public ObjectId SprinkID { get; set; }
        public double CalculatedFlow { get; set; }

        /// <summary>
        /// Bare point node: no sprinkler, zero demand, and a pressure left at the base default.
        /// </summary>
        public SprinklerNode(Point3d position)
        {
            this.Position = position;
            this.Elevation = position.Z;
            this.Demand = 0;
            this.HydraulicLength = 0;
            this.SprinkID = ObjectId.Null;
            this.CalculatedFlow = 0.0;
        }

        /// <summary>
        /// Takes demand from the sprinkler's flow. If the sprinkler entity carries SPRINKLERNODE
        /// data, it restores pressure from slot 2, which matches the order in SaveTypedValueList.
        /// </summary>
        public SprinklerNode(Sprinkler spk)
        {
            this.Position = spk.Position;
            this.Elevation = spk.Position.Z;
            this.Demand = spk.Flow;
            this.HydraulicLength = 0;
            this.SprinkID = spk.ObjID;
            this.ObjId = spk.ObjID;
            this.CalculatedFlow = 0.0;
            if(XData.HasAppName(this.ObjId, ZALBENEX_AppName.SPRINKLERNODE))
            {
                TypedValueList sprinklerNode = XData.ReadXData(ObjId, ZALBENEX_AppName.SPRINKLERNODE);
                Pressure = (double)sprinklerNode[2].Value;
            }
            
        }

        /// <summary>
        /// Copies pressure from an existing node instead of reading the sprinkler's stored data.
        /// </summary>
        public SprinklerNode(Sprinkler spk, HydraulicNode node)
        {
            this.Position = spk.Position;
            this.Elevation = spk.Position.Z;
            this.Pressure = node.Pressure;
            this.Demand = spk.Flow;
            this.HydraulicLength = 0;
            this.SprinkID = spk.ObjID;
            this.ObjId = spk.ObjID;
            this.CalculatedFlow = 0.0;
        }

        /// <summary>
        /// Slot order is app name, elevation, pressure, calculated flow. The sprinkler constructor
        /// reads pressure back from index 2.
        /// </summary>
        public TypedValueList SaveTypedValueList()
        {
            return new TypedValueList
            {
                new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.SPRINKLERNODE),
                new TypedValue(XData.CODE_REAL, this.Elevation),
                new TypedValue(XData.CODE_REAL, this.Pressure),
                new TypedValue(XData.CODE_REAL, this.CalculatedFlow)
            };
        }
    }
}
