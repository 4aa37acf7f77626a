/*
 * Builds the main window for a GNSS receiver driver and connects it to the driver's data. The
 * constructor lays out the controls and loads settings. It then sends error and warning events to
 * a logging proxy and creates the driver on the shared UI timer. Finally it subscribes the form to
 * the driver's parsed blocks, positions, measurement sets and module-info changes. Each timer
 * cycle refreshes the UTC label, and a watchdog monitor on the same timer watches the driver's
 * watchdog. Buttons open dialogs and viewers that read from, or subscribe to, the driver's
 * observation and control objects, so they all depend on the driver that the constructor creates.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Lorlerix.API;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.AsteRx
{
  /// <summary>Send/Receive window for Lorlerix AsteRx.</summary>
  public class AsteRxForm : System.Windows.Forms.Form
  {
    #region Member Variables

    /// <summary>
    /// Holds designer components released with the form; InitializeComponent never assigns it, so
    /// it stays null and Dispose skips it.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Receives every block the driver raises through BlockOut, as wired in the constructor.
    /// </summary>
    private IXMETRA.IO.ScrollPanel scroller;
    private Button portButton;
    private Button gpsMeasButton;
    private GroupBox requestBox;
    private Button reqAlm;
    private Button reqEphem;
    private Button gpsEphemButton;
    private Button buttonControl;
    private TableLayoutPanel tableLayoutPanel1;
    private Label labelBootloadVerData;
    private Label labelSerialNoData;
    private Label labelFirmwareVerData;
    private Label labelModuleNameData;
    private Label labelModuleName;
    private Label labelModuleFirmware;
    private Label labelModuleBootLoad;
    private Button gloEphemButton;
    private Button gloMeasButton;
    private Button gpsAlmanacButton;
    private Button buttonIO;
    private Button buttonPosition;
    private Label labelModuleSerialNo;
    private Label labelUTC;
    private Label labelUTCValue;
    /// <summary>
    /// Created in the constructor after event logging is set up; every button handler and the
    /// Device property read through it.
    /// </summary>
    private Lorlerix.Device.SeptentrioAsteRx.AsteRxDriver asteRxDriver;
    /// <summary>
    /// Null until View Position is clicked; UpdatePositionView checks for null and for disposal
    /// before using it.
    /// </summary>
    private PositionView.PositionViewer posViewer;

    /// <summary>
    /// Watches the driver's watchdog with a five-second timeout, polled on the UI timer.
    /// </summary>
    private Lorlerix.API.WatchDogMonitor watchDogMonitor;

    private Lorlerix.API.Logging.EventLoggerProxy eventLogProxy;
    /// <summary>
    /// Last time text written to labelUTCValue; Cycle compares against it so the label is only
    /// rewritten when the text differs.
    /// </summary>
    private String utcNow;
    #endregion

    #region Overrides
    protected override void Dispose( bool disposing )
    {
      // Only a call with disposing true releases the component container; a call with disposing
      // false goes straight to the base class.
      if( disposing && (components != null) )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    /// <summary>
    /// Designer layout: two columns of buttons on the left, a five-row table of module labels, the
    /// request group box below, and the scroll panel on the right, anchored to all four edges so it
    /// resizes with the window. Layout is suspended while controls are added and resumed at the
    /// end.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( AsteRxForm ) );
      this.portButton = new System.Windows.Forms.Button();
      this.gpsMeasButton = new System.Windows.Forms.Button();
      this.requestBox = new System.Windows.Forms.GroupBox();
      this.reqAlm = new System.Windows.Forms.Button();
      this.reqEphem = new System.Windows.Forms.Button();
      this.gpsEphemButton = new System.Windows.Forms.Button();
      this.buttonControl = new System.Windows.Forms.Button();
      this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
      this.labelUTC = new System.Windows.Forms.Label();
      this.labelBootloadVerData = new System.Windows.Forms.Label();
      this.labelSerialNoData = new System.Windows.Forms.Label();
      this.labelFirmwareVerData = new System.Windows.Forms.Label();
      this.labelModuleNameData = new System.Windows.Forms.Label();
      this.labelModuleName = new System.Windows.Forms.Label();
      this.labelModuleFirmware = new System.Windows.Forms.Label();
      this.labelModuleSerialNo = new System.Windows.Forms.Label();
      this.labelModuleBootLoad = new System.Windows.Forms.Label();
      this.gloEphemButton = new System.Windows.Forms.Button();
      this.gloMeasButton = new System.Windows.Forms.Button();
      this.gpsAlmanacButton = new System.Windows.Forms.Button();
      this.buttonIO = new System.Windows.Forms.Button();
      this.buttonPosition = new System.Windows.Forms.Button();
      this.scroller = new IXMETRA.IO.ScrollPanel();
      this.labelUTCValue = new System.Windows.Forms.Label();
      this.requestBox.SuspendLayout();
      this.tableLayoutPanel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // portButton
      // 
      this.portButton.Location = new System.Drawing.Point( 12, 41 );
      this.portButton.Name = "portButton";
      this.portButton.Size = new System.Drawing.Size( 98, 23 );
      this.portButton.TabIndex = 0;
      this.portButton.Text = "Edit Port...";
      this.portButton.UseVisualStyleBackColor = true;
      this.portButton.Click += new System.EventHandler( this.EditPort );
      // 
      // gpsMeasButton
      // 
      this.gpsMeasButton.Location = new System.Drawing.Point( 12, 70 );
      this.gpsMeasButton.Name = "gpsMeasButton";
      this.gpsMeasButton.Size = new System.Drawing.Size( 98, 23 );
      this.gpsMeasButton.TabIndex = 2;
      this.gpsMeasButton.Text = "View GPSMeas...";
      this.gpsMeasButton.UseVisualStyleBackColor = true;
      this.gpsMeasButton.Click += new System.EventHandler( this.ViewGPSMeasurements );
      // 
      // requestBox
      // 
      this.requestBox.Controls.Add( this.reqAlm );
      this.requestBox.Controls.Add( this.reqEphem );
      this.requestBox.Location = new System.Drawing.Point( 24, 268 );
      this.requestBox.Name = "requestBox";
      this.requestBox.Size = new System.Drawing.Size( 171, 56 );
      this.requestBox.TabIndex = 3;
      this.requestBox.TabStop = false;
      this.requestBox.Text = "Request";
      // 
      // reqAlm
      // 
      this.reqAlm.Location = new System.Drawing.Point( 89, 20 );
      this.reqAlm.Name = "reqAlm";
      this.reqAlm.Size = new System.Drawing.Size( 75, 23 );
      this.reqAlm.TabIndex = 1;
      this.reqAlm.Text = "Almanac";
      this.reqAlm.UseVisualStyleBackColor = true;
      this.reqAlm.Click += new System.EventHandler( this.RequestAlmanac );
      // 
      // reqEphem
      // 
      this.reqEphem.Location = new System.Drawing.Point( 7, 20 );
      this.reqEphem.Name = "reqEphem";
      this.reqEphem.Size = new System.Drawing.Size( 75, 23 );
      this.reqEphem.TabIndex = 0;
      this.reqEphem.Text = "Ephemeris";
      this.reqEphem.UseVisualStyleBackColor = true;
      this.reqEphem.Click += new System.EventHandler( this.RequestEphemeris );
      // 
      // gpsEphemButton
      // 
      this.gpsEphemButton.Location = new System.Drawing.Point( 12, 99 );
      this.gpsEphemButton.Name = "gpsEphemButton";
      this.gpsEphemButton.Size = new System.Drawing.Size( 98, 23 );
      this.gpsEphemButton.TabIndex = 4;
      this.gpsEphemButton.Text = "View GPSEphem";
      this.gpsEphemButton.UseVisualStyleBackColor = true;
      this.gpsEphemButton.Click += new System.EventHandler( this.ViewGPSEphemeris );
      // 
      // buttonControl
      // 
      this.buttonControl.Location = new System.Drawing.Point( 28, 240 );
      this.buttonControl.Name = "buttonControl";
      this.buttonControl.Size = new System.Drawing.Size( 92, 23 );
      this.buttonControl.TabIndex = 6;
      this.buttonControl.Text = "Control...";
      this.buttonControl.UseVisualStyleBackColor = true;
      this.buttonControl.Click += new System.EventHandler( this.EditControlValues );
      // 
      // tableLayoutPanel1
      // 
      this.tableLayoutPanel1.ColumnCount = 2;
      this.tableLayoutPanel1.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( System.Windows.Forms.SizeType.Percent, 47.44898F ) );
      this.tableLayoutPanel1.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( System.Windows.Forms.SizeType.Percent, 52.55102F ) );
      this.tableLayoutPanel1.Controls.Add( this.labelUTCValue, 1, 4 );
      this.tableLayoutPanel1.Controls.Add( this.labelUTC, 0, 4 );
      this.tableLayoutPanel1.Controls.Add( this.labelBootloadVerData, 1, 3 );
      this.tableLayoutPanel1.Controls.Add( this.labelSerialNoData, 1, 2 );
      this.tableLayoutPanel1.Controls.Add( this.labelFirmwareVerData, 1, 1 );
      this.tableLayoutPanel1.Controls.Add( this.labelModuleNameData, 1, 0 );
      this.tableLayoutPanel1.Controls.Add( this.labelModuleName, 0, 0 );
      this.tableLayoutPanel1.Controls.Add( this.labelModuleFirmware, 0, 1 );
      this.tableLayoutPanel1.Controls.Add( this.labelModuleSerialNo, 0, 2 );
      this.tableLayoutPanel1.Controls.Add( this.labelModuleBootLoad, 0, 3 );
      this.tableLayoutPanel1.Location = new System.Drawing.Point( 24, 131 );
      this.tableLayoutPanel1.Name = "tableLayoutPanel1";
      this.tableLayoutPanel1.RowCount = 5;
      this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 20F ) );
      this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 20F ) );
      this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 20F ) );
      this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 20F ) );
      this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 20F ) );
      this.tableLayoutPanel1.Size = new System.Drawing.Size( 196, 103 );
      this.tableLayoutPanel1.TabIndex = 10;
      // 
      // labelUTC
      // 
      this.labelUTC.AutoSize = true;
      this.labelUTC.Dock = System.Windows.Forms.DockStyle.Fill;
      this.labelUTC.Location = new System.Drawing.Point( 3, 80 );
      this.labelUTC.Name = "labelUTC";
      this.labelUTC.Size = new System.Drawing.Size( 86, 23 );
      this.labelUTC.TabIndex = 8;
      this.labelUTC.Text = "UTC Time:";
      this.labelUTC.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // labelBootloadVerData
      // 
      this.labelBootloadVerData.AutoSize = true;
      this.labelBootloadVerData.Dock = System.Windows.Forms.DockStyle.Fill;
      this.labelBootloadVerData.Location = new System.Drawing.Point( 95, 60 );
      this.labelBootloadVerData.Name = "labelBootloadVerData";
      this.labelBootloadVerData.Size = new System.Drawing.Size( 98, 20 );
      this.labelBootloadVerData.TabIndex = 7;
      this.labelBootloadVerData.Text = "bootloader";
      this.labelBootloadVerData.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // labelSerialNoData
      // 
      this.labelSerialNoData.AutoSize = true;
      this.labelSerialNoData.Dock = System.Windows.Forms.DockStyle.Fill;
      this.labelSerialNoData.Location = new System.Drawing.Point( 95, 40 );
      this.labelSerialNoData.Name = "labelSerialNoData";
      this.labelSerialNoData.Size = new System.Drawing.Size( 98, 20 );
      this.labelSerialNoData.TabIndex = 5;
      this.labelSerialNoData.Text = "serial";
      this.labelSerialNoData.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // labelFirmwareVerData
      // 
      this.labelFirmwareVerData.AutoSize = true;
      this.labelFirmwareVerData.Dock = System.Windows.Forms.DockStyle.Fill;
      this.labelFirmwareVerData.Location = new System.Drawing.Point( 95, 20 );
      this.labelFirmwareVerData.Name = "labelFirmwareVerData";
      this.labelFirmwareVerData.Size = new System.Drawing.Size( 98, 20 );
      this.labelFirmwareVerData.TabIndex = 3;
      this.labelFirmwareVerData.Text = "fw ver";
      this.labelFirmwareVerData.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // labelModuleNameData
      // 
      this.labelModuleNameData.AutoSize = true;
      this.labelModuleNameData.Dock = System.Windows.Forms.DockStyle.Fill;
      this.labelModuleNameData.Location = new System.Drawing.Point( 95, 0 );
      this.labelModuleNameData.Name = "labelModuleNameData";
      this.labelModuleNameData.Size = new System.Drawing.Size( 98, 20 );
      this.labelModuleNameData.TabIndex = 1;
      this.labelModuleNameData.Text = "name";
      this.labelModuleNameData.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // labelModuleName
      // 
      this.labelModuleName.AutoSize = true;
      this.labelModuleName.Dock = System.Windows.Forms.DockStyle.Fill;
      this.labelModuleName.Location = new System.Drawing.Point( 3, 0 );
      this.labelModuleName.Name = "labelModuleName";
      this.labelModuleName.Size = new System.Drawing.Size( 86, 20 );
      this.labelModuleName.TabIndex = 0;
      this.labelModuleName.Text = "Module Name:";
      this.labelModuleName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // labelModuleFirmware
      // 
      this.labelModuleFirmware.AutoSize = true;
      this.labelModuleFirmware.Dock = System.Windows.Forms.DockStyle.Fill;
      this.labelModuleFirmware.Location = new System.Drawing.Point( 3, 20 );
      this.labelModuleFirmware.Name = "labelModuleFirmware";
      this.labelModuleFirmware.Size = new System.Drawing.Size( 86, 20 );
      this.labelModuleFirmware.TabIndex = 2;
      this.labelModuleFirmware.Text = "Firmware ver.:";
      this.labelModuleFirmware.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // labelModuleSerialNo
      // 
      this.labelModuleSerialNo.AutoSize = true;
      this.labelModuleSerialNo.Dock = System.Windows.Forms.DockStyle.Fill;
      this.labelModuleSerialNo.Location = new System.Drawing.Point( 3, 40 );
      this.labelModuleSerialNo.Name = "labelModuleSerialNo";
      this.labelModuleSerialNo.Size = new System.Drawing.Size( 86, 20 );
      this.labelModuleSerialNo.TabIndex = 4;
      this.labelModuleSerialNo.Text = "Serial #:";
      this.labelModuleSerialNo.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // labelModuleBootLoad
      // 
      this.labelModuleBootLoad.AutoSize = true;
      this.labelModuleBootLoad.Dock = System.Windows.Forms.DockStyle.Fill;
      this.labelModuleBootLoad.Location = new System.Drawing.Point( 3, 60 );
      this.labelModuleBootLoad.Name = "labelModuleBootLoad";
      this.labelModuleBootLoad.Size = new System.Drawing.Size( 86, 20 );
      this.labelModuleBootLoad.TabIndex = 6;
      this.labelModuleBootLoad.Text = "BootLoader ver.:";
      this.labelModuleBootLoad.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // gloEphemButton
      // 
      this.gloEphemButton.Location = new System.Drawing.Point( 119, 99 );
      this.gloEphemButton.Name = "gloEphemButton";
      this.gloEphemButton.Size = new System.Drawing.Size( 98, 23 );
      this.gloEphemButton.TabIndex = 5;
      this.gloEphemButton.Text = "View GloEphem";
      this.gloEphemButton.UseVisualStyleBackColor = true;
      this.gloEphemButton.Click += new System.EventHandler( this.ViewGlonassEphemeris );
      // 
      // gloMeasButton
      // 
      this.gloMeasButton.Location = new System.Drawing.Point( 119, 70 );
      this.gloMeasButton.Name = "gloMeasButton";
      this.gloMeasButton.Size = new System.Drawing.Size( 98, 23 );
      this.gloMeasButton.TabIndex = 3;
      this.gloMeasButton.Text = "View GloMeas...";
      this.gloMeasButton.UseVisualStyleBackColor = true;
      this.gloMeasButton.Click += new System.EventHandler( this.ViewGlonassMeasurements );
      // 
      // gpsAlmanacButton
      // 
      this.gpsAlmanacButton.Location = new System.Drawing.Point( 119, 41 );
      this.gpsAlmanacButton.Name = "gpsAlmanacButton";
      this.gpsAlmanacButton.Size = new System.Drawing.Size( 98, 23 );
      this.gpsAlmanacButton.TabIndex = 1;
      this.gpsAlmanacButton.Text = "View Almanac";
      this.gpsAlmanacButton.UseVisualStyleBackColor = true;
      this.gpsAlmanacButton.Click += new System.EventHandler( this.ViewAlmanac );
      // 
      // buttonIO
      // 
      this.buttonIO.Location = new System.Drawing.Point( 12, 12 );
      this.buttonIO.Name = "buttonIO";
      this.buttonIO.Size = new System.Drawing.Size( 98, 23 );
      this.buttonIO.TabIndex = 11;
      this.buttonIO.Text = "Edit IO...";
      this.buttonIO.UseVisualStyleBackColor = true;
      this.buttonIO.Click += new System.EventHandler( this.EditIOParam );
      // 
      // buttonPosition
      // 
      this.buttonPosition.Location = new System.Drawing.Point( 119, 12 );
      this.buttonPosition.Name = "buttonPosition";
      this.buttonPosition.Size = new System.Drawing.Size( 98, 23 );
      this.buttonPosition.TabIndex = 12;
      this.buttonPosition.Text = "View Position...";
      this.buttonPosition.UseVisualStyleBackColor = true;
      this.buttonPosition.Click += new System.EventHandler( this.ViewPosition );
      // 
      // scroller
      // 
      this.scroller.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.scroller.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
      this.scroller.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.scroller.Location = new System.Drawing.Point( 226, 12 );
      this.scroller.Name = "scroller";
      this.scroller.Size = new System.Drawing.Size( 321, 312 );
      this.scroller.TabIndex = 7;
      // 
      // labelUTCValue
      // 
      this.labelUTCValue.AutoSize = true;
      this.labelUTCValue.Dock = System.Windows.Forms.DockStyle.Fill;
      this.labelUTCValue.Location = new System.Drawing.Point( 95, 80 );
      this.labelUTCValue.Name = "labelUTCValue";
      this.labelUTCValue.Size = new System.Drawing.Size( 98, 23 );
      this.labelUTCValue.TabIndex = 9;
      this.labelUTCValue.Text = "00:00:00";
      this.labelUTCValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // AsteRxForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size( 559, 336 );
      this.Controls.Add( this.buttonPosition );
      this.Controls.Add( this.buttonIO );
      this.Controls.Add( this.gpsAlmanacButton );
      this.Controls.Add( this.gloEphemButton );
      this.Controls.Add( this.gloMeasButton );
      this.Controls.Add( this.tableLayoutPanel1 );
      this.Controls.Add( this.buttonControl );
      this.Controls.Add( this.gpsEphemButton );
      this.Controls.Add( this.requestBox );
      this.Controls.Add( this.gpsMeasButton );
      this.Controls.Add( this.portButton );
      this.Controls.Add( this.scroller );
      this.Icon = ( (System.Drawing.Icon)( resources.GetObject( "$this.Icon" ) ) );
      this.Name = "AsteRxForm";
      this.Text = "AsteRx2";
      this.requestBox.ResumeLayout( false );
      this.tableLayoutPanel1.ResumeLayout( false );
      this.tableLayoutPanel1.PerformLayout();
      this.ResumeLayout( false );

    }

    #endregion

    #region Public Types and Properties
    /// <summary>Constructor.</summary>
    public AsteRxForm()
    {
      // Must run first, because the settings, driver and event wiring below use the labels and
      // scroller that it creates.
      InitializeComponent();

      // Initialise settings
      Lorlerix.Device.SeptentrioAsteRx.Settings settings = Lorlerix.API.Tools.LiveSettings.Construct<Lorlerix.Device.SeptentrioAsteRx.Settings>( new LegacySettings() );

      // Initialise event logging
      //Set AsteRx as log source
      Lorlerix.API.Logging.EventReport.TheApp = settings.LogSource;

      //Create the proxy client and enforce blocking mode on proxy client
      eventLogProxy = new Lorlerix.API.Logging.EventLoggerProxy( false );

      // Accept error and warning logs
      eventLogProxy.AcceptedTypes =
        Lorlerix.API.Logging.EventLoggerProxy.AcceptedTypeMask.Error |
        Lorlerix.API.Logging.EventLoggerProxy.AcceptedTypeMask.Warning;

      //Remove history limit on UI as otherwise could cause performance issues
      eventLogProxy.Buffer.HistoryLimit = 0;

      //Set to use the saved loggerhost
      eventLogProxy.SetToDefault( settings.EventLogHost, settings.EventLogPort );

      //Enable proxy client as the event logger for this process
      Lorlerix.API.Logging.EventLogger.InitialiseAsProxy( eventLogProxy );

      // Construct the asterx driver.
      asteRxDriver = new Lorlerix.Device.SeptentrioAsteRx.AsteRxDriver( IXMETRA.Timer.UI, settings );

      // Each block the driver parses is forwarded to the scroll panel for display.
      asteRxDriver.BlockOut += new ParserBlockHandler( scroller.OnBlock );
      asteRxDriver.Observation.PositionReceived += new Lorlerix.API.PositionHandler( HandleObservationPositionReceived );
      asteRxDriver.Observation.MeasChanged += new IXMETRA.GNSS.GNSSMeasSetHandler( OnMeas );
      // Cycle is registered on the same timer instance that was handed to the driver.
      IXMETRA.Timer.UI.AddCycle( new EventHandler( Cycle ) );

      asteRxDriver.Control.PPPType.ValueChanged += new EventHandler( PPPType_ValueChanged );

      // Construct the lorlerix watch dog monitor
      watchDogMonitor = new Lorlerix.API.WatchDogMonitor();
      
      // Assign the watchdog
      watchDogMonitor.WatchDog = asteRxDriver.WatchDog;
      // Both status handlers are attached here, before Init starts the monitor on the UI timer.
      watchDogMonitor.TimeOut = TimeSpan.FromSeconds( 5 );
      watchDogMonitor.StatusChanged += HandleWatchDogMonitorStatusChanged;
      watchDogMonitor.WatchStatusChanged += HandleWatchDogStatusChanged;
      
      // Initialise the watchdog monitor
      watchDogMonitor.Init( IXMETRA.Timer.UI, 500.0 );

      // Seeds the cache with the same text the designer gave labelUTCValue, so the first Cycle
      // with a different time updates the label.
      utcNow = "00:00:00";

      // Display Device information.
      labelModuleNameData.Text = asteRxDriver.Module.DisplayName;
      labelFirmwareVerData.Text = asteRxDriver.Module.FirmwareVersion;
      labelSerialNoData.Text = asteRxDriver.Module.SerialNumber;
      labelBootloadVerData.Text = asteRxDriver.Module.BootloaderVersion;
      labelUTCValue.Text = utcNow;

      // Set module information change event handlers
      SetModuleTextHandlers();
    }

    /// <summary>
    /// Called on every IXMETRA.Timer.UI cycle. The label is written only when the formatted time text
    /// changes, so repeated cycles within the same displayed second leave the label alone.
    /// </summary>
    void Cycle( object sender, EventArgs args )
    {
      // ToLongTimeString uses the current culture's long time pattern, so the text and its length
      // depend on the locale.
      string now = IXMETRA.GNSS.GPSTime.Now.UTC.ToLongTimeString();
      if( utcNow != now )
      {
        utcNow = now;
        labelUTCValue.Text = utcNow;
      }
    }

    void PPPType_ValueChanged( object sender, EventArgs e )
    {
    }

    #endregion

    #region Private Methods
    #region Watchdog
    void HandleWatchDogStatusChanged( object sender, EventArgs e )
    {
      // Get the status
      int statusCode = watchDogMonitor.WatchDog.Status;
      // StatusCodes maps a status number to text by index.
      string[] statusCodes = watchDogMonitor.WatchDog.StatusCodes;

      // If not statusCodes, return
      if( statusCodes == null )
      {
        return;
      }

      // Stays empty when statusCode is negative or not below the array length; for example, code 3
      // with a three-entry array yields no text.
      string status = string.Empty;

      // Split into status array
      if( ( statusCode < statusCodes.Length ) && ( statusCode >= 0 ) )
      {
        status = statusCodes[statusCode];
      }
    }

    void HandleWatchDogMonitorStatusChanged( object sender, EventArgs e )
    {
    }
    #endregion
    /// <summary>
    /// Adds the UKOOA and DOP features to a new position and then copies the incoming position into
    /// it. Next it copies into that position's constellation one built from the driver's current
    /// observation status. The result goes to UpdatePositionView.
    /// </summary>
    void HandleObservationPositionReceived( Lorlerix.API.IPosition position )
    {
      // Create a new position to be stuffed into the display
      Lorlerix.API.Position posToDisplay = new Lorlerix.API.Position();

      // Add features to position
      posToDisplay.AddFeature( new Lorlerix.API.UKOOAFeature() );
      posToDisplay.AddFeature( new Lorlerix.API.DOPFeature() );

      // Copy into the display position
      posToDisplay.Copy( position );

      // Create a constellation
      IXMETRA.GNSS.Constellation constellation = new IXMETRA.GNSS.Constellation( asteRxDriver.Observation.Status );

      // Copy the constellation
      posToDisplay.Constellation.Copy( constellation );

      // Update the position view
      UpdatePositionView( posToDisplay );
    }

    /// <summary>
    /// Drops the position when no viewer has been opened or the last one has been disposed.
    /// Otherwise it wraps the position in a one-entry set carrying the same two features and pushes
    /// that set to the viewer.
    /// </summary>
    private void UpdatePositionView( Lorlerix.API.Position position )
    {
      if( posViewer == null )
      {
        return;
      }

      if( posViewer.IsDisposed )
      {
        return;
      }

      // Construct a posSet
      Lorlerix.API.PositionSet posSet = new Lorlerix.API.PositionSet();

      posSet.AddFeature( new Lorlerix.API.UKOOAFeature() );
      posSet.AddFeature( new Lorlerix.API.DOPFeature() );
      posSet.AddPosition( position );

      posViewer.UpdatePositionSet( posSet );
    }

    /// <summary>
    /// All four module-info events go to one handler that rewrites all four labels, so any single
    /// change refreshes the whole table.
    /// </summary>
    private void SetModuleTextHandlers()
    {
      asteRxDriver.Module.DisplayNameChanged += new Lorlerix.API.DataUpdateHandler( HandleModuleChanged );
      asteRxDriver.Module.FirmwareVersionChanged += new Lorlerix.API.DataUpdateHandler( HandleModuleChanged );
      asteRxDriver.Module.SerialNumberChanged += new Lorlerix.API.DataUpdateHandler( HandleModuleChanged );
      asteRxDriver.Module.BootloaderVersionChanged += new Lorlerix.API.DataUpdateHandler( HandleModuleChanged );
    }

    private void HandleModuleChanged()
    {
      labelModuleNameData.Text = asteRxDriver.Module.DisplayName;
      labelFirmwareVerData.Text = asteRxDriver.Module.FirmwareVersion;
      labelSerialNoData.Text = asteRxDriver.Module.SerialNumber;
      labelBootloadVerData.Text = asteRxDriver.Module.BootloaderVersion;
    }

    /// <summary>Request PPP Control parameters.</summary>
    /// <param name="sender">Object raising this event.</param>
    /// <param name="e">Arguments to this event.</param>
    private void EditControlValues( object sender, EventArgs e )
    {
      // Create the control dialog from the control set request.
      ControlViewForm form = new ControlViewForm();
      // The dialog receives the driver's control object. Only the elevation mask and SNR mask are
      // written back, and only when the dialog returns OK.
      form.Control = asteRxDriver.Control;

      // Process dialog.
      if( form.ShowDialog() == DialogResult.OK )
      {
        asteRxDriver.Control.PvtElevMask.Value = form.ElevMask;
        asteRxDriver.Control.SNRMask.Value = form.SNRMask;
      }
    }

    /// <summary>Request port  parameters.</summary>
    /// <param name="sender">Object raising this event.</param>
    /// <param name="e">Arguments to this event.</param>
    private void EditPort( object sender, EventArgs e )
    {
      // With no port object the click does nothing, since the dialog is built from that port.
      if( asteRxDriver.Control.Port == null )
      {
        return;
      }

      // Create the control dialog from the control set request.
      Lorlerix.API.GNSSDevice.GNSSPortDialog portDialog = new Lorlerix.API.GNSSDevice.GNSSPortDialog( asteRxDriver.Control.Port );

      // Process dialog.
      portDialog.ShowDialog();
    }

    /// <summary>Local response to a measurement set.</summary>
    private void OnMeas( IXMETRA.GNSS.IGNSSMeasSet meas )
    {
      // Splits each measurement set by constellation and passes each part to its viewer's static
      // ReDraw call.
      OnGPSMeasurement( meas.GPS );
      OnGlonassMeasurement( meas.Glonass );
    }


    /// <summary>Local response to a GPS measurement set.</summary>
    /// <param name="gpsMeas">GPS measurements</param>
    private void OnGPSMeasurement( IXMETRA.GNSS.IGPSMeasSet gpsMeas )
    {
      Lorlerix.API.GNSSDevice.GPSMeasViewer.ReDraw( gpsMeas );
    }

    /// <summary>Local response to a Glonass measurement set.</summary>
    /// <param name="gloMeas">Glonass measurements</param>
    private void OnGlonassMeasurement( IXMETRA.GNSS.IGlonassMeasSet gloMeas )
    {
      IXMETRA.GNSS.GlonassMeasViewer.ReDraw( gloMeas );
    }

    private void ViewPosition( object sender, EventArgs e )
    {
      // Each click creates a new viewer and overwrites the field, so position updates go only to
      // the most recently opened viewer.
      posViewer = new PositionView.PositionViewer();
      posViewer.ViewerMode = PositionView.PositionViewer.Mode.Oneway;
      posViewer.Show();
    }

    /// <summary>Edit the IO settings.</summary>
    /// <param name="sender">Object raising this event.</param>
    /// <param name="e">Arguments to this event.</param>
    private void EditIOParam( object sender, EventArgs e )
    {
    }

    /// <summary>Request GPS ephemeris.</summary>
    /// <param name="sender">Object raising this event.</param>
    /// <param name="e">Arguments to this event.</param>
    private void ViewGPSEphemeris( object sender, EventArgs e )
    {
      IXMETRA.GNSS.GPSEphemerisViewer viewer = new IXMETRA.GNSS.GPSEphemerisViewer( asteRxDriver.Observation.GPSEphemeris );
      // The viewer starts from the current GPS ephemeris and then receives later changes through
      // this subscription.
      asteRxDriver.Observation.GPSEphemerisChanged += viewer.EphemerisChanged;
      viewer.Show();
    }

    /// <summary>Request Glonass ephemeris.</summary>
    /// <param name="sender">Object raising this event.</param>
    /// <param name="e">Arguments to this event.</param>
    private void ViewGlonassEphemeris( object sender, EventArgs e )
    {
      IXMETRA.GNSS.GlonassEphemerisViewer viewer = new IXMETRA.GNSS.GlonassEphemerisViewer( asteRxDriver.Observation.GlonassEphemeris );
      // Same pattern as the GPS viewer: the current Glonass ephemeris first, then changes through
      // the event.
      asteRxDriver.Observation.GlonassEphemerisChanged += viewer.EphemerisChanged;
      
      viewer.Show();
    }

    /// <summary>Request Almanac.</summary>
    /// <param name="sender">Object raising this event.</param>
    /// <param name="e">Arguments to this event.</param>
    private void ViewAlmanac( object sender, EventArgs e )
    {
      IXMETRA.GNSS.AlmanacViewer viewer = new IXMETRA.GNSS.AlmanacViewer( asteRxDriver.Observation.Almanac );
      // The almanac viewer likewise starts from the current almanac and then follows
      // AlmanacChanged.
      asteRxDriver.Observation.AlmanacChanged += viewer.AlmanacChanged;

      viewer.Show();
    }

    /// <summary>View GPS Measurements</summary>
    /// <param name="sender">Object raising this event.</param>
    /// <param name="e">Arguments to this event.</param>
    private void ViewGPSMeasurements( object sender, EventArgs e )
    {
      // Static OnActivate receives the current GPS measurement set; later sets reach the viewer
      // through OnMeas and ReDraw.
      Lorlerix.API.GNSSDevice.GPSMeasViewer.OnActivate( asteRxDriver.Observation.Meas.GPS );
    }

    /// <summary>View Glonass Measurements</summary>
    /// <param name="sender">Object raising this event.</param>
    /// <param name="e">Arguments to this event.</param>
    private void ViewGlonassMeasurements( object sender, EventArgs e )
    {
      // Glonass counterpart of the GPS call above, fed later by OnGlonassMeasurement.
      IXMETRA.GNSS.GlonassMeasViewer.OnActivate( asteRxDriver.Observation.Meas.Glonass );
    }

    /// <summary>Request GPS ephemeris.</summary>
    /// <param name="sender">Object raising this event.</param>
    /// <param name="args">Arguments to this event.</param>
    public void RequestEphemeris( object sender, EventArgs args )
    {
      // Delegates straight to the driver; the form itself changes nothing here.
      asteRxDriver.RequestEphemeris();
    }

    /// <summary>Request Almanac.</summary>
    /// <param name="sender">Object raising this event.</param>
    /// <param name="args">Arguments to this event.</param>
    public void RequestAlmanac( object sender, EventArgs args )
    {
      // Delegates straight to the driver, like RequestEphemeris.
      asteRxDriver.RequestAlmanac();
    }
    #endregion

    #region Public Types and Properties
    /// <summary>External access to device.</summary>
    /// <value>Presents the device as an IDeviceDirect interface.</value>
    /// <remarks>Access is Readonly.</remarks>
    public Lorlerix.API.Device.IDeviceDirect Device
    {
      get
      {
        // Returns the driver's own device interface, not the form or the driver object.
        return asteRxDriver.Device;
      }
    }
    #endregion
  }

}
