/*
 * Fills the property palette's grid from the current pickfirst selection, with the (sender,
 * EventArgs) shape of an event handler. For each selected id it reads XData inside its own
 * LockedTransaction to sort the object into a hydraulic link, a plain pipe or a sprinkler. It
 * wraps each one in the matching Property_Wrappers type and gives the collected wrappers to the
 * grid together. Ids that match none of these are left out.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

using ZALBENEX.Hydraulic;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.AutoCAD_Extensions;

using Ed = Autodesk.AutoCAD.EditorInput;
using Ap = Autodesk.AutoCAD.ApplicationServices;
using Gs = Autodesk.AutoCAD.GraphicsSystem;
using Ga = Autodesk.AutoCAD.GraphicsSystem;
using Rt = Autodesk.AutoCAD.Runtime;
using Wf = System.Windows.Forms;
using Db = Autodesk.AutoCAD.DatabaseServices;
using Awf = Autodesk.AutoCAD.Windows;

namespace ZALBENEX
{
    public static class PropertyEvents
    {
        public static void IrrigationPropertySorter(object sender, EventArgs e)
        {

            // Clearing first means an early exit leaves the grid empty rather than showing the
            // previous selection. Early exits include no document, no implied selection, more than
            // 20 ids, and any exception.
            ZALBENEX_Palettes._propertyGrid.PropGrid().SelectedObject = null;

            if (Active.Document == null)
            {
                return;
            }

            List<Object> props = new List<object>();

            try
            {
                Ed.PromptSelectionResult selection = Active.Editor.SelectImplied();

                if (selection.Status == Ed.PromptStatus.OK)
                {
                    // For example, 21 selected ids end here with an empty grid. Each id would
                    // otherwise cost a transaction and several XData reads.
                    if (selection.Value.GetObjectIds().Length > 20)
                    {
                        return;
                    }

                    foreach (ObjectId id in selection.Value.GetObjectIds())
                    {
                        using (LockedTransaction t = Active.Document.TransactionManager.StartLockedTransaction())
                        {
                            // Pipe?

                            if (XData.ReadInt(id, ZALBENEX_AppName.PIPE) > 0)
                            {
                                // Hydraulic Network?
                                if (XData.ReadXData(id, ZALBENEX_AppName.HYDRO_PROPS).Count == 10)
                                {
                                    // An id is a pipe when its PIPE integer XData is positive. It
                                    // becomes a hydraulic link only when HYDRO_PROPS has exactly
                                    // 10 entries; 9 or 11 fall back to the plain pipe wrapper.
                                    Property_Wrappers.PropertyLink pipeProp = new Property_Wrappers.PropertyLink(new HydraulicLink(id));
                                    props.Add(pipeProp);
                                }
                                else
                                {
                                    Property_Wrappers.PropertyPipe pipeProp = new Property_Wrappers.PropertyPipe(new Irrigation.Pipe(id, t));
                                    props.Add(pipeProp);
                                }
                                continue;
                            }
                            // Sprinkler?
                            else if (XData.ReadString(id, ZALBENEX_AppName.SPRINKLER, t).Length > 3)
                            {
                                // An id is a sprinkler when its SPRINKLER string XData is longer
                                // than 3 characters. The adjusted radius is fetched and written
                                // back before wrapping, so selecting a sprinkler changes drawing
                                // data once t.Commit runs.
                                Irrigation.Sprinkler s = new Irrigation.Sprinkler(id);
                                s.FetchAdjustedRadius();
                                s.WriteXData();
                                Property_Wrappers.PropertySprinkler sprinkProp = new Property_Wrappers.PropertySprinkler(s);
                                props.Add(sprinkProp);
                            }
                            t.Commit();
                        }
                    }

                    // The grid is given every wrapper at once. It gets an empty array when no
                    // selected id matched.
                    ZALBENEX_Palettes._propertyGrid.PropGrid().SelectedObjects = props.ToArray();
                }
            }
            catch (System.Exception)
            { }
        }
    }
}
