/*
 * Describes one sprinkler head type by manufacturer, model, nozzle, pressure, radius, flow, block
 * name and plot size, and converts it to and from a tab-separated text line, XData and XRecord
 * value lists. The text path builds the ID by joining manufacturer, model, nozzle and pressure
 * with underscores. The value-list path stores only the ID and recovers the first three parts from
 * it through ParseIdForManModNoz. The block-reference constructor prefers definition XData on the
 * block's definition record and otherwise looks the sprinkler name up in two catalogs.
 */
using System;

using ZALBENEX.AutodeskUtility;
using ZALBENEX.Factories;

using Teigha.Geometry;
using Teigha.DatabaseServices;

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

        public string Series
        {
            // Example: manufacturer M, model R and pressure 30 give M_R_30; the nozzle is left
            // out, so all nozzles of one model and pressure share a series.
            get { return string.Format("{0}_{1}_{2}", Manufacturer, Model, Pressure); }
        }

        public SprinklerDefinition(String textLine)
        {
            // Empty entries are removed, so a blank column between two tabs shifts the later
            // fields left, and the line then usually fails the eight-field check.
            String[] fields = textLine.Split(new string[] { "\t" }, StringSplitOptions.RemoveEmptyEntries);
            ImportFields(fields);
        }
        private void ImportFields(String[] fields)
        {
            // Lines with any other field count, or whose first field contains //, leave every
            // property at its default. Example: M, R, N, 30, 15, 2.5, BLK, 1 gives ID M_R_N_30
            // with pressure 30 and flow 2.5. The pressure text enters the ID unchanged, so 30.0
            // yields M_R_N_30.0. Double.Parse follows the current culture and throws on
            // non-numeric text.
            if (fields.Length == 8 && !fields[0].Contains("//"))
            {
                ID = fields[0] + "_" + fields[1] + "_" + fields[2] + "_" + fields[3];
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

        public SprinklerDefinition(string[] fields)
        {
            ImportFields(fields);
        }

        /// <summary> This Constructor creates and inherits properties from the CAD TypedValueList Object
        /// having the "tvl.Count = 6" it is Used when you need properties but are not reading XData</summary>
        public SprinklerDefinition(TypedValueList tvl)
        {
            ID = "";
            InheritTVL(tvl);
        }

        private void InheritTVL(TypedValueList tvl)
        {

            // Expects exactly the six entries of XRecordData in that order; any other count
            // changes nothing.
            if (tvl.Count == 6)
            {
                ID = tvl[0].Value.ToString();
                // The ID must split into at least three underscore-separated parts or the indexing
                // fails; a manufacturer or model containing an underscore would shift the parts.
                ParseIdForManModNoz();
                BlockName = tvl[1].Value.ToString();
                Pressure = (Double)tvl[2].Value;
                Radius = (Double)tvl[3].Value;
                Flow = (Double)tvl[4].Value;
                PlotSize = (Double)tvl[5].Value;
            }
        }

        /// <summary>
        /// This constructor creates a new Sprinkler Class containing the definition of the block reference given as the only parameter.
        /// </summary>
        public SprinklerDefinition(ObjectId blockRefID, Transaction tr)
        {
            BlockReference br = tr.GetObject(blockRefID, OpenMode.ForRead) as BlockReference;

            // Definition XData is read from the block's definition record, not from the reference,
            // so every reference of that block shares it.
            TypedValueList valueList = XData.ReadXData(br.BlockTableRecord, ZALBENEX_AppName.SPRINKLER_DEF);

            if (valueList.Count > 1)
            {
                // The first entry is the application name written by XDataList; removing it leaves
                // the six values InheritTVL expects.
                valueList.RemoveAt(0);
                InheritTVL(valueList);
            }
            else
            {
                string sprinklerName = XData.ReadString(blockRefID, ZALBENEX_AppName.SPRINKLER);

                // An object with no sprinkler name keeps every property unset.
                if (sprinklerName.Length == 0) { return; }

                // Both catalogs are consulted; when the name is in both, the second Inherit
                // overwrites the first, so the AllSprinklers entry wins. If neither catalog has
                // the name, the properties stay unset.
                if (SprinklerFactory.DWGSprinklers().ContainsKey(sprinklerName))
                {
                    Inherit(SprinklerFactory.DWGSprinklers()[sprinklerName]);
                }
                if (sprinklerName.Length > 0 && ZALBENEX_Application.AllSprinklers().ContainsKey(sprinklerName))
                {
                    Inherit(ZALBENEX_Application.AllSprinklers()[sprinklerName]);
                }
            }

            return;
        }

        private void ParseIdForManModNoz()
        {
            string[] id = ID.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
            Manufacturer = id[0];
            Model = id[1];
            Nozzle = id[2];
        }

        public TypedValueList XRecordData()
        {
            // Holds the same six values as XDataList but without the application-name entry, using
            // plain DXF text and real codes.
            return new TypedValueList
            {
                new TypedValue((int)DxfCode.Text, ID),
                new TypedValue((int) DxfCode.Text, BlockName),
                new TypedValue((int)DxfCode.Real, Pressure),
                new TypedValue((int)DxfCode.Real, Radius),
                new TypedValue((int)DxfCode.Real, Flow),
                new TypedValue((int)DxfCode.Real, PlotSize)
            };
        }
        /// <remarks>This XData is written to a Sprinkler Block Reference Instance</remarks>
        public TypedValueList XDataList()
        {
            return new TypedValueList
            {
                new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.SPRINKLER_DEF),
                new TypedValue(XData.CODE_STRING, ID),
                new TypedValue(XData.CODE_STRING, BlockName),
                new TypedValue(XData.CODE_REAL, Pressure),
                new TypedValue(XData.CODE_REAL, Radius),
                new TypedValue(XData.CODE_REAL, Flow),
                new TypedValue(XData.CODE_REAL, PlotSize)
            };
        }

        public override string ToString()
        {
            // Example: model R, nozzle N, radius 15.4, flow 2.5 and pressure 30 give R-N: 15' -
            // 2.5 GPM - 30.0 PSI.
            string name = string.Format("{0}-{1}: {2}\' - {3} GPM - {4} PSI", Model, Nozzle, Radius.ToString("F0"), Flow.ToString("F1"), Pressure.ToString("F1"));
            if (ID.Contains("_Full"))
            {
                name += " (Full)";
            }
            return name;
        }

        public void Inherit(SprinklerDefinition def)
        {
            // Copies the nine definition values; Type is not copied.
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
