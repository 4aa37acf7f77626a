/*
 * Shows a small status window for a receiver driver: the module name, an IO status colour, a
 * measurement count with a status colour, and counts of GPS ephemerides and almanac satellites
 * coloured by how many are held. The constructor builds the driver from settings on the shared UI
 * timer and wires a watchdog monitor to the driver's watchdog. It also routes driver events either
 * to an RxState object or straight to the label setters. Parsed data blocks and GPS satellite
 * counts go into RxState, whose StateChanged event recolours the data and measurement panels. The
 * UI timer's cycle also drives RxState.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;

using Lorlerix.API;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools;
using Lorlerix.API.GNSSDevice;
using Lorlerix.Device.SeptentrioAsteRx;

namespace Lorlerix.AsteRx
{
	public partial class MiniAsteRxForm : System.Windows.Forms.Form
	{
        /// <summary>
        /// Collects IO and measurement status from data blocks, measurement counts and timer
        /// cycles; its StateChanged event sets the panel colours.
        /// </summary>
        private RxState state;
        private AsteRxDriver asteRxDriver;
        private WatchDogMonitor watchDogMonitor;

		#region Constructor

		public MiniAsteRxForm()
		{
			InitializeComponent();

            // Settings are built from a LegacySettings source through LiveSettings.Construct; the
            // same object supplies the log source and configures the driver.
            Settings driverSettings = LiveSettings.Construct<Settings>(new LegacySettings());

            EventReport.TheApp = driverSettings.LogSource;
            
            asteRxDriver = new AsteRxDriver(IXMETRA.Timer.UI, driverSettings);
            
            asteRxDriver.Observation.MeasChanged += HandleMeasReceived;

            // The monitor watches the driver's watchdog with a five second timeout and is
            // scheduled on the UI timer.
            watchDogMonitor = new WatchDogMonitor();
            watchDogMonitor.WatchDog = asteRxDriver.WatchDog;
            watchDogMonitor.TimeOut = TimeSpan.FromSeconds(5);
            watchDogMonitor.Init(IXMETRA.Timer.UI, 500);
            
            state = new RxState();
            
            state.StateChanged += HandleStateStateChanged;
            
            asteRxDriver.BlockOut += HandleDataBlock;
            asteRxDriver.Observation.MeasChanged += HandleMeasReceived;

            // The name is shown once here, and the DisplayNameChanged handler keeps it current
            // afterwards.
            labelModuleInfo.Text = String.Format("{0}", asteRxDriver.Module.DisplayName);
			
            asteRxDriver.Module.DisplayNameChanged += HandleModuleDisplayNameChanged;

            // Current counts are shown at once so that both panels are coloured before the first
            // change event arrives.
            SetEphemBox(asteRxDriver.Observation.GPSEphemeris.NmrSV);
            SetAlmBox(asteRxDriver.Observation.Almanac.SV.NmrSV);

            asteRxDriver.Observation.GPSEphemerisChanged += HandleObservationGPSEphemerisChanged;
            asteRxDriver.Observation.AlmanacChanged += HandleObservationAlmanacChanged;
   
			IXMETRA.Timer.UI.AddCycle(new EventHandler(Cycle));

		}
        #endregion

        #region Event Handlers
        
        private void HandleObservationAlmanacChanged(object sender, EventArgs e)
        {
            SetAlmBox(asteRxDriver.Observation.Almanac.SV.NmrSV);
        }

        /// <summary>
        /// Colours the panel by count: below 1 is red, 1 to 4 is yellow, and 5 or more is green.
        /// For example, 3 satellites show on yellow and 7 show on green.
        /// </summary>
        private void SetAlmBox(int nAlmSV)
        {
            labelAlmData.Text = nAlmSV.ToString();
            if (nAlmSV < 1)
            {
                panelAlm.BackColor = System.Drawing.Color.Red;
            }
            else if ((nAlmSV > 0) && (nAlmSV < 5))
            {
                panelAlm.BackColor = System.Drawing.Color.Yellow;
            }
            else
            {
                panelAlm.BackColor = System.Drawing.Color.Green;
            }
        }
        
        private void HandleObservationGPSEphemerisChanged(object sender, EventArgs e)
        {
            SetEphemBox(asteRxDriver.Observation.GPSEphemeris.NmrSV);
        }

        /// <summary>
        /// Uses the same thresholds as SetAlmBox, applied to the GPS ephemeris count.
        /// </summary>
        private void SetEphemBox(int nEphemSV)
        {
            labelEphemData.Text = nEphemSV.ToString();
            if (nEphemSV < 1)
            {
                panelEphem.BackColor = System.Drawing.Color.Red;
            }
            else if ((nEphemSV > 0) && (nEphemSV < 5))
            {
                panelEphem.BackColor = System.Drawing.Color.Yellow;
            }
            else
            {
                panelEphem.BackColor = System.Drawing.Color.Green;
            }
        }
        
        void HandleModuleDisplayNameChanged()
		{
			labelModuleInfo.Text = String.Format("{0}", asteRxDriver.Module.DisplayName);
		}

        void HandleStateStateChanged(object sender, EventArgs e)
        {
            // An IO error turns the data panel red, while no error and an indeterminate level both
            // show green. Any other level leaves the colour unchanged.
            switch (state.IOError)
            {
                case ErrorLevelMode.Has_Error:
                    panelData.BackColor = System.Drawing.Color.Red;
                    break;
           
                case ErrorLevelMode.No_Error:
                    panelData.BackColor = System.Drawing.Color.Green;
                    break;
                case ErrorLevelMode.Indeterminate:
                    panelData.BackColor = System.Drawing.Color.Green;
                    break;

            }

            // Only Has_Error and No_Error change the measurement panel; any other level keeps the
            // previous colour.
            switch (state.MeasError)
            {
                case ErrorLevelMode.Has_Error:
                   panelMeas.BackColor = System.Drawing.Color.Yellow;
                    break;

                case ErrorLevelMode.No_Error:
                   panelMeas.BackColor = System.Drawing.Color.Green;
                    break;
            }

            labelMeasData.Text = state.NmrMeas.ToString();
           
        }
        
		private void HandleGPSMeasReceived(IGPSMeasSet gpsMeas)
		{
			// Only the GPS satellite count from the measurement set is passed to RxState.
			int n = gpsMeas.GPS.NmrSV;

			state.Update(n);
		}

		private void HandleMeasReceived(IGNSSMeasSet meas)
		{
			HandleGPSMeasReceived(meas.GPS);
		}

		private void HandleDataBlock(ParserBlock block)
		{
			state.HandleBlock(block);
		}

        /// <summary>
        /// Registered with the UI timer in the constructor, so each tick passes the timer's sender
        /// and arguments on to RxState.
        /// </summary>
        public void Cycle(object sender, EventArgs args)
		{
			state.Cycle(sender, args);
        }

		#endregion
	}
}
