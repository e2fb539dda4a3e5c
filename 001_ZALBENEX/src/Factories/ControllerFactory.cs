/*
 * Creates irrigation controller blocks and assigns controller letters and station numbers to
 * remote control valves in the active AutoCAD drawing. InsertController places an "IR-Controller"
 * block that carries the controller letter both as xdata and as an ID attribute, and
 * UserInsertController simply prompts for that letter and a point. NumberValves finds the target
 * controller, asks for a starting station and a mode, then hands off to NumberSingleValves or
 * NumberMultipleValves. Each numbering routine writes the controller ID and station to every
 * valve, redraws its designator, and returns the next unused station.
 */
using ZALBENEX;
using ZALBENEX.Irrigation;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.AutoCAD_Extensions;

using System;
using System.Linq;
using System.Windows;
using System.Text;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;

namespace ZALBENEX.Factories
{
    static class ControllerFactory
    {
        public static ObjectId UserInsertController()
        {
            ObjectId rtnID = ObjectId.Null;
            PromptStringOptions pso = new PromptStringOptions("Controller Letter:");
            // Only an OK status continues, so cancelling here returns ObjectId.Null without asking
            // for a point.
            PromptResult pr = Active.Editor.GetString("\nController Letter:");
            if (pr.Status != PromptStatus.OK)
                return rtnID;

            PromptPointResult ppr = Active.Editor.GetPoint("\nPick point for Controller");
            if (ppr.Status == PromptStatus.OK)
            {
                rtnID = InsertController(pr.StringResult, ppr.Value, 0);
            }
            return rtnID;
        }

        public static ObjectId InsertController(string controllerID, Point3d inst, double rotation)
        {
            ObjectId rtnID = ObjectId.Null;
            // The block definition is fetched or created before the layer check, so the returned
            // id is ready for the insert below.
            ObjectId controllerID2 = Blocks.AddBlockDef("IR-Controller");
            if (Utililty.MakeLayer(ZALBENEX_Settings.ControllerLayerName, ZALBENEX_Settings.ControllerLayerColor, true))
            {
                // The xdata holds the controller app name followed by the letter, and the same
                // letter also goes into the ID attribute. The app name is registered before
                // insertion so the drawing accepts the xdata.
                ResultBuffer rb = new ResultBuffer(new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.CONTROLLER),
                                                   new TypedValue(XData.CODE_STRING, controllerID));
                XData.RegisterApps(rb);
                // The block size follows the drawing scale; for example, a drawing scale of 20
                // gives a uniform scale of 3.
                double scale = Active.DrawingScale * 0.15;
                Scale3d s = new Scale3d(scale);
                var atts = new Dictionary<string, string>();
                atts.Add("ID", controllerID);
                rtnID = Blocks.InsertBlockAtPoint(controllerID2, inst, s, rotation, ZALBENEX_Settings.ControllerLayerName, atts, rb, 256);
            }
            return rtnID;
        }
        public static void NumberValves()
        {
            Irrigation.Controller cntlr = new Irrigation.Controller();
            //get the controller or first one found
            var psr = Active.Editor.SelectAll(ZALBENEX_SelectionFilter.AppNameFilter(ZALBENEX_AppName.CONTROLLER));
            // A failed SelectAll and an empty result both stop with a message, because numbering
            // needs a controller.
            if (psr.Status != PromptStatus.OK)
            {
                Active.WriteMessage("No irrigation controllers found, insert a controller.");
                return;
            }
            if(psr.Value.Count <= 0)
            {
                Active.WriteMessage("No irrigation controllers Found, insert a controller.");
                return;
            }

            // With exactly one controller in the drawing it is used without a prompt; otherwise
            // the user picks one, and a picked object without the controller app name ends the
            // command.
            if (psr.Value.Count == 1)
            {
                cntlr = new Irrigation.Controller(psr.Value[0].ObjectId);
            }
            else
            {
                var pr = Active.Editor.GetEntity("\nSelect controller to assign valves to:");
                if (pr.ObjectId != ObjectId.Null)
                {
                    if (XData.HasAppName(pr.ObjectId, ZALBENEX_AppName.CONTROLLER))
                        cntlr = new Irrigation.Controller(pr.ObjectId);
                    else
                    {
                        Active.WriteMessage("No controller selected.");
                        return;
                    }
                }
            }

            // The default continues after the controller's highest used station; for example, if
            // station 7 is the highest, the default is 8.
            int startStation = cntlr.GetHighestStation() + 1;
            //get the start station
            PromptIntegerOptions pio = new PromptIntegerOptions("Station number to start from ");
            pio.DefaultValue = startStation;
            pio.AllowNegative = false;
            pio.AllowZero = false;
            // Zero and negative values are refused, and AllowNone lets the user press Enter
            // instead of typing a number.
            pio.AllowNone = true;
            PromptIntegerResult pir = Active.Editor.GetInteger(pio);
            if (pir.Status != PromptStatus.OK) return;

            startStation = pir.Value;
            //get mutiple or single mode
            PromptKeywordOptions pko = new PromptKeywordOptions("\nEnter and Option:");
            pko.Keywords.Add("Multiple");
            pko.Keywords.Add("Single");
            pko.Keywords.Default = "Single";
            PromptResult pr2 = Active.Editor.GetKeywords(pko);
            if (pr2.Status != PromptStatus.OK)
                return;
            // The keyword picks the numbering routine; any other result ends the command without
            // numbering.
            switch (pr2.StringResult)
            {
                case "Multiple":
                    NumberMultipleValves(cntlr, startStation);
                    break;
                case "Single":
                    NumberSingleValves(cntlr, startStation);
                    break;
                default:
                    return;
            }
        }//NumberValves

