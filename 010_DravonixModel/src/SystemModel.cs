/*
 * Builds every page model of the display from one worker and keeps them refreshed. The constructor
 * creates the numerics, graph, status bar, constellation, NMEA input, message, config, heading,
 * target map, target info, shutdown and keyboard models, then subscribes to the worker's events.
 * Update queues PerformUpdate, which refreshes each visible panel under its own rate limit, feeds
 * both graphs and rescales them through GraphScaleCalc. Update runs on status changes in Reactive
 * mode, or when called from outside. TimeUpdate is a second, idle-priority path that keeps panels
 * and graph clocks moving while GGA is not OK. Pending flags and isUpdating limit each path to one
 * queued call and stop re-entry.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using IXMETRA;
using IXMETRA.Coord;
using Dravonix.Work;


namespace Dravonix.Model
{
    #region SystemModel

    public class SystemModel
    {

        //Update these whenever build file is changed
        public const string BuildDate = "07/05/2015";
        public const string BuildVersion = "2.0.3.38";

        public SystemModel(Dravonix.Work.IWorker worker, Dravonix.Work.IInputSystem input)
        {
            this.worker = worker;
            // The update mode is read once here. worker_StatusChanged uses this copy, while
            // PerformUpdate reads the config's current value for its non-Reactive branch.
            this.updateMode = this.worker.LorlerixConfig.UpdateMode;

            this.ConstelPageVisible = true;
            this.HeadingPageVisible = true;
            this.TargetPageVisible = true;

            //graph scale calc
            this.graphScaler = new GraphScaleCalc(TimeSpan.FromMinutes(10.0));

            // Suffix for the error graph title, chosen from the output SD mode. Any mode other
            // than the two listed leaves it empty, so the title ends in empty parentheses.
            string extraText = "";
            if (worker.UserConfig.OutSDMode == OutputSDMode.OneSD)
            {
                extraText = "1σ";
            }
            else if (worker.UserConfig.OutSDMode == OutputSDMode.Percent95)
            {
                extraText = "95%";
            }

            numerics = new NumericsModel(worker.Status);

            //error graph
            errorGraph = new LineGraphModel(worker.Status);
            errorGraph.MaxTimeStr = "10 min";
            errorGraph.ZeroTimeStr = "0 min";
            errorGraph.MaxValueStr = "0.5m";
            LineGraph eGraph = new LineGraph(String.Format("Horizontal Error ({0})", extraText));
            eGraph.Now = DateTime.Now;
            // 0.5 and the "0.5m" label are only starting values. UpdateGraphScales, called later
            // in the constructor, replaces both once the computed scale differs from 0.
            eGraph.MaxValue = 0.5; //with red and blue line
            // Ten minutes matches the window given to GraphScaleCalc and the MaxTimeStr label, so
            // a mode seen within the visible time span still counts toward the error scale.
            eGraph.TimeRange = TimeSpan.FromMinutes(10);
            eGraph.AddLine(1, "graph1");
            errorGraph.LineGraph = eGraph;
            numerics.ErrorGraph = errorGraph;
            
            //latency graph
            latencyGraph = new LineGraphModel(worker.Status);
            latencyGraph.MaxTimeStr = "10 min";
            latencyGraph.ZeroTimeStr = "0 min";
            latencyGraph.MaxValueStr = "30s";
            LineGraph lGraph = new LineGraph("Age Of Correction");
            lGraph.Now = DateTime.Now;
            // 30 and the "30s" label likewise remain until UpdateGraphScales finds a latency limit
            // other than 0. That call comes only after both graph models exist, because it writes
            // to each of them.
            lGraph.MaxValue = 30d;
            lGraph.TimeRange = TimeSpan.FromMinutes(10);
            lGraph.AddLine(1, "graph1");
            latencyGraph.LineGraph = lGraph;
            numerics.LatencyGraph = latencyGraph;

            statusBar = new StatusBarModel(worker);
            constellation = new ConstellationModel(worker);

            //update graph lines
            this.UpdateGraphScales();

            //input
            nmeaInput = new NMEAInputModel(worker);

            //message
            messageModel = new MessageModel(worker.Status);

            //config
            configuration = new ConfigModel(worker);
            // Assigned after nmeaInput is created above, so the config model gets the same
            // instance that SystemModel refreshes.
            configuration.NMEAInput = nmeaInput; //internal link to NMEA input

            //heading
            heading = new HeadingModel(worker);

            //map
            targetMap = new TargetMapModel(worker);
            targetMapAnimated = new TargetMapAnimatedModel(worker);

            //target info
            targetInfoPanel = new TargetInfoPanelModel(this.worker);

            //shut down
            shutDown = new ShutDownModel();

            osk = new OSKModel(input);

            //build info
            Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // Uses the executing assembly's version, not the BuildVersion constant, and appends
            // BuildDate.
            this.BuildInfo = "Dravonix v" + ver.ToString() + string.Format(", {0} © Lorlerix", BuildDate);

            //events
            worker.StatusChanged += new EventHandler(worker_StatusChanged);
            // Handlers are attached last, so any event raised from here on finds every model they
            // touch already created.
            worker.ConnectionStateChanged += new EventHandler(worker_ConnectionStateChanged);
            worker.HeadingConnectionStateChanged += new EventHandler(worker_HeadingConnectionStateChanged);
        }

        void worker_HeadingConnectionStateChanged(object sender, EventArgs e)
        {
            // Uses the same coalescing as Update. While one call is queued, further events are
            // dropped; the queued call reads HeadingConnectionState when it runs, so the latest
            // state still applies. The flag is cleared only after the work is done, inside the
            // delegate.
            if (Dispatcher.CurrentDispatcher == null)
            {
                PerformHeadingConnectionStateChangeUpdate();
            }
            else
            {
                if (this.headingConnectionStateChangePending == false)
                {
                    this.headingConnectionStateChangePending = true;
                    Dispatcher.CurrentDispatcher.BeginInvoke((System.Action)delegate ()
                    {
                        this.PerformHeadingConnectionStateChangeUpdate();
                        this.headingConnectionStateChangePending = false;
                    
                    }, DispatcherPriority.ApplicationIdle);
                }
            }
        }

        private void PerformHeadingConnectionStateChangeUpdate()
        {
            // Only an unopenable heading port sets an override message. Any other state clears it,
            // including a message set by an earlier event.
            IOSystemConnectionState state = worker.HeadingConnectionState;
            switch (state)
            {
                case IOSystemConnectionState.UnableToOpenHandle:
                    this.messageModel.OverrideErrorMessage = "Unable to open heading COM port";
                    break;
                default:
                    this.messageModel.OverrideErrorMessage = "";
                    break;
            }
        }

        private void worker_ConnectionStateChanged(object sender, EventArgs e)
        {
            // Coalesced the same way with its own flag. A connection change refreshes only the
            // NMEA input panel.
            if (Dispatcher.CurrentDispatcher == null)
            {
                this.nmeaInput.Update();
            }
            else
            {
                if (this.workerStatusChangePending == false)
                {
                    this.workerStatusChangePending = true;
                    Dispatcher.CurrentDispatcher.BeginInvoke((System.Action)delegate ()
                    {
                        this.nmeaInput.Update();
                        this.workerStatusChangePending = false;
                    }, DispatcherPriority.ApplicationIdle);
                }
            }
        }

        #region StatusChanged

        void worker_StatusChanged(object sender, EventArgs e)
        {
            // Compares against the mode copied in the constructor. In other modes this event does
            // nothing, and refreshes depend on callers of Update or TimeUpdate.
            if (this.updateMode == UpdateMode.Reactive)
            {
                this.Update();
            }
        }

        public void Update()
        {
            if (IXMETRA.Timer.AgeMS < 5000) //Stops all updates until SetSystemTime has been set. Gets around problem with graph timing check.
            {
                return;
            }

            // Queued at Background priority, which runs ahead of the ApplicationIdle work of
            // TimeUpdate and the connection handlers. A burst of status changes while one call is
            // pending produces a single PerformUpdate.
            if (Dispatcher.CurrentDispatcher == null)
            {
                PerformUpdate();
            }
            else
            {
                if (this.updatePending == false)
                {
                    this.updatePending = true;
                    Dispatcher.CurrentDispatcher.BeginInvoke((System.Action)delegate ()
                    {
                        this.PerformUpdate();
                        this.updatePending = false;
                    }, DispatcherPriority.Background);
                }
            }       
        }
        
        /// <summary>
        /// One pending flag per queued path. Each is set before BeginInvoke and cleared inside the
        /// delegate after its work.
        /// </summary>
        private bool headingConnectionStateChangePending;
        private bool workerStatusChangePending;
        private bool updatePending;
        /// <summary>
        /// Set for the whole of PerformUpdate; PerformTimeUpdate also returns at once while it is
        /// set.
        /// </summary>
        private bool isUpdating;

        /// <summary>
        /// The last scales written to the graphs. Both start at 0 and are compared before each
        /// write, so an unchanged scale skips the label and MaxValue updates.
        /// </summary>
        private double oldErrorGraphScale;
        private double oldLatencyGraphScale;

        /// <summary>
        /// Each panel has its own rate limit, measured in IXMETRA.Timer milliseconds. The isUpdating
        /// guard makes a nested call during an update return at once.
        /// </summary>
        private void PerformUpdate()
        {
            if (this.isUpdating)
            {
                return;
            }

            this.isUpdating = true;
            try
            {
                // IsLD6 selects the slower rates below: the status bar and graph points every 1000
                // ms instead of 500, and the constellation every 2000 ms instead of 500.
                bool ld = this.worker.LorlerixConfig.IsLD6;

                // One timestamp serves every rate check in this pass; the graph sections re-read
                // the timer when they record their last update.
                double nowMS = IXMETRA.Timer.AgeMS;

                //--------------------------------
                // numerics text results & graphs
                //--------------------------------
                this.numerics.Update();
                // numerics and the message run on every pass; UpdateMessage applies its own 200 ms
                // limit.
                this.UpdateMessage();

                //--------------
                // target model
                //--------------
                if (this.TargetPageVisible)
                {
                    this.targetInfoPanel.Update();
                    // Only one of the two map models is updated per pass, chosen by
                    // UseTargetMapAnimations; the info panel is updated either way.
                    if (this.worker.LorlerixConfig.UseTargetMapAnimations == true)
                    {
                        this.targetMapAnimated.Update();
                    }
                    else
                    {
                        this.targetMap.Update();
                    }
                }

                //-------------
                // status bar
                //-------------
                if (nowMS - this.lastStatusBarUpdateMS > (ld ? 1000 : 500))
                {
                    // Reached only when more than 500 ms (1000 for LD6) have passed. The NMEA
                    // input panel is refreshed here as well as on its connection-change path.
                    this.statusBar.Update();
                    this.nmeaInput.Update();
                    this.lastStatusBarUpdateMS = nowMS;
                }

                //---------------
                // constellation
                //---------------
            
                if (ConstelPageVisible)
                {
                    //always do 1st time
                    if (lastConstelUpdateMS == 0)
                    {
                        // Example: a first visible pass at 6000 ms sets the stamp to 1000. Since
                        // 6000 - 1000 = 5000 exceeds the limit, the panel updates and the stamp
                        // becomes 6000.
                        lastConstelUpdateMS = 1000;
                    }

                    if (nowMS - lastConstelUpdateMS > (ld ? 2000 : 500))
                    {
                        this.constellation.Update();
                        this.lastConstelUpdateMS = nowMS;
                    }
                }

            
                //---------------
                // heading panel
                //---------------

                if (this.HeadingPageVisible)
                {
                    //heading can be updated quite fast (every 200ms), but reduced to 1hz it no change

                    if (((this.hdt != this.worker.Status.HeadingHDT) ||
                         (this.ths != this.worker.Status.HeadingTHS)) &&
                         (nowMS - this.lastHeadingUpdateMS) > 200) //max 5hz
                    {
                        // A changed HDT or THS refreshes the panel at most every 200 ms and stores
                        // the new pair. Example: a new HDT 150 ms after the last refresh fails
                        // both branches and waits; at 250 ms the first branch fires.
                        this.hdt = this.worker.Status.HeadingHDT;
                        this.ths = this.worker.Status.HeadingTHS;
                        this.heading.Update();
                        this.lastHeadingUpdateMS = nowMS;
                    }
                    else if ((nowMS - this.lastHeadingUpdateMS) > 1000) //min 1hz
                    {
                        // An unchanged heading still refreshes after more than 1000 ms, without
                        // touching the stored pair.
                        this.heading.Update();
                        this.lastHeadingUpdateMS = nowMS;
                    }
                }

                //----------------------------
                // graphs, horizontal error & latency
                //----------------------------

                this.graphScaler.OnReceived(this.worker.Status.PositionMode);

                // The scaler was stamped just above with the current position mode on every pass,
                // before GGA is checked, so UpdateGraphScales below counts that mode as active.
                if (this.worker.Status.GGA == ArrivalState.OK)
                {
                    this.UpdateGraphScales();

                    DateTime nowUtc = IXMETRA.Timer.Now;
                    // graphUpdate is the longest allowed gap between points. A point is added when
                    // the value changed and more than 200 ms have passed, or when more than
                    // graphUpdate ms have passed whatever the value.
                    double graphUpdate = ld ? 1000 : 500;
                    double herrUpdate = nowMS - this.lastHorizErrorUpdateMS;
                    double latUpdate = nowMS - this.lastLatencyUpdateMS;
                
                    //horizontal errror
                    if (herrUpdate > 200)
                    {
                        //max 5hz
                        if (this.horizontalError != this.worker.Status.HorizontalError || herrUpdate > graphUpdate)
                        {
                            // Without GST OK, no point is added and the stored error is kept. The
                            // timer stamp and the graph clock still advance, so the line scrolls
                            // without new data.
                            if (this.worker.Status.GST == ArrivalState.OK)
                            {
                                this.horizontalError = this.worker.Status.HorizontalError;
                                this.errorGraph.LineGraph.AddLinePoint(1, nowUtc, this.horizontalError);
                            }

                            this.lastHorizErrorUpdateMS = IXMETRA.Timer.AgeMS;

                            this.errorGraph.LineGraph.Now = nowUtc;
                            this.errorGraph.Update();
                        }
                    }

                    //latency
                    if (latUpdate > 200)
                    {
                        //max 5hz
                        if (this.latency != this.worker.Status.Latency || latUpdate > graphUpdate)
                        {
                            // Latency has no GST check, so every qualifying pass adds a point with
                            // the worker's current value.
                            this.latency = this.worker.Status.Latency;
                            this.lastLatencyUpdateMS = IXMETRA.Timer.AgeMS;

                            this.latencyGraph.LineGraph.AddLinePoint(1, nowUtc, this.latency);
                            this.latencyGraph.LineGraph.Now = nowUtc;
                            this.latencyGraph.Update();
                        }
                    }
                }

                // Reads the config's current mode, not the copy taken in the constructor. Outside
                // Reactive mode, each pass also moves both graph clocks to DateTime.Now while GGA
                // is OK, and refreshes the keyboard model.
                if (this.worker.LorlerixConfig.UpdateMode != UpdateMode.Reactive)
                {
                    if (this.worker.Status.GGA == ArrivalState.OK)
                    {
                        errorGraph.LineGraph.Now = DateTime.Now;
                        errorGraph.Update();

                        this.latencyGraph.LineGraph.Now = DateTime.Now;
                        this.latencyGraph.Update();
                    }
                    this.osk.Update();
                }
            }
            catch (Exception)
            {
                //Reduce update error catches for debugging
            }
            finally
            {
                // Cleared in finally, so after an exception caught above the next PerformUpdate or
                // PerformTimeUpdate can still run. The rest of the failed pass is skipped.
                this.isUpdating = false;
            }
        }


        private void UpdateGraphScales()
        {
            //get graph limits specified by config
            ICalcLimits errorGraphLimits = this.worker.LorlerixConfig.HorizontalErrorGraphScale;

            //update error graph scale
            PositionMode positionMode = this.worker.Status.PositionMode;
            // GraphScaleCalc picks the largest limit among modes seen within its window, and falls
            // back to the current mode's limit when no active mode has a positive one.
            double newScale = this.graphScaler.GetGraphScale(positionMode, errorGraphLimits);

            if (this.oldErrorGraphScale != newScale)
            {
                this.oldErrorGraphScale = newScale;
                // F1 gives one decimal place; for example, 1.5 becomes "1.5m".
                this.errorGraph.MaxValueStr = string.Format("{0:F1}", newScale) + "m";
                this.errorGraph.LineGraph.MaxValue = newScale;
            }

            //same for latency


            string latencyGraphStr;
            double latencyGraphValue;
            // The latency scale depends only on the current mode: Precise, Differential, or
            // StandAlone for every other mode, with no tracking of recent modes. The label uses
            // the value's default ToString.
            if (positionMode == PositionMode.Precise)
            {
                latencyGraphStr = this.worker.LorlerixConfig.LatencyGraphScale.Precise.ToString() + "s";
                latencyGraphValue = this.worker.LorlerixConfig.LatencyGraphScale.Precise;
            }
            else if (positionMode == PositionMode.Differential)
            {
                latencyGraphStr = this.worker.LorlerixConfig.LatencyGraphScale.Differential.ToString() + "s";
                latencyGraphValue = this.worker.LorlerixConfig.LatencyGraphScale.Differential;
            }
            else
            {
                latencyGraphStr = this.worker.LorlerixConfig.LatencyGraphScale.StandAlone.ToString() + "s";
                latencyGraphValue = this.worker.LorlerixConfig.LatencyGraphScale.StandAlone;
            }

            if (this.oldLatencyGraphScale != latencyGraphValue)
            {
                this.oldLatencyGraphScale = latencyGraphValue;
                latencyGraph.MaxValueStr = latencyGraphStr;
                this.latencyGraph.LineGraph.MaxValue = latencyGraphValue;
            }
        }

        #endregion


        #region Time update

        bool timeUpdatePending;

        /// <summary>
        /// A second refresh path, queued at ApplicationIdle with its own pending flag, so repeated
        /// calls while one is waiting produce a single PerformTimeUpdate.
        /// </summary>
        public void TimeUpdate()
        {
            if (Dispatcher.CurrentDispatcher == null)
            {
                PerformTimeUpdate();
            }
            else
            {
                if (this.timeUpdatePending == false)
                {
                    this.timeUpdatePending = true;
                    Dispatcher.CurrentDispatcher.BeginInvoke((System.Action)delegate ()
                    {
                        this.PerformTimeUpdate();
                        this.timeUpdatePending = false;
                    }, DispatcherPriority.ApplicationIdle);
                }
            }        
        }

        private void PerformTimeUpdate()
        {
            if (this.isUpdating)
            {
                return;
            }

            // These panels are normally driven by PerformUpdate, whose graph work runs only when
            // GGA is OK; this branch keeps them and both graph clocks current when it is not.
            // Unlike PerformUpdate, it applies no rate limits and ignores page visibility.
            if (this.worker.Status.GGA != ArrivalState.OK)
            {
                UpdateMessage();

                this.numerics.Update();
                this.statusBar.Update();
                this.constellation.Update();
                this.nmeaInput.Update();

                errorGraph.LineGraph.Now = DateTime.Now;
                errorGraph.Update();

                this.latencyGraph.LineGraph.Now = DateTime.Now;
                this.latencyGraph.Update();

                //heading is highest need for accuracy (1hz), not here
            }

            //OSK always needs updating
            this.osk.Update();
        }
        #endregion

        #region Message Update

        private void UpdateMessage()
        {

            double nowMS = IXMETRA.Timer.AgeMS;

            if (nowMS < 5000) //Stops all updates until SetSystemTime has been set. Gets around problem with graph timing check.
            {
                return;
            }

            // Example: a call at 5150 ms after an update at 5000 ms returns early, while one at
            // 5250 ms updates. The stamp is taken after messageModel.Update, so time spent in that
            // call counts toward the next gap.
            double diffMS = nowMS - this.lastMessageUpdateMS;

            if (diffMS < 200)
            {
                return; //max 5hz
            }

            this.messageModel.Update();
            this.lastMessageUpdateMS = IXMETRA.Timer.AgeMS;
        }
        #endregion

        #region Properties

        public StatusBarModel StatusBar
        {
            get { return this.statusBar; }
        }

        public NumericsModel Numerics
        {
            get { return this.numerics; }
        }

        public ConstellationModel Constellation
        {
            get { return this.constellation; }
        }

        public NMEAInputModel NMEAInput
        {
            get { return this.nmeaInput; }
        }

        public ConfigModel Configuration
        {
            get { return this.configuration; }
        }

        public MessageModel Message
        {
            get { return this.messageModel; }
        }

        public ShutDownModel ShutDown
        {
            get { return this.shutDown; }
        }

        public HeadingModel Heading
        {
            get { return this.heading; }
        }

        public TargetMapModel TargetMap
        {
            get { return this.targetMap; }
        }

        public TargetMapAnimatedModel TargetMapAnimated
        {
            get { return this.targetMapAnimated; }
        }

        public TargetInfoPanelModel TargetInfoPanel
        {
            get { return this.targetInfoPanel; }
        }

        public OSKModel OSKeyboard
        {
            get { return this.osk; }
        }


        #endregion

        #region Methods

        public void SetCurrentCharSelection(bool selectCurrentChar)
        {
            this.configuration.SetCurrentCharSelection(selectCurrentChar);
        }

        #endregion

        #region private data types
        private IWorker worker;

        private NumericsModel numerics;
        private StatusBarModel statusBar;
        private ConstellationModel constellation;
        private NMEAInputModel nmeaInput;
        private ConfigModel configuration;
        private HeadingModel heading;
        private TargetMapModel targetMap;
        private TargetMapAnimatedModel targetMapAnimated;
        private TargetInfoPanelModel targetInfoPanel;
        private MessageModel messageModel;
        private LineGraphModel latencyGraph;
        private LineGraphModel errorGraph;
        private ShutDownModel shutDown;
        private OSKModel osk;

        /// <summary>
        /// The last heading pair passed to the panel, used to detect a change.
        /// </summary>
        private IXMETRA.Heading hdt;
        private IXMETRA.Heading ths;
        /// <summary>
        /// The last values plotted. A difference from the worker's current value allows a new point
        /// after only 200 ms.
        /// </summary>
        private double horizontalError;
        private double latency;

        /// <summary>
        /// IXMETRA.Timer.AgeMS stamps of each section's last refresh; all of them start at 0.
        /// </summary>
        private double lastHorizErrorUpdateMS;
        private double lastLatencyUpdateMS;
        private double lastConstelUpdateMS;
        private double lastStatusBarUpdateMS;
        private double lastHeadingUpdateMS;
        private double lastMessageUpdateMS;

        private GraphScaleCalc graphScaler;

        #endregion

        /// <summary>
        /// Set to true by the constructor; false makes PerformUpdate skip that page's panel.
        /// </summary>
        public bool ConstelPageVisible { get; set; }
        public bool HeadingPageVisible { get; set; }
        public bool TargetPageVisible { get; set; }

        private UpdateMode updateMode;
        public string BuildInfo { get; set; }
    }
    #endregion
}
