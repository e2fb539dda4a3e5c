/*
 * Lets the user edit the irrigation settings held in ZALBENEX_Settings, where each control's Tag
 * string is its settings key. The constructor builds the controls, then InitControls fills the six
 * pipe combos from PipeFactory.ProjectPipes() and loads every tagged control through
 * ReadControlSetting. OK writes the two colors and every control back through SaveControlSetting.
 * It then adds a layer filter named after the layer prefix to the active drawing if none exists.
 * Layer-name boxes are shown without the prefix and saved with it, and the greyed prefix labels
 * follow the prefix box as it is typed. Save as Default writes only numeric and checkbox values.
 */
using ZALBENEX.ControlExtensions;
using ZALBENEX.Factories;
using ZALBENEX.Irrigation;
using Teigha.Colors;
using Bricscad.Windows;
using System.Linq;
using System;

namespace ZALBENEX
{
    public partial class SettingsForm: System.Windows.Forms.Form
    {
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btnLateralColor;
        private System.Windows.Forms.TextBox txtLateralLayer;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblPipe;
        private System.Windows.Forms.ComboBox cmbLateralPipe;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btnMainColor;
        private System.Windows.Forms.TextBox txtMainLayer;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox cmbMainlinePipe;
        private System.Windows.Forms.NumericUpDown numMainWidth;
        private System.Windows.Forms.NumericUpDown numLatWidth;
        private System.Windows.Forms.TabPage tabPage3;
        /// <summary>
        /// ACI color index for lateral pipes, loaded from ZALBENEX_Settings.LateralColor. The color
        /// button changes it, and it is written back only when OK is pressed, so Cancel discards a
        /// new pick.
        /// </summary>
        private short lateralColor;
        /// <summary>
        /// ACI color index for mainline pipes; it is loaded, changed and written back the same way
        /// as lateralColor.
        /// </summary>
        private short mainColor;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.NumericUpDown numLatLabelHeight;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.TextBox txtMainLabelSuffix;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Button btnMainLabelColor;
        private System.Windows.Forms.TextBox txtMainLabelLayerName;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.NumericUpDown numMainLabelHeight;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.TextBox txtLateralLabelSuffix;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Button btnLateralLabelColor;
        private System.Windows.Forms.TextBox txtLateralLabelLayerName;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.NumericUpDown numValveFlow2;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.NumericUpDown numValveFlow15;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.NumericUpDown numValveFlow1;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.NumericUpDown numDesignatorScale;
        private System.Windows.Forms.CheckBox chkShowFlowArrow;
        private System.Windows.Forms.CheckBox chkShowPipeProps;
        private System.Windows.Forms.CheckBox chkMinLatSize;
        private System.Windows.Forms.Button btnSaveDefaults;
        private System.Windows.Forms.Button btnRestoreDefaults;
        private System.Windows.Forms.CheckBox chkLabelEnds;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.NumericUpDown numLatPressureDrop;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.NumericUpDown numMaxLatVelocity;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TextBox txtLayerPrefix;
        private System.Windows.Forms.Label label28;
        private System.Windows.Forms.GroupBox groupBox9;
        private System.Windows.Forms.NumericUpDown numTreeDripWidth;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.TextBox txtTreeDripLayer;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.Label label27;
        private System.Windows.Forms.ComboBox cmbTreeDripPipe;
        private System.Windows.Forms.GroupBox groupBox8;
        private System.Windows.Forms.NumericUpDown numShrubDripWidth;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.TextBox txtShrubDripLayer;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.ComboBox cmbShrubDripPipe;
        private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.NumericUpDown numPolyDripWidth;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TextBox txtPolyDripLayer;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.ComboBox cmbPolyDripPipe;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Label lblLayerPrefix1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel3;
        private System.Windows.Forms.Label lblLayerPrefix3;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.Label lblLayerPrefix2;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel7;
        private System.Windows.Forms.Label lblLayerPrefix7;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel6;
        private System.Windows.Forms.Label lblLayerPrefix6;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel5;
        private System.Windows.Forms.Label lblLayerPrefix5;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel4;
        private System.Windows.Forms.Label lblLayerPrefix4;
        private System.Windows.Forms.Label label29;
        private System.Windows.Forms.ComboBox cmbUnitType;
        /// <summary>
        /// Bound to the "DrawingScale" setting, with a range of 1 to 1000 in steps of 10.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numericUpDown1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.NumericUpDown numSleeveWidth;
        private System.Windows.Forms.Label label31;
        private System.Windows.Forms.Label label33;
        private System.Windows.Forms.ComboBox cmbSleevePipe;
        private System.Windows.Forms.CheckBox chkRotateLabels;
        private System.Windows.Forms.ToolTip toolTip1;