        /// <summary>
        /// Repeats until the valve prompt returns null. Each picked valve gets the current station,
        /// its designator is redrawn and its xdata is written. The return value is the next free
        /// station, so starting at 5 and picking three valves numbers them 5, 6 and 7 and returns
        /// 8.
        /// </summary>
        public static int NumberSingleValves(Irrigation.Controller cntlr, int startStation = 1)
        {
            int rtnStation = startStation;
            Irrigation.ControlValve cv = null;
            {
                do
                {
                    cv = ValveFactory.PromptUserForSingleControlValveOrDesignator(string.Format("\nPick valve/designator to number {0}{1}:", cntlr.ID, rtnStation));
                    if (cv != null)
                    {
                        cv.ControllerID = cntlr.ID;
                        cv.StationNumber = rtnStation;
                        cv.ShowDesignator(cv.Position);
                        cv.WriteXdata();
                        rtnStation++;
                    }
                }
                while (cv != null);
            }
            return rtnStation;
        }//NumberSingleValves
        /// <summary>
        /// Each pass takes a window selection of valves and designators, orders them by distance
        /// from a picked point, and numbers them consecutively. Passes repeat until the selection
        /// prompt is not OK, which returns the next free station.
        /// </summary>
        public static int NumberMultipleValves(Irrigation.Controller cntlr, int startStation = 1)
        {
            int rtnStation = startStation;
            PromptSelectionResult psr;

            do
            {
                string pmpt = string.Format("\nPicks valves/designators to start numbering at {0}{1}:", cntlr.ID, rtnStation);
                psr = Active.Editor.GetSelection(new PromptSelectionOptions() { MessageForAdding = pmpt }, 
                                                ZALBENEX_SelectionFilter.SelectionFilter(ZALBENEX_SelectionFilter.Filter.RCVsAndDesignators));
                if (psr.Status != PromptStatus.OK)
                {
                    return rtnStation;
                }
                var prpr = Active.Editor.GetPoint("\nPick point to sort valves from:");
                // Inside a do-while, continue jumps to the loop test; psr is still OK there, so a
                // cancelled sort point just starts a new selection round without numbering
                // anything.
                if(prpr.Status != PromptStatus.OK) continue;

                Point3d startPoint = prpr.Value;
                List<ObjectId> valveIds = new List<ObjectId>();
                foreach(ObjectId id in psr.Value.GetObjectIds())
                {
                    // A designator is swapped for the valve whose handle it stores in its xdata.
                    // Contains checks keep a valve from being numbered twice when both it and its
                    // designator are selected.
                    if(XData.HasAppName(id, ZALBENEX_AppName.DESIGNATOR))
                    {
                        var vId = Utililty.GetObjectIDFromHandle(XData.ReadString(id, ZALBENEX_AppName.VALVEID_HANDLE));
                        if(vId != ObjectId.Null && vId.IsErased == false && !valveIds.Contains(vId))
                            valveIds.Add(vId);
                    }
                    else if(XData.HasAppName(id, ZALBENEX_AppName.RCVALVE) && !valveIds.Contains(id))
                        valveIds.Add(id);
                }
                List<BlockReference> brs;
                using(var acTr = Active.Document.TransactionManager.StartLockedTransaction())
                {
                    // Nearer valves get lower stations; for example, valves 4 and 10 units from
                    // the sort point get stations n and n+1 in that order.
                    brs = valveIds.Select((ObjectId id) => (BlockReference)acTr.GetObject(id, OpenMode.ForNotify))
                                  .OrderBy((BlockReference br) => startPoint.DistanceTo(br.Position))
                                  .ToList();
                    acTr.Commit();
                }
                foreach(var br in brs)
                {
                    ControlValve cv = new ControlValve(br.ObjectId) { ControllerID = cntlr.ID, StationNumber = rtnStation };
                    cv.ShowDesignator(cv.Position);
                    cv.WriteXdata();
                    rtnStation++;
                }
            }
            while (psr.Status == PromptStatus.OK);
            return rtnStation;
        }//NumberMultipleValves
    }//class ControllerFactory
}//namespace ZALBENEX.Factories
