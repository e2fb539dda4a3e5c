/*
 * Collects the remote control valves that belong to one controller in the drawing and groups them
 * by station number. The ObjectId constructor reads the controller's ID string from its XData. It
 * then scans every RCVALVE object and passes each matching valve to AddRCV, which creates or
 * extends the Station for that number.
 */
using System;
using System.Collections.Generic;
using ZALBENEX.AutodeskUtility;
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;
using ZALBENEX.AutoCAD_Extensions;
using Teigha.Geometry;

namespace ZALBENEX.Irrigation
{
    public class Controller
    {
        public int ConcurrentValves;
        public double MaxFlow;
        public string ID;
        public ObjectId ObjID;
        public Dictionary<int, Station> Stations;

        public Controller()
        { this.ObjID = ObjectId.Null; } // make new controller with no id.
        /// <summary>
        /// Stations is only created through this constructor's ReadMyValves call. The parameterless
        /// constructor leaves it null, so AddRCV needs Stations to exist first.
        /// </summary>
        public Controller(ObjectId id)
        {
            this.ObjID = id;
            this.ReadMyValves();
        }

        /// <summary>
        /// Returns 0 when Stations is null or empty. Keys below 1 never win, because the search
        /// starts at 0.
        /// </summary>
        public int GetHighestStation()
        {
            int highest = 0;
            if (Stations == null) return 0;
            foreach (int si in Stations.Keys)
            {
                if (si > highest) highest = si;
            }
            return highest;
        }

        private void ReadMyValves()
        {
            this.ID = XData.ReadString(this.ObjID, ZALBENEX_AppName.CONTROLLER);
            this.Stations = new Dictionary<int, Station>();

            var rcvIDs = Active.GetAllObjectIDs(ZALBENEX_AppName.RCVALVE, true);

            foreach (ObjectId id in rcvIDs)
            {
                ControlValve rcv = new ControlValve(id);
                // Valves tied to another controller ID are skipped, and so are valves with station
                // number 0 or below.
                if (rcv.ControllerID.Equals(this.ID) && rcv.StationNumber > 0)
                {
                    this.AddRCV(rcv.StationNumber, rcv);
                }
            }
        }

        public void AddRCV(int station, ControlValve rcv)
        {
            Station stat = new Station();
            if (!this.Stations.TryGetValue(station, out stat))
            {
                stat = new Station(rcv);
                this.Stations.Add(station, stat);
            }
            else
            {
                stat.AddValve(rcv);
            }
        }

        public void CreateSchedule()
        {
        }
    }
}
