using System.Windows.Forms;

namespace ZALBENEX.Palettes
{
    /// <summary>
    /// The "Properties" tab of the property palette: a property grid that PropertyEvents fills
    /// with the property wrappers of the implied selection.
    /// </summary>
    public partial class IrrigationPropertyGrid : UserControl
    {
        public IrrigationPropertyGrid()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The hosted property grid, whose SelectedObject(s) the selection handler sets.
        /// </summary>
        public PropertyGrid PropGrid()
        {
            return this.propertyGrid;
        }
    }
}
