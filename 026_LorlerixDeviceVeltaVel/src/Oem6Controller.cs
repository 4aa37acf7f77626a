/*
 * Connects a GNSS receiver to the application's device, observation and control interfaces. The
 * constructor wires a control parser and a data parser to the same MessageReceived handler, sends
 * the control parser's command acknowledgements to ProcessCommandAck, and routes every byte buffer
 * the Oem6Device produces out through the control device. Decoded messages update cached DOP and
 * heading values, receiver settings held by the Oem6ReceiverControl, the module identity, and the
 * Observation's position, measurements, ephemerides and almanacs. Acknowledged LOG/UNLOG commands
 * and LogList messages keep the static currentNMEAMsgs list and the controller's port logs in
 * step. A timer cycle calls the controller and then the device on each tick, and the Device
 * property must be set before any bytes can be sent.
 */
#region Using clauses
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;
using Lorlerix.API;
using Lorlerix.API.Logging;
using Lorlerix.API.Device;
using Lorlerix.API.GNSSDevice;
using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;
using System.Xml;
using Lorlerix.APISupport;
#endregion

namespace Lorlerix.Device.VeltaVel
{
    public class Oem6Controller : IGNSSDeviceController, IGNSSDevice, IObsControl
    {
        /// <summary>
        /// Cached dilution-of-precision values. DOP and LorlerixBestSolution messages write them,
        /// and each position built from BestXYZ or LorlerixBestSolution reads them, so a position
        /// gets the most recent values seen on either link.
        /// </summary>
        public double myhdop;
        public double mypdop;
        public double myvdop;
        /// <summary>
        /// Latest heading, written by Heading and LorlerixBestSolution messages and stamped onto
        /// each outgoing position together with _hdgValid.
        /// </summary>
        public IXMETRA.Heading _hdg;
        /// <summary>
        /// Written here only when a LorlerixBestSolution message arrives; the same offset is also
        /// passed to the controller.
        /// </summary>
        public IXMETRA.Heading _hdgOffset;
        /// <summary>
        /// False when the last Heading message reported insufficientObs or the last
        /// LorlerixBestSolution reported BAD, true otherwise.
        /// </summary>
        public bool _hdgValid;
        /// <summary>
        /// Backing field for OutputLorlerixPositionService; when true, BestXYZ positions have their
        /// service and constellation remapped before they reach the observation.
        /// </summary>
        private bool outputLorlerixPositionService;

        /// <summary>
        /// Delegates with null settings, so pppTypeSupported keeps its default of true and the
        /// controller is built without settings.
        /// </summary>
        public Oem6Controller(Timer _timer)
            : this(_timer, null)
        {
        }

        /// <summary>
        /// Link used for commands and replies; assigned through the Device property, which also
        /// hands it to controlDeviceDirect.
        /// </summary>
        IDevice controlDevice;
        /// <summary>
        /// Optional second link set by ConfigureDataDevice; its traffic is decoded by dataParser.
        /// </summary>
        IDevice dataDevice = null;
        IDevice nmeaDevice = null;
        /// <summary>
        /// Shared timer that drives Cycle and is also handed to the Oem6Device.
        /// </summary>
        Timer timer;

        /// <summary>
        /// Receiver identity. Every string starts empty so readers see "" rather than null until
        /// RxVersion and ValidModel messages fill it in.
        /// </summary>
        OemSixModuleInformation module;
        /// <summary>
        /// Two parsers let the control and data links be decoded at the same time; only
        /// controlParser reports command acknowledgements.
        /// </summary>
        Oem6Parser controlParser;
        Oem6Parser dataParser;
        /// <summary>
        /// Each SimpleDeviceDirect pairs a device with its parser; the NMEA one is given no parser.
        /// </summary>
        SimpleDeviceDirect controlDeviceDirect;
        SimpleDeviceDirect dataDeviceDirect;
        SimpleDeviceDirect nmeaDeviceDirect;
        /// <summary>
        /// Aggregate that receives positions, measurements, ephemerides, almanacs and time sync
        /// from MessageReceived; exposed through Position and Observation.
        /// </summary>
        Observation observation;
        /// <summary>
        /// Holds the receiver settings. Its UpdateX methods take a flag that is true from most
        /// acknowledged commands and false from values reported by the receiver.
        /// </summary>
        Oem6ReceiverControl controller;
        /// <summary>
        /// Builds commands for the receiver; its BytesOut event is wired to ForSendingToDevice.
        /// </summary>
        Oem6Device oem6;
        /// <summary>
        /// Cleared from settings when PPP solutions are not supported, which makes SetPPPType do
        /// nothing.
        /// </summary>
        bool pppTypeSupported = true;
        public bool dopUpdate = false;

        /// <summary>
        /// Builds the parsers, controller, device and observation and wires their events. The
        /// controller must exist before controlParser.BlockOut can be pointed at it, and Cycle is
        /// registered with the timer last, after every field it touches has been assigned.
        /// </summary>
        public Oem6Controller(Timer _timer, Settings settings)
        {
            timer = _timer;
            OutputLorlerixPositionService = false;
            module = new OemSixModuleInformation();
            module.Model = "";
            module.DisplayName = "";
            module.SerialNumber = "";
            module.BootloaderVersion = "";
            module.FirmwareVersion = "";
            // Stays empty until a ValidModel message replaces it.
            module.ValidModels = new List<string>();
            // create parsers to assign to device directs
            // note that there are 2 parsers to handle simultaneous use of separate OCPs
            controlParser = new Oem6Parser("controlParser");
            // Both parsers feed the same handler, so a message decoded on either link updates the
            // same cached state and observation.
            controlParser.OnGPSInfo += new GPSInfoHandler(MessageReceived);
            // Acknowledgements are taken from the control link only; the data parser is not
            // subscribed to onAckCmd.
            controlParser.onAckCmd += ProcessCommandAck;

            dataParser = new Oem6Parser("dataParser");
            dataParser.OnGPSInfo += new GPSInfoHandler(MessageReceived);

            controller = new Oem6ReceiverControl(this, settings);
            // Blocks emitted by the control parser go to the controller; the BlockOut property
            // below adds further subscribers to both parsers.
            controlParser.BlockOut += controller.SendParserBlock;

            if (settings != null)
            {
                // Without settings the default of true is kept.
                pppTypeSupported = settings.PPPSolutionSupported;
            }
            oem6 = new Oem6Device(timer);
            // Every command the device object builds goes out on the control device through
            // ForSendingToDevice.
            oem6.BytesOut += new BytesHandler(ForSendingToDevice);

            observation = new Observation();
            // A position built from the observation's current one is given DOP and UKOOA features
            // and written back, so the observation's position carries those features before any
            // receiver data arrives.
            Position position = new Position(observation.Position);
            position.AddFeature(new DOPFeature());
            position.AddFeature(new UKOOAFeature());
            observation.UpdatePosition(position);

            controlDeviceDirect = new SimpleDeviceDirect();
            controlDeviceDirect.Parser = controlParser;
            // Messages raised by the control device direct are forwarded to the receiver as ASCII
            // commands.
            controlDeviceDirect.ExternalMessage += HandleDeviceDirectExternalMessage;
            dataDeviceDirect = new SimpleDeviceDirect();
            dataDeviceDirect.Parser = dataParser;
            nmeaDeviceDirect = new SimpleDeviceDirect();

            // From here on the timer calls Cycle on each tick.
            timer.AddCycle(Cycle);
        }

