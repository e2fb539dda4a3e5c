/*
 * Manages three lazily created palette sets (tools, properties and mainline analysis) and defines
 * most of the plugin's drawing commands. The static control and palette-set fields are shared
 * state. Each Show method creates whatever is null, adds tabs by name, makes the set visible and
 * subscribes a document event handler so the palette refreshes when documents change. The property
 * palette's sync attaches PropertyEvents.IrrigationPropertySorter to the active document, and that
 * handler writes into _propertyGrid. Nearly every command calls one factory or model routine
 * inside try/catch and sends failures to ZALBENEX_Application.HandleError.
 */
using Bricscad.ApplicationServices;
using System;
using System.IO;
using Teigha.Runtime;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using System.Windows.Forms;
using System.Collections.Generic;
using Teigha.Geometry;
using System.Drawing;
using Bricscad.Windows;
using ZALBENEX.Palettes;
using System.Linq;
using Teigha.Colors;
using ZALBENEX.Factories;
using System.Runtime.InteropServices;
using ZALBENEX.Irrigation;
using ZALBENEX.Hydraulic;
using ZALBENEX.AutoCAD_Extensions;

namespace ZALBENEX
{
   public static class ZALBENEX_Palettes
   {
      #region Palette Sets
      /// <summary>
      /// Each set stays null until its Show method first runs; later calls reuse the same instance.
      /// </summary>
      public static PaletteSet ToolPaletteSet = null;
      public static PaletteSet PropertyPaletteSet = null;
      public static PaletteSet MainlineAnalysisPaletteSet = null;
      #endregion Palette Sets

      /// <summary>
      /// Controls are created before their palette set and handed to it as tabs. _propertyGrid is
      /// also written by PropertyEvents, and _MainlineAnalyzeControl is refreshed by the demand and
      /// POC commands.
      /// </summary>
      public static ZALBENEX.Palettes.SprinklerControl _sprinklerControl = null;
      public static ZALBENEX.Palettes.IrrigationPropertyGrid _propertyGrid = null;
      public static ZALBENEX.Palettes.ValveControl _valveControl = null;
      public static ZALBENEX.Palettes.PipeControl _pipeControl = null;
      public static ZALBENEX.Palettes.DripControl _DripControl = null;
      public static ZALBENEX.Palettes.MainlineAnalyzeControl _MainlineAnalyzeControl = null;
      public static ZALBENEX.Palettes.MiscControl _MiscControl = null;

      /// <summary>
      /// Passed to the PaletteSet constructors below as each set's identifier.
      /// </summary>
      public const string EPANETPalleteGuid = "{F30C2117-3F04-4B12-B9F4-71D8ED54574D}";
      public const string ValvePalleteGuid = "{0934E622-979A-4E69-BFDF-1318ED98BD2A}";
      public const string PipePalleteGuid = "{8EBA47B5-FA16-4AED-AF1B-DD8A7C624094}";
      public const string ToolsPalleteGuid = "{E3AECC62-8EF7-4503-BE09-6490DDEFF232}";
      public const string PropsPalleteGuid = "{0A4B746C-C339-45D9-9814-ABB3DD25B329}";

