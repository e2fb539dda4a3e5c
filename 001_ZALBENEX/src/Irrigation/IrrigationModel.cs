/*
 * Runs the irrigation commands from the drawing editor as static methods that prompt the user,
 * find drawing objects by the registered application names in their extended data, and write
 * results back to the drawing. For zone sizing and evaluation, the user selects control valves;
 * each valve gets a ZoneNetwork built from all lateral pipes and positive-flow sprinklers, and the
 * network is sized or calculated inside a locked transaction. Clearing reverses this: it finds
 * every object tagged with a valve's ID application name and removes that object's hydraulic data
 * or its annotation. The mainline methods manage point-of-connection reservoirs and valve demands
 * kept as extended data, and refresh the mainline analysis palette's model when that palette
 * exists. The other methods change zone transparency, rotate labels, set required depths and write
 * tab-separated quantity or precip tables to a file picked in a save dialog.
 */
using ZALBENEX.AutodeskUtility;
using ZALBENEX.AutoCAD_Extensions;
using ZALBENEX.Factories;
using ZALBENEX.Hydraulic;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ZALBENEX.Irrigation
{
    /// <summary>
    /// Every member is static and the class holds no fields, so all state a command reads or
    /// changes lives in the drawing's extended data and in the settings and palette classes.
    /// </summary>
    public class IrrigationModel
    {
        #region hydraulics

        /// <summary>
        /// Sizes each selected control valve's zone from the project's default lateral pipe, within
        /// the maximum lateral velocity and pressure-drop settings; aggressive picks
        /// AggressiveSizeFromDefaultPipe over SizeFromDefaultPipe. After sizing, the valve's handle
        /// is written as valve ID data. Entities returned by GetAllEntities but not in AttachedIDs
        /// then lose their annotation or hydraulic data, so results from an earlier sizing do not
        /// linger on them.
        /// </summary>
        public static void SizeValves(bool aggressive=false)
        {
            // Starting with an empty collection lets a cancelled or failed selection fall through
            // to the count check below and end the command quietly.
            ObjectIdCollection ids = new ObjectIdCollection();
            PromptSelectionResult psr = Active.Editor.GetSelection(
                    ZALBENEX_SelectionFilter.SelectionFilter(
                        ZALBENEX_SelectionFilter.Filter.RCVBlocks));
            if (psr.Status == PromptStatus.OK)
            {
                ids = new ObjectIdCollection(psr.Value.GetObjectIds());
            }
            if (ids.Count <= 0)
            {
                return;
            }
            
            // The default pipe is looked up by the LateralPipe setting's key in the project pipe
            // table, once for all selected valves.
            PipeDefinition defaultPipe = PipeFactory.ProjectPipes()[ZALBENEX_Settings.LateralPipe];
            // Laterals and sprinklers are read once for the whole drawing and shared by every
            // valve's network, so each network picks its own zone out of the same lists.
            List<Pipe> laterals = Active.GetAllPipePolylines(ZALBENEX_AppName.SPRINKLER_LATERAL_PIPE);

            if (laterals.Count <= 0)
            {
                Active.WriteMessage("No laterals found.");
                return;
            }

            List<Sprinkler> allSprinklers = GetAllSprinklers();

            if (allSprinklers.Count <= 0)
            {
                Active.WriteMessage("No sprinklers found.");
                return;
            }

            foreach (ObjectId valveId in ids)
            {
                ControlValve valve = new ControlValve(valveId);

                if (valve == null)
                {
                    return;
                }

                ZoneNetwork network = new ZoneNetwork(laterals, allSprinklers, valve);
                // Only a network with a source link that reports itself valid is sized; any other
                // valve is skipped with no message and the loop goes on.
                if (network.SourceLink!=null && network.IsValid)
                {
                    double maxVelocity = ZALBENEX_Settings.MaxLatVelocity;
                    // The pressure-drop setting is scaled by 0.01 before use, so a setting of 5 is
                    // passed to the sizing call as 0.05.
                    double pressureLoss = 0.01 * ZALBENEX_Settings.MaxPressureDrop;

                    // Each valve gets its own transaction. If sizing throws, Commit is never
                    // reached and disposing the transaction discards that valve's changes.
                    using (LockedTransaction acTr = Active.Document.TransactionManager.StartLockedTransaction())
                    {
                        if (!aggressive)
                        {
                            network.SizeFromDefaultPipe(defaultPipe, maxVelocity, pressureLoss, true);
                        }
                        else
                        {
                            network.AggressiveSizeFromDefaultPipe(defaultPipe, maxVelocity, pressureLoss, true);
                        }                      
                        acTr.Commit();
                    }
                    
                    // Runs after the sizing commit, so the valve ID data is written only for
                    // networks whose sizing completed.
                    Utililty.WriteValveIDXdata(valveId, valve.Handle);

                    // Cleans up entities the network reaches but no longer attaches, so sizing the
                    // same valve twice does not leave old labels or flow values behind.
                    foreach (ObjectId id in network.GetAllEntities())
                    {
                        if (!network.AttachedIDs.Contains(id))
                        {
                            List<string> appNames = XData.AppList(id);
                            // Flow arrows, pipe property blocks and pipe labels are annotation
                            // objects, so they are erased outright instead of cleared.
                            if (appNames.Contains(ZALBENEX_AppName.FLOW_ARROW) ||
                                appNames.Contains(ZALBENEX_AppName.PIPE_PROP_BLOCK) ||
                                appNames.Contains(ZALBENEX_AppName.PIPE_LABEL))
                            {
                                 Utililty.Erase(id);
                            }
                            else
                            {
                                // A link carrying hydraulic properties has its hydraulic data
                                // cleared and its color set to index 256. Every non-annotation
                                // entity on this path also loses its valve ID data.
                                if (appNames.Contains(ZALBENEX_AppName.HYDRO_PROPS))
                                {
                                    HydraulicLink link = new HydraulicLink(id);
                                    link.ClearHydraulicData();
                                    Utililty.SetColor(id, 256);
                                }

                                Utililty.ClearValveIDXdata(id);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recalculates hydraulics for the zones of the selected control valves without changing
        /// any pipe size. Unlike SizeValves, it checks for laterals and sprinklers before
        /// prompting, and it runs every valve inside one transaction that commits once at the end.
        /// An exception on any valve therefore discards the results for all of them.
        /// </summary>
        public static void EvaluateValves()
        {
            List<Pipe> lateralPipes = Active.GetAllPipePolylines(ZALBENEX_AppName.SPRINKLER_LATERAL_PIPE);

            if (lateralPipes.Count <= 0)
            {
                Active.WriteMessage("No laterals found.");
                return;
            }

            List<Sprinkler> allSprinklers = GetAllSprinklers();

            if (allSprinklers.Count <= 0)
            {
                Active.WriteMessage("No sprinklers found.");
                return;
            }

            ObjectIdCollection ids = new ObjectIdCollection();
            PromptSelectionResult psr = Active.Editor.GetSelection(
                    ZALBENEX_SelectionFilter.SelectionFilter(
                        ZALBENEX_SelectionFilter.Filter.RCVBlocks));
            if (psr.Status == PromptStatus.OK)
            {
                ids = new ObjectIdCollection(psr.Value.GetObjectIds());
            }
            
            if (ids.Count <= 0)
            {
                return;
            }

            PipeDefinition defaultPipe = PipeFactory.ProjectPipes()[ZALBENEX_Settings.LateralPipe];
            using (LockedTransaction acTr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (ObjectId valveId in ids)
                {
                    ControlValve valve = new ControlValve(valveId);

                    ZoneNetwork network = new ZoneNetwork(lateralPipes, allSprinklers, valve);

                    // A valve with an empty or invalid network is skipped, and the loop moves on
                    // to the next selected valve.
                    if (network.Links.Count == 0 || !network.IsValid)
                    {
                        continue;
                    }

                    // Runs while the shared transaction is still open, so the results of every
                    // valve are written together by the single commit below.
                    network.CalculateHydraulics(true);
                }

                acTr.Commit();
            }
        }

        /// <summary>
        /// Asks for one entity on a zone, reads the valve ID application name stored on it, and
        /// passes that name to ClearSizedValve. A name shorter than two characters is reported as
        /// missing.
        /// </summary>
        public static void ClearSizingData()
        {
            PromptEntityResult per = Active.Editor.GetEntity("Select object on zone to clear:");
            if (per.Status == PromptStatus.OK)
            {
                string valveId = ValveFactory.GetValveIDApp(per.ObjectId);

                if (valveId.Length<2)
                {
                    Active.WriteMessage("\nNo ValveID found on object.");
                    return;
                }

                ClearSizedValve(valveId);
            }
            else
            {
                Active.WriteMessage("\nError Selecting object.");
            }
        }

        /// <summary>
        /// Finds every object in the drawing carrying the given valve ID application name and
        /// clears its sizing data. A name shorter than four characters returns without searching.
        /// </summary>
        public static void ClearSizedValve(string valveID)
        {
            if (valveID.Length<4)
            {
                return;
            }

            // A filter on the extended-data application name matches any entity with data
            // registered under that name. SelectAll searches the whole drawing without prompting
            // the user.
            TypedValue[] tvs = new TypedValue[] { new TypedValue((int)DxfCode.ExtendedDataRegAppName, valveID) };
            SelectionFilter filter = new SelectionFilter(tvs);
            PromptSelectionResult psr = Active.Editor.SelectAll(filter);    
            
            // When nothing matches, the status is not OK and nothing is cleared.
            if (psr.Status == PromptStatus.OK)
            {
                ClearSizingData(psr.Value.GetObjectIds());
            }
        }

        /// <summary>
        /// Handles each object in the first matching branch only, checked in this order: sprinkler,
        /// control valve, hydraulic link, annotation. For example, an object tagged with both
        /// SPRINKLER and HYDRO_PROPS only loses its valve ID data, as a sprinkler would. Objects
        /// matching no branch are left untouched.
        /// </summary>
        private static void ClearSizingData(ObjectId[] ids)
        {
            foreach (ObjectId id in ids)
            {
                List<string> appList = XData.AppList(id);

                if (appList.Contains(ZALBENEX_AppName.SPRINKLER))
                {
                    Utililty.ClearValveIDXdata(id);
                }
                else if (appList.Contains(ZALBENEX_AppName.RCVALVE))
                {
                    // The valve's flow is reset to zero through the initializer before its
                    // designator is erased.
                    ControlValve valve = new ControlValve(id)
                    {
                        Flow = 0
                    };
                    valve.EraseDesignator();
                }
                else if (appList.Contains(ZALBENEX_AppName.HYDRO_PROPS))
                {
                    HydraulicLink link = new HydraulicLink(id);
                    link.ClearHydraulicData();
                    Utililty.SetColor(id, 256);
                    Utililty.ClearValveIDXdata(id);
                }
                else if (appList.Contains(ZALBENEX_AppName.PIPE_PROP_BLOCK) ||
                         appList.Contains(ZALBENEX_AppName.FLOW_ARROW) ||
                         appList.Contains(ZALBENEX_AppName.PIPE_LABEL))
                {
                    Utililty.Erase(id);
                }
            }
        }
        #endregion

        #region Get Objects
        /// <summary>
        /// Opens one locked transaction, builds a Sprinkler for every object tagged SPRINKLER
        /// within it, and keeps only those with positive flow. Heads with zero or negative flow
        /// therefore never join a zone network. The transaction commits after all objects are read.
        /// </summary>
        public static List<Sprinkler> GetAllSprinklers()
        {
            List<Sprinkler> allSprinklers = new List<Sprinkler>();
            using (LockedTransaction acTr = Active.Document.TransactionManager.StartLockedTransaction())
            {               
                List<ObjectId> ids = Active.GetAllObjectIDs(ZALBENEX_AppName.SPRINKLER);

                foreach (ObjectId id in ids)
                {
                    Sprinkler sprinkler = new Sprinkler(id, acTr);

                    if (sprinkler.Flow>0)
                    {
                        allSprinklers.Add(sprinkler);
                    }                    
                }

                acTr.Commit();
            }

            return allSprinklers;
        }

        /// <summary>
        /// Wraps every MAINVALVE object in a Valve with no filtering and opens no transaction here.
        /// </summary>
        public static List<Valve> GetAllMainValves()
        {
            List<Valve> valves = new List<Valve>();

            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX_AppName.MAINVALVE))
            {
                Valve valve = new Valve(id);
                valves.Add(valve);
            }

            return valves;
        }

        /// <summary>
        /// Wraps every RCVALVE object in a ControlValve with no filtering. MainlineModel passes the
        /// whole list into the mainline network.
        /// </summary>
        public static List<ControlValve> GetAllControlValves()
        {
            List<ControlValve> valves = new List<ControlValve>();

            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX_AppName.RCVALVE))
            {
                ControlValve valve = new ControlValve(id);
                valves.Add(valve);
            }

            return valves;
        }

        /// <summary>
        /// Numbers reservoirs from 1 in the order GetAllObjectIDs returns them, so a drawing with
        /// three reservoirs yields POC1, POC2 and POC3.
        /// </summary>
        public static List<HydraulicReservoir> GetAllReservoirs()
        {
            List<HydraulicReservoir> reservoirs = new List<HydraulicReservoir>();

            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX_AppName.RESERVOIR))
            {
                HydraulicReservoir reservoir = new HydraulicReservoir(id)
                {
                    Id = "POC" + (reservoirs.Count + 1).ToString()
                };
                reservoirs.Add(reservoir);
            }

            return reservoirs;
        }

        public static List<HydraulicPump> GetAllPumps()
        {
            List<HydraulicPump> pumps = new List<HydraulicPump>();

            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX_AppName.RESERVOIR))
            {
                HydraulicPump pump = new HydraulicPump();
            }

            return pumps;
        }

        /// <summary>
        /// Builds a demand node only for EPANET_DEMAND objects whose stored float is above zero.
        /// For example, a stored 12.5 becomes a node with Demand 12.5, while 0 is left out.
        /// </summary>
        private static List<HydraulicNode> GetAllDemands()
        {
            List<HydraulicNode> demands = new List<HydraulicNode>();

            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX_AppName.EPANET_DEMAND))
            {
                double flow = XData.ReadFloat(id, ZALBENEX_AppName.EPANET_DEMAND);
                if (flow>0)
                {
                    HydraulicNode node = new HydraulicNode(id)
                    {
                        Demand = flow
                    };
                    demands.Add(node);
                }
                
            }

            return demands;
        }

        #endregion

        #region Inventory

        /// <summary>
        /// Builds a legend from the user's selection, filtered to pipes, sprinklers, valves,
        /// control wires and controllers. The selected ids go into an Inventory, which
        /// IrrigationLegend turns into a piecemeal legend. A cancelled selection does nothing.
        /// </summary>
        public static void GenerateLegend()
        {
            string[] appNames = new string[] {  ZALBENEX_AppName.PIPE,
                                                ZALBENEX_AppName.SPRINKLER,
                                                ZALBENEX_AppName.VALVE,
                                                ZALBENEX_AppName.CONTROL_WIRE,
                                                ZALBENEX_AppName.CONTROLLER};

            PromptSelectionOptions pso = new PromptSelectionOptions
            {
                MessageForAdding = "Select Objects to generate legend for:"
            };

            PromptSelectionResult psr = Active.Editor.GetSelection(pso,
                                                ZALBENEX_SelectionFilter.AllAppNamesFilter(appNames));

            if (psr.Status == PromptStatus.OK)
            {
                Inventory inventory = new Inventory(psr.Value.GetObjectIds(), true);
                IrrigationLegend legend = new IrrigationLegend(inventory);
                 legend.GeneratePeicemealLegend();
            }
        }
        #endregion

        #region Mainline Model
        /// <summary>
        /// Builds the mainline network from the active POCs, all main pipe polylines, main valves,
        /// control valves and positive demands. When no POC is active, the message is printed but
        /// the model is still built and returned with an empty POC list.
        /// </summary>
        public static MainlineNetwork MainlineModel()
        {
            List<HydraulicReservoir> pocs = GetActivePOCs();

            if (pocs.Count == 0)
            {
                Active.WriteMessage("No Active POCs found in drawing, set a POC active to analyze it.");
            }

            MainlineNetwork model = new MainlineNetwork(pocs,
                                    Active.GetAllPipePolylines(ZALBENEX_AppName.MAIN_PIPE),
                                    GetAllMainValves(),
                                    GetAllControlValves(),
                                    GetAllDemands());

            return model;
        }

        /// <summary>
        /// Returns every reservoir flagged ACTIVE_POC, with ids numbered from 0 (POC0, POC1, ...).
        /// If none is flagged and the drawing holds exactly one reservoir, that reservoir is marked
        /// active and returned. With two or more reservoirs and none active, the list comes back
        /// empty.
        /// </summary>
        private static List<HydraulicReservoir> GetActivePOCs()
        {
            List<HydraulicReservoir> pocs = new List<HydraulicReservoir>();

            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX_AppName.ACTIVE_POC))
            {
                HydraulicReservoir reservoir = new HydraulicReservoir(id)
                {
                    Id = "POC" + pocs.Count
                };
                pocs.Add(reservoir);
            }

            if (pocs.Count>0)
            {
                return pocs;
            }

            // The fallback applies only when the drawing holds exactly one reservoir, so choosing
            // among several is left to SetActivePOCs.
            if (GetAllReservoirs().Count == 1)
            {
                HydraulicReservoir poc = GetAllReservoirs()[0];
                poc.SetActive(true);
                pocs.Add(poc);
            }

            return pocs;
        }

        /// <summary>
        /// Clears the active flag on every reservoir before marking the selected ones, so
        /// afterwards only the current selection is active. An empty selection leaves no POC
        /// active.
        /// </summary>
        public static void SetActivePOCs()
        {
            ClearActivePOCs();

            foreach (ObjectId id in Active.UserSelectByAppName(ZALBENEX_AppName.RESERVOIR, "\nSelect Objects:"))
            {
                HydraulicReservoir poc = new HydraulicReservoir(id);
                poc.SetActive(true);
            }
        }

        /// <summary>
        /// Sets up and starts a user insert of the IR-POC block on the irrigation POC layer. The
        /// block is scaled to 0.15 times the drawing scale, so a drawing scale of 40 gives a block
        /// scale of 6. The insert carries RESERVOIR extended data with one real value.
        /// </summary>
        public static ObjectId InsertPOC()
        {
            ObjectId poc = ObjectId.Null;

            string POCLayer = ZALBENEX_Settings.IrrigationLayerPrefix + "POC";

            ObjectId pocDefinition = Blocks.AddBlockDef("IR-POC");

            double POCscale = Active.DrawingScale * 0.15;
            Scale3d pocScale = new Scale3d(POCscale);

            ObjectId valveDef = ObjectId.Null;

            // Stored as the real value under the RESERVOIR application name; SetDWGPOCPressure
            // later writes a real under the same application name and code.
            double elevation = 184.8;

            // Create a ResultBuffer with the XData.
            ResultBuffer resultBuffer = new ResultBuffer(new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.RESERVOIR),
                                                         new TypedValue(XData.CODE_REAL, elevation));

            // The block is inserted only when MakeLayer returns true; otherwise the command ends
            // without an insert.
            if (Utililty.MakeLayer(POCLayer, 1, true))
            {
                Blocks.UserInsertBlockRotate(pocDefinition, pocScale, POCLayer, 0, null, resultBuffer);
            }

            return poc;
        }

        /// <summary>
        /// Sets every reservoir in the drawing to inactive.
        /// </summary>
        public static void ClearActivePOCs()
        {
            foreach (HydraulicReservoir poc in GetAllReservoirs())
            {
                poc.SetActive(false);
            }
        }

        /// <summary>
        /// Lets the user pick one valve and enter its demand, which is stored through
        /// HydraulicNode.WriteXData. The demand already in the valve's RCVALVE data is offered as
        /// the default. Only a positive entry is written and makes the result true. When the
        /// mainline palette exists, it is refreshed and its grids cleared, then its model updated.
        /// </summary>
        public static bool AddDWGDemands()
        {
            bool foundDemands = false;
           
            PromptSelectionOptions pso = new PromptSelectionOptions()
            {
                SingleOnly = true,
                MessageForAdding = "\nPick valve to set demand:"
            };

            PromptSelectionResult psr = Active.Editor.GetSelection(pso,
                                                        ZALBENEX_SelectionFilter.SelectionFilter(
                                                            ZALBENEX_SelectionFilter.Filter.ValveBlocks));

            if (psr.Status == PromptStatus.OK)
            {
                ObjectId id = psr.Value.GetObjectIds()[0];

                List<TypedValue> xdata = XData.ReadXData(id, ZALBENEX_AppName.RCVALVE);

                double oldDemand = 0;

                // The old demand sits at index 2 of the RCVALVE data, so at least three entries
                // are needed before it is read.
                if (xdata.Count > 2)
                {
                    if ((double)xdata[2].Value > 0)
                    {
                        oldDemand = (double)xdata[2].Value;
                    }
                }

                PromptDoubleOptions ppo = new PromptDoubleOptions("\nEnter Demand (GPM) for valve:");

                // Only a positive stored demand becomes the default; for example, a stored 15 lets
                // Enter accept 15.
                if (oldDemand>0)
                {
                    ppo.DefaultValue = oldDemand;
                }

                PromptDoubleResult pdr = Active.Editor.GetDouble(ppo);

                if (pdr.Status == PromptStatus.OK)
                {
                    double demand = pdr.Value;

                    if (demand>0)
                    {
                        HydraulicNode demandNode = new HydraulicNode(id)
                        {
                            Demand = demand
                        };
                        demandNode.WriteXData();
                        foundDemands = true;

                        if (ZALBENEX_Palettes.MainlineAnalysisPaletteSet!=null)
                        {
                            ZALBENEX_Palettes._MainlineAnalyzeControl.Refresh();
                            ZALBENEX_Palettes._MainlineAnalyzeControl.ClearGrids();
                        }

                    }
                }
            }

            if (foundDemands && ZALBENEX_Palettes.MainlineAnalysisPaletteSet != null)
            {
                ZALBENEX_Palettes._MainlineAnalyzeControl.UpdateModel();
            }

            return foundDemands;
        }

        /// <summary>
        /// Applies one entered demand to every selected valve; the prompt shows the count, as in
        /// "for 4 valves". A zero or negative entry writes nothing and returns false.
        /// </summary>
        public static bool AddMultipleDWGDemands()
        {
            bool foundDemands = false;

            PromptSelectionOptions pso = new PromptSelectionOptions()
            {
                SingleOnly = false,
                MessageForAdding = "\nPick valve to set demand:"
            };

            PromptSelectionResult psr = Active.Editor.GetSelection(pso,
                                                        ZALBENEX_SelectionFilter.SelectionFilter(
                                                            ZALBENEX_SelectionFilter.Filter.ValveBlocks));

            if (psr.Status == PromptStatus.OK)
            {
                PromptDoubleOptions ppo = new PromptDoubleOptions("\nEnter Demand (GPM) for " + psr.Value.Count + " valves:");

                PromptDoubleResult pdr = Active.Editor.GetDouble(ppo);

                if (pdr.Status == PromptStatus.OK)
                {
                    double demand = pdr.Value;

                    if (demand > 0)
                    {
                        foreach (ObjectId id in psr.Value.GetObjectIds())
                        {
                            HydraulicNode demandNode = new HydraulicNode(id)
                            {
                                Demand = demand
                            };
                            demandNode.WriteXData();
                            foundDemands = true;
                        }

                        if (ZALBENEX_Palettes.MainlineAnalysisPaletteSet != null)
                        {
                            ZALBENEX_Palettes._MainlineAnalyzeControl.Refresh();
                            ZALBENEX_Palettes._MainlineAnalyzeControl.ClearGrids();
                        }
                    }
                }
            }

            
            if (foundDemands && ZALBENEX_Palettes.MainlineAnalysisPaletteSet != null)
            {
                ZALBENEX_Palettes._MainlineAnalyzeControl.Refresh();
                ZALBENEX_Palettes._MainlineAnalyzeControl.ClearGrids();
                ZALBENEX_Palettes._MainlineAnalyzeControl.UpdateModel();
            }
            
            return foundDemands;
        }

        /// <summary>
        /// Deletes the EPANET_DEMAND data from every selected valve. The result is true whenever at
        /// least one valve was selected, whether or not it held a demand.
        /// </summary>
        public static bool ClearDWGDemands()
        {
            bool foundDemands = false;

            PromptSelectionResult psr = Active.Editor.GetSelection(ZALBENEX_SelectionFilter.SelectionFilter(
                                                                   ZALBENEX_SelectionFilter.Filter.ValveBlocks));
                                                            
            if (psr.Status == PromptStatus.OK)
            { 
                ObjectIdCollection ids = new ObjectIdCollection(psr.Value.GetObjectIds());

                foreach (ObjectId id in ids)
                {
                    XData.DeleteXData(id, ZALBENEX_AppName.EPANET_DEMAND);
                    foundDemands = true;
                }

                if (ZALBENEX_Palettes.MainlineAnalysisPaletteSet != null && foundDemands)
                {
                    ZALBENEX_Palettes._MainlineAnalyzeControl.UpdateModel();
                }

            }

            return foundDemands;
        }

        /// <summary>
        /// Lets the user pick one POC and enter a pressure in PSI. The pressure is stored as a real
        /// under the RESERVOIR application name after multiplying by 2.31. The palette model is
        /// updated only when a value was written.
        /// </summary>
        public static bool SetDWGPOCPressure()
        {
            bool foundPOC = false;

            PromptSelectionOptions pso = new PromptSelectionOptions
            {
                MessageForAdding = "\nPick POC to set Pressure:",
                SingleOnly = true
            };

            PromptSelectionResult psr = Active.Editor.GetSelection(pso,
                                                        ZALBENEX_SelectionFilter.SelectionFilter(
                                                            ZALBENEX_SelectionFilter.Filter.POCBlocks));

            if (psr.Status == PromptStatus.OK)
            {
                PromptDoubleResult pdr = Active.Editor.GetDouble("\nPOC Pressure(PSI):");

                if (pdr.Status == PromptStatus.OK)
                {
                    // The entered pressure is scaled before storage, so 60 entered here is written
                    // as 138.6.
                    double pressure = pdr.Value*2.31;

                    foreach (ObjectId id in new ObjectIdCollection(psr.Value.GetObjectIds()))
                    {
                        ResultBuffer resultBuffer = new ResultBuffer(
                                                        new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.RESERVOIR),
                                                        new TypedValue(XData.CODE_REAL, pressure));

                        XData.WriteXData(id, resultBuffer);
                        foundPOC = true;
                    }
                }
            }

            if (ZALBENEX_Palettes.MainlineAnalysisPaletteSet != null & foundPOC)
            {
                ZALBENEX_Palettes._MainlineAnalyzeControl.UpdateModel();
            }

            return foundPOC;
        }

        #endregion

        #region graphics

        /// <summary>
        /// Sets every zone object to transparency alpha 50 out of 255, making the zones mostly
        /// see-through. Ids that do not open as entities are skipped.
        /// </summary>
        public static void DimAllZones()
        {
            ObjectIdCollection ids = ZoneIDs();
            Transparency trans = new Transparency(50);

            using (LockedTransaction acTr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (ObjectId id in ids)
                {
                    Entity statEnt = acTr.GetObject(id, OpenMode.ForWrite) as Entity;

                    if (statEnt != null)
                    {
                        statEnt.Transparency = trans;
                    }
                }
                acTr.Commit();
            }
        }

        /// <summary>
        /// Collects every object tagged with the valve ID application name of each demand object
        /// whose demand is above zero. It then sets those objects to alpha 255, which in AutoCAD's
        /// Transparency is fully opaque, and regenerates the view. After DimAllZones, only zones
        /// carrying demand stand out.
        /// </summary>
        public static void HighlightActiveZones()
        {
            ObjectIdCollection ids = new ObjectIdCollection();
            
            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX_AppName.EPANET_DEMAND))
            {
                if (XData.ReadFloat(id, ZALBENEX_AppName.EPANET_DEMAND) > 0)
                {
                    // Each demand object's own valve ID application name is used as the tag to
                    // gather every object of that valve's zone.
                    foreach (ObjectId valveId in Active.GetAllObjectIDs(ValveFactory.GetValveIDApp(id)))
                    {
                        ids.Add(valveId);
                    }
                }
            }


            Transparency trans = new Transparency(255);

            using (LockedTransaction acTr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (ObjectId id in ids)
                {
                    Entity statEnt = acTr.GetObject(id, OpenMode.ForWrite) as Entity;

                    if (statEnt != null)
                    {
                        statEnt.Transparency = trans;
                    }
                }
                acTr.Commit();
            }
            Active.Editor.Regen();
        }

        /// <summary>
        /// Restores every zone object to alpha 255, which is fully opaque, and regenerates the view
        /// so the change shows at once.
        /// </summary>
        public static void ShowAllZones()
        {
            ObjectIdCollection ids = ZoneIDs();
            Transparency trans = new Transparency(255);

            using (LockedTransaction acTr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                foreach (ObjectId id in ids)
                {
                    Entity statEnt = acTr.GetObject(id, OpenMode.ForWrite) as Entity;

                    if (statEnt != null)
                    {
                        statEnt.Transparency = trans;
                    }
                }
                acTr.Commit();
            }
            Active.Editor.Regen();
        }

        /// <summary>
        /// Gathers the ids of control valves, sprinklers, lateral pipes, flow arrows, pipe labels
        /// and designators into one collection, which DimAllZones and ShowAllZones use to set
        /// transparency.
        /// </summary>
        private static ObjectIdCollection ZoneIDs()
        {
            ObjectIdCollection ids = new ObjectIdCollection();

            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX_AppName.RCVALVE))
            {
                ids.Add(id);
            }

            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX_AppName.SPRINKLER))
            {
                ids.Add(id);
            }

            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX_AppName.SPRINKLER_LATERAL_PIPE))
            {
                ids.Add(id);
            }

            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX_AppName.FLOW_ARROW))
            {
                ids.Add(id);
            }

            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX_AppName.SPRINKLER_LATERAL_PIPE))
            {
                ids.Add(id);
            }

            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX_AppName.PIPE_LABEL))
            {
                ids.Add(id);
            }

            foreach (ObjectId id in Active.GetAllObjectIDs(ZALBENEX_AppName.DESIGNATOR))
            {
                ids.Add(id);
            }

            return ids;
        }
        #endregion

        #region quantification

        /// <summary>
        /// Lets the user select pipes, sprinklers and valves and pick a save location starting in
        /// the drawing's folder. An Inventory of the selection is written as a tab-separated file,
        /// and Explorer is then opened with that file selected.
        /// </summary>
        public static void Quantify()
        {
            string[] appNames = new string[] {  ZALBENEX_AppName.PIPE,
                                                ZALBENEX_AppName.SPRINKLER,
                                                ZALBENEX_AppName.VALVE};

            PromptSelectionOptions pso = new PromptSelectionOptions
            {
                MessageForAdding = "Select Objects to Quantify:"
            };

            PromptSelectionResult psr = Active.Editor.GetSelection(pso,
                                                ZALBENEX_SelectionFilter.AllAppNamesFilter(appNames));

            if (psr.Status == PromptStatus.OK)
            {
                string folder = Path.GetDirectoryName(Active.Document.Name);
                SaveFileDialog dlg = new SaveFileDialog
                {
                    Filter = "Tab Seperated Values|*.tsv",
                    Title = "Save Quantity List",
                    InitialDirectory = folder,
                    FileName = "Irrigation Quantities.tsv",
                    OverwritePrompt = true
                };

                DialogResult result = dlg.ShowDialog();

                // The quantity file is written and revealed only when the dialog is confirmed
                // with a non-empty file name.
                if (result == DialogResult.OK && dlg.FileName != "")
                {
                    
                    Inventory inventory = new Inventory(psr.Value.GetObjectIds());
                    inventory.WriteTSVFile(dlg.FileName);
                   
                    // The file name is quoted inside the /select argument so a path containing
                    // spaces stays one argument to Explorer.
                    string argument = "/select, \"" + dlg.FileName + "\"";
                    Process.Start("explorer.exe", argument);
                }
            }
        }
        #endregion

        #region labels
        /// <summary>
        /// Returns a fixed unit label; no setting is read.
        /// </summary>
        public static string FlowUnit()
        {
            return "GPM";
        }

        /// <summary>
        /// Rotates the selected irrigation labels to an entered angle, or to match the view or UCS
        /// through keywords. The View keyword uses the negated view twist and UCS uses the negated
        /// UCS rotation; for a twist of 0.5 rad, the labels are set to -0.5 rad. Each path commits
        /// its own transaction.
        /// </summary>
        public static void RotateLabels()
        {
            string prompt = "\nSelect designators and pipe to rotate: ";

            PromptSelectionOptions pso = new PromptSelectionOptions
            {
                MessageForAdding = prompt
            };

            PromptSelectionResult psr = Active.Editor.GetSelection(pso,
                                                ZALBENEX_SelectionFilter.SelectionFilter(
                                                    ZALBENEX_SelectionFilter.Filter.IrrigationLabels));

            if (psr.Status == PromptStatus.OK)
            {
                PromptAngleOptions pao = new PromptAngleOptions("\nRotation for labels:");
                pao.Keywords.Add("View");
                pao.Keywords.Add("UCS");

                PromptDoubleResult pdr = Active.Editor.GetAngle(pao);

                if (pdr.Status == PromptStatus.OK)
                {
                    double rotation = pdr.Value;
                    using (LockedTransaction acTr = Active.Document.TransactionManager.StartLockedTransaction())
                    {
                        SetLabelRotation(psr.Value.GetObjectIds(), acTr, rotation);
                        acTr.Commit();
                    }
                }

                if (pdr.Status == PromptStatus.Keyword)
                {
                    // View is the starting choice and is replaced only when the keyword string is
                    // exactly UCS.
                    double rotation = -Active.ViewTwist();

                    if (pdr.StringResult.Equals("UCS"))
                    {
                        rotation = -Active.UCSRotation();
                    }

                    using (LockedTransaction acTr = Active.Document.TransactionManager.StartLockedTransaction())
                    {
                        SetLabelRotation(psr.Value.GetObjectIds(), acTr, rotation);
                        acTr.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Sets an absolute rotation on each multileader or block label and ignores other entity
        /// types. A block is turned about its insertion point by the difference between the target
        /// and its current rotation. For example, a block at 0.3 rad with a target of 1.0 rad turns
        /// by 0.7 rad and ends at 1.0.
        /// </summary>
        private static void SetLabelRotation(  IEnumerable<ObjectId> labelIds, 
                                        LockedTransaction acTr, 
                                        double rotation)
        {
            foreach (ObjectId id in labelIds)
            {
                Entity ent = acTr.GetObject(id, OpenMode.ForWrite, false) as Entity;
                MLeader leader = ent as MLeader;
                BlockReference block = ent as BlockReference;

                if (leader != null)
                {
                    // The leader's text is cloned, rotated and assigned back, because the MText is
                    // set as a whole through the leader's property.
                    if (leader.MText.Clone() is MText text)
                    { 
                        text.Rotation = rotation;
                        leader.MText = text;
                        text.Attachment = AttachmentPoint.MiddleCenter;
                    }
                }
                else if (block != null)
                {
                    Matrix3d ucsMat = Matrix3d.Rotation(rotation - block.Rotation, block.Normal, block.Position);
                    block.TransformBy(ucsMat);
                }
            }
        }

        /// <summary>
        /// Prompts for a positive daily depth, with zero, negatives and empty input refused. That
        /// value is assigned to RequiredDepth on every valve picked directly or through its
        /// designator. Cancelling the depth prompt skips the valve selection.
        /// </summary>
        public static void SetAppliedDepths()
        {

            PromptDoubleOptions pdo = new PromptDoubleOptions("\nDaily required depth for zones:")
            {
                AllowNegative = false,
                AllowNone = false,
                AllowZero = false
            };

            PromptDoubleResult pdr = Active.Editor.GetDouble(pdo);

            if (pdr.Status == PromptStatus.OK)
            {
                double value = pdr.Value;

                foreach (ControlValve valve in ValveFactory.PromptUserforMultipleControlValvesOrDesignators("\nSelect valves or designators to set required depth:"))
                {
                    valve.RequiredDepth = value;
                }
            }
        }

        /// <summary>
        /// Asks for valves before showing the save dialog, so cancelling the dialog after selecting
        /// writes nothing. The file has a header row of Controller, Station, Flow, Area and
        /// Required Depth, then one row per valve from PrecipTableString. Every line ends with a
        /// newline, and an empty selection writes the header only.
        /// </summary>
        public static void WritePrecipTable()
        {
            List<ControlValve> valves = ValveFactory.PromptUserforMultipleControlValvesOrDesignators("\nSelect valves to write to precip table:");

            string folder = Path.GetDirectoryName(Active.Document.Name);
            SaveFileDialog dlg = new SaveFileDialog
            {
                Filter = "Tab Seperated Values|*.tsv",
                Title = "Save Precip Table",
                InitialDirectory = folder,
                FileName = "Precip Table.tsv",
                OverwritePrompt = true
            };

            DialogResult result = dlg.ShowDialog();

            if (result == DialogResult.OK && dlg.FileName != "")
            {
                // The separator literal holds a single tab character, which matches the tsv filter
                // in the dialog.
                string seperator = "	";
                string header = "Controller" + seperator + "Station" + seperator + "Flow" + seperator + "Area" + seperator + "Required Depth";

                string fileText = header + "\n";

                string rowString = "";

                foreach (ControlValve valve in valves)
                {
                    // All rows are built in memory before the file is opened, so nothing is
                    // written when PrecipTableString throws for a valve.
                    rowString = rowString + valve.PrecipTableString(seperator) + "\n";
                }

                // Write failures are caught and shown in an alert instead of reaching the caller,
                // so the success message appears only after both writes finish.
                try
                {
                    using (StreamWriter sw = new StreamWriter(dlg.FileName))
                    {
                        sw.Write(fileText);
                        sw.Write(rowString);
                        Active.WriteMessage("\nPrecip Table written to: " + dlg.FileName);
                    }
                }
                catch (Exception ex)
                {
                    Active.AlertUser("Error", "Error Writing Precip Table File:" + ex.Message);
                }
            }
        }

        #endregion
    }
}
