using System;
using System.ComponentModel;
using System.Linq;
using ZALBENEX.Hydraulic;
using ZALBENEX.Factories;
using ZALBENEX.Irrigation;
using ZALBENEX.AutoCAD_Extensions;

namespace ZALBENEX.Property_Wrappers
{
    /// <summary>
    /// Grid wrapper for a hydraulic link that shows pipe data and hydraulic results and lets the
    /// user change the pipe's class and size.
    /// </summary>
    public class PropertyLink
    {
        #region private variables

        private HydraulicLink _link;


        #endregion
        public PropertyLink(HydraulicLink link)
        {
            _link = link;
        }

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
                // Built in the same form as the converter's list, so the current value shows up as
                // one of its entries.
                return _link.Pipe.PipeClass + ": " + _link.Pipe.NominalSize + suffix;
            }
            set
            {
                //Get Pipe Size with suffix determined by the user
                var suffix = ZALBENEX_Settings.LateralSuffix;

                //Determine which size they selected from the list given
                foreach (var ht in PipeFactory.ProjectPipes().Values)
                {
                    // A value that matches no entry changes nothing, and a duplicate label applies
                    // each matching definition in turn, so the last one wins.
                    if ((ht.PipeClass + ": " + ht.NominalSize + suffix).Equals(value))
                    {
                        //Start locked transaction for thread safety
                        using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
                        {
                            //Set Values
                            _link.Pipe.PipeDefinition = ht;
                            //Write Data
                            _link.Pipe.WritePipeSizeData();

                            // The label is redrawn after the size data is written, so it shows the
                            // new size.
                            _link.Pipe.UpdateLabel();

                            //Make sure to update the entity color based on the setting
                            if (ZALBENEX_Settings.ColorPipesBy == 1)
                            {
                                _link.Pipe.ColorBySize(tr);
                            }

                            //Check to see if there is hydraulic data on this link, if so remove it
                            if (AutodeskUtility.XData.ReadXData(_link.Pipe.ObjID, AutodeskUtility.ZALBENEX_AppName.HYDRO_PROPS).Count > 2)
                            {
                                //Have data, create a hydraulic link
                                HydraulicLink hl = new HydraulicLink(_link.Pipe.ObjID);
                                //Clear data on it
                                hl.ClearHydraulicData();

                                //remove the sized valve from the project
                                IrrigationModel.ClearSizedValve(ValveFactory.GetValveIDApp(_link.Pipe.ObjID));

                            }

                            //Check to see what the preference is for coloring - default to AI color cuz default is clear data
                            if (ZALBENEX_Settings.ColorPipesBy == 1)
                            {
                                //Make sure to update the entity color
                                _link.Pipe.ColorBySize(tr);
                            }
                            else
                            {
                                //Color this bad boy back to default.
                                Utililty.SetColor(_link.Pipe.ObjID, 256);
                            }

                            // Without the commit the colour change made through the transaction is
                            // dropped.
                            tr.Commit();
                        }

                        Active.WriteMessage("PipeDefinition Updated!");
                    }
                }
            }
        }

        //No Setter, so it functions like a readonly prop

        [Description("Nominal Size")]
        [Category("Pipe")]
        public string NominalSize
        {
            get { return _link.Pipe.NominalSize; }
        }


        //Dont want to be able to change either of these, so no setter


        [Description("Inner Diameter")]
        [Category("Pipe")]
        [ReadOnly(true)]
        public string InnerDiameter
        {
            // Diameters show with three decimals, length and results with two, roughness as a
            // whole number.
            get { return _link.Pipe.InnerDiameter.ToString("F3"); }
        }

        [Description("Outer Diameter")]
        [Category("Pipe")]
        [ReadOnly(true)]
        public string OuterDiameter
        {
            get { return _link.Pipe.OuterDiameter.ToString("F3"); }
        }

        [Description("Length of pipe.")]
        [Category("Pipe")]
        [ReadOnly(true)]
        public string Length
        {
            get { return _link.Pipe.Length.ToString("F2"); }
        }
        [Description("Roughness")]
        [Category("Pipe")]
        [ReadOnly(true)]
        public string Roughness
        {
            get { return _link.Pipe.Roughness.ToString("F0"); }
        }

        [Category("Hydraulics")]
        [ReadOnly(true)]
        public string Flow
        {
            get { return _link.Flow.ToString("F2"); }
        }
        [Category("Hydraulics")]
        [ReadOnly(true)]
        public string Velocity
        {
            get { return _link.Velocity.ToString("F2"); }
        }
        [Category("Hydraulics")]
        [ReadOnly(true)]
        public double FrictionFactor
        {
            // Plain auto properties that nothing here sets, so they show 0.
            get;
            set;
        }
        [Category("Hydraulics")]
        [ReadOnly(true)]
        public double PressureLoss
        {
            get;
            set;
        }

        [Category("Hydraulics")]
        [ReadOnly(true)]
        public string StartPressure
        {
            // Reads the pressures of the end nodes, so both nodes must be set on the link.
            get { return _link.UpstreamNode.Pressure.ToString("F2"); }
        }

        [Category("Hydraulics")]
        [ReadOnly(true)]
        public string EndPressure
        {
            get { return _link.DownstreamNode.Pressure.ToString("F2"); }
        }

        #endregion
    }
}
