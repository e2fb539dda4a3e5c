using System;
using System.Windows.Forms;

namespace ZALBENEX.Palettes
{
    /// <summary>
    /// The "Miscellaneous" tab of the tool palette: buttons that send the settings, quantity, legend, analysis and about commands.
    /// </summary>
    public partial class MiscControl : UserControl
    {
        public MiscControl()
        {
            InitializeComponent();
        }

        #region Event Handlers

        /// <summary>
        /// The trailing space acts as Enter; the command runs after this handler returns.
        /// </summary>
        private void btnSettings_Click(object sender, EventArgs e)
        {
            // Run in the BricsCAD Command Line
            Active.Document.SendStringToExecute("IR_Settings ", true, false, false);
        }

        private void btnQuantify_Click(object sender, EventArgs e)
        {
            Active.Document.SendStringToExecute("IR_Quantify ", true, false, false);
        }

        private void btnLegend_Click(object sender, EventArgs e)
        {
            Active.Document.SendStringToExecute("IR_Legend ", true, false, false);
        }

        private void btnMainlineAnalysis_Click(object sender, EventArgs e)
        {
            Active.Document.SendStringToExecute("IR_MainlineAnalysis ", true, false, false);
        }

        private void btnAbout_Click(object sender, EventArgs e)
        {
            Active.Document.SendStringToExecute("IR_About ", true, false, false);
        }

        #endregion
    }
}
