/*
 * Fills the irrigation property grid from the drawing's implied selection each time that selection
 * changes. IrrigationPropertySorter clears the grid first. For a selection of at most 20 objects,
 * it opens one locked transaction per object and reads the object's extended data. Pipes are
 * wrapped as hydraulic links or plain pipes, and sprinklers as sprinkler wrappers. All wrappers
 * are pushed to the grid in a single assignment at the end.
 */
using System.Collections.Generic;
using System;
using ZALBENEX.AutoCAD_Extensions;

namespace ZALBENEX
{
   public static class IrrigationProject
   {
      /// <summary>
      /// Process-wide mutable flag, false until something assigns it; nothing in this file reads or
      /// sets it.
      /// </summary>
      public static bool IsMetric = false;
      // Just need something to shim the legacy code.
   }
   public static class PropertyEvents
    {
        public static void IrrigationPropertySorter(System.Object sender, System.EventArgs e)
        {
            // Clearing first means every early exit below leaves the grid empty instead of showing
            // the previous selection: no document, more than 20 objects, a failed prompt or an
            // exception.
            ZALBENEX_Palettes._propertyGrid.PropGrid().SelectedObject = null;

            if (Active.Document == null)
                return;

            // Construct a list of property-wrapped objects.
            List<object> wrappedObjects = new List<object>();

            // Read the selection set.
            try
            {
                var selectionResult = Active.Editor.SelectImplied();
                if (selectionResult.Status == Bricscad.EditorInput.PromptStatus.OK)
                {
                    // Example: 21 selected objects return here with the grid already cleared,
                    // while exactly 20 are still wrapped.
                    if (selectionResult.Value.GetObjectIds().Length > 20)
                        return;   // Don't bother wrapping huge object selections.

                    foreach (var objectId in selectionResult.Value.GetObjectIds())
                    {
                        // Check for an irrigation item.
                        using (var t = Active.Document.TransactionManager.StartLockedTransaction())
                        {
                           // The pipe test runs first, so an object carrying both pipe and
                           // sprinkler data is shown as a pipe.
                           if (AutodeskUtility.XData.ReadInt(objectId, AutodeskUtility.ZALBENEX_AppName.PIPE) > 0)
                           {
                              // Check for valid hydro network.
                              if (AutodeskUtility.XData.ReadXData(objectId, AutodeskUtility.ZALBENEX_AppName.HYDRO_PROPS).Count == 10)
                              {
                                 var pLink = new Property_Wrappers.PropertyLink(new Hydraulic.HydraulicLink(objectId));
                                 wrappedObjects.Add(pLink);
                              }
                              else
                              {
                                 var p = new Property_Wrappers.PropertyPipe(new Irrigation.Pipe(objectId, t));
                                 wrappedObjects.Add(p);
                              }
                              // continue skips t.Commit below, so this branch's transaction is
                              // disposed without being committed.
                              continue;
                           }
                           else if (AutodeskUtility.XData.ReadString(objectId, AutodeskUtility.ZALBENEX_AppName.SPRINKLER, t).Length > 3)
                           {
                              var s = new Irrigation.Sprinkler(objectId);
                              // The adjusted radius is fetched and written back to the sprinkler's
                              // data before wrapping; the Commit below is what keeps that write.
                              s.FetchAdjustedRadius(); s.WriteXData();
                              var pS = new Property_Wrappers.PropertySprinkler(s);
                              wrappedObjects.Add(pS);
                           }
                           t.Commit();
                        }                        
                    }

                    // Assigned only after the loop finishes, so an exception part way through
                    // leaves the grid empty, and the empty catch hides it.
                    ZALBENEX_Palettes._propertyGrid.PropGrid().SelectedObjects = wrappedObjects.ToArray();
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
