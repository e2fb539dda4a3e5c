/*
 * Models one pipe of a hydraulic network as a link between an upstream node and a downstream node.
 * It computes friction loss, velocity and pressure for that link, then stores and draws the
 * results on the pipe's drawing entity. A link is built either from a pipe and two nodes or from
 * an entity id. When built from an entity id, the nodes and last results are rebuilt from the
 * HYDRO_PROPS extended data that WriteHydraulicData saves in the same order. CalculateHazenLoss
 * sets loss and velocity from Flow and then calls CalculatePressure to carry the upstream pressure
 * down the link. Each Show method erases the previous block found through a handle kept on the
 * pipe, inserts a new one and writes its handle back, so repeated calls replace a display rather
 * than stack it.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Teigha.Geometry;
using GeometryExtensions;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.Irrigation;
using Teigha.DatabaseServices;

namespace ZALBENEX.Hydraulic
{
    /// <summary>
    /// Most read-only properties forward to Pipe or to the nodes, so those must be set before
    /// reading them; the parameterless constructor leaves all three null.
    /// </summary>
    public class HydraulicLink
    {
        [Browsable(false)]
        public Pipe Pipe { get; set; } //The Pipe object
        public int ID { get; set; } //a unique number for each pipe in the model. Not ObjectID.

        [Browsable(false)]
        public string Handle { get; set; }

        /// <summary>
        /// Backs Velocity. It is set by CalculateHazenLoss, restored from extended data index 1 and
        /// read by ColorByVelocity to pick a colour.
        /// </summary>
        protected double velocity; //The pipe's velocity.  Pipe velocity does not need to be recalculated on each iteration

        [Browsable(false)]
        public HydraulicNode UpstreamNode { get; set; }
        [Browsable(false)]
        public HydraulicNode DownstreamNode { get; set; }

        public string PipeClass { get { return Pipe.PipeClass; } }
        public string NominalSize { get { return Pipe.NominalSize; } }

        [Description("HLInner Diameter")]
        [Category("Dimensions")]
        [ReadOnly(true)]
        public double InnerDiameter { get { return Pipe.InnerDiameter; } }

        [Description("Outer Diameter")]
        [Category("Dimensions")]
        [ReadOnly(true)]
        public double OuterDiameter { get { return Pipe.OuterDiameter; } }

        [Description("DisplayLength")]
        [Category("Dimensions")]
        [ReadOnly(true)]
        public string Length { get { return Pipe.Length.ToString("F2"); } }

        [Description("Roughness")]
        [Category("Dimensions")]
        [ReadOnly(true)]
        public string Roughness { get { return Pipe.Roughness.ToString("F0"); } }

        /// <summary>
        /// Not used by the loss calculation here. EPANetPipeString writes it as it stands, so the
        /// default 0 appears as "0".
        /// </summary>
        public double MinorLoss; //include all minor losses for the pipe here

        [Category("Hydraulics")]
        [ReadOnly(true)]
        public double Flow { get; set; }

        [Category("Hydraulics")]
        [ReadOnly(true)]
        public double Velocity { get { return velocity; } set { velocity = value; } }

        [Category("Hydraulics")]
        [ReadOnly(true)]
        public double FrictionFactor { get; set; }

        /// <summary>
        /// Set by CalculateHazenLoss or CalculatePressureLoss, and read by CalculatePressure.
        /// </summary>
        [Browsable(false)]
        public double PressureLoss { get; set; } //PSI, Negative is gain

        [Category("Hydraulics")]
        [ReadOnly(true)]
        public double StartPressure { get { return UpstreamNode.Pressure; } }

        [Category("Hydraulics")]
        [ReadOnly(true)]
        public double EndPressure { get { return DownstreamNode.Pressure; } }

        public HydraulicLink(){}

        /// <summary>
        /// Creates new SprinklerNodes at the two points with zero demand and no sprinkler attached;
        /// ID stays 0.
        /// </summary>
        public HydraulicLink(Pipe myPipe, Point3d upstreamPoint, Point3d downstreamPoint)
        {
            Pipe = myPipe;
            UpstreamNode = new SprinklerNode(upstreamPoint);
            DownstreamNode = new SprinklerNode(downstreamPoint);
        }

        public HydraulicLink(Pipe myPipe, HydraulicNode upstreamNode, HydraulicNode downstreamNode, int id)
        {
            Pipe = myPipe;
            UpstreamNode = upstreamNode;
            DownstreamNode = downstreamNode;
            ID = id;
        }

        //z = -1, upstream point = end 
        public HydraulicLink(ObjectId id)
        {
            // Nodes and results are filled only when Pipe.ID is above -1 and HYDRO_PROPS holds
            // exactly ten values, the application name plus nine data values. Otherwise both nodes
            // stay null.
            Pipe = new Pipe(id);

            if (Pipe.ID > -1)
            {
                using (Transaction tr = Active.Document.TransactionManager.StartTransaction())
                {
                    List<TypedValue> values = XData.ReadXData(id, ZALBENEX_AppName.HYDRO_PROPS);

                    if (values.Count == 10)
                    {
                        // Opened even if erased. The curve's start and end points give the node
                        // positions.
                        Curve pipe = tr.GetObject(id, OpenMode.ForRead, true) as Curve;

                        //downstream arrow == 1, upstream arrow == -1
                        if ((short)values[3].Value == 1)
	                    {
                            UpstreamNode = new SprinklerNode(pipe.StartPoint);
                            DownstreamNode = new SprinklerNode(pipe.EndPoint);
	                    }
                        else
	                    {
                            UpstreamNode = new SprinklerNode(pipe.EndPoint);
                            DownstreamNode = new SprinklerNode(pipe.StartPoint);
	                    }

                        // Indices follow the order WriteHydraulicData writes: 1 velocity, 2
                        // friction factor, 4 downstream pressure, 5 flow, 6 downstream hydraulic
                        // length, 7 upstream pressure, 8 upstream demand, 9 upstream hydraulic
                        // length.
                        velocity = (double)values[1].Value;
                        FrictionFactor = (double)values[2].Value;
                        DownstreamNode.Pressure = (double)values[4].Value;
                        Flow = (double)values[5].Value;
                        DownstreamNode.HydraulicLength = (double)values[6].Value;
                        UpstreamNode.Pressure = (double)values[7].Value;
                        UpstreamNode.Demand = (double)values[8].Value;
                        UpstreamNode.HydraulicLength = (double)values[9].Value;
                    }
                    // Committed whether or not the data was found, since only reads happen inside.
                    tr.Commit();
                }
            }
        }

        public void CalculatePressure()
        {
            // A negative PressureLoss raises the downstream pressure. Example: upstream 60 and
            // loss 4.5 give 55.5.
            DownstreamNode.Pressure = UpstreamNode.Pressure - PressureLoss;
        }

        public void CalculatePressureLoss()
        {
            // Swaps the nodes so the higher pressure becomes upstream, keeping the loss at zero or
            // above. Example: upstream 40 and downstream 50 are swapped, giving a loss of 10.
            if (DownstreamNode.Pressure > UpstreamNode.Pressure)
            {
                HydraulicNode temp = UpstreamNode;
                UpstreamNode = DownstreamNode;
                DownstreamNode = temp;
            }

            PressureLoss = UpstreamNode.Pressure - DownstreamNode.Pressure;
        }

        public void CalculateHazenLoss()
        {
            // A roughness or diameter near zero would divide by zero, and a near-zero length gives
            // no loss, so all results are zeroed. CalculatePressure is skipped on this path, which
            // leaves the downstream pressure untouched.
            if ((Pipe.Roughness < 0.0000000001) 
                || (Pipe.InnerDiameter < 0.0000000001) 
                || (Pipe.Length < 0.0000000001))
            {
                PressureLoss = 0.0;
                FrictionFactor = 0.0;
                velocity = 0.0;
                return;
            }

            const double multiplier = 0.2083;
            double fact1 = Math.Pow((100.0 / Pipe.Roughness), (1.852));
            // Flow is raised to a fractional power, so a negative Flow gives NaN.
            double prod1 = Math.Pow(Flow, (1.852));
            double pow1 = Math.Pow(Pipe.InnerDiameter, 4.8655);
            
            FrictionFactor = prod1 * (multiplier * fact1 / pow1) * 0.433;
            // The friction factor applies per 100 units of length. Example: a pipe 250 long has a
            // loss of 2.5 times FrictionFactor.
            PressureLoss = FrictionFactor * (Pipe.Length / 100);

            double v1 = 0.4085 * Flow;
            double v2 = Math.Pow(Pipe.InnerDiameter,2.0);

            // Example: Flow 10 with inner diameter 1.0 gives v1 = 4.085 and v2 = 1, so the
            // velocity is 4.085.
            velocity = v1 / v2;

            // Applies the new loss at once so DownstreamNode.Pressure matches it.
            CalculatePressure();
        }

        public ObjectId ShowProperties(string valveHandle, Transaction tr, int velocityColor = 256)
        {
            // Brings the downstream pressure up to date before it is shown.
            CalculatePressure();

            //delete the previous properties display for this pipe
            string handle = XData.ReadString(Pipe.ObjID, ZALBENEX_AppName.PROP_HANDLE);
            // A stored handle of two characters or fewer is treated as none. The old block is
            // erased even when the new one cannot be inserted below.
            if (handle.Length > 2)
            {
                ObjectId oldProps = Utililty.GetObjectIDFromHandle(handle);
                if (oldProps != ObjectId.Null)
                {
                    Utililty.Erase(oldProps);
                }
            }

            ObjectId block = Blocks.AddBlockDef("IR-PipeProps");
            
            // Keys are the block's attribute tags. "#.##" drops trailing zeros, so 3.456 shows as
            // 3.46, 2.5 as 2.5, and 0 shows no digits.
            Dictionary<string, string> propValues = new Dictionary<string, string>(7);
            propValues.Add("FLOW", Flow.ToString("#.##") + " GPM");
            propValues.Add("VELOCITY", Velocity.ToString("#.##") + " FPS");
            propValues.Add("LINKID", "" + ID);
            propValues.Add("PIPESIZE", Pipe.NominalSize.ToString() + "\" " + Pipe.PipeClass);
            // Only the downstream node's hydraulic length is shown.
            propValues.Add("HYDRAULIC_LENGTH", DownstreamNode.HydraulicLength.ToString("#.#") + "'");
            propValues.Add("UPSTREAM_PRESSURE", UpstreamNode.Pressure.ToString("#.##") + " PSI");
            propValues.Add("PRESSURELOSS", PressureLoss.ToString("#.##") + " PSI");
            propValues.Add("DOWNSTREAM_PRESSURE", DownstreamNode.Pressure.ToString("#.##") + " PSI");

            // Example: drawing scale 40 gives a block scale of 6.
            double scaleFactor = Active.DrawingScale * 0.15;
            Scale3d scale = new Scale3d(scaleFactor, scaleFactor, scaleFactor);

            // Nothing is inserted, and ObjectId.Null is returned, when MakeLayer returns false or
            // the block definition is missing.
            if (Utililty.MakeLayer(ZALBENEX_Settings.HydraulicPropertyLayer, 7) && block != ObjectId.Null)
            {
                // Placed a third of the way along the pipe, for example at 30 along a pipe 90
                // long.
                double placement = Pipe.Length / 3.0;
                double rotation = 0.0;//We will calculate this from the tangent

                Curve curve = tr.GetObject(Pipe.ObjID, OpenMode.ForRead, true) as Curve;
                
                if (curve == null)
                {
                    return ObjectId.Null;
                }

                Point3d blockInsert = curve.GetPointAtDist(placement);
                try
                {
                    // Rotation follows the tangent at the insert point. If the derivative call
                    // throws, the block keeps rotation 0.
                    rotation = curve.GetFirstDerivative(blockInsert).RadsFromXAxis();
                }
                catch (Exception) { }

                ObjectId insertID = Blocks.InsertBlockAtPoint(block, blockInsert, scale, rotation, ZALBENEX_Settings.HydraulicPropertyLayer, propValues, 
                    null, velocityColor);

                //"IR-PipeProps"
                if (valveHandle.Length > 1)
                {
                    TypedValueList tvl = Utililty.GetCombinedValveIDxData(valveHandle);
                    tvl.Add(XData.CODE_APPNAME, ZALBENEX_AppName.PIPE_PROP_BLOCK);
                    tvl.Add(XData.CODE_STRING, 42);
                    XData.WriteXData(insertID, tvl);
                }

                // Save the block insert's handle to the original pipe
                Handle propHandle = Utililty.GetHandle(insertID);
                ResultBuffer rb = new ResultBuffer
                (
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.PROP_HANDLE),
                    new TypedValue(XData.CODE_STRING, propHandle.ToString())
                );

                // Kept under PROP_HANDLE so the next call and ClearHydraulicData can find and
                // erase this block.
                XData.WriteXData(Pipe.ObjID, rb);

                return insertID;
            }
            return ObjectId.Null;
        }

        /// <summary>
        /// Follows the same steps as ShowProperties, but with fewer attributes, an "L"-prefixed ID
        /// and a caller-set scale. It makes no CalculatePressure call and keeps its handle under
        /// LINK_LABEL_HANDLE. Example: the default blockScale 0.3 at drawing scale 40 gives a scale
        /// of 12.
        /// </summary>
        public ObjectId ShowLinkLabel(string valveHandle, Transaction tr, int velocityColor = 256, double blockScale = 0.3)
        {
            //delete the previous link label for this pipe
            string handle = XData.ReadString(Pipe.ObjID, ZALBENEX_AppName.LINK_LABEL_HANDLE);
            if (handle.Length > 2)
            {
                ObjectId oldLabel = Utililty.GetObjectIDFromHandle(handle);
                if (oldLabel != ObjectId.Null)
                {
                    Utililty.Erase(oldLabel);
                }
            }

            ObjectId block = Blocks.AddBlockDef("IR-LinkLabel");

            Dictionary<string, string> propValues = new Dictionary<string, string>(7);
            propValues.Add("FLOW", Flow.ToString("#.##") + " GPM");
            propValues.Add("VELOCITY", Velocity.ToString("#.##") + " FPS");
            propValues.Add("LINKID", "L" + ID);
            propValues.Add("PIPESIZE", Pipe.NominalSize.ToString() + "\" " + Pipe.PipeClass);
            
            double scaleFactor = Active.DrawingScale * blockScale;
            Scale3d scale = new Scale3d(scaleFactor, scaleFactor, scaleFactor);

            if (Utililty.MakeLayer(ZALBENEX_Settings.HydraulicPropertyLayer, 7) && block != ObjectId.Null)
            {
                double placement = Pipe.Length / 3.0;

                Curve curve = tr.GetObject(Pipe.ObjID, OpenMode.ForRead, true) as Curve;
                
                if (curve == null)
                {
                    return ObjectId.Null;
                }

                Point3d blockInsert = curve.GetPointAtDist(placement);
                double rotation = 0.0;//We will calculate this from the tangent
                try
                {
                    rotation = curve.GetFirstDerivative(blockInsert).RadsFromXAxis();
                }
                catch (Exception) { }


                // The label carries the pipe's handle under LINK_LABEL_BLOCK, which ties it back
                // to its pipe.
                string pipeHandle = Utililty.GetHandle(Pipe.ObjID).ToString();
                ResultBuffer rb = new ResultBuffer
                (
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.LINK_LABEL_BLOCK),
                    new TypedValue(XData.CODE_STRING, pipeHandle)
                );
                ObjectId insertID = Blocks.InsertBlockAtPoint(block, blockInsert, scale, rotation, 
                    ZALBENEX_Settings.HydraulicPropertyLayer, propValues, rb, velocityColor);

                if (valveHandle.Length > 1)
                {
                    TypedValueList tvl = Utililty.GetCombinedValveIDxData(valveHandle);
                    tvl.Add(XData.CODE_APPNAME, ZALBENEX_AppName.PIPE_PROP_BLOCK);
                    tvl.Add(XData.CODE_STRING, 42);
                    XData.WriteXData(insertID, tvl);
                }

                // Save the block insert's handle to the original pipe
                Handle propHandle = Utililty.GetHandle(insertID);
                ResultBuffer rb2 = new ResultBuffer
                (
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.LINK_LABEL_HANDLE),
                    new TypedValue(XData.CODE_STRING, propHandle.ToString())
                );

                // Lets the next call find and erase this label before drawing a new one.
                XData.WriteXData(Pipe.ObjID, rb2);

                return insertID;
            }
            return ObjectId.Null;
        }

        /// <summary>
        /// Draws a direction arrow at the middle of the pipe. Pipes 3 long or shorter, or a false
        /// result from MakeLayer, get no arrow and return ObjectId.Null.
        /// </summary>
        public ObjectId ShowFlowArrow(string valveHandle, Transaction tr, int colorIndex = 256, double arrowScale = 0.05)
        {
            //delete the previous arrow for this pipe
            string handle = XData.ReadString(Pipe.ObjID, ZALBENEX_AppName.ARROW_HANDLE);
            if (handle.Length > 2)
            {
                ObjectId oldArrow = Utililty.GetObjectIDFromHandle(handle);
                if(oldArrow != ObjectId.Null)
                {
                    Utililty.Erase(oldArrow);
                }
            }
            
            if (Utililty.MakeLayer(ZALBENEX_Settings.FlowArrowLayer, 2, false)
                    && Pipe.Length > 3)
            {
                Curve curve = tr.GetObject(Pipe.ObjID, OpenMode.ForRead, true) as Curve;
                
                if (curve == null)
                {
                    return ObjectId.Null;
                }

                // The middle distance is turned into a curve parameter so the point and the
                // tangent come from the same spot. Here the derivative call is not wrapped in a
                // try.
                double placement = curve.GetParameterAtDistance(Pipe.Length / 2);

                Point3d pt = curve.GetPointAtParameter(placement);
                double ang = curve.GetFirstDerivative(placement).RadsFromXAxis();

                // Turns the arrow half a turn when the downstream node is nearer the curve's end
                // point than its start point.
                if (DownstreamNode.Position.DistanceTo(curve.EndPoint) < DownstreamNode.Position.DistanceTo(curve.StartPoint))
                {
                    ang += Math.PI;
                }

               
                ObjectId block = Blocks.AddBlockDef("ZALBENEX_FLOWARROW");
                if (block == ObjectId.Null)
                {
                    return ObjectId.Null;
                }

                // Example: drawing scale 40 with the default 0.05 gives an arrow scale of 2.
                double arrowRatio = Active.DrawingScale * arrowScale; //This scales the arrow size to the drawing scale

                Scale3d scale = new Scale3d(arrowRatio);
                ObjectId insertID = Blocks.InsertBlockAtPoint(block, pt, scale, ang, ZALBENEX_Settings.FlowArrowLayer,
                    null, null, colorIndex);

                Handle arrowHandle = Utililty.GetHandle(insertID);
                ResultBuffer rb = new ResultBuffer
                (
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.FLOW_ARROW),
                    new TypedValue(XData.CODE_STRING, arrowHandle.ToString())
                );
                // The arrow stores its own handle under FLOW_ARROW, and the pipe stores the same
                // handle under ARROW_HANDLE below.
                XData.WriteXData(insertID, rb);

                Utililty.WriteValveIDXdata(insertID, valveHandle);

                //save the handle back to teh pipe
                ResultBuffer rb2 = new ResultBuffer
                (
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.ARROW_HANDLE),
                    new TypedValue(XData.CODE_STRING, arrowHandle.ToString())
                );
                XData.WriteXData(Pipe.ObjID, rb2);

                return insertID;
            }

            return ObjectId.Null;
        }

        public void WriteHydraulicData()
        {
            // Updates the downstream pressure first so the saved value agrees with the upstream
            // pressure and the loss.
            CalculatePressure();

            // Save the simulation results to the extended data of the flow line
            int hlDir = -1;
            // hlDir is -1 only when the upstream node lies within 0.0001 of the pipe's end point.
            if (UpstreamNode.Position.DistanceTo(Pipe.EndPoint) > 0.0001)
            {
                hlDir = 1;
            }

            // The ObjectId constructor reads these ten values back by index, so their order must
            // stay in step with that reader.
            ResultBuffer rb = new ResultBuffer
            (
                new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.HYDRO_PROPS),
                new TypedValue(XData.CODE_REAL, Velocity),
                new TypedValue(XData.CODE_REAL, FrictionFactor),
                new TypedValue(XData.CODE_INT, hlDir),
                new TypedValue(XData.CODE_REAL, DownstreamNode.Pressure),
                new TypedValue(XData.CODE_REAL, Flow),
                new TypedValue(XData.CODE_REAL, DownstreamNode.HydraulicLength),
                new TypedValue(XData.CODE_REAL, UpstreamNode.Pressure),
                new TypedValue(XData.CODE_REAL, UpstreamNode.Demand),
                new TypedValue(XData.CODE_REAL, UpstreamNode.HydraulicLength)
            );

            XData.WriteXData(Pipe.ObjID, rb);
        }

        public void ClearHydraulicData()
        {
            // Removes the saved results, then erases the arrow and property block whose handles
            // the pipe holds.
            XData.DeleteXData(Pipe.ObjID, ZALBENEX_AppName.HYDRO_PROPS);
            Utililty.EraseSubEntity(Pipe.ObjID, ZALBENEX_AppName.ARROW_HANDLE);
            Utililty.EraseSubEntity(Pipe.ObjID, ZALBENEX_AppName.PROP_HANDLE);
        }

        public int ColorByVelocity()
        {
            // Each later test overrides the earlier one, so the highest threshold passed wins.
            // Example: velocity 4.5 gives 40, exactly 5 gives 10, and exactly 1 still gives 150.
            int colorIndex = 150;
            if (velocity > 1)
                colorIndex = 110;
            if (velocity > 2)
                colorIndex = 55;
            if (velocity > 3)
                colorIndex = 60;
            if (velocity > 4)
                colorIndex = 40;
            if (velocity >= 5)
                colorIndex = 10;
            Utililty.SetColor(Pipe.ObjID, colorIndex);
            return colorIndex;
        }

        public override string ToString()
        {
            // Recomputes the downstream pressure as a side effect of building the text.
            CalculatePressure();
            return "ID:" + ID + ", Size:" + Pipe.NominalSize + ", FLOW:" + Flow.ToString("F1") + ", Velocity:" + Velocity.ToString("F1")  + ", FF:" + FrictionFactor.ToString("F2");
                                    
        }

        /// <summary>
        /// Builds one pipe line with fields in the order of the header below. Example: ID 7,
        /// delimiter ",", length 100, diameter 1.5 and roughness 150 give
        /// "L7,&lt;up&gt;,&lt;down&gt;,100.00,1.500,150.000,0,OPEN".
        /// </summary>
        public string EPANetPipeString(string DL)//dl is delimiter
        {
            string handle = Utililty.GetHandle(Pipe.ObjID).ToString();
            //;ID              Node1           Node2           Length      Diameter    Roughness   Minor Loss  Status
            return "L" + ID + DL + UpstreamNode.ID + DL + DownstreamNode.ID + DL + Pipe.Length.ToString("F2") + DL + Pipe.InnerDiameter.ToString("F3") + DL +
                Pipe.Roughness.ToString("F3") + DL + MinorLoss + DL + "OPEN";

        }

        public string ReportString(string dl)
        {
            string ustr = UpstreamNode.Pressure.ToString("F2");
            string dstr = DownstreamNode.Pressure.ToString("F2");
            // The drop is taken from the node pressures, not from PressureLoss, so it reflects
            // whatever the nodes hold now.
            string pstr = (UpstreamNode.Pressure - DownstreamNode.Pressure).ToString("F2");
            
            // Length is already formatted to two decimals. A space follows the velocity, ahead of
            // the pressure fields.
            string r = string.Format("L{0}{1}{2}{3}{4}{5}{6} ", ID, dl, Length, dl, Flow.ToString("F2"), dl,
                Velocity.ToString("F2"));

            r += string.Format("{0}{1}{2}{3}{4}{5}", dl, ustr, dl, dstr, dl, pstr);
                
            return r;
        }

        /// <summary>
        /// Returns links that touch this link's downstream node at either end within Active.Fuzz(),
        /// skipping any link on the same pipe entity. Links that feed into the same point are
        /// included too.
        /// </summary>
        public List<HydraulicLink> DownstreamLinks(List<HydraulicLink> linksToCheck)
        {
            List<HydraulicLink> ret = new List<HydraulicLink>();
            
            foreach (HydraulicLink l in linksToCheck)
            {
                if(l.Pipe.ObjID == this.Pipe.ObjID)
                {
                    continue;
                }
                if((l.UpstreamNode.Position.DistanceTo(DownstreamNode.Position) < Active.Fuzz())
                    || (l.DownstreamNode.Position.DistanceTo(DownstreamNode.Position) < Active.Fuzz()))
                {
                    ret.Add(l);
                }
            }

            return ret;
        }

        /// <summary>
        /// Joins addLink's pipe onto this one and extends this link to addLink's far end. Returns
        /// false when either entity id is null or the join yields no object.
        /// </summary>
        public bool MergeWith(HydraulicLink addLink)
        {
            if(this.Pipe.ObjID == ObjectId.Null || addLink.Pipe.ObjID == ObjectId.Null)
            {
                return false;
            }

            // The MAIN_PIPE and PIPE xdata are read before the join because the joined entity is a
            // new object that carries none of it.
            TypedValueList rb = XData.ReadXData(this.Pipe.ObjID, ZALBENEX_AppName.MAIN_PIPE);
            rb.AddRange(XData.ReadXData(this.Pipe.ObjID, ZALBENEX_AppName.PIPE));
            ObjectId newObj = Utililty.JoinPolylines(this.Pipe.ObjID, addLink.Pipe.ObjID);
            if(newObj == ObjectId.Null)
            {
                return false;
            }

            XData.WriteXData(newObj, rb);
            // The link now wraps the joined entity, and ClearHydraulicData then drops any results
            // and displays on it.
            this.Pipe = new Pipe(newObj);

            this.ClearHydraulicData();

            // The new downstream node is the end of addLink away from the shared point. If neither
            // end of addLink touches this downstream node, the node is left as it was and true is
            // still returned.
            if((addLink.UpstreamNode.Position.DistanceTo(this.DownstreamNode.Position) < Active.Fuzz()))
            {
                this.DownstreamNode = addLink.DownstreamNode;
            }
            else if((addLink.DownstreamNode.Position.DistanceTo(this.DownstreamNode.Position) < Active.Fuzz()))
            {
                this.DownstreamNode = addLink.UpstreamNode;
            }
            return true;
        }

    }
}
