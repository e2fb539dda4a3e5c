/*
 * Holds one valve type, with its ID, description, block name, plot size and attribute. It is built
 * either from a tab-separated table row or from an Xrecord's typed values, and it is written back
 * as Xrecord data or as XData tagged with an application name. Every form keeps the same field
 * order: ID, description, block name, plot size, attribute.
 */
using System;

using Autodesk.AutoCAD.DatabaseServices;

using ZALBENEX.AutodeskUtility;

namespace ZALBENEX.Irrigation
{
    public class ValveDefinition
    {
        public int ID { get; set; }
        public string Description { get; set; }
        public string Blockname { get; set; }
        public double Plotsize { get; set; }
        public string Attribute { get; set; }

        // constructor from editable table
        public ValveDefinition(string textLine)
        {
            ID = -1; // default
            // StringSplitOptions.None keeps empty fields, so the columns stay in place; for
            // example, "3\t\tGV\t1.0" gives an empty Description and Blockname "GV".
            string[] items = textLine.Split(new string[] { "\t" }, StringSplitOptions.None);
            // A first field with no digit, such as a header row, leaves ID at -1 and the other
            // properties unset.
            if (System.Text.RegularExpressions.Regex.IsMatch(items[0], "\\d"))
            {
                // there is a digit here
                ID = int.Parse(items[0]);
                Description = items[1];
                Blockname = items[2];
                Plotsize = double.Parse(items[3]);
                // The attribute column is optional, and Attribute stays null when it is missing.
                if (items.Length > 4)
                {
                    Attribute = items[4];
                }
            }
        }

        public ValveDefinition(Xrecord xrec)
        {
            TypedValueList TVL = (TypedValueList)xrec.Data;
            InheritTVL(TVL);
        }

        private void InheritTVL(TypedValueList data)
        {
            // Values are read by position, in the order XRecordData writes them.
            ID = int.Parse(data[0].Value.ToString());
            Description = data[1].Value.ToString();
            Blockname = data[2].Value.ToString();
            Plotsize = Double.Parse(data[3].Value.ToString());
            Attribute = data[4].Value.ToString();
  
        }

        public TypedValueList XRecordData()
        {
            TypedValueList data = new TypedValueList();

            data.Add((int)DxfCode.Int16, ID);
            data.Add((int)DxfCode.Text, Description);
            data.Add((int)DxfCode.Text, Blockname);
            data.Add((int)DxfCode.Real, Plotsize);
            data.Add((int)DxfCode.Text, Attribute);

            return data;
        }

        public TypedValueList XDataList()
        {
            TypedValueList data = new TypedValueList();

            data.Add(XData.CODE_APPNAME, ZALBENEX_AppName.VALVE_DEFINITION);
            data.Add(XData.CODE_INT, ID);
            data.Add(XData.CODE_STRING, Description);
            data.Add(XData.CODE_STRING, Blockname);
            data.Add(XData.CODE_REAL, Plotsize);
            data.Add(XData.CODE_STRING, Attribute);
  
            return data;
        }

        public override string ToString()
        {
            // For example, Blockname "GV" with Description "Gate" gives "(GV) Gate".
            return String.Format("({0}) {1}", this.Blockname, this.Description);
        }
    }

}
