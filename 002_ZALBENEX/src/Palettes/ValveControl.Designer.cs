namespace ZALBENEX.Palettes
{
    partial class ValveControl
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
            this.lblValves = new System.Windows.Forms.Label();
            this.grdValves = new System.Windows.Forms.DataGridView();
            this.colID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colDescription = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colBlockname = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pnlButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.btnInsertValve = new System.Windows.Forms.Button();
            this.btnController = new System.Windows.Forms.Button();
            this.btnNumberValves = new System.Windows.Forms.Button();
            this.btnSizeValves = new System.Windows.Forms.Button();
            this.myToolTip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.grdValves)).BeginInit();
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblValves
            // 
            this.lblValves.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblValves.Location = new System.Drawing.Point(3, 3);
            this.lblValves.Name = "lblValves";
            this.lblValves.Size = new System.Drawing.Size(428, 20);
            this.lblValves.TabIndex = 0;
            this.lblValves.Text = "Drawing valves:";
            // 
            // grdValves
            // 
            this.grdValves.AllowUserToAddRows = false;
            this.grdValves.AllowUserToDeleteRows = false;
            this.grdValves.AllowUserToResizeRows = false;
            this.grdValves.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.grdValves.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colID,
            this.colDescription,
            this.colBlockname});
            this.grdValves.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdValves.Location = new System.Drawing.Point(3, 23);
            this.grdValves.MultiSelect = false;
            this.grdValves.Name = "grdValves";
            this.grdValves.ReadOnly = true;
            this.grdValves.RowHeadersVisible = false;
            this.grdValves.RowTemplate.Height = 24;
            this.grdValves.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.grdValves.Size = new System.Drawing.Size(428, 233);
            this.grdValves.TabIndex = 1;
            this.myToolTip.SetToolTip(this.grdValves, "The valve IR_InsValve places.");
            // 
            // colID
            // 
            this.colID.HeaderText = "ID";
            this.colID.Name = "colID";
            this.colID.ReadOnly = true;
            this.colID.Width = 40;
            // 
            // colDescription
            // 
            this.colDescription.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colDescription.HeaderText = "Description";
            this.colDescription.Name = "colDescription";
            this.colDescription.ReadOnly = true;
            // 
            // colBlockname
            // 
            this.colBlockname.HeaderText = "Block";
            this.colBlockname.Name = "colBlockname";
            this.colBlockname.ReadOnly = true;
            this.colBlockname.Width = 110;
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.btnInsertValve);
            this.pnlButtons.Controls.Add(this.btnController);
            this.pnlButtons.Controls.Add(this.btnNumberValves);
            this.pnlButtons.Controls.Add(this.btnSizeValves);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtons.Location = new System.Drawing.Point(3, 256);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(428, 41);
            this.pnlButtons.TabIndex = 2;
            // 
            // btnInsertValve
            // 
            this.btnInsertValve.Name = "btnInsertValve";
            this.btnInsertValve.Size = new System.Drawing.Size(100, 35);
            this.btnInsertValve.TabIndex = 0;
            this.btnInsertValve.Text = "Insert";
            this.myToolTip.SetToolTip(this.btnInsertValve, "Insert the selected valve, snapping to a mainline (IR_InsValve).");
            this.btnInsertValve.UseVisualStyleBackColor = true;
            this.btnInsertValve.Click += new System.EventHandler(this.btnInsertValve_Click);
            // 
            // btnController
            // 
            this.btnController.Name = "btnController";
            this.btnController.Size = new System.Drawing.Size(100, 35);
            this.btnController.TabIndex = 1;
            this.btnController.Text = "Controller";
            this.myToolTip.SetToolTip(this.btnController, "Insert a controller (IR_InsertController).");
            this.btnController.UseVisualStyleBackColor = true;
            this.btnController.Click += new System.EventHandler(this.btnController_Click);
            // 
            // btnNumberValves
            // 
            this.btnNumberValves.Name = "btnNumberValves";
            this.btnNumberValves.Size = new System.Drawing.Size(100, 35);
            this.btnNumberValves.TabIndex = 2;
            this.btnNumberValves.Text = "Number";
            this.myToolTip.SetToolTip(this.btnNumberValves, "Number valves and stations (IR_NumberValves).");
            this.btnNumberValves.UseVisualStyleBackColor = true;
            this.btnNumberValves.Click += new System.EventHandler(this.btnNumberValves_Click);
            // 
            // btnSizeValves
            // 
            this.btnSizeValves.Name = "btnSizeValves";
            this.btnSizeValves.Size = new System.Drawing.Size(100, 35);
            this.btnSizeValves.TabIndex = 3;
            this.btnSizeValves.Text = "Size";
            this.myToolTip.SetToolTip(this.btnSizeValves, "Size the zones' pipes and label them (IR_SizeValves).");
            this.btnSizeValves.UseVisualStyleBackColor = true;
            this.btnSizeValves.Click += new System.EventHandler(this.btnSizeValves_Click);
            // 
            // ValveControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grdValves);
            this.Controls.Add(this.lblValves);
            this.Controls.Add(this.pnlButtons);
            this.Name = "ValveControl";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Size = new System.Drawing.Size(434, 300);
            ((System.ComponentModel.ISupportInitialize)(this.grdValves)).EndInit();
            this.pnlButtons.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lblValves;
        private System.Windows.Forms.DataGridView grdValves;
        private System.Windows.Forms.DataGridViewTextBoxColumn colID;
        private System.Windows.Forms.DataGridViewTextBoxColumn colDescription;
        private System.Windows.Forms.DataGridViewTextBoxColumn colBlockname;
        private System.Windows.Forms.FlowLayoutPanel pnlButtons;
        private System.Windows.Forms.Button btnInsertValve;
        private System.Windows.Forms.Button btnController;
        private System.Windows.Forms.Button btnNumberValves;
        private System.Windows.Forms.Button btnSizeValves;
        private System.Windows.Forms.ToolTip myToolTip;
    }
}
