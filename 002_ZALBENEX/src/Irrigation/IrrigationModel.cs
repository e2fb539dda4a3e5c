/*
 * Gathers the irrigation commands that act on the open drawing: sizing and evaluating zones behind
 * control valves, clearing sizing results, setting mainline demands and POC pressures, dimming or
 * highlighting zones, rotating labels, and exporting quantity and precipitation tables. Drawing
 * objects are found by the registered application names in their extended data, wrapped in model
 * objects (ControlValve, Sprinkler, HydraulicReservoir, HydraulicNode), and changed inside locked
 * transactions. Zone sizing builds a ZoneNetwork per selected valve from every lateral and every
 * sprinkler with positive flow. The mainline model combines the active POCs, main pipes, valves
 * and demand nodes, and the demand and pressure commands ask the mainline palette, when it is
 * open, to rebuild from the changed extended data.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Bricscad.EditorInput;
using Teigha.Runtime;
using Teigha.Colors;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using ZALBENEX.AutoCAD_Extensions;
using ZALBENEX.Factories;
using ZALBENEX.Hydraulic;
using ZALBENEX.AutodeskUtility;

namespace ZALBENEX.Irrigation
{
    /// <summary>
    /// Stateless collection of static command methods; everything they read or write lives in the
    /// active document's entities and their extended data, so calls may come in any order.
    /// </summary>
    public class IrrigationModel
    {
        /// <summary>
        /// When aggressive is false each zone is sized with SizeFromDefaultPipe, otherwise with
        /// AggressiveSizeFromDefaultPipe; both start from the project's lateral pipe. The laterals
        /// and sprinklers are collected once and shared by the network of every selected valve.
        /// </summary>
        public static void SizeValves(bool aggressive = false)
        {
            ObjectIdCollection objColl = new ObjectIdCollection();
            // The selection is limited to remote control valve blocks; a cancelled or empty pick
            // leaves objColl empty and the method returns before doing anything else.
            PromptSelectionResult selRes = Active.Editor.GetSelection(ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.RCVBlocks));
            if (selRes.Status == PromptStatus.OK)
            {
                objColl = new ObjectIdCollection(selRes.Value.GetObjectIds());
            }

            if (objColl.Count <= 0) return;

            // The default pipe is looked up by the configured lateral pipe key in the project pipe
            // table before any zone is built.
            var defaultPipe = PipeFactory.ProjectPipes()[ZALBENEX_Settings.LateralPipe];

            var pipeList = Active.GetAllPipePolylines(ZALBENEX.AutodeskUtility.ZALBENEX_AppName.SPRINKLER_LATERAL_PIPE);
            if (pipeList.Count <= 0)
            {
                Active.WriteMessage("No laterals found.");
                return;
            }

            // Only sprinklers with a flow above zero come back, so a drawing whose sprinklers all
            // have zero flow stops here with the message below.
            var sprinklerList = GetAllSprinklers();

            if (sprinklerList.Count <= 0)
            {
                Active.WriteMessage("No sprinklers found.");
                return;
            }

            foreach (ObjectId id in objColl)
            {
                //create a new ctrl each iteration
                ControlValve v = new ControlValve(id);

                //Check and make sure it isn't null. This shouldn't happen, but just in case!
                if (v == null) return;

                // The network is traced from this valve through the shared pipe and sprinkler
                // lists, so each valve yields its own set of links and attached objects.
                ZoneNetwork network = new ZoneNetwork(pipeList, sprinklerList, v);

                // Zones with no source link or that the network marks invalid are skipped without
                // a message and leave their existing data untouched.
                if (network.SourceLink != null && network.IsValid)
                {
                    double maxVelocity = ZALBENEX_Settings.MaxLatVelocity;
                    // The pressure-drop setting is scaled by 0.01 before sizing; a setting of 5 is
                    // passed as 0.05.
                    double maxPressureLoss = ZALBENEX_Settings.MaxPressureDrop * 0.01;

                    // Sizing writes to pipe entities, so it runs in a locked transaction that is
                    // committed once the whole zone is sized.
                    using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
                    {
                        if (!aggressive)
                        {
                            network.SizeFromDefaultPipe(defaultPipe, maxVelocity, maxPressureLoss, true);
                        }
                        else
                        {
                            network.AggressiveSizeFromDefaultPipe(defaultPipe, maxVelocity, maxPressureLoss, true);
                        }
                        // Commit makes the sized pipes permanent before the valve handle is
                        // written and stale links are cleared below.
                        tr.Commit();
                    }

                    //write the contol valve handle to the links
                    Utililty.WriteValveIDXdata(id, v.Handle);

                    //Clear old data from links that weren't sized
                    foreach (ObjectId linkID in network.GetAllEntities())
                    {
                        // Links the network reaches but did not attach were not sized this run, so
                        // any annotation or hydraulic data they carry from a previous run is
                        // removed.
                        if (!network.AttachedIDs.Contains(linkID)) 
                        {
                            List<string> appNames = XData.AppList(linkID);

                            // Flow arrows, pipe property blocks and pipe labels exist only as
                            // sizing annotations, so these objects are erased outright.
                            if (appNames.Contains(ZALBENEX_AppName.FLOW_ARROW) || appNames.Contains(ZALBENEX_AppName.PIPE_PROP_BLOCK) || appNames.Contains(ZALBENEX_AppName.PIPE_LABEL))
                            {
                                Utililty.Erase(linkID);
                            }

                            else
                            {
                                // Pipes that carry hydraulic properties keep their geometry but
                                // lose the stored results, and their color is reset to 256, which
                                // is ByLayer.
                                if (appNames.Contains(ZALBENEX_AppName.HYDRO_PROPS))
                                {
                                    HydraulicLink hydraulicLink = new HydraulicLink(linkID);
                                    hydraulicLink.ClearHydraulicData();
                                    Utililty.SetColor(linkID, 256);
                                }

                                // The valve-ID extended data is removed so the link no longer
                                // counts as part of this valve's zone.
                                Utililty.ClearValveIDXdata(linkID);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike SizeValves, this checks for laterals and sprinklers before asking for a
        /// selection, and every selected valve is evaluated inside one transaction committed at the
        /// end. Pipe sizes are left unchanged; only CalculateHydraulics runs on each valid zone.
        /// </summary>
        public static void EvaluateValves()
        {
            List<Pipe> laterals = Active.GetAllPipePolylines(ZALBENEX.AutodeskUtility.ZALBENEX_AppName.SPRINKLER_LATERAL_PIPE);

            if (laterals.Count <= 0)
            {
                Active.WriteMessage("No laterals found.");
                return;
            }

            List<Sprinkler> sprinklers = GetAllSprinklers();

            if (sprinklers.Count <= 0)
            {
                Active.WriteMessage("No sprinklers found.");
                return;
            }

            ObjectIdCollection objColl = new ObjectIdCollection();
            PromptSelectionResult selRes = Active.Editor.GetSelection(ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.RCVBlocks));
            if (selRes.Status == PromptStatus.OK)
            {
                objColl = new ObjectIdCollection(selRes.Value.GetObjectIds());
            }

            if (objColl.Count <= 0)
            {
                return;
            }

            var defaultPipe = PipeFactory.ProjectPipes()[ZALBENEX_Settings.LateralPipe];

            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (ObjectId id in objColl)
                {
                    //create a new ctrl valve
                    ControlValve v = new ControlValve(id);

                    // The network is rebuilt from the shared lateral and sprinkler lists for each
                    // valve, the same way SizeValves builds it.
                    ZoneNetwork network = new ZoneNetwork(laterals, sprinklers, v);

                    // A valve with an empty or invalid network is skipped, and the loop moves on
                    // to the next selected valve.
                    if (network.Links.Count == 0 || !network.IsValid)
                    {
                        continue;
                    }

                    // Hydraulics are computed for the pipes the zone already has; the shared
                    // transaction keeps all the writes for every valve in one commit.
                    network.CalculateHydraulics(true);                   
                }
                tr.Commit();
            }
        }
        
        /// <summary>
        /// The user picks any one object in a zone; the valve ID read from its extended data names
        /// the registered application that tags every object of that zone.
        /// </summary>
        public static void ClearSizingData()
        {
            PromptEntityResult res = Active.Editor.GetEntity("Select object on zone to clear:");
            if (res.Status == PromptStatus.OK)
            {
                string ID = ValveFactory.GetValveIDApp(res.ObjectId);
                // An ID shorter than two characters is reported as missing, and nothing is
                // cleared.
                if (ID.Length < 2)
                {
                    Active.WriteMessage("\nNo ValveID found on object.");
                    return;
                }

                ClearSizedValve(ID);
            }
            else
            {
                Active.WriteMessage("\nError Selecting object.");
            }
        }

        /// <summary>
        /// IDs shorter than four characters return without a search. The ID is used as a registered
        /// application name in a selection filter, so SelectAll returns every entity that carries
        /// extended data under that name, and each one is reset by the private overload.
        /// </summary>
        public static void ClearSizedValve(string valveID)
        {
            if (valveID.Length < 4) { return; }

            TypedValue[] tvList = new[]
            {
                    new TypedValue((int)DxfCode.ExtendedDataRegAppName, valveID),
                };

            SelectionFilter selFilter = new SelectionFilter(tvList);
            PromptSelectionResult psr = Active.Editor.SelectAll(selFilter);

            if (psr.Status == PromptStatus.OK)
            {
                ClearSizingData(psr.Value.GetObjectIds());
            }
        }

        /// <summary>
        /// Each entity is handled by the first branch that matches its application list, in the
        /// order written, so a sprinkler that also carries hydraulic properties only loses its
        /// valve ID. Entities that match no branch are left alone.
        /// </summary>
        private static void ClearSizingData(ObjectId[] ids)
        {
            foreach (ObjectId id in ids)
            {
                //find the app objects
                List<String> appNames = XData.AppList(id);

                //sprinklers only valves hould be cleared
                if (appNames.Contains(ZALBENEX.AutodeskUtility.ZALBENEX_AppName.SPRINKLER))
                {
                    Utililty.ClearValveIDXdata(id);
                }
                //if control valve, erase the designator
                else if (appNames.Contains(ZALBENEX.AutodeskUtility.ZALBENEX_AppName.RCVALVE))
                {
                    // A control valve keeps its block; its flow is set to zero and its designator
                    // label is erased.
                    ControlValve cValve = new ControlValve(id);
                    cValve.Flow = 0;
                    cValve.EraseDesignator();
                }

                else if (appNames.Contains(ZALBENEX_AppName.HYDRO_PROPS))
                {
                    // Hydraulic links lose their stored results, go back to ByLayer color (256)
                    // and drop the valve ID, which detaches them from the zone.
                    HydraulicLink hydraulicLink = new HydraulicLink(id);
                    hydraulicLink.ClearHydraulicData();
                    Utililty.SetColor(id, 256);
                    Utililty.ClearValveIDXdata(id);
                }

                else if (appNames.Contains(ZALBENEX_AppName.PIPE_PROP_BLOCK) || appNames.Contains(ZALBENEX_AppName.FLOW_ARROW) || appNames.Contains(ZALBENEX_AppName.PIPE_LABEL))
                {
                    // Annotation objects made by sizing are erased rather than cleared.
                    Utililty.Erase(id);
                }
            }
        }
        
        /// <summary>
        /// Reads every sprinkler block in one locked transaction that is passed to each Sprinkler,
        /// and keeps only those whose flow is above zero; zero or negative flow sprinklers never
        /// reach a zone network.
        /// </summary>
        public static List<Sprinkler> GetAllSprinklers()
        {
            List<Sprinkler> sprinklers = new List<Sprinkler>();

            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX.AutodeskUtility.ZALBENEX_AppName.SPRINKLER, true))
                {
                    Sprinkler sprinkler = new Sprinkler(id, tr);
                    if (sprinkler.Flow > 0)
                    {
                        sprinklers.Add(sprinkler);
                    }
                }
                tr.Commit();
            }
            return sprinklers;
        }

        /// <summary>
        /// Wraps every object tagged with the main-valve application name as a Valve, with no
        /// filtering.
        /// </summary>
        public static List<Valve> GetAllMainValves()
        {
            List<Valve> valves = new List<Valve>();

            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX.AutodeskUtility.ZALBENEX_AppName.MAINVALVE, true))
            {
                Valve val = new Valve(id);

                valves.Add(val);
            }

            return valves;
        }
        
        /// <summary>
        /// Wraps every object tagged as a remote control valve, with no filtering; MainlineModel
        /// passes the list to the mainline network.
        /// </summary>
        public static List<ControlValve> GetAllControlValves()
        {
            List<ControlValve> valves = new List<ControlValve>();

            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX.AutodeskUtility.ZALBENEX_AppName.RCVALVE, true))
            {
                ControlValve val = new ControlValve(id);

                valves.Add(val);
            }

            return valves;
        }
        
        /// <summary>
        /// Ids are numbered from one in drawing order, so three reservoirs become POC1, POC2 and
        /// POC3.
        /// </summary>
        public static List<HydraulicReservoir> GetAllReservoirs()
        {
            List<HydraulicReservoir> resList = new List<HydraulicReservoir>();

            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX.AutodeskUtility.ZALBENEX_AppName.RESERVOIR, true))
            {
                HydraulicReservoir res = new HydraulicReservoir(id);
                res.Id = "POC" + (resList.Count + 1);
                resList.Add(res);                
            }
            return resList;
        }

        public static List<HydraulicPump> GetAllPumps()
        {
            List<HydraulicPump> pumList = new List<HydraulicPump>();

            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX.AutodeskUtility.ZALBENEX_AppName.RESERVOIR, true))
            {
                HydraulicPump pump = new HydraulicPump();
            }
            return pumList;
        }

        /// <summary>
        /// Each demand object's value is read from the first real in its EPANET_DEMAND extended
        /// data, and only objects with a demand above zero become nodes, with that demand copied
        /// onto the node.
        /// </summary>
        private static List<HydraulicNode> GetAllDemands()
        {
            List<HydraulicNode> nodeList = new List<HydraulicNode>();

            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX.AutodeskUtility.ZALBENEX_AppName.EPANET_DEMAND, true))
            {
                double demand = XData.ReadFloat(id, ZALBENEX.AutodeskUtility.ZALBENEX_AppName.EPANET_DEMAND);

                if (demand > 0)
                {
                    HydraulicNode node = new HydraulicNode(id);
                    node.Demand = demand;
                    nodeList.Add(node);
                }
            }
            return nodeList;
        }
        
        public static void GenerateLegend()
        {
            string[] drawBordersNames = new string[]
            {
                ZALBENEX.AutodeskUtility.ZALBENEX_AppName.PIPE,
                ZALBENEX.AutodeskUtility.ZALBENEX_AppName.SPRINKLER,
                ZALBENEX.AutodeskUtility.ZALBENEX_AppName.VALVE,
                ZALBENEX.AutodeskUtility.ZALBENEX_AppName.CONTROL_WIRE,
                ZALBENEX.AutodeskUtility.ZALBENEX_AppName.CONTROLLER
            };

            PromptSelectionOptions options = new PromptSelectionOptions();
            options.MessageForAdding = "Select Objects to generate legend for:";
            PromptSelectionResult selRes = Active.Editor.GetSelection(options, ZALBENEX_SelectionFilter.AllAppNamesFilter(drawBordersNames));

            if (selRes.Status == PromptStatus.OK)
            {
                Inventory inventory = new Inventory(selRes.Value.GetObjectIds(), true);

                IrrigationLegend legend = new IrrigationLegend(inventory);
                legend.GeneratePeicemealLegend();
            }
        }

        #region Hydraulic Model

        /// <summary>
        /// Builds the mainline network from the active POCs, all main pipes, main and control
        /// valves and positive demand nodes. When no POC is active the user is warned, but the
        /// network is still built with an empty POC list.
        /// </summary>
        public static MainlineNetwork MainlineModel()
        {
            List<HydraulicReservoir> POCs = GetActivePOCs();

            if (POCs.Count == 0)
            {
                Active.WriteMessage("No Active POCs found in drawing, set a POC active to analyze it.");
            }

            return new MainlineNetwork(POCs, Active.GetAllPipePolylines(ZALBENEX.AutodeskUtility.ZALBENEX_AppName.MAIN_PIPE), GetAllMainValves(), GetAllControlValves(), GetAllDemands());
        }

        /// <summary>
        /// POCs already flagged active are used as they are. If none are flagged and the drawing
        /// has exactly one reservoir, that reservoir is flagged active and returned, so a
        /// single-POC drawing needs no setup step.
        /// </summary>
        private static List<HydraulicReservoir> GetActivePOCs()
        {
            List<HydraulicReservoir> POCs = new List<HydraulicReservoir>();
            List<ObjectId> activePOCIds = Active.GetAllObjectIDs(ZALBENEX.AutodeskUtility.ZALBENEX_AppName.ACTIVE_POC, true).Cast<ObjectId>().ToList();
            foreach (ObjectId id in activePOCIds)
            {
                HydraulicReservoir POC = new HydraulicReservoir(id);
                //create the Id, POC + a sequencial Id
                POC.Id = "POC" + POCs.Count;
                POCs.Add(POC);
            }

            if (POCs.Count > 0)
            {
                return POCs;
            }

            //only the main POC, select it automatically
            else if (GetAllReservoirs().Count == 1) 
            {
                HydraulicReservoir POC = GetAllReservoirs()[0];
                POC.SetActive(true);
                POCs.Add(POC);
            }
            return POCs;
        }

        /// <summary>
        /// Every reservoir is deactivated first, so the selection replaces the previous active set
        /// instead of adding to it.
        /// </summary>
        public static void SetActivePOCs()
        {
            ClearActivePOCs();
            List<ObjectId> ids = Active.UserSelectByAppName(ZALBENEX.AutodeskUtility.ZALBENEX_AppName.RESERVOIR, "\nSelect Objects:");
            foreach (ObjectId id in ids)
            {
                HydraulicReservoir POC = new HydraulicReservoir(id);
                POC.SetActive(true);
            }
        }

        /// <summary>
        /// Inserts the POC block on the irrigation POC layer at 0.15 times the drawing scale, with
        /// reservoir extended data holding the starting head. No block is inserted when the layer
        /// cannot be made.
        /// </summary>
        public static ObjectId InsertPOC()
        {
            ObjectId resId = ObjectId.Null;
            string layer = ZALBENEX_Settings.IrrigationLayerPrefix + "POC";
            ObjectId blkId = Blocks.AddBlockDef("IR-POC");
            double scale = Active.DrawingScale * 0.15;
            Scale3d scl = new Scale3d(scale);
            ObjectId valveId = ObjectId.Null;
            // Head is stored in feet; 80 psi times 2.31 gives 184.8, the same conversion
            // SetDWGPOCPressure uses.
            double head = 184.8; //default 80 psi resevoir

            ResultBuffer rb = new ResultBuffer(
            new TypedValue(XData.CODE_APPNAME, ZALBENEX.AutodeskUtility.ZALBENEX_AppName.RESERVOIR),
            new TypedValue(XData.CODE_REAL, head)
            );

            if (Utililty.MakeLayer(layer, 1, true))
            {
                Blocks.UserInsertBlockRotate(blkId, scl, layer, 0, null, rb, null);
            }
            return valveId;
        }

        /// <summary>
        /// Clears POC Extended data from all objects in dwg
        /// </summary>
        public static void ClearActivePOCs()
        {
            List<HydraulicReservoir> poc = GetAllReservoirs();
            foreach (HydraulicReservoir res in poc)
            {
                res.SetActive(false);
            }
        }

        /// <summary>
        /// Sets a demand on one picked valve and returns true only when a positive demand was
        /// written. The prompt defaults to the valve's own stored flow when that flow is positive.
        /// </summary>
        public static bool AddDWGDemands()
        {
            bool demandAdded = false;

            //prompt for control valve
            PromptSelectionResult selectionResult;
            PromptSelectionOptions promptOptions = new PromptSelectionOptions();
            promptOptions.SingleOnly = true;
            promptOptions.MessageForAdding = "\nPick valve to set demand:";
            selectionResult = Active.Editor.GetSelection(promptOptions, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.ValveBlocks));

            if (selectionResult.Status == PromptStatus.OK)
            {
                ObjectId valveID = selectionResult.Value.GetObjectIds()[0];
                List<TypedValue> valveData = XData.ReadXData(valveID, ZALBENEX.AutodeskUtility.ZALBENEX_AppName.RCVALVE);

                double flow = 0;
                //check to see if the valve itself has a set flow, if so user that.
                if (valveData.Count > 2)
                {
                    if ((double)valveData[2].Value > 0)
                    {
                        flow = (double)valveData[2].Value;
                    }
                }

                //prompt for a flow value
                PromptDoubleOptions initRate = new PromptDoubleOptions("\nEnter Demand (GPM) for valve:");
                if (flow > 0)
                {
                    initRate.DefaultValue = flow;
                }
                PromptDoubleResult initVal = Active.Editor.GetDouble(initRate);
                if (initVal.Status == PromptStatus.OK)
                {
                    double demandVal = initVal.Value;

                    // Zero or negative input leaves the valve unchanged and the method returns
                    // false.
                    if (demandVal > 0)
                    {
                        //write to the valve xdata
                        HydraulicNode valveNode = new HydraulicNode(valveID);
                        // The demand is written through HydraulicNode, so GetAllDemands and
                        // HighlightActiveZones will find it under the demand application name.
                        valveNode.Demand = demandVal;
                        valveNode.WriteXData();

                        //Palette updates
                        demandAdded = true;
                        // The open palette is refreshed and its grids cleared here, and after the
                        // outer checks UpdateModel rebuilds the model from the new demand.
                        if (ZALBENEX_Palettes.MainlineAnalysisPaletteSet != null)
                        {
                            ZALBENEX_Palettes._MainlineAnalyzeControl.Refresh();
                            ZALBENEX_Palettes._MainlineAnalyzeControl.ClearGrids();
                        }
                    }
                }
            }

            //now update the palette
            if (demandAdded)
            {
                if (ZALBENEX_Palettes.MainlineAnalysisPaletteSet != null)
                {
                    ZALBENEX_Palettes._MainlineAnalyzeControl.UpdateModel();
                }
            }
            return demandAdded;
        }

        /// <summary>
        /// The single demand entered is written to every selected valve, and the prompt shows how
        /// many valves were picked; true is returned once at least one valve got a positive demand.
        /// </summary>
        public static bool AddMultipleDWGDemands()
        {
            bool demandAdded = false;

            //prompt for control valve
            PromptSelectionResult selectionResult;
            PromptSelectionOptions promptOptions = new PromptSelectionOptions();
            promptOptions.SingleOnly = true;
            promptOptions.MessageForAdding = "\nPick valve to set demand:";
            selectionResult = Active.Editor.GetSelection(promptOptions, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.ValveBlocks));

            if (selectionResult.Status == PromptStatus.OK)
            {
                //prompt for a flow value
                PromptDoubleOptions initRate = new PromptDoubleOptions(string.Format("\nEnter Demand (GPM) for {0} valves:", selectionResult.Value.Count));
                PromptDoubleResult initVal = Active.Editor.GetDouble(initRate);
                if (initVal.Status == PromptStatus.OK)
                {
                    double demandVal = initVal.Value;

                    if (demandVal > 0)
                    {
                        foreach (ObjectId valveID in selectionResult.Value.GetObjectIds())
                        {
                            //write to the valve xdata
                            HydraulicNode valveNode = new HydraulicNode(valveID);
                            valveNode.Demand = demandVal;
                            valveNode.WriteXData();
                            //Palette updates
                            demandAdded = true;
                        }

                        // When the palette exists it is refreshed and cleared here and again below
                        // before UpdateModel, so the rebuilt model reads the new demands.
                        if (ZALBENEX_Palettes.MainlineAnalysisPaletteSet != null)
                        {
                            ZALBENEX_Palettes._MainlineAnalyzeControl.Refresh();
                            ZALBENEX_Palettes._MainlineAnalyzeControl.ClearGrids();
                        }
                    }
                }
            }

            //now update the palette
            if (demandAdded)
            {
                if (ZALBENEX_Palettes.MainlineAnalysisPaletteSet != null)
                {
                    ZALBENEX_Palettes._MainlineAnalyzeControl.Refresh();
                    ZALBENEX_Palettes._MainlineAnalyzeControl.ClearGrids();
                    ZALBENEX_Palettes._MainlineAnalyzeControl.UpdateModel();
                }
            }
            return demandAdded;
        }

        /// <summary>
        /// Removes the demand extended data from every selected valve; once any valve is processed
        /// the palette model is rebuilt when the palette is open.
        /// </summary>
        public static bool ClearDWGDemands()
        {
            bool demandCleared = false;

            //prompt for control valve
            PromptSelectionResult selectionResult = Active.Editor.GetSelection(ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.ValveBlocks));

            if (selectionResult.Status == PromptStatus.OK)
            {
                ObjectIdCollection ids = new ObjectIdCollection(selectionResult.Value.GetObjectIds());
                foreach (ObjectId id in ids)
                {
                    XData.DeleteXData(id, ZALBENEX.AutodeskUtility.ZALBENEX_AppName.EPANET_DEMAND);

                    demandCleared = true;
                }

                if (ZALBENEX_Palettes.MainlineAnalysisPaletteSet != null & demandCleared)
                {
                    ZALBENEX_Palettes._MainlineAnalyzeControl.UpdateModel();
                }
            }
            return demandCleared;
        }

        /// <summary>
        /// Converts the entered pressure to feet of head and writes it as the reservoir value of
        /// the picked POC, replacing what was there; the palette model is rebuilt only when a value
        /// was written.
        /// </summary>
        public static bool SetDWGPOCPressure()
        {
            bool pocSet = false;

            //prompt for POC
            PromptSelectionOptions selOpn = new PromptSelectionOptions();
            selOpn.MessageForAdding = "\nPick POC to set Pressure:";
            selOpn.SingleOnly = true;
            PromptSelectionResult selectionResult = Active.Editor.GetSelection(selOpn, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.POCBlocks));

            if (selectionResult.Status == PromptStatus.OK)
            {
                PromptDoubleResult initVal = Active.Editor.GetDouble("\nPOC Pressure(PSI):");
                if (initVal.Status == PromptStatus.OK)
                {
                    // One psi is 2.31 feet of water, so 80 psi is stored as 184.8.
                    double psiToFeet = initVal.Value * 2.31;

                    ObjectIdCollection ids = new ObjectIdCollection(selectionResult.Value.GetObjectIds());

                    foreach (ObjectId id in ids)
                    {
                        // The buffer carries the reservoir application name and the head, in the
                        // same form InsertPOC writes.
                        ResultBuffer rb = new ResultBuffer(
                            new TypedValue(XData.CODE_APPNAME, ZALBENEX.AutodeskUtility.ZALBENEX_AppName.RESERVOIR),
                            new TypedValue(XData.CODE_REAL, psiToFeet)
                            );

                        XData.WriteXData(id, rb);
                        pocSet = true;
                    }
                }
            }

            if (ZALBENEX_Palettes.MainlineAnalysisPaletteSet != null & pocSet)
            {
                ZALBENEX_Palettes._MainlineAnalyzeControl.UpdateModel();
            }
            return pocSet;
        }
        #endregion

        #region Graphics
        /// <summary>
        /// Sets transparency alpha 50 on every zone object collected by ZoneIDs;
        /// HighlightActiveZones then makes the zones with demand opaque again.
        /// </summary>
        public static void DimAllZones()
        {
            ObjectIdCollection zones = ZoneIDs();

            Transparency trans = new Transparency(50);

            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (ObjectId id in zones)
                {
                    // Objects that do not open as entities are skipped rather than failing the
                    // transaction.
                    Entity e = tr.GetObject(id, OpenMode.ForWrite) as Entity;

                    if (e != null)
                    {
                        e.Transparency = trans;
                    }
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// A zone is active when an object carries a demand above zero; that object's valve ID
        /// application name is then used to collect every entity of its zone.
        /// </summary>
        public static void HighlightActiveZones()
        {
            var validIDs = new ObjectIdCollection();

            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX.AutodeskUtility.ZALBENEX_AppName.EPANET_DEMAND, true))
            {
                if (XData.ReadFloat(id, ZALBENEX.AutodeskUtility.ZALBENEX_AppName.EPANET_DEMAND) > 0)
                {
                    foreach (ObjectId zoneID in Active.GetAllObjectIDs(ValveFactory.GetValveIDApp(id), true))
                    {
                        validIDs.Add(zoneID);
                    }
                }
            }

            // Alpha 255 is fully opaque, undoing the dimming from DimAllZones for the collected
            // zones.
            Transparency trans = new Transparency(255);

            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (ObjectId id in validIDs)
                {
                    Entity e = tr.GetObject(id, OpenMode.ForWrite) as Entity;

                    if (e != null)
                    {
                        e.Transparency = trans;
                    }
                }
                tr.Commit();
            }
            // The regen redraws the drawing so the transparency change is shown.
            Active.Editor.Regen();
        }

        /// <summary>
        /// Restores alpha 255 on every zone object and regenerates the display, undoing DimAllZones
        /// for all zones.
        /// </summary>
        public static void ShowAllZones()
        {
            ObjectIdCollection zones = ZoneIDs();

            Transparency trans = new Transparency(255);

            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (ObjectId id in zones)
                {
                    Entity e = tr.GetObject(id, OpenMode.ForWrite) as Entity;

                    if (e != null)
                    {
                        e.Transparency = trans;
                    }
                }
                tr.Commit();
            }

            Active.Editor.Regen();
        }

        /// <summary>
        /// Collects valves, sprinklers, lateral pipes, flow arrows, pipe labels and designators by
        /// application name, with no check for IDs already in the collection.
        /// </summary>
        private static ObjectIdCollection ZoneIDs()
        {
            ObjectIdCollection zones = new ObjectIdCollection();
            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX.AutodeskUtility.ZALBENEX_AppName.RCVALVE, true))
            {
                zones.Add(id);
            }

            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX.AutodeskUtility.ZALBENEX_AppName.SPRINKLER, true))
            {
                zones.Add(id);
            }

            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX.AutodeskUtility.ZALBENEX_AppName.SPRINKLER_LATERAL_PIPE, true))
            {
                zones.Add(id);
            }

            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX.AutodeskUtility.ZALBENEX_AppName.FLOW_ARROW, true))
            {
                zones.Add(id);
            }

            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX.AutodeskUtility.ZALBENEX_AppName.SPRINKLER_LATERAL_PIPE, true))
            {
                zones.Add(id);
            }
            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX.AutodeskUtility.ZALBENEX_AppName.PIPE_LABEL, true))
            {
                zones.Add(id);
            }
            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX.AutodeskUtility.ZALBENEX_AppName.DESIGNATOR, true))
            {
                zones.Add(id);
            }
            return zones;
        }
        #endregion

        /// <summary>
        /// Counts the selected pipes, sprinklers and valves into a tab-separated file chosen by the
        /// user, starting in the drawing's folder. Cancelling the dialog or giving an empty name
        /// writes nothing.
        /// </summary>
        public static void Quantify()
        {

            string[] drawBordersNames = new string[]
            {
                ZALBENEX.AutodeskUtility.ZALBENEX_AppName.PIPE,
                ZALBENEX.AutodeskUtility.ZALBENEX_AppName.SPRINKLER,
                ZALBENEX.AutodeskUtility.ZALBENEX_AppName.VALVE,
            };

            PromptSelectionOptions options = new PromptSelectionOptions();
            options.MessageForAdding = "Select Objects to Quantify:";
            PromptSelectionResult selRes = Active.Editor.GetSelection(options, ZALBENEX_SelectionFilter.AllAppNamesFilter(drawBordersNames));

            if (selRes.Status == PromptStatus.OK)
            {
                string path = System.IO.Path.GetDirectoryName(Active.Document.Name);

                System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
                sfd.Filter = "Tab Seperated Values|*.tsv";
                sfd.Title = "Save Quantity List";
                sfd.InitialDirectory = path;
                sfd.FileName = "Irrigation Quantities.tsv";
                sfd.OverwritePrompt = true;
                System.Windows.Forms.DialogResult dialogResult = sfd.ShowDialog();

                if (dialogResult == System.Windows.Forms.DialogResult.OK && sfd.FileName != "")
                {
                    Inventory inventory = new Inventory(selRes.Value.GetObjectIds());
                    inventory.WriteTSVFile(sfd.FileName);

                    // The /select switch opens Explorer on the file's folder with the new file
                    // highlighted.
                    string args = string.Format("/select, \"{0}\"", sfd.FileName);
                    System.Diagnostics.Process.Start("explorer.exe", args);
                }
            }
        }

        #region Settings
        /// <summary>
        /// The flow unit is a fixed string, matching the GPM wording in the demand prompts.
        /// </summary>
        public static string FlowUnit()
        {
            return "GPM";
        }

        #endregion

        /// <summary>
        /// Rotates the selected irrigation labels to an angle the user enters, or to the View or
        /// UCS keyword. An entered angle is absolute; a keyword derives the angle from the current
        /// view twist or UCS rotation.
        /// </summary>
        public static void RotateLabels()
        {
            string promptString = "\nSelect designators and pipe to rotate: ";
            PromptSelectionOptions pso = new PromptSelectionOptions() { MessageForAdding = promptString };
            PromptSelectionResult res = Active.Editor.GetSelection(pso, ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.IrrigationLabels));

            if (res.Status == PromptStatus.OK)
            {

                PromptAngleOptions poa = new PromptAngleOptions("\nRotation for labels:");
                poa.Keywords.Add("View");
                poa.Keywords.Add("UCS");

                PromptDoubleResult rot = Active.Editor.GetAngle(poa);

                //rotate abosolute
                if (rot.Status == PromptStatus.OK)
                {
                    double rotAngle = rot.Value;
                    using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
                    {
                        SetLabelRotation(res.Value.GetObjectIds(), tr, rotAngle);
                        tr.Commit();
                    }
                }

                //rotate view
                if (rot.Status == PromptStatus.Keyword)
                {
                    // The angle is negated so the labels counter the twist; View is used unless
                    // the keyword is UCS.
                    double rotAngle = (Active.ViewTwist() * -1);
                    if (rot.StringResult.Equals("UCS"))
                    {
                        rotAngle = (Active.UCSRotation() * -1);
                    }

                    using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
                    {
                        SetLabelRotation(res.Value.GetObjectIds(), tr, rotAngle);

                        tr.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Multileaders get a new text rotation, and block references are turned about their
        /// insertion point so that their final rotation equals the given angle. Any other entity
        /// type, or an ID that does not open as an entity, is left unchanged.
        /// </summary>
        private static void SetLabelRotation(IEnumerable<ObjectId> labelIds, LockedTransaction acTr, double rotation)
        {
            foreach (ObjectId id in labelIds)
            {
                Entity entity = acTr.GetObject(id, OpenMode.ForWrite, false) as Entity;
                MLeader ml = entity as MLeader;
                BlockReference br = entity as BlockReference;

                if (ml != null)
                {
                    // The text is cloned, changed and assigned back, because changes made only to
                    // the returned MText would not update the leader.
                    MText mt = ml.MText.Clone() as MText;

                    if (mt != null)
                    {
                        mt.Rotation = rotation;
                        ml.MText = mt;
                        mt.Attachment = AttachmentPoint.MiddleCenter;
                    }
                }
                else if (br != null)
                {
                    // Only the difference is applied, so the end angle is absolute: a block at 0.5
                    // radians with a target of 1.2 is turned by 0.7.
                    double rotationAdjusted = rotation - br.Rotation;

                    // The rotation axis is the block's normal through its position, so the block
                    // spins in its own plane without moving.
                    Matrix3d matRot = Matrix3d.Rotation(rotationAdjusted, br.Normal, br.Position);
                    br.TransformBy(matRot);
                }
            }
        }

        /// <summary>
        /// The prompt rejects empty, zero and negative input, so only a positive depth reaches the
        /// valves, and the same depth is assigned to every valve or designator the user picks.
        /// </summary>
        public static void SetAppliedDepths()
        {
            PromptDoubleOptions dailyDepth = new PromptDoubleOptions("\nDaily required depth for zones:");
            dailyDepth.AllowNegative = false;
            dailyDepth.AllowNone = false;
            dailyDepth.AllowZero = false;


            PromptDoubleResult pdr = Active.Editor.GetDouble(dailyDepth);
            if (pdr.Status == PromptStatus.OK)
            {
                double depth = pdr.Value;
                List<ControlValve> valves = ValveFactory.PromptUserforMultipleControlValvesOrDesignators("\nSelect valves or designators to set required depth:");

                foreach (ControlValve val in valves)
                {
                    val.RequiredDepth = depth;
                }
            }
        }

        /// <summary>
        /// Valves are picked before the save dialog, so cancelling the dialog discards the
        /// selection and nothing is written.
        /// </summary>
        public static void WritePrecipTable()
        {
            List<ControlValve> valves = ValveFactory.PromptUserforMultipleControlValvesOrDesignators("\nSelect valves to write to precip table:");

            string path = System.IO.Path.GetDirectoryName(Active.Document.Name);

            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
            sfd.Filter = "Tab Seperated Values|*.tsv";
            sfd.Title = "Save Precip Table";
            sfd.InitialDirectory = path;
            sfd.FileName = "Precip Table.tsv";
            sfd.OverwritePrompt = true;
            System.Windows.Forms.DialogResult dialogResult = sfd.ShowDialog();


            if (dialogResult == System.Windows.Forms.DialogResult.OK && sfd.FileName != "")
            {
                string delimiter = "\t";
                // The header has five tab-separated columns; each valve row comes from
                // PrecipTableString with the same delimiter and a newline appended.
                string header = "Controller" + delimiter + "Station" + delimiter + "Flow" + delimiter + "Area" + delimiter + "Required Depth" + "\n";

                string output = "";

                foreach (ControlValve val in valves)
                {
                    output += val.PrecipTableString(delimiter) + "\n";
                }


                // Any error while opening or writing the file is shown to the user in an alert
                // instead of ending the command.
                try
                {
                    using (System.IO.StreamWriter file = new System.IO.StreamWriter(sfd.FileName))
                    {
                        file.Write(header);
                        file.Write(output);
                        Active.WriteMessage(string.Format("\nPrecip Table written to: {0}", sfd.FileName));
                    }
                }
                catch (System.Exception ex)
                {
                    Active.AlertUser("Error", "Error Writing Precip Table File:" + ex.Message);
                }
            }
        }
    }
}
