/*
 * Manages irrigation valve blocks in the active BricsCAD drawing: choosing the valve definition
 * set, placing valves interactively, loading definitions, and assigning areas to control valves.
 * Placement runs from the palette or a block name, through a drag jig, an optional snap that
 * splits a mainline pipe, and then InsertValve, which attaches app xdata and inserts the block.
 * ReadTSVFile writes each accepted definition into the drawing's ZALBENEX_VALVES dictionary, and
 * DWGValves reads it back. The area commands sum closed polylines, or sprinkler coverage weighted
 * by polygon area, onto ControlValve objects and then redraw their designators. Valves,
 * designators and sprinklers are linked by xdata app names of the form "ZALBENEX-V-" plus a valve
 * handle, and by the VALVEID_HANDLE string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ZALBENEX.AutoCAD_Extensions;
using ZALBENEX.Jigs;
using ZALBENEX.Irrigation;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Bricscad.EditorInput;
using ZALBENEX.GeometryExtensions;
using ZALBENEX.AutodeskUtility;
using Bricscad.ApplicationServices;
using Teigha.Runtime;
using Teigha.Colors;

namespace ZALBENEX.Factories
{
	/// <summary>
	/// Stateless helpers that act on the active document through Active; only DWGValves checks for
	/// a missing document before using it.
	/// </summary>
	internal static class ValveFactory
	{
		/// <summary>
		/// Picks the set by IrrigationProject.IsMetric and returns the application's own dictionary
		/// field, not a new dictionary.
		/// </summary>
		public static Dictionary<string, ValveDefinition> ProjectValves()
		{
			if (IrrigationProject.IsMetric)
			{
				return ZALBENEX_Application.MetricValves;
			}
			else return ZALBENEX_Application.ImperialValves;            
		}

		public static ObjectId UserInsertValve(string blockName)
		{
			// The name must match the key exactly as stored; ReadTSVFile and DWGValves store block
			// names in upper case.
			if (ProjectValves().ContainsKey(blockName))
			{
				return UserInsertValve(ProjectValves()[blockName]);
			}
			else
			{
				Active.WriteMessage($"Unable to find valve {blockName}");
				return ObjectId.Null;
			}
		}
		/// <summary>
		/// With no definition passed in, the valve currently selected in the tool palette is used,
		/// and the palette is shown first if its control has not been created yet.
		/// </summary>
		public static ObjectId UserInsertValve(ValveDefinition valveDef = null)
		{
			if (valveDef == null)
			{
				if (ZALBENEX_Palettes._valveControl == null)
				{
					ZALBENEX_Palettes.ShowIRToolPalette();
				}
				valveDef = ZALBENEX_Palettes._valveControl.SelectedValve;
			}
			// No valve selected
			if (valveDef.ID <= 0)
			{
				return ObjectId.Null;
			}
			var rotationValves = ZALBENEX_Settings.RotateValves;
			// The current layer is saved so that both the accepted and the cancelled drag can
			// switch back to it; the valve layer is made current so the jig and the inserted block
			// land on it.
			var currentLayer = Active.GetCurrentLayer();
			Utililty.SetLayer(ZALBENEX_Settings.ValveLayerName, ZALBENEX_Settings.ValveLayerColor, true);
			
			ValveJig valveJig = new ValveJig(valveDef);
			// Any status other than OK, such as a cancelled drag, falls through to restoring the
			// layer and returning Null.
			if (Active.Editor.Drag(valveJig).Status == PromptStatus.OK)
			{
				Point3d ptDrag = valveJig.LastPoint;
				bool snapped = false;
				double pipeRotation = 0;
				// Looks for a mainline pipe polyline near the drop point; a Null ObjId means no
				// pipe was found and the valve stays where it was dropped.
				FuzzyEntity pipeTarget = new FuzzyEntity(ptDrag, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.MainlinePolys));
				if (pipeTarget.ObjId != ObjectId.Null)
				{
					snapped = true;
					using (var tx = Active.Document.TransactionManager.StartLockedTransaction())
					{
						// If the hit object is not a Curve, snapped still stays true but the
						// rotation stays 0 and the drop point is kept, while the pipe is still
						// split at the found point.
						var _target = tx.GetObject(pipeTarget.ObjId, OpenMode.ForRead) as Curve; //target pipepoly, when cast as curve
						if (_target != null)
						{
							// The tangent at the snap point gives the pipe's direction there, so
							// the valve is rotated to line up with the pipe and moved onto it.
							var param = _target.GetParameterAtPoint(pipeTarget.Point);
							pipeRotation = _target.GetFirstDerivative(param).RadsFromXAxis();
							ptDrag = pipeTarget.Point;
						}
					}
					// The split happens after the read transaction has closed and before
					// InsertValve, which relies on the pipe already being split.
					PipeFactory.SplitPipePolyline(pipeTarget.ObjId, pipeTarget.Point);                  
				}
				// Only free-standing valves ask for a rotation, and only when the RotateValves
				// setting is on; snapped valves take the pipe's direction.
				if (!snapped && rotationValves)
				{
					pipeRotation = Utililty.PromptUserRotation(ptDrag, pipeRotation);
				}
				var id = InsertValve(valveDef, ptDrag, pipeRotation);
				// The saved layer is restored with colour 7 passed in, whatever colour it had
				// before.
				Utililty.SetLayer(currentLayer, 7, true);
				return id;
			}
			Utililty.SetLayer(currentLayer, 7, true);
			return ObjectId.Null;
		}
		/// <summary>
		/// Ensures the block definition exists, scales the block by drawing scale times plot size,
		/// fills attribute "#" when the definition has one, and attaches app xdata; a null
		/// definition returns Null.
		/// </summary>
		public static ObjectId InsertValve(ValveDefinition def, Point3d ins, double rotation)
		{
			// Method assumes that the pipe has already been split
			var valveID = ObjectId.Null;
			if (def == null)
			{
				return valveID;
			}
			var defid = Blocks.AddBlockDef(def.Blockname);
			// For example, a DrawingScale of 20 and a Plotsize of 0.1 give a uniform scale of 2.0.
			var scale = new Scale3d(Active.DrawingScale * def.Plotsize);
			Dictionary<string, string> attdef = null;
			// With no attribute text, null is passed on instead of an attribute dictionary.
			if (def.Attribute != null)
			{
				attdef = new Dictionary<string, string>() { { "#", def.Attribute } };
			}

			// Xdata
			var xdatainserted = new TypedValueList
			{
				new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.RCVALVE),
				new TypedValue(XData.CODE_REAL,0),
				new TypedValue(XData.CODE_REAL,0),
				new TypedValue(XData.CODE_STRING,"")
			};
			// Block names containing "RCV" (case-sensitive) keep the RCVALVE record: two reals and
			// an empty string at index 3, which HardRefreshValveHandles later fills with the
			// designator's handle. Any other name gets a MAINVALVE record holding 42 instead.
			if (!def.Blockname.Contains("RCV"))
			{
				xdatainserted = new TypedValueList
				{
					new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.MAINVALVE),
					new TypedValue(XData.CODE_INT, 42)
				};
			}
			TypedValueList xdata = new TypedValueList
			{
				new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.VALVE),
				new TypedValue(XData.CODE_INT, 42)
			};
			// Either record is followed by a VALVE record, so every inserted valve carries two app
			// groups.
			xdatainserted.AddRange(xdata);
			// The app names are registered before insertion because xdata can only be attached
			// under registered application names.
			XData.RegisterApps(xdatainserted);

			valveID = Blocks.InsertBlockAtPoint(defid, ins, scale, rotation, ZALBENEX_Settings.ValveLayerName,
					attdef, xdatainserted, 256); //FOR VALVES ONLY, use AttributesPosition +20 (256)
			return valveID;
		}
		/// <summary>
		/// Builds a dictionary keyed by upper-cased block name from the Xrecords in the drawing's
		/// ZALBENEX_VALVES dictionary, and returns an empty one when no document is open.
		/// </summary>
		public static Dictionary<string, ValveDefinition> DWGValves()
		{
			Dictionary<string, ValveDefinition> rtrn = new Dictionary<string, ValveDefinition>();
			if (Active.Document == null)
			{
				return rtrn;
			}
			using (LockedTransaction tx = Active.Document.TransactionManager.StartLockedTransaction())
			{
				DBDictionary nod = Active.GetNamedDictionary("ZALBENEX_VALVES", tx);
				foreach (DBDictionaryEntry item in nod)
				{
					Xrecord xrec = (Xrecord)tx.GetObject(item.Value, OpenMode.ForRead);
					if (xrec == null)
					{
						continue;
					}
					var xData = xrec.Data;
					ValveDefinition valve = new ValveDefinition(xrec);
					// Add throws if two records share the same upper-cased block name.
					rtrn.Add(valve.Blockname.ToUpper(), valve);
				}
				tx.Commit();
			}
			return rtrn;
		}
		/// <summary>
		/// Reads every file in the folder whose name matches *Valve*.tsv. The first line of each
		/// file is skipped as a header, and lines beginning with "//" are ignored.
		/// </summary>
		public static Dictionary<string, ValveDefinition> ReadTSVFile(string path)
		{
			var filenames = Directory.GetFiles(path, "*Valve*.tsv");
			Dictionary<string, ValveDefinition> valves = new Dictionary<string, ValveDefinition>();
			foreach (var file in filenames)
			{
				if (File.Exists(file))
				{
					using (StreamReader sr = new StreamReader(file))
					{
						// A file that holds only a header line adds nothing, because EndOfStream
						// is then already true.
						sr.ReadLine(); //Throw away header
						while (!sr.EndOfStream)
						{
							var line = sr.ReadLine();
							if (!line.StartsWith("//"))
							{
								ValveDefinition valve = new ValveDefinition(line);
								// Entries with a negative ID are dropped. When a block name
								// repeats, the first one read wins, across lines and across files
								// in the order they are listed. Each accepted entry is also stored
								// in the drawing's ZALBENEX_VALVES dictionary.
								if (valve.ID >= 0 && !valves.ContainsKey(valve.Blockname.ToUpper()))
								{
									valves.Add(valve.Blockname.ToUpper(), valve);
									Active.AddXrecordToNamedDictionary("ZALBENEX_VALVES", valve.Blockname.ToUpper(), valve.XRecordData());
								}
							}
						}
					}
				}
			} 
			return valves;
		}
		/// <summary>
		/// Uses the drawing's stored definitions first and falls back to the imperial set only when
		/// the drawing holds none. The indexer throws if the key IR-RCV is absent.
		/// </summary>
		public static ValveDefinition DefaultRCV()
		{
			var valves = DWGValves();
			if (valves.Count == 0)
			{
				valves = ZALBENEX_Application.ImperialValves;
			}            
			return valves["IR-RCV"];
		}
		/// <summary>
		/// Same lookup as DefaultRCV, for the key IR-DRCV.
		/// </summary>
		public static ValveDefinition DefaultDRCV()
		{
			var valves = DWGValves();
			if (valves.Count == 0)
			{
				valves = ZALBENEX_Application.ImperialValves;
			}
			return valves["IR-DRCV"];
		}
		/// <summary>
		/// Takes one picked object, finds the zone app name it carries, and selects every object in
		/// the drawing that carries that app name, leaving them as the implied selection.
		/// </summary>
		public static void SelectSizedNetWork()
		{
			var prompt = Active.Editor.GetEntity("Select object on zone:");
			if (prompt.Status == PromptStatus.OK)
			{
				string valveID = GetValveIDApp(prompt.ObjectId);
				// GetValveIDApp returns an empty string when no zone app name is found, so this
				// check catches objects that are not on a zone.
				if (valveID.Length < 2)
				{
					Active.WriteMessage("\nNo ValveID found on object.");
					return;
				}
				TypedValue[] filterlist = new TypedValue[1]
				{
					new TypedValue((int)DxfCode.ExtendedDataRegAppName, valveID),
				};
				PromptSelectionResult setresult = Active.Editor.SelectAll(new SelectionFilter(filterlist));
				if (setresult.Status == PromptStatus.OK)
				{
					Active.Editor.SetImpliedSelection(setresult.Value.GetObjectIds());
					Active.WriteMessage($"\n{setresult.Value.Count} objects found.");
				}
			}
			else
				Active.WriteMessage("\nError Selecting object.");
		}
		/// <summary>
		/// Scans every xdata group on the object and returns the last app name containing
		/// "ZALBENEX-V-", or an empty string when the object has no xdata or no such name.
		/// </summary>
		public static string GetValveIDApp(ObjectId id)
		{
			string valveIdApp = "";
			using (LockedTransaction tx = Active.Document.TransactionManager.StartLockedTransaction())
			{
				DBObject ent = tx.GetObject(id, OpenMode.ForRead);
				var xd = ent.XData;
				if (xd != null)
				{
					ResultBufferEnumerator enumirator = xd.GetEnumerator();
					while (enumirator.MoveNext())
					{
						TypedValue value = enumirator.Current;
						if (value.TypeCode == XData.CODE_APPNAME && value.Value.ToString().Contains("ZALBENEX-V-"))
						{
							valveIdApp = value.Value.ToString();
						}
					}
				}
				tx.Commit();
			}
			return valveIdApp;
		}
		// Get Area Methods
		public static void PolylinesToValve()
		{
			var options = new PromptSelectionOptions();
			options.MessageForAdding = "Select Polylines to assign to valve";
			// An empty filter list accepts any selected object; the polyline cast below sorts
			// them.
			var filter = new SelectionFilter(new TypedValueList());
			var prompt = Active.Editor.GetSelection(options, filter);
			var totalarea = 0.0;
			//sumup the polyline areas
			if (prompt.Status != PromptStatus.OK)
			{
				return;
			}
			using (LockedTransaction tx = Active.Document.TransactionManager.StartLockedTransaction())
			{
				foreach (ObjectId id in prompt.Value.GetObjectIds())
				{
					Polyline poly = tx.GetObject(id, OpenMode.ForRead) as Polyline;
					if (poly != null)
					{
						if (poly.Closed)
						{
							totalarea += poly.Area;
						}
						else
						{
							Active.WriteMessage($"Polylines must be closed.");
							// One open polyline ends the whole command, so nothing is assigned;
							// the transaction only read objects, so leaving without Commit loses
							// nothing.
							return;
						}
					}
				}
				tx.Commit();
			}
			// If no closed polyline added any area, the command ends without prompting for a
			// valve.
			if (totalarea <= 0)
			{
				return;
			}
			//Prompt  the user for the valve
			var valve = PromptUserForSingleControlValveOrDesignator($"\nPick Valve to assign total areas ({totalarea.ToString("F1")}) to: ");
			if (valve != null)
			{
				valve.Area = totalarea;
				valve.ShowDesignator(valve.Position);
			}
		}
		/// <summary>
		/// Assigns the area of each closed polyline on the picked layer to the valve of the first
		/// sprinkler found inside it, then redraws the designator of each valve that was touched.
		/// Polylines with no sprinkler inside, or whose handle does not resolve, are coloured 1
		/// (red).
		/// </summary>
		public static void AreasToValves()
		{
			//User selects areas
			var prompt = Active.Editor.GetEntity("\nSelect polyline on area layer:");
			if (prompt.Status != PromptStatus.OK)
			{
				return;
			}
			string areaLayer = "";
			using (LockedTransaction tx = Active.Document.TransactionManager.StartLockedTransaction())
			{
				areaLayer = ((Entity)tx.GetObject(prompt.ObjectId, OpenMode.ForRead)).Layer;
				tx.Commit();
			}
			// An empty layer name means no layer could be read, so nothing is done.
			if (areaLayer.Length <= 0)
			{
				return;
			}
			var timer = Stopwatch.StartNew();
			//Get group of polylines on that layer
			TypedValue[] plfilterlist = new TypedValue[1] { new TypedValue((int)DxfCode.LayerName, areaLayer) };
			ObjectIdCollection itemstochange = new ObjectIdCollection();
			PromptSelectionResult prplsetresult = Active.Editor.SelectAll(new SelectionFilter(plfilterlist));

			//Get group of blocks
			PromptSelectionResult prblocksetresult = Active.Editor.SelectAll(ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.SprinklerBlocks));
			ObjectIdCollection valvestoregen = new ObjectIdCollection();
			// Both selections must succeed; if the layer or the sprinkler search comes back empty,
			// the command ends without a message.
			if (prplsetresult.Status == PromptStatus.OK && prblocksetresult.Status == PromptStatus.OK)
			{
				using (LockedTransaction tx = Active.Document.TransactionManager.StartLockedTransaction())
				{
					foreach (ObjectId idpoly in prplsetresult.Value.GetObjectIds())
					{
						Polyline area = tx.GetObject(idpoly, OpenMode.ForRead) as Polyline;
						{
							if (area == null || area.Closed == false)
							{
								continue;
							}
							string closestvalve = "";
							double areaSqFt = area.Area;
							foreach (ObjectId id in prblocksetresult.Value.GetObjectIds())
							{
								//get the block reference
								BlockReference blockobj = (BlockReference)tx.GetObject(id, OpenMode.ForRead);
								// Only points strictly inside count, and the first match ends the
								// search, so a polygon holding sprinklers from two valves goes to
								// whichever sprinkler comes first in the selection.
								if (area.GetPointContainment(blockobj.Position) == PointContainment.Inside)
								{
									closestvalve = XData.ReadString(blockobj.ObjectId, ZALBENEX_AppName.VALVEID_HANDLE);
									break;
								}
							}
							if (closestvalve.Length > 0)
							{
								ObjectId valveID = Utililty.GetObjectIDFromHandle(closestvalve);
								if (valveID != ObjectId.Null)
								{
									ControlValve valve = new ControlValve(valveID);
									// valvestoregen records which valves have been reset to zero
									// in this run, so old totals are replaced. Later polygons for
									// the same valve add on: polygons of 300 and 450 give 750.
									if (!valvestoregen.Contains(valveID))
									{
										valve.Area = 0;
										valvestoregen.Add(valveID);
									}
									valve.Area += areaSqFt;

									if (!itemstochange.Contains(valveID))
									{
										itemstochange.Add(valveID);
									}
									// Tags the polyline with the valve handle so that it can be
									// traced back to its valve.
									Utililty.WriteValveIDXdata(idpoly, closestvalve);
								}
								else
								{
									Utililty.SetColor(idpoly, 1);
								}
							}
							else
							{
								Utililty.SetColor(idpoly, 1);
							}
						}
					}
					// Designators are redrawn only once per valve, after all polygon areas have
					// been added up.
					foreach (ObjectId id in itemstochange)
					{
						ControlValve valve = new ControlValve(id);
						valve.ShowDesignator(valve.Position);
					}
					tx.Commit();
					timer.Stop();
					Active.WriteMessage($"{itemstochange.Count} valves updated with area, elapsed time: {timer.ElapsedMilliseconds} ms.");
				}

			}
		}
		/// <summary>
		/// Splits each closed polygon's area among the sprinklers inside it, in proportion to how
		/// much of each sprinkler's throw circle falls inside the polygon. Each share is drawn as a
		/// hatched region on the weighted layer. Then each control valve's area is set to the sum
		/// of the weighted areas of its sprinklers.
		/// </summary>
		public static void WeightedAreasToValves()
		{
			///- select an area (make sure it is on its own layer)
			var prompt = Active.Editor.GetEntity("\nSelect polyline on area layer:");
			if (prompt.Status != PromptStatus.OK)
			{
				return;
			}
			string areaLayer = "";
			using (LockedTransaction tx = Active.Document.TransactionManager.StartLockedTransaction())
			{

				areaLayer = ((Entity)tx.GetObject(prompt.ObjectId, OpenMode.ForRead)).Layer;
				tx.Commit();
			}
			if (areaLayer.Length <= 0)
			{
				return;
			}
			var timer = Stopwatch.StartNew();
			//Get all the polylines on that layer
			var weightedLayer = ZALBENEX_Settings.IrrigationLayerPrefix + "Weighted Area";
			//FOR EACH CLOSED POLYLINE
			TypedValue[] plfilterlist = new TypedValue[]
			{
				new TypedValue((int)DxfCode.LayerName, areaLayer),
				new TypedValue((int)DxfCode.Operator, "<or"),
				new TypedValue((int)DxfCode.Start, "POLYLINE"),
				new TypedValue((int)DxfCode.Start, "LWPOLYLINE"),
				new TypedValue((int)DxfCode.Operator, "or>")
			};			
			PromptSelectionResult prplsetresult = Active.Editor.SelectAll(new SelectionFilter(plfilterlist));

			//Get all the sprinklers
			PromptSelectionResult prblocksetresult = Active.Editor.SelectAll(ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.SprinklerBlocks));

			//Setup a layer to draw weight boundaries
			Utililty.MakeLayer(weightedLayer, 5, false);
			// Both selections must succeed; the weighted layer has already been created by this
			// point in either case.
			if (prplsetresult.Status == PromptStatus.OK && prblocksetresult.Status == PromptStatus.OK)
			{
				using (LockedTransaction tx = Active.Document.TransactionManager.StartLockedTransaction())
				{
					BlockTable blockTable = tx.GetObject(Active.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
					BlockTableRecord modelBTR = (BlockTableRecord)tx.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite);
					SprinklerFactory.DWGSprinklers();
					// Sprinkler objects are built once so that those already weighted can be
					// removed from the list as the loop goes.
					List<Sprinkler> sprinklers = prblocksetresult.Value.GetObjectIds().Select(id => new Sprinkler(id)).ToList();

					foreach (ObjectId idpoly in prplsetresult.Value.GetObjectIds())
					{
						Polyline poly = tx.GetObject(idpoly, OpenMode.ForRead) as Polyline;
						try
						{
							if (poly == null || !poly.Closed)
							{
								continue;
							}
							DBObjectCollection lineloop = new DBObjectCollection();
							lineloop.Add(poly);
							Region reg = Region.CreateFromCurves(lineloop)[0] as Region; // get bounding area a region
							if (reg == null)
							{
								continue;
							}
							double areaSqFt = poly.Area;
							double polyregArea = reg.Area;
							double totalsectarea = 0;
							List<Sprinkler> weightedsprinklers = new List<Sprinkler>();
							foreach (Sprinkler item in sprinklers)
							{
								if (poly.GetPointContainment(item.Position) == PointContainment.Inside)
								{
									//Section Polyline
									DBObjectCollection regioncollection = new DBObjectCollection();
									// An adjusted radius greater than 0 takes the place of the
									// nominal radius.
									var rad = item.Radius;
									if (item.AdjustedRadius > 0)
									{
										rad = item.AdjustedRadius;
									}
									Circle sprinklercircle = new Circle()
									{
										Center = item.Position,
										Normal = Vector3d.ZAxis,
										Radius = rad
									};
									regioncollection.Add(sprinklercircle);
									regioncollection.Add(poly);
									var regions = Region.CreateFromCurves(regioncollection);

									if (regions.Count >= 2)//one region from the circle, one from the polyline; their intersection is the sprinkler's share
									{
										Region regiontosubtractfrom = regions[0] as Region;
										reg = regions[1] as Region;
										if (regiontosubtractfrom != null)
										{
											// The intersection is left in regiontosubtractfrom, so
											// its area is the part of the sprinkler circle that
											// lies inside the polygon.
											regiontosubtractfrom.BooleanOperation(BooleanOperationType.BoolIntersect, reg);
											item.Area = regiontosubtractfrom.Area;
											totalsectarea += regiontosubtractfrom.Area;
											weightedsprinklers.Add(item);

											regiontosubtractfrom.Layer = weightedLayer;
											ObjectId id = modelBTR.AppendEntity(regiontosubtractfrom);
											//Make a hatch for each region
											Hatch hatchLoopTest = new Hatch();
											hatchLoopTest.HatchObjectType = HatchObjectType.NormalHatchObject;
											hatchLoopTest.SetHatchPattern(HatchPatternType.PreDefined, "SOLID");
											hatchLoopTest.Transparency = new Transparency(50);
											hatchLoopTest.Layer = weightedLayer;
											// The region and hatch are added to the transaction
											// before AppendLoop, so the region's ObjectId is in
											// the database when it is used as the associative
											// boundary.
											modelBTR.AppendEntity(hatchLoopTest);
											tx.AddNewlyCreatedDBObject(hatchLoopTest, true);
											tx.AddNewlyCreatedDBObject(regiontosubtractfrom, true);
											ObjectIdCollection tosplatter = new ObjectIdCollection();
											tosplatter.Add(id);
											hatchLoopTest.Associative = true;
											hatchLoopTest.AppendLoop(HatchLoopTypes.Default, tosplatter);
											hatchLoopTest.EvaluateHatch(true);
											reg.Dispose();                                            
										}
										regions.Dispose();
										regiontosubtractfrom.Dispose();
										sprinklercircle.Dispose();
									}
								}
							}
							double sprinklerstotal = 0;
							reg.Dispose();
							///go through sprinklers and compare area
							foreach (var item in weightedsprinklers)
							{
								///set the weigthed area on each sprinkler
								item.WeightedArea = item.Area / totalsectarea * areaSqFt;
								sprinklerstotal += item.WeightedArea;
								// Removing the sprinkler means one that lies inside overlapping
								// polygons is weighted only by the first polygon that reaches it.
								sprinklers.Remove(item);
							}
						}
						catch (System.Exception)
						{
							///show a meleader with "Problem getting regions"
							Utililty.MleaderNote(poly.StartPoint, "Problem creating region");
						}
					}
					// FOR EACH VALVE
					//        -get all the sprinklers on a valve matching valve id; loop to get accumulated sprinkler area for a valve
					//        -get the valve and set the area 

					// Alter the designator to use the weighted sprinkler area.                        
					double areaTotal = 0;
					int valveCount = 0;
					int sprinklerCount = 0;
					foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX_AppName.RCVALVE, true))
					{
						ControlValve cv = new ControlValve(id);
						//get valveID
						string valveID = GetValveIDApp(id);
						bool weightedComplete = true;
						double sprinklerAreaSum = 0;
						// Valves without a zone app name are skipped and keep their current area.
						if (valveID.Length > 2)
						{
							// Matches only objects that carry both this valve's zone app and the
							// sprinkler app.
							TypedValue[] filterlist = new TypedValue[4]
							{
								new TypedValue((int)DxfCode.Operator , "<and" ),
								new TypedValue((int)DxfCode.ExtendedDataRegAppName, valveID),
								new TypedValue((int)DxfCode.ExtendedDataRegAppName, ZALBENEX_AppName.SPRINKLER),
								new TypedValue((int)DxfCode.Operator , "and>" ),
							};
							PromptSelectionResult setresult = Active.Editor.SelectAll(new SelectionFilter(filterlist));
							if (setresult.Status == PromptStatus.OK)
							{
								foreach (ObjectId sid in setresult.Value.GetObjectIds())
								{
									var sprinkler = new Sprinkler(sid);
									// A weighted area of zero or less means the sprinkler lay in
									// no processed polygon. The valve is skipped with its area
									// untouched, and a note is placed at that sprinkler.
									if (sprinkler.WeightedArea > 0)
									{
										sprinklerAreaSum += sprinkler.WeightedArea;
									}
									else //Something not right highlight the sprinkler, set meleades, Skip the valve
									{
										weightedComplete = false;
										string em = $"Missing weighted area on sprinkler at {sprinkler.Position}, " +
											$"weighted area of {sprinkler.WeightedArea.ToString("F1")}";
										Utililty.MleaderNote(sprinkler.Position, em);
										break;
									}
								}
								if (weightedComplete)
								{
									cv.Area = sprinklerAreaSum;
									cv.ShowDesignator(cv.Position);
									valveCount++;
									sprinklerCount += setresult.Value.Count;
									areaTotal += sprinklerAreaSum;
								}
							}
						}
					}
					tx.Commit();
					timer.Stop();
					Active.WriteMessage($"{valveCount} valves ({sprinklerCount} sprinklers) updated with {areaTotal.ToString("F0")}" +
						$" area, elapsed time: {timer.ElapsedMilliseconds} ms.");
				}
			}
		}
		/// <summary>
		/// Redraws the designator of each selected RCV block at that valve's position.
		/// </summary>
		public static void UserShowDesignators()
		{
			//Regen All Designators
			var prompt = Active.Editor.GetSelection(ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.RCVBlocks));
			if (prompt.Status == PromptStatus.OK)
			{
				ObjectIdCollection ids = new ObjectIdCollection(prompt.Value.GetObjectIds());
				foreach (ObjectId id in ids)
				{
					ControlValve valve = new ControlValve(id);
					valve.ShowDesignator(valve.Position);
				}
			}
		}
		/// <summary>
		/// Re-links each control valve with its designators by handle, then erases every designator
		/// that no valve claimed. A valve whose stored VALVEID_HANDLE differs from its own handle
		/// re-points all objects under the old zone app name to its own handle.
		/// </summary>
		public static void HardRefreshValveHandles()
		{
			//regen valve handles and remove orphaned designators
			var ids = new ObjectIdCollection();
			foreach (ObjectId valveid in Active.GetAllObjectIDs(ZALBENEX_AppName.RCVALVE, true))
			{
				var handleon = valveid.Handle.ToString();
				var handleXdata = XData.ReadString(valveid,ZALBENEX_AppName.VALVEID_HANDLE);
				var designatorAppName = "ZALBENEX-V-" + handleXdata;
				if (!handleon.Equals(handleXdata)) //handle doesn't match
				{
					foreach (ObjectId item in Active.GetAllObjectIDs(designatorAppName, true))
					{
						if (XData.HasAppName(item, ZALBENEX_AppName.DESIGNATOR))
						{
							var xdata = XData.ReadXData(valveid, ZALBENEX_AppName.RCVALVE);
							var newhandle = item.Handle.ToString();
							// Index 3 exists only in the RCVALVE layout written by InsertValve
							// (app name, two reals, and the handle string).
							if (xdata.Count > 3)
							{
								xdata[3] = new TypedValue(XData.CODE_STRING, newhandle);
							}                            
							XData.WriteXData(valveid, xdata);
							ids.Add(item);
						}
						// Every object under the stale app name, not only designators, gets its
						// valve-id xdata rewritten to this valve's handle.
						Utililty.WriteValveIDXdata(item,handleon);
					}
				}
				else
				{
					// When the handle matches, only the first designator found is kept, so any
					// duplicates are erased below.
					foreach (ObjectId item in Active.GetAllObjectIDs(designatorAppName, true))
					{
						if (XData.HasAppName(item, ZALBENEX_AppName.DESIGNATOR))
						{
							//KEEP THIS OBJECT
							ids.Add(item);
							break;
						}
					}                    
				}
			}
			// Any designator not collected in ids, including ones whose valve no longer exists, is
			// erased.
			foreach (ObjectId item in Active.GetAllObjectIDs(ZALBENEX_AppName.DESIGNATOR, true))
			{
				if (!ids.Contains(item))
				{
					Utililty.Erase(item);
				}
			}
		}
		// NEW AREA METHODS
		public static ControlValve PromptUserForSingleControlValveOrDesignator(string msg)
		{
			ControlValve rtrn = null;
			PromptEntityOptions options = new PromptEntityOptions(msg);
			options.SetRejectMessage($"Must be a valve/designator on a sized zone.");
			options.AddAllowedClass(typeof(BlockReference), true);
			PromptEntityResult prompt = Active.Editor.GetEntity(options);
			// A cancelled pick leaves ObjectId as Null, so the result stays null.
			if (prompt.ObjectId != ObjectId.Null)
			{
				var valveid = Utililty.GetObjectIDFromHandle(XData.ReadString(prompt.ObjectId, ZALBENEX_AppName.VALVEID_HANDLE));
				if (!valveid.IsNull)
				{
					rtrn = new ControlValve(valveid);
				}
				else if (XData.HasAppName(prompt.ObjectId, ZALBENEX_AppName.RCVALVE))
				{
					rtrn = new ControlValve(prompt.ObjectId);
				}
			}
			return rtrn;
		}
		/// <summary>
		/// Selects objects by the RCVALVE and DESIGNATOR app names and resolves each through
		/// VALVEID_HANDLE into one ControlValve per distinct valve, in selection order. Objects
		/// whose handle does not resolve are dropped.
		/// </summary>
		public static List<ControlValve> PromptUserforMultipleControlValvesOrDesignators(string msg = "\nSelect valves:")
		{
			List<ControlValve> valves = new List<ControlValve>();
			ObjectIdCollection valveids = new ObjectIdCollection();
			// Prepare list to store Valve IDs
			var options = new PromptSelectionOptions();
			options.MessageForAdding = msg;
			var appNames = new string[]
			{
				ZALBENEX_AppName.RCVALVE,
				ZALBENEX_AppName.DESIGNATOR,
			};
			var filter = ZALBENEX_SelectionFilter.AllAppNamesFilter(appNames);
			PromptSelectionResult prompt = Active.Editor.GetSelection(options, filter);
			if (prompt.Status == PromptStatus.OK)
			{
				using (LockedTransaction tx = Active.Document.TransactionManager.StartLockedTransaction())
				{
					foreach (ObjectId id in prompt.Value.GetObjectIds())
					{
						var valveid = Utililty.GetObjectIDFromHandle(XData.ReadString(id,ZALBENEX_AppName.VALVEID_HANDLE));
						// The valveids check stops a valve and its designator, when both are
						// selected, from giving the same valve twice.
						if (!valveid.IsNull && !valveids.Contains(valveid))
						{
							valveids.Add(valveid);
							valves.Add(new ControlValve(valveid));
						}
					}
					tx.Commit();
				}
			}
			return valves;
		}
	}
}
