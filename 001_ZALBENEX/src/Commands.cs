/*
 * Registers the plugin's AutoCAD commands, each a thin entry point that forwards to a factory
 * class or to IrrigationModel, which does the actual drawing work. The class holds no state of its
 * own, so instances of it carry nothing between commands. Several mainline commands refresh the
 * mainline analysis palette after changing the model, and only if that palette set exists.
 * IR_SizeValves and IR_LayoutOnPolyline check ZALBENEX_Application.isGenuine first and open the
 * activation form instead when it is false. IR_LabelPipe and IR_Legend wrap their call in a
 * LockedTransaction that is committed only after the call returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Ae = Autodesk.AutoCAD.EditorInput;
using Ap = Autodesk.AutoCAD.ApplicationServices;
using Ed = Autodesk.AutoCAD.EditorInput;
using Ga = Autodesk.AutoCAD.GraphicsSystem;
using Gs = Autodesk.AutoCAD.GraphicsSystem;
using Rt = Autodesk.AutoCAD.Runtime;
using Wf = System.Windows.Forms;
using Awf = Autodesk.AutoCAD.Windows;
using Db = Autodesk.AutoCAD.DatabaseServices;

using ZALBENEX.Factories;
using ZALBENEX.Activation;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.Irrigation;
using ZALBENEX.AutoCAD_Extensions;

namespace ZALBENEX
{

    /// <summary>
    /// Each public method marked with CommandMethod becomes an AutoCAD command under the given
    /// name. Nearly every command catches its exceptions and passes them to
    /// ZALBENEX_Application.HandleError, so a failure reports instead of escaping into AutoCAD.
    /// </summary>
    public class Commands
    {

        #region Primitives & Info

        // Shows the Activation Form
        [Rt.CommandMethod("IR_Activate")]
        public void Activate()
        {
            // This command has no isGenuine check, so the activation form can still be reached
            // while the gated commands are blocked.
            try
            {
                ZALBENEX_Activation.ShowActivationForm();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        // Add Valve
        [Rt.CommandMethod("IR_InsValve")]
        public void InsertValve()
        {
            try
            {
                // The cast to ValveDefinition makes the null pick the definition overload rather
                // than the string overload that the drip commands below call with a name.
                ValveFactory.UserInsertValve((ValveDefinition)null);
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }


        [Rt.CommandMethod("IR_InsertDripValve")]
        public void InsertDripRemoteValve()
        {
            try
            {
                // This calls the string overload with a fixed name; IR_InsertDripCap differs from
                // it only in the string passed.
                ValveFactory.UserInsertValve("IR-DRCV");
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        [Rt.CommandMethod("IR_InsertDripCap")]
        public void InsertDripFlushCap()
        {
            try
            {
                ValveFactory.UserInsertValve("IR-FLUSHCAP");
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }


        // Add POC
        [Rt.CommandMethod("IR_InsPOC")]
        public void InsertPOC()
        {
            try
            {
                // Point-of-connection insertion lives on IrrigationModel, not on a factory like
                // the other insert commands.
                IrrigationModel.InsertPOC();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }

        }

        // Add Sprinkler
        [Rt.CommandMethod("IR_InsSprinkler")]
        public void InsertSprinkler()
        {
            try
            {
                // Passes null for its only argument, as IR_MeanderLayout and both polyline layout
                // commands also do.
                SprinklerFactory.UserPlaceSprinkler(null);
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }


        // Meander Layout
        [Rt.CommandMethod("IR_MeanderLayout")]
        public void Meander()
        {
            try
            {
                SprinklerFactory.MeanderLayout(null);
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }


        // Swap Sprinklers
        [Rt.CommandMethod("IR_SwapSprinkler")]
        public void SwapSprinkler()
        {
            try
            {
                // IR_SwapSprinkler and IR_SwapFullPart take no arguments, so any selection or
                // prompting happens inside SprinklerFactory.
                SprinklerFactory.SwapSprinklers();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }


        [Rt.CommandMethod("IR_SwapFullPart")]
        public void SwapFullPart()
        {
            try
            {
                SprinklerFactory.SwapFullParts();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }


        // Polyline Layout
        [Rt.CommandMethod("IR_PolylineLayout")]
        public void PolylineLayout()
        {
            try
            {
                // This is the same call that IR_LayoutOnPolyline makes, but here there is no
                // isGenuine check and no activation prompt.
                SprinklerFactory.LayoutSprinklersOnPolyline(null);
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }


        [Rt.CommandMethod("IR_LateralMultiple")]
        public void MultiLat()
        {
            try
            {
                // IR_LateralMultiple and IR_LatStrips share LatMultiple and differ only in this
                // flag: false here, true in IR_LatStrips.
                PipeFactory.LatMultiple(false);
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }


        [Rt.CommandMethod("IR_PaintLats")]
        public void PaintLateralPipe()
        {
            try
            {
                PipeFactory.PaintLaterals();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }


        [Rt.CommandMethod("IR_LatStrips")]
        public void LateralStripSeries()
        {
            try
            {
                // The true flag is the only difference from IR_LateralMultiple.
                PipeFactory.LatMultiple(true);
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }


        [Rt.CommandMethod("IR_DrawLateral")]
        public void PickLateralPipe()
        {
            try
            {
                PipeFactory.PickLateralPipe();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }


        [Rt.CommandMethod("IR_DrawPolyPipe")]
        public void PickPolyDripPipe()
        {
            try
            {
                // The IR_DrawPolyPipe command goes to DripFactory, not PipeFactory, and passes
                // null as its argument.
                DripFactory.DrawPolyDripDrip(null);
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }


        [Rt.CommandMethod("IR_DrawTreeDrip")]
        public void DrawTreeDrip()
        {
            try
            {
                // Only an alert is shown; nothing is drawn. IR_DrawShrubDrip, IR_InsertFlushCap
                // and IR_InsertNote show the same kind of alert.
                Active.AlertUser("Not Implemented", "Not implemented, get on it Dana!");
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }


        [Rt.CommandMethod("IR_DrawShrubDrip")]
        public void DrawShrubDrip()
        {
            try
            {
                Active.AlertUser("Not Implemented", "Not implemented, get on it Dana!");
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        [Rt.CommandMethod("IR_InsertFlushCap")]
        public void InsertFlushCap()
        {
            try
            {
                Active.AlertUser("Not Implemented", "Not implemented, get on it Dana!");
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        [Rt.CommandMethod("IR_AssignDripFlows")]
        public void AssignDripFlowsToBlocks()
        {
            try
            {
                // IR_AssignDripFlows and IR_AssignDripFlowsToValves are separate commands calling
                // separate DripFactory methods, so running one does not run the other.
                DripFactory.AssignDripFlows();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        [Rt.CommandMethod("IR_AssignDripFlowsToValves")]
        public void AssignDripFlowsToValve()
        {
            try
            {
                DripFactory.TotalDripFlowsToValves();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        [Rt.CommandMethod("IR_LabelPipe")]
        public void LabelPipe()
        {
            try
            {
                // The transaction is opened here and handed to PickPipeLabel, so the label work
                // runs inside it.
                using (LockedTransaction t = Active.Document.TransactionManager.StartLockedTransaction())
                {
                    PipeFactory.PickPipeLabel(t);
                    // Commit is reached only if PickPipeLabel returns normally; if it throws,
                    // control jumps to the catch and the using block disposes the transaction
                    // without committing.
                    t.Commit();
                }
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        [Rt.CommandMethod("IR_SetPipeSize")]
        public void SetPipeSize()
        {
            try
            {
                PipeFactory.SetPipeSize();

            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        #endregion

        #region EPA Mainline Commands

        [Rt.CommandMethod("IR_AddDemands")]
        public void AddEPANETDemands()
        {
            try
            {
                // IR_AddDemands and IR_AddMultipleDemands call different IrrigationModel methods;
                // neither refreshes the palette, unlike the clear and POC commands below.
                IrrigationModel.AddDWGDemands();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        [Rt.CommandMethod("IR_AddMultipleDemands")]
        public void AddMultipleEPANETDemands()
        {
            try
            {
                IrrigationModel.AddMultipleDWGDemands();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        [Rt.CommandMethod("IR_ClearDemands")]
        public void ClearEPANETDemands()
        {
            try
            {
                IrrigationModel.ClearDWGDemands();

                // The null check keeps a command that runs before the mainline analysis palette
                // set is created from touching it. The refresh comes after the model call so the
                // palette shows the changed data.
                if (ZALBENEX_Palettes.MainlineAnalysisPaletteSet != null)
                {
                    ZALBENEX_Palettes._MainlineAnalyzeControl.Refresh();
                }

            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        [Rt.CommandMethod("IR_PresserPOC")]
        public void PressurePOC()
        {
            try
            {
                // This call and the palette refresh below follow the same pattern as
                // IR_ClearDemands.
                IrrigationModel.SetDWGPOCPressure();

                if (ZALBENEX_Palettes.MainlineAnalysisPaletteSet != null)
                {
                    ZALBENEX_Palettes._MainlineAnalyzeControl.Refresh();
                }

            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        [Rt.CommandMethod("IR_SetActivePOC")]
        public void SetActivePOC()
        {
            try
            {
                // IR_SetActivePOC and IR_ClearActivePOCs each refresh the palette after their
                // IrrigationModel call, guarded the same way.
                IrrigationModel.SetActivePOCs();

                if (ZALBENEX_Palettes.MainlineAnalysisPaletteSet != null)
                {
                    ZALBENEX_Palettes._MainlineAnalyzeControl.Refresh();
                }

            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        [Rt.CommandMethod("IR_ClearActivePOCs")]
        public void ClearActivePOC()
        {
            try
            {
                IrrigationModel.ClearActivePOCs();

                if (ZALBENEX_Palettes.MainlineAnalysisPaletteSet != null)
                {
                    ZALBENEX_Palettes._MainlineAnalyzeControl.Refresh();
                }

            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }


        #endregion

        #region Hydraulic network and Selection commands


        [Rt.CommandMethod("SSN")]
        public void SelectSizedNetWorkCommand()
        {
            // There is no try/catch here, so an exception from SelectSizedNetWork is not passed to
            // HandleError.
            ValveFactory.SelectSizedNetWork();
        }


        [Rt.CommandMethod("IR_AreaLayer2Valves")]
        public void AreasToValvesCommand()
        {
            try
            {
                ValveFactory.AreasToValves();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        [Rt.CommandMethod("IR_Areas2SingleValve")]
        public void AreasToSingleValveCommand()
        {
            try
            {
                // The command name speaks of areas, but the call is PolylinesToValve; it differs
                // from IR_AreaLayer2Valves, which calls AreasToValves.
                ValveFactory.PolylinesToValve();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        [Rt.CommandMethod("IR_WeightedArea")]
        public static void WeightedArea()
        {
            // This method is static and has no try/catch, so exceptions from WeightedAreasToValves
            // propagate out of the command.
            ValveFactory.WeightedAreasToValves();
        }

        #endregion

        #region Pipes & Mainline

        // Pick a Mainline Pipe
        [Rt.CommandMethod("IR_DrawMainline")]
        public void PickMainline()
        {
            try
            {
                PipeFactory.PickMainline(null);
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }


        // Pick a Sleeve Pipe
        [Rt.CommandMethod("IR_DrawSleeve")]
        public void PickSleevePipe()
        {
            try
            {
                PipeFactory.PickSleevePipe();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        [Rt.CommandMethod("Hop")]
        public void UserHop()
        {
            try
            {
                PipeFactory.UserPickPipeHop();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        #endregion


        #region Hydraulics

        [Rt.CommandMethod("IR_SizeValves")]
        public void SizeValves()
        {
            // When the check fails the command only opens the activation form, without the alert
            // that IR_LayoutOnPolyline shows first.
            if (ZALBENEX_Application.isGenuine)
            {
                try
                {
                    IrrigationModel.SizeValves(false);
                }
                catch (System.Exception ex)
                {
                    ZALBENEX_Application.HandleError(ex);
                }
            }
            else
            {
                ZALBENEX_Activation.ShowActivationForm();
            }
        }

        [Rt.CommandMethod("IR_AggressiveSizeValves")]
        public void AggressiveSizeValves()
        {
            try
            {
                // The only difference from IR_SizeValves is the true flag. This command has no
                // isGenuine check.
                IrrigationModel.SizeValves(true);
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        [Rt.CommandMethod("IR_EvaluateValves")]
        public void EvaluateValves()
        {
            try
            {
                // EvaluateValves and ClearSizingData take no arguments and are separate from
                // SizeValves, so evaluating does not resize and clearing does not re-evaluate.
                IrrigationModel.EvaluateValves();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        [Rt.CommandMethod("IR_ClearSizingData")]
        public void ClearValves()
        {
            try
            {
                IrrigationModel.ClearSizingData();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        [Rt.CommandMethod("IR_SetRequiredDepth")]
        public void SetRequiredDepth()
        {
            try
            {
                IrrigationModel.SetAppliedDepths();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        [Rt.CommandMethod("IR_ExportPrecipTable")]
        public void ExportPrecipTable()
        {
            try
            {
                // Exporting is a single IrrigationModel call; any file choice or writing happens
                // inside it.
                IrrigationModel.WritePrecipTable();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }


        #endregion

        #region Stuff

        [Rt.CommandMethod("IR_SumSprinklers")]
        public void SumSPrinksCommand()
        {
            try
            {
                // The prompt string is shown as given; the leading newline starts it on a fresh
                // command-line row.
                List<Sprinkler> sprinks = SprinklerFactory.UserSelectSprinklers("\nSelect sprinklers to add up:");
                // Flows are added as doubles. For example, sprinklers with flows 2, 2.5 and 3.14
                // sum to 7.64. An empty list sums to 0.
                double totalFlow = sprinks.Sum(s => s.Flow);
                // "F1" rounds to one decimal, so the sum 7.64 prints as "7.6". The unit text comes
                // from IrrigationModel.FlowUnit, and the count is the list size, 0 when nothing
                // was picked.
                Active.WriteMessage(string.Format("\n{0} sprinklers, total flow: {1} {2}", sprinks.Count, totalFlow.ToString("F1"), IrrigationModel.FlowUnit()));
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        #endregion

        #region Layout On Polyline


        [Rt.CommandMethod("IR_LayoutOnPolyline")]
        public void LayoutOnPolyLine()
        {
            // This gate applies only to this command name. IR_PolylineLayout makes the same layout
            // call without it.
            if (ZALBENEX_Application.isGenuine)
            {
                try
                {
                    SprinklerFactory.LayoutSprinklersOnPolyline(null);
                }
                catch (System.Exception ex)
                {
                    ZALBENEX_Application.HandleError(ex);
                }
            }
            else
            {
                // When not activated the user first gets an alert with the activationNeeded text,
                // and then the form.
                Active.AlertUser("Activation Error", ZALBENEX_Activation.activationNeeded);
                ZALBENEX_Activation.ShowActivationForm();
            }
        }


        [Rt.CommandMethod("IR_SetRadius")]
        public static void SetRadius()
        {
            try
            {
                // Static command method, so it runs without a Commands instance.
                SprinklerFactory.SetDesignArcRadius();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }

        }
        #endregion

        #region Toolbar

        [Rt.CommandMethod("IRRIGATIONTOOLS")]
        public static void ShowTools()
        {
            try
            {
                // Static like SetRadius; it just opens the tool palette.
                ZALBENEX_Palettes.ShowIRToolPalette();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }

        }
        #endregion

        #region Configuration


        [Rt.CommandMethod("IR_Settings")]
        public static void ShowSettings()
        {
            try
            {
                SettingsForm settingsForm = new SettingsForm();
                // ShowModalDialog blocks until the form closes. The null owner parents it to the
                // AutoCAD main window, and false means the form's size and position are not
                // persisted.
                Ap.Application.ShowModalDialog(null, settingsForm, false);
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        #endregion

        #region Misc

        [Rt.CommandMethod("IR_ShowDesignator")]
        public void ShowDesignator()
        {
            try
            {
                // Designator display is handled entirely by ValveFactory.UserShowDesignators.
                ValveFactory.UserShowDesignators();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        #endregion

        #region Sizing

        [Rt.CommandMethod("IR_ColorPipesBySize")]
        public void ColorPipesBySize()
        {
            try
            {
                // Pipes are colored one at a time. If ColorBySize throws, the catch ends the loop,
                // so pipes already processed keep their new color and later ones are not visited.
                foreach (Pipe p in PipeFactory.GetImpliedPipes())
                {
                    p.ColorBySize();
                }

            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        [Rt.CommandMethod("IR_ColorLinksByVelocity")]
        public void ColorLinksByVelocity()
        {
            try
            {
                // The same per-item pattern as IR_ColorPipesBySize, but over hydraulic links and
                // coloring by velocity.
                foreach (Hydraulic.HydraulicLink l in PipeFactory.GetImpliedLinks())
                {
                    l.ColorByVelocity();
                }
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }
        #endregion

        #region Material Quantities

        [Rt.CommandMethod("IR_Quantify")]
        public void Quantify()
        {
            try
            {
                // Quantities come from one IrrigationModel call with no arguments.
                IrrigationModel.Quantify();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        #endregion

        #region Legends

        [Rt.CommandMethod("IR_Legend")]
        public void Legend()
        {
            try
            {
                // The transaction is not passed to GenerateLegend; Commit runs only after
                // GenerateLegend returns without throwing.
                using (LockedTransaction t = Active.Document.TransactionManager.StartLockedTransaction())
                {
                    IrrigationModel.GenerateLegend();
                    t.Commit();
                }
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        #endregion

        #region Tags

        [Rt.CommandMethod("IR_RotateLabels")]
        public void RotateLabels()
        {
            try
            {
                // Label rotation is delegated wholly to IrrigationModel.RotateLabels.
                IrrigationModel.RotateLabels();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        #endregion

        #region Controllers

        [Rt.CommandMethod("IR_InsertController")]
        public void InsertController()
        {
            try
            {
                ControllerFactory.UserInsertController();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        [Rt.CommandMethod("IR_NumberValves")]
        public void NumberValves()
        {
            try
            {
                // Valve numbering lives on ControllerFactory, next to controller insertion.
                ControllerFactory.NumberValves();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }
        #endregion

        #region Utilities

        [Rt.CommandMethod("IR_HardRefresh")]
        public void HardRefresh()
        {
            try
            {
                // Delegates to SprinklerFactory.HardRefreshSprinklers with no arguments.
                SprinklerFactory.HardRefreshSprinklers();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        #endregion

        #region Misc.

        [Rt.CommandMethod("IR_FixDrawOrder")]
        public void FixDrawOrder()
        {
            try
            {
                // The Utililty class name is used exactly as spelled.
                Utililty.FixDrawOrder();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        #endregion


        #region Biotic Modules

        [Rt.CommandMethod("IR_InsertNote")]
        public void InsertNote()
        {
            try
            {
                Active.AlertUser("Nope!", "Command not implemented yet, sorry! (Get on it Dana)");

            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }

        }

        #endregion

        #region About

        [Rt.CommandMethod("IR_About")]
        public void ShowAbout()
        {
            try
            {
                // The box is created fresh on every run of IR_About.
                AboutBox box = new AboutBox();
                box.Show();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        #endregion

        #region Update

        [Rt.CommandMethod("IRDB_TestError")]
        public void Barf()
        {
            try
            {
                // The call sits inside try/catch so whatever TestError throws goes through
                // HandleError, the same route as real command failures.
                Utililty.TestError();
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }



        [Rt.CommandMethod("IR_CheckUpdates")]
        public void CheckUpdates()
        {
            try
            {
                // The path is built from the folder that holds the executing assembly, not from
                // the drawing's folder or the working directory.
                FileInfo fi = new FileInfo(Path.Combine(new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName, "wyUpdate.exe"));
            }
            catch (System.Exception ex)
            {
                ZALBENEX_Application.HandleError(ex);
            }
        }

        #endregion

    }

}