      /// <summary>
      /// Can be called repeatedly: missing controls and the set are created, existing ones are
      /// reused, and then the set is shown and all three lists are refreshed.
      /// </summary>
      public static void ShowIRToolPalette( )
      {
         // Attempt to reinitialize the palettes if they're null (such can happen after an undo).

         Active.WriteMessage("\nCreating irrigation tool palette...");

         // Each control is checked on its own, so a lost control is rebuilt while the others are
         // kept.
         if (_sprinklerControl == null)
            _sprinklerControl = new ZALBENEX.Palettes.SprinklerControl();
         if (_pipeControl == null)
            _pipeControl = new ZALBENEX.Palettes.PipeControl();
         if (_valveControl == null)
            _valveControl = new ZALBENEX.Palettes.ValveControl();
         if (_DripControl == null)
            _DripControl = new ZALBENEX.Palettes.DripControl();
         if (_MiscControl == null)
            _MiscControl = new ZALBENEX.Palettes.MiscControl();

         // Tabs are added only when the set itself is created; a set that already exists keeps its
         // tabs and is only renamed, given its icon and shown.
         if ((ToolPaletteSet == null))
         {
            // MinimumSize keeps the user from shrinking the set below 434 by 300.
            ToolPaletteSet = new PaletteSet("IR_PaletteSet", new Guid(ToolsPalleteGuid))
            {
               Style = PaletteSetStyles.ShowPropertiesMenu
               | PaletteSetStyles.ShowAutoHideButton
               | PaletteSetStyles.ShowCloseButton,
               MinimumSize = new System.Drawing.Size(434, 300)

            };
                    
            // Add any controls to that palette set that you wish
            AddControlToPalette("Sprinklers", _sprinklerControl, ToolPaletteSet);
            AddControlToPalette("Pipes", _pipeControl, ToolPaletteSet);
            AddControlToPalette("Valves", _valveControl, ToolPaletteSet);
            AddControlToPalette("Drip", _DripControl, ToolPaletteSet);
            AddControlToPalette("Miscellaneous", _MiscControl, ToolPaletteSet);
         }

         // Re-enable palette.
         ToolPaletteSet.Name = "Raindrop Irrigation Tools";
         ToolPaletteSet.Icon = Properties.Resources.raindrop;

         // Visibility is set before the three lists are refreshed, whose updates call back into
         // this method whenever ToolPaletteSet is null; since the set exists by now, that
         // recursion cannot happen here.
         ToolPaletteSet.Visible = true;
         // Called with null arguments, which the sync ignores, so the sprinkler, valve and pipe
         // lists fill immediately instead of waiting for a document switch.
         IrrigationToolSync(null, null);

         // Create an event handler for document activation (to sync the tool palette).
         Bricscad.ApplicationServices.Application.DocumentManager.DocumentBecameCurrent
             += new DocumentCollectionEventHandler(IrrigationToolSync);
      }

      /// <summary>
      /// pops out the Irrigation Property Grid.
      /// </summary>
      [CommandMethod("IR_PROPPALETTE")]
      public static void ShowIRPropPalette()
      {
         // Attempt to reinitialize the palettes if they're null (such can happen after an undo).
         if (_propertyGrid == null)
            _propertyGrid = new IrrigationPropertyGrid();

         // The single "Properties" tab is added only when this set is first built.
         if ((PropertyPaletteSet == null))
         {
            PropertyPaletteSet = new PaletteSet("IR_PropertyPalette", new Guid(PropsPalleteGuid))
            {
               Style = PaletteSetStyles.ShowPropertiesMenu
               | PaletteSetStyles.ShowAutoHideButton
               | PaletteSetStyles.ShowCloseButton,
               MinimumSize = new System.Drawing.Size(400, 300)
            };

            // Add any controls to that palette set that you wish
            AddControlToPalette("Properties", _propertyGrid, PropertyPaletteSet);
         }

         // Name and icon are applied on every call, whether or not the set was just created.
         PropertyPaletteSet.Name = "Irrigation Properties";
         PropertyPaletteSet.Icon = Properties.Resources.information1;

         // Re-enable palette.
         PropertyPaletteSet.Visible = true;

         // Hooks the selection sorter onto the current document now; the DocumentActivated
         // subscription below repeats this for each document activated later. _propertyGrid
         // already exists at this point, which the sorter relies on.
         IrrigationPropSync(null, null);
         // Create an event handler for document activation (to sync property palette).
         Bricscad.ApplicationServices.Application.DocumentManager.DocumentActivated
             += new DocumentCollectionEventHandler(IrrigationPropSync);
      }

