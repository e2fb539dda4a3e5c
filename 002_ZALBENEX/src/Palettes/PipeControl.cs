using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZALBENEX.ControlExtensions;
using ZALBENEX.Irrigation;

namespace ZALBENEX.Palettes
{
    /// <summary>
    /// The "Pipes" tab of the tool palette: a grid of the project's pipe definitions, whose
    /// selected row IR_SetPipeSize and IR_DrawSleeve use, the pipe colouring choice, and buttons
    /// that send the pipe commands.
    /// </summary>
    public partial class PipeControl : UserControl
    {
        private Dictionary<int, PipeDefinition> _projectPipes = new Dictionary<int, PipeDefinition>();

        /// <summary>
        /// True while InitColorCombo sets the combo, so the setting is not written back.
        /// </summary>
        private bool _initializingColor;

        public PipeControl()
        {
            InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// The project's pipe definitions, keyed by pipe ID; RefreshPipeTypes shows them.
        /// </summary>
        public Dictionary<int, PipeDefinition> ProjectPipes
        {
            set { this._projectPipes = value ?? new Dictionary<int, PipeDefinition>(); }
        }

        /// <summary>
        /// The pipe of the selected row, or null when the grid is empty or no row is selected.
        /// </summary>
        public PipeDefinition selectedPipeDef
        {
            get
            {
                if (this.grdPipes.SelectedRows.Count > 0)
                    return this.grdPipes.SelectedRows[0].Tag as PipeDefinition;
                return null;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Refills the grid from the project pipes, in class then inner diameter order, keeping
        /// the selected pipe when it is still there; otherwise the first row is selected, as the
        /// grid itself does when it is shown.
        /// </summary>
        public void RefreshPipeTypes()
        {
            int selectedID = this.selectedPipeDef?.ID ?? int.MinValue;

            this.grdPipes.Rows.Clear();
            foreach (var pipe in this._projectPipes.Values.OrderBy(p => p.PipeClass).ThenBy(p => p.InnerDiameter))
            {
                int index = this.grdPipes.Rows.Add(pipe.ID, pipe.PipeClass, pipe.NominalSize, pipe.InnerDiameter);
                this.grdPipes.Rows[index].Tag = pipe;
            }
            this.grdPipes.ClearSelection();
            this.grdPipes.SelectRowOrFirst(row => ((PipeDefinition)row.Tag).ID == selectedID);
        }

        /// <summary>
        /// Shows the drawing's pipe colouring (ColorPipesBy: 0 by layer, 1 by size).
        /// </summary>
        public void InitColorCombo()
        {
            this._initializingColor = true;
            try
            {
                int colorBy = ZALBENEX_Settings.ColorPipesBy;
                // A stored value the combo does not offer shows as "By Layer".
                if (colorBy < 0 || colorBy >= this.cboPipeColor.Items.Count)
                    colorBy = 0;
                this.cboPipeColor.SelectedIndex = colorBy;
            }
            finally
            {
                this._initializingColor = false;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Stores the user's choice in the drawing; new pipes are coloured by it.
        /// </summary>
        private void cboPipeColor_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this._initializingColor || this.cboPipeColor.SelectedIndex < 0)
                return;
            ZALBENEX_Settings.ColorPipesBy = this.cboPipeColor.SelectedIndex;
        }

        /// <summary>
        /// The trailing space acts as Enter; the command runs after this handler returns.
        /// </summary>
        private void btnLateral_Click(object sender, EventArgs e)
        {
            // Run in the BricsCAD Command Line
            Active.Document.SendStringToExecute("IR_DrawLateral ", true, false, false);
        }

        private void btnMainline_Click(object sender, EventArgs e)
        {
            Active.Document.SendStringToExecute("IR_DrawMainline ", true, false, false);
        }

        private void btnSetPipeSize_Click(object sender, EventArgs e)
        {
            Active.Document.SendStringToExecute("IR_SetPipeSize ", true, false, false);
        }

        private void btnLabelPipe_Click(object sender, EventArgs e)
        {
            Active.Document.SendStringToExecute("IR_LabelPipe ", true, false, false);
        }

        #endregion
    }
}
