/*
 * Models hydraulic network elements (junction nodes, pumps and reservoirs) that are tied to block
 * references in the drawing. It moves their values between xdata, result buffers, label blocks and
 * EPANET-style delimited text lines. A HydraulicNode can be built from a saved result buffer, from
 * a block's object id (reading its position and node xdata), or from a bare point.
 * SaveToResultBuffer, the ResultBuffer constructor and ReadPropertiesFromXData share one
 * nine-value layout: app name, handle, ID, pressure, required pressure, demand, elevation, pattern
 * and hydraulic length. ShowNodeLabel erases the label whose handle is stored on the node before
 * inserting a new one. The pump and reservoir types each format their own input line.
 */
using System.Collections.Generic;
using Teigha.Runtime;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.AutoCAD_Extensions;

namespace ZALBENEX.Hydraulic
{
    /// <summary>
    /// Junction node whose Pressure of -1 means no pressure has been computed; WriteXData relies on
    /// that marker.
    /// </summary>
    public class HydraulicNode
    {
        public string ID { get; set; }
        public double Pressure { get; set; }
        public double RequiredPressure { get; set; }
        public double Demand { get; set; }
        public double Elevation { get; set; }
        public string Pattern { get; set; }
        public double HydraulicLength { get; set; }  // for elevation pressure head

        public Point3d Position { get; set; }
        public ObjectId ObjId { get; set; }

        public HydraulicNode()
        {

        }

        /// <summary>
        /// Expects the SaveToResultBuffer layout, with the app name at index 0 and values at
        /// indexes 1 to 8. If the handle does not resolve, the remaining fields are left unread. In
        /// that case ObjId stays Null, Demand and Elevation stay 0, Pressure stays -1, and ID and
        /// Pattern stay null.
        /// </summary>
        public HydraulicNode(ResultBuffer rBuf)
        {
            ObjId = ObjectId.Null;
            Demand = 0;
            Pressure = -1;
            Elevation = 0;

            string handle = rBuf.AsArray()[1].Value.ToString();
            ObjId = Utililty.GetObjectIDFromHandle(handle);

            if (ObjId != ObjectId.Null)
            {
                ID = rBuf.AsArray()[2].Value as string;
                Pressure = double.Parse(rBuf.AsArray()[3].Value.ToString());
                RequiredPressure = double.Parse(rBuf.AsArray()[4].Value.ToString());
                Demand = double.Parse(rBuf.AsArray()[5].Value.ToString());
                Elevation = double.Parse(rBuf.AsArray()[6].Value.ToString());
                Pattern = rBuf.AsArray()[7].Value as string;
                HydraulicLength = double.Parse(rBuf.AsArray()[8].Value.ToString());

                using (LockedTransaction Locked_Tr = Active.Document.TransactionManager.StartLockedTransaction())
                {
                    // The true argument also opens erased objects. Position is only set when the
                    // object is a block reference.
                    BlockReference br = Locked_Tr.GetObject(ObjId, OpenMode.ForRead, true) as BlockReference;
                    if (br != null)
                        Position = br.Position;
                    Locked_Tr.Commit();
                }
            }
        }

        /// <summary>
        /// ObjId is reset to Null when the id is not a block reference, so callers can test ObjId
        /// to see whether construction worked.
        /// </summary>
        public HydraulicNode(ObjectId objID)
        {
            ObjId = objID;
            bool good = false;

            using (LockedTransaction t = Active.Document.TransactionManager.StartLockedTransaction())
            {
                BlockReference br = t.GetObject(objID, OpenMode.ForRead, true) as BlockReference;
                if (br != null)
                {
                    Position = br.Position;
                    good = true;

                }
                t.Commit();
            }

            if (!good)
            {
                ObjId = ObjectId.Null;
                return;
            }


            // read node xdata
            TypedValueList xdata = XData.ReadXData(objID, ZALBENEX_AppName.EPANET_NODE);
            // Properties are read only when there are exactly nine values. Otherwise they keep
            // defaults, and Pressure stays 0 rather than the -1 used by the other constructors.
            if (xdata.Count == 9)
                ReadPropertiesFromXData(xdata);
        }

        /// <summary>
        /// No drawing object is attached, so WriteXData, ClearXData and the xdata reads have
        /// nothing to act on.
        /// </summary>
        public HydraulicNode(Point3d pt)
        {
            Position = pt;
            ObjId = ObjectId.Null;
            Demand = 0;
            Pressure = -1;
            Elevation = 0;
        }

