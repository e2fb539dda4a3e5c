namespace ZALBENEX.Forms
{
    partial class SprinklerForm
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
            this.lblSprinklers = new System.Windows.Forms.Label();
            this.lstSprinklers = new System.Windows.Forms.ListBox();
            this.pnlButtons = new System.Windows.Forms.Panel();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            // lblSprinklers
            this.lblSprinklers.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblSprinklers.Location = new System.Drawing.Point(6, 6);
            this.lblSprinklers.Name = "lblSprinklers";
            this.lblSprinklers.Size = new System.Drawing.Size(470, 22);
            this.lblSprinklers.TabIndex = 0;
            this.lblSprinklers.Text = "Pick the sprinklers to add to the drawing:";
            // lstSprinklers
            this.lstSprinklers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstSprinklers.FormattingEnabled = true;
            this.lstSprinklers.Location = new System.Drawing.Point(6, 28);
            this.lstSprinklers.Name = "lstSprinklers";
            this.lstSprinklers.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lstSprinklers.Size = new System.Drawing.Size(470, 380);
            this.lstSprinklers.TabIndex = 1;
            this.lstSprinklers.SelectedIndexChanged += new System.EventHandler(this.lstSprinklers_SelectedIndexChanged);
            // pnlButtons
            this.pnlButtons.Controls.Add(this.btnAdd);
            this.pnlButtons.Controls.Add(this.btnCancel);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtons.Location = new System.Drawing.Point(6, 408);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(470, 44);
            this.pnlButtons.TabIndex = 2;
            // btnAdd
            this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAdd.Location = new System.Drawing.Point(284, 6);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(90, 32);
            this.btnAdd.TabIndex = 0;
            this.btnAdd.Text = "Add";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // btnCancel
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(380, 6);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 32);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // SprinklerForm
            this.AcceptButton = this.btnAdd;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(482, 458);
            this.Controls.Add(this.lstSprinklers);
            this.Controls.Add(this.lblSprinklers);
            this.Controls.Add(this.pnlButtons);
            this.MinimizeBox = false;
            this.Name = "SprinklerForm";
            this.Padding = new System.Windows.Forms.Padding(6);
            this.ShowInTaskbar = false;
            this.Text = "Sprinklers";
            this.pnlButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label lblSprinklers;
        private System.Windows.Forms.ListBox lstSprinklers;
        private System.Windows.Forms.Panel pnlButtons;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnCancel;
    }
}
