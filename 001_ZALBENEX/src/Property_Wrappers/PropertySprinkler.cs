/*
 * Presents one sprinkler in a property grid. Catalog data and design values come from the
 * sprinkler itself, and derived values such as area and precipitation rate are shown under
 * Calculated. Pressure and elevation come from its hydraulic node. The constructor decides whether
 * that node exists by reading the sprinkler's node XData value, and without a node those two
 * properties show "NA". Numbers are returned as strings with one or two decimals.
 */
using System.ComponentModel;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.Hydraulic;
using ZALBENEX.Irrigation;

namespace ZALBENEX.Property_Wrappers
{
    public class PropertySprinkler
    {
        private Sprinkler _spk;
        /// <summary>
        /// Stays null when the sprinkler has no node data; CalculatedPressure and Elevation check
        /// it before use.
        /// </summary>
        private SprinklerNode _node;

        //property browser properties

        [DisplayName("Manufacture")]
        [Description("Manufacture")]
        [Category("Sprinkler")]
        public string ManufactureProperty => _spk.Manufacturer;

        [DisplayName("Model")]
        [Description("Model")]
        [Category("Sprinkler")]
        public string ModelProperty => _spk.Model;


        [DisplayName("Nozzle")]
        [Description("Nozzle")]
        [Category("Sprinkler")]
        public string NozzleProperty => _spk.Nozzle;


        [DisplayName("Design Pressure")]
        [Description("Design Pressure")]
        [Category("Sprinkler")]
        public string DesignPressure => _spk.Pressure.ToString("F1");


        [DisplayName("Design Flow")]
        [Description("Design Flow")]
        [Category("Sprinkler")]
        public string DesignFlow => _spk.Flow.ToString("F2");


        [DisplayName("Design Radius")]
        [Description("Design Radius")]
        [Category("Sprinkler")]
        public string DesignRadius => _spk.Radius.ToString("F2");


        [DisplayName("Adjusted Radius")]
        [Description("Adjusted Radius")]
        [Category("Calculated")]
        public string AdjustedRadius => _spk.AdjustedRadius.ToString("F2");

        [DisplayName("Area")]
        [Description("Area of Coverage")]
        [Category("Calculated")]
        public string Area
        {
            get
            {
                // An area of exactly zero is treated as not yet computed, so the first read
                // calculates it on the sprinkler and later reads reuse that value.
                if (_spk.Area.Equals(0))
                    _spk.CalculateArea();
                return _spk.Area.ToString("F2");
            }
        }


        [DisplayName("Individual Precipitation Rate")]
        [Category("Calculated")]
        [Description("Precip rate for this individual sprinkler, not zone precip rate.")]
        public string PrecipRate => _spk.PrecipRate.ToString("F2");

        [DisplayName("Calculated Pressure")]
        [Description("Calculated Pressure")]
        [Category("Calculated")]
        public string CalculatedPressure
        {
            get
            {
                string s = "NA";
                if (_node != null)
                    s = _node.Pressure.ToString("F2");
                return s;
            }
        }

        [DisplayName("Elevation")]
        [Description("Elevation")]
        [Category("Hydraulics")]
        public string Elevation
        {
            get
            {
                string s = "NA";
                if (_node != null)
                    s = _node.Elevation.ToString("F2");
                return s;
            }
        }

        public PropertySprinkler(Sprinkler spk)
        {
            _spk = spk;

            // A stored value of -99.9 means no node data, so _node stays null; any other value
            // builds a node from the sprinkler.
            if (!XData.ReadFloat(_spk.ObjID, ZALBENEX_AppName.SPRINKLERNODE).Equals(-99.9))
            {
                _node = new SprinklerNode(_spk);
            }
        }
    }
}
