/*
 * Describes a valve type by ID, description, block name, plot size and attribute. It moves this
 * data between a tab-separated text line, an Xrecord and XData. XRecordData and the Xrecord
 * constructor use the same five-value order, and XDataList puts the same fields after a leading
 * app-name entry.
 */
using System;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using System.Text.RegularExpressions;

using ZALBENEX.AutodeskUtility;

namespace ZALBENEX.Irrigation
{
    //ID	Description	            Blockname	                    Plotsize	Attribute

    public class ValveDefinition
    {
        public int ID { get; set; }
        public string Description { get; set; }
        public string Blockname { get; set; }
        public double Plotsize { get; set; }
        public string Attribute { get; set; }

        public ValveDefinition(string textLine)
        {
            ID = -1;
            // The split keeps empty fields, so columns stay in place even when one is blank; the
            // attribute column may be missing entirely.
            var pieces = textLine.Split(new string[] { "\t" }, StringSplitOptions.None);
            // A first field with no digit, such as a header line, leaves ID at -1 and the other
            // properties unset.
            if (Regex.IsMatch(pieces[0], @"\d"))
            {
                ID = int.Parse(pieces[0]);
                Description = pieces[1];
                Blockname = pieces[2];
                Plotsize = double.Parse(pieces[3]);
                if (pieces.Length > 4) Attribute = pieces[4];
            }
        }

        public ValveDefinition(Xrecord xrec)
        {
            TypedValueList realdata = (TypedValueList)xrec.Data;
            InheritTVL(realdata);
        }

        /// <summary>
        /// Reads the values by position and parses them through ToString. The data must hold at
        /// least five entries, in the order XRecordData writes them.
        /// </summary>
        private void InheritTVL(TypedValueList data)
        {
            this.ID = int.Parse(data[0].Value.ToString());
            this.Description = data[1].Value.ToString();
            this.Blockname = data[2].Value.ToString();
            this.Plotsize = double.Parse(data[3].Value.ToString());
            this.Attribute =  data[4].Value.ToString();
        }

        public TypedValueList XRecordData()
        {
            return new TypedValueList(new TypedValue[]
            {
                new TypedValue((int)DxfCode.Int16, this.ID),
                new TypedValue((int)DxfCode.Text, this.Description),
                new TypedValue((int)DxfCode.Text, this.Blockname),
                new TypedValue((int)DxfCode.Real, this.Plotsize),
                new TypedValue((int)DxfCode.Text, this.Attribute)
            });
        }

        public TypedValueList XDataList()
        {
            return new TypedValueList(new TypedValue[]
            {
                new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.VALVE_DEFINITION),
                new TypedValue(XData.CODE_INT, ID),
                new TypedValue(XData.CODE_STRING, Description),
                new TypedValue(XData.CODE_STRING, Blockname),
                new TypedValue(XData.CODE_REAL, Plotsize),
                new TypedValue(XData.CODE_STRING, Attribute)
            });
        }

        /// <summary>
        /// E.g. block name VLV with description Gate gives "(VLV) Gate".
        /// </summary>
        public override string ToString()
        {
            return string.Format("({0}) {1}", Blockname, Description);
        }
    }
}