      /// <summary>
      /// Pops out the EPANET Control Palette set.
      /// </summary>
      [CommandMethod("IR_MainlineAnalysis")]
      public static void ShowEPANETPallete()
      {
         // The control is created before the set because MainlineAnalysisSync and the demand and
         // POC commands call into it whenever the set is non-null.
         if (_MainlineAnalyzeControl == null)
            _MainlineAnalyzeControl = new ZALBENEX.Palettes.MainlineAnalyzeControl();

         if (MainlineAnalysisPaletteSet == null)
         {
            MainlineAnalysisPaletteSet = new PaletteSet("IR_EPANETPallete", new Guid(EPANETPalleteGuid))
            {
               Style = PaletteSetStyles.ShowPropertiesMenu
               | PaletteSetStyles.ShowAutoHideButton
               | PaletteSetStyles.ShowCloseButton,
               MinimumSize = new Size(400, 240),
               Name = "Mainline Hydraulic Analysis"
            };
         }

         // Runs on every invocation, outside the creation block. The first time it adds the
         // "EPANET" tab; afterwards it finds that name and activates the existing tab. Unlike the
         // other two palettes, no sync runs here, so the network is refreshed by
         // MainlineAnalysisSync only when a document is activated later.
         AddControlToPalette("EPANET", _MainlineAnalyzeControl, MainlineAnalysisPaletteSet);
         // Re-enable palette.
         MainlineAnalysisPaletteSet.Visible = true;

         // Create an event handler for document activation (to sync analysis palette).
         Bricscad.ApplicationServices.Application.DocumentManager.DocumentActivated+= new DocumentCollectionEventHandler(MainlineAnalysisSync);
      }

      #region Event Handlers
      /// <summary>
      /// Looks for a tab whose name equals controlName, ignoring case. Every match is activated, so
      /// with duplicates the last one stays active, and the control is added as a new tab only when
      /// nothing matches. Example: passing "pipes" to a set holding "Pipes" at index 1 activates
      /// tab 1 and adds nothing.
      /// </summary>
      private static void AddControlToPalette(string controlName, System.Windows.Forms.UserControl control, PaletteSet paletteSet)
      {
         bool exists = false;
         for (int paletteIndex = 0; paletteIndex < paletteSet.Count; paletteIndex++)
         {
            if (paletteSet[paletteIndex].Name.Equals(controlName, StringComparison.OrdinalIgnoreCase))
            {
               exists = true;
               paletteSet.Activate(paletteIndex);
            }
         }

         if (!exists)
            paletteSet.Add(controlName, control);
      }

      /// <summary>
      /// Trace on first use: with ToolPaletteSet null, ShowIRToolPalette builds the set and runs
      /// IrrigationToolSync. That calls this method again with the set present, so the sprinkler
      /// list is refreshed there and once more on return here.
      /// </summary>
      public static void UpdateSprinklerList()
      {
         //This method gets run upon document change, and at plugin startup.  After this (into-document), sprinklerControl and the plaettes are no longer null.

         //Shows the IRTool Palette only if it doesn't already exist (if it doesn't, it creates it, so no worries)
         if (ToolPaletteSet == null)
            ShowIRToolPalette();

         _sprinklerControl.SetSprinklerList(SprinklerFactory.DWGSprinklers());
         _sprinklerControl.RefreshControls();

      }

      /// <summary>
      /// Uses the same lazy-creation guard as UpdateSprinklerList, so it can run before any palette
      /// exists.
      /// </summary>
      public static void UpdateValveList()
      {
         if (ToolPaletteSet == null)
            ShowIRToolPalette();

         // DWGValves returns a keyed collection; only its values are kept, copied into a new list
         // in the collection's enumeration order.
         _valveControl.Valves = ValveFactory.DWGValves().Values.ToList();
         _valveControl.RefreshValveGrid();
      }
      /// <summary>
      /// Refreshes the Pipe control list.
      /// </summary>
      public static void UpdatePipeControl()
      {
         if (ToolPaletteSet == null)
            ShowIRToolPalette();

         _pipeControl.ProjectPipes = PipeFactory.ProjectPipes();
         _pipeControl.RefreshPipeTypes();
         _pipeControl.InitColorCombo();
      }


