namespace Lorlerix.AsteRx
{
	partial class MiniAsteRxForm
	{
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Panel panelData;
		private System.Windows.Forms.Panel panelMeas;
		private System.Windows.Forms.Panel panelEphem;
		private System.Windows.Forms.Panel panelAlm;
		private System.Windows.Forms.Label labelMeasData;
		private System.Windows.Forms.Label labelEphemData;
        private System.Windows.Forms.Label labelAlmData;
		private System.Windows.Forms.Label labelModule;
		private System.Windows.Forms.Label labelEphem;
		private System.Windows.Forms.Label labelModuleInfo;
		private System.Windows.Forms.Label labelMeas;
        private System.Windows.Forms.Label labelAlm;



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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MiniAsteRxForm));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.panelData = new System.Windows.Forms.Panel();
			this.panelMeas = new System.Windows.Forms.Panel();
			this.panelEphem = new System.Windows.Forms.Panel();
			this.panelAlm = new System.Windows.Forms.Panel();
			this.labelMeasData = new System.Windows.Forms.Label();
			this.labelEphemData = new System.Windows.Forms.Label();
            this.labelAlmData = new System.Windows.Forms.Label();
			this.labelModule = new System.Windows.Forms.Label();
			this.labelModuleInfo = new System.Windows.Forms.Label();
			this.labelEphem = new System.Windows.Forms.Label();
            this.labelAlm = new System.Windows.Forms.Label();
            this.labelMeas = new System.Windows.Forms.Label();
			this.panelMeas.SuspendLayout();
			this.panelEphem.SuspendLayout();
			this.panelAlm.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelData
			// 
			this.panelData.Location = new System.Drawing.Point(3, 27);
			this.panelData.Name = "panelData";
			this.panelData.Size = new System.Drawing.Size(80, 45);
			// 
			// panelMeas
			// 
			this.panelMeas.Controls.Add(this.labelMeas);
			this.panelMeas.Controls.Add(this.labelMeasData);
			this.panelMeas.Location = new System.Drawing.Point(89, 27);
			this.panelMeas.Name = "panelMeas";
			this.panelMeas.Size = new System.Drawing.Size(80, 45);
			// 
			// panelEphem
			// 
			this.panelEphem.Controls.Add(this.labelEphem);
			this.panelEphem.Controls.Add(this.labelEphemData);
            this.panelEphem.Location = new System.Drawing.Point(3, 78);
			this.panelEphem.Name = "panelEphem";
			this.panelEphem.Size = new System.Drawing.Size(80, 45);
			// 
			// panelAlm
			// 
            this.panelAlm.Controls.Add(this.labelAlm);
            this.panelAlm.Controls.Add(this.labelAlmData);
			this.panelAlm.Location = new System.Drawing.Point(89, 78);
			this.panelAlm.Name = "panelAlm";
			this.panelAlm.Size = new System.Drawing.Size(80, 45);
			// 
			// labelMeasData
			// 
			this.labelMeasData.Font = new System.Drawing.Font("Tahoma", 16F, System.Drawing.FontStyle.Regular);
			this.labelMeasData.Location = new System.Drawing.Point(3, 10);
			this.labelMeasData.Name = "labelMeasData";
			this.labelMeasData.Size = new System.Drawing.Size(74, 35);
			this.labelMeasData.Text = "0";
			this.labelMeasData.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// labelEphemData
			// 
			this.labelEphemData.Font = new System.Drawing.Font("Tahoma", 16F, System.Drawing.FontStyle.Regular);
			this.labelEphemData.Location = new System.Drawing.Point(3, 14);
			this.labelEphemData.Name = "labelEphemData";
			this.labelEphemData.Size = new System.Drawing.Size(74, 31);
			this.labelEphemData.Text = "0";
			this.labelEphemData.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// labelAlmData
			// 
            this.labelAlmData.Font = new System.Drawing.Font("Tahoma", 16F, System.Drawing.FontStyle.Regular);
            this.labelAlmData.Location = new System.Drawing.Point(3, 14);
            this.labelAlmData.Name = "labelAlmData";
            this.labelAlmData.Size = new System.Drawing.Size(74, 31);
            this.labelAlmData.Text = "0";
            this.labelAlmData.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// labelModule
			// 
			this.labelModule.Location = new System.Drawing.Point(3, 4);
			this.labelModule.Name = "labelModule";
			this.labelModule.Size = new System.Drawing.Size(53, 20);
			this.labelModule.Text = "Module:";
			// 
			// labelModuleInfo
			// 
			this.labelModuleInfo.Location = new System.Drawing.Point(52, 4);
			this.labelModuleInfo.Name = "labelModuleInfo";
			this.labelModuleInfo.Size = new System.Drawing.Size(113, 20);
			this.labelModuleInfo.Text = "module";
			// 
			// labelEphem
			// 
			this.labelEphem.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.labelEphem.Location = new System.Drawing.Point(3, 4);
			this.labelEphem.Name = "labelEphem";
			this.labelEphem.Size = new System.Drawing.Size(38, 10);
            this.labelEphem.Text = "Ephem:";
			// 
			// labelAlm
			// 
			this.labelAlm.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.labelAlm.Location = new System.Drawing.Point(3, 4);
			this.labelAlm.Name = "labelAlm";
			this.labelAlm.Size = new System.Drawing.Size(35, 10);
            this.labelAlm.Text = "Alm:";
			// 
			// labelMeas
			// 
			this.labelMeas.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.labelMeas.Location = new System.Drawing.Point(3, 0);
			this.labelMeas.Name = "labelMeas";
			this.labelMeas.Size = new System.Drawing.Size(35, 10);
            this.labelMeas.Text = "Meas:";
			// 
			// MiniAsteRxForm
			// 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);            
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(175, 136);
			this.Controls.Add(this.labelModuleInfo);
			this.Controls.Add(this.labelModule);
			this.Controls.Add(this.panelAlm);
			this.Controls.Add(this.panelEphem);
			this.Controls.Add(this.panelMeas);
			this.Controls.Add(this.panelData);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "MiniAsteRxForm";
			this.Text = "AsteRx2";
			this.panelMeas.ResumeLayout(false);
			this.panelEphem.ResumeLayout(false);
			this.panelAlm.ResumeLayout(false);
			this.ResumeLayout(false);

        }
		#endregion
	}
}
