using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZALBENEX.Factories;
using ZALBENEX.Irrigation;

namespace ZALBENEX.Palettes
{
    /// <summary>
    /// The "Sprinklers" tab of the tool palette: the drawing's sprinkler list, whose selection the
    /// placing commands read, and buttons that send those commands.
    /// </summary>
    public partial class SprinklerControl : UserControl
    {
        /// <summary>
        /// The drawing's sprinklers, keyed by sprinkler ID, as last given by SetSprinklerList.
        /// </summary>
        private Dictionary<string, SprinklerDefinition> _sprinklers = new Dictionary<string, SprinklerDefinition>();

        public SprinklerControl()
        {
            InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// The sprinkler selected in the list, or null when the list is empty.
        /// </summary>
        public SprinklerDefinition SelSprinkler
        {
            get { return this.lstSprinklers.SelectedItem as SprinklerDefinition; }
        }

        /// <summary>
        /// Whether placed sprinklers get a check arc of their radius.
        /// </summary>
        public bool ShowCheckArcs
        {
            get { return this.chkShowCheckArcs.Checked; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Keeps the drawing's sprinkler list; RefreshControls shows it.
        /// </summary>
        public void SetSprinklerList(Dictionary<string, SprinklerDefinition> sprinklers)
        {
            this._sprinklers = sprinklers ?? new Dictionary<string, SprinklerDefinition>();
        }

        /// <summary>
        /// Refills the list, ordered by radius then flow as the Q/A series steps, keeping the
        /// selected sprinkler when it is still in the drawing; otherwise the first one is selected.
        /// </summary>
        public void RefreshControls()
        {
            string selectedID = this.SelSprinkler?.ID;

            this.lstSprinklers.BeginUpdate();
            this.lstSprinklers.Items.Clear();
            foreach (var sprinkler in this._sprinklers.Values.OrderBy(s => s.Radius).ThenBy(s => s.Flow))
            {
                this.lstSprinklers.Items.Add(sprinkler);
            }
            this.lstSprinklers.EndUpdate();

            if (this.lstSprinklers.Items.Count == 0)
                return;

            int index = 0;
            for (int i = 0; i < this.lstSprinklers.Items.Count; i++)
            {
                if (((SprinklerDefinition)this.lstSprinklers.Items[i]).ID == selectedID)
                {
                    index = i;
                    break;
                }
            }
            this.lstSprinklers.SelectedIndex = index;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The trailing space acts as Enter; the command runs after this handler returns.
        /// </summary>
        private void btnInsert_Click(object sender, EventArgs e)
        {
            // Run in the BricsCAD Command Line
            Active.Document.SendStringToExecute("IR_InsSprinkler ", true, false, false);
        }

        private void btnMeander_Click(object sender, EventArgs e)
        {
            Active.Document.SendStringToExecute("IR_MeanderLayout ", true, false, false);
        }

        private void btnPolylineLayout_Click(object sender, EventArgs e)
        {
            Active.Document.SendStringToExecute("IR_PolylineLayout ", true, false, false);
        }

        private void btnSwap_Click(object sender, EventArgs e)
        {
            Active.Document.SendStringToExecute("IR_SwapSprinkler ", true, false, false);
        }

        /// <summary>
        /// Opens the catalogue form to add sprinklers to the drawing; SprinklerForm refreshes this
        /// list when the form closes.
        /// </summary>
        private void btnAddSprinklers_Click(object sender, EventArgs e)
        {
            SprinklerFactory.SprinklerForm();
        }

        #endregion
    }
}
