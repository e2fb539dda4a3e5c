/*
 * Places irrigation controller blocks and assigns controller letters and station numbers to
 * control valves. UserInsertController collects a letter and a point, and InsertController inserts
 * the "IR-Controller" block tagged with controller XData. NumberValves finds tagged controllers
 * through that XData and picks one, automatically when there is only one. It then asks for a
 * starting station and hands off to the single-pick or multi-pick numbering loop. Both loops write
 * the controller ID and station onto each valve, show its designator and save its XData, returning
 * the next unused station.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Teigha.Geometry;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;

using ZALBENEX.Irrigation;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.AutoCAD_Extensions;
using ZALBENEX;
using Color = Teigha.Colors.Color;

namespace ZALBENEX.Factories
{
    internal static class ControllerFactory
    {
		#region common
		/// <summary>
		/// Cancelling either the letter prompt or the point prompt returns ObjectId.Null; otherwise
		/// the result comes from InsertController with zero rotation.
		/// </summary>
		public static ObjectId UserInsertController()
		{
			ObjectId objId = ObjectId.Null;

			var pro = new PromptStringOptions("Controller Letter:");
			var  pr = Active.Editor.GetString("\nController Letter:");
			if(pr.Status != PromptStatus.OK)
				return objId;

			var ppr = Active.Editor.GetPoint("\nPick point for Controller");

			if(ppr.Status == PromptStatus.OK)
				objId = InsertController(pr.StringResult, ppr.Value, 0);

			return objId;
		}

		/// <summary>
		/// Inserts only when MakeLayer succeeds, otherwise returns ObjectId.Null. The controller ID
		/// is stored twice, in the "ID" attribute and as the XData string, so NumberValves can find
		/// the block by its app name.
		/// </summary>
		public static ObjectId InsertController(string controllerID
			, Point3d inst
			, double rotation
		)
		{
			var objID = ObjectId.Null;

			var id = Blocks.AddBlockDef("IR-Controller");
			if(Utililty.MakeLayer(ZALBENEX_Settings.ControllerLayerName, ZALBENEX_Settings.ControllerLayerColor, true))
			{

				var rb = new ResultBuffer(
					new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.CONTROLLER)
					, new TypedValue(XData.CODE_STRING, controllerID)
				);

				// App names in the buffer must exist in the registered-application table before
				// XData using them can be attached.
				XData.RegisterApps(rb);
				// Scale follows the drawing scale; for example, a drawing scale of 20 gives a
				// uniform block scale of 3.0.
				var designatorScale = Active.DrawingScale * 0.15;
				var scale = new Scale3d(designatorScale);

				var attributeValues = new Dictionary<string, string>();
				attributeValues.Add("ID", controllerID);

				objID = Blocks.InsertBlockAtPoint(id, inst, scale, rotation, ZALBENEX_Settings.ControllerLayerName, attributeValues, rb);
			}
			return objID;
		}
		#endregion common
		#region numberStaions
		public static void NumberValves()
		{
			// Selects every entity in the drawing that carries controller XData.
			var psr = Active.Editor.SelectAll(ZALBENEX_SelectionFilter.AppNameFilter(ZALBENEX_AppName.CONTROLLER));
			if(psr.Status != PromptStatus.OK)
			{
				Active.WriteMessage("No irrigation controllers found, insert a controller.");
				return;
			}
			if(psr.Value.Count <= 0)
			{
				Active.WriteMessage("No irrigation controllers Found, insert a controller.");
				return;
			}
			var cntlr = new Controller();

			#region find controller
			// A single controller is used without asking; with several, the user must pick one,
			// and picking an entity without controller XData ends the command.
			if(psr.Value.Count == 1)
			{
				cntlr = new Controller(psr.Value[0].ObjectId);
			}

			else
			{
				var per = Active.Editor.GetEntity("\nSelect controller to assign valves to:");

				if(per.ObjectId != ObjectId.Null)
				{
					if(XData.HasAppName(per.ObjectId, ZALBENEX_AppName.CONTROLLER))
						cntlr = new Controller(per.ObjectId);

					else
					{
						Active.WriteMessage("No controller selected.");
						return;
					}
				}

			}
			#endregion find controller
			// Defaults to one past the controller's highest station, so a highest station of 7
			// suggests 8. Enter accepts the default, and zero or negative numbers are rejected.
			var startStation = cntlr.GetHighestStation() + 1;
			var pio = new PromptIntegerOptions("Station number to start from ");
			pio.DefaultValue = startStation;
			pio.AllowNegative = false;
			pio.AllowZero = false;
			pio.AllowNone = true;

			var pir = Active.Editor.GetInteger(pio);
			if(pir.Status != PromptStatus.OK)
				return;
			startStation = pir.Value;

			var pko = new PromptKeywordOptions("\nEnter and Option:");
			pko.Keywords.Add("Multiple");
			pko.Keywords.Add("Single");
			pko.Keywords.Default = "Single";

			var pr = Active.Editor.GetKeywords(pko);
			if(pr.Status == PromptStatus.OK)
			{
				switch(pr.StringResult)
				{
					case "Multiple":
						NumberMultipleValves(cntlr, startStation);
						break;
					case "Single":
						NumberSingleValves(cntlr, startStation);
						break;
				}
			}
		}

		/// <summary>
		/// Numbers one valve per pick until the valve prompt returns null. Each pick takes the
		/// current station and then advances it. For example, starting at 3 with two picks numbers
		/// 3 and 4 and returns 5 for the caller to continue from.
		/// </summary>
		public static int NumberSingleValves(Controller cntlr
			, int startStation = 1
		)
		{
			var st = startStation;
			ZALBENEX.Irrigation.ControlValve rcv = null;
			do
			{
				rcv = ValveFactory.PromptUserForSingleControlValveOrDesignator(string.Format("\nPick valve/designator to number {0}{1}:", cntlr.ID, st));
				if(rcv != null)
				{
					rcv.ControllerID = cntlr.ID;
					rcv.StationNumber = st;
					rcv.ShowDesignator(rcv.Position);
					rcv.WriteXdata();
					st++;
				}
			} while(rcv != null);

			return st;
		}

		/// <summary>
		/// Each round takes a selection of valves or designators and a sort point, then numbers the
		/// valves nearest first. Rounds repeat until the selection prompt is not OK. A cancelled
		/// sort point skips numbering for that round without ending the loop.
		/// </summary>
		public static int NumberMultipleValves(Controller cntlr
			, int startStation = 1
		)
		{
			var st = startStation;
			PromptSelectionResult psr;
			do
			{
				var msg = string.Format("\nPicks valves/designators to start numbering at {0}{1}:", cntlr.ID, st);
				var pso = new PromptSelectionOptions();
				pso.MessageForAdding = msg;
				psr = Active.Editor.GetSelection(pso, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.RCVsAndDesignators));

				if(psr.Status == PromptStatus.OK)
				{
					var ppr = Active.Editor.GetPoint("\nPick point to sort valves from:");
					if(ppr.Status == PromptStatus.OK)
					{
						var sp = ppr.Value;
						//sort the valves by distance from point
						//then number them.

						var ids = new List<ObjectId>();
						// get all valve ids..
						foreach(var id in psr.Value.GetObjectIds())
						{
							// A designator is resolved to its valve through the stored handle.
							// Unresolved or erased valves are dropped, and the Contains checks
							// make a valve picked both directly and via its designator get only
							// one number.
							if(XData.HasAppName(id, ZALBENEX_AppName.DESIGNATOR))
							{
								var vID = Utililty.GetObjectIDFromHandle(XData.ReadString(id, ZALBENEX_AppName.VALVEID_HANDLE));
								if(vID != ObjectId.Null && !vID.IsErased && !ids.Contains(vID))
								{
									ids.Add(vID);
								}
							}
							else if(XData.HasAppName(id, ZALBENEX_AppName.RCVALVE))
							{
								if(!ids.Contains(id))
									ids.Add(id);
							}
						}

						List<BlockReference> brs;
						using(var acTr = Active.Document.TransactionManager.StartLockedTransaction())
						{
							// Ordered by distance from the sort point: valves 5 and 2 units away
							// receive st and st+1 in the order 2, then 5.
							brs = ids.Select(id => (BlockReference)acTr.GetObject(id, OpenMode.ForNotify))
												.OrderBy(br => sp.DistanceTo(br.Position))
												.ToList();
							acTr.Commit();
						}


						foreach(var br in brs)
						{
							// Each valve gets the controller letter and the current station, its
							// designator is redrawn at the valve position, and the values are
							// persisted to XData.
							var cv = new ControlValve(br.ObjectId);
							cv.ControllerID = cntlr.ID;
							cv.StationNumber = st;
							cv.ShowDesignator(cv.Position);
							cv.WriteXdata();
							st++;
						}
					}
				}
			} while(psr.Status == PromptStatus.OK);

			return st;
		}

		#endregion numberStaions
	}
}