        public bool OutputLorlerixPositionService
        {
            get { return outputLorlerixPositionService; }
            set { outputLorlerixPositionService = value; }
        }

        /// <summary>
        /// Sends the external message's content as an ASCII command, keeping its description and
        /// passing 2 as the identifier.
        /// </summary>
        void HandleDeviceDirectExternalMessage(IMessage message)
        {
            String theData = message.Content.DirectString();
            oem6.SendAscii(theData, message.Description, 2);
        }

        public void Refresh()
        {
            controller.Refresh();
        }

        /// <summary>
        /// On each timer tick the controller runs before the device object.
        /// </summary>
        void Cycle(object sender, EventArgs args)
        {
            controller.Cycle();
            oem6.Cycle();
        }

        public void PollAlmEph()
        {
        }

        public void SetSNRMask(double snrMask)
        {
        }

        public void SetPrecision(int precision)
        {
            oem6.SetPrecision(precision);
        }

        /// <summary>
        /// Ignored when settings reported PPP solutions as unsupported.
        /// </summary>
        public void SetPPPType(Lorlerix.API.GNSSDevice.PPPSolutionType pppType)
        {
            if (pppTypeSupported)
            {
                oem6.SetPPPType(pppType);
            }
        }

        public void SetDqi(uint dqi)
        {
            oem6.SetDqi(dqi);
        }

        public void SetSBASMode(string mode)
        {
            oem6.SetSBASMode(mode);
        }

        public void SetCom2DataInOut(string inputType)
        {
            oem6.SetCom2DataInOut(inputType);
        }
        public void SetRTCMv2Compatibility(string gloToD)
        {
        }

        public void SetPvtElevMask(Degree elevMask)
        {
        }

        public void SetTrackingElevMask(Degree elevMask)
        {
            // The Degree value is converted to double; the second argument is fixed at 90 for the
            // tracking, PSR and PPP masks alike.
            oem6.SetTrackingElevMask((double)elevMask.Value, 90);
        }

        public void SetPSRElevMask(IXMETRA.Degree psrElevMask)
        {
            oem6.SetPSRElevMask((double)psrElevMask.Value, 90);
        }

        public void SetPPPElevMask(IXMETRA.Degree pppElevMask)
        {
            oem6.SetPPPElevMask((double)pppElevMask.Value, 90);
        }

        public void SetCOM1BaudRate(string rate)
        {
            oem6.SetCOM1BaudRate(rate);
        }

        public void SetCOM2BaudRate(string rate)
        {
        }

        public void SetHeadingAlignment(bool local)
        {
            oem6.SetHeadingAlignment(local);
        }

        public void SendAscii(string msg, string desc, int ident)
        {
            // Passes -1 as the acknowledgement ID.
            SendAscii(msg, desc, ident, -1);
        }

        public void SendAscii(string msg, string desc, int ident, int ackID)
        {
            oem6.SendAscii(msg, desc, ident, ackID);
        }

        public void UpdatePort(string port, Oem6Ports ports)
        {
            oem6.UpdatePort(port, ports);
        }

        public void UpdateNMEAInterval(string port, IPortsConfig ports, string interval)
        {
        }

        public void UpdatePPSParams(IPPSParameters pps)
        {
            oem6.UpdatePPSParams(pps);
        }

        public void ForSendingToDevice(Bytes bytes)
        {
            // Needs the Device property to have been set, because the bytes go to
            // controlDeviceDirect.Device.
            controlDeviceDirect.Device.SendBytes(bytes);
        }

