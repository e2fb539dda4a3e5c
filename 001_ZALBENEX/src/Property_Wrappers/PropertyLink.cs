/*
 * Wraps a hydraulic link so a property grid can show its pipe data and hydraulic results, mostly
 * as formatted strings grouped by category. Most properties read through to the link's pipe, or to
 * its upstream and downstream nodes, each time the grid asks. The Pipe Class setter is the only
 * path that changes the drawing. It finds the project pipe definition whose label equals the
 * chosen text and applies it inside one locked transaction. It then rewrites the stored size data
 * and label, clears any stored hydraulic results and sized valve, and recolors the pipe.
 */
using ZALBENEX.AutoCAD_Extensions;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.Factories;
using ZALBENEX.Hydraulic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using System;
using System.ComponentModel;

namespace ZALBENEX.Property_Wrappers
{
    public class PropertyLink
    {
        private HydraulicLink _link;

        public PropertyLink(HydraulicLink link)
        {
            _link = link;
        }

        /// <summary>
        /// The converter supplies labels built the same way as this getter, so a chosen entry can
        /// match one built in the setter.
        /// </summary>
        [TypeConverter(typeof(PipeClassConverter))]
        [DisplayName("Pipe Class")]
        [Description("Class of Pipe")]
        [Category("Pipe")]
        public string PipeClass
        {
            get
            {
                string suffix = ZALBENEX_Settings.LateralSuffix;
                return _link.Pipe.PipeClass + ": " + _link.Pipe.NominalSize + suffix;
            }

            set
            {
                string suffix = ZALBENEX_Settings.LateralSuffix;

                foreach (var pipeDef in PipeFactory.ProjectPipes().Values)
                {
                    // Matching is exact string equality. If nothing matches, nothing changes and
                    // no message is written. The loop does not stop at a match, so every
                    // definition with an equal label is applied in turn, each in its own
                    // transaction.
                    if ((pipeDef.PipeClass + ": " + pipeDef.NominalSize + suffix).Equals(value))
                    {
                        // All writes below share this transaction and count only once Commit runs;
                        // an exception before it leaves them uncommitted.
                        using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
                        {
                            _link.Pipe.PipeDefinition = pipeDef;
                            _link.Pipe.WritePipeSizeData();
                            _link.Pipe.UpdateLabel();

                            //update color
                            if (ZALBENEX_Settings.ColorPipesBy == 1)
                                _link.Pipe.ColorBySize(tr);

                            //clear the data if sized
                            if(XData.ReadXData(_link.Pipe.ObjID, ZALBENEX_AppName.HYDRO_PROPS).Count > 2)
                            {
                                // More than two entries in the hydraulic XData is taken to mean
                                // results are stored. A new link built from the pipe's object id
                                // clears them, and the valve found for that pipe has its sized
                                // state cleared.
                                HydraulicLink lk = new HydraulicLink(_link.Pipe.ObjID);
                                lk.ClearHydraulicData();
                                Irrigation.IrrigationModel.ClearSizedValve(ValveFactory.GetValveIDApp(_link.Pipe.ObjID));
                            }

                            //update the color if needed
                            if (ZALBENEX_Settings.ColorPipesBy == 1)
                                _link.Pipe.ColorBySize(tr);
                            else
                                Utililty.SetColor(_link.Pipe.ObjID, 256);                           

                            // Recoloring after the clear means mode 1 colors the pipe by size,
                            // while any other mode sets color value 256.
                            tr.Commit();
                        }
                        Active.WriteMessage("PipeDefinition Updated!");
                    }
                }             
            }
        }

        /// <summary>
        /// This property has no ReadOnly attribute, but it has only a getter, so the grid cannot
        /// edit it; size changes go through Pipe Class.
        /// </summary>
        [Description("Nominal Size")]
        [Category("Pipe")]
        public string NominalSize => _link.Pipe.NominalSize;

        [Description("Inner Diameter")]
        [Category("Pipe")]
        [ReadOnly(true)]
        public string InnerDiameter => _link.Pipe.InnerDiameter.ToString("F3");

        [Description("Outer Diameter")]
        [Category("Pipe")]
        [ReadOnly(true)]
        public string OuterDiameter => _link.Pipe.OuterDiameter.ToString("F3");

        [Description("Length of pipe.")]
        [Category("Pipe")]
        [ReadOnly(true)]
        public string Length => _link.Pipe.Length.ToString("F2");

        [Description("Roughness")]
        [Category("Pipe")]
        [ReadOnly(true)]
        public string Roughness => _link.Pipe.Roughness.ToString("F0");

        [Category("Hydraulics")]
        [ReadOnly(true)]
        public string Flow => _link.Flow.ToString("F2");

        [Category("Hydraulics")]
        [ReadOnly(true)]
        public string Velocity => _link.Velocity.ToString("F2");

        /// <summary>
        /// These two values are stored here and not read from the link, so they stay 0 unless
        /// something assigns them.
        /// </summary>
        [Category("Hydraulics")]
        [ReadOnly(true)]
        public double FrictionFactor { get; set; }

        [Category("Hydraulics")]
        [ReadOnly(true)]
        public double PressureLoss { get; set; }

        [Category("Hydraulics")]
        [ReadOnly(true)]
        public string StartPressure => _link.UpstreamNode.Pressure.ToString("F2");

        [Category("Hydraulics")]
        [ReadOnly(true)]
        public string EndPressure => _link.DownstreamNode.Pressure.ToString("F2");
    }
}
