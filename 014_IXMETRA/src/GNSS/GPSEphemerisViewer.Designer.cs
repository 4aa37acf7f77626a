namespace IXMETRA.GNSS {
  public partial class GPSEphemerisViewer : System.Windows.Forms.Form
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
      if(disposing && (components != null))
        components.Dispose();
      base.Dispose(disposing);
    }
    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager s = new System.ComponentModel.ComponentResourceManager(typeof(GPSEphemerisViewer));
      this.prn01Box = new System.Windows.Forms.CheckBox();
      this.prn02Box = new System.Windows.Forms.CheckBox();
      this.prn03Box = new System.Windows.Forms.CheckBox();
      this.prn04Box = new System.Windows.Forms.CheckBox();
      this.prn07Box = new System.Windows.Forms.CheckBox();
      this.prn06Box = new System.Windows.Forms.CheckBox();
      this.prn05Box = new System.Windows.Forms.CheckBox();
      this.prn14Box = new System.Windows.Forms.CheckBox();
      this.prn13Box = new System.Windows.Forms.CheckBox();
      this.prn12Box = new System.Windows.Forms.CheckBox();
      this.prn11Box = new System.Windows.Forms.CheckBox();
      this.prn10Box = new System.Windows.Forms.CheckBox();
      this.prn09Box = new System.Windows.Forms.CheckBox();
      this.prn08Box = new System.Windows.Forms.CheckBox();
      this.prn16Box = new System.Windows.Forms.CheckBox();
      this.prn15Box = new System.Windows.Forms.CheckBox();
      this.prn32Box = new System.Windows.Forms.CheckBox();
      this.prn31Box = new System.Windows.Forms.CheckBox();
      this.prn30Box = new System.Windows.Forms.CheckBox();
      this.prn29Box = new System.Windows.Forms.CheckBox();
      this.prn28Box = new System.Windows.Forms.CheckBox();
      this.prn27Box = new System.Windows.Forms.CheckBox();
      this.prn26Box = new System.Windows.Forms.CheckBox();
      this.prn25Box = new System.Windows.Forms.CheckBox();
      this.prn24Box = new System.Windows.Forms.CheckBox();
      this.prn23Box = new System.Windows.Forms.CheckBox();
      this.prn22Box = new System.Windows.Forms.CheckBox();
      this.prn21Box = new System.Windows.Forms.CheckBox();
      this.prn20Box = new System.Windows.Forms.CheckBox();
      this.prn19Box = new System.Windows.Forms.CheckBox();
      this.prn18Box = new System.Windows.Forms.CheckBox();
      this.prn17Box = new System.Windows.Forms.CheckBox();
      this.SuspendLayout();
      //
      // PN01
      //
      this.prn01Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn01Box.Location = new System.Drawing.Point(21, 21);
      this.prn01Box.Name = "prn01Box";
      this.prn01Box.Size = new System.Drawing.Size(30, 30);
      this.prn01Box.TabIndex = 0;
      this.prn01Box.Text = "01";
      this.prn01Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn01Box.UseVisualStyleBackColor = true;
      //
      // PN02
      //
      this.prn02Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn02Box.Location = new System.Drawing.Point(57, 21);
      this.prn02Box.Name = "prn02Box";
      this.prn02Box.Size = new System.Drawing.Size(30, 30);
      this.prn02Box.TabIndex = 1;
      this.prn02Box.Text = "02";
      this.prn02Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn02Box.UseVisualStyleBackColor = true;
      //
      // PN03
      //
      this.prn03Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn03Box.Location = new System.Drawing.Point(93, 21);
      this.prn03Box.Name = "prn03Box";
      this.prn03Box.Size = new System.Drawing.Size(30, 30);
      this.prn03Box.TabIndex = 2;
      this.prn03Box.Text = "03";
      this.prn03Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn03Box.UseVisualStyleBackColor = true;
      //
      // PN04
      //
      this.prn04Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn04Box.Location = new System.Drawing.Point(129, 21);
      this.prn04Box.Name = "prn04Box";
      this.prn04Box.Size = new System.Drawing.Size(30, 30);
      this.prn04Box.TabIndex = 3;
      this.prn04Box.Text = "04";
      this.prn04Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn04Box.UseVisualStyleBackColor = true;
      //
      // PN07
      //
      this.prn07Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn07Box.Location = new System.Drawing.Point(237, 21);
      this.prn07Box.Name = "prn07Box";
      this.prn07Box.Size = new System.Drawing.Size(30, 30);
      this.prn07Box.TabIndex = 6;
      this.prn07Box.Text = "07";
      this.prn07Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn07Box.UseVisualStyleBackColor = true;
      //
      // PN06
      //
      this.prn06Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn06Box.Location = new System.Drawing.Point(201, 21);
      this.prn06Box.Name = "prn06Box";
      this.prn06Box.Size = new System.Drawing.Size(30, 30);
      this.prn06Box.TabIndex = 5;
      this.prn06Box.Text = "06";
      this.prn06Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn06Box.UseVisualStyleBackColor = true;
      //
      // PN05
      //
      this.prn05Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn05Box.Location = new System.Drawing.Point(165, 21);
      this.prn05Box.Name = "prn05Box";
      this.prn05Box.Size = new System.Drawing.Size(30, 30);
      this.prn05Box.TabIndex = 4;
      this.prn05Box.Text = "05";
      this.prn05Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn05Box.UseVisualStyleBackColor = true;
      //
      // PN14
      //
      this.prn14Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn14Box.Location = new System.Drawing.Point(489, 21);
      this.prn14Box.Name = "prn14Box";
      this.prn14Box.Size = new System.Drawing.Size(30, 30);
      this.prn14Box.TabIndex = 13;
      this.prn14Box.Text = "14";
      this.prn14Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn14Box.UseVisualStyleBackColor = true;
      //
      // PN13
      //
      this.prn13Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn13Box.Location = new System.Drawing.Point(453, 21);
      this.prn13Box.Name = "prn13Box";
      this.prn13Box.Size = new System.Drawing.Size(30, 30);
      this.prn13Box.TabIndex = 12;
      this.prn13Box.Text = "13";
      this.prn13Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn13Box.UseVisualStyleBackColor = true;
      //
      // PN12
      //
      this.prn12Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn12Box.Location = new System.Drawing.Point(417, 21);
      this.prn12Box.Name = "prn12Box";
      this.prn12Box.Size = new System.Drawing.Size(30, 30);
      this.prn12Box.TabIndex = 11;
      this.prn12Box.Text = "12";
      this.prn12Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn12Box.UseVisualStyleBackColor = true;
      //
      // PN11
      //
      this.prn11Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn11Box.Location = new System.Drawing.Point(381, 21);
      this.prn11Box.Name = "prn11Box";
      this.prn11Box.Size = new System.Drawing.Size(30, 30);
      this.prn11Box.TabIndex = 10;
      this.prn11Box.Text = "11";
      this.prn11Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn11Box.UseVisualStyleBackColor = true;
      //
      // PN10
      //
      this.prn10Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn10Box.Location = new System.Drawing.Point(345, 21);
      this.prn10Box.Name = "prn10Box";
      this.prn10Box.Size = new System.Drawing.Size(30, 30);
      this.prn10Box.TabIndex = 9;
      this.prn10Box.Text = "10";
      this.prn10Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn10Box.UseVisualStyleBackColor = true;
      //
      // PN09
      //
      this.prn09Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn09Box.Location = new System.Drawing.Point(309, 21);
      this.prn09Box.Name = "prn09Box";
      this.prn09Box.Size = new System.Drawing.Size(30, 30);
      this.prn09Box.TabIndex = 8;
      this.prn09Box.Text = "09";
      this.prn09Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn09Box.UseVisualStyleBackColor = true;
      //
      // PN08
      //
      this.prn08Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn08Box.Location = new System.Drawing.Point(273, 21);
      this.prn08Box.Name = "prn08Box";
      this.prn08Box.Size = new System.Drawing.Size(30, 30);
      this.prn08Box.TabIndex = 7;
      this.prn08Box.Text = "08";
      this.prn08Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn08Box.UseVisualStyleBackColor = true;
      //
      // PN16
      //
      this.prn16Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn16Box.Location = new System.Drawing.Point(561, 21);
      this.prn16Box.Name = "prn16Box";
      this.prn16Box.Size = new System.Drawing.Size(30, 30);
      this.prn16Box.TabIndex = 15;
      this.prn16Box.Text = "16";
      this.prn16Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn16Box.UseVisualStyleBackColor = true;
      //
      // PN15
      //
      this.prn15Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn15Box.Location = new System.Drawing.Point(525, 21);
      this.prn15Box.Name = "prn15Box";
      this.prn15Box.Size = new System.Drawing.Size(30, 30);
      this.prn15Box.TabIndex = 14;
      this.prn15Box.Text = "15";
      this.prn15Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn15Box.UseVisualStyleBackColor = true;
      //
      // PN32
      //
      this.prn32Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn32Box.Location = new System.Drawing.Point(561, 57);
      this.prn32Box.Name = "prn32Box";
      this.prn32Box.Size = new System.Drawing.Size(30, 30);
      this.prn32Box.TabIndex = 31;
      this.prn32Box.Text = "32";
      this.prn32Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn32Box.UseVisualStyleBackColor = true;
      //
      // PN31
      //
      this.prn31Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn31Box.Location = new System.Drawing.Point(525, 57);
      this.prn31Box.Name = "prn31Box";
      this.prn31Box.Size = new System.Drawing.Size(30, 30);
      this.prn31Box.TabIndex = 30;
      this.prn31Box.Text = "31";
      this.prn31Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn31Box.UseVisualStyleBackColor = true;
      //
      // PN30
      //
      this.prn30Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn30Box.Location = new System.Drawing.Point(489, 57);
      this.prn30Box.Name = "prn30Box";
      this.prn30Box.Size = new System.Drawing.Size(30, 30);
      this.prn30Box.TabIndex = 29;
      this.prn30Box.Text = "30";
      this.prn30Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn30Box.UseVisualStyleBackColor = true;
      //
      // PN29
      //
      this.prn29Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn29Box.Location = new System.Drawing.Point(453, 57);
      this.prn29Box.Name = "prn29Box";
      this.prn29Box.Size = new System.Drawing.Size(30, 30);
      this.prn29Box.TabIndex = 28;
      this.prn29Box.Text = "29";
      this.prn29Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn29Box.UseVisualStyleBackColor = true;
      //
      // PN28
      //
      this.prn28Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn28Box.Location = new System.Drawing.Point(417, 57);
      this.prn28Box.Name = "prn28Box";
      this.prn28Box.Size = new System.Drawing.Size(30, 30);
      this.prn28Box.TabIndex = 27;
      this.prn28Box.Text = "28";
      this.prn28Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn28Box.UseVisualStyleBackColor = true;
      //
      // PN27
      //
      this.prn27Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn27Box.Location = new System.Drawing.Point(381, 57);
      this.prn27Box.Name = "prn27Box";
      this.prn27Box.Size = new System.Drawing.Size(30, 30);
      this.prn27Box.TabIndex = 26;
      this.prn27Box.Text = "27";
      this.prn27Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn27Box.UseVisualStyleBackColor = true;
      //
      // PN26
      //
      this.prn26Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn26Box.Location = new System.Drawing.Point(345, 57);
      this.prn26Box.Name = "prn26Box";
      this.prn26Box.Size = new System.Drawing.Size(30, 30);
      this.prn26Box.TabIndex = 25;
      this.prn26Box.Text = "26";
      this.prn26Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn26Box.UseVisualStyleBackColor = true;
      //
      // PN25
      //
      this.prn25Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn25Box.Location = new System.Drawing.Point(309, 57);
      this.prn25Box.Name = "prn25Box";
      this.prn25Box.Size = new System.Drawing.Size(30, 30);
      this.prn25Box.TabIndex = 24;
      this.prn25Box.Text = "25";
      this.prn25Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn25Box.UseVisualStyleBackColor = true;
      //
      // PN24
      //
      this.prn24Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn24Box.Location = new System.Drawing.Point(273, 57);
      this.prn24Box.Name = "prn24Box";
      this.prn24Box.Size = new System.Drawing.Size(30, 30);
      this.prn24Box.TabIndex = 23;
      this.prn24Box.Text = "24";
      this.prn24Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn24Box.UseVisualStyleBackColor = true;
      //
      // PN23
      //
      this.prn23Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn23Box.Location = new System.Drawing.Point(237, 57);
      this.prn23Box.Name = "prn23Box";
      this.prn23Box.Size = new System.Drawing.Size(30, 30);
      this.prn23Box.TabIndex = 22;
      this.prn23Box.Text = "23";
      this.prn23Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn23Box.UseVisualStyleBackColor = true;
      //
      // PN22
      //
      this.prn22Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn22Box.Location = new System.Drawing.Point(201, 57);
      this.prn22Box.Name = "prn22Box";
      this.prn22Box.Size = new System.Drawing.Size(30, 30);
      this.prn22Box.TabIndex = 21;
      this.prn22Box.Text = "22";
      this.prn22Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn22Box.UseVisualStyleBackColor = true;
      //
      // PN21
      //
      this.prn21Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn21Box.Location = new System.Drawing.Point(165, 57);
      this.prn21Box.Name = "prn21Box";
      this.prn21Box.Size = new System.Drawing.Size(30, 30);
      this.prn21Box.TabIndex = 20;
      this.prn21Box.Text = "21";
      this.prn21Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn21Box.UseVisualStyleBackColor = true;
      //
      // PN20
      //
      this.prn20Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn20Box.Location = new System.Drawing.Point(129, 57);
      this.prn20Box.Name = "prn20Box";
      this.prn20Box.Size = new System.Drawing.Size(30, 30);
      this.prn20Box.TabIndex = 19;
      this.prn20Box.Text = "20";
      this.prn20Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn20Box.UseVisualStyleBackColor = true;
      //
      // PN19
      //
      this.prn19Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn19Box.Location = new System.Drawing.Point(93, 57);
      this.prn19Box.Name = "prn19Box";
      this.prn19Box.Size = new System.Drawing.Size(30, 30);
      this.prn19Box.TabIndex = 18;
      this.prn19Box.Text = "19";
      this.prn19Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn19Box.UseVisualStyleBackColor = true;
      //
      // PN18
      //
      this.prn18Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn18Box.Location = new System.Drawing.Point(57, 57);
      this.prn18Box.Name = "prn18Box";
      this.prn18Box.Size = new System.Drawing.Size(30, 30);
      this.prn18Box.TabIndex = 17;
      this.prn18Box.Text = "18";
      this.prn18Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn18Box.UseVisualStyleBackColor = true;
      //
      // PN17
      //
      this.prn17Box.Appearance = System.Windows.Forms.Appearance.Button;
      this.prn17Box.Location = new System.Drawing.Point(21, 57);
      this.prn17Box.Name = "prn17Box";
      this.prn17Box.Size = new System.Drawing.Size(30, 30);
      this.prn17Box.TabIndex = 16;
      this.prn17Box.Text = "17";
      this.prn17Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.prn17Box.UseVisualStyleBackColor = true;
      //
      // EphemerisViewerControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(628, 809);
      this.Controls.Add(this.prn32Box);
      this.Controls.Add(this.prn31Box);
      this.Controls.Add(this.prn30Box);
      this.Controls.Add(this.prn29Box);
      this.Controls.Add(this.prn28Box);
      this.Controls.Add(this.prn27Box);
      this.Controls.Add(this.prn26Box);
      this.Controls.Add(this.prn25Box);
      this.Controls.Add(this.prn24Box);
      this.Controls.Add(this.prn23Box);
      this.Controls.Add(this.prn22Box);
      this.Controls.Add(this.prn21Box);
      this.Controls.Add(this.prn20Box);
      this.Controls.Add(this.prn19Box);
      this.Controls.Add(this.prn18Box);
      this.Controls.Add(this.prn17Box);
      this.Controls.Add(this.prn16Box);
      this.Controls.Add(this.prn15Box);
      this.Controls.Add(this.prn14Box);
      this.Controls.Add(this.prn13Box);
      this.Controls.Add(this.prn12Box);
      this.Controls.Add(this.prn11Box);
      this.Controls.Add(this.prn10Box);
      this.Controls.Add(this.prn09Box);
      this.Controls.Add(this.prn08Box);
      this.Controls.Add(this.prn07Box);
      this.Controls.Add(this.prn06Box);
      this.Controls.Add(this.prn05Box);
      this.Controls.Add(this.prn04Box);
      this.Controls.Add(this.prn03Box);
      this.Controls.Add(this.prn02Box);
      this.Controls.Add(this.prn01Box);
      this.Icon = ((System.Drawing.Icon)(s.GetObject("$this.Icon")));
      this.Name = "EphemerisViewerControl";
      this.Text = "GPS Ephemeris Viewer";
      this.ResumeLayout(false);
    }


    #endregion
    private System.Windows.Forms.CheckBox prn01Box;
    private System.Windows.Forms.CheckBox prn02Box;
    private System.Windows.Forms.CheckBox prn03Box;
    private System.Windows.Forms.CheckBox prn04Box;
    private System.Windows.Forms.CheckBox prn07Box;
    private System.Windows.Forms.CheckBox prn06Box;
    private System.Windows.Forms.CheckBox prn05Box;
    private System.Windows.Forms.CheckBox prn14Box;
    private System.Windows.Forms.CheckBox prn13Box;
    private System.Windows.Forms.CheckBox prn12Box;
    private System.Windows.Forms.CheckBox prn11Box;
    private System.Windows.Forms.CheckBox prn10Box;
    private System.Windows.Forms.CheckBox prn09Box;
    private System.Windows.Forms.CheckBox prn08Box;
    private System.Windows.Forms.CheckBox prn16Box;
    private System.Windows.Forms.CheckBox prn15Box;
    private System.Windows.Forms.CheckBox prn32Box;
    private System.Windows.Forms.CheckBox prn31Box;
    private System.Windows.Forms.CheckBox prn30Box;
    private System.Windows.Forms.CheckBox prn29Box;
    private System.Windows.Forms.CheckBox prn28Box;
    private System.Windows.Forms.CheckBox prn27Box;
    private System.Windows.Forms.CheckBox prn26Box;
    private System.Windows.Forms.CheckBox prn25Box;
    private System.Windows.Forms.CheckBox prn24Box;
    private System.Windows.Forms.CheckBox prn23Box;
    private System.Windows.Forms.CheckBox prn22Box;
    private System.Windows.Forms.CheckBox prn21Box;
    private System.Windows.Forms.CheckBox prn20Box;
    private System.Windows.Forms.CheckBox prn19Box;
    private System.Windows.Forms.CheckBox prn18Box;
    private System.Windows.Forms.CheckBox prn17Box;
  }
}
