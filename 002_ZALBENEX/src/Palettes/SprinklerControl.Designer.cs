namespace ZALBENEX.Palettes
{
    partial class SprinklerControl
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
            this.lblSprinklers = new System.Windows.Forms.Label();
            this.lstSprinklers = new System.Windows.Forms.ListBox();
            this.chkShowCheckArcs = new System.Windows.Forms.CheckBox();
            this.pnlButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.btnInsert = new System.Windows.Forms.Button();
            this.btnMeander = new System.Windows.Forms.Button();
            this.btnPolylineLayout = new System.Windows.Forms.Button();
            this.btnSwap = new System.Windows.Forms.Button();
            this.btnAddSprinklers = new System.Windows.Forms.Button();
            this.myToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblSprinklers
            // 
            this.lblSprinklers.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblSprinklers.Location = new System.Drawing.Point(3, 3);
            this.lblSprinklers.Name = "lblSprinklers";
            this.lblSprinklers.Size = new System.Drawing.Size(428, 20);
            this.lblSprinklers.TabIndex = 0;
            this.lblSprinklers.Text = "Drawing sprinklers:";
            // 
            // lstSprinklers
            // 
            this.lstSprinklers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstSprinklers.FormattingEnabled = true;
            this.lstSprinklers.Location = new System.Drawing.Point(3, 23);
            this.lstSprinklers.Name = "lstSprinklers";
            this.lstSprinklers.Size = new System.Drawing.Size(428, 168);
            this.lstSprinklers.TabIndex = 1;
            this.myToolTip.SetToolTip(this.lstSprinklers, "The sprinkler the placing commands use.");
            // 
            // chkShowCheckArcs
            // 
            this.chkShowCheckArcs.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.chkShowCheckArcs.Location = new System.Drawing.Point(3, 191);
            this.chkShowCheckArcs.Name = "chkShowCheckArcs";
            this.chkShowCheckArcs.Size = new System.Drawing.Size(428, 24);
            this.chkShowCheckArcs.TabIndex = 2;
            this.chkShowCheckArcs.Text = "Show check arcs";
            this.myToolTip.SetToolTip(this.chkShowCheckArcs, "Draw an arc of the sprinkler radius with each placed sprinkler.");
            this.chkShowCheckArcs.UseVisualStyleBackColor = true;
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.btnInsert);
            this.pnlButtons.Controls.Add(this.btnMeander);
            this.pnlButtons.Controls.Add(this.btnPolylineLayout);
            this.pnlButtons.Controls.Add(this.btnSwap);
            this.pnlButtons.Controls.Add(this.btnAddSprinklers);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtons.Location = new System.Drawing.Point(3, 215);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(428, 82);
            this.pnlButtons.TabIndex = 3;
            // 
            // btnInsert
            // 
            this.btnInsert.Name = "btnInsert";
            this.btnInsert.Size = new System.Drawing.Size(100, 35);
            this.btnInsert.TabIndex = 0;
            this.btnInsert.Text = "Insert";
            this.myToolTip.SetToolTip(this.btnInsert, "Place the selected sprinkler (IR_InsSprinkler).");
            this.btnInsert.UseVisualStyleBackColor = true;
            this.btnInsert.Click += new System.EventHandler(this.btnInsert_Click);
            // 
            // btnMeander
            // 
            this.btnMeander.Name = "btnMeander";
            this.btnMeander.Size = new System.Drawing.Size(100, 35);
            this.btnMeander.TabIndex = 1;
            this.btnMeander.Text = "Meander";
            this.myToolTip.SetToolTip(this.btnMeander, "Meandering layout between two bounding polylines (IR_MeanderLayout).");
            this.btnMeander.UseVisualStyleBackColor = true;
            this.btnMeander.Click += new System.EventHandler(this.btnMeander_Click);
            // 
            // btnPolylineLayout
            // 
            this.btnPolylineLayout.Name = "btnPolylineLayout";
            this.btnPolylineLayout.Size = new System.Drawing.Size(100, 35);
            this.btnPolylineLayout.TabIndex = 2;
            this.btnPolylineLayout.Text = "On Polyline";
            this.myToolTip.SetToolTip(this.btnPolylineLayout, "Lay out sprinklers along a polyline (IR_PolylineLayout).");
            this.btnPolylineLayout.UseVisualStyleBackColor = true;
            this.btnPolylineLayout.Click += new System.EventHandler(this.btnPolylineLayout_Click);
            // 
            // btnSwap
            // 
            this.btnSwap.Name = "btnSwap";
            this.btnSwap.Size = new System.Drawing.Size(100, 35);
            this.btnSwap.TabIndex = 3;
            this.btnSwap.Text = "Swap";
            this.myToolTip.SetToolTip(this.btnSwap, "Swap picked sprinklers to the selected one (IR_SwapSprinkler).");
            this.btnSwap.UseVisualStyleBackColor = true;
            this.btnSwap.Click += new System.EventHandler(this.btnSwap_Click);
            // 
            // btnAddSprinklers
            // 
            this.btnAddSprinklers.Name = "btnAddSprinklers";
            this.btnAddSprinklers.Size = new System.Drawing.Size(100, 35);
            this.btnAddSprinklers.TabIndex = 4;
            this.btnAddSprinklers.Text = "Add...";
            this.myToolTip.SetToolTip(this.btnAddSprinklers, "Add sprinklers from the catalogue to the drawing.");
            this.btnAddSprinklers.UseVisualStyleBackColor = true;
            this.btnAddSprinklers.Click += new System.EventHandler(this.btnAddSprinklers_Click);
            // 
            // SprinklerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lstSprinklers);
            this.Controls.Add(this.lblSprinklers);
            this.Controls.Add(this.chkShowCheckArcs);
            this.Controls.Add(this.pnlButtons);
            this.Name = "SprinklerControl";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Size = new System.Drawing.Size(434, 300);
            this.pnlButtons.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lblSprinklers;
        private System.Windows.Forms.ListBox lstSprinklers;
        private System.Windows.Forms.CheckBox chkShowCheckArcs;
        private System.Windows.Forms.FlowLayoutPanel pnlButtons;
        private System.Windows.Forms.Button btnInsert;
        private System.Windows.Forms.Button btnMeander;
        private System.Windows.Forms.Button btnPolylineLayout;
        private System.Windows.Forms.Button btnSwap;
        private System.Windows.Forms.Button btnAddSprinklers;
        private System.Windows.Forms.ToolTip myToolTip;
    }
}
