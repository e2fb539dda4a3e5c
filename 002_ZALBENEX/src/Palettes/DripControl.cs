using System;
using System.Windows.Forms;

namespace ZALBENEX.Palettes
{
    /// <summary>
    /// The "Drip" tab of the tool palette: buttons that send the drip commands.
    /// </summary>
    public partial class DripControl : UserControl
    {
        public DripControl()
        {
            InitializeComponent();
        }

        #region Event Handlers

        /// <summary>
        /// The trailing space acts as Enter; the command runs after this handler returns.
        /// </summary>
        private void btnPolyPipe_Click(object sender, EventArgs e)
        {
            // Run in the BricsCAD Command Line
            Active.Document.SendStringToExecute("IR_DrawPolyPipe ", true, false, false);
        }

        private void btnDripValve_Click(object sender, EventArgs e)
        {
            Active.Document.SendStringToExecute("IR_InsertDripValve ", true, false, false);
        }

        private void btnDripCap_Click(object sender, EventArgs e)
        {
            Active.Document.SendStringToExecute("IR_InsertDripCap ", true, false, false);
        }

        private void btnAssignDripFlows_Click(object sender, EventArgs e)
        {
            Active.Document.SendStringToExecute("IR_AssignDripFlows ", true, false, false);
        }

        #endregion
    }
}