        /// <summary>
        /// Handles a command acknowledged by the receiver and updates the controller state accordingly.
        /// </summary>
        /// <param name="cmd">The acknowledged command</param>
        public void ProcessCommandAck(string cmd)
        {
            #region Logging
            // "LOG COM" also matches inside "UNLOG COM", so both forms enter here; the UNLOGALL
            // forms are split out below.
            if (cmd.Contains("LOG COM") || cmd.Contains("UNLOG COM") || cmd.Contains("UNLOGALL"))
            {
                if (!cmd.Contains("UNLOGALL"))
                {
                    // Port and message are cut from fixed offsets after "COM". For "LOG COM2 GPGGA
                    // ONTIME 1", "COM" starts at 4, so port is "COM2" and the message is the five
                    // characters from index 9, "GPGGA"; this relies on one space and a
                    // single-digit port.
                    string port = cmd.Substring(cmd.IndexOf("COM"), 4);
                    string message = cmd.Substring(cmd.IndexOf("COM") + 5, 5);
                    // An UNLOG command removes the log from the port, any other LOG adds it.
                    bool logNew = cmd.Contains("UNLOG") ? false : true;
                    LogList.LL ll = new LogList.LL();
                    switch (port)
                    {
                        case "COM3": ll.port = LogList.ePort.COM3; break;
                        case "COM2": ll.port = LogList.ePort.COM2; break;
                        case "COM1": ll.port = LogList.ePort.COM1; break;
                        // An unrecognised port falls back to COM3.
                        default: ll.port = LogList.ePort.COM3; break;
                    }
                    // A message outside these nine names leaves ll.id at the value it had when ll
                    // was created.
                    switch (message)
                    {
                        case "GPGGA": ll.id = LogList.eMsgId.GPGGA; break;
                        case "GPGLL": ll.id = LogList.eMsgId.GPGLL; break;
                        case "GPVTG": ll.id = LogList.eMsgId.GPVTG; break;
                        case "GPGRS": ll.id = LogList.eMsgId.GPGRS; break;
                        case "GPGSA": ll.id = LogList.eMsgId.GPGSA; break;
                        case "GPGST": ll.id = LogList.eMsgId.GPGST; break;
                        case "GPGSV": ll.id = LogList.eMsgId.GPGSV; break;
                        case "GPRMC": ll.id = LogList.eMsgId.GPRMC; break;
                        case "GPZDA": ll.id = LogList.eMsgId.GPZDA; break;
                    }
                    controller.UpdatePorts(ll, logNew);
                }
                else if (cmd.Contains("UNLOGALL COM"))
                {
                    // For "UNLOGALL COM2" the four characters from "COM" give "COM2", and only
                    // that port's logs are reset.
                    string port = cmd.Substring(cmd.IndexOf("COM"), 4);
                    controller.ResetPorts(port);
                }
                else if (cmd.Contains("UNLOGALL TRUE"))
                {
                    // UNLOGALL TRUE clears the logs on all three ports.
                    controller.ResetPorts("COM1");
                    controller.ResetPorts("COM2");
                    controller.ResetPorts("COM3");
                }


            }

            #endregion Logging

            #region External STuff
            //#$GGAQUALITY=4, 1     
            if (cmd.Contains("GGAQUALITY"))
            {
                // Takes five characters from the start of "PPP" and reads the one at index 4 as a
                // single digit; text "PPP 3" gives dqi "PPP 3" and number 3. The update is flagged
                // as coming from a command.
                string dqi = cmd.Substring(cmd.IndexOf("PPP"), 5);
                uint number = System.Convert.ToUInt32(dqi.Substring(4, 1));
                controller.UpdateDQI(number, true);
            }

            //#HEADINGOFFSET 0
            else if (cmd.Contains("HEADINGOFFSET"))
            {
                Degree degOff = 0.0;
                try
                {
                    // Trim removes any of the letters in "HEADINGOFFSET" from both ends, not the
                    // word as a unit, and stops at the first other character.
                    string off = cmd.Substring(cmd.IndexOf("HEADINGOFFSET"));
                    off = off.Trim("HEADINGOFFSET".ToCharArray());
                    // Tries prefixes of length 7 down to 1 until one parses. For "HEADINGOFFSET
                    // 12.5" the text is " 12.5"; lengths 7 and 6 throw because the text is
                    // shorter, length 5 parses to 12.5 and the loop stops. If no prefix parses,
                    // the controller is not updated.
                    for (int i = 7; i > 0; i--)
                    {
                        try
                        {
                            off = off.Substring(0, i);
                            degOff = System.Convert.ToDouble(off);
                            controller.UpdateHeadingOffset(degOff, true);
                            break;
                        }
                        catch { }
                    }
                }
                catch { }

            }

            //#PPPSOURCECB APEX
            else if (cmd.Contains("PPPSOURCE"))
            {
                PPPSolutionType pppType = 0;
                // Skips the keyword and the character after it; a value naming neither APEX nor
                // ULTRA is treated as Apex.
                string ppp = cmd.Substring(cmd.IndexOf("PPPSOURCE") + 10);
                if (ppp.Contains("APEX"))
                {
                    pppType = PPPSolutionType.Apex;
                }
                else if (ppp.Contains("ULTRA"))
                {
                    pppType = PPPSolutionType.Ultra;
                }
                else
                {
                    pppType = PPPSolutionType.Apex;
                }
                controller.UpdatePPPType(pppType, true);
            }

            //#SBASCONTROLB ENABLE
            else if (cmd.Contains("SBASCONTROLB"))
            {
                // Starts as "False", so any text other than ENABLE leaves SBAS reported as
                // disabled.
                string sbasEnable = "False";
                if (cmd.Contains("SBASCONTROLB ENABLE"))
                {
                    sbasEnable = "True";
                }
                else if (cmd.Contains("SBASCONTROLB DISABLE"))
                {
                    sbasEnable = "False";
                }
                controller.UpdateSBASMode(sbasEnable, true);
            }

            //#INTERFACEMODEB COM2
            else if (cmd.Contains("INTERFACEMODEB COM2"))
            {
                // "INTERFACEMODEB COM2" is 19 characters, so when the command starts at index 0
                // the remainder is kept; "INTERFACEMODEB COM2 RTCA NONE" gives " RTCA NONE".
                string dataInout = cmd.Substring(19);
                controller.UpdateDataInout(dataInout, true);
            }
            else if (cmd.Contains("SETRTCMRXVERSION"))
            {
                // Skips the first 17 characters, which assumes the command text starts at index 0.
                string gloToD = cmd.Substring(17);
                controller.UpdateRTCMv2Compatibility(gloToD, true);
            }

            //#$PPSCONTROL, ENABLE
            else if (cmd.Contains("PPSCONTROL"))
            {
                PPSParameters pps = new PPSParameters();
                if (cmd.Contains("PPSCONTROL DISABLE"))
                {
                    pps.Interval = PPSInterval.Off;
                }
                else
                {
                    pps.Interval = PPSInterval.sec1;
                }
                if (cmd.Contains("POSITIVE"))
                {
                    pps.Polarity = MarkerPolarity.Positive;
                }
                else if (cmd.Contains("NEGATIVE"))
                {
                    pps.Polarity = MarkerPolarity.Negative;
                }
                // The controller receives the command text itself, and this update passes false
                // rather than true.
                controller.UpdatePPSParams(cmd, false);
            }
            else if (cmd.Contains("SERIALCONFIG COM"))
            {
                // An acknowledged serial configuration change is followed by a Persist request to
                // the receiver.
                Persist();
            #endregion External STuff
            }
        }
        /// <summary>
        /// Main message parse routine to pick up decoded receiver messages and act upon them.
        /// </summary>
        /// <param name="info">Decoded message from the receiver</param>
        public void MessageReceived(GPSInfo info)
        {
            // The device object sees every message first. The blocks below are separate ifs, not
            // an else chain, so a message that matches several types through inheritance is
            // handled by each matching block.
            oem6.OnGPSInfo(info);

            if (info is BestXYZ)
            {
                // Each BestXYZ schedules checkPositionValid for 3000 ms later, which marks the
                // observation's position as having no position and then removes itself from the
                // timer.
                Timer.Current.SetToFireAfter(checkPositionValid, 3000);
                BestXYZ position = info as BestXYZ;

                Position p = position.GetPosition();
                // A BestXYZ that yields no position changes nothing further.
                if (p != null)
                {
                    if (OutputLorlerixPositionService)
                    {
                        // The first mapping is by solution mode; the switch below then refines
                        // Apex, Ultra and Standard using the GPS/GLONASS signal mask.
                        ConvertRawPositionToLorlerixServiceAndConstellation(p);
                        if (p.FixInfo.Service == PositionService.Apex
                            || p.FixInfo.Service == PositionService.Ultra
                            || p.FixInfo.Service == PositionService.Standard)
                        {
                            switch (p.FixInfo.Service)
                            {
                                // With a mask, gpsL2 plus gloL1 plus gloL2 gives Apex2, gpsL2 plus
                                // gloL1 without gloL2 gives Standalone, and gpsL2 without gloL1
                                // keeps Apex; without gpsL2 the service is left as mapped. A null
                                // mask gives External. Example: mask gpsL2|gloL1 gives Standalone.
                                case PositionService.Apex:
                                    if (position.GpsGloSigMsk != null)
                                    {
                                        if ((position.GpsGloSigMsk & eGpsGloSigMask.gpsL2) == eGpsGloSigMask.gpsL2)
                                        {
                                            if ((position.GpsGloSigMsk & eGpsGloSigMask.gloL1) == eGpsGloSigMask.gloL1)
                                            {
                                                if ((position.GpsGloSigMsk & eGpsGloSigMask.gloL2) == eGpsGloSigMask.gloL2)
                                                    p.FixInfo.Service = PositionService.Apex2;
                                                else
                                                    p.FixInfo.Service = PositionService.Standalone;
                                            }
                                            else
                                                p.FixInfo.Service = PositionService.Apex;
                                        }
                                    }
                                    else p.FixInfo.Service = PositionService.External;
                                    break;
                                // Same decision tree as Apex, producing Ultra2, Standalone or
                                // Ultra, and External when the mask is null.
                                case PositionService.Ultra:
                                    if (position.GpsGloSigMsk != null)
                                    {
                                        if ((position.GpsGloSigMsk & eGpsGloSigMask.gpsL2) == eGpsGloSigMask.gpsL2)
                                        {
                                            if ((position.GpsGloSigMsk & eGpsGloSigMask.gloL1) == eGpsGloSigMask.gloL1)
                                            {
                                                if ((position.GpsGloSigMsk & eGpsGloSigMask.gloL2) == eGpsGloSigMask.gloL2)
                                                    p.FixInfo.Service = PositionService.Ultra2;
                                                else
                                                    p.FixInfo.Service = PositionService.Standalone;
                                            }
                                            else
                                                p.FixInfo.Service = PositionService.Ultra;
                                        }
                                    }
                                    else p.FixInfo.Service = PositionService.External;
                                    break;
                                // With a mask, gloL1 makes the service Glonass, otherwise it stays
                                // Standard; a null mask gives External.
                                case PositionService.Standard:
                                    if (position.GpsGloSigMsk != null)
                                    {
                                        if ((position.GpsGloSigMsk & eGpsGloSigMask.gloL1) == eGpsGloSigMask.gloL1)
                                            p.FixInfo.Service = PositionService.Glonass;
                                        else
                                            p.FixInfo.Service = PositionService.Standard;
                                    }
                                    else p.FixInfo.Service = PositionService.External;
                                    break;
                                case PositionService.DGPS:
                                    break;
                            }
                        }
                    }
                    // The DOP values are the most recent ones cached from an earlier DOP or
                    // LorlerixBestSolution message; they are 0 until one arrives. The heading comes
                    // from the last Heading message.
                    DOPFeature dOPFeature = new DOPFeature();
                    dOPFeature.DOP.Set(0.0, mypdop, myhdop, myvdop, 0.0);
                    p.FixInfo.SetDOP(myhdop, mypdop);
                    p.AddFeature(dOPFeature);
                    p.FixInfo.SetHeading(_hdg, _hdgValid);
                    // The position with DOP and heading stamped on it replaces the observation's
                    // current position.
                    observation.UpdatePosition(p);
                }
            }
            #region Process Info DOP
            // Only the cache is updated; the values reach positions when the next BestXYZ or
            // LorlerixBestSolution is processed.
            if (info is DOP)
            {
                DOP dop = info as DOP;
                myhdop = dop.HDOP;
                mypdop = dop.PDOP;
                myvdop = dop.VDOP;
            }
            #endregion Process Info DOP

            #region Process Elevation Cutoff
            if (info is ElevationCutoff)
            {
                ElevationCutoff elevCut = info as ElevationCutoff;
                eSatSystem consEle;
                consEle = elevCut.Constellation;
                switch (consEle)
                {
                    // Only the all-constellation cutoff is applied. The float-then-int casts
                    // truncate toward zero, so a 7.9 degree cutoff is stored as 7.
                    case eSatSystem.all:
                        controller.UpdateTrackingElevMask((Degree)(int)(float)elevCut.AllCutOff, false);
                        break;
                }
            }
            #endregion Process Elevation Cutoff

            #region Process GGA Quality
            if (info is GGAQuality)
            {
                GGAQuality gga = info as GGAQuality;
                try
                {
                    // Any exception from the controller update is caught and discarded.
                    controller.UpdateDQI(gga.DQI, false);
                }
                    catch (Exception e)
                {
                        string message = e.Message;
                    }
            }
            #endregion Process GGA Quality

            #region Process Ephemerides
            if (info is GPSEphem)
            {
                GPSEphem gpsRawEphem = info as GPSEphem;
				IGPSEphemeride ephem = gpsRawEphem.GetEphemeride();
                observation.UpdateEphemeris(ephem);
            }
            if (info is GloRawEphem)
            {
                GloRawEphem gloRawEphem = info as GloRawEphem;
                IGlonassEphemeride ephemGlo = gloRawEphem.GetGlonassEphemeride();

                observation.UpdateGlonassEphemeris(ephemGlo);
            }
			#endregion Process Ephemerides

            #region Process Almanacs
            if (info is GloAlmanac)
            {
                GloAlmanac gloAlm = info as GloAlmanac;
                IAlmanacGlonassSVSet ephemGloAlm = gloAlm.GetGlonassAlmanac();
                // Each satellite's GLONASS almanac is added to the observation one at a time.
                foreach (IAlmanacGlonassSV almgps in ephemGloAlm)
                {
                    IAlmanacGlonassSV almanacGpsSv = almgps;
                    observation.UpdateAlmanac(almanacGpsSv);
                }
            }
            #endregion Process Almanacs

            #region Heading Computing

            if (info is Heading)
            {
                Heading hdg = info as Heading;
                // Only insufficientObs marks the heading invalid; every other solution status
                // marks it valid.
                _hdg.Value = (double)(float)hdg.hdg;
                if (hdg.SolStat == SolStatus.insufficientObs) _hdgValid = false;
                else _hdgValid = true;
            }

            if (info is HeadingOffset)
            {
                HeadingOffset hdgOffset = info as HeadingOffset;
                // The float offset is widened to double and recorded as reported by the receiver.
                controller.UpdateHeadingOffset(System.Convert.ToDouble((float)hdgOffset.HdgOffset), false);
            }
            #endregion Heading Computing

            #region Process IonUtc
            if (info is IonUtc)
            {
                IonUtc ionUtc = info as IonUtc;
                IXMETRA.GNSS.GPSIono ionosphere = ionUtc.GetIono();
                // Ionosphere and UTC parameters both go through UpdateAlmanac overloads.
                observation.UpdateAlmanac(ionosphere);
                IXMETRA.GNSS.UTC utc = ionUtc.GetUtc();
                observation.UpdateAlmanac(utc);
            }
            #endregion Process IonUtc

            #region Process Log List
            // Reconciles the receiver's reported logs against currentNMEAMsgs.
            if (info is LogList) ParseLogList(info as LogList);
            #endregion

            #region NMEA Format
            if (info is NMEAFORMAT)
            {
                NMEAFORMAT nmf = info as NMEAFORMAT;
                // Only the latitude precision updates the controller; longitude and altitude
                // entries have no effect.
                if (nmf.Field == eGeoField.lat)
                {
                    controller.UpdatePrecision((int)nmf.PrecisionLat, false);
                }
                if (nmf.Field == eGeoField.lon)
                {
                }
                if (nmf.Field == eGeoField.alt)
                {
                }
            }
            #endregion NMEA Format

            #region PSR Elevation Mask
            if (info is PSRELEVMASK)
            {
                PSRELEVMASK psrElevMask = info as PSRELEVMASK;
                try
                {
                    // Truncated to whole degrees through float and int, the same as the tracking
                    // cutoff.
                    controller.UpdatePsrElevMask((Degree)(int)(float)psrElevMask.PsrElevMsk, false);
                }
                catch (Exception e) { string message = e.Message; }
            }
            #endregion PSR Elevation Mask

            #region PPP Elevation Mask
            if (info is PPPELEVMASK)
            {
                PPPELEVMASK pppElevMask = info as PPPELEVMASK;
                try
                {
                    // Truncated to whole degrees, the same as the PSR mask.
                    controller.UpdatePPPElevMask((Degree)(int)(float)pppElevMask.PPPElevMsk, false);
                }
                catch (Exception e) { string message = e.Message; }
            }
            #endregion PPP Elevation Mask

            #region PPP Control
            if (info is PPPControl)
            {
                PPPControl pppControl = info as PPPControl;
                PPPSolutionType pppType = 0;
                // The switch compares the enum's name, so renaming an enum member would change
                // which case matches.
                string ppp = pppControl.PPP.ToString();
                switch (ppp)
                {
                    case "APEX": pppType = PPPSolutionType.Apex; break;
                    case "ULTRA": pppType = PPPSolutionType.Ultra; break;
                    case "LORLERIX": pppType = PPPSolutionType.Lorlerix; break;
                    // AUTO is reported as Apex; any unlisted value is reported as Lorlerix.
                    case "AUTO": pppType = PPPSolutionType.Apex; break;
                    default: pppType = PPPSolutionType.Lorlerix; break;
                }
                {
                    controller.UpdatePPPType(pppType, false);
                }
            }
            #endregion PPP Control

            #region PPS Control
            if (info is PPSControl)
            {
                PPSControl ppsControl = info as PPSControl;

                IPPSParameters ppsParams = new PPSParameters();
                try
                {
                    // Polarity and interval are written straight into controller.PPS; any other
                    // enum value leaves the current setting as it is.
                    if (ppsControl.Polarity == PPSControl.ePolarity.POSITIVE) controller.PPS.Polarity = MarkerPolarity.Positive;
                    else if (ppsControl.Polarity == PPSControl.ePolarity.NEGATIVE) controller.PPS.Polarity = MarkerPolarity.Negative;

                    if (ppsControl.Swtch == PPSControl.eSwitch.ENABLE) controller.PPS.Interval = PPSInterval.sec1;
                    else if (ppsControl.Swtch == PPSControl.eSwitch.DISABLE) controller.PPS.Interval = PPSInterval.Off;
                }
                catch (Exception e) { string message = e.Message; }
                // Runs even if the assignments above threw, so the PPS object is always told the
                // values came from the device.
                controller.PPS.UpdateFromDevice();
            }
            #endregion PPS Control

            #region Pseudorange Solution
            if (info is PSRPOS)
            {
                PSRPOS psrPos = info as PSRPOS;
                Position pos = psrPos.GetPosition();
            }
            #endregion Pseudorange Solution

            #region Range, RangeCmp, RangeCmp2

            // Range, RangeCmp and RangeCmp2 each go to an overload that extracts GPS and GLONASS
            // measurement sets.
            if (info is Range)
            {
                ProcessMeasurement(info as Range);
            }

            if (info is RangeCmp)
            {
                ProcessMeasurement(info as RangeCmp);
            }

            if (info is RangeCmp2)
            {
                ProcessMeasurement(info as RangeCmp2);
            }

            #endregion Range, RangeCmp, RangeCmp2

            #region Process Raw Alm
            if (info is RawAlm)
            {
                RawAlm gpsRawAlm = info as RawAlm;
                IAlmanacGPSSVSet iAlmanac = gpsRawAlm.GetGPSAlmanac();
                foreach (IAlmanacGPSSV almgps in iAlmanac)
                {
                    IAlmanacGPSSV almanacGpsSv = almgps;
                    observation.UpdateAlmanac(almanacGpsSv);
                }
            }
            #endregion Process Raw Alm

            #region Process RxVersion
            if (info is RxVersion)
            {
                RxVersion rxVer = info as RxVersion;
                string stripModel = rxVer.HwVer;
                // The version fields arrive with NUL padding, which is stripped; "ABC\0\0" becomes
                // "ABC". The display name is taken from the hardware version field.
                stripModel = stripModel.Replace("\0", String.Empty);
                module.DisplayName = stripModel;
                stripModel = rxVer.SerialNo;
                stripModel = stripModel.Replace("\0", String.Empty);
                module.SerialNumber = stripModel;
                stripModel = rxVer.SwVer;
                stripModel = stripModel.Replace("\0", String.Empty);
                module.FirmwareVersion = stripModel;
                stripModel = rxVer.BootVer;
                stripModel = stripModel.Replace("\0", String.Empty);
                module.BootloaderVersion = stripModel;
                stripModel = rxVer.Model;
                stripModel = stripModel.Replace("\0", String.Empty);
                module.Model = stripModel;
            }
            #endregion Process RxVersion

            #region Process RxTime
            if (info is RxTime)
            {
                RxTime rxTime = info as RxTime;
                IXMETRA.GNSS.GPSTime gpsTime = rxTime.GPS;
                // The receiver's GPS time is pushed into the observation as a time
                // synchronisation.
                observation.TimeSynchUpdate(new TimeSynchInfo(gpsTime));
            }
            #endregion Process RxTime

            #region Process SBAS Control
            if (info is SBASControl)
            {
                SBASControl sbasCtrl = info as SBASControl;
                try
                {
                    // ENABLE is reported as "True" and any other switch value as "False", matching
                    // the strings the acknowledgement path passes.
                    controller.UpdateSBASMode(sbasCtrl.Swtch.Equals(SBASControl.eSwitch.ENABLE) ? "True" : "False", false);
                }
                catch (Exception e) { string message = e.Message; }
            }
            #endregion Process SBAS Control

            #region Process SERIALCFG
            if (info is SERIALCFG)
            {
                SERIALCFG serialCfg = info as SERIALCFG;
            }
            #endregion

            #region Process Track Stat
            if (info is TrackStat)
            {
                TrackStat trackStatus = info as TrackStat;
                try
                {
                    // Writes the controller's tracking mask value directly instead of calling
                    // UpdateTrackingElevMask, with no truncation to whole degrees.
                    controller.TrackingElevMask.Value = (Degree)(double)trackStatus.Cutoff;
                }
                catch (Exception e) { string message = e.Message; }
            }
            #endregion Process Track Stat

            #region Process Valid Model
            if (info is ValidModel)
            {
                ValidModel validModels = info as ValidModel;
                List<string> listValidModel = new List<string>();


                // An empty model list still replaces module.ValidModels with a new empty list.
                if (validModels.models.Count != 0)
                {
                    foreach (ValidModel.Model model in validModels.models)
                        listValidModel.Add(model.model);
                }

                module.ValidModels = listValidModel;
            }
            #endregion Process Valid Model

            #region Process Lorlerix Best Solution
            if (info is LorlerixBestSolution)
            {
                LorlerixBestSolution vbs = info as LorlerixBestSolution;
                // This message carries its own position, DOP, heading and offset. The DOP cache is
                // refreshed from it before it is stamped, so later BestXYZ positions reuse these
                // values.
                Position pos = vbs.GetPosition();
                try
                {
                    myhdop = vbs.HDOP;
                    mypdop = vbs.PDOP;
                    myvdop = vbs.VDOP;
                }
                catch (Exception e)
                {
                    string message = e.Message;
                }
                DOPFeature dOPFeature = new DOPFeature();
                dOPFeature.DOP.Set(0.0, mypdop, myhdop, myvdop, 0.0);
                pos.FixInfo.SetDOP(myhdop, mypdop);
                pos.AddFeature(dOPFeature);

                _hdg.Value = (double)(float)vbs.heading;
                // A BAD solution status marks the heading invalid; any other status marks it
                // valid.
                if (vbs.solStat == LorlerixSolStatus.BAD) _hdgValid = false;
                else _hdgValid = true;
                _hdgOffset.Value = (double)(float)vbs.headingOffset;
                controller.UpdateHeadingOffset(System.Convert.ToDouble((float)vbs.headingOffset), false);

                pos.FixInfo.SetHeading(_hdg, _hdgValid);

                    // Unlike BestXYZ, this path applies no service remapping and schedules no
                    // checkPositionValid timer.
                    observation.UpdatePosition(pos);
            }
            #endregion Process Lorlerix Best Solution

            #region Process Lorlerixtrackstat
            if (info is LorlerixTrackStat)
            {
                LorlerixTrackStat vts = info as LorlerixTrackStat;
                // Carries GPS, GLONASS, Galileo, BeiDou and QZSS measurements.
                ProcessMeasurement(vts);
            }
            #endregion Process Lorlerixtrackstat
        }