        public SettingsForm()
        {
            // InitializeComponent must run first, since InitControls reads the Tags, designer
            // defaults and items of controls that exist only after it.
            this.InitializeComponent();
            this.InitControls();
        }

        private void InitControls()
        {
            // Init combo boxes
            cmbUnitType.Items.Add("Imperial");
            cmbUnitType.Items.Add("Metric");

            // Pipe combo boxes list ProjectPipes().Values in order and store the chosen pipe's ID.
            // Items must be added before settings are read, because ReadControlSetting only
            // selects an index below Items.Count.
            foreach (PipeDefinition pd in PipeFactory.ProjectPipes().Values)
            {
                // Every combo gets the same strings in the same order, so a SelectedIndex in any
                // pipe combo is also a position in ProjectPipes().Keys. SaveControlSetting and
                // ReadControlSetting both depend on this to turn a position into a pipe ID and
                // back.
                string s = pd.PipeClass + ": " + pd.NominalSize;
                this.cmbLateralPipe.Items.Add(s);
                this.cmbMainlinePipe.Items.Add(s);
                this.cmbPolyDripPipe.Items.Add(s);
                this.cmbShrubDripPipe.Items.Add(s);
                this.cmbTreeDripPipe.Items.Add(s);
                this.cmbSleevePipe.Items.Add(s);
            }

            // Read existing settings
            foreach (System.Windows.Forms.Control c in this.GetAllChildren())
            {
                // Labels, panels, group boxes and buttons carry no Tag and are skipped. Only
                // tagged controls are bound to settings.
                if (c.Tag != null)
                {
                    // Setting txtLayerPrefix.Text here raises txtLayerPrefix_TextChanged, which
                    // updates the prefix labels to the stored prefix. The designer attaches that
                    // handler after assigning the default text, so the default does not raise it.
                    this.ReadControlSetting(c);
                }
            }

            // read colors
            lateralColor = ZALBENEX_Settings.LateralColor;
            mainColor = ZALBENEX_Settings.MainLineColor;
            // The stored index is turned into a display color by ACI lookup, so each button's
            // background previews its pipe color.
            this.btnLateralColor.BackColor = Color.FromColorIndex(Teigha.Colors.ColorMethod.ByAci, lateralColor).ColorValue;
            this.btnMainColor.BackColor = Color.FromColorIndex(Teigha.Colors.ColorMethod.ByAci, mainColor).ColorValue;
        }
        /// <summary>
        /// Writes one control's value to ZALBENEX_Settings under its Tag key. A control whose Tag
        /// is an empty string is skipped.
        /// </summary>
        private void SaveControlSetting(System.Windows.Forms.Control c)
        {
            // An exact type comparison is used, so a subclass of TextBox, CheckBox, NumericUpDown
            // or ComboBox matches no branch and is not saved.
            if (c.GetType() == typeof(System.Windows.Forms.TextBox))
            {
                if (c.Tag.ToString().Length > 0)
                {
                    System.Windows.Forms.TextBox tbox = (System.Windows.Forms.TextBox)c;
                    string name = tbox.Text;
                    // The prefix box's current text is put back in front of a valid layer name.
                    // Example: prefix "03284-" and text "Lateral Pipe" store "03284-Lateral Pipe".
                    // A name that fails IsValidSymbolName is stored exactly as typed.
                    if (tbox.Tag.ToString().Contains("LayerName"))
                    {
                        if (name.IsValidSymbolName())
                            name = txtLayerPrefix.Text + name;
                    }
                    ZALBENEX_Settings.SetStringSetting(tbox.Tag.ToString(), name);
                }
            }
            if (c.GetType() == typeof(System.Windows.Forms.CheckBox))
            {
                if (c.Tag.ToString().Length > 0)
                {
                    System.Windows.Forms.CheckBox cbx = (System.Windows.Forms.CheckBox)c;
                    ZALBENEX_Settings.SetBoolSetting(c.Tag.ToString(), cbx.Checked);
                }
            }
            if (c.GetType() == typeof(System.Windows.Forms.NumericUpDown))
            {
                if (c.Tag.ToString().Length > 0)
                {
                    System.Windows.Forms.NumericUpDown numControl = (System.Windows.Forms.NumericUpDown)c;
                    // The decimal Value is stored as a double. GetDoubleSetting in
                    // ReadControlSetting reads it back with a cast to decimal.
                    ZALBENEX_Settings.SetDoubleSetting(c.Tag.ToString(), Convert.ToDouble(numControl.Value));
                }
            }
            if (c.GetType() == typeof(System.Windows.Forms.ComboBox))
            {
                if (c.Tag.ToString().Length > 0)
                {
                    System.Windows.Forms.ComboBox cmb = (System.Windows.Forms.ComboBox)c;
                    // Only pipe selections are passed the active drawing's database; a pipe is
                    // stored by its ID, the unit type by its position.
                    ZALBENEX_Settings.SetIntSetting(c.Tag.ToString(), cmb == cmbUnitType ? cmb.SelectedIndex : PipeFactory.ProjectPipes().Keys.ElementAtOrDefault(cmb.SelectedIndex), Active.Database);
                }
            }
        }
        /// <summary>
        /// Loads one control from ZALBENEX_Settings under its Tag key. Each getter is also given
        /// the control's current designer value.
        /// </summary>
        private void ReadControlSetting(System.Windows.Forms.Control c)
        {
            if (c.GetType() == typeof(System.Windows.Forms.TextBox))
            {
                System.Windows.Forms.TextBox tbox = (System.Windows.Forms.TextBox)c;
                // txtLayerPrefix is not stripped, because its Tag "IrrigationLayerPrefix" does not
                // contain "LayerName".
                string name = ZALBENEX_Settings.GetStringSetting(c.Tag.ToString(), tbox.Text);
                // Strips the stored prefix when the name starts with it. Example: prefix "03284-"
                // turns "03284-Lateral Pipe" into "Lateral Pipe"; a name without it is shown whole.
                if (tbox.Tag.ToString().Contains("LayerName"))
                {
                    string prefix = ZALBENEX_Settings.IrrigationLayerPrefix;
                    if (name.StartsWith(prefix))
                        name = name.Substring(prefix.Length);
                }
                tbox.Text = name;
            }
            if (c.GetType() == typeof(System.Windows.Forms.CheckBox))
            {
                System.Windows.Forms.CheckBox cbx = (System.Windows.Forms.CheckBox)c;
                cbx.Checked = ZALBENEX_Settings.GetBoolSetting(c.Tag.ToString(), cbx.Checked);
            }
            if (c.GetType() == typeof(System.Windows.Forms.NumericUpDown))
            {
                System.Windows.Forms.NumericUpDown numControl = (System.Windows.Forms.NumericUpDown)c;
                // The stored number must lie between the control's Minimum and Maximum, since
                // NumericUpDown.Value rejects values outside that range. numMainWidth, for
                // example, accepts only 0 to 1.
                numControl.Value = (decimal)ZALBENEX_Settings.GetDoubleSetting(numControl.Tag.ToString(), Convert.ToDouble(numControl.Value));
            }
            if (c.GetType() == typeof(System.Windows.Forms.ComboBox))
            {
                System.Windows.Forms.ComboBox cmb = (System.Windows.Forms.ComboBox)c;
                int index;
                // The designer sets each combo's Text to a default value, such as pipe ID "7" for
                // the mainline. A combo whose Text is not an integer is left untouched.
                if (Int32.TryParse(cmb.Text, out index))
                {
                    int newVal = ZALBENEX_Settings.GetIntSetting(cmb.Tag.ToString(), index);
                    // A negative stored value keeps the designer default.
                    if (newVal >= 0)
                        index = newVal;
                    // A pipe ID is shown at its position in the list; an unknown ID gives -1.
                    if (cmb != cmbUnitType)
                        index = PipeFactory.ProjectPipes().Keys.ToList().IndexOf(index);

                    // Example for the unit combo: its Text is "0", and a stored 1 selects index 1,
                    // "Metric". For a pipe combo, an ID missing from the keys becomes -1, which
                    // passes this check and selects item 0. An empty list selects nothing.
                    if (index < cmb.Items.Count && cmb.Items.Count > 0)
                    {
                        if (index < 0)
                            cmb.SelectedIndex = 0;
                        else
                            cmb.SelectedIndex = index;
                    }
                }
            }
        }

