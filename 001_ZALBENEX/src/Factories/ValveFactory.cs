/*
 * Inserts irrigation valve blocks into an AutoCAD drawing and links drawing objects to valves
 * through XData app names and handles. Valve definitions come from the metric or imperial tables,
 * from TSV files (each row is also written to the ZALBENEX_VALVES named dictionary), or from that
 * dictionary read back. The interactive insert path drags a jig, snaps to and splits a nearby
 * mainline, then InsertValve places the block with its app-name XData. Area commands sum closed
 * polyline areas onto ControlValve objects, either directly, by sprinkler containment, or weighted
 * by sprinkler coverage, and then redraw the valve designators. The remaining methods select a
 * zone by its valve app name, repair valve handle links and duplicate designators, and turn picked
 * valves or designators into ControlValve objects.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using ZALBENEX.Irrigation;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.AutoCAD_Extensions;
using ZALBENEX.Jigs;
using GeometryExtensions;

namespace ZALBENEX.Factories
{
	internal static class ValveFactory
	{
		/// <summary>
		/// DXF group code 1001 marks a registered application name in XData, so a filter on this
		/// code matches every entity that carries the given app name.
		/// </summary>
		private const int REGAPPCODE = 1001;

		/// <summary>
		/// Returns dictionary of valves dependent on units used
		/// </summary>
		/// <returns></returns>
		public static Dictionary<string, ValveDefinition> ProjectValves()
		{
			// The project's unit setting alone decides which table is used.
			if(IrrigationProject.IsMetric) return ZALBENEX_Application.MetricValves;
			else return ZALBENEX_Application.ImperialValves;
		}


		/// <summary>
		/// Insert valve into drawing, prompts for Position and Rotation and/or Split
		/// </summary>
		/// <param name="blockName"></param>
		/// <returns></returns>
		public static ObjectId UserInsertValve(string blockName)
		{
			// The name must match a stored key exactly, and keys built by ReadTSVFile are
			// upper-cased block names; an unmatched name only writes a message and returns
			// ObjectId.Null, which callers must check.
			if(ProjectValves().ContainsKey(blockName))
				return UserInsertValve(ProjectValves()[blockName]);

			Active.WriteMessage($"Unable to find valve {blockName}");
			return ObjectId.Null;
		}

		public static ObjectId UserInsertValve(ValveDefinition valveDef = null)
		{
			// With no definition passed in, the valve currently selected on the tool palette is
			// used.
			if(valveDef == null)
			{
				if(ZALBENEX_Palettes._valveControl == null)
				{
					// SendStringToExecute only queues the command, so the palette may still be
					// missing at the next check; in that case the method returns Null without
					// inserting anything.
					Active.Document.SendStringToExecute("IR_TOOLPALETTE ", true, false, false); //load palettes.
				}

				if(ZALBENEX_Palettes._valveControl == null) return ObjectId.Null;

				valveDef = ZALBENEX_Palettes._valveControl.SelectedValve;
			}

			// Definitions with an ID of zero or less are not inserted; ReadTSVFile drops only
			// negative IDs, so a row with ID 0 can load but never insert.
			if(valveDef.ID <= 0)
			{
				return ObjectId.Null; //not connected to provider
			}

			// The setting is read once so the rotation rule stays fixed for the whole insertion.
			bool UseUserRotation = ZALBENEX_Settings.RotateValves;
			// The current layer is captured before switching to the valve layer so both exit paths
			// can restore it, though always with colour 7.
			string CurrentLayerName = Active.GetCurrentLayer();
			Utililty.SetLayer(ZALBENEX_Settings.ValveLayerName, ZALBENEX_Settings.ValveLayerColor);

			ValveJig jig = new ValveJig(valveDef);
			if(Active.Editor.Drag(jig).Status == PromptStatus.OK) //User selects position and rotation
			{
				// The dragged point, which is replaced by the snapped point on the mainline when
				// one is found.
				Point3d InsP = jig.LastPoint;
				bool SplitMain = false;
				double Rotation = 0d;

				//Find nearest entity within tolerance
				FuzzyEntity Entity = new FuzzyEntity(InsP, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.MainlinePolys));

				// A non-null id means a mainline polyline lay within tolerance of the picked
				// point, so the valve is placed on it and the main is split there.
				if(Entity.ObjId != ObjectId.Null)
				{
					SplitMain = true;
					//get the rotation in rads from x axis at the nearest point on main´s pline
					using(Transaction tr = Active.Document.TransactionManager.StartLockedTransaction())
					{
						Curve crv = tr.GetObject(Entity.ObjId, OpenMode.ForRead) as Curve;
						if(crv != null)
						{
							// The parameter at the snapped point gives the tangent direction
							// there, so the valve lines up with the pipe even on curved or
							// multi-segment mains.
							double param = crv.GetParameterAtPoint(Entity.Point);
							//Angle of tangent on nearest point at close parameter to new inspoint
							Rotation = crv.GetFirstDerivative(param).RadsFromXAxis();
							InsP = Entity.Point;
						}
					}

					// The split runs after the read transaction is closed, and it runs even when
					// the object could not be read as a Curve.
					PipeFactory.SplitPipePolyline(Entity.ObjId, Entity.Point);
				}
				 

				// The rotation prompt is offered only when no main was snapped and the setting
				// allows it, and it starts from 0; snapped valves keep the pipe tangent.
				if(!SplitMain & UseUserRotation)
				{
					Rotation = Utililty.PromptUserRotation(InsP, Rotation); //otherwise user prompt
				}

				ObjectId valveId = InsertValve(valveDef, InsP, Rotation);
				Utililty.SetLayer(CurrentLayerName, 7);
				return valveId;
			}
			Utililty.SetLayer(CurrentLayerName, 7);
			return ObjectId.Null;
		}

		/// <summary>
		/// INSERTS a valve of specified type (replaces real blocks with symbols if they don't exist) 
		/// </summary>
		/// <param name="def">definition of valve to insert</param>
		/// <param name="ins">point</param>
		/// <param name="rotation">rads from x axis</param>
		public static ObjectId InsertValve(ValveDefinition def, Point3d ins, double rotation)
		{
			ObjectId Id = ObjectId.Null;
			// A null definition returns ObjectId.Null without changing the drawing.
			if(def == null) return Id;

			ObjectId valveDefID = Blocks.AddBlockDef(def.Blockname);
			// The scale is uniform: drawing scale times plot size, so a drawing scale of 20 with a
			// plot size of 0.5 gives 10 on every axis.
			Scale3d mscale = new Scale3d(Active.DrawingScale * def.Plotsize);

			Dictionary<string, string> atts = null;

			// Only one attribute, tagged "#", is filled; without def.Attribute, atts stays null
			// and no attribute values are passed.
			if(def.Attribute != null)
				atts = new Dictionary<string, string>() { { "#", def.Attribute } };

			// XData for remote control valves is an app name followed by two reals and a string;
			// HardRefreshValveHandles later replaces that string with a designator handle.
			TypedValueList xRec = new TypedValueList
			{
				new TypedValue(XData.CODE_APPNAME,ZALBENEX_AppName.RCVALVE),
				new TypedValue(XData.CODE_REAL,0),
				new TypedValue(XData.CODE_REAL,0),
				new TypedValue(XData.CODE_STRING,"")
			};

			// The match is a case-sensitive substring test, so both "IR-RCV" and "IR-DRCV" keep
			// the RCV data and any other block gets the main-valve app with an integer marker
			// instead.
			if(!def.Blockname.Contains("RCV"))
			{
				xRec = new TypedValueList
				{
				new TypedValue(XData.CODE_APPNAME,ZALBENEX_AppName.MAINVALVE),
				new TypedValue(XData.CODE_INT, 42)
				};
			}
			TypedValueList xAppName = new TypedValueList
				{
				new TypedValue(XData.CODE_APPNAME,ZALBENEX_AppName.VALVE),
				new TypedValue(XData.CODE_INT, 42)
				};

			// The VALVE group is appended after the type-specific group, so every inserted valve
			// carries two app groups.
			xRec.AddRange(xAppName);

			// App names must exist in the RegApp table before XData that refers to them can be
			// attached.
			XData.RegisterApps(xRec);

			Id = Blocks.InsertBlockAtPoint(valveDefID, ins, mscale, rotation, ZALBENEX_Settings.ValveLayerName, atts, xRec, 256);


			return Id;
		}

		/// <summary>
		/// Returns dictionary of user inserted valves from dictionary in drawing with Blockname as key
		/// </summary>
		/// <returns></returns>
		public static Dictionary<string, ValveDefinition> DWGValves()
		{
			var DWGValvesDict = new Dictionary<string, ValveDefinition>();

			// With no active document, an empty dictionary is returned.
			if(Active.Document == null) return DWGValvesDict;

			using(LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
			{
				// Each entry is an Xrecord written by ReadTSVFile through
				// AddXrecordToNamedDictionary, keyed by the upper-cased block name.
				foreach(DBDictionaryEntry entry in Active.GetNamedDictionary("ZALBENEX_VALVES", tr))
				{
					Xrecord xRecord = (Xrecord)tr.GetObject(entry.Value, OpenMode.ForRead);
					if(xRecord == null) continue;

					ResultBuffer xDataValues = xRecord.Data;

					ValveDefinition valveDef = new ValveDefinition(xRecord);
					
					// Keys are upper-cased to match the keys ReadTSVFile uses, so both sources can
					// be looked up the same way.
					DWGValvesDict.Add(valveDef.Blockname.ToUpper(), valveDef);
				}

				tr.Commit();
			}

			return DWGValvesDict;
		}

		/// <summary>
		/// Updates drawing dictionary with vaves from provider
		/// Returns dictionary of valves in Acad format
		/// </summary>
		/// <returns></returns>
		public static Dictionary<string, ValveDefinition> ReadTSVFile(string path)
		{
			// Only files in the top folder whose names contain "Valve" and end in .tsv are read;
			// the order of files decides which duplicate row wins.
			string[] files = Directory.GetFiles(path, "*Valve*.tsv");
			var valves = new Dictionary<string, ValveDefinition> { };

			foreach(string file in files)
			{
				if(!File.Exists(file)) continue;

				using(StreamReader sr = new StreamReader(file))
				{
					// The first line of every file is dropped as a header, even if it holds data.
					sr.ReadLine(); //Skip header ROW
					while(!sr.EndOfStream)
					{
						string line = sr.ReadLine();

						// Lines that start with // are treated as comments and skipped.
						if(line.StartsWith("//")) continue;

						ValveDefinition def = new ValveDefinition(line);
						// Negative IDs are skipped, and keys are compared upper-cased, so "ir-rcv"
						// after "IR-RCV" in any file is ignored and the first row read wins.
						if(def.ID < 0 || valves.ContainsKey(def.Blockname.ToUpper())) continue;

						valves.Add(def.Blockname.ToUpper(), def);
						// Each accepted row is also stored in the drawing, so DWGValves can
						// rebuild the table later without the files.
						Active.AddXrecordToNamedDictionary("ZALBENEX_VALVES", def.Blockname.ToUpper(), def.XRecordData());
					}
				}
			}
			return valves;
		}

		public static ValveDefinition DefaultRCV()
		{
			//read from symbol if present
			Dictionary<string, ValveDefinition> DrawingValves = DWGValves();

			// The imperial table is the fallback only when the drawing holds no stored valves,
			// even for metric projects; a missing "IR-RCV" key throws KeyNotFoundException.
			if(DrawingValves.Count == 0)
				DrawingValves = ZALBENEX_Application.ImperialValves;

			return DrawingValves["IR-RCV"];
		}

		public static ValveDefinition DefaultDRCV()
		{
			//read from symbol if present
			Dictionary<string, ValveDefinition> DrawingValves = DWGValves();

			// Same fallback as DefaultRCV; the indexer throws if "IR-DRCV" is not present.
			if(DrawingValves.Count == 0)
				DrawingValves = ZALBENEX_Application.ImperialValves;

			return DrawingValves["IR-DRCV"];
		}

		public static void SelectSizedNetWork()
		{
			PromptEntityResult per = Active.Editor.GetEntity("Select object on zone:");

			if(per.Status == PromptStatus.OK)
			{
				// The picked object's "ZALBENEX-V-" app name identifies which valve zone it
				// belongs to.
				string VaveIDAppName = GetValveIDApp(per.ObjectId);

				// An empty string means the object had no such app name.
				if(VaveIDAppName.Length < 2)
				{
					Active.WriteMessage("\nNo ValveID found on object.");
					return;
				}

				// A filter on the app-name group code selects every entity in the drawing that
				// carries this valve's app name, that is, the whole zone.
				TypedValue[] tvs = new TypedValue[] { new TypedValue(REGAPPCODE, VaveIDAppName) };

				PromptSelectionResult selRes = Active.Editor.SelectAll(new SelectionFilter(tvs));

				if((int)selRes.Status == (int)PromptStatus.OK)
				{
					// Setting the implied selection leaves the found objects selected for the next
					// command.
					Active.Editor.SetImpliedSelection(selRes.Value.GetObjectIds());
					Active.WriteMessage("\n" + selRes.Value.Count + " objects found.");
				}
			}
			else
				Active.WriteMessage("\nError Selecting object.");
		}

		/// <summary>
		/// Attempts to get ValveID from XData for the supplied ObjectId
		/// </summary>
		/// <param name="id"></param>
		/// <returns>AppName XData string</returns>
		public static string GetValveIDApp(ObjectId id)
		{
			string AppName = "";
			using(LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
			{
				DBObject obj = tr.GetObject(id, OpenMode.ForRead);

				ResultBuffer xd = obj.XData;

				if(xd != null)
				{
					// All XData values are scanned, so if several matching app names are present,
					// the last one wins.
					var xRes = xd.GetEnumerator();
					while(xRes.MoveNext())
					{
						TypedValue xRec = xRes.Current;
						if(xRec.TypeCode == XData.CODE_APPNAME && xRec.Value.ToString().Contains("ZALBENEX-V-"))
						{
							AppName = xRec.Value.ToString();
						}
					}
				}
				tr.Commit();
			}

			return AppName;
		}

		/// <summary>
		/// Convert closed polylines on any layer to AreaID arrays on a single valve
		/// </summary>
		public static void PolylinesToValve()
		{
			PromptSelectionOptions pso = new PromptSelectionOptions
			{
				MessageForAdding = "Select Polylines to assign to valve"
			};
			// The empty filter accepts any entity; objects that are not polylines are skipped by
			// the cast below.
			SelectionFilter filter = new SelectionFilter(new TypedValueList());
			PromptSelectionResult psr = Active.Editor.GetSelection(pso, filter);
			if(psr.Status != PromptStatus.OK) return;

			double totalArea = 0d;

			using(Transaction tr = Active.Document.TransactionManager.StartLockedTransaction())
			{
				foreach(ObjectId id in psr.Value.GetObjectIds())
				{
					Polyline pl = tr.GetObject(id, OpenMode.ForRead) as Polyline;
					if(pl != null)
					{
						if(pl.Closed)
						{
							//Add area
							totalArea += pl.Area;
						}
						else
						{
							// One open polyline ends the command with no area assigned, even if
							// closed ones were already summed.
							Active.WriteMessage("Polylines must be closed.");
							return;
						}
					}
				}
				tr.Commit();
			}
			// Nothing closed was selected, or the areas summed to zero, so the valve prompt is
			// skipped.
			if(totalArea <= 0d) return;
			ControlValve valve = PromptUserForSingleControlValveOrDesignator($"\nPick Valve to assign total areas ({totalArea.ToString("F1")}) to: ");
			if(valve != null)
			{
				// The total replaces the valve's area rather than adding to it.
				valve.Area = totalArea;
				valve.ShowDesignator(valve.Position);
			}
		}

		/// <summary>
		/// Polylines to valves
		/// </summary>
		public static void AreasToValves()
		{
			PromptEntityResult ent = Active.Editor.GetEntity("\nSelect polyline on area layer:");
			if((int)ent.Status == (int)PromptStatus.OK)
			{
				string layer = "";
				using(LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
				{
					// The layer of the picked entity decides which polylines are processed: every
					// entity on that layer.
					layer = ((Entity)tr.GetObject(ent.ObjectId, OpenMode.ForRead)).Layer;

					tr.Commit();
				}

				if(layer.Length > 0)
				{
					//start timer
					System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

					TypedValue[] Filter = new TypedValue[] { new TypedValue((int)DxfCode.LayerName, layer) };
					ObjectIdCollection valveDesignatorIDs = new ObjectIdCollection();
					PromptSelectionResult psr1 = Active.Editor.SelectAll(new SelectionFilter(Filter));
					PromptSelectionResult psr2 = Active.Editor.SelectAll(ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.SprinklerBlocks));
					ObjectIdCollection updatedVavles = new ObjectIdCollection();

					// Both selections must succeed, so a drawing with no sprinkler blocks, or
					// nothing on the layer, changes nothing.
					if((int)psr1.Status == (int)PromptStatus.OK && (int)psr2.Status == (int)PromptStatus.OK)
					{
						using(LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
						{
							//Get collection of polylines
							foreach(ObjectId id in psr1.Value.GetObjectIds())
							{
								Polyline pline = tr.GetObject(id, OpenMode.ForRead) as Polyline;
								if(pline == null) continue;
								if(!pline.Closed) continue;
								string vID = "";
								//allocate closed polyline area to sprinkler valve in xdata
								//check xdata for valveid handle
								//get ID of sprinklers and compute total
								double plArea = pline.Area;
								// The first sprinkler found inside the polyline decides the valve;
								// other sprinklers inside are not checked.
								foreach(ObjectId sID in psr2.Value.GetObjectIds())
								{
									// The direct cast relies on the sprinkler filter returning
									// only block references.
									BlockReference br = (BlockReference)tr.GetObject(sID, OpenMode.ForRead);
									if(pline.GetPointContainment(br.Position) == PolylineContainment.Inside)
									{
										vID = XData.ReadString(br.ObjectId, ZALBENEX_AppName.VALVEID_HANDLE);
										break;
									}
								}

								if(vID.Length > 0)
								{
									ObjectId valveID = Utililty.GetObjectIDFromHandle(vID);
									if(valveID != ObjectId.Null)
									{
										ControlValve valve = new ControlValve(valveID);
										// A valve's area is reset to zero the first time it is
										// seen in this run, so running the command again does not
										// accumulate; two polylines of 120 and 80 on one valve
										// give 200.
										if(!updatedVavles.Contains(valveID))
										{
											valve.Area = 0d;
											updatedVavles.Add(valveID);
										}
										valve.Area += plArea;
										if(!valveDesignatorIDs.Contains(valveID)) valveDesignatorIDs.Add(valveID);
										// The polyline is tagged with the valve handle so it is
										// linked to that valve's zone.
										Utililty.WriteValveIDXdata(id, vID);
									}
									else
										Utililty.SetColor(id, 1);
								}
								else
									Utililty.SetColor(id, 1);
							}
							//write out area to xdata and return count
							foreach(ObjectId vId in valveDesignatorIDs)
							{
								// Designators are redrawn once per valve, after all its polyline
								// areas have been added.
								ControlValve v = new ControlValve(vId);
								v.ShowDesignator(v.Position);
							}
							tr.Commit();
							sw.Stop();
							Active.WriteMessage($"{valveDesignatorIDs.Count} valves updated with area, elapsed time: {sw.ElapsedMilliseconds} ms.");
						}
					}
				}
			}
		}

		/// <summary>
		/// Converts polyline areas to valves with weighted areas
		/// </summary>
		public static void WeightedAreasToValves()
		{
			PromptEntityResult ent = Active.Editor.GetEntity("\nSelect polyline on area layer:");
			if((int)ent.Status == (int)PromptStatus.OK)
			{
				string layer = "";
				using(LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
				{
					layer = ((Entity)tr.GetObject(ent.ObjectId, OpenMode.ForRead)).Layer;

					tr.Commit();
				}

				if(layer.Length > 0)
				{
					//start timer
					System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
					string layerName = ZALBENEX_Settings.IrrigationLayerPrefix + "Weighted Area";



					// The top-level conditions are combined with AND: entities on the picked layer
					// that are also POLYLINE or LWPOLYLINE.
					TypedValue[] Filter = new TypedValue[] {
						new TypedValue((int)DxfCode.LayerName, layer),
						new TypedValue((int)DxfCode.Operator, "<or"),
						new TypedValue((int)DxfCode.Start, "POLYLINE"),
						new TypedValue((int)DxfCode.Start, "LWPOLYLINE"),
						new TypedValue((int)DxfCode.Operator, "or>")
					};

					PromptSelectionResult psr1 = Active.Editor.SelectAll(new SelectionFilter(Filter));
					PromptSelectionResult psr2 = Active.Editor.SelectAll(ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.SprinklerBlocks));

					// The output layer for the clipped coverage regions and hatches is created
					// before the transaction starts.
					Utililty.MakeLayer(layerName, 5, false);

					/*CircularSector
					 * 
					 * Create circular sector at each sprinkler
					 * Compute area
					 * Get percent from total
					 * where only one sprinkler sets 100%
					 * if sprinkler overlaps polyline then it can be either weighted
					 * or just represent that area.
					 */

					if((int)psr1.Status == (int)PromptStatus.OK && (int)psr2.Status == (int)PromptStatus.OK)
					{
						using(LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
						{
							BlockTable bt = (BlockTable)tr.GetObject(Active.Database.BlockTableId, OpenMode.ForRead);
							BlockTableRecord btr = (BlockTableRecord)tr.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite);
							//read polyline to double array verts
							//check each sprinkler againts polyline and boolean weighted areas

							SprinklerFactory.DWGSprinklers();

							// Sprinkler objects are built once and removed as they are assigned,
							// so a sprinkler weighted for one polyline is not used again for later
							// ones.
							List<Sprinkler> sprinklers = psr2.Value.GetObjectIds().Select(id => new Sprinkler(id)).ToList();

							foreach(ObjectId id in psr1.Value.GetObjectIds())
							{
								Polyline pline = tr.GetObject(id, OpenMode.ForRead) as Polyline;

								try
								{
									if(pline == null) continue;
									if(!pline.Closed) continue;
									//Convert Polyline to Region
									DBObjectCollection objs = new DBObjectCollection();
									objs.Add(pline);

									// If the polyline cannot form a region, CreateFromCurves
									// throws, and the catch below places a note at the polyline's
									// start.
									Region outer = Region.CreateFromCurves(objs)[0] as Region;

									if(outer == null) continue;

									double plArea = pline.Area;
									double outArea = outer.Area;

									double totalArea = 0;
									List<Sprinkler> tmpSprinklers = new List<Sprinkler>();
									foreach(Sprinkler sprinkler in sprinklers)
									{
										//Sprinkler circular region within
										//Check polyline contains sprinkler
										if(pline.GetPointContainment(sprinkler.Position) == PolylineContainment.Inside)
										{
											DBObjectCollection objs1 = new DBObjectCollection();
											double useRadius = sprinkler.Radius;
											// A positive adjusted radius overrides the nominal
											// radius for the coverage circle.
											if(sprinkler.AdjustedRadius > 0d)
											{
												useRadius = sprinkler.AdjustedRadius;
											}
											Circle circle = new Circle(sprinkler.Position, Vector3d.ZAxis, useRadius);


											objs1.Add(circle);
											objs1.Add(pline);

											// The circle and the polyline each become a region;
											// the code takes the circle's region as index 0 and
											// the polyline's as index 1.
											DBObjectCollection regions = Region.CreateFromCurves(objs1);


											if(regions.Count >= 2)
											{
												Region ofCircle = regions[0] as Region;
												outer = regions[1] as Region;

												if(ofCircle != null)
												{
													// After the intersection, ofCircle holds only the
													// part of the sprinkler circle inside the zone, and
													// its area is that sprinkler's covered share.
													ofCircle.BooleanOperation(BooleanOperationType.BoolIntersect, outer);
													sprinkler.Area = ofCircle.Area;
													totalArea += ofCircle.Area;
													tmpSprinklers.Add(sprinkler);

													ofCircle.Layer = layerName;
													ObjectId rid = btr.AppendEntity(ofCircle);

													Hatch hatch = new Hatch();
													hatch.HatchObjectType = HatchObjectType.HatchObject;
													hatch.SetHatchPattern(HatchPatternType.PreDefined, "SOLID");
													hatch.Transparency = new Autodesk.AutoCAD.Colors.Transparency(50);
													hatch.Layer = layerName;
													btr.AppendEntity(hatch);
													// Both objects are added to the transaction before
													// the loop is appended, because an associative hatch
													// loop refers to database-resident objects by their
													// IDs.
													tr.AddNewlyCreatedDBObject(hatch, true);
													tr.AddNewlyCreatedDBObject(ofCircle, true);

													ObjectIdCollection loop = new ObjectIdCollection();
													loop.Add(rid);
													hatch.Associative = true;
													hatch.AppendLoop((int)HatchLoopTypes.Default, loop);
													hatch.EvaluateHatch(true);

													outer.Dispose();
												}
												regions.Dispose();
												ofCircle.Dispose();
												circle.Dispose();
											}

										}
									}
									double total = 0d;
									outer.Dispose();
									foreach(Sprinkler sprinkler in tmpSprinklers)
									{
										// Each sprinkler gets its share of the covered total
										// scaled to the polygon area: with a 300 polygon and
										// coverage of 100 and 50, the weights are 200 and 100,
										// which sum back to 300; a single sprinkler gets all 300.
										sprinkler.WeightedArea = (sprinkler.Area / totalArea) * plArea;
										total = total + sprinkler.WeightedArea;
										sprinklers.Remove(sprinkler);
									}
								}
								catch(System.Exception)
								{
									// Any failure for one polyline is noted in the drawing, and
									// processing moves on to the next polyline.
									Utililty.MleaderNote(pline.StartPoint, "Problem creating region");
								}
							}


							double assignedAreas = 0d;
							int valveCount = 0;
							int sprinklerCount = 0;
							// The second pass sums the stored weighted areas of each remote
							// control valve's sprinklers.
							foreach(ObjectId id in Active.GetAllObjectIDs(ZALBENEX_AppName.RCVALVE, true))
							{


								ControlValve valve = new ControlValve(id);
								//get valveID
								string valveHandle = GetValveIDApp(id);
								bool isWeighted = true;
								double valveWeightedArea = 0d;
								if(valveHandle.Length > 2)
								{
									//Find all sprinklers on this valve 
									TypedValue[] tvs = new TypedValue[] { new TypedValue((int)DxfCode.Operator, "<and"), new TypedValue(REGAPPCODE, valveHandle), new TypedValue(REGAPPCODE, ZALBENEX_AppName.SPRINKLER), new TypedValue((int)DxfCode.Operator, "and>") };
									PromptSelectionResult res = Active.Editor.SelectAll(new SelectionFilter(tvs));
									if((int)res.Status == (int)PromptStatus.OK)
									{
										//sum weighted areas
										foreach(ObjectId sID in res.Value.GetObjectIds())
										{
											Sprinkler spri = new Sprinkler(sID);
											if(spri.WeightedArea > 0d)
											{
												valveWeightedArea += spri.WeightedArea;
												continue;
											}
											// One sprinkler without a positive weighted area
											// leaves the whole valve unchanged and places a note
											// at that sprinkler.
											isWeighted = false;

											string missingString = $"Missing weighted area on sprinkler at {spri.Position}, " +
												$"weighted area of {spri.WeightedArea.ToString("F1")}";

											Utililty.MleaderNote(spri.Position, missingString);
											break;
										}
										if(isWeighted)
										{
											// The valve's area is replaced by the sum of the
											// weights, so it equals the polygon areas of its zone
											// rather than the raw circle coverage.
											valve.Area = valveWeightedArea;
											valve.ShowDesignator(valve.Position);
											valveCount += 1;
											sprinklerCount += res.Value.Count;
											assignedAreas += valveWeightedArea;
										}
									}
								}
							}

							tr.Commit();
							sw.Stop();
							Active.WriteMessage($"{String.Format("{0} valves ({1} sprinklers) updated with {2} area, elapsed time: ", valveCount, sprinklerCount, assignedAreas.ToString("F0"))}{sw.ElapsedMilliseconds} ms.");
						}
					}
				}
			}
		}

		/// <summary>
		/// Shows the designator of each selected valve
		/// </summary>
		public static void UserShowDesignators()
		{
			// The selection is limited to remote control valve blocks.
			PromptSelectionResult psr3 = Active.Editor.GetSelection(ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.RCVBlocks));
			if((int)psr3.Status == (int)PromptStatus.OK)
			{
				ObjectIdCollection valveids = new ObjectIdCollection(psr3.Value.GetObjectIds());
				foreach(ObjectId valveId in valveids)
				{
					ControlValve valve = new ControlValve(valveId);
					//does valve have correct designator and turn off others.
					valve.ShowDesignator(valve.Position);
				}
			}
		}

		/// <summary>
		/// Checks each valve's own handle against the handle stored in its XData, relinks
		/// designators and tagged objects when they differ, and then erases every designator not
		/// marked as kept, which also removes duplicates.
		/// </summary>
		public static void HardRefreshValveHandles()
		{
			//Get valves
			ObjectIdCollection keep = new ObjectIdCollection();
			foreach(ObjectId id in Active.GetAllObjectIDs(ZALBENEX_AppName.RCVALVE, true))
			{
				//does valve handle = handle in appname
				var valveHandle = id.Handle.ToString();
				var valveAppName = XData.ReadString(id, ZALBENEX_AppName.VALVEID_HANDLE);
				// Designators and zone objects of a valve carry an app name made from this prefix
				// and the stored handle.
				var designatorappName = "ZALBENEX-V-" + valveAppName;

				if(!valveHandle.Equals(valveAppName))
				{
					//overwrite in valve xdata
					//overwrite all designators
					//This will be slower because it loops all valves in entity search,
					//rather than setting it on first valve found.
					foreach(ObjectId desigId in Active.GetAllObjectIDs(designatorappName, true))
					{
						if(XData.HasAppName(desigId, ZALBENEX_AppName.DESIGNATOR))
						{
							var currentVal = XData.ReadXData(id, ZALBENEX_AppName.RCVALVE);
							var designatorHandle = desigId.Handle.ToString();

							// The fourth value is the string slot of the remote control valve
							// XData, which holds the designator handle; with several designators,
							// the last one written wins.
							if(currentVal.Count > 3)
							{
								currentVal[3] = new TypedValue(XData.CODE_STRING, designatorHandle);
							}
							//write it
							XData.WriteXData(id, currentVal);
							keep.Add(desigId); //keep this one - it is right.
						}
						//update to new handle
						Utililty.WriteValveIDXdata(desigId, valveHandle);
					}
				}
				else
				{
					//just keep the first
					foreach(ObjectId desigId in Active.GetAllObjectIDs(designatorappName, true))
					{
						if(XData.HasAppName(desigId, ZALBENEX_AppName.DESIGNATOR))
						{
							keep.Add(desigId);
							break;
						}
					}
				}
			}

			//now kill all but kept designators
			foreach(ObjectId desigId in Active.GetAllObjectIDs(ZALBENEX_AppName.DESIGNATOR, true))
			{
				// Designators not kept for any valve are erased.
				if(!keep.Contains(desigId))
				{
					Utililty.Erase(desigId);
				}
			}
		}

		/// <summary>
		/// Returns the single selected valve or Designator as a ControlValve class object 
		/// </summary>
		/// <param name="msg"></param>
		/// <returns></returns>
		public static ControlValve PromptUserForSingleControlValveOrDesignator(string msg)
		{
			ControlValve valve = null;
			PromptEntityOptions peo = new PromptEntityOptions(msg);
			peo.SetRejectMessage("Must be a valve/designator on a sized zone.");
			// Only block references can be picked; any other pick shows the reject message.
			peo.AddAllowedClass(typeof(BlockReference), true);

			PromptEntityResult res = Active.Editor.GetEntity(peo);
			// A cancelled or failed pick leaves the id Null, so null is returned.
			if(res.ObjectId != ObjectId.Null)
			{
				// A designator or any object that carries a valve handle resolves to its valve; if
				// that fails, a block with the remote control valve app is used directly.
				var valveID = Utililty.GetObjectIDFromHandle(XData.ReadString(res.ObjectId, ZALBENEX_AppName.VALVEID_HANDLE));
				if(!valveID.IsNull)
				{
					valve = new ControlValve(valveID);
				}
				else if(XData.HasAppName(res.ObjectId, ZALBENEX_AppName.RCVALVE))
				{
					valve = new ControlValve(res.ObjectId);
				}
			}
			return valve;
		}

		/// <summary>
		/// Returns multiple selected valves or Designators as ControlValve class objects 
		/// </summary>
		/// <param name="msg"></param>
		/// <returns></returns>
		public static List<ControlValve> PromptUserforMultipleControlValvesOrDesignators(string msg = "\nSelect valves:")
		{
			List<ControlValve> valves = new List<ControlValve>();
			var controlValveIDs = new ObjectIdCollection();

			PromptSelectionOptions pso = new PromptSelectionOptions();
			pso.MessageForAdding = msg;
						
			string[] appNames = { ZALBENEX_AppName.RCVALVE, ZALBENEX_AppName.DESIGNATOR};
			// The filter accepts entities that carry either app name, so valves and designators
			// can be mixed in one selection.
			PromptSelectionResult psr = Active.Editor.GetSelection(pso, ZALBENEX_SelectionFilter.AllAppNamesFilter(appNames)); //selection filter since AppName Filter find more than one valve.
			if(psr.Status != PromptStatus.OK) return valves;

			using(LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
			{
				foreach(ObjectId id in psr.Value.GetObjectIds())
				{
					// Each pick is resolved through its stored valve handle, so a valve is
					// included only if it carries its own handle, and picking a valve and its
					// designator yields one entry.
					var vId = Utililty.GetObjectIDFromHandle(XData.ReadString(id, ZALBENEX_AppName.VALVEID_HANDLE));

					//vId is a valveId
					if(!vId.IsNull && !controlValveIDs.Contains(vId))
					{
						controlValveIDs.Add(vId);
						valves.Add(new ControlValve(vId));
					}
				}
				tr.Commit();
			}

			return valves;
		}
	}
}
