using System;
using System.Text.RegularExpressions;

namespace ZALBENEX.Irrigation
{
    /// <summary>
    /// One row of the pipe data table, filled from a tab-separated line.
    /// </summary>
    public class PipeDefinition
    {
        //Handle the tab-delimited data table
        public int ID { get; set; }
        // Class of Pipe (Class200 | SCHD40 | PolyPressure, etc
        public string PipeClass { get; set; }
        // String label: e.g. "2 Inch"
        public string NominalSize { get; set; }
        //Straight float Diameter in inches
        public double InnerDiameter { get; set; }
        public double OuterDiameter { get; set; }
        // Pipe friction value
        public double Roughness { get; set; }


        //Constructor
        public PipeDefinition(string textline)
        {
            // Empty fields are dropped, so a blank column shifts later values left.
            string[] items = textline.Split(new string[] { "\t" }, StringSplitOptions.RemoveEmptyEntries);
            ID = -1; //default

            // A line whose first field has no digit, such as a header, keeps ID -1 and other
            // fields unset.
            if (Regex.IsMatch(items[0], "\\d"))
            {
                // there is a digit here
                ID = int.Parse(items[0]);
                PipeClass = items[1];
                InnerDiameter = double.Parse(items[2]);
                OuterDiameter = double.Parse(items[3]);
                NominalSize = items[4];
                Roughness = double.Parse(items[5]);
            }

        }
        //An override to print the drawn string as the nominal Size
        public override string ToString()
        {
            // The printed label is the size followed by the lateral suffix setting.
            string suffix = ZALBENEX_Settings.LateralSuffix;           //overridable
            return NominalSize + suffix;
        }
    }

}
