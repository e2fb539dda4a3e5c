/*
 * Groups the control valves on one station number of one controller, keyed by ObjectId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;
using ZALBENEX.AutoCAD_Extensions;
using ZALBENEX.AutodeskUtility;
using Teigha.Geometry;

namespace ZALBENEX.Irrigation
{
    public class Station
    {
        public string ControllerID;
        public int ID;
        public Dictionary<ObjectId, ControlValve> Valves;

        /// <summary>
        /// Leaves Valves null; AddValve relies on the dictionary made by the valve constructor.
        /// </summary>
        public Station() { }

        public Station(ControlValve rcv)
        {
            this.ControllerID = rcv.ControllerID;
            this.ID = rcv.StationNumber;
            this.Valves = new Dictionary<ObjectId, ControlValve>();

            this.Valves.Add(rcv.ObjID, rcv);
        }

        /// <summary>
        /// A duplicate ObjectId is ignored. Once two or more valves share the station, a message is
        /// written, e.g. "2 valves on station A3" for controller A, station 3.
        /// </summary>
        public void AddValve(ControlValve rcv)
        {
            if (!this.Valves.ContainsKey(rcv.ObjID)) this.Valves.Add(rcv.ObjID, rcv);
            if (this.Valves.Count > 1)
            {
                Active.WriteMessage(string.Format("{0} valves on station {1}{2}", this.Valves.Count, rcv.ControllerID, rcv.StationNumber));
            }
        }
    }
}
