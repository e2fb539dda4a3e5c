namespace ZALBENEX.Palettes
{
    partial class MainlineAnalyzeControl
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnSolve = new System.Windows.Forms.Button();
            this.btnAddDemand = new System.Windows.Forms.Button();
            this.btnClearDemands = new System.Windows.Forms.Button();
            this.btnReport = new System.Windows.Forms.Button();
            this.networkSplitContainer = new System.Windows.Forms.SplitContainer();
            this.grdNodes = new System.Windows.Forms.DataGridView();
            this.nodeTopPanel = new System.Windows.Forms.Panel();
            this.chkDemandOnly = new System.Windows.Forms.CheckBox();
            this.lblNodes = new System.Windows.Forms.Label();
            this.nodeBottomPanel = new System.Windows.Forms.Panel();
            this.lblTotalFlowLabel = new System.Windows.Forms.Label();
            this.lblTotalFlow = new System.Windows.Forms.Label();
            this.lblLinks = new System.Windows.Forms.Label();
            this.grdLinks = new System.Windows.Forms.DataGridView();
            this.chkActiveOnly = new System.Windows.Forms.CheckBox();
            this.btnPOCPressure = new System.Windows.Forms.Button();
            this.btnNextTimeStep = new System.Windows.Forms.Button();
            this.btnPrevTimeStep = new System.Windows.Forms.Button();
            this.lblValveCount = new System.Windows.Forms.Label();
            this.cmdSizeScenario = new System.Windows.Forms.Button();
            this.myToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.btnSizeIndividualZones = new System.Windows.Forms.Button();
            this.btnSaveDemandScenario = new System.Windows.Forms.Button();
            this.groupSingleZones = new System.Windows.Forms.GroupBox();
            this.outerSplitContainer = new System.Windows.Forms.SplitContainer();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.trkbarArrowSize = new System.Windows.Forms.TrackBar();
            this.trkbarDemandLabelSize = new System.Windows.Forms.TrackBar();
            this.trkbarLinkLabelSize = new System.Windows.Forms.TrackBar();
            this.chkShowArrows = new System.Windows.Forms.CheckBox();
            this.chkShowLinkLabels = new System.Windows.Forms.CheckBox();
            this.chkShowNodeLabels = new System.Windows.Forms.CheckBox();
            this.lblScenarios = new System.Windows.Forms.Label();
            this.cboScenarios = new System.Windows.Forms.ComboBox();
            this.lblStatus = new System.Windows.Forms.Label();
            this.btnSetActivePOC = new System.Windows.Forms.Button();
            this.btnClearActivePOCs = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.networkSplitContainer)).BeginInit();
            this.networkSplitContainer.Panel1.SuspendLayout();
            this.networkSplitContainer.Panel2.SuspendLayout();
            this.networkSplitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdNodes)).BeginInit();
            this.nodeTopPanel.SuspendLayout();
            this.nodeBottomPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdLinks)).BeginInit();
            this.groupSingleZones.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.outerSplitContainer)).BeginInit();
            this.outerSplitContainer.Panel1.SuspendLayout();
            this.outerSplitContainer.Panel2.SuspendLayout();
            this.outerSplitContainer.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trkbarArrowSize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trkbarDemandLabelSize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trkbarLinkLabelSize)).BeginInit();
            this.SuspendLayout();
            // 
            // btnSolve
            // 
            this.btnSolve.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnSolve.Location = new System.Drawing.Point(214, 930);
            this.btnSolve.Name = "btnSolve";
            this.btnSolve.Size = new System.Drawing.Size(95, 53);
            this.btnSolve.TabIndex = 4;
            this.btnSolve.Text = "Solve";
            this.btnSolve.UseVisualStyleBackColor = true;
            this.btnSolve.Click += new System.EventHandler(this.cmdRefresh_Click);
            // 
            // btnAddDemand
            // 
            this.btnAddDemand.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAddDemand.Location = new System.Drawing.Point(407, 11);
            this.btnAddDemand.Name = "btnAddDemand";
            this.btnAddDemand.Size = new System.Drawing.Size(120, 29);
            this.btnAddDemand.TabIndex = 5;
            this.btnAddDemand.Text = "Add Demands";
            this.btnAddDemand.UseVisualStyleBackColor = true;
            this.btnAddDemand.Click += new System.EventHandler(this.btnAddDemand_Click);
            // 
            // btnClearDemands
            // 
            this.btnClearDemands.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClearDemands.Location = new System.Drawing.Point(269, 11);
            this.btnClearDemands.Name = "btnClearDemands";
            this.btnClearDemands.Size = new System.Drawing.Size(120, 29);
            this.btnClearDemands.TabIndex = 6;
            this.btnClearDemands.Text = "Clear Demands";
            this.btnClearDemands.UseVisualStyleBackColor = true;
            this.btnClearDemands.Click += new System.EventHandler(this.btnClearDemands_Click);
            // 
            // btnReport
            // 
            this.btnReport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnReport.Location = new System.Drawing.Point(133, 930);
            this.btnReport.Name = "btnReport";
            this.btnReport.Size = new System.Drawing.Size(75, 52);
            this.btnReport.TabIndex = 7;
            this.btnReport.Text = "Report";
            this.myToolTip.SetToolTip(this.btnReport, "Create a tab delimted report file in the drawing folder.");
            this.btnReport.UseVisualStyleBackColor = true;
            this.btnReport.Click += new System.EventHandler(this.btnReport_Click);
            // 
            // networkSplitContainer
            // 
            this.networkSplitContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.networkSplitContainer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.networkSplitContainer.Location = new System.Drawing.Point(0, 3);
            this.networkSplitContainer.Name = "networkSplitContainer";
            this.networkSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // networkSplitContainer.Panel1
            // 
            this.networkSplitContainer.Panel1.Controls.Add(this.grdNodes);
            this.networkSplitContainer.Panel1.Controls.Add(this.nodeTopPanel);
            this.networkSplitContainer.Panel1.Controls.Add(this.nodeBottomPanel);
            this.networkSplitContainer.Panel1.Padding = new System.Windows.Forms.Padding(2);
            // 
            // networkSplitContainer.Panel2
            // 
            this.networkSplitContainer.Panel2.Controls.Add(this.lblLinks);
            this.networkSplitContainer.Panel2.Controls.Add(this.grdLinks);
            this.networkSplitContainer.Size = new System.Drawing.Size(708, 671);
            this.networkSplitContainer.SplitterDistance = 295;
            this.networkSplitContainer.TabIndex = 11;
            // 
            // grdNodes
            // 
            this.grdNodes.AllowUserToAddRows = false;
            this.grdNodes.AllowUserToDeleteRows = false;
            this.grdNodes.AllowUserToResizeRows = false;
            this.grdNodes.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.grdNodes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdNodes.Location = new System.Drawing.Point(2, 31);
            this.grdNodes.Name = "grdNodes";
            this.grdNodes.RowTemplate.Height = 24;
            this.grdNodes.Size = new System.Drawing.Size(700, 210);
            this.grdNodes.TabIndex = 16;
            this.grdNodes.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.NodeDoubleClick);
            // 
            // nodeTopPanel
            // 
            this.nodeTopPanel.Controls.Add(this.chkDemandOnly);
            this.nodeTopPanel.Controls.Add(this.lblNodes);
            this.nodeTopPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.nodeTopPanel.Location = new System.Drawing.Point(2, 2);
            this.nodeTopPanel.Name = "nodeTopPanel";
            this.nodeTopPanel.Size = new System.Drawing.Size(700, 29);
            this.nodeTopPanel.TabIndex = 18;
            // 
            // chkDemandOnly
            // 
            this.chkDemandOnly.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chkDemandOnly.AutoSize = true;
            this.chkDemandOnly.Checked = true;
            this.chkDemandOnly.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkDemandOnly.Location = new System.Drawing.Point(476, 2);
            this.chkDemandOnly.Name = "chkDemandOnly";
            this.chkDemandOnly.Size = new System.Drawing.Size(221, 21);
            this.chkDemandOnly.TabIndex = 13;
            this.chkDemandOnly.Text = "Only show nodes with demand";
            this.chkDemandOnly.UseVisualStyleBackColor = true;
            this.chkDemandOnly.CheckedChanged += new System.EventHandler(this.chkDemandOnly_CheckedChanged);
            // 
            // lblNodes
            // 
            this.lblNodes.AutoSize = true;
            this.lblNodes.Location = new System.Drawing.Point(3, 2);
            this.lblNodes.Name = "lblNodes";
            this.lblNodes.Size = new System.Drawing.Size(53, 17);
            this.lblNodes.TabIndex = 14;
            this.lblNodes.Text = "Nodes:";
            // 
            // nodeBottomPanel
            // 
            this.nodeBottomPanel.Controls.Add(this.lblTotalFlowLabel);
            this.nodeBottomPanel.Controls.Add(this.lblTotalFlow);
            this.nodeBottomPanel.Controls.Add(this.btnAddDemand);
            this.nodeBottomPanel.Controls.Add(this.btnClearDemands);
            this.nodeBottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.nodeBottomPanel.Location = new System.Drawing.Point(2, 241);
            this.nodeBottomPanel.Name = "nodeBottomPanel";
            this.nodeBottomPanel.Size = new System.Drawing.Size(700, 48);
            this.nodeBottomPanel.TabIndex = 17;
            // 
            // lblTotalFlowLabel
            // 
            this.lblTotalFlowLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTotalFlowLabel.AutoSize = true;
            this.lblTotalFlowLabel.Location = new System.Drawing.Point(533, 17);
            this.lblTotalFlowLabel.Margin = new System.Windows.Forms.Padding(3);
            this.lblTotalFlowLabel.Name = "lblTotalFlowLabel";
            this.lblTotalFlowLabel.Size = new System.Drawing.Size(101, 17);
            this.lblTotalFlowLabel.TabIndex = 11;
            this.lblTotalFlowLabel.Text = "Total Demand:";
            this.lblTotalFlowLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblTotalFlow
            // 
            this.lblTotalFlow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTotalFlow.AutoSize = true;
            this.lblTotalFlow.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTotalFlow.Location = new System.Drawing.Point(638, 17);
            this.lblTotalFlow.Margin = new System.Windows.Forms.Padding(3, 3, 3, 1);
            this.lblTotalFlow.Name = "lblTotalFlow";
            this.lblTotalFlow.Size = new System.Drawing.Size(45, 17);
            this.lblTotalFlow.TabIndex = 12;
            this.lblTotalFlow.Text = "Total";
            // 
            // lblLinks
            // 
            this.lblLinks.AutoSize = true;
            this.lblLinks.Location = new System.Drawing.Point(3, 3);
            this.lblLinks.Margin = new System.Windows.Forms.Padding(3);
            this.lblLinks.Name = "lblLinks";
            this.lblLinks.Size = new System.Drawing.Size(45, 17);
            this.lblLinks.TabIndex = 4;
            this.lblLinks.Text = "Links:";
            // 
            // grdLinks
            // 
            this.grdLinks.AllowUserToAddRows = false;
            this.grdLinks.AllowUserToDeleteRows = false;
            this.grdLinks.AllowUserToOrderColumns = true;
            this.grdLinks.AllowUserToResizeRows = false;
            this.grdLinks.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grdLinks.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.grdLinks.Location = new System.Drawing.Point(-2, 26);
            this.grdLinks.Name = "grdLinks";
            this.grdLinks.RowTemplate.Height = 24;
            this.grdLinks.Size = new System.Drawing.Size(708, 344);
            this.grdLinks.TabIndex = 3;
            this.grdLinks.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.LinkDoubleClick);
            // 
            // chkActiveOnly
            // 
            this.chkActiveOnly.AutoSize = true;
            this.chkActiveOnly.Checked = true;
            this.chkActiveOnly.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkActiveOnly.Location = new System.Drawing.Point(7, 3);
            this.chkActiveOnly.Name = "chkActiveOnly";
            this.chkActiveOnly.Size = new System.Drawing.Size(183, 21);
            this.chkActiveOnly.TabIndex = 12;
            this.chkActiveOnly.Text = "Show Active Zones Only";
            this.chkActiveOnly.UseVisualStyleBackColor = true;
            this.chkActiveOnly.CheckedChanged += new System.EventHandler(this.chkActiveOnly_CheckedChanged);
            // 
            // btnPOCPressure
            // 
            this.btnPOCPressure.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnPOCPressure.Location = new System.Drawing.Point(7, 930);
            this.btnPOCPressure.Name = "btnPOCPressure";
            this.btnPOCPressure.Size = new System.Drawing.Size(120, 52);
            this.btnPOCPressure.TabIndex = 13;
            this.btnPOCPressure.Text = "Set POC Pressure";
            this.btnPOCPressure.UseVisualStyleBackColor = true;
            this.btnPOCPressure.Click += new System.EventHandler(this.btnPOCPressure_Click);
            // 
            // btnNextTimeStep
            // 
            this.btnNextTimeStep.Location = new System.Drawing.Point(74, 53);
            this.btnNextTimeStep.Name = "btnNextTimeStep";
            this.btnNextTimeStep.Size = new System.Drawing.Size(60, 49);
            this.btnNextTimeStep.TabIndex = 14;
            this.btnNextTimeStep.Text = ">";
            this.btnNextTimeStep.UseVisualStyleBackColor = true;
            this.btnNextTimeStep.Click += new System.EventHandler(this.btnNextTimeStep_Click);
            // 
            // btnPrevTimeStep
            // 
            this.btnPrevTimeStep.Location = new System.Drawing.Point(8, 53);
            this.btnPrevTimeStep.Name = "btnPrevTimeStep";
            this.btnPrevTimeStep.Size = new System.Drawing.Size(60, 49);
            this.btnPrevTimeStep.TabIndex = 15;
            this.btnPrevTimeStep.Text = "<";
            this.btnPrevTimeStep.UseVisualStyleBackColor = true;
            this.btnPrevTimeStep.Click += new System.EventHandler(this.btnPrevTimeStep_Click);
            // 
            // lblValveCount
            // 
            this.lblValveCount.AutoSize = true;
            this.lblValveCount.Location = new System.Drawing.Point(58, 30);
            this.lblValveCount.Name = "lblValveCount";
            this.lblValveCount.Size = new System.Drawing.Size(29, 17);
            this.lblValveCount.TabIndex = 16;
            this.lblValveCount.Text = "1/X";
            this.lblValveCount.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // cmdSizeScenario
            // 
            this.cmdSizeScenario.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cmdSizeScenario.Location = new System.Drawing.Point(315, 930);
            this.cmdSizeScenario.Name = "cmdSizeScenario";
            this.cmdSizeScenario.Size = new System.Drawing.Size(123, 54);
            this.cmdSizeScenario.TabIndex = 17;
            this.cmdSizeScenario.Text = "Size Scenario";
            this.myToolTip.SetToolTip(this.cmdSizeScenario, "Size pipes for maximum velocity. Pipes will only upsize, never downsize.");
            this.cmdSizeScenario.UseVisualStyleBackColor = true;
            this.cmdSizeScenario.Click += new System.EventHandler(this.cmdSizeScenario_Click);
            // 
            // btnSizeIndividualZones
            // 
            this.btnSizeIndividualZones.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnSizeIndividualZones.Location = new System.Drawing.Point(444, 930);
            this.btnSizeIndividualZones.Name = "btnSizeIndividualZones";
            this.btnSizeIndividualZones.Size = new System.Drawing.Size(123, 54);
            this.btnSizeIndividualZones.TabIndex = 22;
            this.btnSizeIndividualZones.Text = "Size for all Zones";
            this.myToolTip.SetToolTip(this.btnSizeIndividualZones, "Iterate over all zones, sizing pipes for velocity.\r\n");
            this.btnSizeIndividualZones.UseVisualStyleBackColor = true;
            this.btnSizeIndividualZones.Click += new System.EventHandler(this.btnSizeIndividualZones_Click);
            // 
            // btnSaveDemandScenario
            // 
            this.btnSaveDemandScenario.Location = new System.Drawing.Point(4, 84);
            this.btnSaveDemandScenario.Name = "btnSaveDemandScenario";
            this.btnSaveDemandScenario.Size = new System.Drawing.Size(172, 31);
            this.btnSaveDemandScenario.TabIndex = 18;
            this.btnSaveDemandScenario.Text = "Save Demand Scenario";
            this.btnSaveDemandScenario.UseVisualStyleBackColor = true;
            this.btnSaveDemandScenario.Click += new System.EventHandler(this.btnSaveDemandScenario_Click);
            // 
            // groupSingleZones
            // 
            this.groupSingleZones.Controls.Add(this.btnNextTimeStep);
            this.groupSingleZones.Controls.Add(this.btnPrevTimeStep);
            this.groupSingleZones.Controls.Add(this.lblValveCount);
            this.groupSingleZones.Location = new System.Drawing.Point(196, 13);
            this.groupSingleZones.Name = "groupSingleZones";
            this.groupSingleZones.Size = new System.Drawing.Size(142, 122);
            this.groupSingleZones.TabIndex = 20;
            this.groupSingleZones.TabStop = false;
            this.groupSingleZones.Text = "Individual Zones";
            // 
            // outerSplitContainer
            // 
            this.outerSplitContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.outerSplitContainer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.outerSplitContainer.Location = new System.Drawing.Point(3, 30);
            this.outerSplitContainer.Name = "outerSplitContainer";
            this.outerSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // outerSplitContainer.Panel1
            // 
            this.outerSplitContainer.Panel1.Controls.Add(this.btnClearActivePOCs);
            this.outerSplitContainer.Panel1.Controls.Add(this.btnSetActivePOC);
            this.outerSplitContainer.Panel1.Controls.Add(this.groupBox1);
            this.outerSplitContainer.Panel1.Controls.Add(this.lblScenarios);
            this.outerSplitContainer.Panel1.Controls.Add(this.cboScenarios);
            this.outerSplitContainer.Panel1.Controls.Add(this.btnSaveDemandScenario);
            this.outerSplitContainer.Panel1.Controls.Add(this.groupSingleZones);
            // 
            // outerSplitContainer.Panel2
            // 
            this.outerSplitContainer.Panel2.Controls.Add(this.networkSplitContainer);
            this.outerSplitContainer.Size = new System.Drawing.Size(715, 881);
            this.outerSplitContainer.SplitterDistance = 196;
            this.outerSplitContainer.TabIndex = 21;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.trkbarArrowSize);
            this.groupBox1.Controls.Add(this.trkbarDemandLabelSize);
            this.groupBox1.Controls.Add(this.trkbarLinkLabelSize);
            this.groupBox1.Controls.Add(this.chkShowArrows);
            this.groupBox1.Controls.Add(this.chkShowLinkLabels);
            this.groupBox1.Controls.Add(this.chkShowNodeLabels);
            this.groupBox1.Location = new System.Drawing.Point(354, 16);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(347, 119);
            this.groupBox1.TabIndex = 26;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Labels";
            // 
            // trkbarArrowSize
            // 
            this.trkbarArrowSize.AutoSize = false;
            this.trkbarArrowSize.LargeChange = 2;
            this.trkbarArrowSize.Location = new System.Drawing.Point(213, 19);
            this.trkbarArrowSize.Minimum = 1;
            this.trkbarArrowSize.Name = "trkbarArrowSize";
            this.trkbarArrowSize.Size = new System.Drawing.Size(120, 25);
            this.trkbarArrowSize.TabIndex = 28;
            this.trkbarArrowSize.Value = 5;
            // 
            // trkbarDemandLabelSize
            // 
            this.trkbarDemandLabelSize.AutoSize = false;
            this.trkbarDemandLabelSize.Location = new System.Drawing.Point(213, 73);
            this.trkbarDemandLabelSize.Minimum = 1;
            this.trkbarDemandLabelSize.Name = "trkbarDemandLabelSize";
            this.trkbarDemandLabelSize.Size = new System.Drawing.Size(120, 25);
            this.trkbarDemandLabelSize.TabIndex = 27;
            this.trkbarDemandLabelSize.Value = 5;
            // 
            // trkbarLinkLabelSize
            // 
            this.trkbarLinkLabelSize.AutoSize = false;
            this.trkbarLinkLabelSize.Location = new System.Drawing.Point(213, 49);
            this.trkbarLinkLabelSize.Minimum = 1;
            this.trkbarLinkLabelSize.Name = "trkbarLinkLabelSize";
            this.trkbarLinkLabelSize.Size = new System.Drawing.Size(120, 25);
            this.trkbarLinkLabelSize.TabIndex = 26;
            this.trkbarLinkLabelSize.Value = 5;
            // 
            // chkShowArrows
            // 
            this.chkShowArrows.AutoSize = true;
            this.chkShowArrows.Checked = true;
            this.chkShowArrows.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkShowArrows.Location = new System.Drawing.Point(35, 22);
            this.chkShowArrows.Name = "chkShowArrows";
            this.chkShowArrows.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.chkShowArrows.Size = new System.Drawing.Size(143, 21);
            this.chkShowArrows.TabIndex = 23;
            this.chkShowArrows.Text = "Show Flow Arrows";
            this.chkShowArrows.UseVisualStyleBackColor = true;
            this.chkShowArrows.CheckedChanged += new System.EventHandler(this.chkShowArrows_CheckedChanged);
            // 
            // chkShowLinkLabels
            // 
            this.chkShowLinkLabels.AutoSize = true;
            this.chkShowLinkLabels.Checked = true;
            this.chkShowLinkLabels.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkShowLinkLabels.Location = new System.Drawing.Point(38, 49);
            this.chkShowLinkLabels.Name = "chkShowLinkLabels";
            this.chkShowLinkLabels.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.chkShowLinkLabels.Size = new System.Drawing.Size(140, 21);
            this.chkShowLinkLabels.TabIndex = 25;
            this.chkShowLinkLabels.Text = "Show Link Labels";
            this.chkShowLinkLabels.UseVisualStyleBackColor = true;
            this.chkShowLinkLabels.CheckedChanged += new System.EventHandler(this.chkShowLinkLabels_CheckedChanged);
            // 
            // chkShowNodeLabels
            // 
            this.chkShowNodeLabels.AutoSize = true;
            this.chkShowNodeLabels.Checked = true;
            this.chkShowNodeLabels.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkShowNodeLabels.Location = new System.Drawing.Point(11, 77);
            this.chkShowNodeLabels.Name = "chkShowNodeLabels";
            this.chkShowNodeLabels.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.chkShowNodeLabels.Size = new System.Drawing.Size(167, 21);
            this.chkShowNodeLabels.TabIndex = 24;
            this.chkShowNodeLabels.Text = "Show Demand Labels";
            this.chkShowNodeLabels.UseVisualStyleBackColor = true;
            this.chkShowNodeLabels.CheckedChanged += new System.EventHandler(this.chkShowNodeLabels_CheckedChanged);
            // 
            // lblScenarios
            // 
            this.lblScenarios.AutoSize = true;
            this.lblScenarios.Location = new System.Drawing.Point(12, 13);
            this.lblScenarios.Name = "lblScenarios";
            this.lblScenarios.Size = new System.Drawing.Size(132, 17);
            this.lblScenarios.TabIndex = 22;
            this.lblScenarios.Text = "Demand Scenarios:";
            // 
            // cboScenarios
            // 
            this.cboScenarios.FormattingEnabled = true;
            this.cboScenarios.Location = new System.Drawing.Point(4, 43);
            this.cboScenarios.Name = "cboScenarios";
            this.cboScenarios.Size = new System.Drawing.Size(172, 24);
            this.cboScenarios.TabIndex = 21;
            this.cboScenarios.SelectedIndexChanged += new System.EventHandler(this.cboScenario_change);
            // 
            // lblStatus
            // 
            this.lblStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(582, 965);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(71, 17);
            this.lblStatus.TabIndex = 23;
            this.lblStatus.Text = "Unsolved.";
            // 
            // btnSetActivePOC
            // 
            this.btnSetActivePOC.Location = new System.Drawing.Point(4, 141);
            this.btnSetActivePOC.Name = "btnSetActivePOC";
            this.btnSetActivePOC.Size = new System.Drawing.Size(172, 36);
            this.btnSetActivePOC.TabIndex = 27;
            this.btnSetActivePOC.Text = "Set Active POC";
            this.btnSetActivePOC.UseVisualStyleBackColor = true;
            this.btnSetActivePOC.Click += new System.EventHandler(this.btnSetActivePOC_Click);
            // 
            // btnClearActivePOCs
            // 
            this.btnClearActivePOCs.Location = new System.Drawing.Point(196, 141);
            this.btnClearActivePOCs.Name = "btnClearActivePOCs";
            this.btnClearActivePOCs.Size = new System.Drawing.Size(172, 36);
            this.btnClearActivePOCs.TabIndex = 28;
            this.btnClearActivePOCs.Text = "Clear Active POCs";
            this.myToolTip.SetToolTip(this.btnClearActivePOCs, "Clear all active POCs");
            this.btnClearActivePOCs.UseVisualStyleBackColor = true;
            this.btnClearActivePOCs.Click += new System.EventHandler(this.btnClearActivePOCs_Click);
            // 
            // MainlineAnalyzeControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.btnSizeIndividualZones);
            this.Controls.Add(this.outerSplitContainer);
            this.Controls.Add(this.cmdSizeScenario);
            this.Controls.Add(this.btnPOCPressure);
            this.Controls.Add(this.chkActiveOnly);
            this.Controls.Add(this.btnReport);
            this.Controls.Add(this.btnSolve);
            this.Name = "MainlineAnalyzeControl";
            this.Size = new System.Drawing.Size(721, 990);
            this.networkSplitContainer.Panel1.ResumeLayout(false);
            this.networkSplitContainer.Panel2.ResumeLayout(false);
            this.networkSplitContainer.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.networkSplitContainer)).EndInit();
            this.networkSplitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grdNodes)).EndInit();
            this.nodeTopPanel.ResumeLayout(false);
            this.nodeTopPanel.PerformLayout();
            this.nodeBottomPanel.ResumeLayout(false);
            this.nodeBottomPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdLinks)).EndInit();
            this.groupSingleZones.ResumeLayout(false);
            this.groupSingleZones.PerformLayout();
            this.outerSplitContainer.Panel1.ResumeLayout(false);
            this.outerSplitContainer.Panel1.PerformLayout();
            this.outerSplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.outerSplitContainer)).EndInit();
            this.outerSplitContainer.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trkbarArrowSize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trkbarDemandLabelSize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trkbarLinkLabelSize)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnSolve;
        private System.Windows.Forms.Button btnAddDemand;
        private System.Windows.Forms.Button btnClearDemands;
        private System.Windows.Forms.Button btnReport;
        private System.Windows.Forms.SplitContainer networkSplitContainer;
        private System.Windows.Forms.Label lblNodes;
        private System.Windows.Forms.CheckBox chkDemandOnly;
        private System.Windows.Forms.Label lblTotalFlowLabel;
        private System.Windows.Forms.Label lblTotalFlow;
        private System.Windows.Forms.Label lblLinks;
        private System.Windows.Forms.DataGridView grdLinks;
        private System.Windows.Forms.CheckBox chkActiveOnly;
        private System.Windows.Forms.Button btnPOCPressure;
        private System.Windows.Forms.DataGridView grdNodes;
        private System.Windows.Forms.Panel nodeBottomPanel;
        private System.Windows.Forms.Panel nodeTopPanel;
        private System.Windows.Forms.Button btnNextTimeStep;
        private System.Windows.Forms.Button btnPrevTimeStep;
        private System.Windows.Forms.Label lblValveCount;
        private System.Windows.Forms.Button cmdSizeScenario;
        private System.Windows.Forms.ToolTip myToolTip;
        private System.Windows.Forms.Button btnSaveDemandScenario;
        private System.Windows.Forms.GroupBox groupSingleZones;
        private System.Windows.Forms.SplitContainer outerSplitContainer;
        private System.Windows.Forms.Label lblScenarios;
        private System.Windows.Forms.ComboBox cboScenarios;
        private System.Windows.Forms.Button btnSizeIndividualZones;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.CheckBox chkShowLinkLabels;
        private System.Windows.Forms.CheckBox chkShowNodeLabels;
        private System.Windows.Forms.CheckBox chkShowArrows;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TrackBar trkbarLinkLabelSize;
        private System.Windows.Forms.TrackBar trkbarArrowSize;
        private System.Windows.Forms.TrackBar trkbarDemandLabelSize;
        private System.Windows.Forms.Button btnSetActivePOC;
        private System.Windows.Forms.Button btnClearActivePOCs;
    }
}
