using System;
using System.ComponentModel;
using System.Linq;
using ZALBENEX.Irrigation;
using ZALBENEX.Factories;
using ZALBENEX.AutoCAD_Extensions;
namespace ZALBENEX.Property_Wrappers
{
    /// <summary>
    /// Grid wrapper for a single pipe with the same class editor as PropertyLink.
    /// </summary>
    public class PropertyPipe
    {
        #region private variables
        private Pipe _pipe;

        #endregion

        #region constructor
        public PropertyPipe(Pipe pipe)
        {
            _pipe = pipe;
        }
        #endregion

        #region public interfaces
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
                //Get Pipe Size with suffix determined by the user
                var suffix = ZALBENEX_Settings.LateralSuffix;
                //Determine which size they selected from the list given
                foreach (var ht in PipeFactory.ProjectPipes().Values)
                {
                    // This must match the converter's entry text exactly, suffix included.
                    if ((ht.PipeClass + ": " + ht.NominalSize + suffix).Equals(value))
                    {
                        //Start locked transaction for thread safety
                        using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
                        {
                            //Set Values
                            _pipe.PipeDefinition = ht;
                            //Write Data
                            _pipe.WritePipeSizeData();

                            _pipe.UpdateLabel();

                            //Make sure to update the entity color based on the setting
                            if (ZALBENEX_Settings.ColorPipesBy == 1)
                            {
                                // Coloured before stale results are cleared; with any other
                                // setting the pipe goes back to colour 256.
                                _pipe.ColorBySize(tr);
                            }
                            else
                            {
                                //Color this bad boy back to default
                                Utililty.SetColor(_pipe.ObjID, 256);
                            }


                            //Check to see if there is hydraulic data on this link, if so remove it
                            if (AutodeskUtility.XData.ReadXData(_pipe.ObjID, AutodeskUtility.ZALBENEX_AppName.HYDRO_PROPS).Count > 2)
                            {
                                //Have data, create a hydraulic link
                                ZALBENEX.Hydraulic.HydraulicLink hl = new ZALBENEX.Hydraulic.HydraulicLink(_pipe.ObjID);
                                //Clear data on it
                                hl.ClearHydraulicData();

                                //remove the sized valve from the project
                                IrrigationModel.ClearSizedValve(ValveFactory.GetValveIDApp(_pipe.ObjID));

                            }


                            // Label, colour and cleared results are kept only if this commit runs.
                            tr.Commit();
                        }

                        Active.WriteMessage("PipeDefinition Updated!");
                    }
                }
            }
        }

        //No Setter, so it functions like a readonly prop
        [DisplayName("Nominal Size")]
        [Description("Nominal Size")]
        [Category("Pipe")]
        public string NominalSizeProperty
        {
            get { return _pipe.NominalSize; }
        }


        //Dont want to be able to change either of these, so no setter
        [DisplayName("Length")]
        [Description("Length")]
        [Category("Dimensions")]
        [ReadOnly(true)]
        public string DisplayLengthProperty
        {
            get { return _pipe.Length.ToString("F2"); }
        }

        [DisplayName("Inner Diameter")]
        [Description("Inner Diameter")]
        [Category("Dimensions")]
        [ReadOnly(true)]
        public double InnerDiameterProperty
        {
            // Unlike PropertyLink, these stay numbers, so the grid formats them itself.
            get { return _pipe.InnerDiameter; }
        }

        [DisplayName("Outer Diameter")]
        [Description("Outer Diameter")]
        [Category("Dimensions")]
        [ReadOnly(true)]
        public double OuterDiameterProperty
        {
            get { return _pipe.OuterDiameter; }
        }

        [DisplayName("Roughness")]
        [Description("Roughness")]
        [Category("Dimensions")]
        [ReadOnly(true)]
        public double RoughnessProperty
        {
            get { return _pipe.Roughness; }
        }

        #endregion

    }
}
