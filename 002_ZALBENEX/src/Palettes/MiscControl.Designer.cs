namespace ZALBENEX.Palettes
{
    partial class MiscControl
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
            this.pnlButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.btnSettings = new System.Windows.Forms.Button();
            this.btnQuantify = new System.Windows.Forms.Button();
            this.btnLegend = new System.Windows.Forms.Button();
            this.btnMainlineAnalysis = new System.Windows.Forms.Button();
            this.btnAbout = new System.Windows.Forms.Button();
            this.myToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.btnSettings);
            this.pnlButtons.Controls.Add(this.btnQuantify);
            this.pnlButtons.Controls.Add(this.btnLegend);
            this.pnlButtons.Controls.Add(this.btnMainlineAnalysis);
            this.pnlButtons.Controls.Add(this.btnAbout);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlButtons.Location = new System.Drawing.Point(3, 3);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(428, 294);
            this.pnlButtons.TabIndex = 0;
            // 
            // btnSettings
            // 
            this.btnSettings.Name = "btnSettings";
            this.btnSettings.Size = new System.Drawing.Size(130, 35);
            this.btnSettings.TabIndex = 0;
            this.btnSettings.Text = "Settings";
            this.myToolTip.SetToolTip(this.btnSettings, "Drawing settings (IR_Settings).");
            this.btnSettings.UseVisualStyleBackColor = true;
            this.btnSettings.Click += new System.EventHandler(this.btnSettings_Click);
            // 
            // btnQuantify
            // 
            this.btnQuantify.Name = "btnQuantify";
            this.btnQuantify.Size = new System.Drawing.Size(130, 35);
            this.btnQuantify.TabIndex = 1;
            this.btnQuantify.Text = "Quantify";
            this.myToolTip.SetToolTip(this.btnQuantify, "Quantities of the design (IR_Quantify).");
            this.btnQuantify.UseVisualStyleBackColor = true;
            this.btnQuantify.Click += new System.EventHandler(this.btnQuantify_Click);
            // 
            // btnLegend
            // 
            this.btnLegend.Name = "btnLegend";
            this.btnLegend.Size = new System.Drawing.Size(130, 35);
            this.btnLegend.TabIndex = 2;
            this.btnLegend.Text = "Legend";
            this.myToolTip.SetToolTip(this.btnLegend, "Insert the legend (IR_Legend).");
            this.btnLegend.UseVisualStyleBackColor = true;
            this.btnLegend.Click += new System.EventHandler(this.btnLegend_Click);
            // 
            // btnMainlineAnalysis
            // 
            this.btnMainlineAnalysis.Name = "btnMainlineAnalysis";
            this.btnMainlineAnalysis.Size = new System.Drawing.Size(130, 35);
            this.btnMainlineAnalysis.TabIndex = 3;
            this.btnMainlineAnalysis.Text = "Mainline Analysis";
            this.myToolTip.SetToolTip(this.btnMainlineAnalysis, "Show the mainline analysis palette (IR_MainlineAnalysis).");
            this.btnMainlineAnalysis.UseVisualStyleBackColor = true;
            this.btnMainlineAnalysis.Click += new System.EventHandler(this.btnMainlineAnalysis_Click);
            // 
            // btnAbout
            // 
            this.btnAbout.Name = "btnAbout";
            this.btnAbout.Size = new System.Drawing.Size(130, 35);
            this.btnAbout.TabIndex = 4;
            this.btnAbout.Text = "About";
            this.myToolTip.SetToolTip(this.btnAbout, "About this program (IR_About).");
            this.btnAbout.UseVisualStyleBackColor = true;
            this.btnAbout.Click += new System.EventHandler(this.btnAbout_Click);
            // 
            // MiscControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlButtons);
            this.Name = "MiscControl";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Size = new System.Drawing.Size(434, 300);
            this.pnlButtons.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.FlowLayoutPanel pnlButtons;
        private System.Windows.Forms.Button btnSettings;
        private System.Windows.Forms.Button btnQuantify;
        private System.Windows.Forms.Button btnLegend;
        private System.Windows.Forms.Button btnMainlineAnalysis;
        private System.Windows.Forms.Button btnAbout;
        private System.Windows.Forms.ToolTip myToolTip;
    }
}
