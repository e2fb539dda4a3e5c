/*
 * Models a reservoir as a node built from a block reference. Head comes from RESERVOIR XData,
 * active state from whether ACTIVE_POC XData is present, and position from the block. SetActive
 * adds or deletes the ACTIVE_POC marker and keeps IsActive in step. EPANetInputLine formats the
 * reservoir's EPANET input line.
 */
using Autodesk.AutoCAD.DatabaseServices;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.AutoCAD_Extensions;


namespace ZALBENEX.Hydraulic
{
   public class HydraulicReservoir : HydraulicNode
   {
      #region Properties
      public bool IsActive { get; set; }
      public string Id { get; set; }
      public string EntityHandle { get; set; }
      public double Head { get; set; }
      public string PatternID { get; set; }
      /// <summary>
      /// Set only in the constructor. This is a separate property from the inherited ObjId, which
      /// the base parameterless constructor leaves at its default.
      /// </summary>
      public ObjectId ObjID { get; }
      #endregion

      #region  Constructors & Initialization

      /// <summary>
      /// Creates the HydraulicReservoir from the objectId provided.
      /// </summary>
      /// <param name="id">The reservoir's block reference.</param>
      public HydraulicReservoir(ObjectId id)
      {
         this.ObjID = id;
         this.Head = XData.ReadFloat(ObjID, ZALBENEX_AppName.RESERVOIR);
         // Only the presence of the app name counts. The stored value is not read.
         this.IsActive = XData.HasAppName(ObjID, ZALBENEX_AppName.ACTIVE_POC);
         this.EntityHandle = Utililty.GetHandle(ObjID).ToString();
         using (LockedTransaction trx = Active.Document.TransactionManager.StartLockedTransaction())
         {
            BlockReference br = Blocks.GetBlockRef(id, trx);
            if (br != null)
            {
               this.Position = br.Position;
            }
            trx.Commit();
         }
      }

      #endregion

      public string EPANetInputLine(string DL)
      {
         // Joins Id, head with two decimals, and PatternID.
         return this.Id + DL + this.Head.ToString("F2") + DL + this.PatternID;
      }

      public void SetActive(bool active)
      {
         if (active)
         {
            // Writes the value 1, but readers check only that the app name exists.
            TypedValueList values = new TypedValueList(new TypedValue[]{
               new TypedValue((int)DxfCode.ExtendedDataRegAppName, ZALBENEX_AppName.ACTIVE_POC),
               new TypedValue((int)DxfCode.ExtendedDataInteger32, 1)
            });
            XData.WriteXData(ObjID, values);
         }
         else
         {
            XData.DeleteXData(ObjID, ZALBENEX_AppName.ACTIVE_POC); // This will remove xData with that appName.
         }
         this.IsActive = active;
      }
   }
}
