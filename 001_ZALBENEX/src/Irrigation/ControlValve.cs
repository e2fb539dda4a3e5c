using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using ZALBENEX.Hydraulic;
using ZALBENEX.AutodeskUtility;


namespace ZALBENEX.Irrigation {
	/// <summary>
	/// Control valve whose area, flow, required depth, pressures and controller station are kept in
	/// the drawing entity's xdata, so values survive between sessions.
	/// </summary>
	public class ControlValve : Valve {
		double _area;
		double _flow;
		double _requiredDepth;

		public double Area {
			get{ return _area; }
			// Each setter calls WriteXdata, so every assignment rewrites the whole RCVALVE record,
			// including the public pressure and station fields as they stand at that moment.
			set{ _area = value; WriteXdata(); }
		}

		public double Flow {
			get{ return _flow; }
			set{ _flow = value; WriteXdata(); }
		}

		public double RequiredDepth {
			get {
				return _requiredDepth;
			}
			set {
                _requiredDepth = value;
                WriteXdata();
			}
		}

		/// <summary>
		/// These public fields are not persisted when assigned directly; they are saved only on the
		/// next WriteXdata call.
		/// </summary>
		public double RequiredPressure;
		public double AvailablePressure;
		public string WireID { get; set; }

		/// <summary>
		/// Handle of the designator block reference; an empty string means none has been inserted
		/// or it was erased.
		/// </summary>
		string designatorHandle;

		public string ControllerID;
		public int StationNumber;

		string valveHandle; //Store the blockreference handle to this valve

		/// <summary>
		/// Fields get defaults first, so short or missing xdata leaves them at zero or empty.
		/// Station data is read after flow data, so STATION_ID values override the controller and
		/// station taken from the valve record.
		/// </summary>
		public ControlValve (ObjectId id) : base(id) {
			//The object exists in the drawing. Retrieve stored data
			_area = 0.0;
			_flow = 0.0;
			_requiredDepth = 0.0;
			ControllerID = "";
			StationNumber = 0;
			WireID = "";
			designatorHandle = "";
			valveHandle = Utililty.GetHandle(id).ToString();
			ReadFlowData(id);
			ReadStationData(id);
		}

		void ReadFlowData(ObjectId id) {
			List<TypedValue> data = XData.ReadXData (id, ZALBENEX_AppName.RCVALVE);

			// Entry 0 is the app name, so a four-entry record holds area, flow and designator
			// handle. A record of five to seven entries matches no branch and keeps the defaults.
			if (data.Count == 4) { //Backward compatibility where Gale and Signal nodes are valves
				_area = (double)data [1].Value;
				_flow = (double)data [2].Value;
				designatorHandle = (string)data [3].Value;
			}
			if (data.Count >= 8) { //Required Pressure, Available Pressure and Station ID appended
				_area = (double)data [1].Value;
				_flow = (double)data [2].Value;
				designatorHandle = (string)data [3].Value;
				RequiredPressure = (double)data[4].Value;
				AvailablePressure = (double)data[5].Value;
				ControllerID = (string)data [6].Value;
				StationNumber = (short)data [7].Value;
			}
			// Nine or more entries also carry required depth, the last value WriteXdata appends.
			if (data.Count >= 9) {
				_requiredDepth = (double)data[8].Value;
			}
		}

		void ReadStationData(ObjectId id) {
			List<TypedValue> data = XData.ReadXData (id, ZALBENEX_AppName.STATION_ID);
			// Only an exact three-entry STATION_ID record is used: controller, station number,
			// wire id.
			if (data.Count == 3) {
				ControllerID = (string)data [0].Value;
				StationNumber = (int)data [1].Value;
				WireID = (string)data [2].Value;
			}
		}

		public void WriteNodeProperties(HydraulicNode node) {
			AvailablePressure = node.Pressure;
			WriteXdata ();
		}
        
		public void WriteXdata(){
			//Protect against nulled entities (deleted, but stored in object)
			if (this.ObjID == ObjectId.Null) {
				return;
			}

			// The order here must match the indexes ReadFlowData reads back: app name, area, flow,
			// designator handle, required pressure, available pressure, controller, station,
			// required depth.
			ResultBuffer valve_RB = new ResultBuffer (new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.RCVALVE),
				new TypedValue (XData.CODE_REAL, _area),
				new TypedValue (XData.CODE_REAL, _flow),
				new TypedValue (XData.CODE_STRING, designatorHandle),
				new TypedValue (XData.CODE_REAL, RequiredPressure),
				new TypedValue (XData.CODE_REAL, AvailablePressure),
				new TypedValue (XData.CODE_STRING, ControllerID),
				new TypedValue (XData.CODE_INT, StationNumber),
				new TypedValue (XData.CODE_REAL, _requiredDepth)
			);

			XData.WriteXData (this.ObjID, valve_RB);

			//Update Valve Information
			string handle = Utililty.GetHandle(ObjID).ToString();
			Utililty.WriteValveIDXdata(ObjID, handle);
		}

