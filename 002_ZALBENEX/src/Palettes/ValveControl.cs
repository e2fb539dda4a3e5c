using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZALBENEX.ControlExtensions;
using ZALBENEX.Irrigation;

namespace ZALBENEX.Palettes
{
    /// <summary>
    /// The "Valves" tab of the tool palette: a grid of the drawing's valve definitions, whose
    /// selected row IR_InsValve places, and buttons that send the valve commands.
    /// </summary>
    public partial class ValveControl : UserControl
    {
        private List<ValveDefinition> _valves = new List<ValveDefinition>();

        public ValveControl()
        {
            InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// The drawing's valve definitions; RefreshValveGrid shows them.
        /// </summary>
        public List<ValveDefinition> Valves
        {
            set { this._valves = value ?? new List<ValveDefinition>(); }
        }

        /// <summary>
        /// The valve of the selected row. Never null: with no row selected it is a definition with
        /// ID -1, which ValveFactory.UserInsertValve takes as "no valve selected".
        /// </summary>
        public ValveDefinition SelectedValve
        {
            get
            {
                if (this.grdValves.SelectedRows.Count > 0 && this.grdValves.SelectedRows[0].Tag is ValveDefinition valve)
                    return valve;
                return new ValveDefinition("");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Refills the grid from the valve list, ordered by ID, keeping the selected valve when it
        /// is still in the list; otherwise the first row is selected.
        /// </summary>
        public void RefreshValveGrid()
        {
            int selectedID = this.SelectedValve.ID;

            this.grdValves.Rows.Clear();
            foreach (var valve in this._valves.OrderBy(v => v.ID))
            {
                int index = this.grdValves.Rows.Add(valve.ID, valve.Description, valve.Blockname);
                this.grdValves.Rows[index].Tag = valve;
            }
            this.grdValves.ClearSelection();
            this.grdValves.SelectRowOrFirst(row => ((ValveDefinition)row.Tag).ID == selectedID);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The trailing space acts as Enter; the command runs after this handler returns.
        /// </summary>
        private void btnInsertValve_Click(object sender, EventArgs e)
        {
            // Run in the BricsCAD Command Line
            Active.Document.SendStringToExecute("IR_InsValve ", true, false, false);
        }

        private void btnController_Click(object sender, EventArgs e)
        {
            Active.Document.SendStringToExecute("IR_InsertController ", true, false, false);
        }

        private void btnNumberValves_Click(object sender, EventArgs e)
        {
            Active.Document.SendStringToExecute("IR_NumberValves ", true, false, false);
        }

        private void btnSizeValves_Click(object sender, EventArgs e)
        {
            Active.Document.SendStringToExecute("IR_SizeValves ", true, false, false);
        }

        #endregion
    }
}
