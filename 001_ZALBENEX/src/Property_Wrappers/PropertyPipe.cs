/*
 * Wraps one pipe for a property grid, showing its class and nominal size under Pipe and its
 * length, diameters and roughness under Dimensions. Reads go straight to the pipe each time the
 * grid asks. Setting Pipe Class looks up the project pipe definition whose label equals the chosen
 * text and applies it in one locked transaction. It then rewrites the stored size data and label
 * and recolors the pipe. If hydraulic results are stored, it also clears them and the matching
 * sized valve.
 */
using ZALBENEX.AutoCAD_Extensions;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.Factories;
using ZALBENEX.Hydraulic;
using ZALBENEX.Irrigation;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using System;
using System.ComponentModel;

namespace ZALBENEX.Property_Wrappers
{
    public class PropertyPipe
    {
        private Pipe _pipe;

        public PropertyPipe(Pipe pipe)
        {
            _pipe = pipe;
        }

        [TypeConverter(typeof(PipeClassConverter))]
        [DisplayName("Pipe Class")]
        [Description("Class of Pipe")]
        [Category("Pipe")]
        public string PipeClass
        {
            get
            {
                string suffix = ZALBENEX_Settings.LateralSuffix;
                return _pipe.PipeClass + ": " + _pipe.NominalSize + suffix;
            }

            set
            {
                string suffix = ZALBENEX_Settings.LateralSuffix;

                foreach (var pipeDef in PipeFactory.ProjectPipes().Values)
                {
                    // The label is built as in the getter: class "A" with size "2" gives "A: 2"
                    // plus the current suffix. An unmatched value changes nothing, and each equal
                    // label is applied.
                    if ((pipeDef.PipeClass + ": " + pipeDef.NominalSize + suffix).Equals(value))
                    {
                        using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
                        {
                            // Here the pipe is colored before any hydraulic data is cleared: by
                            // size in mode 1, otherwise with color value 256.
                            _pipe.PipeDefinition = pipeDef;
                            _pipe.WritePipeSizeData();
                            _pipe.UpdateLabel();
                            //update the color if needed
                            if (ZALBENEX_Settings.ColorPipesBy == 1)
                                _pipe.ColorBySize(tr);
                            else
                                Utililty.SetColor(_pipe.ObjID, 256);

                            //clear the data if sized
                            if (XData.ReadXData(_pipe.ObjID, ZALBENEX_AppName.HYDRO_PROPS).Count > 2)
                            {
                                // More than two hydraulic XData entries means results are stored,
                                // so they are cleared along with the valve found for this pipe.
                                HydraulicLink lk = new HydraulicLink(_pipe.ObjID);
                                lk.ClearHydraulicData();
                                Irrigation.IrrigationModel.ClearSizedValve(ValveFactory.GetValveIDApp(_pipe.ObjID));
                            }

                            // Leaving the using block without this Commit discards every write
                            // above.
                            tr.Commit();
                        }
                        Active.WriteMessage("PipeDefinition Updated!");
                    }
                }               
            }
        }

        [DisplayName("Nominal Size")]
        [Description("Nominal Size")]
        [Category("Pipe")]
        public string NominalSizeProperty => _pipe.NominalSize;



        [DisplayName("Length")]
        [Description("Length")]
        [Category("Dimensions")]
        [ReadOnly(true)]
        public string DisplayLengthProperty => _pipe.Length.ToString("F2");

        /// <summary>
        /// Diameters and roughness are returned as raw doubles, so the grid shows them unformatted,
        /// unlike Length.
        /// </summary>
        [DisplayName("Inner Diameter")]
        [Description("Inner Diameter")]
        [Category("Dimensions")]
        [ReadOnly(true)]
        public double InnerDiameterProperty => _pipe.InnerDiameter;

        [DisplayName("Outer Diameter")]
        [Description("Outer Diameter")]
        [Category("Dimensions")]
        [ReadOnly(true)]
        public double OuterDiameterProperty => _pipe.OuterDiameter;

        [DisplayName("Roughness")]
        [Description("Roughness")]
        [Category("Dimensions")]
        [ReadOnly(true)]
        public double RoughnessProperty => _pipe.Roughness;
    }
}
