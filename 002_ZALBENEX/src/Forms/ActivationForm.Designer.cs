namespace ZALBENEX.Forms
{
    partial class ActivationForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActivationForm));
            this.btnActivate = new System.Windows.Forms.Button();
            this.txtActivationCode = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnDeactivate = new System.Windows.Forms.Button();
            this.btnTrialExtension = new System.Windows.Forms.Button();
            this.lblMessage = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // btnActivate
            this.btnActivate.Enabled = false;
            this.btnActivate.Location = new System.Drawing.Point(220, 170);
            this.btnActivate.Name = "btnActivate";
            this.btnActivate.Size = new System.Drawing.Size(101, 38);
            this.btnActivate.TabIndex = 0;
            this.btnActivate.Text = "Activate";
            this.btnActivate.UseVisualStyleBackColor = true;
            this.btnActivate.Click += new System.EventHandler(this.btnActivate_Click);
            // txtActivationCode
            this.txtActivationCode.Location = new System.Drawing.Point(138, 81);
            this.txtActivationCode.Name = "txtActivationCode";
            this.txtActivationCode.Size = new System.Drawing.Size(368, 22);
            this.txtActivationCode.TabIndex = 1;
            this.txtActivationCode.TextChanged += new System.EventHandler(this.txtActivationCode_TextChanged);
            // label1
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(22, 84);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(110, 17);
            this.label1.TabIndex = 2;
            this.label1.Text = "Activation Code:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // btnDeactivate
            this.btnDeactivate.Location = new System.Drawing.Point(113, 170);
            this.btnDeactivate.Name = "btnDeactivate";
            this.btnDeactivate.Size = new System.Drawing.Size(101, 38);
            this.btnDeactivate.TabIndex = 3;
            this.btnDeactivate.Text = "Deactivate";
            this.btnDeactivate.UseVisualStyleBackColor = true;
            this.btnDeactivate.Visible = false;
            this.btnDeactivate.Click += new System.EventHandler(this.btnDeactivate_Click);
            // btnTrialExtension
            this.btnTrialExtension.Enabled = false;
            this.btnTrialExtension.Location = new System.Drawing.Point(327, 170);
            this.btnTrialExtension.Name = "btnTrialExtension";
            this.btnTrialExtension.Size = new System.Drawing.Size(101, 38);
            this.btnTrialExtension.TabIndex = 4;
            this.btnTrialExtension.Text = "Extend Trial";
            this.btnTrialExtension.UseVisualStyleBackColor = true;
            this.btnTrialExtension.Visible = false;
            this.btnTrialExtension.Click += new System.EventHandler(this.btnTrialExtension_Click);
            // lblMessage
            this.lblMessage.AutoSize = true;
            this.lblMessage.Location = new System.Drawing.Point(22, 22);
            this.lblMessage.MaximumSize = new System.Drawing.Size(500, 0);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(370, 34);
            this.lblMessage.TabIndex = 5;
            this.lblMessage.Text = "License Expired: This license has expired. Please visit vendor.example  to purchase an activation code.";
            // ActivationForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(546, 345);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.btnTrialExtension);
            this.Controls.Add(this.btnDeactivate);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtActivationCode);
            this.Controls.Add(this.btnActivate);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ActivationForm";
            this.Text = "ZALBENEX Activation";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button btnActivate;
        private System.Windows.Forms.TextBox txtActivationCode;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnDeactivate;
        private System.Windows.Forms.Button btnTrialExtension;
        private System.Windows.Forms.Label lblMessage;
    }
}
