using System;


namespace Lorlerix.AsteRx
{
	partial class ControlViewForm
	{
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ControlViewForm));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.labelAccessCode = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.numericUpDownDOP = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownElev = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownSNR = new System.Windows.Forms.NumericUpDown();
            this.labelDOPMask = new System.Windows.Forms.Label();
            this.labelElevMask = new System.Windows.Forms.Label();
            this.textBoxAccessCode = new System.Windows.Forms.TextBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDOP)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownElev)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownSNR)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 48.19277F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 51.80723F));
            this.tableLayoutPanel1.Controls.Add(this.labelAccessCode, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.label3, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.numericUpDownDOP, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.numericUpDownElev, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.numericUpDownSNR, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.labelDOPMask, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.labelElevMask, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.textBoxAccessCode, 1, 3);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(13, 13);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(166, 104);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // labelAccessCode
            // 
            this.labelAccessCode.AutoSize = true;
            this.labelAccessCode.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelAccessCode.Location = new System.Drawing.Point(3, 81);
            this.labelAccessCode.Name = "labelAccessCode";
            this.labelAccessCode.Size = new System.Drawing.Size(73, 23);
            this.labelAccessCode.TabIndex = 6;
            this.labelAccessCode.Text = "AccessCode:";
            this.labelAccessCode.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label3.Location = new System.Drawing.Point(3, 54);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(73, 27);
            this.label3.TabIndex = 5;
            this.label3.Text = "SNR mask:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // numericUpDownDOP
            // 
            this.numericUpDownDOP.DecimalPlaces = 2;
            this.numericUpDownDOP.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.numericUpDownDOP.Location = new System.Drawing.Point(82, 3);
            this.numericUpDownDOP.Name = "numericUpDownDOP";
            this.numericUpDownDOP.Size = new System.Drawing.Size(80, 20);
            this.numericUpDownDOP.TabIndex = 0;
            this.numericUpDownDOP.ValueChanged += new System.EventHandler(this.HandleDOPChange);
            // 
            // numericUpDownElev
            // 
            this.numericUpDownElev.DecimalPlaces = 2;
            this.numericUpDownElev.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.numericUpDownElev.Location = new System.Drawing.Point(82, 30);
            this.numericUpDownElev.Name = "numericUpDownElev";
            this.numericUpDownElev.Size = new System.Drawing.Size(80, 20);
            this.numericUpDownElev.TabIndex = 1;
            this.numericUpDownElev.ValueChanged += new System.EventHandler(this.HandleElevChange);
            // 
            // numericUpDownSNR
            // 
            this.numericUpDownSNR.Location = new System.Drawing.Point(82, 57);
            this.numericUpDownSNR.Name = "numericUpDownSNR";
            this.numericUpDownSNR.Size = new System.Drawing.Size(80, 20);
            this.numericUpDownSNR.TabIndex = 2;
            this.numericUpDownSNR.ValueChanged += new System.EventHandler(this.HandleSNRChange);
            // 
            // labelDOPMask
            // 
            this.labelDOPMask.AutoSize = true;
            this.labelDOPMask.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelDOPMask.Location = new System.Drawing.Point(3, 0);
            this.labelDOPMask.Name = "labelDOPMask";
            this.labelDOPMask.Size = new System.Drawing.Size(73, 27);
            this.labelDOPMask.TabIndex = 3;
            this.labelDOPMask.Text = "DOP mask:";
            this.labelDOPMask.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelElevMask
            // 
            this.labelElevMask.AutoSize = true;
            this.labelElevMask.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelElevMask.Location = new System.Drawing.Point(3, 27);
            this.labelElevMask.Name = "labelElevMask";
            this.labelElevMask.Size = new System.Drawing.Size(73, 27);
            this.labelElevMask.TabIndex = 4;
            this.labelElevMask.Text = "Elev mask:";
            this.labelElevMask.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBoxAccessCode
            // 
            this.textBoxAccessCode.Location = new System.Drawing.Point(82, 84);
            this.textBoxAccessCode.Name = "textBoxAccessCode";
            this.textBoxAccessCode.Size = new System.Drawing.Size(81, 20);
            this.textBoxAccessCode.TabIndex = 7;
            this.textBoxAccessCode.TextChanged += new System.EventHandler(this.HandleAccessCodeChange);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(104, 133);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(12, 133);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // ControlViewForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(191, 168);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ControlViewForm";
            this.Text = "Control View";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDOP)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownElev)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownSNR)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown numericUpDownDOP;
        private System.Windows.Forms.NumericUpDown numericUpDownElev;
        private System.Windows.Forms.NumericUpDown numericUpDownSNR;
        private System.Windows.Forms.Label labelDOPMask;
        private System.Windows.Forms.Label labelElevMask;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Label labelAccessCode;
        private System.Windows.Forms.TextBox textBoxAccessCode;
    }
}
