/*
 * Wraps a remote control valve block so that its hydraulic and scheduling values live in the
 * drawing's XData under the RCVALVE application name. The constructor loads these values from the
 * RCVALVE list first and then from the separate STATION_ID list. Every property setter, node
 * update or designator change writes the whole nine-entry list back at once through WriteXdata.
 * ShowDesignator derives a pipe size from the flow, then either updates an existing designator
 * block found by its stored handle or inserts a new one and records that block's handle.
 */
using System.Collections.Generic;

using ZALBENEX.AutoCAD_Extensions;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.Hydraulic;

using Teigha.Geometry;
using Teigha.DatabaseServices;

namespace ZALBENEX.Irrigation
{
    public class ControlValve : Valve
    {
        /// <summary>
        /// Backing fields for the properties below; the constructor and ReadFlowData assign them
        /// directly, so loading does not trigger WriteXdata.
        /// </summary>
        private double _area;
        private double _flow;
        private double _requiredDepth;

        /// <summary>
        /// Handle of the designator block reference as a string; an empty string means there is no
        /// designator, and ShowDesignator then inserts a new one.
        /// </summary>
        private string designatorHandle;

        public double RequiredPressure;
        public double AvailablePressure;
        public string ControllerID;
        public int StationNumber;
        public string WireID { get; set; }

        /// <summary>
        /// This valve's own handle, captured once in the constructor and written into each new
        /// designator's XData so the label points back to its valve.
        /// </summary>
        private string valveHandle;

        /// <summary>
        /// Each setter persists at once, so assigning Area, Flow and RequiredDepth one after
        /// another writes the XData three times.
        /// </summary>
        public double Area
        {
            get { return _area; }
            set
            {
                _area = value;
                WriteXdata();
            }
        }

        public double Flow
        {
            get { return _flow; }
            set
            {
                _flow = value;
                WriteXdata();
            }
        }

        public double RequiredDepth
        {
            get { return _requiredDepth; }
            set
            {
                _requiredDepth = value;
                WriteXdata();
            }
        }

        public ControlValve(ObjectId id) : base(id)
        {
            _area = 0;
            _flow = 0;
            _requiredDepth = 0;
            ControllerID = "";
            StationNumber = 0;
            WireID = "";

            designatorHandle = "";

            valveHandle = Utililty.GetHandle(id).ToString();

            // ReadStationData runs second, so a three-entry STATION_ID list overrides the
            // ControllerID and StationNumber taken from the RCVALVE list.
            ReadFlowData(id);

            ReadStationData(id);
        }

        private void ReadFlowData(ObjectId id)
        {
            // Index 0 holds the application name, in the same order WriteXdata uses, so the values
            // start at index 1.
            var xdata = XData.ReadXData(id, ZALBENEX_AppName.RCVALVE);

            // A four-entry list yields only area, flow and designator handle; lists of five to
            // seven entries are ignored, and the defaults stay.
            if (xdata.Count == 4)
            {
                _area = (double)xdata[1].Value;
                _flow = (double)xdata[2].Value;
                designatorHandle = (string)xdata[3].Value;
            }

            if (xdata.Count >= 8)
            {
                _area = (double)xdata[1].Value;
                _flow = (double)xdata[2].Value;
                designatorHandle = (string)xdata[3].Value;
                RequiredPressure = (double)xdata[4].Value;
                AvailablePressure = (double)xdata[5].Value;
                ControllerID = (string)xdata[6].Value;
                StationNumber = (short)xdata[7].Value;
            }

            // The ninth entry, required depth, is read only on top of the eight-entry layout.
            if (xdata.Count >= 9)
            {
                _requiredDepth = (double)xdata[8].Value;
            }
        }

        private void ReadStationData(ObjectId id)
        {
            TypedValueList xData = XData.ReadXData(id, ZALBENEX_AppName.STATION_ID);
            // Only an exact three-entry list is used; this list has no application-name slot, so
            // its values start at index 0.
            if (xData.Count == 3)
            {
                ControllerID = (string)xData[0].Value;
                StationNumber = (int)xData[1].Value;
                WireID = (string)xData[2].Value;
            }
        }

        /// <summary>
        /// Counterpart to Node: after a hydraulic solve, the node's pressure becomes this valve's
        /// available pressure and is persisted.
        /// </summary>
        public void WriteNodeProperties(HydraulicNode node)
        {
            AvailablePressure = node.Pressure;

            WriteXdata();
        }

        public void WriteXdata()
        {
            // Without a database object there is nowhere to write, so the in-memory values are
            // left as they are.
            if (ObjID == ObjectId.Null)
            {
                return;
            }
            // The entry order here is the layout ReadFlowData expects; reordering or inserting
            // entries would misread every valve already stored.
            ResultBuffer rb = new ResultBuffer(
                new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.RCVALVE),
                new TypedValue(XData.CODE_REAL, _area),
                new TypedValue(XData.CODE_REAL, _flow),
                new TypedValue(XData.CODE_STRING, designatorHandle),
                new TypedValue(XData.CODE_REAL, RequiredPressure),
                new TypedValue(XData.CODE_REAL, AvailablePressure),
                new TypedValue(XData.CODE_STRING, ControllerID),
                new TypedValue(XData.CODE_INT, StationNumber),
                new TypedValue(XData.CODE_REAL, _requiredDepth)
                );

