/*
 * Describes one sprinkler nozzle option and converts between a tab-separated text line, a
 * six-value TypedValueList and a block reference in the drawing. The block constructor prefers
 * values stored on the block's definition. Failing that, it looks up the reference's sprinkler tag
 * in the drawing's table and then the application's table, copying a match through Inherit.
 * XRecordData and XDataList write the same six values in the order InheritTVL reads them.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Linq;
using ZALBENEX.AutodeskUtility;

namespace ZALBENEX.Irrigation
{
    public class SprinklerDefinition
    {
        public string ID { get; set; }
        public string BlockName { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Nozzle { get; set; }
        public double Pressure { get; set; }
        public double Radius { get; set; }
        public double Flow { get; set; }
        public double PlotSize { get; set; }
        public string Type { get; set; }

        /// <summary>
        /// Unlike ID, leaves out the nozzle; e.g. Manufacturer A, Model B and Pressure 30 give
        /// A_B_30.
        /// </summary>
        public string Series => $"{Manufacturer}_{Model}_{Pressure}";

        public SprinklerDefinition(string textLine)
        {
            // Empty entries are removed, so a blank column shifts later fields left and changes
            // the count checked in ImportFields.
            string[] fields = textLine.Split(new string[] { "\t" }, StringSplitOptions.RemoveEmptyEntries);
            ImportFields(fields);
        }

        void ImportFields(string[] fields)
        {
            // Only lines with exactly eight fields, whose first field holds no //, are read;
            // anything else leaves every property at its default. Double.Parse throws on numeric
            // columns it cannot read.
            if (fields.Length == 8 && !fields[0].Contains("//"))
            {//18_VAN_Vanjet_1
                ID = $"{fields[0]}_{fields[1]}_{fields[2]}_{fields[3]}";
                Manufacturer = fields[0];
                Model = fields[1];
                Nozzle = fields[2];
                Pressure = Double.Parse(fields[3]);
                Radius = Double.Parse(fields[4]);
                Flow = Double.Parse(fields[5]);
                BlockName = fields[6];
                PlotSize = Double.Parse(fields[7]);
            }
        }

        public SprinklerDefinition(string[] fields) { ImportFields(fields); }

        public SprinklerDefinition(TypedValueList tvl)
        {
            ID = "";
            InheritTVL(tvl);
        }

        void InheritTVL(TypedValueList tvl)
        {
            // Expects exactly six values in XRecordData order; any other count leaves the
            // properties unset.
            if (tvl.Count == 6)
            {
                ID = tvl[0].Value.ToString();
                ParseIdForManModNoz();
                BlockName = tvl[1].Value.ToString();
                Pressure = (double)tvl[2].Value;
                Radius = (double)tvl[3].Value;
                Flow = (double)tvl[4].Value;
                PlotSize = (double)tvl[5].Value;
            }
        }

        public SprinklerDefinition(ObjectId blockRefID, Transaction tr)
        {
            BlockReference bRef = tr.GetObject(blockRefID, OpenMode.ForRead) as BlockReference;
            TypedValueList tData = XData.ReadXData(bRef.BlockTableRecord, ZALBENEX_AppName.SPRINKLER_DEF);
            // The first entry is dropped so the remaining values line up with InheritTVL, matching
            // the leading app name entry that XDataList writes.
            if (tData.Count > 1)
            {
                tData.RemoveAt(0);
                InheritTVL(tData);
            }
            else
            {
                string spr = XData.ReadString(blockRefID, ZALBENEX_AppName.SPRINKLER);
                // With no stored definition and no sprinkler tag, every property keeps its
                // default.
                if (spr.Length == 0)
                    return;

                if (Factories.SprinklerFactory.DWGSprinklers().ContainsKey(spr))
                    Inherit(Factories.SprinklerFactory.DWGSprinklers()[spr]);

                // Checked after the drawing table, so when both hold the ID the application's
                // definition wins.
                if (spr.Length > 0 && ZALBENEX_Application.AllSprinklers().ContainsKey(spr))
                    Inherit(ZALBENEX_Application.AllSprinklers()[spr]);
            }
        }

        /// <summary>
        /// ID must split into at least three parts; e.g. A_B_C_30 gives Manufacturer A, Model B and
        /// Nozzle C, and the pressure part is not read here.
        /// </summary>
        void ParseIdForManModNoz()
        {
            string[] spr = ID.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
            Manufacturer = spr[0];
            Model = spr[1];
            Nozzle = spr[2];
        }

        /// <summary>
        /// Unlike XDataList, has no app name entry and uses plain DXF text and real codes.
        /// </summary>
        public TypedValueList XRecordData()
        {
            TypedValueList tvl = new TypedValueList
            {
                {DxfCode.Text, ID },
                {DxfCode.Text, BlockName },
                {DxfCode.Real, Pressure },
                {DxfCode.Real, Radius },
                {DxfCode.Real, Flow },
                {DxfCode.Real, PlotSize }
            };
            return tvl;
        }

        public TypedValueList XDataList()
        {
            TypedValueList tvl = new TypedValueList
            {
                {XData.CODE_APPNAME, ZALBENEX_AppName.SPRINKLER_DEF },
                {XData.CODE_STRING, ID },
                {XData.CODE_STRING, BlockName },
                {XData.CODE_REAL, Pressure },
                {XData.CODE_REAL, Radius },
                {XData.CODE_REAL, Flow },
                {XData.CODE_REAL, PlotSize }
            };

            return tvl;
        }

        public override string ToString()
        {
            // E.g. Model M, Nozzle N, Radius 12, Flow 1.5 and Pressure 30 give M-N: 12' - 1.5 GPM
            // - 30.0 PSI.
            string desc = $"{Model}-{Nozzle}: {Radius.ToString("F0")}' - {Flow.ToString("F1")} GPM - {Pressure.ToString("F1")} PSI";
            if (ID.Contains("_Full"))
                desc += " (Full)";
            return desc;
        }

        /// <summary>
        /// Copies every property except Type.
        /// </summary>
        public void Inherit(SprinklerDefinition def)
        {
            ID = def.ID;
            Manufacturer = def.Manufacturer;
            Model = def.Model;
            Nozzle = def.Nozzle;
            BlockName = def.BlockName;
            Pressure = def.Pressure;
            Radius = def.Radius;
            Flow = def.Flow;
            PlotSize = def.PlotSize;
        }
    }

}