        /// <summary>
        /// Writes both colors and every control, then ensures the layer filter exists and closes.
        /// Nothing is written before OK is pressed.
        /// </summary>
        private void btnOK_Click(object sender, System.EventArgs e)
        {
            // Write color control
            ZALBENEX_Settings.LateralColor = this.lateralColor;
            ZALBENEX_Settings.MainLineColor = this.mainColor;

            // Untagged children also go to SaveControlSetting, which branches on their type.
            foreach (System.Windows.Forms.Control c in this.GetAllChildren())
            {
                this.SaveControlSetting(c);
            }
            try
            {
                // The filter step runs after the loop has passed txtLayerPrefix's text to
                // SetStringSetting under the key "IrrigationLayerPrefix", and it then reads
                // ZALBENEX_Settings.IrrigationLayerPrefix.
                var filterTree = Active.Database.LayerFilters;

                var rootFilter = filterTree.Root;
                var childFilters = rootFilter.NestedFilters;
                var pref = ZALBENEX_Settings.IrrigationLayerPrefix;
                // Only the root filter's direct children are checked, using an exact,
                // case-sensitive name match.
                var exists = childFilters.Cast<Teigha.LayerManager.LayerFilter>().Any(lf => lf.Name.Equals(pref));

                if (!exists)
                {
                    var lyrFilter = new Teigha.LayerManager.LayerFilter();
                    lyrFilter.Name = pref;
                    // With prefix "03284-" the expression is NAME=="03284-*", which matches every
                    // layer whose name starts with the prefix.
                    lyrFilter.FilterExpression = string.Format("NAME==\"{0}*\"", pref);

                    childFilters.Add(lyrFilter);

                    // The tree is assigned back to the database so that the added filter is stored
                    // in the drawing.
                    Active.Database.LayerFilters = filterTree;
                }
            }
            catch (Exception)
            {
                // Do nothing if it fails
            }
            this.Close();
        }

