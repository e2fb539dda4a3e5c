namespace ZALBENEX.Palettes
{
    partial class DripControl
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
            this.btnPolyPipe = new System.Windows.Forms.Button();
            this.btnDripValve = new System.Windows.Forms.Button();
            this.btnDripCap = new System.Windows.Forms.Button();
            this.btnAssignDripFlows = new System.Windows.Forms.Button();
            this.myToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.btnPolyPipe);
            this.pnlButtons.Controls.Add(this.btnDripValve);
            this.pnlButtons.Controls.Add(this.btnDripCap);
            this.pnlButtons.Controls.Add(this.btnAssignDripFlows);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlButtons.Location = new System.Drawing.Point(3, 3);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(428, 294);
            this.pnlButtons.TabIndex = 0;
            // 
            // btnPolyPipe
            // 
            this.btnPolyPipe.Name = "btnPolyPipe";
            this.btnPolyPipe.Size = new System.Drawing.Size(130, 35);
            this.btnPolyPipe.TabIndex = 0;
            this.btnPolyPipe.Text = "Poly Drip Pipe";
            this.myToolTip.SetToolTip(this.btnPolyPipe, "Draw a poly-drip pipe (IR_DrawPolyPipe).");
            this.btnPolyPipe.UseVisualStyleBackColor = true;
            this.btnPolyPipe.Click += new System.EventHandler(this.btnPolyPipe_Click);
            // 
            // btnDripValve
            // 
            this.btnDripValve.Name = "btnDripValve";
            this.btnDripValve.Size = new System.Drawing.Size(130, 35);
            this.btnDripValve.TabIndex = 1;
            this.btnDripValve.Text = "Drip Valve";
            this.myToolTip.SetToolTip(this.btnDripValve, "Insert a drip remote control valve (IR_InsertDripValve).");
            this.btnDripValve.UseVisualStyleBackColor = true;
            this.btnDripValve.Click += new System.EventHandler(this.btnDripValve_Click);
            // 
            // btnDripCap
            // 
            this.btnDripCap.Name = "btnDripCap";
            this.btnDripCap.Size = new System.Drawing.Size(130, 35);
            this.btnDripCap.TabIndex = 2;
            this.btnDripCap.Text = "Flush Cap";
            this.myToolTip.SetToolTip(this.btnDripCap, "Insert a drip flush cap (IR_InsertDripCap).");
            this.btnDripCap.UseVisualStyleBackColor = true;
            this.btnDripCap.Click += new System.EventHandler(this.btnDripCap_Click);
            // 
            // btnAssignDripFlows
            // 
            this.btnAssignDripFlows.Name = "btnAssignDripFlows";
            this.btnAssignDripFlows.Size = new System.Drawing.Size(130, 35);
            this.btnAssignDripFlows.TabIndex = 3;
            this.btnAssignDripFlows.Text = "Assign Flows";
            this.myToolTip.SetToolTip(this.btnAssignDripFlows, "Assign drip flows (IR_AssignDripFlows).");
            this.btnAssignDripFlows.UseVisualStyleBackColor = true;
            this.btnAssignDripFlows.Click += new System.EventHandler(this.btnAssignDripFlows_Click);
            // 
            // DripControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlButtons);
            this.Name = "DripControl";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Size = new System.Drawing.Size(434, 300);
            this.pnlButtons.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.FlowLayoutPanel pnlButtons;
        private System.Windows.Forms.Button btnPolyPipe;
        private System.Windows.Forms.Button btnDripValve;
        private System.Windows.Forms.Button btnDripCap;
        private System.Windows.Forms.Button btnAssignDripFlows;
        private System.Windows.Forms.ToolTip myToolTip;
    }
}
