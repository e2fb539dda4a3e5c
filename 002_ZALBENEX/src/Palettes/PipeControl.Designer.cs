namespace ZALBENEX.Palettes
{
    partial class PipeControl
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
            this.lblPipes = new System.Windows.Forms.Label();
            this.grdPipes = new System.Windows.Forms.DataGridView();
            this.colID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colClass = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colSize = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colInnerDiameter = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colorPanel = new System.Windows.Forms.Panel();
            this.cboPipeColor = new System.Windows.Forms.ComboBox();
            this.lblPipeColor = new System.Windows.Forms.Label();
            this.pnlButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.btnLateral = new System.Windows.Forms.Button();
            this.btnMainline = new System.Windows.Forms.Button();
            this.btnSetPipeSize = new System.Windows.Forms.Button();
            this.btnLabelPipe = new System.Windows.Forms.Button();
            this.myToolTip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.grdPipes)).BeginInit();
            this.colorPanel.SuspendLayout();
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblPipes
            // 
            this.lblPipes.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblPipes.Location = new System.Drawing.Point(3, 3);
            this.lblPipes.Name = "lblPipes";
            this.lblPipes.Size = new System.Drawing.Size(428, 20);
            this.lblPipes.TabIndex = 0;
            this.lblPipes.Text = "Project pipes:";
            // 
            // grdPipes
            // 
            this.grdPipes.AllowUserToAddRows = false;
            this.grdPipes.AllowUserToDeleteRows = false;
            this.grdPipes.AllowUserToResizeRows = false;
            this.grdPipes.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.grdPipes.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colID,
            this.colClass,
            this.colSize,
            this.colInnerDiameter});
            this.grdPipes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdPipes.Location = new System.Drawing.Point(3, 23);
            this.grdPipes.MultiSelect = false;
            this.grdPipes.Name = "grdPipes";
            this.grdPipes.ReadOnly = true;
            this.grdPipes.RowHeadersVisible = false;
            this.grdPipes.RowTemplate.Height = 24;
            this.grdPipes.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.grdPipes.Size = new System.Drawing.Size(428, 201);
            this.grdPipes.TabIndex = 1;
            this.myToolTip.SetToolTip(this.grdPipes, "The pipe IR_SetPipeSize applies.");
            // 
            // colID
            // 
            this.colID.HeaderText = "ID";
            this.colID.Name = "colID";
            this.colID.ReadOnly = true;
            this.colID.Width = 40;
            // 
            // colClass
            // 
            this.colClass.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colClass.HeaderText = "Class";
            this.colClass.Name = "colClass";
            this.colClass.ReadOnly = true;
            // 
            // colSize
            // 
            this.colSize.HeaderText = "Size";
            this.colSize.Name = "colSize";
            this.colSize.ReadOnly = true;
            this.colSize.Width = 70;
            // 
            // colInnerDiameter
            // 
            this.colInnerDiameter.HeaderText = "Inner Dia.";
            this.colInnerDiameter.Name = "colInnerDiameter";
            this.colInnerDiameter.ReadOnly = true;
            this.colInnerDiameter.Width = 80;
            // 
            // colorPanel
            // 
            this.colorPanel.Controls.Add(this.cboPipeColor);
            this.colorPanel.Controls.Add(this.lblPipeColor);
            this.colorPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.colorPanel.Location = new System.Drawing.Point(3, 224);
            this.colorPanel.Name = "colorPanel";
            this.colorPanel.Size = new System.Drawing.Size(428, 32);
            this.colorPanel.TabIndex = 2;
            // 
            // cboPipeColor
            // 
            this.cboPipeColor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboPipeColor.FormattingEnabled = true;
            this.cboPipeColor.Items.AddRange(new object[] {
            "By Layer",
            "By Size"});
            this.cboPipeColor.Location = new System.Drawing.Point(110, 4);
            this.cboPipeColor.Name = "cboPipeColor";
            this.cboPipeColor.Size = new System.Drawing.Size(150, 24);
            this.cboPipeColor.TabIndex = 1;
            this.myToolTip.SetToolTip(this.cboPipeColor, "How new pipes are coloured.");
            this.cboPipeColor.SelectedIndexChanged += new System.EventHandler(this.cboPipeColor_SelectedIndexChanged);
            // 
            // lblPipeColor
            // 
            this.lblPipeColor.AutoSize = true;
            this.lblPipeColor.Location = new System.Drawing.Point(3, 7);
            this.lblPipeColor.Name = "lblPipeColor";
            this.lblPipeColor.Size = new System.Drawing.Size(100, 17);
            this.lblPipeColor.TabIndex = 0;
            this.lblPipeColor.Text = "Colour pipes:";
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.btnLateral);
            this.pnlButtons.Controls.Add(this.btnMainline);
            this.pnlButtons.Controls.Add(this.btnSetPipeSize);
            this.pnlButtons.Controls.Add(this.btnLabelPipe);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtons.Location = new System.Drawing.Point(3, 256);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(428, 41);
            this.pnlButtons.TabIndex = 3;
            // 
            // btnLateral
            // 
            this.btnLateral.Name = "btnLateral";
            this.btnLateral.Size = new System.Drawing.Size(100, 35);
            this.btnLateral.TabIndex = 0;
            this.btnLateral.Text = "Lateral";
            this.myToolTip.SetToolTip(this.btnLateral, "Draw laterals, snapping to heads and pipes (IR_DrawLateral).");
            this.btnLateral.UseVisualStyleBackColor = true;
            this.btnLateral.Click += new System.EventHandler(this.btnLateral_Click);
            // 
            // btnMainline
            // 
            this.btnMainline.Name = "btnMainline";
            this.btnMainline.Size = new System.Drawing.Size(100, 35);
            this.btnMainline.TabIndex = 1;
            this.btnMainline.Text = "Mainline";
            this.myToolTip.SetToolTip(this.btnMainline, "Draw mainline (IR_DrawMainline).");
            this.btnMainline.UseVisualStyleBackColor = true;
            this.btnMainline.Click += new System.EventHandler(this.btnMainline_Click);
            // 
            // btnSetPipeSize
            // 
            this.btnSetPipeSize.Name = "btnSetPipeSize";
            this.btnSetPipeSize.Size = new System.Drawing.Size(100, 35);
            this.btnSetPipeSize.TabIndex = 2;
            this.btnSetPipeSize.Text = "Set Size";
            this.myToolTip.SetToolTip(this.btnSetPipeSize, "Give the selected pipes the pipe chosen above (IR_SetPipeSize).");
            this.btnSetPipeSize.UseVisualStyleBackColor = true;
            this.btnSetPipeSize.Click += new System.EventHandler(this.btnSetPipeSize_Click);
            // 
            // btnLabelPipe
            // 
            this.btnLabelPipe.Name = "btnLabelPipe";
            this.btnLabelPipe.Size = new System.Drawing.Size(100, 35);
            this.btnLabelPipe.TabIndex = 3;
            this.btnLabelPipe.Text = "Label";
            this.myToolTip.SetToolTip(this.btnLabelPipe, "Label pipes (IR_LabelPipe).");
            this.btnLabelPipe.UseVisualStyleBackColor = true;
            this.btnLabelPipe.Click += new System.EventHandler(this.btnLabelPipe_Click);
            // 
            // PipeControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grdPipes);
            this.Controls.Add(this.lblPipes);
            this.Controls.Add(this.colorPanel);
            this.Controls.Add(this.pnlButtons);
            this.Name = "PipeControl";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Size = new System.Drawing.Size(434, 300);
            ((System.ComponentModel.ISupportInitialize)(this.grdPipes)).EndInit();
            this.colorPanel.ResumeLayout(false);
            this.colorPanel.PerformLayout();
            this.pnlButtons.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lblPipes;
        private System.Windows.Forms.DataGridView grdPipes;
        private System.Windows.Forms.DataGridViewTextBoxColumn colID;
        private System.Windows.Forms.DataGridViewTextBoxColumn colClass;
        private System.Windows.Forms.DataGridViewTextBoxColumn colSize;
        private System.Windows.Forms.DataGridViewTextBoxColumn colInnerDiameter;
        private System.Windows.Forms.Panel colorPanel;
        private System.Windows.Forms.ComboBox cboPipeColor;
        private System.Windows.Forms.Label lblPipeColor;
        private System.Windows.Forms.FlowLayoutPanel pnlButtons;
        private System.Windows.Forms.Button btnLateral;
        private System.Windows.Forms.Button btnMainline;
        private System.Windows.Forms.Button btnSetPipeSize;
        private System.Windows.Forms.Button btnLabelPipe;
        private System.Windows.Forms.ToolTip myToolTip;
    }
}
