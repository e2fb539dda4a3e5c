/*
 * Adds the node's elevation, as a two-decimal string, to a hydraulic node for display.
 */
using System.ComponentModel;
using ZALBENEX.Hydraulic;

namespace ZALBENEX.Property_Wrappers
{
    class PropertyNode : HydraulicNode
    {
        [Description("Elevation")]
        [Category("Hydraulic Node")]
        public string NodeElevation
        {
            get { return Elevation.ToString("F2"); }
        }
    }
}
