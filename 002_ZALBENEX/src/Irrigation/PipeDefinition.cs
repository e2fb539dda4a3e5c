/*
 * Holds one pipe size read from a tab-separated line. The columns are ID, class, inner diameter,
 * outer diameter, nominal size and roughness, in that order.
 */
using System;
using Teigha.DatabaseServices;
using System.Text.RegularExpressions;

namespace ZALBENEX.Irrigation
{
    public class PipeDefinition
    {
        public int ID { get; set; } // Primary Key
        public string PipeClass { get; set; }
        public string NominalSize { get; set; }
        public double InnerDiameter { get; set; }
        public double OuterDiameter { get; set; }
        public double Roughness { get; set; }

        public PipeDefinition(string textline)
        {
            //          ID	Material	ID	OD	Vendor Spec	    Roughness

            string[] fields = textline.Split(new string[] { "\t" }, StringSplitOptions.RemoveEmptyEntries);
            ID = -1;
            // The split drops empty fields, so every column must hold a value or later ones shift
            // left. A first field with no digit, such as a header, leaves ID at -1 and the other
            // properties unset.
            if (Regex.IsMatch(fields[0], @"\d"))
            {
                ID = int.Parse(fields[0]);
                PipeClass = fields[1];
                InnerDiameter = double.Parse(fields[2]);
                OuterDiameter = double.Parse(fields[3]);
                NominalSize = fields[4];
                Roughness = double.Parse(fields[5]);
            }
        }

        /// <summary>
        /// Shows the nominal size followed by the configured lateral suffix.
        /// </summary>
        public override string ToString()
        {
            string suffix = ZALBENEX_Settings.LateralSuffix;
            return (this.NominalSize + suffix);
        }
    }
}
