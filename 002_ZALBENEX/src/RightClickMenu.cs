/*
 * Adds a "Size Valve" entry to the right-click menu of every block reference once Attach is
 * called; clicking it only shows an alert. The extension stays referenced through a static field
 * after registration.
 */
using System;
using Bricscad.ApplicationServices;
using Teigha.Runtime;
using Bricscad.Windows;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;

namespace ZALBENEX
{
   public class RightClickMenu
   {
      private static ContextMenuExtension sprinkCME;
      private static ContextMenuExtension valveCME;
      private static ContextMenuExtension pipeCME;

      public static void Attach()
      {
         sprinkCME = new ContextMenuExtension();
         MenuItem myItem = new MenuItem("Size Valve");
         myItem.Click += SizeValve;
         sprinkCME.MenuItems.Add(myItem);

         Bricscad.ApplicationServices.Application.AddObjectContextMenuExtension(RXObject.GetClass(typeof(BlockReference)), sprinkCME);
      }

      static void SizeValve(object o, System.EventArgs e)
      {
         Bricscad.ApplicationServices.Application.ShowAlertDialog("Size Valve Command?");
      }
   }
   
}