        /// <summary>
        /// Demand is written only when it is positive, and pressure only when it is not -1. Each
        /// value goes under its own app name, so a zero demand leaves any earlier demand entry in
        /// place.
        /// </summary>
        public void WriteXData()
        {
            if (ObjId != ObjectId.Null && Demand > 0)
            {
                ResultBuffer rb = new ResultBuffer(
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.EPANET_DEMAND),
                    new TypedValue(XData.CODE_REAL, Demand));
                XData.WriteXData(ObjId, rb);
            }
            if (ObjId != ObjectId.Null && Pressure != -1)
            {
                ResultBuffer rb = new ResultBuffer(
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.EPANET_PRESSURE),
                    new TypedValue(XData.CODE_REAL, Pressure));
                XData.WriteXData(ObjId, rb);
            }
        }

        /// <summary>
        /// Removes both entries that WriteXData may have added; the EPANET_NODE record is left
        /// alone.
        /// </summary>
        public void ClearXData()
        {
            if (ObjId != ObjectId.Null)
            {
                XData.DeleteXData(ObjId, ZALBENEX_AppName.EPANET_DEMAND);
                XData.DeleteXData(ObjId, ZALBENEX_AppName.EPANET_PRESSURE);
            }
        }

        public ObjectId ShowNodeLabel(int color = 5, double blockScale = 0.15)
        {
            // Red when computed pressure falls short of the required pressure (as the palette's node
            // grid marks it), e.g. required 30, pressure 25 gives 5.
            if ((RequiredPressure - Pressure) > 0)
                color = 1;  // red

            // A stored handle must be longer than two characters before it is looked up. The old
            // label is then erased so that redrawing does not stack labels.
            string handle = XData.ReadString(ObjId, ZALBENEX_AppName.NODE_LABEL_HANDLE);
            if (handle.Length > 2)
            {
                ObjectId prevLabel = handle.GetObjectIDFromHandle();
                if (prevLabel != ObjectId.Null)
                    prevLabel.Erase();
            }

            ObjectId blkId = Blocks.AddBlockDef("IR-NodeLabel");

            var atts = new Dictionary<string, string>(7);
            atts.Add("NODEID", ID);
            string dem = Demand.ToString("F1") + " GPM";
            atts.Add("DEMAND", dem);
            string press = Pressure.ToString("F2") + "PSI";
            atts.Add("PRESSURE", press);

            // For example, a drawing scale of 40 with the default blockScale of 0.15 gives a
            // uniform block scale of 6.
            double scaleFactor = Active.DrawingScale * blockScale;
            Scale3d scale = new Scale3d(scaleFactor);

            // If the layer cannot be made or the block definition is Null, the method returns
            // ObjectId.Null. The previous label has already been erased by then.
            if (Utililty.MakeLayer(ZALBENEX_Settings.HydraulicPropertyLayer, color: 7, print: true))
                if (blkId != ObjectId.Null)
                {
                    Point3d pt = Position;
                    double rot = 0;
                    string objHandle = ObjId.GetHandle().ToString();

                    // The label stores the node's handle, and the node then stores the label's
                    // handle under NODE_LABEL_HANDLE. This two-way link lets the next call find
                    // and erase the label.
                    ResultBuffer rb = new ResultBuffer(
                        new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.NODE_LABEL_BLOCK),
                        new TypedValue(XData.CODE_STRING, objHandle));

                    ObjectId id = Blocks.InsertBlockAtPoint(blkId, pt, scale, rot, ZALBENEX_Settings.HydraulicPropertyLayer, atts, rb, color);
                    Handle hNew = id.GetHandle();
                    ResultBuffer rb2 = new ResultBuffer(
                        new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.NODE_LABEL_HANDLE),
                        new TypedValue(XData.CODE_STRING, hNew.ToString()));
                    XData.WriteXData(ObjId, rb2);
                    return id;
                }
            return ObjectId.Null;
        }

        /// <summary>
        /// With a tab delimiter, ID "J1", elevation 12.5, demand 3 and pattern "P1", this gives
        /// "J1\t12.50\t3.00\tP1". A null Pattern leaves the last field empty.
        /// </summary>
        public string EPANetJunctionString(string dl)
        {
            return ID + dl + Elevation.ToString("F2") + dl + Demand.ToString("f2") + dl + Pattern;
        }

        /// <summary>
        /// Reports the required pressure beside the computed one, so a shortfall shows as Pressure
        /// below RequiredPressure.
        /// </summary>
        public string ReportString(string dl)
        {
            return ID + dl + Demand.ToString("F2") + dl + Pressure.ToString("F2") + dl + RequiredPressure.ToString("F2");
        }

        /// <summary>
        /// The value order must match the indexes read by the ResultBuffer constructor and by
        /// ReadPropertiesFromXData.
        /// </summary>
        public ResultBuffer SaveToResultBuffer()
        {
            return new ResultBuffer(
                new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.EPANET_NODE),
                new TypedValue(XData.CODE_STRING, ObjId.GetHandle().ToString()),
                new TypedValue(XData.CODE_STRING, ID),
                new TypedValue(XData.CODE_REAL, Pressure),
                new TypedValue(XData.CODE_REAL, RequiredPressure),
                new TypedValue(XData.CODE_REAL, Demand),
                new TypedValue(XData.CODE_REAL, Elevation),
                new TypedValue(XData.CODE_STRING, Pattern),
                new TypedValue(XData.CODE_REAL, HydraulicLength));
        }

        /// <summary>
        /// Reads indexes 2 to 8 of a list already checked to hold nine values; index 0 is the app
        /// name and index 1 the handle.
        /// </summary>
        private void ReadPropertiesFromXData(TypedValueList xdata)
        {
            ID = xdata[2].Value as string;
            Pressure = double.Parse(xdata[3].Value.ToString());
            RequiredPressure = double.Parse(xdata[4].Value.ToString());
            Demand = double.Parse(xdata[5].Value.ToString());
            Elevation = double.Parse(xdata[6].Value.ToString());
            Pattern = xdata[7].Value as string;
            HydraulicLength = double.Parse(xdata[8].Value.ToString());
        }
    }


    /// <summary>
    /// Pump link between two node IDs, with free-form key and value pairs appended to its input
    /// line.
    /// </summary>
    public class HydraulicPump
    {
        public string ID { get; set; }
        public string StartNode { get; set; }
        public string EndNode { get; set; }
        public ObjectId ObjID;
        public Dictionary<string, string> Properties;	// column names and values

        public string EPANetInputLine(string DL)
        {
            string result = ID + DL + StartNode + DL + EndNode;
            // Properties must be set before this call. With DL " ", ID "P1", nodes "N1" and "N2",
            // and one pair HEAD and C1, the result is "P1 N1 N2 HEAD C1;".
            foreach (KeyValuePair<string, string> kv in Properties)
                result = result + DL + kv.Key + DL + kv.Value;
            result = result + ";";
            return result;
        }

    }

    /// <summary>
    /// The reservoir keeps its own Id and ObjID beside the inherited ID and ObjId. The
    /// parameterless base constructor runs, so the inherited node values are not filled from the
    /// drawing.
    /// </summary>
    public class HydraulicReservoir : HydraulicNode
    {
        public bool IsActive { get; set; }
        public string Id { get; set; }

        public string EntityHandle { get; set; }

        public double Head { get; set; }
        public string PatternID { get; set; }
        public ObjectId ObjID { get; }

        /// <summary>
        /// Head comes from RESERVOIR xdata, and the reservoir counts as active whenever the
        /// ACTIVE_POC app name is present. Id and PatternID are not set here and must be assigned
        /// before EPANetInputLine is called.
        /// </summary>
        public HydraulicReservoir(ObjectId id)
        {
            ObjID = id;
            Head = XData.ReadFloat(ObjID, ZALBENEX_AppName.RESERVOIR);
            IsActive = XData.HasAppName(ObjID, ZALBENEX_AppName.ACTIVE_POC);
            EntityHandle = ObjID.GetHandle().ToString();

            using (LockedTransaction Locked_Tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                BlockReference br = Blocks.GetBlockRef(id, Locked_Tr);
                if (br != null)
                {

                    Position = br.Position;
                }
                Locked_Tr.Commit();
            }
        }


        public string EPANetInputLine(string DL)
        {
            return Id + DL + Head.ToString("F2") + DL + PatternID;
        }

        /// <summary>
        /// Activity is marked only by the presence of the ACTIVE_POC entry, and deactivating
        /// deletes that entry. IsActive is updated after the xdata change so it matches what the
        /// constructor would read.
        /// </summary>
        public void SetActive(bool active)
        {
            if (active)
            {
                TypedValueList rb = new TypedValueList(
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.ACTIVE_POC),
                    new TypedValue(XData.CODE_INT, 1));
                XData.WriteXData(ObjID, rb);
            }
            else
                XData.DeleteXData(ObjID, ZALBENEX_AppName.ACTIVE_POC);

            IsActive = active;
        }

    }

}