        public void UpdateNMEA(string msg)
        {
            controller.UpdateNMEA(msg);
        }

        #region Other stuff
        void checkPositionValid(object sender, EventArgs e)
        {
            // Writes through the Position property, which returns the observation's current
            // position.
            Position.FixInfo.Mode = Lorlerix.API.PositionMode.NoPosition;
            Position.FixInfo.Service = PositionService.Unknown;
            // Removing the callback after it runs means one BestXYZ schedules at most one
            // invalidation.
            Timer.Current.Remove(checkPositionValid);
        }
        #endregion
        #region ProcessMeasurement sections

        /// <summary>
        /// Each call creates fresh measurement sets, lets the message fill them and hands them to
        /// the observation, so nothing carries over between epochs.
        /// </summary>
        void ProcessMeasurement(Range range)
        {
            GPSMeasSet gpsSet = new GPSMeasSet();
            GlonassMeasSet gloSet = new GlonassMeasSet();

            range.GetMeasSet(gpsSet);
            range.GetGlonassMeasSet(gloSet);
            observation.UpdateMeas(gpsSet, gloSet);
        }

        void ProcessMeasurement(RangeCmp range)
        {
            GPSMeasSet gpsSet = new GPSMeasSet();
            GlonassMeasSet gloSet = new GlonassMeasSet();

            range.GetMeasSet(gpsSet);
            range.GetGlonassMeasSet(gloSet);
            observation.UpdateMeas(gpsSet, gloSet);
        }
        
