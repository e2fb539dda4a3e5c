/*
 * Groups the control valves on one controller station, keyed by ObjectId so a valve is never
 * stored twice. AddValve writes a message whenever the station holds more than one valve.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System.Collections.Generic;

namespace ZALBENEX.Irrigation
{
    public class Station
    {
        public string ControllerID;
        public int ID;
        public Dictionary<ObjectId, ControlValve> Valves;

        /// <summary>
        /// Leaves Valves null, so AddValve works only after the ControlValve constructor.
        /// </summary>
        public Station() { }

        public Station(ControlValve rcv)
        {
            ControllerID = rcv.ControllerID;
            ID = rcv.StationNumber;
            Valves = new Dictionary<ObjectId, ControlValve>();
            Valves.Add(rcv.ObjID, rcv);
        }

        public void AddValve(ControlValve rcv)
        {
            if (!Valves.ContainsKey(rcv.ObjID))
                Valves.Add(rcv.ObjID, rcv);

            if (Valves.Count > 1)
                Active.WriteMessage($"{Valves.Count} valves on station {rcv.ControllerID}{rcv.StationNumber}");
        }
    }
}
