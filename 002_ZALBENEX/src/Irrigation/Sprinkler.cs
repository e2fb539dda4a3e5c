/*
 * Represents a sprinkler block in the drawing together with its SprinklerDefinition, which
 * supplies catalogue values such as flow, radius and pressure. Constructors read the block's
 * position and name and its weighted area from SPRINKLER xdata. They then attach a definition that
 * is either passed in, built from the block, or looked up by the id stored in xdata. Per-instance
 * values (ID, weighted area, angle, area) round-trip through one SPRINKLER xdata record written by
 * WriteXData. Area is 0 until CalculateArea or the setter assigns it, and PrecipRate divides by
 * it.
 */
using System;
using System.Collections.Generic;
using Teigha.DatabaseServices;
using ZALBENEX.AutoCAD_Extensions;
using Teigha.Geometry;
using AutodeskUtility = ZALBENEX.AutodeskUtility;

namespace ZALBENEX.Irrigation
{
    public class Sprinkler: ICloneable
    {
        public string ID { get; set; }
        public string Blockname { get; set; }
        public string Manufacturer { get { return Definition.Manufacturer; } }
        public string Model { get { return Definition.Model; } }
        public string Nozzle { get { return Definition.Nozzle; } }
        public double Pressure { get { return Definition.Pressure; } }
        public double Radius { get { return Definition.Radius; } }
        public double Flow { get { return Definition.Flow; } }
        private double _area;
        public double Area { get { return _area; } set { _area = value; } }
        public double PlotSize { get { return Definition.PlotSize; } }
        public string Type { get; set; }
        public double Angle { get; set; }
        /// <summary>
        /// Flow times 96.25 divided by Area: with Flow 2 and Area 192.5 the result is 1.0.
        /// </summary>
        public double PrecipRate { get { return Flow * 96.25 / Area; } }
        public SprinklerDefinition Definition { get; set; }

        /// <summary>
        /// Joins manufacturer, model and pressure with underscores, so a pressure of 30 gives a
        /// trailing "_30".
        /// </summary>
        public string Series { get { return string.Format("{0}_{1}_{2}", Manufacturer, Model, Pressure); } }

        private double _weightedArea;
        /// <summary>
        /// Assigning WeightedArea immediately rewrites the whole SPRINKLER xdata record, not just
        /// this one value.
        /// </summary>
        public double WeightedArea { get { return _weightedArea; } set { _weightedArea = value; WriteXData(); } }
        /// <summary>
        /// Radius copied from a linked circle by FetchAdjustedRadius. When it is positive,
        /// CalculateArea uses it in place of Radius.
        /// </summary>
        public double AdjustedRadius { get; set; }
        public ObjectId ObjID { get; set; }
        public Point3d Position { get; set; }
        public double rotation { get; set; }
        public Group EntGroup { get; set; }

        /// <summary>
        /// Inherit runs last, so the definition's ID and block name replace the name read from the
        /// block reference.
        /// </summary>
        public Sprinkler(ObjectId id, SprinklerDefinition def)
        {
            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                var br = tr.GetObject(id, OpenMode.ForRead, true) as BlockReference;
                if (br != null)
                {
                    Position = br.Position;
                    Blockname = br.Name;
                }

                tr.Commit();
            }
            ObjID = id;
            // Reads the weighted area straight into the field, bypassing the setter so no xdata is
            // written during construction.
            _weightedArea = AutodeskUtility.XData.ReadFloat(id, AutodeskUtility.ZALBENEX_AppName.SPRINKLER);
            Area = 0.0;
            Angle = 0.0;
            Inherit(def);
        }

        /// <summary>
        /// Builds a sprinkler not tied to any drawing object. WriteXData does nothing while ObjID
        /// is Null.
        /// </summary>
        public Sprinkler(SprinklerDefinition def)
        {
            Inherit(def);
            ObjID = ObjectId.Null;
        }