        /// <summary>
        /// Returns true when a direct child of the root layer filter has exactly the given name.
        /// This is the same test btnOK_Click performs inline.
        /// </summary>
        private bool HasLayerFilter(string name)
        {
            var filterTree = Active.Database.LayerFilters;

            var rootFilter = filterTree.Root;
            var childFilters = rootFilter.NestedFilters;

            return childFilters.Cast<Teigha.LayerManager.LayerFilter>()
                .Any(lf => lf.Name.Equals(name));
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            // Closes without writing anything. Control edits and color picks made since the form
            // opened are lost.
            this.Close();
        }

        private void btnLateralColor_Click(object sender, System.EventArgs e)
        {
            var color = promptUserColor();
            // -1 means the dialog was not confirmed, so the stored index and the button color stay
            // unchanged.
            if (color > -1)
            {
                lateralColor = color;
                this.btnLateralColor.BackColor = Color.FromColorIndex(Teigha.Colors.ColorMethod.ByAci, lateralColor).ColorValue;
            }
        }
        /// <summary>
        /// Shows the color dialog and returns the chosen color's index, or -1 unless the user
        /// pressed OK. The choice is also echoed to the command line through Active.WriteMessage.
        /// </summary>
        private short promptUserColor()
        {
            short userSelectedColor = -1;
            Bricscad.Windows.ColorDialog dlg = new Bricscad.Windows.ColorDialog();
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ZALBENEX.Active.WriteMessage("\nColor selected: " + dlg.Color.ToString());
                userSelectedColor = dlg.Color.ColorIndex;
            }
            return userSelectedColor;
        }

        private void btnMainColor_Click(object sender, System.EventArgs e)
        {
            var color = promptUserColor();
            if (color > -1)
            {
                mainColor = color;
                this.btnMainColor.BackColor = Color.FromColorIndex(Teigha.Colors.ColorMethod.ByAci, mainColor).ColorValue;
            }
        }

        /// <summary>
        /// After a Yes answer, writes each tagged NumericUpDown and CheckBox with a third argument
        /// of true. Text boxes, combos and the two colors are not included. The form stays open,
        /// and the regular settings written by OK are not touched.
        /// </summary>
        private void btnSaveDefaults_Click(object sender, EventArgs e)
        {
            var addEvent = System.Windows.Forms.MessageBox.Show("Save settings for future projects?", "Save Default", System.Windows.Forms.MessageBoxButtons.YesNo);
            if (addEvent == System.Windows.Forms.DialogResult.Yes)
            {
                foreach (System.Windows.Forms.NumericUpDown numericControl in this.GetAllChildren().OfType<System.Windows.Forms.NumericUpDown>())
                {
                    if (numericControl.Tag != null)
                    {
                        ZALBENEX_Settings.SetDoubleSetting(numericControl.Tag.ToString(), Convert.ToDouble(numericControl.Value), true);
                    }
                }

                foreach (System.Windows.Forms.CheckBox cbx in this.GetAllChildren().OfType<System.Windows.Forms.CheckBox>())
                {
                    if (cbx.Tag != null)
                    {
                        ZALBENEX_Settings.SetBoolSetting(cbx.Tag.ToString(), cbx.Checked, true);
                    }
                }
            }
        }

        private void btnRestoreDefaults_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// On each change of the prefix text, every label whose Name starts with "lblLayerPrefix"
        /// shows the new prefix; the designer defines seven of them, numbered 1 to 7. The labels
        /// only display the prefix. SaveControlSetting builds stored names from txtLayerPrefix.Text
        /// itself.
        /// </summary>
        private void txtLayerPrefix_TextChanged(object sender, EventArgs e)
        {
            foreach (System.Windows.Forms.Label c in this.GetAllChildren().OfType<System.Windows.Forms.Label>()
                .Where(l => l.Name.StartsWith("lblLayerPrefix")))
            {
                c.Text = txtLayerPrefix.Text;
            }
        }
    }
}