        void ProcessMeasurement(RangeCmp2 range)
        {
            GPSMeasSet gpsSet = new GPSMeasSet();
            GlonassMeasSet gloSet = new GlonassMeasSet();

            range.GetMeasSet(gpsSet);
            range.GetGlonassMeasSet(gloSet);
            observation.UpdateMeas(gpsSet, gloSet);
        }
        
        /// <summary>
        /// Same pattern as the range overloads, extended to five constellations.
        /// </summary>
        void ProcessMeasurement(LorlerixTrackStat vts)
        {
            GPSMeasSet gpsSet = new GPSMeasSet();
            GlonassMeasSet gloSet = new GlonassMeasSet();
            GalileoMeasSet galSet = new GalileoMeasSet();
            BeidouMeasSet beiSet = new BeidouMeasSet();
            QZSSMeasSet qzsSet = new QZSSMeasSet();

            vts.GetMeasSet(gpsSet);
            vts.GetGlonassMeasSet(gloSet);
            vts.GetGalileoMeasSet(galSet);
            vts.GetBeidouMeasSet(beiSet);
            vts.GetQZSSMeasSet(qzsSet);
            observation.UpdateMeas(gpsSet, gloSet, galSet, beiSet, qzsSet);
        }
        #endregion ProcessMeasurement sections