        public Sprinkler(ObjectId brObjID)
        {
            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                var br = tr.GetObject(brObjID, OpenMode.ForRead, true) as BlockReference;
                var btr = (BlockTableRecord)tr.GetObject(br.BlockTableRecord, OpenMode.ForRead, true);
                if (br != null)
                {
                    Position = br.Position;
                    Blockname = br.Name;
                    ObjID = brObjID;
                    _weightedArea = AutodeskUtility.XData.ReadFloat(brObjID, AutodeskUtility.ZALBENEX_AppName.SPRINKLER);
                }
                // Builds the definition from the block itself; its ID and block name override the
                // values read above.
                SprinklerDefinition def = new SprinklerDefinition(brObjID, tr);
                if (def != null)
                {
                    this.Inherit(def);
                }
                Area = 0.0;
                Angle = 0.0;

                tr.Commit();
            }
        }

        /// <summary>
        /// Variant that works inside the caller's transaction. It does not set Area or Angle, so
        /// both stay at 0.
        /// </summary>
        public Sprinkler(ObjectId brObjID, Transaction tr)
        {
            var br = tr.GetObject(brObjID, OpenMode.ForRead, true) as BlockReference;
            var btr = (BlockTableRecord)tr.GetObject(br.BlockTableRecord, OpenMode.ForRead, true);
            if (br != null)
            {
                Position = br.Position;
                Blockname = br.BlockName;
                br.Dispose();
                ObjID = brObjID;
                _weightedArea = AutodeskUtility.XData.ReadFloat(brObjID, AutodeskUtility.ZALBENEX_AppName.SPRINKLER);
            }
            SprinklerDefinition def = new SprinklerDefinition(brObjID, tr);
            if (def != null)
            {
                this.Inherit(def);
            }
        }

        /// <summary>
        /// Checks for xData and inherits from an existing sprinkler def, looking first in passed dictionary "spks". If not found, 
        /// checks in DWGSprinklers. If not found, gets all sprinkler defs and checks there.
        /// </summary>
        /// <param name="id">objectId of the sprinkler block to create sprinkler from</param>
        /// <param name="spks">Optional: dictionary of SprinklerDefinitions</param>
        public Sprinkler(ObjectId id, Dictionary<string, SprinklerDefinition> spks=null)
        {
            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                var br = tr.GetObject(id, OpenMode.ForRead, true) as BlockReference;
                var btr = (BlockTableRecord)tr.GetObject(br.BlockTableRecord, OpenMode.ForRead, true);
                if (br != null)
                {
                    Position = br.Position;
                    Blockname = br.BlockName;
                    ObjID = id;
                    _weightedArea = AutodeskUtility.XData.ReadFloat(id, AutodeskUtility.ZALBENEX_AppName.SPRINKLER);
                    // This SPRINKLER xdata string is the key into each of the definition
                    // dictionaries tried below.
                    ID = AutodeskUtility.XData.ReadString(id, AutodeskUtility.ZALBENEX_AppName.SPRINKLER);

                    // fastest
                    if (spks != null && spks.ContainsKey(ID))
                    {
                        Inherit(spks[ID]);
                        return;
                    }
                    // slower
                    spks = ZALBENEX.Factories.SprinklerFactory.DWGSprinklers();
                    if (ID.Length > 0 && spks.ContainsKey(ID))
                    {
                        Inherit(spks[ID]);
                        return;
                    }
                    // slowest
                    spks = ZALBENEX_Application.AllSprinklers();
                    if (ID.Length > 0 && spks.ContainsKey(ID))
                    {
                        Inherit(spks[ID]);
                        return;
                    }
                    // Unknown IDs fall back to the block's own definition, as the other
                    // constructors do.
                    Definition = new SprinklerDefinition(id, tr);
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// The record layout is app name, ID, weighted area, angle, area. ReadXData reads these
        /// back by position, so the order must stay in step.
        /// </summary>
        public void WriteXData()
        {
            if (ObjID != ObjectId.Null)
            {
                var lvValues = new AutodeskUtility.TypedValueList(new TypedValue[]
                {
                    new TypedValue(AutodeskUtility.XData.CODE_APPNAME, AutodeskUtility.ZALBENEX_AppName.SPRINKLER),
                    new TypedValue(AutodeskUtility.XData.CODE_STRING, this.ID),
                    new TypedValue(AutodeskUtility.XData.CODE_REAL, this.WeightedArea),
                    new TypedValue(AutodeskUtility.XData.CODE_REAL, this.Angle),
                    new TypedValue(AutodeskUtility.XData.CODE_REAL, this.Area)
                });
                AutodeskUtility.XData.WriteXData(this.ObjID, lvValues);
            }
            
        }
        
        /// <summary>
        /// Accepts records that hold only ID and weighted area, reading angle and area only when
        /// there are more than three items. Setting WeightedArea through its property writes the
        /// record back.
        /// </summary>
        private void ReadXData()
        {
            AutodeskUtility.TypedValueList vList = AutodeskUtility.XData.ReadXData(this.ObjID, AutodeskUtility.ZALBENEX_AppName.SPRINKLER);
            this.ID = (string)vList[1].Value;
            this.WeightedArea = (double)vList[2].Value;

            if (vList.Count > 3)
            {
                this.Angle = (double)vList[3].Value;
                this.Area = (double)vList[4].Value;
            }
        }

        public override string ToString()
        {
            return string.Format("{0}-{1}: {2}' - {3} GPM - {4} PSI", Model, Nozzle, Radius.ToString("F0"), Flow.ToString("F1"), Pressure.ToString("F1"));
        }

        /// <summary>
        /// Six values with no app name entry: ID and block name as strings, then pressure, radius,
        /// flow and plot size under group code 40.
        /// </summary>
        public AutodeskUtility.TypedValueList ToTVL()
        {
            return new AutodeskUtility.TypedValueList(new TypedValue[]
            {
                new TypedValue(AutodeskUtility.XData.CODE_STRING, ID),
                new TypedValue(AutodeskUtility.XData.CODE_STRING, Blockname),
                new TypedValue(40, Pressure),
                new TypedValue(40, Radius),
                new TypedValue(40, Flow),
                new TypedValue(40, PlotSize)
            });
        }

        /// <summary>
        /// Shallow copy, so Definition and EntGroup are shared with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        private void Inherit(SprinklerDefinition def)
        {
            this.ID = def.ID;
            this.Blockname = def.BlockName;
            this.Definition = def;
        }

        /// <summary>
        /// Uses AdjustedRadius when it is positive, otherwise Radius, and scales by Angle/360 for
        /// part circles; an Angle of 0 counts as a full circle. For example, radius 10 and angle 90
        /// give π·100·0.25 ≈ 78.54. The result is also stored as Area.
        /// </summary>
        public double CalculateArea()
        {
            double fullArea = Math.PI * Math.Pow(Radius, 2);
            if (AdjustedRadius > 0)
            {
                fullArea = Math.PI * Math.Pow(AdjustedRadius, 2);
            }
            
            // CALCULATE THE AREA, take into account non-360 sprinklers
            _area = fullArea;
            if (Angle > 0)
            {
                _area = fullArea * (Angle / 360);
            }
            return _area;
        }

        /// <summary>
        /// Follows the RADIUS_HANDLE xdata to a circle and copies its radius into AdjustedRadius.
        /// When no circle is found, it returns 0 and leaves AdjustedRadius unchanged.
        /// </summary>
        public double FetchAdjustedRadius()
        {
            double value = 0;
            var objId = Utililty.GetObjectIDFromHandle(AutodeskUtility.XData.ReadString(ObjID, AutodeskUtility.ZALBENEX_AppName.RADIUS_HANDLE));
            if (objId != ObjectId.Null)
            {
                using (var tr = Active.Document.TransactionManager.StartOpenCloseTransaction())
                {
                    var circle = tr.GetObject(objId, OpenMode.ForRead, true) as Circle;
                    if (circle != null)
                    {
                        value = circle.Radius;
                        this.AdjustedRadius = value;
                    }
                    tr.Commit();
                }
            }
            return value;
        }
    }
}