		/// <summary>
		/// Builds a new node at the valve position with flow as its demand; WriteNodeProperties
		/// later copies the solved pressure back.
		/// </summary>
		public HydraulicNode Node() {
			return new HydraulicNode(Position) {
				ObjId = ObjID,
				Demand = Flow,
				RequiredPressure = RequiredPressure
			};
		}

		public ObjectId ShowDesignator(Point3d designatorPoint) {
			NominalSize = "1" + ZALBENEX_Settings.MainlineSuffix;

			// With, say, ValveFlow1 at 10 and ValveFlow15 at 20, a flow of 15 gives "1.5" plus the
			// suffix, while a flow at or below ValveFlow1 keeps "1".
			if (_flow > ZALBENEX_Settings.ValveFlow1 && _flow <= ZALBENEX_Settings.ValveFlow15) {
				NominalSize = "1.5" + ZALBENEX_Settings.MainlineSuffix;
			}else if (_flow > ZALBENEX_Settings.ValveFlow15 && _flow <= ZALBENEX_Settings.ValveFlow2) {
				NominalSize = "2" + ZALBENEX_Settings.MainlineSuffix;
			}else if (_flow > ZALBENEX_Settings.ValveFlow2) {
				NominalSize = "3" + ZALBENEX_Settings.MainlineSuffix;
			}

			string a = _area.ToString ("F2");
			if (_area == 0) {
				a = "";
			}

			// Flows of 10 or more show whole numbers, so 23.6 becomes "24"; smaller flows show one
			// decimal, so 7.24 becomes "7.2".
			string f = _flow.ToString ("#");
			if (_flow < 10) {
				f = _flow.ToString ("F1");
			}

			Dictionary<string,string> attributes = new Dictionary<string,string>
			{
				{ "FLOW", f },
				{ "SIZE", NominalSize },
				{ "AREA", a }
			};

			if (ControllerID.Length > 0) {//If controller has been established. Go ahead an stamp the station number too. 4/10/2013
				attributes.Add ("CONTROLLER", ControllerID);
				string stationID = StationNumber.ToString() ;
				attributes.Add ("STATIONID", stationID);
			}

			// When the stored handle still resolves, only the existing block's attributes are
			// updated and no new designator is inserted.
			if (designatorHandle.Length > 0) {
				ObjectId ex = Utililty.GetObjectIDFromHandle (designatorHandle);

				if (ex != ObjectId.Null) {
					Blocks.UpdateAttributes (ex, attributes);
				
					return ex;
				}
			}

			ResultBuffer valveXdata;
			Scale3d s;

			// The designator's xdata links it back to this valve by handle, both as a string value
			// and inside a per-valve app name.
			valveXdata = new ResultBuffer (new TypedValue (XData.CODE_APPNAME, ZALBENEX_AppName.DESIGNATOR),
				new TypedValue (XData.CODE_INT, 42),
				new TypedValue (XData.CODE_APPNAME, ZALBENEX_AppName.VALVEID_HANDLE),
				new TypedValue (XData.CODE_STRING, valveHandle),
				new TypedValue (XData.CODE_APPNAME, "ZALBENEX-V-" + valveHandle),
				new TypedValue (XData.CODE_INT, 42)
			);

			// The block scale is the designator size setting multiplied by the drawing scale.
			s = new Scale3d(ZALBENEX_Settings.DesignatorSize * Active.DrawingScale);

			ObjectId bt_id = Blocks.AddBlockDef("IR-designator");
			if (bt_id != ObjectId.Null) {

				Utililty.MakeLayer (ZALBENEX_Settings.DesignatorLayerName, 
					ZALBENEX_Settings.DesignatorLayerColor, 
					true);

				//Text should be perpendicular to angle of plan, passing through designator
				double angle = 0;
				if (ZALBENEX_Settings.RotateLabels) {
					angle = - Active.ViewTwist ();
				}

				ObjectId des_id = Blocks.InsertBlockAtPoint(
					bt_id,
					designatorPoint,
					s,
					angle,
					ZALBENEX_Settings.DesignatorLayerName,
					attributes,
					valveXdata,
					256);
				// The new handle is saved to the valve's xdata at once, so later calls update this
				// block instead of inserting another.
				designatorHandle = Utililty.GetHandle(des_id).ToString ();

				WriteXdata();

				return des_id;
			}
			// Reached when no block definition was obtained; nothing is inserted and the xdata is
			// left unchanged.
			return ObjectId.Null;
		}

		public void EraseDesignator() {
			// Clearing and persisting the handle means the next ShowDesignator call inserts a
			// fresh block.
			Utililty.Erase(Utililty.GetObjectIDFromHandle(designatorHandle));
			designatorHandle = "";
			WriteXdata();
		}

		/// <summary>
		/// By default this builds one tab-separated row: controller, station, flow and area to one
		/// decimal, and required depth to two.
		/// </summary>
		public string PrecipTableString(string dl = "\t") {
			return ControllerID + dl + StationNumber + dl + Flow.ToString ("F1") + dl + Area.ToString ("F1")
			+ dl + RequiredDepth.ToString ("F2");
		}

		public void Reset() {
		}
	}
}
