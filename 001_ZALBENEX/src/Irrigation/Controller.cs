/*
 * Builds a controller's station map from the drawing. The ObjectId constructor reads the
 * controller's ID from its extended data, then scans every remote control valve object. It keeps
 * the valves tagged with that ID and groups them into Station objects keyed by station number.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System.Collections.Generic;
using ZALBENEX.AutodeskUtility;

namespace ZALBENEX.Irrigation
{
    public class Controller
    {
        public int ConcurrentValves;
        public double MaxFlow;
        public string ID;
        public ObjectId ObjID;
        public Dictionary<int, Station> Stations;

        public Controller() => ObjID = ObjectId.Null;

        public Controller(ObjectId id)
        {
            ObjID = id;
            ReadMyValves();
        }

        /// <summary>
        /// Returns the largest station key, or 0 when Stations is null or empty; e.g. keys 3, 7 and
        /// 5 give 7.
        /// </summary>
        public int GetHighestStation()
        {
            int highest = 0;
            if (Stations == null)
                return 0;
            foreach (int value in Stations.Keys)
            {
                if (value > highest)
                    highest = value;
            }
            return highest;
        }

        void ReadMyValves()
        {
            ID = XData.ReadString(ObjID, ZALBENEX_AppName.CONTROLLER);
            Stations = new Dictionary<int, Station>();

            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX_AppName.RCVALVE, true))
            {
                ControlValve rcv = new ControlValve(id);
                // Valves with station number 0 or less are skipped, so ReadMyValves never adds a
                // key below 1.
                if (rcv.ControllerID.Equals(ID) && rcv.StationNumber > 0)
                    AddRCV(rcv.StationNumber, rcv);
            }
        }

        /// <summary>
        /// Needs a non-null Stations, which only the ObjectId constructor sets up. The first valve
        /// for a number creates its Station, and later valves go to Station.AddValve.
        /// </summary>
        public void AddRCV(int station, ControlValve rcv)
        {
            Station s = new Station();
            if (!Stations.TryGetValue(station, out s))
            {
                s = new Station(rcv);
                Stations.Add(station, s);
            }
            else
                s.AddValve(rcv);
        }

        public void CreateSchedule() { }

    }
}
