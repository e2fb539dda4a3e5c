/*
 * Wraps a sprinkler for a property grid and exposes its catalog and design data as formatted
 * read-only strings. The constructor attaches a SprinklerNode only when the sprinkler's stored
 * node value differs from -99.9. Without a node, the two node-based properties fall back to "NA".
 * Area is recalculated on read whenever it is zero.
 */
using System.ComponentModel;
using ZALBENEX.Irrigation;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.Hydraulic;

namespace ZALBENEX.Property_Wrappers
{
    public class PropertySprinkler
    {
        private Sprinkler _spk;
        /// <summary>
        /// This is null when the constructor found the -99.9 value, so CalculatedPressure and
        /// Elevation check it before every use.
        /// </summary>
        private SprinklerNode _node;

        [DisplayName("Manufacture")]
        [Description("Manufacture")]
        [Category("Sprinkler")]
        public string ManufactureProperty
        {
            get { return _spk.Manufacturer; }
        }

        [DisplayName("Model")]
        [Description("Model")]
        [Category("Sprinkler")]
        public string ModelProperty
        {
            get { return _spk.Model; }
        }

        [DisplayName("Nozzle")]
        [Description("Nozzle")]
        [Category("Sprinkler")]
        public string NozzleProperty
        {
            get { return _spk.Nozzle; }
        }


        [DisplayName("Design Pressure")]
        [Description("Design Pressure")]
        [Category("Sprinkler")]
        public string DesignPressure
        {
            // Pressure is shown with one decimal, for example 45.0, while the other numeric fields
            // here use two.
            get { return _spk.Pressure.ToString("F1"); }
        }


        [DisplayName("Design Flow")]
        [Description("Design Flow")]
        [Category("Sprinkler")]
        public string DesignFlow
        {
            get { return _spk.Flow.ToString("F2"); }
        }




        [DisplayName("Design Radius")]
        [Description("Design Radius")]
        [Category("Sprinkler")]
        public string DesignRadius
        {
            get { return _spk.Radius.ToString("F2"); }
        }

        [DisplayName("Adjusted Radius")]
        [Description("Adjusted Radius")]
        [Category("Calculated")]
        public string AdjustedRadius
        {
            get { return _spk.AdjustedRadius.ToString("F2"); }
        }

        [DisplayName("Area")]
        [Description("Area of Coverage")]
        [Category("Calculated")]
        public string Area
        {
            // A zero area triggers CalculateArea before formatting, so reading this property can
            // change the sprinkler's own area, not just the displayed text.
            get
            {
                //Check to see if it's zero
                if (_spk.Area.Equals(0.0))
                {
                    //if so, recalculate 
                    _spk.CalculateArea();
                }
                
                return _spk.Area.ToString("F2"); 
            }
        }

        [DisplayName("Individual Precipitation Rate")]
        [Description("Precip rate for this individual sprinkler, not zone precip rate.")]
        [Category("Calculated")]
        public string PrecipRate
        {
            get { return _spk.PrecipRate.ToString("F2"); }
        }

        [DisplayName("Calculated Pressure")]
        [Description("Calculated Pressure")]
        [Category("Calculated")]
        public string CalculatedPressure
        {
            get
            {
                // This is the text shown when no node was attached at construction.
                var ret = "NA";

                if(_node != null)
                {
                    ret = _node.Pressure.ToString("F2");
                }

                return ret;
            }
        }

        /// <summary>
        /// The value comes from the attached node, not the sprinkler, so it reads "NA" without one.
        /// </summary>
        [DisplayName("Elevation")]
        [Description("Elevation")]
        [Category("Hydraulics")]
        public string Elevation
        {
            get
            {
                var ret = "NA";

                if (_node != null)
                {
                    ret = _node.Elevation.ToString("F2");
                }

                return ret;
            }
        }

        /// <summary>
        /// A node added after construction stays unseen, because _node is assigned only here.
        /// </summary>
        public PropertySprinkler(Sprinkler spk)
        {
            _spk = spk;

            //Check to see if we have a node
            if(!XData.ReadFloat(spk.ObjID, ZALBENEX_AppName.SPRINKLERNODE).Equals(-99.9))
            {
                _node = new SprinklerNode(spk);
            }
        }
    }
}
