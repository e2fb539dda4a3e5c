namespace ZALBENEX.Forms
{
    partial class FastSelectForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnAll = new System.Windows.Forms.Button();
            this.btnSome = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.chkBlockName = new System.Windows.Forms.CheckBox();
            this.chkLayer = new System.Windows.Forms.CheckBox();
            this.btnPaintSelect = new System.Windows.Forms.Button();
            this.btnPolylineSelect = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // btnAll
            this.btnAll.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAll.Location = new System.Drawing.Point(90, 113);
            this.btnAll.Name = "btnAll";
            this.btnAll.Size = new System.Drawing.Size(76, 57);
            this.btnAll.TabIndex = 0;
            this.btnAll.Text = "All";
            this.toolTip1.SetToolTip(this.btnAll, "Select all objects matching the criteria.");
            this.btnAll.UseVisualStyleBackColor = true;
            this.btnAll.Click += new System.EventHandler(this.btnAll_Click);
            // btnSome
            this.btnSome.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSome.Location = new System.Drawing.Point(172, 113);
            this.btnSome.Name = "btnSome";
            this.btnSome.Size = new System.Drawing.Size(76, 57);
            this.btnSome.TabIndex = 1;
            this.btnSome.Text = "Some";
            this.toolTip1.SetToolTip(this.btnSome, "Select some object matching the criteria");
            this.btnSome.UseVisualStyleBackColor = true;
            this.btnSome.Click += new System.EventHandler(this.btnSome_Click);
            // groupBox1
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.chkBlockName);
            this.groupBox1.Controls.Add(this.chkLayer);
            this.groupBox1.Location = new System.Drawing.Point(6, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(411, 95);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Selection Criteria";
            // chkBlockName
            this.chkBlockName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.chkBlockName.AutoSize = true;
            this.chkBlockName.Location = new System.Drawing.Point(15, 54);
            this.chkBlockName.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.chkBlockName.Name = "chkBlockName";
            this.chkBlockName.Size = new System.Drawing.Size(387, 21);
            this.chkBlockName.TabIndex = 1;
            this.chkBlockName.Tag = "FilterBlockname";
            this.chkBlockName.Text = "Blockname ((A LONG BLOCKNAME HERE) XXXXXXXXX";
            this.chkBlockName.UseVisualStyleBackColor = true;
            // chkLayer
            this.chkLayer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.chkLayer.AutoSize = true;
            this.chkLayer.Checked = true;
            this.chkLayer.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkLayer.Location = new System.Drawing.Point(15, 30);
            this.chkLayer.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.chkLayer.Name = "chkLayer";
            this.chkLayer.Size = new System.Drawing.Size(394, 21);
            this.chkLayer.TabIndex = 0;
            this.chkLayer.Tag = "FilterLayer";
            this.chkLayer.Text = "Layer (A LONG LAYERNAME IS HERE_ ..........................\\";
            this.chkLayer.UseVisualStyleBackColor = true;
            // btnPaintSelect
            this.btnPaintSelect.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.btnPaintSelect.Location = new System.Drawing.Point(357, 113);
            this.btnPaintSelect.Name = "btnPaintSelect";
            this.btnPaintSelect.Size = new System.Drawing.Size(68, 57);
            this.btnPaintSelect.TabIndex = 4;
            this.btnPaintSelect.Text = "Paint Select";
            this.toolTip1.SetToolTip(this.btnPaintSelect, "Select matching objects using the paint method");
            this.btnPaintSelect.UseVisualStyleBackColor = true;
            this.btnPaintSelect.Visible = false;
            this.btnPaintSelect.Click += new System.EventHandler(this.btnPaintSelect_Click);
            // btnPolylineSelect
            this.btnPolylineSelect.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.btnPolylineSelect.Location = new System.Drawing.Point(254, 113);
            this.btnPolylineSelect.Name = "btnPolylineSelect";
            this.btnPolylineSelect.Size = new System.Drawing.Size(76, 57);
            this.btnPolylineSelect.TabIndex = 3;
            this.btnPolylineSelect.Text = "Polyline Select";
            this.toolTip1.SetToolTip(this.btnPolylineSelect, "Select all matching objects contained in a closed polyline.");
            this.btnPolylineSelect.UseVisualStyleBackColor = true;
            this.btnPolylineSelect.Click += new System.EventHandler(this.btnPolylineSelect_Click);
            // FastSelectForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(438, 182);
            this.Controls.Add(this.btnPolylineSelect);
            this.Controls.Add(this.btnSome);
            this.Controls.Add(this.btnPaintSelect);
            this.Controls.Add(this.btnAll);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.Name = "FastSelectForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Filter Select";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button btnAll;
        private System.Windows.Forms.Button btnSome;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Button btnPaintSelect;
        private System.Windows.Forms.Button btnPolylineSelect;
        private System.Windows.Forms.CheckBox chkBlockName;
        private System.Windows.Forms.CheckBox chkLayer;
    }
}