        #region ParseLogList Routine

        /// <summary>
        /// Sets the position's service and constellation from its solution mode. Both flags are
        /// false as set here, so Differential gives Standard, Precise gives Apex, Ultra or
        /// Standalone with constellation NotApplicable, and the L2 and GLONASS variants are not
        /// chosen.
        /// </summary>
        public void ConvertRawPositionToLorlerixServiceAndConstellation(IPosition position)
        {
            bool USE_L2_ON_ALL_PORTS = false;
            bool USE_GLONASS_ON_ALL_PORTS = false;

            switch (position.FixInfo.Mode)
            {
                case Lorlerix.API.PositionMode.NoPosition:
                    position.FixInfo.Service = PositionService.Unknown;
                    position.FixInfo.Constellation = PositionConstellation.NotApplicable;
                    break;

                case Lorlerix.API.PositionMode.RTK:
                    position.FixInfo.Service = PositionService.External;
                    position.FixInfo.Constellation = PositionConstellation.NotApplicable;
                    break;

                case Lorlerix.API.PositionMode.Differential:
                    position.FixInfo.Service = USE_GLONASS_ON_ALL_PORTS ? PositionService.Glonass : PositionService.Standard;
                    position.FixInfo.Constellation = PositionConstellation.NotApplicable;
                    break;

                case Lorlerix.API.PositionMode.Precise:
                    // The Precise service comes from the controller's configured PPP type, not
                    // from the message itself.
                    switch (controller.PPPType.Value)
                    {

                        case PPPSolutionType.Apex:
                            position.FixInfo.Service = USE_L2_ON_ALL_PORTS ? PositionService.Apex2 : PositionService.Apex;
                            break;
                        case PPPSolutionType.Ultra:
                            position.FixInfo.Service = USE_L2_ON_ALL_PORTS ? PositionService.Ultra2 : PositionService.Ultra;
                            break;
                        case PPPSolutionType.Lorlerix:
                            position.FixInfo.Service = PositionService.Standalone;
                            break; 
                        // Auto only logs an error and leaves the service as it was before this
                        // call.
                        case PPPSolutionType.Auto:
                            Oem6App.Log("Error generating extended service", "Controller not configured for solution type", EventType.Error);
                            break;
                    }

                    if (USE_L2_ON_ALL_PORTS && USE_GLONASS_ON_ALL_PORTS)
                    {
                        position.FixInfo.Constellation = PositionConstellation.GPSGlonass;
                    }
                    else if (USE_L2_ON_ALL_PORTS)
                    {
                        position.FixInfo.Constellation = PositionConstellation.GPSOnly;
                    }
                    else if (USE_GLONASS_ON_ALL_PORTS)
                    {
                        position.FixInfo.Constellation = PositionConstellation.GlonassOnly;
                    }
                    else
                    {
                        position.FixInfo.Constellation = PositionConstellation.NotApplicable;
                    }

                    break;

                case Lorlerix.API.PositionMode.Float:
                case Lorlerix.API.PositionMode.PPP_Converging:
                case Lorlerix.API.PositionMode.Unknown:
                    position.FixInfo.Service = PositionService.External;
                    position.FixInfo.Constellation = PositionConstellation.NotApplicable;
                    break;

                // An unlisted mode is logged and treated as Standalone; the constellation is left
                // unchanged.
                default:
                    Oem6App.Log("Error generating extended service", "Do not recognise fix mode " + position.FixInfo.Mode, EventType.Message);
                    position.FixInfo.Service = PositionService.Standalone;
                    break;
            }


        }

