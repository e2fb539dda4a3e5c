using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZALBENEX.Irrigation;

namespace ZALBENEX.Forms
{
    /// <summary>
    /// Modal list of catalogue sprinklers. The ones picked are added to the drawing's sprinkler
    /// list (the ZALBENEX_SPRINKLERS dictionary, one full record per sprinkler ID), which the
    /// sprinkler palette shows once the form is closed.
    /// </summary>
    public partial class SprinklerForm : Form
    {
        #region [ Constructors ]

        public SprinklerForm(Dictionary<string, SprinklerDefinition> sprinklers)
        {
            InitializeComponent();

            // Grouped by series (manufacturer, model, pressure), then by radius and flow.
            var ordered = (sprinklers ?? new Dictionary<string, SprinklerDefinition>()).Values
                .Where(s => s.ID != null)
                .OrderBy(s => s.Manufacturer)
                .ThenBy(s => s.Model)
                .ThenBy(s => s.Pressure)
                .ThenBy(s => s.Radius)
                .ThenBy(s => s.Flow);
            this.lstSprinklers.BeginUpdate();
            foreach (var sprinkler in ordered)
            {
                this.lstSprinklers.Items.Add(sprinkler);
            }
            this.lstSprinklers.EndUpdate();
            this.btnAdd.Enabled = false;
        }

        #endregion

        #region [ Methods ]

        /// <summary>
        /// The sprinklers picked in the list.
        /// </summary>
        public List<SprinklerDefinition> SelectedSprinklers
        {
            get { return this.lstSprinklers.SelectedItems.Cast<SprinklerDefinition>().ToList(); }
        }

        #endregion

        #region [ Event Handlers ]

        private void lstSprinklers_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.btnAdd.Enabled = this.lstSprinklers.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Writes each picked sprinkler as a six-value record, the form DWGSprinklers reads as a
        /// full definition; an existing record of the same ID is replaced.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            foreach (var sprinkler in this.SelectedSprinklers)
            {
                Active.AddXrecordToNamedDictionary("ZALBENEX_SPRINKLERS", sprinkler.ID, sprinkler.XRecordData());
            }
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        #endregion
    }
}
