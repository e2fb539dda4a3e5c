/*
 * Wraps a sprinkler block reference and its SprinklerDefinition. Manufacturer, model, nozzle,
 * pressure, radius, flow and plot size are read through Definition, so it must be set before those
 * getters run. Constructors read the block's position and name and the weighted area from
 * SPRINKLER XData, then attach a definition through Inherit. That definition is passed in, built
 * from the block, or looked up by ID in several sources. WriteXData stores ID, weighted area,
 * angle and area under SPRINKLER, and assigning WeightedArea triggers that write. CalculateArea
 * fills Area, which PrecipRate divides by.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.AutoCAD_Extensions;
using ZALBENEX.Factories;

namespace ZALBENEX.Irrigation
{
   public class Sprinkler : ICloneable
   {

      #region Properties

      private double _area;
      private double _weightedArea;
      public string ID { get; set; }
      public string Blockname { get; set; }
      public string Manufacturer
      {
         get { return Definition.Manufacturer; }
      }
      public string Model
      {
         get { return Definition.Model; }
      }
      public string Nozzle
      {
         get { return Definition.Nozzle; }
      }
      public double Pressure
      {
         get { return Definition.Pressure; }
      }
      public double Radius
      {
         get { return Definition.Radius; }
      }
      public double Flow
      {
         get { return Definition.Flow; }
      }
      public double Area
      {
         get { return _area; }
         set { _area = value; }
      }
      public double PlotSize
      {
         get { return Definition.PlotSize; }
      }
      public string Type { get; set; }
      public double Angle { get; set; }
      public double PrecipRate
      {
         // The rate is flow times 96.25 over area. For example, 2 GPM over 192.5 gives 1.0. Area
         // is 0.0 until CalculateArea or the setter changes it, and dividing by it then gives
         // infinity or NaN.
         get { return (Flow * 96.25) / Area; }
      }
      public SprinklerDefinition Definition { get; set; }
      public string Series
      {
         get
         {
            // For example, manufacturer "A", model "B" and pressure 30 give "A_B_30".
            return string.Format("{0}_{1}_{2}", Manufacturer, Model, Pressure);
         }
      }
      /// <summary>
      /// While this number represents the extent of the arc that delivers water, 
      /// the value is written to Xdata by this property to enable changing the arc.
      /// </summary>
      public double WeightedArea
      {
         get { return _weightedArea; }
         set
         {
            // Each assignment writes XData at once, so constructors set _weightedArea directly to
            // avoid a write.
            _weightedArea = value;
            WriteXData();
         }
      }

      /// <summary>
      /// A Radius value other than zero is likely because the radius has been modified from 
      /// the value provided by the manufacturer.
      /// </summary> 
      public double AdjustedRadius { get; set; }
      public ObjectId ObjID { get; set; }
      public Point3d Position { get; set; }
      public double rotation { get; set; }
      public Group EntGroup { get; set; }

      #endregion

      #region Constructors and Initialization

      public Sprinkler(ObjectId id, SprinklerDefinition def)
      {
         using (LockedTransaction lt = Active.Document.TransactionManager.StartLockedTransaction())
         {
            BlockReference br = lt.GetObject(id, OpenMode.ForRead, true) as BlockReference;
            if (br != null)
            {
               Position = br.Position;
               Blockname = br.Name;
            }
            lt.Commit();
         }
         ObjID = id;
         this._weightedArea = id.ReadFloat(ZALBENEX_AppName.SPRINKLER);
         Area = 0.0;
         Angle = 0.0;
         // Inherit replaces the Blockname read from the block with the definition's block name.
         this.Inherit(def);
      }


      public Sprinkler(SprinklerDefinition def)
      {
         this.Inherit(def);
         // With no entity, WriteXData does nothing for this sprinkler.
         this.ObjID = ObjectId.Null;
      }

      public Sprinkler(ObjectId brObjID)
      {
         using (LockedTransaction trx = Active.Document.TransactionManager.StartLockedTransaction())
         {
            BlockReference br = trx.GetObject(brObjID, OpenMode.ForRead, true) as BlockReference;
            BlockTableRecord bt = trx.GetObject(br.BlockTableRecord, OpenMode.ForRead, true) as BlockTableRecord;
            if (br != null)
            {
               Position = br.Position;
               Blockname = br.Name;
               ObjID = brObjID;
               this._weightedArea = brObjID.ReadFloat(ZALBENEX_AppName.SPRINKLER);
            }

            // Builds the definition from the block itself, inside the same transaction.
            SprinklerDefinition def = new SprinklerDefinition(brObjID, trx);
            if (def != null)
            {
               Inherit(def);
            }
            Area = 0.0;
            Angle = 0.0;
            trx.Commit();
         }
      }

      public Sprinkler(ObjectId brObjID, Transaction tr)
      {
         BlockReference br = tr.GetObject(brObjID, OpenMode.ForRead, true) as BlockReference;
         tr.GetObject(br.BlockTableRecord, OpenMode.ForRead, true);

         if (br != null)
         {
            Position = br.Position;
            Blockname = br.BlockName;
            // The block reference is disposed once position and name are copied, and it is not
            // used after this.
            br.Dispose();
            this.ObjID = brObjID;
            this._weightedArea = brObjID.ReadFloat(ZALBENEX_AppName.SPRINKLER);
         }
         SprinklerDefinition def = new SprinklerDefinition(brObjID, tr);
         if (def != null)
         {
            this.Inherit(def);
         }
      }

      /// <summary>
      /// Resolves the sprinkler definition from the provided definitions, the drawing or all known sources.
      /// </summary>
      /// <param name="id">The sprinkler's block reference.</param>
      /// <param name="spks">Optional definitions checked first.</param>
      public Sprinkler(ObjectId id, Dictionary<string, SprinklerDefinition> spks = null)
      {
         // The definition is resolved in order: the passed dictionary, the drawing's definitions,
         // all known source definitions, and finally the block itself. The first match returns
         // early.
         using (LockedTransaction lt = Active.Document.TransactionManager.StartLockedTransaction())
         {
            BlockReference br = lt.GetObject(id, OpenMode.ForRead, true) as BlockReference;
            BlockTableRecord bt = lt.GetObject(br.BlockTableRecord, OpenMode.ForRead, true) as BlockTableRecord;
            if (br != null)
            {
               Position = br.Position;
               Blockname = br.BlockName;
               ObjID = id;
               _weightedArea = id.ReadFloat(ZALBENEX_AppName.SPRINKLER);
               // The definition ID is read from the block's SPRINKLER XData.
               ID = id.ReadString(ZALBENEX_AppName.SPRINKLER);
               // Check provided List of Definitions
               if (spks != null && spks.ContainsKey(ID))
               {
                  Inherit(spks[ID]);
                  return;
               }
               // Check the Sprinkler Definitions in the drawing
               spks = SprinklerFactory.DWGSprinklers();
               // An empty ID is never looked up in the drawing or source definitions. In that case
               // the block's own definition is used below.
               if (ID.Length > 0 && spks.ContainsKey(ID))
               {
                  Inherit(spks[ID]);
                  return;
               }
               // Check the Sprinkler Definitions in all Known Source files
               spks = ZALBENEX_Application.AllSprinklers();
               if (ID.Length > 0 && spks.ContainsKey(ID))
               {
                  Inherit(spks[ID]);
                  return;
               }
               // Unknown IDs fall back to the block's own definition, as the other constructors do.
               Definition = new SprinklerDefinition(id, lt);
            }
            lt.Commit();
         }
      }

      public void WriteXData()
      {
         if(ObjID != ObjectId.Null)
         {
            // The entries are app name, definition ID, weighted area, angle and area, in the order
            // that ReadXData indexes.
            TypedValueList tvl = new TypedValueList(new TypedValue[] 
            {
               new TypedValue((int)DxfCode.ExtendedDataRegAppName, ZALBENEX_AppName.SPRINKLER),
               new TypedValue((int)DxfCode.ExtendedDataAsciiString, ID), // The ID of the Sprinkler Definition
               new TypedValue((int)DxfCode.ExtendedDataReal, WeightedArea), // The weighted area of sprinkler coverage
               new TypedValue((int)DxfCode.ExtendedDataReal, Angle), // 0 = full circle, 0-359 partial circle, 360 = full circle
               new TypedValue((int)DxfCode.ExtendedDataReal, Area) // The area of water falls within the sprinkler's arc
            });
            XData.WriteXData(this.ObjID, tvl);

         }
      }

      private void ReadXData()
      {
         TypedValueList tvl = XData.ReadXData(this.ObjID, ZALBENEX_AppName.SPRINKLER);
         // Needs at least three entries. Angle and Area are read only when more follow. Assigning
         // WeightedArea writes XData with the Angle and Area held before the next lines read them.
         this.ID = (string)tvl[1].Value;
         this.WeightedArea = (double)tvl[2].Value;
         if (tvl.Count > 3)
         {
            this.Angle = (double)tvl[3].Value;
            this.Area = (double)tvl[4].Value;
         }
      }

      #endregion

      #region Methods

      public override string ToString()
      {
         // For example, radius 12.4, flow 1.24 and pressure 30 give "M-N: 12' - 1.2 GPM - 30.0
         // PSI".
         return string.Format("{0}-{1}: {2}' - {3} GPM - {4} PSI", this.Model, this.Nozzle, this.Radius.ToString("F0"), this.Flow.ToString("F1"), this.Pressure.ToString("F1"));
      }

      public TypedValueList ToTVL()
      {
         // Unlike WriteXData, this list has no app name entry, and its numbers use plain Real
         // codes.
         TypedValueList tvl = new TypedValueList(new TypedValue[]
         {
            new TypedValue((int)DxfCode.ExtendedDataAsciiString, this.ID),
            new TypedValue((int)DxfCode.ExtendedDataAsciiString, this.Blockname),
            new TypedValue((int)DxfCode.Real, this.Pressure),
            new TypedValue((int)DxfCode.Real, this.Radius),
            new TypedValue((int)DxfCode.Real, this.Flow),
            new TypedValue((int)DxfCode.Real, this.PlotSize)
         });
         return tvl;
      }

      #endregion

      #region Utility

      public object Clone()
      {
         // The copy is shallow, so the clone shares the same Definition and EntGroup objects.
         return this.MemberwiseClone();
      }

      private void Inherit(SprinklerDefinition def)
      {
         this.ID = def.ID;
         this.Blockname = def.BlockName;
         this.Definition = def;
      }

      // Calculate the theoretical area of water delivery for this sprinkler
      public double CalculateArea()
      {
         // An adjusted radius above zero replaces the definition radius. For example, radius 10
         // and angle 90 give π × 100 × 0.25 ≈ 78.54. Angle 0 or less keeps the full circle.
         double areaSq = Math.PI * Math.Pow(Radius, 2);
         if (AdjustedRadius > 0.0)
            areaSq = Math.PI * Math.Pow(AdjustedRadius, 2); // if Radius has been adjusted
         this._area = areaSq;
         if (this.Angle > 0)
         {
            this._area = (areaSq * (this.Angle / 360.0));
         }
         return _area;
      }

      public double FetchAdjustedRadius()
      {
         double r = 0.0;
         // Follows the handle stored under RADIUS_HANDLE to a circle. Its radius becomes
         // AdjustedRadius, which CalculateArea prefers. When no circle is found the method returns
         // 0 and AdjustedRadius is left unchanged.
         ObjectId id = Utililty.GetObjectIDFromHandle(XData.ReadString(ObjID, ZALBENEX_AppName.RADIUS_HANDLE));
         if (id != ObjectId.Null)
         {
            using (Transaction trx = Active.Document.TransactionManager.StartOpenCloseTransaction())
            {
               Circle circ = trx.GetObject(id, OpenMode.ForRead, true) as Circle;
               if (circ != null)
               {
                  r = circ.Radius;
                  this.AdjustedRadius = r;
               }
               trx.Commit();
            }
         }
         return r;
      }
      #endregion
   }
}
