/*
 * Extends the hydraulic node with its elevation as a two-decimal string for property-grid display.
 */
using System.ComponentModel;
using ZALBENEX.Hydraulic;

namespace ZALBENEX.Property_Wrappers
{
    class PropertyNode: HydraulicNode
    {
        [Description("Elevation")]
        [Category("Hydraulic Node")]
        public string NodeElevation => Elevation.ToString("F2");
    }
}
