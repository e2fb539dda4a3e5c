namespace ZALBENEX
{
    partial class SettingsForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsForm));
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.chkRotateLabels = new System.Windows.Forms.CheckBox();
            this.label29 = new System.Windows.Forms.Label();
            this.cmbUnitType = new System.Windows.Forms.ComboBox();
            this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.txtLayerPrefix = new System.Windows.Forms.TextBox();
            this.label28 = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.numSleeveWidth = new System.Windows.Forms.NumericUpDown();
            this.label31 = new System.Windows.Forms.Label();
            this.label33 = new System.Windows.Forms.Label();
            this.cmbSleevePipe = new System.Windows.Forms.ComboBox();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel7 = new System.Windows.Forms.FlowLayoutPanel();
            this.lblLayerPrefix7 = new System.Windows.Forms.Label();
            this.txtTreeDripLayer = new System.Windows.Forms.TextBox();
            this.numTreeDripWidth = new System.Windows.Forms.NumericUpDown();
            this.label25 = new System.Windows.Forms.Label();
            this.button3 = new System.Windows.Forms.Button();
            this.label26 = new System.Windows.Forms.Label();
            this.label27 = new System.Windows.Forms.Label();
            this.cmbTreeDripPipe = new System.Windows.Forms.ComboBox();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel6 = new System.Windows.Forms.FlowLayoutPanel();
            this.lblLayerPrefix6 = new System.Windows.Forms.Label();
            this.txtShrubDripLayer = new System.Windows.Forms.TextBox();
            this.numShrubDripWidth = new System.Windows.Forms.NumericUpDown();
            this.label22 = new System.Windows.Forms.Label();
            this.button2 = new System.Windows.Forms.Button();
            this.label23 = new System.Windows.Forms.Label();
            this.label24 = new System.Windows.Forms.Label();
            this.cmbShrubDripPipe = new System.Windows.Forms.ComboBox();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel5 = new System.Windows.Forms.FlowLayoutPanel();
            this.lblLayerPrefix5 = new System.Windows.Forms.Label();
            this.txtPolyDripLayer = new System.Windows.Forms.TextBox();
            this.numPolyDripWidth = new System.Windows.Forms.NumericUpDown();
            this.label19 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.label20 = new System.Windows.Forms.Label();
            this.label21 = new System.Windows.Forms.Label();
            this.cmbPolyDripPipe = new System.Windows.Forms.ComboBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
            this.lblLayerPrefix3 = new System.Windows.Forms.Label();
            this.txtMainLayer = new System.Windows.Forms.TextBox();
            this.numMainWidth = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.btnMainColor = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.cmbMainlinePipe = new System.Windows.Forms.ComboBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel4 = new System.Windows.Forms.FlowLayoutPanel();
            this.lblLayerPrefix4 = new System.Windows.Forms.Label();
            this.txtLateralLayer = new System.Windows.Forms.TextBox();
            this.numLatWidth = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.btnLateralColor = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.lblPipe = new System.Windows.Forms.Label();
            this.cmbLateralPipe = new System.Windows.Forms.ComboBox();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.label18 = new System.Windows.Forms.Label();
            this.numLatPressureDrop = new System.Windows.Forms.NumericUpDown();
            this.label17 = new System.Windows.Forms.Label();
            this.numMaxLatVelocity = new System.Windows.Forms.NumericUpDown();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.label16 = new System.Windows.Forms.Label();
            this.numDesignatorScale = new System.Windows.Forms.NumericUpDown();
            this.label9 = new System.Windows.Forms.Label();
            this.numValveFlow1 = new System.Windows.Forms.NumericUpDown();
            this.label8 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.numValveFlow15 = new System.Windows.Forms.NumericUpDown();
            this.numValveFlow2 = new System.Windows.Forms.NumericUpDown();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.lblLayerPrefix1 = new System.Windows.Forms.Label();
            this.txtMainLabelLayerName = new System.Windows.Forms.TextBox();
            this.txtMainLabelSuffix = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.btnMainLabelColor = new System.Windows.Forms.Button();
            this.label14 = new System.Windows.Forms.Label();
            this.numMainLabelHeight = new System.Windows.Forms.NumericUpDown();
            this.label15 = new System.Windows.Forms.Label();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.lblLayerPrefix2 = new System.Windows.Forms.Label();
            this.txtLateralLabelLayerName = new System.Windows.Forms.TextBox();
            this.txtLateralLabelSuffix = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.btnLateralLabelColor = new System.Windows.Forms.Button();
            this.chkLabelEnds = new System.Windows.Forms.CheckBox();
            this.label11 = new System.Windows.Forms.Label();
            this.chkShowFlowArrow = new System.Windows.Forms.CheckBox();
            this.numLatLabelHeight = new System.Windows.Forms.NumericUpDown();
            this.chkShowPipeProps = new System.Windows.Forms.CheckBox();
            this.label7 = new System.Windows.Forms.Label();
            this.chkMinLatSize = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnSaveDefaults = new System.Windows.Forms.Button();
            this.btnRestoreDefaults = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
            this.tabPage2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numSleeveWidth)).BeginInit();
            this.groupBox9.SuspendLayout();
            this.flowLayoutPanel7.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numTreeDripWidth)).BeginInit();
            this.groupBox8.SuspendLayout();
            this.flowLayoutPanel6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numShrubDripWidth)).BeginInit();
            this.groupBox7.SuspendLayout();
            this.flowLayoutPanel5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numPolyDripWidth)).BeginInit();
            this.groupBox3.SuspendLayout();
            this.flowLayoutPanel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numMainWidth)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.flowLayoutPanel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numLatWidth)).BeginInit();
            this.tabPage3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numLatPressureDrop)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxLatVelocity)).BeginInit();
            this.groupBox6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numDesignatorScale)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numValveFlow1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numValveFlow15)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numValveFlow2)).BeginInit();
            this.groupBox5.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numMainLabelHeight)).BeginInit();
            this.groupBox4.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numLatLabelHeight)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right;
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Location = new System.Drawing.Point(2, 5);
            this.tabControl1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(878, 530);
            this.tabControl1.TabIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.chkRotateLabels);
            this.tabPage1.Controls.Add(this.label29);
            this.tabPage1.Controls.Add(this.cmbUnitType);
            this.tabPage1.Controls.Add(this.numericUpDown1);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Controls.Add(this.txtLayerPrefix);
            this.tabPage1.Controls.Add(this.label28);
            this.tabPage1.Location = new System.Drawing.Point(4, 25);
            this.tabPage1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new System.Drawing.Size(870, 501);
            this.tabPage1.TabIndex = 3;
            this.tabPage1.Text = "General";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // chkRotateLabels
            // 
            this.chkRotateLabels.AutoSize = true;
            this.chkRotateLabels.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkRotateLabels.Checked = true;
            this.chkRotateLabels.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkRotateLabels.Location = new System.Drawing.Point(255, 17);
            this.chkRotateLabels.Name = "chkRotateLabels";
            this.chkRotateLabels.Size = new System.Drawing.Size(167, 21);
            this.chkRotateLabels.TabIndex = 13;
            this.chkRotateLabels.Tag = "RotateLabels";
            this.chkRotateLabels.Text = "Rotate Labels to View";
            this.toolTip1.SetToolTip(this.chkRotateLabels, "Rotate pipe size lables and valve  designatorss to match the current view.");
            this.chkRotateLabels.UseVisualStyleBackColor = true;
            // 
            // label29
            // 
            this.label29.AutoSize = true;
            this.label29.Location = new System.Drawing.Point(81, 79);
            this.label29.Name = "label29";
            this.label29.Size = new System.Drawing.Size(44, 17);
            this.label29.TabIndex = 12;
            this.label29.Text = "Units:";
            this.toolTip1.SetToolTip(this.label29, "Metric coming soon");
            // 
            // cmbUnitType
            // 
            this.cmbUnitType.Enabled = false;
            this.cmbUnitType.FormattingEnabled = true;
            this.cmbUnitType.Location = new System.Drawing.Point(129, 76);
            this.cmbUnitType.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.cmbUnitType.Name = "cmbUnitType";
            this.cmbUnitType.Size = new System.Drawing.Size(110, 24);
            this.cmbUnitType.TabIndex = 11;
            this.cmbUnitType.Tag = "MetricProject";
            this.cmbUnitType.Text = "0";
            this.toolTip1.SetToolTip(this.cmbUnitType, "Metric coming soon");
            // 
            // numericUpDown1
            // 
            this.numericUpDown1.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numericUpDown1.Location = new System.Drawing.Point(129, 45);
            this.numericUpDown1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.numericUpDown1.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numericUpDown1.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.Size = new System.Drawing.Size(110, 22);
            this.numericUpDown1.TabIndex = 10;
            this.numericUpDown1.Tag = "DrawingScale";
            this.numericUpDown1.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(78, 47);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(47, 17);
            this.label1.TabIndex = 9;
            this.label1.Text = "Scale:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // txtLayerPrefix
            // 
            this.txtLayerPrefix.Location = new System.Drawing.Point(129, 17);
            this.txtLayerPrefix.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtLayerPrefix.Name = "txtLayerPrefix";
            this.txtLayerPrefix.Size = new System.Drawing.Size(110, 22);
            this.txtLayerPrefix.TabIndex = 8;
            this.txtLayerPrefix.Tag = "IrrigationLayerPrefix";
            this.txtLayerPrefix.Text = "03284-";
            this.txtLayerPrefix.TextChanged += new System.EventHandler(this.txtLayerPrefix_TextChanged);
            // 
            // label28
            // 
            this.label28.AutoSize = true;
            this.label28.Location = new System.Drawing.Point(39, 20);
            this.label28.Name = "label28";
            this.label28.Size = new System.Drawing.Size(87, 17);
            this.label28.TabIndex = 7;
            this.label28.Text = "Layer Prefix:";
            this.label28.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.groupBox1);
            this.tabPage2.Controls.Add(this.groupBox9);
            this.tabPage2.Controls.Add(this.groupBox8);
            this.tabPage2.Controls.Add(this.groupBox7);
            this.tabPage2.Controls.Add(this.groupBox3);
            this.tabPage2.Controls.Add(this.groupBox2);
            this.tabPage2.Location = new System.Drawing.Point(4, 25);
            this.tabPage2.Margin = new System.Windows.Forms.Padding(0);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.tabPage2.Size = new System.Drawing.Size(870, 501);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Pipes";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.numSleeveWidth);
            this.groupBox1.Controls.Add(this.label31);
            this.groupBox1.Controls.Add(this.label33);
            this.groupBox1.Controls.Add(this.cmbSleevePipe);
            this.groupBox1.Location = new System.Drawing.Point(449, 265);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox1.Size = new System.Drawing.Size(416, 112);
            this.groupBox1.TabIndex = 13;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Sleeve Pipe";
            // 
            // numSleeveWidth
            // 
            this.numSleeveWidth.DecimalPlaces = 3;
            this.numSleeveWidth.Increment = new decimal(new int[] {
            5,
            0,
            0,
            196608});
            this.numSleeveWidth.Location = new System.Drawing.Point(119, 53);
            this.numSleeveWidth.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.numSleeveWidth.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numSleeveWidth.Name = "numSleeveWidth";
            this.numSleeveWidth.Size = new System.Drawing.Size(81, 22);
            this.numSleeveWidth.TabIndex = 7;
            this.numSleeveWidth.Tag = "SleeveWidth";
            this.numSleeveWidth.Value = new decimal(new int[] {
            15,
            0,
            0,
            131072});
            // 
            // label31
            // 
            this.label31.AutoSize = true;
            this.label31.Location = new System.Drawing.Point(22, 55);
            this.label31.Name = "label31";
            this.label31.Size = new System.Drawing.Size(48, 17);
            this.label31.TabIndex = 5;
            this.label31.Text = "Width:";
            // 
            // label33
            // 
            this.label33.AutoSize = true;
            this.label33.Location = new System.Drawing.Point(22, 23);
            this.label33.Name = "label33";
            this.label33.Size = new System.Drawing.Size(40, 17);
            this.label33.TabIndex = 1;
            this.label33.Text = "Pipe:";
            // 
            // cmbSleevePipe
            // 
            this.cmbSleevePipe.FormattingEnabled = true;
            this.cmbSleevePipe.Location = new System.Drawing.Point(119, 20);
            this.cmbSleevePipe.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.cmbSleevePipe.Name = "cmbSleevePipe";
            this.cmbSleevePipe.Size = new System.Drawing.Size(241, 24);
            this.cmbSleevePipe.TabIndex = 0;
            this.cmbSleevePipe.Tag = "SleevePipe";
            this.cmbSleevePipe.Text = "9";
            // 
            // groupBox9
            // 
            this.groupBox9.Controls.Add(this.flowLayoutPanel7);
            this.groupBox9.Controls.Add(this.numTreeDripWidth);
            this.groupBox9.Controls.Add(this.label25);
            this.groupBox9.Controls.Add(this.button3);
            this.groupBox9.Controls.Add(this.label26);
            this.groupBox9.Controls.Add(this.label27);
            this.groupBox9.Controls.Add(this.cmbTreeDripPipe);
            this.groupBox9.Location = new System.Drawing.Point(448, 146);
            this.groupBox9.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox9.Size = new System.Drawing.Size(416, 105);
            this.groupBox9.TabIndex = 5;
            this.groupBox9.TabStop = false;
            this.groupBox9.Text = "Tree Drip Pipe";
            // 
            // flowLayoutPanel7
            // 
            this.flowLayoutPanel7.Controls.Add(this.lblLayerPrefix7);
            this.flowLayoutPanel7.Controls.Add(this.txtTreeDripLayer);
            this.flowLayoutPanel7.Location = new System.Drawing.Point(117, 48);
            this.flowLayoutPanel7.Name = "flowLayoutPanel7";
            this.flowLayoutPanel7.Size = new System.Drawing.Size(242, 27);
            this.flowLayoutPanel7.TabIndex = 12;
            // 
            // lblLayerPrefix7
            // 
            this.lblLayerPrefix7.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblLayerPrefix7.AutoSize = true;
            this.lblLayerPrefix7.Enabled = false;
            this.lblLayerPrefix7.Location = new System.Drawing.Point(0, 4);
            this.lblLayerPrefix7.Margin = new System.Windows.Forms.Padding(0);
            this.lblLayerPrefix7.Name = "lblLayerPrefix7";
            this.lblLayerPrefix7.Size = new System.Drawing.Size(53, 17);
            this.lblLayerPrefix7.TabIndex = 10;
            this.lblLayerPrefix7.Text = "03284-";
            this.lblLayerPrefix7.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // txtTreeDripLayer
            // 
            this.txtTreeDripLayer.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txtTreeDripLayer.Location = new System.Drawing.Point(56, 2);
            this.txtTreeDripLayer.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtTreeDripLayer.Name = "txtTreeDripLayer";
            this.txtTreeDripLayer.Size = new System.Drawing.Size(158, 22);
            this.txtTreeDripLayer.TabIndex = 3;
            this.txtTreeDripLayer.Tag = "TreeDripLayerName";
            this.txtTreeDripLayer.Text = "03284-Tree Drip";
            // 
            // numTreeDripWidth
            // 
            this.numTreeDripWidth.DecimalPlaces = 3;
            this.numTreeDripWidth.Increment = new decimal(new int[] {
            5,
            0,
            0,
            196608});
            this.numTreeDripWidth.Location = new System.Drawing.Point(119, 80);
            this.numTreeDripWidth.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.numTreeDripWidth.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numTreeDripWidth.Name = "numTreeDripWidth";
            this.numTreeDripWidth.Size = new System.Drawing.Size(82, 22);
            this.numTreeDripWidth.TabIndex = 7;
            this.numTreeDripWidth.Tag = "TreeDripWidth";
            // 
            // label25
            // 
            this.label25.AutoSize = true;
            this.label25.Location = new System.Drawing.Point(22, 82);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(48, 17);
            this.label25.TabIndex = 5;
            this.label25.Text = "Width:";
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(365, 46);
            this.button3.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(23, 21);
            this.button3.TabIndex = 4;
            this.button3.UseVisualStyleBackColor = true;
            // 
            // label26
            // 
            this.label26.AutoSize = true;
            this.label26.Location = new System.Drawing.Point(22, 48);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size(89, 17);
            this.label26.TabIndex = 2;
            this.label26.Text = "Layer Name:";
            // 
            // label27
            // 
            this.label27.AutoSize = true;
            this.label27.Location = new System.Drawing.Point(22, 23);
            this.label27.Name = "label27";
            this.label27.Size = new System.Drawing.Size(40, 17);
            this.label27.TabIndex = 1;
            this.label27.Text = "Pipe:";
            // 
            // cmbTreeDripPipe
            // 
            this.cmbTreeDripPipe.FormattingEnabled = true;
            this.cmbTreeDripPipe.Location = new System.Drawing.Point(119, 20);
            this.cmbTreeDripPipe.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.cmbTreeDripPipe.Name = "cmbTreeDripPipe";
            this.cmbTreeDripPipe.Size = new System.Drawing.Size(241, 24);
            this.cmbTreeDripPipe.TabIndex = 0;
            this.cmbTreeDripPipe.Tag = "TreeDripPipe";
            this.cmbTreeDripPipe.Text = "1";
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.flowLayoutPanel6);
            this.groupBox8.Controls.Add(this.numShrubDripWidth);
            this.groupBox8.Controls.Add(this.label22);
            this.groupBox8.Controls.Add(this.button2);
            this.groupBox8.Controls.Add(this.label23);
            this.groupBox8.Controls.Add(this.label24);
            this.groupBox8.Controls.Add(this.cmbShrubDripPipe);
            this.groupBox8.Location = new System.Drawing.Point(448, 24);
            this.groupBox8.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox8.Size = new System.Drawing.Size(416, 105);
            this.groupBox8.TabIndex = 4;
            this.groupBox8.TabStop = false;
            this.groupBox8.Text = "Shrub Drip Pipe";
            // 
            // flowLayoutPanel6
            // 
            this.flowLayoutPanel6.Controls.Add(this.lblLayerPrefix6);
            this.flowLayoutPanel6.Controls.Add(this.txtShrubDripLayer);
            this.flowLayoutPanel6.Location = new System.Drawing.Point(117, 46);
            this.flowLayoutPanel6.Name = "flowLayoutPanel6";
            this.flowLayoutPanel6.Size = new System.Drawing.Size(243, 27);
            this.flowLayoutPanel6.TabIndex = 12;
            // 
            // lblLayerPrefix6
            // 
            this.lblLayerPrefix6.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblLayerPrefix6.AutoSize = true;
            this.lblLayerPrefix6.Enabled = false;
            this.lblLayerPrefix6.Location = new System.Drawing.Point(0, 4);
            this.lblLayerPrefix6.Margin = new System.Windows.Forms.Padding(0);
            this.lblLayerPrefix6.Name = "lblLayerPrefix6";
            this.lblLayerPrefix6.Size = new System.Drawing.Size(53, 17);
            this.lblLayerPrefix6.TabIndex = 10;
            this.lblLayerPrefix6.Text = "03284-";
            this.lblLayerPrefix6.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // txtShrubDripLayer
            // 
            this.txtShrubDripLayer.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txtShrubDripLayer.Location = new System.Drawing.Point(56, 2);
            this.txtShrubDripLayer.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtShrubDripLayer.Name = "txtShrubDripLayer";
            this.txtShrubDripLayer.Size = new System.Drawing.Size(158, 22);
            this.txtShrubDripLayer.TabIndex = 3;
            this.txtShrubDripLayer.Tag = "ShrubDripLayerName";
            this.txtShrubDripLayer.Text = "03284-Shrub Drip";
            // 
            // numShrubDripWidth
            // 
            this.numShrubDripWidth.DecimalPlaces = 3;
            this.numShrubDripWidth.Increment = new decimal(new int[] {
            5,
            0,
            0,
            196608});
            this.numShrubDripWidth.Location = new System.Drawing.Point(119, 78);
            this.numShrubDripWidth.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.numShrubDripWidth.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numShrubDripWidth.Name = "numShrubDripWidth";
            this.numShrubDripWidth.Size = new System.Drawing.Size(82, 22);
            this.numShrubDripWidth.TabIndex = 7;
            this.numShrubDripWidth.Tag = "ShrubDripWidth";
            // 
            // label22
            // 
            this.label22.AutoSize = true;
            this.label22.Location = new System.Drawing.Point(22, 80);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(48, 17);
            this.label22.TabIndex = 5;
            this.label22.Text = "Width:";
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(365, 46);
            this.button2.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(23, 21);
            this.button2.TabIndex = 4;
            this.button2.UseVisualStyleBackColor = true;
            // 
            // label23
            // 
            this.label23.AutoSize = true;
            this.label23.Location = new System.Drawing.Point(22, 48);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(89, 17);
            this.label23.TabIndex = 2;
            this.label23.Text = "Layer Name:";
            // 
            // label24
            // 
            this.label24.AutoSize = true;
            this.label24.Location = new System.Drawing.Point(22, 23);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(40, 17);
            this.label24.TabIndex = 1;
            this.label24.Text = "Pipe:";
            // 
            // cmbShrubDripPipe
            // 
            this.cmbShrubDripPipe.FormattingEnabled = true;
            this.cmbShrubDripPipe.Location = new System.Drawing.Point(119, 20);
            this.cmbShrubDripPipe.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.cmbShrubDripPipe.Name = "cmbShrubDripPipe";
            this.cmbShrubDripPipe.Size = new System.Drawing.Size(241, 24);
            this.cmbShrubDripPipe.TabIndex = 0;
            this.cmbShrubDripPipe.Tag = "ShrubDripPipe";
            this.cmbShrubDripPipe.Text = "1";
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.flowLayoutPanel5);
            this.groupBox7.Controls.Add(this.numPolyDripWidth);
            this.groupBox7.Controls.Add(this.label19);
            this.groupBox7.Controls.Add(this.button1);
            this.groupBox7.Controls.Add(this.label20);
            this.groupBox7.Controls.Add(this.label21);
            this.groupBox7.Controls.Add(this.cmbPolyDripPipe);
            this.groupBox7.Location = new System.Drawing.Point(27, 265);
            this.groupBox7.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox7.Size = new System.Drawing.Size(416, 112);
            this.groupBox7.TabIndex = 3;
            this.groupBox7.TabStop = false;
            this.groupBox7.Text = "Poly Drip Pipe";
            // 
            // flowLayoutPanel5
            // 
            this.flowLayoutPanel5.Controls.Add(this.lblLayerPrefix5);
            this.flowLayoutPanel5.Controls.Add(this.txtPolyDripLayer);
            this.flowLayoutPanel5.Location = new System.Drawing.Point(119, 48);
            this.flowLayoutPanel5.Name = "flowLayoutPanel5";
            this.flowLayoutPanel5.Size = new System.Drawing.Size(243, 27);
            this.flowLayoutPanel5.TabIndex = 12;
            // 
            // lblLayerPrefix5
            // 
            this.lblLayerPrefix5.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblLayerPrefix5.AutoSize = true;
            this.lblLayerPrefix5.Enabled = false;
            this.lblLayerPrefix5.Location = new System.Drawing.Point(0, 4);
            this.lblLayerPrefix5.Margin = new System.Windows.Forms.Padding(0);
            this.lblLayerPrefix5.Name = "lblLayerPrefix5";
            this.lblLayerPrefix5.Size = new System.Drawing.Size(53, 17);
            this.lblLayerPrefix5.TabIndex = 10;
            this.lblLayerPrefix5.Text = "03284-";
            this.lblLayerPrefix5.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // txtPolyDripLayer
            // 
            this.txtPolyDripLayer.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txtPolyDripLayer.Location = new System.Drawing.Point(56, 2);
            this.txtPolyDripLayer.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtPolyDripLayer.Name = "txtPolyDripLayer";
            this.txtPolyDripLayer.Size = new System.Drawing.Size(158, 22);
            this.txtPolyDripLayer.TabIndex = 3;
            this.txtPolyDripLayer.Tag = "PolyDripLayerName";
            this.txtPolyDripLayer.Text = "03284-Poly Drip";
            // 
            // numPolyDripWidth
            // 
            this.numPolyDripWidth.DecimalPlaces = 3;
            this.numPolyDripWidth.Increment = new decimal(new int[] {
            5,
            0,
            0,
            196608});
            this.numPolyDripWidth.Location = new System.Drawing.Point(119, 83);
            this.numPolyDripWidth.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.numPolyDripWidth.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numPolyDripWidth.Name = "numPolyDripWidth";
            this.numPolyDripWidth.Size = new System.Drawing.Size(82, 22);
            this.numPolyDripWidth.TabIndex = 7;
            this.numPolyDripWidth.Tag = "PolyDripWidth";
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(22, 85);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(48, 17);
            this.label19.TabIndex = 5;
            this.label19.Text = "Width:";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(365, 46);
            this.button1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(23, 21);
            this.button1.TabIndex = 4;
            this.button1.UseVisualStyleBackColor = true;
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(22, 48);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(89, 17);
            this.label20.TabIndex = 2;
            this.label20.Text = "Layer Name:";
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(22, 23);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(40, 17);
            this.label21.TabIndex = 1;
            this.label21.Text = "Pipe:";
            // 
            // cmbPolyDripPipe
            // 
            this.cmbPolyDripPipe.FormattingEnabled = true;
            this.cmbPolyDripPipe.Location = new System.Drawing.Point(119, 20);
            this.cmbPolyDripPipe.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.cmbPolyDripPipe.Name = "cmbPolyDripPipe";
            this.cmbPolyDripPipe.Size = new System.Drawing.Size(241, 24);
            this.cmbPolyDripPipe.TabIndex = 0;
            this.cmbPolyDripPipe.Tag = "PolyDripPipe";
            this.cmbPolyDripPipe.Text = "74";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.flowLayoutPanel3);
            this.groupBox3.Controls.Add(this.numMainWidth);
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Controls.Add(this.btnMainColor);
            this.groupBox3.Controls.Add(this.label5);
            this.groupBox3.Controls.Add(this.label6);
            this.groupBox3.Controls.Add(this.cmbMainlinePipe);
            this.groupBox3.Location = new System.Drawing.Point(27, 24);
            this.groupBox3.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox3.Size = new System.Drawing.Size(416, 105);
            this.groupBox3.TabIndex = 1;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Mainline Pipe";
            // 
            // flowLayoutPanel3
            // 
            this.flowLayoutPanel3.Controls.Add(this.lblLayerPrefix3);
            this.flowLayoutPanel3.Controls.Add(this.txtMainLayer);
            this.flowLayoutPanel3.Location = new System.Drawing.Point(119, 46);
            this.flowLayoutPanel3.Name = "flowLayoutPanel3";
            this.flowLayoutPanel3.Size = new System.Drawing.Size(241, 27);
            this.flowLayoutPanel3.TabIndex = 11;
            // 
            // lblLayerPrefix3
            // 
            this.lblLayerPrefix3.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblLayerPrefix3.AutoSize = true;
            this.lblLayerPrefix3.Enabled = false;
            this.lblLayerPrefix3.Location = new System.Drawing.Point(0, 4);
            this.lblLayerPrefix3.Margin = new System.Windows.Forms.Padding(0);
            this.lblLayerPrefix3.Name = "lblLayerPrefix3";
            this.lblLayerPrefix3.Size = new System.Drawing.Size(53, 17);
            this.lblLayerPrefix3.TabIndex = 10;
            this.lblLayerPrefix3.Text = "03284-";
            this.lblLayerPrefix3.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // txtMainLayer
            // 
            this.txtMainLayer.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txtMainLayer.Location = new System.Drawing.Point(56, 2);
            this.txtMainLayer.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtMainLayer.Name = "txtMainLayer";
            this.txtMainLayer.Size = new System.Drawing.Size(169, 22);
            this.txtMainLayer.TabIndex = 3;
            this.txtMainLayer.Tag = "MainLineLayerName";
            this.txtMainLayer.Text = "03284-Mainline Pipe";
            // 
            // numMainWidth
            // 
            this.numMainWidth.DecimalPlaces = 3;
            this.numMainWidth.Increment = new decimal(new int[] {
            5,
            0,
            0,
            196608});
            this.numMainWidth.Location = new System.Drawing.Point(119, 78);
            this.numMainWidth.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.numMainWidth.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numMainWidth.Name = "numMainWidth";
            this.numMainWidth.Size = new System.Drawing.Size(82, 22);
            this.numMainWidth.TabIndex = 7;
            this.numMainWidth.Tag = "MainlineWidth";
            this.numMainWidth.Value = new decimal(new int[] {
            25,
            0,
            0,
            196608});
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(22, 80);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(48, 17);
            this.label4.TabIndex = 5;
            this.label4.Text = "Width:";
            // 
            // btnMainColor
            // 
            this.btnMainColor.Location = new System.Drawing.Point(365, 46);
            this.btnMainColor.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnMainColor.Name = "btnMainColor";
            this.btnMainColor.Size = new System.Drawing.Size(23, 21);
            this.btnMainColor.TabIndex = 4;
            this.btnMainColor.UseVisualStyleBackColor = true;
            this.btnMainColor.Click += new System.EventHandler(this.btnMainColor_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(22, 48);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(89, 17);
            this.label5.TabIndex = 2;
            this.label5.Text = "Layer Name:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(22, 23);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(40, 17);
            this.label6.TabIndex = 1;
            this.label6.Text = "Pipe:";
            // 
            // cmbMainlinePipe
            // 
            this.cmbMainlinePipe.FormattingEnabled = true;
            this.cmbMainlinePipe.Location = new System.Drawing.Point(119, 20);
            this.cmbMainlinePipe.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.cmbMainlinePipe.Name = "cmbMainlinePipe";
            this.cmbMainlinePipe.Size = new System.Drawing.Size(241, 24);
            this.cmbMainlinePipe.TabIndex = 0;
            this.cmbMainlinePipe.Tag = "MainLinePipe";
            this.cmbMainlinePipe.Text = "7";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.flowLayoutPanel4);
            this.groupBox2.Controls.Add(this.numLatWidth);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.btnLateralColor);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.lblPipe);
            this.groupBox2.Controls.Add(this.cmbLateralPipe);
            this.groupBox2.Location = new System.Drawing.Point(27, 146);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox2.Size = new System.Drawing.Size(416, 105);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Sprinkler Lateral Pipe";
            // 
            // flowLayoutPanel4
            // 
            this.flowLayoutPanel4.Controls.Add(this.lblLayerPrefix4);
            this.flowLayoutPanel4.Controls.Add(this.txtLateralLayer);
            this.flowLayoutPanel4.Location = new System.Drawing.Point(119, 46);
            this.flowLayoutPanel4.Name = "flowLayoutPanel4";
            this.flowLayoutPanel4.Size = new System.Drawing.Size(243, 27);
            this.flowLayoutPanel4.TabIndex = 12;
            // 
            // lblLayerPrefix4
            // 
            this.lblLayerPrefix4.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblLayerPrefix4.AutoSize = true;
            this.lblLayerPrefix4.Enabled = false;
            this.lblLayerPrefix4.Location = new System.Drawing.Point(0, 4);
            this.lblLayerPrefix4.Margin = new System.Windows.Forms.Padding(0);
            this.lblLayerPrefix4.Name = "lblLayerPrefix4";
            this.lblLayerPrefix4.Size = new System.Drawing.Size(53, 17);
            this.lblLayerPrefix4.TabIndex = 10;
            this.lblLayerPrefix4.Text = "03284-";
            this.lblLayerPrefix4.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // txtLateralLayer
            // 
            this.txtLateralLayer.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txtLateralLayer.Location = new System.Drawing.Point(56, 2);
            this.txtLateralLayer.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtLateralLayer.Name = "txtLateralLayer";
            this.txtLateralLayer.Size = new System.Drawing.Size(158, 22);
            this.txtLateralLayer.TabIndex = 3;
            this.txtLateralLayer.Tag = "LateralLayerName";
            this.txtLateralLayer.Text = "03284-Lateral Pipe";
            // 
            // numLatWidth
            // 
            this.numLatWidth.DecimalPlaces = 3;
            this.numLatWidth.Increment = new decimal(new int[] {
            5,
            0,
            0,
            196608});
            this.numLatWidth.Location = new System.Drawing.Point(119, 78);
            this.numLatWidth.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.numLatWidth.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numLatWidth.Name = "numLatWidth";
            this.numLatWidth.Size = new System.Drawing.Size(82, 22);
            this.numLatWidth.TabIndex = 6;
            this.numLatWidth.Tag = "LateralWidth";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(22, 80);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(48, 17);
            this.label3.TabIndex = 5;
            this.label3.Text = "Width:";
            // 
            // btnLateralColor
            // 
            this.btnLateralColor.Location = new System.Drawing.Point(365, 46);
            this.btnLateralColor.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnLateralColor.Name = "btnLateralColor";
            this.btnLateralColor.Size = new System.Drawing.Size(23, 21);
            this.btnLateralColor.TabIndex = 4;
            this.btnLateralColor.UseVisualStyleBackColor = true;
            this.btnLateralColor.Click += new System.EventHandler(this.btnLateralColor_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(22, 48);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(89, 17);
            this.label2.TabIndex = 2;
            this.label2.Text = "Layer Name:";
            // 
            // lblPipe
            // 
            this.lblPipe.AutoSize = true;
            this.lblPipe.Location = new System.Drawing.Point(22, 23);
            this.lblPipe.Name = "lblPipe";
            this.lblPipe.Size = new System.Drawing.Size(40, 17);
            this.lblPipe.TabIndex = 1;
            this.lblPipe.Text = "Pipe:";
            // 
            // cmbLateralPipe
            // 
            this.cmbLateralPipe.FormattingEnabled = true;
            this.cmbLateralPipe.Location = new System.Drawing.Point(119, 20);
            this.cmbLateralPipe.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.cmbLateralPipe.Name = "cmbLateralPipe";
            this.cmbLateralPipe.Size = new System.Drawing.Size(241, 24);
            this.cmbLateralPipe.TabIndex = 0;
            this.cmbLateralPipe.Tag = "LateralPipe";
            this.cmbLateralPipe.Text = "3";
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.label18);
            this.tabPage3.Controls.Add(this.numLatPressureDrop);
            this.tabPage3.Controls.Add(this.label17);
            this.tabPage3.Controls.Add(this.numMaxLatVelocity);
            this.tabPage3.Controls.Add(this.groupBox6);
            this.tabPage3.Controls.Add(this.groupBox5);
            this.tabPage3.Controls.Add(this.groupBox4);
            this.tabPage3.Location = new System.Drawing.Point(4, 25);
            this.tabPage3.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(870, 501);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Sizing";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(59, 201);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(159, 17);
            this.label18.TabIndex = 19;
            this.label18.Text = "Max Pressure Drop (%):";
            // 
            // numLatPressureDrop
            // 
            this.numLatPressureDrop.Location = new System.Drawing.Point(226, 199);
            this.numLatPressureDrop.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.numLatPressureDrop.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numLatPressureDrop.Name = "numLatPressureDrop";
            this.numLatPressureDrop.Size = new System.Drawing.Size(93, 22);
            this.numLatPressureDrop.TabIndex = 18;
            this.numLatPressureDrop.Tag = "MaxPressureDrop";
            this.numLatPressureDrop.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(88, 172);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(130, 17);
            this.label17.TabIndex = 17;
            this.label17.Text = "Max Velocity (FPS):";
            // 
            // numMaxLatVelocity
            // 
            this.numMaxLatVelocity.DecimalPlaces = 1;
            this.numMaxLatVelocity.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numMaxLatVelocity.Location = new System.Drawing.Point(226, 170);
            this.numMaxLatVelocity.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.numMaxLatVelocity.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numMaxLatVelocity.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numMaxLatVelocity.Name = "numMaxLatVelocity";
            this.numMaxLatVelocity.Size = new System.Drawing.Size(93, 22);
            this.numMaxLatVelocity.TabIndex = 16;
            this.numMaxLatVelocity.Tag = "MaxLatVelocity";
            this.numMaxLatVelocity.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.label16);
            this.groupBox6.Controls.Add(this.numDesignatorScale);
            this.groupBox6.Controls.Add(this.label9);
            this.groupBox6.Controls.Add(this.numValveFlow1);
            this.groupBox6.Controls.Add(this.label8);
            this.groupBox6.Controls.Add(this.label10);
            this.groupBox6.Controls.Add(this.numValveFlow15);
            this.groupBox6.Controls.Add(this.numValveFlow2);
            this.groupBox6.Location = new System.Drawing.Point(18, 14);
            this.groupBox6.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox6.Size = new System.Drawing.Size(367, 152);
            this.groupBox6.TabIndex = 11;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Valve Sizing";
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(81, 117);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(120, 17);
            this.label16.TabIndex = 9;
            this.label16.Text = "Designator Scale:";
            // 
            // numDesignatorScale
            // 
            this.numDesignatorScale.DecimalPlaces = 2;
            this.numDesignatorScale.Increment = new decimal(new int[] {
            5,
            0,
            0,
            131072});
            this.numDesignatorScale.Location = new System.Drawing.Point(208, 115);
            this.numDesignatorScale.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.numDesignatorScale.Maximum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.numDesignatorScale.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numDesignatorScale.Name = "numDesignatorScale";
            this.numDesignatorScale.Size = new System.Drawing.Size(93, 22);
            this.numDesignatorScale.TabIndex = 8;
            this.numDesignatorScale.Tag = "DesignatorSize";
            this.numDesignatorScale.Value = new decimal(new int[] {
            6,
            0,
            0,
            65536});
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(24, 54);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(178, 17);
            this.label9.TabIndex = 5;
            this.label9.Text = "1.5\" Valve Max Flow (GPM)";
            // 
            // numValveFlow1
            // 
            this.numValveFlow1.DecimalPlaces = 1;
            this.numValveFlow1.Location = new System.Drawing.Point(208, 21);
            this.numValveFlow1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.numValveFlow1.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numValveFlow1.Name = "numValveFlow1";
            this.numValveFlow1.Size = new System.Drawing.Size(93, 22);
            this.numValveFlow1.TabIndex = 2;
            this.numValveFlow1.Tag = "ValveFlow1";
            this.numValveFlow1.Value = new decimal(new int[] {
            25,
            0,
            0,
            0});
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(36, 26);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(166, 17);
            this.label8.TabIndex = 3;
            this.label8.Text = "1\" Valve Max Flow (GPM)";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(36, 82);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(166, 17);
            this.label10.TabIndex = 7;
            this.label10.Text = "2\" Valve Max Flow (GPM)";
            // 
            // numValveFlow15
            // 
            this.numValveFlow15.DecimalPlaces = 1;
            this.numValveFlow15.Location = new System.Drawing.Point(208, 52);
            this.numValveFlow15.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.numValveFlow15.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numValveFlow15.Name = "numValveFlow15";
            this.numValveFlow15.Size = new System.Drawing.Size(93, 22);
            this.numValveFlow15.TabIndex = 4;
            this.numValveFlow15.Tag = "ValveFlow15";
            this.numValveFlow15.Value = new decimal(new int[] {
            50,
            0,
            0,
            0});
            // 
            // numValveFlow2
            // 
            this.numValveFlow2.DecimalPlaces = 1;
            this.numValveFlow2.Location = new System.Drawing.Point(208, 81);
            this.numValveFlow2.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.numValveFlow2.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numValveFlow2.Name = "numValveFlow2";
            this.numValveFlow2.Size = new System.Drawing.Size(93, 22);
            this.numValveFlow2.TabIndex = 6;
            this.numValveFlow2.Tag = "ValveFlow2";
            this.numValveFlow2.Value = new decimal(new int[] {
            85,
            0,
            0,
            0});
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.flowLayoutPanel1);
            this.groupBox5.Controls.Add(this.txtMainLabelSuffix);
            this.groupBox5.Controls.Add(this.label13);
            this.groupBox5.Controls.Add(this.btnMainLabelColor);
            this.groupBox5.Controls.Add(this.label14);
            this.groupBox5.Controls.Add(this.numMainLabelHeight);
            this.groupBox5.Controls.Add(this.label15);
            this.groupBox5.Location = new System.Drawing.Point(439, 263);
            this.groupBox5.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox5.Size = new System.Drawing.Size(404, 123);
            this.groupBox5.TabIndex = 10;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Mainline Labels";
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.lblLayerPrefix1);
            this.flowLayoutPanel1.Controls.Add(this.txtMainLabelLayerName);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(124, 32);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(222, 27);
            this.flowLayoutPanel1.TabIndex = 10;
            // 
            // lblLayerPrefix1
            // 
            this.lblLayerPrefix1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblLayerPrefix1.AutoSize = true;
            this.lblLayerPrefix1.Enabled = false;
            this.lblLayerPrefix1.Location = new System.Drawing.Point(3, 4);
            this.lblLayerPrefix1.Name = "lblLayerPrefix1";
            this.lblLayerPrefix1.Size = new System.Drawing.Size(53, 17);
            this.lblLayerPrefix1.TabIndex = 10;
            this.lblLayerPrefix1.Text = "03284-";
            this.lblLayerPrefix1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // txtMainLabelLayerName
            // 
            this.txtMainLabelLayerName.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txtMainLabelLayerName.Location = new System.Drawing.Point(62, 2);
            this.txtMainLabelLayerName.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtMainLabelLayerName.Name = "txtMainLabelLayerName";
            this.txtMainLabelLayerName.Size = new System.Drawing.Size(154, 22);
            this.txtMainLabelLayerName.TabIndex = 6;
            this.txtMainLabelLayerName.Tag = "MainLabelLayerName";
            this.txtMainLabelLayerName.Text = "03284-MainSize";
            // 
            // txtMainLabelSuffix
            // 
            this.txtMainLabelSuffix.Location = new System.Drawing.Point(123, 64);
            this.txtMainLabelSuffix.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtMainLabelSuffix.Name = "txtMainLabelSuffix";
            this.txtMainLabelSuffix.Size = new System.Drawing.Size(128, 22);
            this.txtMainLabelSuffix.TabIndex = 9;
            this.txtMainLabelSuffix.Tag = "MainlineSuffix";
            this.txtMainLabelSuffix.Text = "\"";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(52, 66);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(46, 17);
            this.label13.TabIndex = 8;
            this.label13.Text = "Suffix:";
            // 
            // btnMainLabelColor
            // 
            this.btnMainLabelColor.Location = new System.Drawing.Point(352, 34);
            this.btnMainLabelColor.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnMainLabelColor.Name = "btnMainLabelColor";
            this.btnMainLabelColor.Size = new System.Drawing.Size(23, 21);
            this.btnMainLabelColor.TabIndex = 7;
            this.btnMainLabelColor.UseVisualStyleBackColor = true;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(52, 36);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(48, 17);
            this.label14.TabIndex = 5;
            this.label14.Text = "Layer:";
            // 
            // numMainLabelHeight
            // 
            this.numMainLabelHeight.DecimalPlaces = 3;
            this.numMainLabelHeight.Increment = new decimal(new int[] {
            25,
            0,
            0,
            196608});
            this.numMainLabelHeight.Location = new System.Drawing.Point(124, 90);
            this.numMainLabelHeight.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.numMainLabelHeight.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numMainLabelHeight.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            131072});
            this.numMainLabelHeight.Name = "numMainLabelHeight";
            this.numMainLabelHeight.Size = new System.Drawing.Size(70, 22);
            this.numMainLabelHeight.TabIndex = 0;
            this.numMainLabelHeight.Tag = "MainLabelHeight";
            this.numMainLabelHeight.Value = new decimal(new int[] {
            125,
            0,
            0,
            196608});
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(20, 91);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(80, 17);
            this.label15.TabIndex = 1;
            this.label15.Text = "Text Height";
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.flowLayoutPanel2);
            this.groupBox4.Controls.Add(this.txtLateralLabelSuffix);
            this.groupBox4.Controls.Add(this.label12);
            this.groupBox4.Controls.Add(this.btnLateralLabelColor);
            this.groupBox4.Controls.Add(this.chkLabelEnds);
            this.groupBox4.Controls.Add(this.label11);
            this.groupBox4.Controls.Add(this.chkShowFlowArrow);
            this.groupBox4.Controls.Add(this.numLatLabelHeight);
            this.groupBox4.Controls.Add(this.chkShowPipeProps);
            this.groupBox4.Controls.Add(this.label7);
            this.groupBox4.Controls.Add(this.chkMinLatSize);
            this.groupBox4.Location = new System.Drawing.Point(439, 14);
            this.groupBox4.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox4.Size = new System.Drawing.Size(404, 221);
            this.groupBox4.TabIndex = 8;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Lateral Labels";
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.Controls.Add(this.lblLayerPrefix2);
            this.flowLayoutPanel2.Controls.Add(this.txtLateralLabelLayerName);
            this.flowLayoutPanel2.Location = new System.Drawing.Point(123, 16);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(216, 27);
            this.flowLayoutPanel2.TabIndex = 20;
            // 
            // lblLayerPrefix2
            // 
            this.lblLayerPrefix2.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblLayerPrefix2.AutoSize = true;
            this.lblLayerPrefix2.Enabled = false;
            this.lblLayerPrefix2.Location = new System.Drawing.Point(3, 4);
            this.lblLayerPrefix2.Name = "lblLayerPrefix2";
            this.lblLayerPrefix2.Size = new System.Drawing.Size(53, 17);
            this.lblLayerPrefix2.TabIndex = 10;
            this.lblLayerPrefix2.Text = "03284-";
            this.lblLayerPrefix2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // txtLateralLabelLayerName
            // 
            this.txtLateralLabelLayerName.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txtLateralLabelLayerName.Location = new System.Drawing.Point(62, 2);
            this.txtLateralLabelLayerName.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtLateralLabelLayerName.Name = "txtLateralLabelLayerName";
            this.txtLateralLabelLayerName.Size = new System.Drawing.Size(150, 22);
            this.txtLateralLabelLayerName.TabIndex = 6;
            this.txtLateralLabelLayerName.Tag = "LatLabelLayerName";
            this.txtLateralLabelLayerName.Text = "03284-LateralSize";
            // 
            // txtLateralLabelSuffix
            // 
            this.txtLateralLabelSuffix.Location = new System.Drawing.Point(123, 48);
            this.txtLateralLabelSuffix.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtLateralLabelSuffix.Name = "txtLateralLabelSuffix";
            this.txtLateralLabelSuffix.Size = new System.Drawing.Size(128, 22);
            this.txtLateralLabelSuffix.TabIndex = 9;
            this.txtLateralLabelSuffix.Tag = "LateralSuffix";
            this.txtLateralLabelSuffix.Text = "\"";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(52, 50);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(46, 17);
            this.label12.TabIndex = 8;
            this.label12.Text = "Suffix:";
            // 
            // btnLateralLabelColor
            // 
            this.btnLateralLabelColor.Location = new System.Drawing.Point(341, 20);
            this.btnLateralLabelColor.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnLateralLabelColor.Name = "btnLateralLabelColor";
            this.btnLateralLabelColor.Size = new System.Drawing.Size(23, 21);
            this.btnLateralLabelColor.TabIndex = 7;
            this.btnLateralLabelColor.UseVisualStyleBackColor = true;
            // 
            // chkLabelEnds
            // 
            this.chkLabelEnds.AutoSize = true;
            this.chkLabelEnds.Location = new System.Drawing.Point(22, 189);
            this.chkLabelEnds.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.chkLabelEnds.Name = "chkLabelEnds";
            this.chkLabelEnds.Size = new System.Drawing.Size(133, 21);
            this.chkLabelEnds.TabIndex = 15;
            this.chkLabelEnds.Tag = "LabelLastPipe";
            this.chkLabelEnds.Text = "Label End Pipes";
            this.chkLabelEnds.UseVisualStyleBackColor = true;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(51, 23);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(48, 17);
            this.label11.TabIndex = 5;
            this.label11.Text = "Layer:";
            // 
            // chkShowFlowArrow
            // 
            this.chkShowFlowArrow.AutoSize = true;
            this.chkShowFlowArrow.Checked = true;
            this.chkShowFlowArrow.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkShowFlowArrow.Location = new System.Drawing.Point(22, 164);
            this.chkShowFlowArrow.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.chkShowFlowArrow.Name = "chkShowFlowArrow";
            this.chkShowFlowArrow.Size = new System.Drawing.Size(143, 21);
            this.chkShowFlowArrow.TabIndex = 14;
            this.chkShowFlowArrow.Tag = "ShowFlowArrow";
            this.chkShowFlowArrow.Text = "Show Flow Arrows";
            this.chkShowFlowArrow.UseVisualStyleBackColor = true;
            // 
            // numLatLabelHeight
            // 
            this.numLatLabelHeight.DecimalPlaces = 3;
            this.numLatLabelHeight.Increment = new decimal(new int[] {
            25,
            0,
            0,
            196608});
            this.numLatLabelHeight.Location = new System.Drawing.Point(123, 74);
            this.numLatLabelHeight.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.numLatLabelHeight.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numLatLabelHeight.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            131072});
            this.numLatLabelHeight.Name = "numLatLabelHeight";
            this.numLatLabelHeight.Size = new System.Drawing.Size(70, 22);
            this.numLatLabelHeight.TabIndex = 0;
            this.numLatLabelHeight.Tag = "LatLabelHeight";
            this.numLatLabelHeight.Value = new decimal(new int[] {
            10,
            0,
            0,
            131072});
            // 
            // chkShowPipeProps
            // 
            this.chkShowPipeProps.AutoSize = true;
            this.chkShowPipeProps.Location = new System.Drawing.Point(22, 140);
            this.chkShowPipeProps.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.chkShowPipeProps.Name = "chkShowPipeProps";
            this.chkShowPipeProps.Size = new System.Drawing.Size(165, 21);
            this.chkShowPipeProps.TabIndex = 13;
            this.chkShowPipeProps.Tag = "ShowPipeProp";
            this.chkShowPipeProps.Text = "Show Pipe Properties";
            this.chkShowPipeProps.UseVisualStyleBackColor = true;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(19, 75);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(80, 17);
            this.label7.TabIndex = 1;
            this.label7.Text = "Text Height";
            // 
            // chkMinLatSize
            // 
            this.chkMinLatSize.AutoSize = true;
            this.chkMinLatSize.Location = new System.Drawing.Point(22, 116);
            this.chkMinLatSize.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.chkMinLatSize.Name = "chkMinLatSize";
            this.chkMinLatSize.Size = new System.Drawing.Size(154, 21);
            this.chkMinLatSize.TabIndex = 12;
            this.chkMinLatSize.Tag = "LabelSmallestPipe";
            this.chkMinLatSize.Text = "Label Smallest Pipe";
            this.chkMinLatSize.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(740, 539);
            this.btnOK.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(67, 27);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK\r\n";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(813, 539);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(67, 27);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnSaveDefaults
            // 
            this.btnSaveDefaults.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnSaveDefaults.Location = new System.Drawing.Point(11, 541);
            this.btnSaveDefaults.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnSaveDefaults.Name = "btnSaveDefaults";
            this.btnSaveDefaults.Size = new System.Drawing.Size(121, 26);
            this.btnSaveDefaults.TabIndex = 3;
            this.btnSaveDefaults.Text = "Save as Default";
            this.btnSaveDefaults.UseVisualStyleBackColor = true;
            this.btnSaveDefaults.Click += new System.EventHandler(this.btnSaveDefaults_Click);
            // 
            // btnRestoreDefaults
            // 
            this.btnRestoreDefaults.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnRestoreDefaults.Location = new System.Drawing.Point(137, 541);
            this.btnRestoreDefaults.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnRestoreDefaults.Name = "btnRestoreDefaults";
            this.btnRestoreDefaults.Size = new System.Drawing.Size(136, 26);
            this.btnRestoreDefaults.TabIndex = 4;
            this.btnRestoreDefaults.Text = "Restore Defaults";
            this.btnRestoreDefaults.UseVisualStyleBackColor = true;
            this.btnRestoreDefaults.Click += new System.EventHandler(this.btnRestoreDefaults_Click);
            // 
            // SettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(888, 570);
            this.Controls.Add(this.btnRestoreDefaults);
            this.Controls.Add(this.btnSaveDefaults);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.tabControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Name = "SettingsForm";
            this.Text = "Irrigation Settings";
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
            this.tabPage2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numSleeveWidth)).EndInit();
            this.groupBox9.ResumeLayout(false);
            this.groupBox9.PerformLayout();
            this.flowLayoutPanel7.ResumeLayout(false);
            this.flowLayoutPanel7.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numTreeDripWidth)).EndInit();
            this.groupBox8.ResumeLayout(false);
            this.groupBox8.PerformLayout();
            this.flowLayoutPanel6.ResumeLayout(false);
            this.flowLayoutPanel6.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numShrubDripWidth)).EndInit();
            this.groupBox7.ResumeLayout(false);
            this.groupBox7.PerformLayout();
            this.flowLayoutPanel5.ResumeLayout(false);
            this.flowLayoutPanel5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numPolyDripWidth)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.flowLayoutPanel3.ResumeLayout(false);
            this.flowLayoutPanel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numMainWidth)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.flowLayoutPanel4.ResumeLayout(false);
            this.flowLayoutPanel4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numLatWidth)).EndInit();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numLatPressureDrop)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxLatVelocity)).EndInit();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numDesignatorScale)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numValveFlow1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numValveFlow15)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numValveFlow2)).EndInit();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numMainLabelHeight)).EndInit();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numLatLabelHeight)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

    }
}