        /// <summary>
        /// ParseLogList - goes through the currentNMEAMsgs list to test if logs set in currentNMEAMsgs are no longer there, and simultaneously finds if any logs are new.
        /// </summary>
        /// <param name="ll">The received log list.</param>
        void ParseLogList(LogList ll)
        {
            // Set up an exact copy of the currectNMEAMsgs as a temporary list to check to see 
            // if log cmds that were once there are not in the list now.
            List<sNMEA> temp = new List<sNMEA>(currentNMEAMsgs);
            // lg1 is a scratch entry reused to report removals.
            LogList.LL lg1 = new LogList.LL();
            foreach (LogList.LL log in ll.Logs)
            {
                sNMEA logx;
                logx.port = System.Convert.ToString(log.port);
                logx.cmd = System.Convert.ToString(log.id);
                // Enum names such as "GPGGA" are reduced to "GGA", which is the form stored in
                // currentNMEAMsgs.
                if (logx.cmd.Contains("GP")) logx.cmd = logx.cmd.Substring(2);
                // sNMEA is a struct, so Contains matches on equal port and cmd strings rather than
                // on identity.
                if (currentNMEAMsgs.Contains(logx))
                {
                    // Logs already known are reported again and taken out of temp, so temp ends
                    // holding only logs the receiver no longer reports.
                    controller.UpdatePorts(log, true);
                    temp.Remove(logx);
                }
                else // it's not in the list yet, so add the particular log
                {
                    // COM1 logs are reported to the controller but not added to the list here.
                    if (logx.port == "COM3" || logx.port == "COM2") currentNMEAMsgs.Add(logx);
                    controller.UpdatePorts(log, true);

                }
            }
            // now finish the report, the temp list now contains deleted logs only
            foreach (sNMEA log in temp)
            {
                // Any port other than COM1 or COM3 is reported as COM2 when a removal is sent.
                if (log.port == "COM1")
                {
                    lg1.port = LogList.ePort.COM1;
                }
                else if (log.port == "COM3")
                {
                    lg1.port = LogList.ePort.COM3;
                }
                else
                {
                    lg1.port = LogList.ePort.COM2;
                }

                // Turns the short name back into the GP-prefixed message ID that UpdatePorts
                // expects.
                switch (log.cmd)
                {
                    case "GGA": lg1.id = LogList.eMsgId.GPGGA; break;
                    case "GLL": lg1.id = LogList.eMsgId.GPGLL; break;
                    case "GRS": lg1.id = LogList.eMsgId.GPGRS; break;
                    case "GSA": lg1.id = LogList.eMsgId.GPGSA; break;
                    case "GST": lg1.id = LogList.eMsgId.GPGST; break;
                    case "GSV": lg1.id = LogList.eMsgId.GPGSV; break;
                    case "RMC": lg1.id = LogList.eMsgId.GPRMC; break;
                    case "VTG": lg1.id = LogList.eMsgId.GPVTG; break;
                    case "ZDA": lg1.id = LogList.eMsgId.GPZDA; break;
                }
                // Removing from currentNMEAMsgs here is allowed because the loop walks temp, a
                // separate list.
                currentNMEAMsgs.Remove(log);
                controller.UpdatePorts(lg1, false);
            }
        }
        #endregion

        #region NMEA Structure
        /// <summary>
        /// Port and message pair used in currentNMEAMsgs; as a struct it compares by field values,
        /// which Contains and Remove rely on. The list itself is static, so every controller
        /// instance shares it.
        /// </summary>
        public struct sNMEA
        {
            public string port;
            public string cmd;
        }
        /// <summary>
        /// currentNMEAMsgs - contains a list of current NMEA messages being sent out to any of the device ports
        /// </summary>
        public static List<sNMEA> currentNMEAMsgs = new List<sNMEA>();

        #endregion
        #region Ionospheric and UTC modelling messages

        /// <summary>
        /// Requests ephemeris data from the receiver.
        /// </summary>
        public void RequestEphemerides()
        {
            oem6.RequestEphemerides();
        }

        /// <summary>
        /// Requests almanac data from the receiver.
        /// </summary>
        public void RequestAlmanac()
        {
            oem6.RequestAlmanac();
        }

        public void RequestVersion()
        {
        }


        /// <summary>
        /// Timer callbacks that request information from the receiver.
        /// </summary>
        void rtmfvcEphemeris(object sender, EventArgs args)
        {
            oem6.RequestEphemerides();
        }