      /// <summary>
      /// Ignores its arguments, so it serves both as the DocumentBecameCurrent handler and as a
      /// direct call with nulls. It refreshes sprinklers, valves and pipes in that order, and each
      /// refresh can create the tool palette if it is missing.
      /// </summary>
      private static void IrrigationToolSync(System.Object sender,
          DocumentCollectionEventArgs e)
      {
         UpdateSprinklerList();
         UpdateValveList();
         UpdatePipeControl();
      }

      /// <summary>
      /// Event handler to refresh the EPANET control pallette on document change.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private static void MainlineAnalysisSync(System.Object sender,
          DocumentCollectionEventArgs e)
      {
         // ShowEPANETPallete creates the control as well as the set, so _MainlineAnalyzeControl is
         // non-null by the time RefreshNetwork runs.
         if (MainlineAnalysisPaletteSet == null)
            ShowEPANETPallete();

         _MainlineAnalyzeControl.RefreshNetwork();
      }

      /// <summary>
      /// Event handler to push SelectImplied sel-set to Property Grid.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private static void IrrigationPropSync(System.Object sender, DocumentCollectionEventArgs e)
      {
         // With no document open there is nothing to hook, so the sorter stays unattached until a
         // later activation supplies one.
         if (Active.Document == null)
            return;
         // Only the currently active document receives the handler here.
         Active.Document.ImpliedSelectionChanged += new EventHandler(PropertyEvents.IrrigationPropertySorter);
      }
      #endregion Event Handlers
   }
    #region Commands
    public partial class Commands
    {
        #region PlaceSprinklers

      [CommandMethod("IR_InsValve")]
      public void InsertValve()
      {
         // The cast selects the ValveDefinition overload; a bare null could also match the string
         // overload used by the next two commands.
         try { ValveFactory.UserInsertValve((ValveDefinition)null); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }
      [CommandMethod("IR_InsertDripValve")]
      public void InsertDripRemoteValve()
      {
         // Same routine, given a name string instead of a definition; IR_InsertDripCap below
         // differs only in that string.
         try { ValveFactory.UserInsertValve("IR-DRCV"); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      [CommandMethod("IR_InsertDripCap")]
      public void InsertDripFlushCap()
      {
         try { ValveFactory.UserInsertValve("IR-FLUSHCAP"); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }
      [CommandMethod("IR_InsPOC")]
      public void InsertPOC()
      {
         try { IrrigationModel.InsertPOC(); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      [CommandMethod("IR_InsSprinkler")]
      public void InsertSprinkler()
      {
         try { SprinklerFactory.UserPlaceSprinkler(null); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }
      [CommandMethod("IR_MeanderLayout")]
      public void Meander()
      {
         try { SprinklerFactory.MeanderLayout(null); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      [CommandMethod("IR_SwapSprinkler")]
      public void SwapSprinkler()
      {
         try { SprinklerFactory.SwapSprinklers(); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }
      [CommandMethod("IR_SwapFullPart")]
      public void SwapFullPart()
      {
         try { SprinklerFactory.SwapFullParts(); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      [CommandMethod("IR_PolylineLayout")]
      public void PolylineLayout()
      {
         try { SprinklerFactory.LayoutSprinklersOnPolyline(null); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      [CommandMethod("IR_LateralMultiple")]
      public void MultiLat()
      {
         // IR_LatStrips calls the same routine with true; the flag is the only difference between
         // the two commands.
         try { PipeFactory.LatMultiple(false); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }
      [CommandMethod("IR_PaintLats")]
      public void PaintLateralPipe()
      {
         try { PipeFactory.PaintLaterals(); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      [CommandMethod("IR_LatStrips")]
      public void LateralStripSeries()
      {
         try { PipeFactory.LatMultiple(true); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }
      [CommandMethod("IR_DrawLateral")]
      public void PickLateralPipe()
      {
         try { PipeFactory.PickLateralPipe(); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }
      [CommandMethod("IR_DrawPolyPipe")]
      public void PickPolyDripPipe()
      {
         try { DripFactory.DrawPolyDripDrip(null); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }
      [CommandMethod("IR_DrawTreeDrip")]
      public void DrawTreeDrip()
      {
         try { Active.AlertUser("Not Implemented", "Not implemented, get on it Alex!"); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }
      [CommandMethod("IR_DrawShrubDrip")]
      public void DrawShrubDrip()
      {
         try { Active.AlertUser("Not Implemented", "Not implemented, get on it Alex!"); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      [CommandMethod("IR_InsertFlushCap")]
      public void InsertFlushCap()
      {
         try { Active.AlertUser("Not Implemented", "Not implemented, get on it Alex!"); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      [CommandMethod("IR_AssignDripFlows")]
      public void AssignDripFlowsToBlocks()
      {
         try { DripFactory.AssignDripFlows(); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }
      [CommandMethod("IR_AssignDripFlowsToValves")]
      public void AssignDripFlowsToValve()
      {
         try { DripFactory.TotalDripFlowsToValves(); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      [CommandMethod("IR_LabelPipe")]
      public void LabelPipe()
      {
         try
         { using (var t = Active.Document.TransactionManager.StartLockedTransaction()) { PipeFactory.PickPipeLabel(t); t.Commit(); } }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      [CommandMethod("IR_SetPipeSize")]
      public void SetPipeSize()
      {
         try { PipeFactory.SetPipeSize(); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      [CommandMethod("IR_AddDemands")]
      public void AddEPANETDemands()
      {
         try { IrrigationModel.AddDWGDemands(); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }
      [CommandMethod("IR_AddMultipleDemands")]
      public void AddMultipleEPANETDemands()
      {
         try { IrrigationModel.AddMultipleDWGDemands(); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      [CommandMethod("IR_ClearDemands")]
      public void ClearEPANETDemands()
      {
         try
         {
            IrrigationModel.ClearDWGDemands();
            // A non-null palette set means ShowEPANETPallete has already created
            // _MainlineAnalyzeControl, so this guard also keeps Refresh from reaching a null
            // control. The same check follows each POC command below.
            if (ZALBENEX_Palettes.MainlineAnalysisPaletteSet != null)
               ZALBENEX_Palettes._MainlineAnalyzeControl.Refresh();
         }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      [CommandMethod("IR_PresserPOC")]
      public void PressurePOC()
      {
         try
         {
            IrrigationModel.SetDWGPOCPressure();
            if (ZALBENEX_Palettes.MainlineAnalysisPaletteSet != null)
               ZALBENEX_Palettes._MainlineAnalyzeControl.Refresh();
         }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      [CommandMethod("IR_SetActivePOC")]
      public void SetActivePOC()
      {
         try
         {
            IrrigationModel.SetActivePOCs();
            if (ZALBENEX_Palettes.MainlineAnalysisPaletteSet != null)
               ZALBENEX_Palettes._MainlineAnalyzeControl.Refresh();
         }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }
      [CommandMethod("IR_ClearActivePOCs")]
      public void ClearActivePOC()
      {
         try
         {
            IrrigationModel.ClearActivePOCs();
            if (ZALBENEX_Palettes.MainlineAnalysisPaletteSet != null)
               ZALBENEX_Palettes._MainlineAnalyzeControl.Refresh();
         }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      #endregion PlaceSprinklers

      #region Valve Proliferation

      [CommandMethod("SSN")]
      public void SelectSizedNetWorkCommand()
      {
         // Unlike its neighbours, this command has no try/catch, so an exception here is not
         // passed to HandleError; IR_WeightedArea below is the same.
         ValveFactory.SelectSizedNetWork();
      }

      [CommandMethod("IR_AreaLayer2Valves")]
      public void AreasToValvesCommand()
      {
         try { ValveFactory.AreasToValves(); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }
      [CommandMethod("IR_Areas2SingleValve")]
      public void AreasToSingleValveCommand()
      {
         try { ValveFactory.PolylinesToValve(); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      [CommandMethod("IR_WeightedArea")]
      public static void WeightedArea()
      {
         ValveFactory.WeightedAreasToValves();
      }
      [CommandMethod("IR_DrawMainline")]
      public void PickMainline()
      {
         try { PipeFactory.PickMainline(null); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      [CommandMethod("IR_DrawSleeve")]
      public void PickSleevePipe()
      {
         try { PipeFactory.PickSleevePipe(); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      [CommandMethod("Hop")]
      public void UserHop()
      {
         try { PipeFactory.UserPickPipeHop(); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }
      #endregion Valve Proliferation

      #region Sizing

      [CommandMethod("IR_SizeValves")]
      public void SizeValves()
      {
         // When isGenuine is false, no sizing runs and the activation form opens instead.
         if (ZALBENEX_Application.isGenuine)
            try { IrrigationModel.SizeValves(false); }
            catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
         else
            Activation.ZALBENEX_Activation.ShowActivationForm();
      }
      [CommandMethod("IR_AggressiveSizeValves")]
      public void AggressiveSizeValves()
      {
         try { IrrigationModel.SizeValves(true); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      [CommandMethod("IR_EvaluateValves")]
      public void EvaluateValves()
      {
         try { IrrigationModel.EvaluateValves(); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }
      [CommandMethod("IR_ClearSizingData")]
      public void ClearValves()
      {
         try { IrrigationModel.ClearSizingData(); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      #endregion Sizing

      #region Mainline Analysis

        [CommandMethod("IR_SetRequiredDepth")]
        public void SetRequiredDepth()
        {
            try { IrrigationModel.SetAppliedDepths(); }
            catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
        }

       #endregion Mainline Analysis

      #region Reporting
      [CommandMethod("IR_ExportPrecipTable")]
      public void ExportPrecipTable()
      {
         try { IrrigationModel.WritePrecipTable(); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      [CommandMethod("IR_SumSprinklers")]
      public void SumSPrinksCommand()
      {
         try
         {
            List<Sprinkler> sSprinks = SprinklerFactory.UserSelectSprinklers("\nSelect sprinklers to add up:");
            // Sum over an empty selection is 0, printing "0 sprinklers, total flow: 0.0". F1 keeps
            // one decimal, so flows of 1.24 and 2.0 print as 3.2, followed by the unit from
            // FlowUnit.
            double flow = sSprinks.Sum(s => s.Flow);
            Active.WriteMessage(string.Format("\n{0} sprinklers, total flow: {1} {2}", sSprinks.Count, flow.ToString("F1"), IrrigationModel.FlowUnit()));
         }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }
      #endregion Reporting

      [CommandMethod("IR_LayoutOnPolyline")]
      public void LayoutOnPolyLine()
      {
         // Without activation, the user sees an alert with the activationNeeded text and then the
         // activation form; the layout itself is skipped.
         if(ZALBENEX_Application.isGenuine)
          try { SprinklerFactory.LayoutSprinklersOnPolyline(null); }
          catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
         else
         {
            Active.AlertUser("Activation Error", Activation.ZALBENEX_Activation.activationNeeded);
            Activation.ZALBENEX_Activation.ShowActivationForm();
         }
      }
      [CommandMethod("IR_SetRadius")]
      public static void SetRadius()
      {
          try { SprinklerFactory.SetDesignArcRadius(); }
          catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }
    }

    public partial class Commands
    {
        #region Extensiblity - Commands - Presentation


        /// <summary>
        /// Shows the 'Tools' Palette Set (command menu).
        /// </summary>
       [CommandMethod("IRRIGATIONTOOLS")]
       public static void ShowTools()
       {
          try { ZALBENEX_Palettes.ShowIRToolPalette();  }
          catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
       }
       [CommandMethod("IR_Settings")]
       public static void ShowSettings()
       {
          try
          {
             var sForm = new SettingsForm();
             // Shown modally with no owner window and without persisting its size and position, so
             // the command returns only after the form closes.
             Bricscad.ApplicationServices.Application.ShowModalDialog(null, sForm, false);
          }
          catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
       }

       [CommandMethod("IR_ShowDesignator")]
       public void ShowDesignator()
       {
          try {ValveFactory.UserShowDesignators();}
          catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
       }

       [CommandMethod("IR_ColorPipesBySize")]
       public void ColorPipesBySize()
       {
          try
          {
             // Each returned pipe is recoloured in turn; an exception on one skips the remaining
             // pipes and goes to HandleError.
             foreach (var p in PipeFactory.GetImpliedPipes())
               p.ColorBySize();
          }
          catch (System.Exception ex){ZALBENEX_Application.HandleError(ex);}
       }

       [CommandMethod("IR_ColorLinksByVelocity")]
       public void ColorLinksByVelocity()
       {
          try
          {
             foreach (var link in PipeFactory.GetImpliedLinks())
                link.ColorByVelocity();
          }
          catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
       }

      [CommandMethod("IR_Quantify")]
      public void Quantify()
      {
         try { IrrigationModel.Quantify(); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      [CommandMethod("IR_Legend")]
      public void Legend()
      {
         try {
            // GenerateLegend runs inside a locked transaction that is committed only if it returns
            // without throwing.
            using (var t = Active.Document.TransactionManager.StartLockedTransaction())
            {
               IrrigationModel.GenerateLegend();
               t.Commit();
            }
         }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      [CommandMethod("IR_RotateLabels")]
      public void RotateLabels()
      {
         try { IrrigationModel.RotateLabels(); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }
      #endregion Extensiblity - Commands - Presentation

      [CommandMethod("IR_InsertController")]
      public void InsertController()
      {
         try { ControllerFactory.UserInsertController(); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      [CommandMethod("IR_NumberValves")]
      public void NumberValves()
      {
         try { ControllerFactory.NumberValves(); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      [CommandMethod("IR_HardRefresh")]
      public void HardRefresh()
      {
         try {SprinklerFactory.HardRefreshSprinklers();}
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      [CommandMethod("IR_FixDrawOrder")]
      public void FixDrawOrder()
      {
         try { Utililty.FixDrawOrder();}
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      [CommandMethod("IR_InsertNote")]
      public void InsertNote()
      {
         try { Active.AlertUser("Nope!", "Command not implemented yet, sorry! (Get on it Alex)"); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }
      #region OnDemand

      /// <summary>
      /// Shows the About Box
      /// </summary>
      [CommandMethod("IR_About")]
      public void ShowAbout()
      {
         try
         {
            AboutBox a = new AboutBox();
            // Show is non-modal, so the command ends while the About box stays open.
            a.Show();
         }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      [CommandMethod("IRDB_TestError")]
      public void Barf()
      {
         try { Utililty.TestError(); }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }

      [CommandMethod("IR_CheckUpdates")]
      public void CheckUpdates()
      {
         try
         {
            var updateFile = new FileInfo(Path.Combine(new DirectoryInfo(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)).FullName, "wyUpdate.exe"));
         }
         catch (System.Exception ex) { ZALBENEX_Application.HandleError(ex); }
      }
      #endregion OnDemand
    }
    #endregion Commands
}
