using System;
using Autodesk.AutoCAD.DatabaseServices;


namespace ZALBENEX.Hydraulic
{
   /// <summary>
   /// The HydraulicPump class is a container class used to track and modify Pumps definitions and make editing 
   /// the definitions more user friendly. As it stands this class does not include the Pump curve definition.
   /// </summary>
   public class HydraulicPump
	{
      #region Properties & Methods


		#region Properties
      /// <summary>
      /// User designated Pump identifier</summary>
		public String ID
      { get; set; }
      /// <summary>
      /// Node on upstream side of Pump</summary>
		public String StartNode
      { get; set; }
      /// <summary>
      /// Node on downstream side of Pump</summary>
		public String EndNode
      { get; set; }
      public ObjectId ObjID;
      /// <summary>
      /// Property ID and corresponding value.</summary>
		public System.Collections.Generic.Dictionary<string, string> Properties;
		#endregion
      
		#region Methods
      /// <summary>
      /// Provides data in a format suitable for EPANET Input file.</summary>
      /// <param name="DL">Delimiter can be either a comma or a space.</param>
      /// <returns>String</returns>
		public string EPANetInputLine(string DL)
      {
         // ID, start node and end node come first, followed by each property as a key and value
         // pair.
         string LINE = this.ID + DL + this.StartNode + DL + this.EndNode;
         // Properties must be set before this call; a null dictionary throws here.
         foreach (var prop in Properties)
         {
            LINE = LINE + DL + prop.Key + DL + prop.Value;
         }
         // A trailing semicolon begins a comment in an EPANET input line, so nothing after it is
         // read.
         LINE += ";"; //Closing Character
         return LINE;
      }
      #endregion
      #endregion

      #region Constructors & Initialization

      public HydraulicPump()
      {

      }
      #endregion
   }
}