            XData.WriteXData(ObjID, (TypedValueList)rb);

            // Also tags the valve with its own handle through a separate helper.
            string handle = Utililty.GetHandle(ObjID).ToString();
            Utililty.WriteValveIDXdata(ObjID, handle);
        }

        public HydraulicNode Node()
        {
            // Demand comes from Flow, and the ObjId lets solver results be matched back to this
            // valve.
            return new HydraulicNode(Position)
            {
                ObjId = ObjID,
                Demand = Flow,
                RequiredPressure = RequiredPressure
            };
        }

        public ObjectId ShowDesignator(Point3d designatorPoint)
        {
            // Size steps up with flow: at or below ValveFlow1 it stays 1; above that up to
            // ValveFlow15 it is 1.5; up to ValveFlow2 it is 2; anything above ValveFlow2 is 3.
            // Each size is followed by MainlineSuffix.
            NominalSize = "1" + ZALBENEX_Settings.MainlineSuffix;

            if (_flow > ZALBENEX_Settings.ValveFlow1 && _flow <= ZALBENEX_Settings.ValveFlow15)
            {
                NominalSize = "1.5" + ZALBENEX_Settings.MainlineSuffix;
            }
            else if (_flow > ZALBENEX_Settings.ValveFlow15 && _flow <= ZALBENEX_Settings.ValveFlow2)
            {
                NominalSize = "2" + ZALBENEX_Settings.MainlineSuffix;
            }
            else if (_flow > ZALBENEX_Settings.ValveFlow2)
            {
                NominalSize = "3" + ZALBENEX_Settings.MainlineSuffix;
            }

            // A zero area is shown as a blank attribute rather than 0.00.
            string areaString = _area.ToString("F2");
            if (_area == 0) { areaString = ""; }

            // Flows of 10 and above are rounded to whole numbers, e.g. 25.4 gives 25; lower flows
            // keep one decimal, e.g. 7.34 gives 7.3.
            string flowString = _flow.ToString("#");
            if (_flow < 10) { flowString = _flow.ToString("F1"); }

            var atts = new Dictionary<string, string>
            {
                {"FLOW", flowString},
                {"SIZE", NominalSize},
                {"AREA", areaString}
            };

            // Controller and station attributes are added only when a controller is assigned.
            if (ControllerID.Length > 0)
            {
                atts.Add("CONTROLLER", ControllerID);
                string stationIdString = StationNumber.ToString();
                atts.Add("STATIONID", stationIdString);
            }

            // If the stored handle still resolves to an object, that block's attributes are
            // refreshed in place and no new block is inserted.
            if (designatorHandle.Length > 0)
            {
                ObjectId ID = Utililty.GetObjectIDFromHandle(designatorHandle);
                if (ID != ObjectId.Null)
                {
                    Blocks.UpdateAttributes(ID, atts);
                    return ID;
                }
            }

            // Links the new designator to this valve through the valve's handle, both as a string
            // value and inside a per-valve application name.
            ResultBuffer resultBuffer = new ResultBuffer(
                new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.DESIGNATOR),
                new TypedValue(XData.CODE_INT, 42),
                new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.VALVEID_HANDLE),
                new TypedValue(XData.CODE_STRING, valveHandle),
                new TypedValue(XData.CODE_APPNAME, "ZALBENEX-V-" + valveHandle),
                new TypedValue(XData.CODE_INT, 42)
                );

            // Block size scales with both the designator setting and the drawing scale.
            Scale3d blockScale = new Scale3d(ZALBENEX_Settings.DesignatorSize * Active.DrawingScale);

            ObjectId designatorBlockDefID = Blocks.AddBlockDef("IR-designator");
            if (designatorBlockDefID != ObjectId.Null)
            {
                Utililty.MakeLayer(ZALBENEX_Settings.DesignatorLayerName, ZALBENEX_Settings.DesignatorLayerColor, true);

                double twist = 0;
                // Rotating by the negative view twist keeps labels upright on screen when
                // RotateLabels is on.
                if (ZALBENEX_Settings.RotateLabels) { twist = -Active.ViewTwist(); }

                ObjectId blockRefId = Blocks.InsertBlockAtPoint(designatorBlockDefID, designatorPoint, blockScale,
                    twist, ZALBENEX_Settings.DesignatorLayerName, atts, resultBuffer, 256);

                // Storing the new handle and persisting it lets the next call update this block
                // instead of inserting another.
                designatorHandle = Utililty.GetHandle(blockRefId).ToString();
                WriteXdata();

                return blockRefId;
            }

            // Reached when the designator block definition cannot be loaded; no designator exists
            // in that case.
            return ObjectId.Null;
        }

        public void EraseDesignator()
        {
            // Clearing the handle and persisting it makes the next ShowDesignator call insert a
            // fresh block.
            Utililty.Erase(Utililty.GetObjectIDFromHandle(designatorHandle));
            designatorHandle = "";
            WriteXdata();
        }

        public string PrecipTableString(string dl = "\t")
        {
            // Example with the default tab: controller A, station 4, flow 12.34, area 850 and
            // depth 0.5 give A, 4, 12.3, 850.0 and 0.50 separated by tabs.
            return ControllerID + dl + StationNumber + dl + Flow.ToString("F1") + dl + Area.ToString("F1") + dl + RequiredDepth.ToString("F2");
        }

        public void Reset()
        {
        }
    }
}
