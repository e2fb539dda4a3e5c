/*
 * Adds a "Size Valve" item to the right-click menu of every block reference once Attach runs. Each
 * call to Attach creates and registers another extension.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;

namespace ZALBENEX
{
    public class RightClickMenu
    {
        /// <summary>
        /// The static field keeps the registered extension referenced after Attach returns.
        /// </summary>
        private static ContextMenuExtension sprinkCME;
        private static ContextMenuExtension valveCME;
        private static ContextMenuExtension pipeCME;

        public static void Attach()
        {
            sprinkCME = new ContextMenuExtension();

            MenuItem itemSizeValve = new MenuItem("Size Valve");
            itemSizeValve.Click += SizeValve;
            sprinkCME.MenuItems.Add(itemSizeValve);

            Autodesk.AutoCAD.ApplicationServices.Application.AddObjectContextMenuExtension(
                RXObject.GetClass(typeof(BlockReference)), sprinkCME);
        }
        private static void SizeValve(Object o, EventArgs e)
        {
            // The click only shows an alert; no sizing runs.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Size Valve Command?");
        }
    }
}