        void rtmfvcIono(object sender, EventArgs args)
        {
            // Sends the IonUtc query with 0 as the identifier; its reply is handled by the IonUtc
            // block in MessageReceived.
            oem6.SendMessage(IonUtc.Query, "Request Iono", 0);
        }

        #endregion msgs

        #region OC+P Quality Control


        public void InitForQC()
        {
            // Passes this controller as the sender with empty event arguments.
            oem6.SetupForQC(this, EventArgs.Empty);
        }

        #endregion msgs

        
        #region IGNSSRECEIVERCONTRL

        /// <summary>
        /// The PRN is not used; the request goes through RequestEphemerides.
        /// </summary>
        public void RequestGPSEphemeris(IXMETRA.GNSS.PRN prn)
        {
            RequestEphemerides();
        }

        public void RequestGlonassEphemeris(IXMETRA.GNSS.Slot slot)
        {
        }

        #endregion

        #region Control Commands
        public void Persist()
        {
            oem6.Persist();
        }
        #endregion

        /// <summary>
        /// Reads the receiver host from a configuration file, opens a TCP connection to it on port
        /// 9013, sends the command line and closes the connection. The file is read on every call.
        /// </summary>
        public void sendInitCommand(string command)
        {
            cardCfg = new System.Xml.XmlTextReader(
                        "c:\\Lorlerix\\Application\\Lorlerix\\config\\OEM6\\Lorlerix.Compact.Oem6.exe.cfg");
            // With no resolver, external resources the XML refers to are not fetched.
            cardCfg.XmlResolver = null;
            while (cardCfg.Read())
            {
                if (cardCfg.NodeType == XmlNodeType.Element)
                {
                    // Only HostName elements are read; if there are several, the last one sets ip.
                    if (cardCfg.Name == "HostName")
                    {
                        string hostname = cardCfg.ReadInnerXml();
                        // "localhost" is mapped to the loopback address; any other value must be
                        // an IP address literal for IPAddress.Parse.
                        if (hostname == "localhost") { ip = IPAddress.Parse("127.0.0.1"); }
                        else { ip = IPAddress.Parse(hostname); }
                    }
                }
            }
            cardCfg.Close();
            byte[] buffer = new byte[256];
            Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IPEndPoint localEP = new IPEndPoint(ip, 9013);

            try
            {
                //connect and send the command
                sock.Connect(localEP);
                // The command is sent as ASCII with a CR LF terminator appended.
                byte[] message = Encoding.ASCII.GetBytes(command + "\r\n");
                int i = sock.Send(message);

                sock.Shutdown(SocketShutdown.Both);
                sock.Close();
            }
            catch (Exception)
            {
            }
        }


        #region IGNSSDeviceController Members

        /// <summary>
        /// Exposes the control link's device direct, the one carrying ExternalMessage forwarding.
        /// </summary>
        public IDeviceDirect DeviceDirect
        {
            get { return controlDeviceDirect; }
        }

        public IDevice Device
        {
            get { return controlDevice; }
            set { SetDevice(value); }
        }

        /// <summary>
        /// Keeps controlDevice and controlDeviceDirect.Device pointing at the same device;
        /// ForSendingToDevice uses the latter.
        /// </summary>
        private void SetDevice(IDevice value)
        {
            controlDevice = value;
            controlDeviceDirect.Device = controlDevice;
        }

        public IDevice DataDevice
        {
            get { return dataDevice; }
        }

        /// <summary>
        /// Oem6Device.DataPort is static, so this setting is shared by every controller. The two
        /// flags decide whether the data parser decodes that format and replies.
        /// </summary>
        public void ConfigureDataDevice(IDevice dataDevice, string dataPort, bool handleOMF, bool handleReplies)
        {
            this.dataDevice = dataDevice;
            dataDeviceDirect.Device = dataDevice;
            Oem6Device.DataPort = dataPort;
            dataParser.DecodeNBF = handleOMF;
            dataParser.DecodeReplies = handleReplies;
        }

        /// <summary>
        /// Writes the same static DataPort as ConfigureDataDevice, so whichever of the two is
        /// called last decides its value.
        /// </summary>
        public void ConfigureNMEADevice(IDevice nmeaDevice, string dataPort)
        {
            this.nmeaDevice = nmeaDevice;
            nmeaDeviceDirect.Device = nmeaDevice;
            Oem6Device.DataPort = dataPort;
        }

        /// <summary>
        /// Subscribers receive blocks from both parsers; the controller's own handler is attached
        /// only to the control parser in the constructor.
        /// </summary>
        public event IXMETRA.IO.ParserBlockHandler BlockOut
        {
            add {
                controlParser.BlockOut += value;
                if (dataParser != null) { dataParser.BlockOut += value; }
            }
            remove {
                controlParser.BlockOut -= value;
                if (dataParser != null) { dataParser.BlockOut -= value; }
            }
        }

        #endregion

        #region IGNSSDevice Members

        /// <summary>
        /// The setter ignores its value; module is filled only from RxVersion and ValidModel
        /// messages.
        /// </summary>
        public IOemSixModuleInformation Module
        {
            get
            {
                return module;
            }
            set
            {
            }
        }

        IModuleInformation IGNSSDevice.Module
        {
            get { return module; }
        }

        /// <summary>
        /// Every Control view, public and explicit, returns the same controller; the setter ignores
        /// its value.
        /// </summary>
        public IControl Control
        {
            get { return controller; }
            set { }
        }

        Lorlerix.API.GNSSDevice.IControlViewer Lorlerix.API.GNSSDevice.IGNSSDevice.Control
        {
            get
            {
                return controller;
            }
        }

        /// <summary>
        /// Reads the observation's current position; the setter ignores its value.
        /// </summary>
        public IPosition Position
        {
            get
            {
                return observation.Position;
            }
            set
            {
            }
        }

        public IObservation Observation
        {
            get
            {
                return observation;
            }
            set
            {
            }
        }

        #endregion

        #region IGNSSDeviceController Members

        IControl Lorlerix.API.GNSSDevice.IGNSSDeviceController.Control
        {
            get { return controller; }
        }

        #endregion

        #region IGNSSDeviceController Members


        public IWatchDog WatchDog
        {
            get { return null; }
        }

        #endregion
        static TcpClient client = null;
        /// <summary>
        /// Static, so the address read by sendInitCommand is shared across instances and kept
        /// between calls.
        /// </summary>
        static IPAddress ip = null;


        public Oem6Device Oem6Device
        {
            get { return oem6; }
        }
        /// <summary>
        /// Static reader replaced on each sendInitCommand call and closed once the file has been
        /// read.
        /// </summary>
        private static XmlTextReader cardCfg;
    }
}
