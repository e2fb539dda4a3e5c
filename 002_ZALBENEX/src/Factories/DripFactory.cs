/*
 * Drip-irrigation drawing commands that share layer names and pipe settings from
 * ZALBENEX_Settings. DrawPolyDripDrip seeds a tiny spline at a picked point, tags it with
 * poly-drip pipe XData and lets a jig shape it, keeping it only if the jig is accepted.
 * AssignDripFlows stamps a flow-marker block carrying a GPH demand in XData onto each chosen
 * planting block. TotalDripFlowsToValves sums those markers, converts the total to GPM and stores
 * it on one chosen control valve, redrawing its designator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.Colors;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;

using Bricscad.EditorInput;
using Polyline = Teigha.DatabaseServices.Polyline;
using Spline = Teigha.DatabaseServices.Spline;
using Bricscad.Windows;

using Color = Teigha.Colors.Color;

using ZALBENEX.Irrigation;

using ZALBENEX.AutodeskUtility;
using ZALBENEX.PolylineJig;
using ZALBENEX.AutoCAD_Extensions;

namespace ZALBENEX.Factories
{
	public static class DripFactory
	{
		#region Common
		public static void InsertDripRemoteControlValve()
		{
		}

		public static void InsertDripFlushCaps()
		{
		}
		#endregion common

		#region PerRow

		public static void DrawTreeDrip()
		{
		}

		public static void DrawShrubDrip()
		{
		}
		#endregion PerRow

		#region PolyDrip
		public static void DrawPolyDripDrip(Pipe pipe = null)
		{
			// The current layer is saved so it can be restored after drawing on the poly-drip
			// layer.
			var origLayer = Active.GetCurrentLayer();
			Utililty.SetLayer(ZALBENEX_Settings.PolyDripLayerName, ZALBENEX_Settings.PolyDripColor, true);

            ObjectId idDripDrip = ObjectId.Null;

			var ppo = new Bricscad.EditorInput.PromptPointOptions("\n Pick drip point, (enter to finish)");
            var ppr = Active.Editor.GetPoint(ppo);
			if(ppr.Status == PromptStatus.OK)
			{
				// Offsetting the pick by ±0.0001 in X and Y gives three almost coincident fit
				// points, so the jig starts from a valid spline located at the picked point.
				var v = new Vector3d(0.0001, 0.0001, 0);
				var pt1 = ppr.Value.Subtract(v);
				var pt2 = ppr.Value.Add(v);
				using(var tr = Active.Document.TransactionManager.StartOpenCloseTransaction())
				{
					var btr = (BlockTableRecord)tr.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite);
					using(var spline = new Spline(
						new Point3dCollection(new Point3d[] { pt1, pt2,ppr.Value })
						, 2, 0))
					{
						Irrigation.PipeDefinition pd;

						// Nothing is appended unless the configured poly-drip pipe exists in
						// ProjectPipes; in that case idDripDrip stays Null and no XData is written
						// below.
						if(PipeFactory.ProjectPipes().TryGetValue(ZALBENEX_Settings.PolyDripPipe, out pd))
						{
							spline.SetDatabaseDefaults();
	                        var rb = PipeFactory.MakePolyDripXData(pd);
							XData.RegisterApps(rb);
							spline.XData = rb;
							idDripDrip = btr.AppendEntity(spline);
							tr.AddNewlyCreatedDBObject(spline, true);
							// Only an accepted jig commits. Otherwise the transaction is disposed
							// uncommitted, which discards the appended spline, and the id is reset
							// so the XData step below is skipped.
							if(SplinePolyJig.Jig(spline))
							{
								tr.Commit();
							}
							else
							{
							    idDripDrip = ObjectId.Null;
							}
						}
					}
				}
			}

			// Runs only for a committed spline, writing the poly-drip XData to it by id.
			if(idDripDrip != ObjectId.Null)
			{
				Irrigation.PipeDefinition pd;
				PipeFactory.ProjectPipes().TryGetValue(ZALBENEX_Settings.PolyDripPipe, out pd);
	            var rb = PipeFactory.MakePolyDripXData(pd);
				XData.WriteXData(idDripDrip, rb);
			}

			// Restores the layer that was current on entry, passing color 7.
			Utililty.SetLayer(origLayer, 7, true);
		}

		#endregion PolyDrip

		#region FlowPolyDrip
		public static void AssignDripFlows()
		{
			var ids = new ObjectIdCollection();
			// Pre-selected block references are kept only when the interactive selection that
			// follows is not OK; a successful selection replaces them.
			var psr = Active.Editor.SelectImplied();
			if(psr.Status == PromptStatus.OK)
			{
				foreach(var id in psr.Value.GetObjectIds())
				{
					if(id.ObjectClass == RXObject.GetClass(typeof(BlockReference)))
					{
						ids.Add(id);
					}
				}
			}
			var pso = new PromptSelectionOptions();
			pso.MessageForAdding = "\nSelect planting blocks to assign flow to:";
			psr = Active.Editor.GetSelection(pso, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.Blocks));

			if(psr.Status == PromptStatus.OK)
				ids = new ObjectIdCollection(psr.Value.GetObjectIds());

			if(ids.Count > 0)
			{
				var pdo = new Bricscad.EditorInput.PromptDoubleOptions("\nEnter demand for these plants(GPH)");
				pdo.AllowZero = false;
				pdo.AllowNegative = false;
				var pdr = Active.Editor.GetDouble(pdo);

				if(pdr.Status == PromptStatus.OK)
				{
					var amt = pdr.Value;

					// When exactly one block is chosen and others share its name, the user may
					// extend the demand to all of them. For example, one "OAK" picked among 12
					// asks about all 12 blocks.
					if(ids.Count == 1)
					{
						var blockName = Utililty.GetBlockName(ids[0]);
						if(blockName.Length > 0)
						{
							var allOfTheseObjIds = Active.GetAllBlocksNamed(blockName);
							if(allOfTheseObjIds.Count > 1)
							{
								var pko = new Bricscad.EditorInput.PromptKeywordOptions(string.Format("\nOnly one block selected, do you want to assing {0}GPH to all {1} blocks named {2}?", amt.ToString("F1"), allOfTheseObjIds.Count, blockName));
								pko.Keywords.Add("Yes");
								pko.Keywords.Add("No");
								pko.Keywords.Default = "Yes";

								var pr = Active.Editor.GetKeywords(pko);
								if(pr.Status == PromptStatus.OK)
								{
									if(pr.StringResult == "Yes")
									{
										ids = allOfTheseObjIds;
									}
								}
							}
						}
					}

					// Every marker gets the same XData: the POLYDRIP_FLOW app name and the demand
					// in GPH as a real. The DEMAND attribute uses "#.#", so 0.5 shows as ".5".
					var rb = new AutodeskUtility.TypedValueList(
					  new TypedValue(XData.CODE_APPNAME,	ZALBENEX_AppName.POLYDRIP_FLOW)
					  , new TypedValue(XData.CODE_REAL,		amt)
					);

					var idBlockDef = Blocks.AddBlockDef("ZALBENEX_DRIPFLOW");
					Utililty.MakeLayer(ZALBENEX_Settings.DripFlowLayerName, 94, false);
					var scale = new Scale3d(1.0);

					var dictionary = new Dictionary<string, string>
					{
						{"DEMAND", amt.ToString("#.#")}
					};

					using(var acTr = Active.Document.TransactionManager.StartLockedTransaction())
					{
						// Markers are placed at each block's insertion point with scale 1 and
						// rotation 0. Ids that do not open as block references are skipped.
						foreach(ObjectId blockId in ids)
						{
							var br = acTr.GetObject(blockId, OpenMode.ForRead, true) as BlockReference;
							if(br != null)
							{
								Blocks.InsertBlockAtPoint(idBlockDef, br.Position, scale, 0, ZALBENEX_Settings.DripFlowLayerName
									, dictionary
									, rb
								);
							}
						}

						acTr.Commit();

					}
				}
			}
		}

        /// <summary>
        /// Flow markers store GPH, so the total is divided by 60 to give GPM. For example, markers
        /// of 30 and 90 GPH give 120 / 60 = 2.0 GPM. A total of zero or less stops before the valve
        /// prompt.
        /// </summary>
        public static void TotalDripFlowsToValves()
        {
            var msg = "\nSelect flow blocks to assign to valve:";
            var ids = Active.UserSelectByAppName(ZALBENEX_AppName.POLYDRIP_FLOW, msg);
            double gpm = 0;
            foreach(var id in ids)
            {
                gpm += XData.ReadFloat(id, ZALBENEX_AppName.POLYDRIP_FLOW);
            }
            if(gpm <= 0)
            {
                Active.WriteMessage("\nNo flow blocks found, do you need to assign some?");
                return;
            }
            gpm /= 60;

            var pso = new PromptSelectionOptions();
            pso.MessageForAdding = string.Format("\nPick valve to assign flow({0}GPM):", gpm.ToString("F1"));
            pso.SingleOnly = true;
			// Accepts one valve or designator. A designator is swapped for its valve through the
			// stored handle before the flow is applied.
			var psr = Active.Editor.GetSelection(pso, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.RCVsAndDesignators));

            if(psr.Status == PromptStatus.OK && psr.Value.Count > 0)
            {
				var valveId = psr.Value.GetObjectIds()[0];
				if(XData.HasAppName(valveId, ZALBENEX_AppName.DESIGNATOR))
				{
					valveId = Utililty.GetObjectIDFromHandle(XData.ReadString(valveId, ZALBENEX_AppName.VALVEID_HANDLE));
				}
				if(valveId != ObjectId.Null)
				{
					var cv = new ControlValve(valveId);
					// Overwrites the valve's flow with this total instead of adding to it.
					cv.Flow = gpm;
					cv.WriteXdata();
					// If the valve object has no ObjID, the user is alerted and
					// ValveFactory.HardRefreshValveHandles runs instead of redrawing the
					// designator.
					if(cv.ObjID != ObjectId.Null)
					{
						cv.ShowDesignator(cv.Position);
					}
					else
					{
						var alertmsg = "There appears to be a problem with data stored in the drawing, please wait while we fix it.";
						Active.AlertUser("Database Error", alertmsg);
						ValveFactory.HardRefreshValveHandles();
					}
                }
            }
        }

		#endregion FlowPolyDrip

	}
}
