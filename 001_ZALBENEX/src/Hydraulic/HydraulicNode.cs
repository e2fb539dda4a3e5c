/*
 * Holds the hydraulic values of one network node and ties them to a block reference in the
 * drawing. A node comes from a nine-entry buffer (handle at index 1, values at 2 to 8), from an
 * ObjectId whose EPANET_NODE XData has that same layout, or from a bare point. SaveToResultBuffer
 * writes that layout, and ReadPropertiesFromXData and the buffer constructor read it back.
 * WriteXData and ClearXData store and remove demand and pressure under their own app names.
 * ShowNodeLabel inserts a label block and links node and label by handles in both directions. The
 * format methods turn the values into delimited lines for EPANET input and reports.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.AutoCAD_Extensions;

namespace ZALBENEX.Hydraulic
{
   public class HydraulicNode
   {

      #region Autodesk properties
      public string ID { get; set; }
      public double Pressure { get; set; }
      public double RequiredPressure { get; set; }
      public double Demand { get; set; }
      public double Elevation { get; set; }
      public string Pattern { get; set; }
      public double HydraulicLength { get; set; }
      public Point3d Position { get; set; }
      public ObjectId ObjId { get; set; }
      #endregion

      #region Constructors & Initialization
      public HydraulicNode()
      {

      }
      /// <summary>
      /// Create a Scheme Node from a ResultBuffer.
      /// </summary>
      /// <param name="rBuf">
      /// The ResultBuffer's numeric values are parsed from their string form.
      /// The Autodesk entity's handle is used to link the HydraulicNode and the Entity.
      /// </param>
      public HydraulicNode(ResultBuffer rBuf)
      {
         // Defaults are set first so that a handle which does not resolve still leaves a usable
         // node. Pressure -1.0 marks "not computed", and WriteXData checks for that value.
         this.ObjId = ObjectId.Null;
         this.Demand = 0.0;
         this.Pressure = -1.0;
         this.Elevation = 0.0;
         // Index 0 holds the registered app name in the SaveToResultBuffer layout, so the entity
         // handle is at index 1. If it resolves to ObjectId.Null, ID, Pattern and the remaining
         // values stay unset.
         string handleString = rBuf.AsArray()[1].Value.ToString();
         this.ObjId = Utililty.GetObjectIDFromHandle(handleString);
         if (this.ObjId != ObjectId.Null)
         {
            this.ID = rBuf.AsArray()[2].Value as string;
            // Numbers are parsed back from their string form, so a real or a numeric string in the
            // buffer both work.
            this.Pressure = double.Parse(rBuf.AsArray()[3].Value.ToString());
            this.RequiredPressure = double.Parse(rBuf.AsArray()[4].Value.ToString());
            this.Demand = double.Parse(rBuf.AsArray()[5].Value.ToString());
            this.Elevation = double.Parse(rBuf.AsArray()[6].Value.ToString());
            this.Pattern = rBuf.AsArray()[7].Value as string;
            this.HydraulicLength = double.Parse(rBuf.AsArray()[8].Value.ToString());
            using (LockedTransaction trx = Active.Document.TransactionManager.StartLockedTransaction())
            {
               // Erased objects are opened too. A non-block entity gives null here and leaves
               // Position at its default origin.
               BlockReference br = trx.GetObject(this.ObjId, OpenMode.ForRead, true) as BlockReference;
               if (br != null)
               {
                  this.Position = br.Position;
               }
               trx.Commit();
            }
         }
      }
      /// <summary>
      /// Create a Scheme Node from the ObjectId of an Autodesk entity.
      /// </summary>
      /// <param name="objID">Node's Xdata is read when present.</param>
      public HydraulicNode(ObjectId objID)
      {
         this.ObjId = objID;
         // Becomes true only when the id opens as a block reference, and it decides whether XData
         // is read at all.
         bool hilightNode = false;
         using (LockedTransaction trx = Active.Document.TransactionManager.StartLockedTransaction())
         {
            BlockReference br = trx.GetObject(objID, OpenMode.ForRead, true) as BlockReference;
            if (br != null)
            {
               this.Position = br.Position;
               hilightNode = true;
            }
            trx.Commit();
         }

         if (!hilightNode)
         {
            // A non-block object is treated as no entity. ObjId is cleared and XData is skipped,
            // so WriteXData, ClearXData and the label code do nothing for this node.
            ObjId = ObjectId.Null;
            return;
         }

         TypedValueList values = XData.ReadXData(objID, ZALBENEX_AppName.EPANET_NODE);
         // Only exactly nine values, the SaveToResultBuffer layout, are read. Any other count
         // keeps the default values.
         if (values.Count == 9)
         {
            this.ReadPropertiesFromXData(values);
         }
      }

      public HydraulicNode(Point3d pt)
      {
         this.Position = pt;
         this.ObjId = ObjectId.Null;
         this.Demand = 0.0;
         this.Pressure = -1.0;
         this.Elevation = 0.0;
      }

      #endregion

      #region Backend Database utility methods

      /// <summary>
      /// Writes the node's demand and pressure to the XData of the node's entity.
      /// </summary>
      public void WriteXData()
      {
         // Demand is written only when it is positive. Zero or negative demand causes no write.
         if (this.ObjId != ObjectId.Null && this.Demand > 0)
         {
            ResultBuffer data = new ResultBuffer(new TypedValue[] { new TypedValue((int)DxfCode.ExtendedDataRegAppName, ZALBENEX_AppName.EPANET_DEMAND), new TypedValue((int)DxfCode.ExtendedDataReal, this.Demand) });
            XData.WriteXData(this.ObjId, (TypedValueList)data);
         }
         // Pressure is skipped while it still holds the -1 "not computed" marker from the
         // constructors.
         if (this.ObjId != ObjectId.Null && this.Pressure != -1)
         {
            ResultBuffer data = new ResultBuffer(new TypedValue[] { new TypedValue((int)DxfCode.ExtendedDataRegAppName, ZALBENEX_AppName.EPANET_PRESSURE), new TypedValue((int)DxfCode.ExtendedDataReal, this.Pressure) });
            XData.WriteXData(this.ObjId, (TypedValueList)data);
         }
      }



      /// <summary>
      /// Removes only the demand and pressure entries. EPANET_NODE data and the label link stay on
      /// the entity.
      /// </summary>
      public void ClearXData()
      {
         if (this.ObjId != ObjectId.Null)
         {
            XData.DeleteXData(this.ObjId, ZALBENEX_AppName.EPANET_DEMAND);
            XData.DeleteXData(this.ObjId, ZALBENEX_AppName.EPANET_PRESSURE);
         }
      }



      /// <summary>
      /// Display information about the node, such as demand.
      /// </summary>
      /// <returns>The label's block reference, or ObjectId.Null.</returns>
      public ObjectId ShowNodeLabel(int color = 5, double blockScale = .15)
      {
         // The color becomes red when Pressure exceeds RequiredPressure. For example, required 40
         // and pressure 45 gives -5, so red. Equal values keep the passed color.
         if (this.RequiredPressure - this.Pressure < 0)
         {
            color = (int)ACI.RED;
         }
         // Reads the handle of a label created by an earlier call and erases that label, so each
         // node keeps one label. Strings of two characters or fewer are not looked up.
         string label = this.ObjId.ReadString(ZALBENEX_AppName.NODE_LABEL_HANDLE);
         if (label.Length > 2)
         {
            ObjectId labelId = Utililty.GetObjectIDFromHandle(label);
            if (labelId != ObjectId.Null)
               Utililty.Erase(labelId);
         }

         ObjectId block = Blocks.AddBlockDef("IR-NodeLabel");
         Dictionary<string, string> attbutes = new Dictionary<string, string>(6 + 1);
         attbutes.Add("NODEID", this.ID);
         // For example, demand 12.345 becomes "12.3 GPM" and pressure 45.678 becomes "45.68PSI",
         // with no space before PSI.
         string demand = this.Demand.ToString("F1") + " GPM";
         attbutes.Add("DEMAND", demand);
         string pressure = this.Pressure.ToString("F2") + "PSI";
         attbutes.Add("PRESSURE", pressure);
         // The label is sized from the drawing scale. For example, a scale of 40 times the default
         // 0.15 gives 6.
         double scale = (double)(Active.DrawingScale * blockScale);
         Scale3d blkScale = new Scale3d(scale);
         // If the layer cannot be made or the block definition is missing, the method returns
         // ObjectId.Null. The old label has already been erased at that point.
         if (Utililty.MakeLayer(ZALBENEX_Settings.HydraulicPropertyLayer, 7, true) && block != ObjectId.Null)
         {
            Point3d point = this.Position;
            double rotation = 0.0;
            string HandleString = Utililty.GetHandle(this.ObjId).ToString();
            // The label records its node's handle under NODE_LABEL_BLOCK. The node then records
            // the label's handle under NODE_LABEL_HANDLE, which the next call reads at the top.
            ResultBuffer xData = new ResultBuffer(new TypedValue[] { new TypedValue((int)DxfCode.ExtendedDataRegAppName, ZALBENEX_AppName.NODE_LABEL_BLOCK), new TypedValue((int)DxfCode.ExtendedDataAsciiString, HandleString) });
            ObjectId blockRef = Blocks.InsertBlockAtPoint(block, point, blkScale, rotation, ZALBENEX_Settings.HydraulicPropertyLayer, attbutes, xData, color);
            string blockRefHandle = Utililty.GetHandle(blockRef).ToString();
            ResultBuffer blockRefLink = new ResultBuffer(new TypedValue[] { new TypedValue((int)DxfCode.ExtendedDataRegAppName, ZALBENEX_AppName.NODE_LABEL_HANDLE), new TypedValue((int)DxfCode.ExtendedDataAsciiString, blockRefHandle) });
            XData.WriteXData(this.ObjId, (TypedValueList)blockRefLink);
            return blockRef;
         }
         else
         {
            return ObjectId.Null;
         }
      }

      #endregion

      #region Format Conversion Methods

      public string EPANetJunctionString(string dl)
      {
         // Builds ID, elevation, demand and pattern in order. For example, a tab delimiter gives
         // "J1\t10.00\t5.50\tP1". A null Pattern concatenates as empty, leaving a trailing
         // delimiter.
         string eLine = this.ID + dl;
         eLine = eLine + this.Elevation.ToString("F2") + dl;
         eLine = eLine + this.Demand.ToString("f2");
         return eLine + dl + this.Pattern;
      }
      /// <summary>
      /// Create a line that can be placed in a table during Report generation.
      /// </summary>
      /// <param name="dl">Delimiter placed between the values.</param>
      /// <returns>The delimited line.</returns>
      public string ReportString(string dl)
      {
         // Has four columns: ID, demand, pressure and required pressure, each with two decimals.
         return this.ID + dl + this.Demand.ToString("F2") + dl + this.Pressure.ToString("F2") + dl + this.RequiredPressure.ToString("F2");
      }

      #endregion

      #region Persistent XData methods

      /// <summary>
      /// Produce a ResultBuffer that, when passed to HydraulicNode(ResultBuffer values) constructor, creates a duplicate node.
      /// </summary>
      /// <returns>The node's values in XData layout.</returns>
      public ResultBuffer SaveToResultBuffer()
      {
         // Index 0 is the app name, 1 the handle, 2 the ID, 3 to 6 pressure, required pressure,
         // demand and elevation, 7 the pattern and 8 the hydraulic length. Readers rely on these
         // positions.
         return new ResultBuffer(new TypedValue[]
            {
               new TypedValue((int)DxfCode.ExtendedDataRegAppName, ZALBENEX_AppName.EPANET_NODE),
               new TypedValue((int)DxfCode.ExtendedDataAsciiString, Utililty.GetHandle(this.ObjId).ToString()),
               new TypedValue((int)DxfCode.ExtendedDataAsciiString, this.ID),
               new TypedValue((int)DxfCode.ExtendedDataReal,this.Pressure),
               new TypedValue((int)DxfCode.ExtendedDataReal, this.RequiredPressure),
               new TypedValue((int)DxfCode.ExtendedDataReal, this.Demand),
               new TypedValue((int)DxfCode.ExtendedDataReal, this.Elevation),
               new TypedValue((int)DxfCode.ExtendedDataAsciiString,this.Pattern),
               new TypedValue((int)DxfCode.ExtendedDataReal, this.HydraulicLength)
            });
      }
      /// <summary>
      /// Reads the node's properties from its XData. The layout matches SaveToResultBuffer.
      /// </summary>
      /// <param name="xdata">The node's XData.</param>
      private void ReadPropertiesFromXData(TypedValueList xdata)
      {
         // Index 1, the handle, is skipped because the caller already set ObjId.
         this.ID = xdata[2].Value as string;
         this.Pressure = double.Parse(xdata[3].Value.ToString());
         this.RequiredPressure = double.Parse(xdata[4].Value.ToString());
         this.Demand = double.Parse(xdata[5].Value.ToString());
         this.Elevation = double.Parse(xdata[6].Value.ToString());
         this.Pattern = xdata[7].Value as string;
         this.HydraulicLength = double.Parse(xdata[8].Value.ToString());
      }

      #endregion
   }
}
