using System.Drawing;
using System.Windows.Forms;

namespace IXMETRA.GNSS
{
    public partial class GlonassEphemerisViewer : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if ( components != null )
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
			this.glo24box = new System.Windows.Forms.CheckBox();
			this.glo23box = new System.Windows.Forms.CheckBox();
			this.glo22box = new System.Windows.Forms.CheckBox();
			this.glo21box = new System.Windows.Forms.CheckBox();
			this.glo20box = new System.Windows.Forms.CheckBox();
			this.glo19box = new System.Windows.Forms.CheckBox();
			this.glo18box = new System.Windows.Forms.CheckBox();
			this.glo17box = new System.Windows.Forms.CheckBox();
			this.glo16box = new System.Windows.Forms.CheckBox();
			this.glo15box = new System.Windows.Forms.CheckBox();
			this.glo14box = new System.Windows.Forms.CheckBox();
			this.glo13box = new System.Windows.Forms.CheckBox();
			this.glo12box = new System.Windows.Forms.CheckBox();
			this.glo11box = new System.Windows.Forms.CheckBox();
			this.glo10box = new System.Windows.Forms.CheckBox();
			this.glo09box = new System.Windows.Forms.CheckBox();
			this.glo08box = new System.Windows.Forms.CheckBox();
			this.glo07box = new System.Windows.Forms.CheckBox();
			this.glo06box = new System.Windows.Forms.CheckBox();
			this.glo05box = new System.Windows.Forms.CheckBox();
			this.glo04box = new System.Windows.Forms.CheckBox();
			this.glo03box = new System.Windows.Forms.CheckBox();
			this.glo02box = new System.Windows.Forms.CheckBox();
			this.glo01box = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// glo24box
			// 
			this.glo24box.Appearance = System.Windows.Forms.Appearance.Button;
			this.glo24box.Location = new System.Drawing.Point(611, 67);
			this.glo24box.Name = "glo24box";
			this.glo24box.Size = new System.Drawing.Size(47, 30);
			this.glo24box.TabIndex = 111;
			this.glo24box.Text = "G24";
			this.glo24box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.glo24box.UseVisualStyleBackColor = true;
			// 
			// glo23box
			// 
			this.glo23box.Appearance = System.Windows.Forms.Appearance.Button;
			this.glo23box.Location = new System.Drawing.Point(558, 67);
			this.glo23box.Name = "glo23box";
			this.glo23box.Size = new System.Drawing.Size(47, 30);
			this.glo23box.TabIndex = 110;
			this.glo23box.Text = "G23";
			this.glo23box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.glo23box.UseVisualStyleBackColor = true;
			// 
			// glo22box
			// 
			this.glo22box.Appearance = System.Windows.Forms.Appearance.Button;
			this.glo22box.Location = new System.Drawing.Point(505, 67);
			this.glo22box.Name = "glo22box";
			this.glo22box.Size = new System.Drawing.Size(47, 30);
			this.glo22box.TabIndex = 109;
			this.glo22box.Text = "G22";
			this.glo22box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.glo22box.UseVisualStyleBackColor = true;
			// 
			// glo21box
			// 
			this.glo21box.Appearance = System.Windows.Forms.Appearance.Button;
			this.glo21box.Location = new System.Drawing.Point(452, 67);
			this.glo21box.Name = "glo21box";
			this.glo21box.Size = new System.Drawing.Size(47, 30);
			this.glo21box.TabIndex = 108;
			this.glo21box.Text = "G21";
			this.glo21box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.glo21box.UseVisualStyleBackColor = true;
			// 
			// glo20box
			// 
			this.glo20box.Appearance = System.Windows.Forms.Appearance.Button;
			this.glo20box.Location = new System.Drawing.Point(399, 67);
			this.glo20box.Name = "glo20box";
			this.glo20box.Size = new System.Drawing.Size(47, 30);
			this.glo20box.TabIndex = 107;
			this.glo20box.Text = "G20";
			this.glo20box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.glo20box.UseVisualStyleBackColor = true;
			// 
			// glo19box
			// 
			this.glo19box.Appearance = System.Windows.Forms.Appearance.Button;
			this.glo19box.Location = new System.Drawing.Point(346, 67);
			this.glo19box.Name = "glo19box";
			this.glo19box.Size = new System.Drawing.Size(47, 30);
			this.glo19box.TabIndex = 106;
			this.glo19box.Text = "G19";
			this.glo19box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.glo19box.UseVisualStyleBackColor = true;
			// 
			// glo18box
			// 
			this.glo18box.Appearance = System.Windows.Forms.Appearance.Button;
			this.glo18box.Location = new System.Drawing.Point(293, 67);
			this.glo18box.Name = "glo18box";
			this.glo18box.Size = new System.Drawing.Size(47, 30);
			this.glo18box.TabIndex = 105;
			this.glo18box.Text = "G18";
			this.glo18box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.glo18box.UseVisualStyleBackColor = true;
			// 
			// glo17box
			// 
			this.glo17box.Appearance = System.Windows.Forms.Appearance.Button;
			this.glo17box.Location = new System.Drawing.Point(240, 67);
			this.glo17box.Name = "glo17box";
			this.glo17box.Size = new System.Drawing.Size(47, 30);
			this.glo17box.TabIndex = 104;
			this.glo17box.Text = "G17";
			this.glo17box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.glo17box.UseVisualStyleBackColor = true;
			// 
			// glo16box
			// 
			this.glo16box.Appearance = System.Windows.Forms.Appearance.Button;
			this.glo16box.Location = new System.Drawing.Point(187, 67);
			this.glo16box.Name = "glo16box";
			this.glo16box.Size = new System.Drawing.Size(47, 30);
			this.glo16box.TabIndex = 103;
			this.glo16box.Text = "G16";
			this.glo16box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.glo16box.UseVisualStyleBackColor = true;
			// 
			// glo15box
			// 
			this.glo15box.Appearance = System.Windows.Forms.Appearance.Button;
			this.glo15box.Location = new System.Drawing.Point(134, 67);
			this.glo15box.Name = "glo15box";
			this.glo15box.Size = new System.Drawing.Size(47, 30);
			this.glo15box.TabIndex = 102;
			this.glo15box.Text = "G15";
			this.glo15box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.glo15box.UseVisualStyleBackColor = true;
			// 
			// glo14box
			// 
			this.glo14box.Appearance = System.Windows.Forms.Appearance.Button;
			this.glo14box.Location = new System.Drawing.Point(81, 67);
			this.glo14box.Name = "glo14box";
			this.glo14box.Size = new System.Drawing.Size(47, 30);
			this.glo14box.TabIndex = 101;
			this.glo14box.Text = "G14";
			this.glo14box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.glo14box.UseVisualStyleBackColor = true;
			// 
			// glo13box
			// 
			this.glo13box.Appearance = System.Windows.Forms.Appearance.Button;
			this.glo13box.Location = new System.Drawing.Point(28, 67);
			this.glo13box.Name = "glo13box";
			this.glo13box.Size = new System.Drawing.Size(47, 30);
			this.glo13box.TabIndex = 100;
			this.glo13box.Text = "G13";
			this.glo13box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.glo13box.UseVisualStyleBackColor = true;
			// 
			// glo12box
			// 
			this.glo12box.Appearance = System.Windows.Forms.Appearance.Button;
			this.glo12box.Location = new System.Drawing.Point(611, 31);
			this.glo12box.Name = "glo12box";
			this.glo12box.Size = new System.Drawing.Size(47, 30);
			this.glo12box.TabIndex = 99;
			this.glo12box.Text = "G12";
			this.glo12box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.glo12box.UseVisualStyleBackColor = true;
			// 
			// glo11box
			// 
			this.glo11box.Appearance = System.Windows.Forms.Appearance.Button;
			this.glo11box.Location = new System.Drawing.Point(558, 31);
			this.glo11box.Name = "glo11box";
			this.glo11box.Size = new System.Drawing.Size(47, 30);
			this.glo11box.TabIndex = 98;
			this.glo11box.Text = "G11";
			this.glo11box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.glo11box.UseVisualStyleBackColor = true;
			// 
			// glo10box
			// 
			this.glo10box.Appearance = System.Windows.Forms.Appearance.Button;
			this.glo10box.Location = new System.Drawing.Point(505, 31);
			this.glo10box.Name = "glo10box";
			this.glo10box.Size = new System.Drawing.Size(47, 30);
			this.glo10box.TabIndex = 97;
			this.glo10box.Text = "G10";
			this.glo10box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.glo10box.UseVisualStyleBackColor = true;
			// 
			// glo09box
			// 
			this.glo09box.Appearance = System.Windows.Forms.Appearance.Button;
			this.glo09box.Location = new System.Drawing.Point(452, 31);
			this.glo09box.Name = "glo09box";
			this.glo09box.Size = new System.Drawing.Size(47, 30);
			this.glo09box.TabIndex = 96;
			this.glo09box.Text = "G09";
			this.glo09box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.glo09box.UseVisualStyleBackColor = true;
			// 
			// glo08box
			// 
			this.glo08box.Appearance = System.Windows.Forms.Appearance.Button;
			this.glo08box.Location = new System.Drawing.Point(399, 31);
			this.glo08box.Name = "glo08box";
			this.glo08box.Size = new System.Drawing.Size(47, 30);
			this.glo08box.TabIndex = 95;
			this.glo08box.Text = "G08";
			this.glo08box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.glo08box.UseVisualStyleBackColor = true;
			// 
			// glo07box
			// 
			this.glo07box.Appearance = System.Windows.Forms.Appearance.Button;
			this.glo07box.Location = new System.Drawing.Point(346, 31);
			this.glo07box.Name = "glo07box";
			this.glo07box.Size = new System.Drawing.Size(47, 30);
			this.glo07box.TabIndex = 94;
			this.glo07box.Text = "G07";
			this.glo07box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.glo07box.UseVisualStyleBackColor = true;
			// 
			// glo06box
			// 
			this.glo06box.Appearance = System.Windows.Forms.Appearance.Button;
			this.glo06box.Location = new System.Drawing.Point(293, 31);
			this.glo06box.Name = "glo06box";
			this.glo06box.Size = new System.Drawing.Size(47, 30);
			this.glo06box.TabIndex = 93;
			this.glo06box.Text = "G06";
			this.glo06box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.glo06box.UseVisualStyleBackColor = true;
			// 
			// glo05box
			// 
			this.glo05box.Appearance = System.Windows.Forms.Appearance.Button;
			this.glo05box.Location = new System.Drawing.Point(240, 31);
			this.glo05box.Name = "glo05box";
			this.glo05box.Size = new System.Drawing.Size(47, 30);
			this.glo05box.TabIndex = 92;
			this.glo05box.Text = "G05";
			this.glo05box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.glo05box.UseVisualStyleBackColor = true;
			// 
			// glo04box
			// 
			this.glo04box.Appearance = System.Windows.Forms.Appearance.Button;
			this.glo04box.Location = new System.Drawing.Point(187, 31);
			this.glo04box.Name = "glo04box";
			this.glo04box.Size = new System.Drawing.Size(47, 30);
			this.glo04box.TabIndex = 91;
			this.glo04box.Text = "G04";
			this.glo04box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.glo04box.UseVisualStyleBackColor = true;
			// 
			// glo03box
			// 
			this.glo03box.Appearance = System.Windows.Forms.Appearance.Button;
			this.glo03box.Location = new System.Drawing.Point(134, 31);
			this.glo03box.Name = "glo03box";
			this.glo03box.Size = new System.Drawing.Size(47, 30);
			this.glo03box.TabIndex = 90;
			this.glo03box.Text = "G03";
			this.glo03box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.glo03box.UseVisualStyleBackColor = true;
			// 
			// glo02box
			// 
			this.glo02box.Appearance = System.Windows.Forms.Appearance.Button;
			this.glo02box.Location = new System.Drawing.Point(81, 31);
			this.glo02box.Name = "glo02box";
			this.glo02box.Size = new System.Drawing.Size(47, 30);
			this.glo02box.TabIndex = 89;
			this.glo02box.Text = "G02";
			this.glo02box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.glo02box.UseVisualStyleBackColor = true;
			// 
			// glo01box
			// 
			this.glo01box.Appearance = System.Windows.Forms.Appearance.Button;
			this.glo01box.Location = new System.Drawing.Point(28, 31);
			this.glo01box.Name = "glo01box";
			this.glo01box.Size = new System.Drawing.Size(47, 30);
			this.glo01box.TabIndex = 88;
			this.glo01box.Text = "G01";
			this.glo01box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.glo01box.UseVisualStyleBackColor = true;
			// 
			// GlonassEphemerisViewer
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(693, 660);
			this.Controls.Add(this.glo24box);
			this.Controls.Add(this.glo23box);
			this.Controls.Add(this.glo22box);
			this.Controls.Add(this.glo21box);
			this.Controls.Add(this.glo20box);
			this.Controls.Add(this.glo19box);
			this.Controls.Add(this.glo18box);
			this.Controls.Add(this.glo17box);
			this.Controls.Add(this.glo16box);
			this.Controls.Add(this.glo15box);
			this.Controls.Add(this.glo14box);
			this.Controls.Add(this.glo13box);
			this.Controls.Add(this.glo12box);
			this.Controls.Add(this.glo11box);
			this.Controls.Add(this.glo10box);
			this.Controls.Add(this.glo09box);
			this.Controls.Add(this.glo08box);
			this.Controls.Add(this.glo07box);
			this.Controls.Add(this.glo06box);
			this.Controls.Add(this.glo05box);
			this.Controls.Add(this.glo04box);
			this.Controls.Add(this.glo03box);
			this.Controls.Add(this.glo02box);
			this.Controls.Add(this.glo01box);
			this.Name = "GlonassEphemerisViewer";
			this.Text = "GlonassEphemerisViewer";
			this.ResumeLayout(false);
		}

		private CheckBox glo24box;
		private CheckBox glo23box;
		private CheckBox glo22box;
		private CheckBox glo21box;
		private CheckBox glo20box;
		private CheckBox glo19box;
		private CheckBox glo18box;
		private CheckBox glo17box;
		private CheckBox glo16box;
		private CheckBox glo15box;
		private CheckBox glo14box;
		private CheckBox glo13box;
		private CheckBox glo12box;
		private CheckBox glo11box;
		private CheckBox glo10box;
		private CheckBox glo09box;
		private CheckBox glo08box;
		private CheckBox glo07box;
		private CheckBox glo06box;
		private CheckBox glo05box;
		private CheckBox glo04box;
		private CheckBox glo03box;
		private CheckBox glo02box;
		private CheckBox glo01box;
		#endregion
    }
}
