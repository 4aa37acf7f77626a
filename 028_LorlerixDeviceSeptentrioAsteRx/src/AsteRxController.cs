/*
 * Connects a Septentrio AsteRx receiver to the Lorlerix observation model through a control port
 * and an optional data port. Bytes read from either port go through an AsteRxParser, and each
 * decoded block raises OnGPSInfo into MessageReceived. MessageReceived hands every block to the
 * AsteRxDevice first, then sorts it into the observation, the module information, the
 * receiver-control object or the PVT buffer. Outgoing commands from AsteRxDevice leave through
 * ForSendingToDevice on the control port. Every timer tick cycles the controller and then the
 * device. The PVT buffer gathers blocks across an epoch and releases one position when the
 * end-of-PVT block arrives.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using IXMETRA;
using IXMETRA.Coord;
using IXMETRA.GNSS;
using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools;
using IXMETRA.IO;

namespace Lorlerix.Device.SeptentrioAsteRx
{
  /// <summary>
  /// Controller for systems built around a Septentrio AsteRx device, using a control port
  /// and an optional data port.
  /// </summary>
  public class AsteRxController : IGNSSDeviceController, IGNSSDevice, IObsControl
  {
    /// <summary>
    /// The serial connection
    /// </summary>
    IDevice controlDevice;

    /// <summary>
    /// Optional second port. It is assigned only by ConfigureDataDevice and stays null until then.
    /// </summary>
    IDevice dataDevice;

    /// <summary>
    /// Shared timer. It drives Cycle on every tick and runs the repeating almanac, ephemeris and
    /// iono requests set up by PollAlmEph.
    /// </summary>
    Timer timer;

    /// <summary>
    /// Every field starts empty and is filled in only when an XML identification reply is parsed.
    /// </summary>
    ModuleInformation module;

    /// <summary>
    /// Both parsers feed the same MessageReceived handler, so a block is treated the same whichever
    /// port it came from. Only the control parser's BlockOut is wired to the controller in the
    /// constructor.
    /// </summary>
    AsteRxParser controlParser;
    AsteRxParser dataParser;

    /// <summary>
    /// Each wrapper pairs a port with its parser. The control wrapper also accepts external
    /// messages from user applications.
    /// </summary>
    SimpleDeviceDirect controlDeviceDirect;
    SimpleDeviceDirect dataDeviceDirect;

    /// <summary>
    /// Collects time, position, ephemerides, almanacs, SV usage and measurements taken from the
    /// receiver.
    /// </summary>
    Lorlerix.API.Observation observation;

    public AsteRxController(Timer _timer)
      : this(_timer, null)
    { }

    /// <summary>
    /// Defaults to true when no settings are supplied. When false, SetPPPType does nothing and
    /// LBAS1PPPCONFIG replies are ignored.
    /// </summary>
    private bool pppTypeSupported = true;
    public AsteRxController(Timer _timer, Settings settings)
    {
      timer = _timer;

      OutputLorlerixPositionService = false;

      pvtBuffer = new PVTInfoBuffer();

      module = new Lorlerix.API.Device.ModuleInformation();
      module.DisplayName = "";
      module.SerialNumber = "";
      module.BootloaderVersion = "";
      module.FirmwareVersion = "";

      // Use to parse all messages from AsteRx device
      controlParser = new AsteRxParser("controlParser");
      controlParser.OnGPSInfo += MessageReceived;

      dataParser = new AsteRxParser("dataParser");
      dataParser.OnGPSInfo += MessageReceived;

      //Messages to and from AsteRx device
      controller = new AsterRxReceiverControl(this, settings);

      controlParser.BlockOut += controller.SendParserBlock;

      if (null != settings)
      {
        pppTypeSupported = settings.PPPSolutionSupported;
      }

      asteRx = new AsteRxDevice(timer);
      asteRx.BytesOut += ForSendingToDevice;
      asteRx.Initialise();

      observation = new Lorlerix.API.Observation();
      // The starting position gets DOP and UKOOA features and is stored back into the observation.
      Position pos = new Position(observation.Position);
      pos.AddFeature(new DOPFeature());
      pos.AddFeature(new UKOOAFeature());
      observation.UpdatePosition(pos);

      controlDeviceDirect = new SimpleDeviceDirect();
      controlDeviceDirect.Parser = controlParser;
      //Insert handler for message received from device direct and send to AsteRx device
      controlDeviceDirect.ExternalMessage += new MessageHandler(HandleDeviceDirectExternalMessage);

      dataDeviceDirect = new SimpleDeviceDirect();
      dataDeviceDirect.Parser = dataParser;

      // The timer cycle is registered last, after every member it touches has been created.
      timer.AddCycle(Cycle);
    }

    /// <summary>
    /// When true, each position gets its service and constellation rewritten before it is stored in
    /// the observation.
    /// </summary>
    public bool OutputLorlerixPositionService { get; set; }
  
    #region ITechnologyControl Members

    /// <summary>
    /// A user application sent a message for the receiver
    /// </summary>
    private void HandleDeviceDirectExternalMessage(IMessage message)
    {
      // The message content is turned into a string, and its description travels with the command.
      string messageString = message.Content.DirectString();
      asteRx.SendAscii(messageString, message.Description, 1);
    }

    /// <summary>
    /// Refresh requests the controller to update the user interface wherever shown, instead of making the caller do so.
    /// </summary>
    public void Refresh()
    {
      controller.Refresh();
    }

    #endregion

    /// <summary>
    /// Timer cycle handler
    /// </summary>
    private void Cycle(object sender, EventArgs args)
    {
      //This class cycle
      controller.Cycle();
      //Cycle the AsteRx itself
      asteRx.Cycle();
    }

    #region IRoverDevice Members

    /// <summary>
    /// This function starts repeating requests to the AsteRx Device fo ephemeris, almanac and iono correction parameters
    /// </summary>
    public void PollAlmEph()
    {
      // The three requests are given staggered first values (60000, 120000, 180000) and the same
      // 900000 value, so ephemeris, iono and almanac queries do not start together.
      timer.AddRepeat(60000, 900000, rtmfvcEphemeris);
      timer.AddRepeat(120000, 900000, rtmfvcIono);
      timer.AddRepeat(180000, 900000, rtmfvcAlmanac);
    }

    public void GetRAIMLevels()
    {
      asteRx.RequestRAIMLevels();
    }

    public void SetSNRMask(Double snrMask)
    {
      // The cast truncates toward zero, so a mask of 35.7 is sent as 35.
      asteRx.SetSNRMask((int)snrMask);
    }

    public void SetPrecision(int precision)
    {
      asteRx.SetPrecision(precision);
    }

    public void SetPPPType(PPPSolutionType pppType)
    {
      if (pppTypeSupported == true)
      {
        // Skipped when the settings say PPP solutions are not supported.
        asteRx.SetPPPType(pppType);
      }
    }

    public void SetPVTMode(string mode)
    {
      asteRx.SetPVTMode(mode);
    }

    public void SetCOM4BaudRate(string baudRate)
    {
      asteRx.SetCOM4BaudRate(baudRate);
    }

    public void SetPvtElevMask(Degree elevMask)
    {
      // The degree value is truncated to an integer, for example 10.9 becomes 10, and 90 is passed
      // as the second argument.
      asteRx.SetPvtElevMask((int)elevMask.Value, 90);
    }

    public void SetTrackingElevMask(Degree elevMask)
    {
      asteRx.SetTrackingElevMask((int)elevMask.Value, 90);
    }

    /// <summary>
    /// Send an Ascii command to the AsteRx Device.
    /// </summary>
    public void SendAscii(String msg, String desc, int ident)
    {
      asteRx.SendAscii(msg, desc, ident);
    }

    public void UpdatePort(String port, AsteRxPorts ports)
    {
      asteRx.UpdatePort(port, ports);
    }

    public void UpdatePPSParams(IPPSParameters pps)
    {
      asteRx.UpdatePPSParams(pps);
    }

    /// <summary>
    /// Sends the bytes produced by the AsteRx device object to the control device
    /// </summary>
    public void ForSendingToDevice(Bytes bytes)
    {
      // Needs Device to have been assigned first, because controlDeviceDirect gets its device only
      // through SetDevice.
      controlDeviceDirect.Device.SendBytes(bytes);
    }

    AsterRxReceiverControl controller;
    AsteRxDevice asteRx;

    /// <summary>
    /// An SBF message has arrived
    /// </summary>
    public void MessageReceived(GPSInfo info)
    {
      asteRx.OnGPSInfo(info);

      if (info is RxTime)
      {
        RxTime time = (RxTime)info;
        GPSTime gpsTime = time.GPS;
        //Give the observation a GPS time
        observation.TimeSynchUpdate(new TimeSynchInfo(gpsTime));
      }

      //Deal with a reply message response
      Reply reply = info as Reply;
      if (null != reply)
      {
        try
        {
          // Tells a set reply from a query reply by its first three letters. For example
          // "setPVTMode" gives true and "getPVTMode" gives false. A response shorter than three
          // characters throws, which skips the whole reply.
          bool isSet = reply.Response.Trim().Substring(0, 3).ToLower() == "set";
          int maxLines = reply.NmrLine;

          // Uses the first line that has a comma and is not the echoed set command. Its third
          // field is passed on untrimmed.
          if (reply.Response.ToUpper().Contains("PVTMODE"))
          {
            //Find the first reply line holding the mode value
            for (int rpyLine = 0; rpyLine < reply.NmrLine; rpyLine++)
            {
              string replyLine = reply.GetLine(rpyLine);
              if (!replyLine.ToUpper().Contains("SETPVTMODE") &&
                   replyLine.Contains(","))
              {
                var replyMsg = replyLine.Split(',');
                controller.UpdatePVTMode(replyMsg[2], isSet);
                break;
              }
            }
          }
          // Finds the first line whose second field is COM4. The first four characters of its
          // trimmed third field are dropped, so "baud115200" becomes "115200".
          if (reply.Response.ToUpper().Contains("COMSETTINGS"))
          {
            for (int rpyLine = 0; rpyLine < reply.NmrLine; rpyLine++)
            {
              string replyLine = reply.GetLine(rpyLine);
              if (replyLine.Contains(","))
              {
                var replyMsg = replyLine.Split(',');
                if (replyMsg[1].Trim().ToUpper() == "COM4")
                {
                  controller.UpdateCOM4BaudRate(replyMsg[2].Trim().Substring(4), isSet);
                  break;
                }
              }
            }
          }
          // A line that mentions both PVT and TRACKING takes the PVT branch. Only the PVT mask is
          // also kept in the PVT buffer. The early return skips every later check, including the
          // NMEAOUTPUT scan.
          if (reply.Response.ToUpper().Contains("ELEVATIONMASK"))
          {
            for (int rpyLine = 0; rpyLine < reply.NmrLine; rpyLine++)
            {
              string replyLine = reply.GetLine(rpyLine);
              if (replyLine.ToUpper().Contains("PVT"))
              {
                var replyMsg = replyLine.Split(',');
                int pvtMask = 0;
                if (replyMsg.Length > 2 && StringTo.Int(replyMsg[2], ref pvtMask))
                {
                  controller.UpdatePvtElevMask(pvtMask, isSet);
                  pvtBuffer.PVTMask = pvtMask;
                }
              }
              else if (replyLine.ToUpper().Contains("TRACKING"))
              {
                var replyMsg = replyLine.Split(',');
                int trackMask = 0;
                if (replyMsg.Length > 2 && StringTo.Int(replyMsg[2], ref trackMask))
                {
                  controller.UpdateTrackingElevMask(trackMask, isSet);
                }
              }
            }
            return;
          }
          // Reads the third field of the second reply line. The controller is updated even when
          // that line or field is missing, and then cn0 stays 0.
          if (reply.Response.ToUpper().Contains("CN0MASK"))
          {
            string[] replyMsg = null;
            int cn0 = 0;
            if (reply.NmrLine > 1)
              replyMsg = reply.GetLine(1).Split(new char[] { ',' });
            if (replyMsg != null && replyMsg.Length > 2)
            {
              StringTo.Int(replyMsg[2], ref cn0);
            }
            controller.UpdateSNRMask(cn0, isSet);
            return;
          }
          // Unlike the other masks, the precision is read from the second field (index 1) of the
          // second reply line. The controller is updated with 0 if that field is absent.
          if (reply.Response.ToUpper().Contains("NMEAPRECISION"))
          {
            string[] replyMsg = null;
            int precision = 0;
            if (reply.NmrLine > 1)
              replyMsg = reply.GetLine(1).Split(new char[] { ',' });
            if (replyMsg != null && replyMsg.Length >= 2)
              StringTo.Int(replyMsg[1], ref precision);
            controller.UpdatePrecision(precision, isSet);
            return;
          }

          if (reply.Response.ToUpper().Contains("PPSPARAMETERS"))
          {
            string msg = reply.GetLine(1);
            controller.UpdatePPSParams(msg, isSet);
          }
          // Needs at least five fields, holding FDE, HPE and VPE in positions 2 to 4. If any one
          // of them fails to parse, the buffer keeps its old RAIM levels.
          if (reply.Response.ToUpper().Contains("RAIMLEVELS"))
          {
            String[] replyMsg = null;
            int fdeLevel = 0;
            int hpeLevel = 0;
            int vpeLevel = 0;
            if (reply.NmrLine > 1)
              replyMsg = reply.GetLine(1).Split(new char[] { ',' });
            if (replyMsg != null && replyMsg.Length > 4)
            {
              try
              {
                fdeLevel = int.Parse(replyMsg[2]);
                hpeLevel = int.Parse(replyMsg[3]);
                vpeLevel = int.Parse(replyMsg[4]);
                pvtBuffer.UpdateRAIMLevels(fdeLevel, hpeLevel, vpeLevel);
              }
              catch (Exception)
              { }
            }
          }
          // The resolver is set to null so the XML loader fetches no external resources. The "sep"
          // prefix is bound to whatever namespace the root element uses, so the XPath queries
          // match it.
          if (reply.Response.ToUpper().Contains("IDENTIFICATION") &&
               reply.IsXML)
          {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(reply.GetXML());
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
            nsmgr.AddNamespace("sep", xmlDoc.DocumentElement.NamespaceURI);
            //Process works down from sep:IdentificationReply to //sep:hwplatform@serial_number etc.
            XmlNode node = xmlDoc.SelectSingleNode("//sep:hwplatform/@serialnr", nsmgr);
            if (node != null)
            {
              module.SerialNumber = node.Value;
            }
            // The product attribute is preferred, with the name attribute as a fallback.
            node = xmlDoc.SelectSingleNode("//sep:hwplatform/@product", nsmgr);
            if (node == null)
              node = xmlDoc.SelectSingleNode("//sep:hwplatform/@name", nsmgr);
            if (node != null)
            {
              string prod = node.Value;
              // The checks must run from most specific to least. "asterx2eh" also contains
              // "asterx2e" and "asterx2", so testing a shorter name first would label an AsteRx2eH
              // as AsteRx2e.
              if (prod.ToLower().Contains("asterx2eh") || prod.ToLower().Contains("ssrc2"))
              {
                module.DisplayName = "AsteRx2eH";
              }
              else if (prod.ToLower().Contains("asterx2e") || prod.ToLower().Contains("ssrc1"))
              {
                module.DisplayName = "AsteRx2e";
              }
              else if (prod.ToLower().Contains("asterx2"))
              {
                module.DisplayName = "AsteRx2";
              }
              else
              {
                module.DisplayName = prod;
              }
            }
            node = xmlDoc.SelectSingleNode("//sep:firmware/@version", nsmgr);
            if (node != null)
            {
              module.FirmwareVersion = node.Value;
            }
            node = xmlDoc.SelectSingleNode("//sep:firmware/sep:bootloader/@version", nsmgr);
            if (node != null)
            {
              module.BootloaderVersion = node.Value;
            }
          }
          // Reads root/receivers/rtk_rover. An element with no val attribute reports "0", and no
          // rtk_rover element leaves the controller unchanged. A missing receivers element throws,
          // and the catch then skips the NMEAOUTPUT scan.
          if (reply.Response.ToUpper().Contains("PERMISSIONS") &&
               reply.IsXML)
          {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(reply.GetXML());
            XmlElement rootNode = doc.DocumentElement;
            XmlElement receiversNode = rootNode["receivers"];
            XmlElement rtkRoverNode = receiversNode["rtk_rover"];
            if (rtkRoverNode != null)
            {
              if (rtkRoverNode.HasAttribute("val"))
              {
                string value = rtkRoverNode.GetAttribute("val");
                controller.UpdateRTKEnabled(value);
              }
              else
                controller.UpdateRTKEnabled("0");
            }
          }

          //LBAS1PPPCONFIG, ULTRA
          //LBAS1PPPCONFIG, APEX
          //LBAS1PPPCONFIG, AUTO
          if (pppTypeSupported == true &&
               reply.Response.ToUpper().Contains("LBAS1PPPCONFIG") &&
               (reply.NmrLine > 1))
          {
            String configLine = reply.GetLine(1).Trim();
            char[] splitter = { ',' };
            String[] msgParts = configLine.Split(splitter);
            if (msgParts.Length >= 2)
            {
              // Matching ignores case. Any other value, AUTO included, is reported as
              // PPPSolutionType.None.
              PPPSolutionType pppType = PPPSolutionType.None;
              String sType = msgParts[1].Trim();
              if (String.Compare(sType, "ULTRA", true) == 0)
              {
                pppType = PPPSolutionType.Ultra;
              }
              else if (String.Compare(sType, "APEX", true) == 0)
              {
                pppType = PPPSolutionType.Apex;
              }
              controller.UpdatePPPType(pppType, isSet);
            }
          }

          //Lines starting with NMEAOUTPUT carry the port output settings
          String nmeaTag = "NMEAOUTPUT";
          // Scans every reply line, the first one included. Each line that starts with NMEAOUTPUT
          // after trimming is sent on, so several port settings can be reported from one reply.
          for (int rpyLine = 0; rpyLine < maxLines; rpyLine++)
          {
            string replyLine = reply.GetLine(rpyLine);
            if ((replyLine.Length > nmeaTag.Length) &&
                 (replyLine.Trim().ToUpper().StartsWith(nmeaTag)))
            {
              controller.UpdatePorts(replyLine.Trim(), isSet);
            }
          }
        }
        catch (Exception)
        {
          string strReply = reply.Response + Environment.NewLine;
          for (int lneIdx = 0; lneIdx < reply.NmrLine; lneIdx++)
          {
            strReply += reply.GetLine(lneIdx) + Environment.NewLine;
          }
        }
      }

      //Deal with a measurement and almanc messages
      MeasEpoch measEpoch = info as MeasEpoch;
      if (null != measEpoch)
      {
        ProcessMeasurement(measEpoch);
      }

      PVTCartesian pvtCart = (info as PVTCartesian);
      if (null != pvtCart)
      {
        // The end-of-segment flag is captured before the new PVT is stored. A position is
        // published directly only when neither the previous PVT nor this one carries an end
        // marker. Otherwise the position waits for EndOfPVT.
        bool inEndSegment = pvtBuffer.PreviousHadEnd;
        pvtBuffer.PVT = pvtCart;
        if (!inEndSegment && !pvtBuffer.HasEnd)
        {
          Position pos = pvtCart.GetPosition();
          if (null != pos)
          {
            if (this.OutputLorlerixPositionService)
            {
              ConvertRawPositionToLorlerixServiceAndConstellation(pos);
            }
            observation.UpdatePosition(pos);
          }
        }
      }
      //Manage navigation messages
      GPSNav navMsg = (info as GPSNav);
      if (null != navMsg)
      {
        IGPSEphemeride eph = navMsg.GetEphemeride();
        observation.UpdateEphemeris(eph);
      }
      GloNav gloMsg = (info as GloNav);
      if (null != gloMsg)
      {
        IGlonassEphemeride geph = gloMsg.GetGlonassEphemeride();
        observation.UpdateGlonassEphemeris(geph);
      }
      GPSAlm almMsg = (info as GPSAlm);
      if (null != almMsg)
      {
        IAlmanacGPSSV alm = almMsg.GetGPSAlmanac();
        observation.UpdateAlmanac(alm);
      }
      GloAlm gloAlmMsg = (info as GloAlm);
      if (null != gloAlmMsg)
      {
        IAlmanacGlonassSV galm = gloAlmMsg.GetGlonassAlmanac();
        observation.UpdateAlmanac(galm);
      }
      GPSIono ionoMsg = (info as GPSIono);
      if (null != ionoMsg)
      {
        // Iono and UTC parameters are passed to UpdateAlmanac, the same as the almanacs.
        var iono = ionoMsg.GetIono();
        observation.UpdateAlmanac(iono);
      }
      GPSUtc utcMsg = (info as GPSUtc);
      if (null != utcMsg)
      {
        var utc = utcMsg.GetUTC();
        observation.UpdateAlmanac(utc);
      }
      PosCovCartesian covCart = (info as PosCovCartesian);
      if (null != covCart)
      {
        pvtBuffer.PosCov = covCart;
      }
      PosCovGeodetic covGeo = (info as PosCovGeodetic);

      DOP dop = (info as DOP);
      if (null != dop)
      {
        pvtBuffer.DOP = dop;
      }

      PVTResiduals resids = (info as PVTResiduals);
      if (null != resids)
      {
        pvtBuffer.Resids = resids;
      }

      PVTSatCartesian sats = (info as PVTSatCartesian);
      if (null != sats)
      {
        // Kept for the constellation decision in
        // ConvertRawPositionToLorlerixServiceAndConstellation. Any SV that is not GPS is put in
        // the GLONASS list.
        this.lastSatCart = sats;

        List<int> gpsPRNsUsed = new List<int>();
        List<int> gloPRNsUsed = new List<int>();
        foreach (PVTSatCartesian.SV svInfo in sats.SVInfo)
        {
          if (svInfo.constellation == SVConstellation.GPS)
          {
            gpsPRNsUsed.Add(svInfo.svID);
          }
          else
          {
            gloPRNsUsed.Add(svInfo.svID);
          }
        }
        observation.UpdateSVUsage(gpsPRNsUsed, gloPRNsUsed);
      }

      RAIMStatistics raim = (info as RAIMStatistics);
      if (null != raim)
      {
        pvtBuffer.Raim = raim;
      }

      BaseVectorCart baseVectorCart = (info as BaseVectorCart);
      if (null != baseVectorCart)
      {
        pvtBuffer.BaseVector = baseVectorCart;
      }

      EndOfPVT end = info as EndOfPVT;
      if (null != end)
      {
        pvtBuffer.EndOf = end;
        // The buffer builds a position from the blocks gathered since the last reset. Reset runs
        // even when no position comes out, so the next epoch starts empty.
        Position pos = pvtBuffer.GeneratePosition();
        if (null != pos)
        {
          if (this.OutputLorlerixPositionService)
          {
            ConvertRawPositionToLorlerixServiceAndConstellation(pos);
          }
          observation.UpdatePosition(pos);
        }
        pvtBuffer.Reset();
      }
      return;
    }

    /// <summary>
    /// Only ever assigned, never cleared. Once one PVTSatCartesian has arrived, the residuals
    /// fallback is no longer used.
    /// </summary>
    private PVTSatCartesian lastSatCart;
    private PVTInfoBuffer pvtBuffer;

    /// <summary>
    /// Fills the GPS and GLONASS measurement sets from the epoch. It then adds every almanac SV
    /// predicted above 0.5 degrees elevation at the epoch's GPS time, as seen from the
    /// observation's current position. For example an SV at 0.3 degrees is left out and one at 0.6
    /// degrees is added. The GPS set's time is used for the GLONASS predictions too.
    /// </summary>
    private void ProcessMeasurement(MeasEpoch epoch)
    {
      //Add the SVs in view, calculated from the almanac, to the measurement sets
      GPSMeasSet meas = new GPSMeasSet();
      GlonassMeasSet gloMeas = new GlonassMeasSet();
      epoch.GetMeasSet(meas);
      epoch.GetGlonassMeasSet(gloMeas);

      GPSTime currEpochTime = meas.Time;

      //Use the most recent almanac we have available
      Geog position = observation.Position.Geog;
      FlatEarth flat = new FlatEarth(position);
      Degree mask = new Degree(0.5);
      IAlmanac alm = observation.Almanac;

      foreach (IAlmanacGPSSV sv in alm.SV)
      {
        ECEF pos = new ECEF();
        if (sv.CalculatePosn(currEpochTime, pos))
        {
          Grid grid = new Grid();
          flat.ECEFToGrid(pos, grid);
          Grid.Delta diff = grid - flat.GridOrigin;
          Angle el = diff.Elevation;
          Angle az = diff.Azimuth;
          if (el.AsDegree > mask)
          {
            meas.AddSV(sv.PRN, el, az);
          }
        }
      }

      foreach (IAlmanacGlonassSV sv in alm.GloSV)
      {
        ECEF pos = new ECEF();
        if (sv.CalculatePosn(currEpochTime, pos))
        {
          Grid grid = new Grid();
          flat.ECEFToGrid(pos, grid);
          Grid.Delta diff = grid - flat.GridOrigin;
          Angle el = diff.Elevation;
          Angle az = diff.Azimuth;
          if (el.AsDegree > mask)
          {
            gloMeas.AddSV(sv.Slot, el, az);
          }
        }
      }

      observation.UpdateMeas(meas, gloMeas);
    }

    /// <summary>
    /// Override the top level position's service type and constellation, from the fix mode,
    /// the PPP solution type and the satellites used
    /// </summary>
    /// <param name="position">The position to update</param>
    public void ConvertRawPositionToLorlerixServiceAndConstellation(IPosition position)
    {
      //Look at the satellites used, or else the residuals, to determine if this comprises both constellations or not.
      bool gloPVT = false;
      bool gpsPVT = false;
      if (null != this.lastSatCart)
      {
        foreach (PVTSatCartesian.SV svInfo in this.lastSatCart.SVInfo)
        {
          if (svInfo.constellation == SVConstellation.GPS)
          {
            gpsPVT = true;
          }
          else if (svInfo.constellation == SVConstellation.Glonass)
          {
            gloPVT = true;
          }
        }
      }
      else if (null != pvtBuffer.Resids)
      {
        foreach (PVTResiduals.Type1SubBlock resid in pvtBuffer.Resids.Resids)
        {
          if ((resid.TypeOfSignal == SignalType.GLO_L1CA) ||
               (resid.TypeOfSignal == SignalType.GLO_L1P))
          {
            gloPVT = true;
          }
          else if ((resid.TypeOfSignal == SignalType.GPS_L1CA) ||
                    (resid.TypeOfSignal == SignalType.GPS_L2PY))
          {
            gpsPVT = true;
          }
        }
      }

      switch (position.FixInfo.Mode)
      {
        case PositionMode.StandAlone:
          position.FixInfo.Service = PositionService.Unknown;
          position.FixInfo.Constellation = PositionConstellation.NotApplicable;
          break;
        case PositionMode.Differential:
          position.FixInfo.Service = PositionService.Unknown;
          position.FixInfo.Constellation = PositionConstellation.NotApplicable;
          break;
        case PositionMode.SBAS:
          position.FixInfo.Service = (gloPVT) ? PositionService.Glonass : PositionService.Standard;
          position.FixInfo.Constellation = PositionConstellation.NotApplicable;
          break;
        case PositionMode.Precise:
          // For example, a Precise fix with Apex configured, built from GPS and GLONASS SVs, gets
          // the Apex2 service and the GPSGlonass constellation.
          switch (this.controller.PPPType.Value)
          {
            case PPPSolutionType.Apex:
              position.FixInfo.Service = (gloPVT) ? PositionService.Apex2 : PositionService.Apex;
              break;
            case PPPSolutionType.Ultra:
              position.FixInfo.Service = (gloPVT) ? PositionService.Ultra2 : PositionService.Ultra;
              break;
            case PPPSolutionType.None:
              position.FixInfo.Service = PositionService.Invalid;
              break;
            // Only logs a warning, so the service keeps its earlier value while the constellation
            // is still set below.
            case PPPSolutionType.Auto:
              //Device will've already been through autoselect if it has got this far, so be more 
              //paneful about it
              AsteRxApp.Log("Error generating extended service", "Controller not configured for solution type", EventType.WARN);
              break;
            default:
              break;
          }
          if (gloPVT && gpsPVT)
          {
            position.FixInfo.Constellation = PositionConstellation.GPSGlonass;
          }
          else if (gpsPVT)
          {
            position.FixInfo.Constellation = PositionConstellation.GPSOnly;
          }
          else if (gloPVT)
          {
            position.FixInfo.Constellation = PositionConstellation.GlonassOnly;
          }
          else
          {
            position.FixInfo.Constellation = PositionConstellation.NotApplicable;
          }
          break;
        case PositionMode.RTK:
        case PositionMode.Float:
          position.FixInfo.Service = PositionService.Unknown;
          position.FixInfo.Constellation = PositionConstellation.NotApplicable;
          break;
        default:
          // For an unknown mode, only the service is set, to Invalid. The constellation is left as
          // it was.
          AsteRxApp.Log("Error generating extended service", "Do not recognise fix mode " +
                position.FixInfo.Mode, EventType.ERROR);
          position.FixInfo.Service = PositionService.Invalid;
          break;
      }
    }
    #endregion

    /// <summary>
    /// Ask device for it's current ephemerides. We are not deal with one at a time cached values, just
    /// the whole caboondle in one go.
    /// </summary>
    public void RequestEphemerides()
    {
      asteRx.RequestEphemerides();
    }

    public void RequestAlmanac()
    {
      asteRx.RequestAlmanac();
    }

    /// <summary>
    /// Timer callbacks that run the repeats set up by PollAlmEph.
    /// </summary>
    void rtmfvcEphemeris(object sender, EventArgs args)
    {
      asteRx.RequestEphemerides();
    }


    void rtmfvcIono(object sender, EventArgs args)
    {
      asteRx.SendMessage(GPSIono.Query, "Request Iono", 0);
    }

    void rtmfvcAlmanac(object sender, EventArgs args)
    {
      asteRx.SendMessage(GPSAlm.Query, "Request Almanac", 0);
      asteRx.SendMessage(GloAlm.Query, "Request Glonass Almanac", 0);
    }

    #region IObsControl Members

    public void InitForQC()
    {
      asteRx.SetupForQC(this, EventArgs.Empty);
    }

    public void RequestGPSEphemeris(PRN prn)
    {
      // The PRN is ignored because all ephemerides are requested together.
      RequestEphemerides();
    }

    public void RequestGlonassEphemeris(Slot slot)
    {
      //Do nothing - the GNSS device requests all of the ephemeris at once.
    }


    #endregion

    public void Persist()
    {
      asteRx.Persist();
    }

    #region IGNSSDeviceController Members

    public IDeviceDirect DeviceDirect
    {
      get { return controlDeviceDirect; }
    }

    public IDevice Device
    {
      get { return controlDevice; }
      set { SetDevice(value); }
    }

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
    /// Assigns the data port to both the field and its wrapper, and stores the port name on
    /// AsteRxDevice. The two flags choose whether the data parser decodes SBF blocks, replies, or
    /// both.
    /// </summary>
    public void ConfigureDataDevice(IDevice dataDevice, string dataPort, bool handleSBF, bool handleReplies)
    {
      this.dataDevice = dataDevice;
      dataDeviceDirect.Device = dataDevice;
      AsteRxDevice.DataPort = dataPort;
      dataParser.DecodeSBF = handleSBF;
      dataParser.DecodeReplies = handleReplies;
    }

    public event ParserBlockHandler BlockOut
    {
      // Each subscriber is attached to both parsers, so it sees blocks from either port.
      add
      {
        controlParser.BlockOut += value;
        if (dataParser != null) dataParser.BlockOut += value;
      }
      remove
      {
        controlParser.BlockOut -= value;
        if (dataParser != null) dataParser.BlockOut -= value;
      }
    }

    public IModuleInformation Module
    {
      get { return module; }
      // Assignments are ignored, and the module information is only filled from identification
      // replies.
      set { }
    }

    public IControl Control
    {
      get { return controller; }
      set { }
    }

    IControlViewer IGNSSDevice.Control
    {
      get { return controller; }
    }

    public IPosition Position
    {
      get { return observation.Position; }
      set { }
    }

    public IObservation Observation
    {
      get { return observation; }
      set { }
    }

    Lorlerix.API.GNSSDevice.IControl IGNSSDeviceController.Control
    {
      get { return controller; }
    }


    public IWatchDog WatchDog
    {
      // No watchdog is provided, so callers always get null.
      get { return null; }
    }

    #endregion


    public AsteRxDevice AsteRxDevice
    {
      get { return asteRx; }
    }
  }
}
