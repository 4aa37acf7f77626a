/*
 * Keeps user settings, vessel shape dimensions and target entries as plain values that serialize
 * to and from XML elements through QuickXML. UserConfig does the file work: its path-based
 * constructor resets every field to built-in defaults, then tries to load the file and writes the
 * defaults back when the file is missing, corrupt or unreadable. After a successful read, Validate
 * clamps numeric ranges, shortens the identifier and rewrites "localhost" socket hosts. Changing
 * ReceiverType rebuilds the main socket parameters from the stored per-receiver default ports.
 * VesselShapeConfig and TargetConfig only copy, read and write their fields, with no validation.
 */
using System;
using System.Xml.Linq;
using IXMETRA;

namespace Dravonix.Work
{
    /// <summary>
    /// Settings that hold their values in fields behind plain properties; only ReceiverType has
    /// extra logic in its setter. Instances built from a path are tied to that file and the given
    /// file system, which Save uses.
    /// </summary>
    public class UserConfig : IUserConfig, IQuickXML
    {
        /// <summary>
        /// Builds a default configuration in memory only, with no file path or file system
        /// attached.
        /// </summary>
        public UserConfig()
        {
            Reset();
        }

        /// <summary>
        /// Reset must run before the read, because ReadContentFrom fills the four existing
        /// IOSystemParam objects in place rather than creating them. If the result matches none of
        /// the four handled cases, the instance keeps the defaults and nothing is written.
        /// </summary>
        public UserConfig(string configPath, IFileSystem fileSystem)
        {
            this.configPath = configPath;
            this.fileSystem = fileSystem;

            Reset();
            XDocument doc;

            OpenResult result = fileSystem.OpenXMLFile(configPath, out doc);

            if (result == OpenResult.Success)
            {
                // A partial read can leave some fields changed before the failure, so the defaults
                // are restored before they are written over the bad file.
                if (!ReadContentFrom(doc.Root, false))
                {
                    Reset();

                    XDocument newDoc = WriteToXDoc();
                    fileSystem.WriteXMLFile(configPath, newDoc);
                }
            }
            else if (result == OpenResult.NotFound)
            {
                // No file yet, so the defaults from Reset become the first saved file.
                XDocument newDoc = WriteToXDoc();
                fileSystem.WriteXMLFile(configPath, newDoc);
            }
            else if (result == OpenResult.NoPermission)
            {
                // do nothing - seems to work
            }
            else if (result == OpenResult.Corrupt)
            {
                // A corrupt file is replaced with defaults, losing whatever it held.
                XDocument newDoc = WriteToXDoc();
                fileSystem.WriteXMLFile(configPath, newDoc);
            }
        }

        /// <summary>
        /// Copies values only; the new instance has no path or file system unless they are set
        /// elsewhere.
        /// </summary>
        public UserConfig(IUserConfig cfg)
        {
            Copy(cfg);
        }

        /// <summary>
        /// Assigns the receiver type straight to its field instead of through SetRxType, so the
        /// copied IO parameters are kept as they are and not rebuilt from default ports. The path
        /// and file system are not copied. The IOSystemParam objects are assigned by reference.
        /// </summary>
        public void Copy(IUserConfig cfg)
        {
            this.ident = cfg.Identifier;
            this.rxType = cfg.ReceiverType;
            this.defaultPortLD5 = cfg.DefaultPortLD5;
            this.defaultPortLD6 = cfg.DefaultPortLD6;
            this.defaultPortLD7 = cfg.DefaultPortLD7;
            this.defaultPortLD7LBand = cfg.DefaultPortLD7LBand;
            this.ioParam = cfg.IOParam;
            this.ioParamHeading = cfg.IOParamHeading;
            this.ioParamRTCM = cfg.IOParamRTCM;
            this.ioParamLBand = cfg.IOParamLBand;
            this.headingInputEnabled = cfg.HeadingInputEnabled;
            this.headingInputType = cfg.HeadingInputType;
            this.headingSource = cfg.HeadingSourceLD6;
            this.headingMaxAge = cfg.HeadingInputMaxAge;
            this.headingCorrection = cfg.HeadingCorrection;
            this.outSDMode = cfg.OutSDMode;
            this.inSDMode = cfg.InSDMode;
            this.isNightMode = cfg.IsNightMode;
            this.vesselMinSpeed = cfg.VesselMinSpeed;
            this.vesselMaxSpeed = cfg.VesselMaxSpeed;
            this.bubbleTrailLength = cfg.BubbleTrailLength;
            this.bubbleTrailInterval = cfg.BubbleTrailInterval;
            this.bubbleTrailScaleRadius = cfg.BubbleTrailScaleRadius;
        }

        /// <summary>
        /// Builds a document whose root element is named by rootName, fills it from the current
        /// fields, saves it to configPath and also returns it to the caller.
        /// </summary>
        XDocument WriteToXDoc()
        {
            XDocument doc = QuickXML.CreateDocument(rootName);
            WriteContentTo(doc.Root);

            fileSystem.WriteXMLFile(configPath, doc);
            return doc;
        }

        /// <summary>
        /// Sets every field to its built-in default; headingSource is not set here and keeps its
        /// existing value. The fallback values passed in ReadContentFrom repeat these numbers, so
        /// both need changing together.
        /// </summary>
        void Reset()
        {
            ident = "VER1";
            rxType = ReceiverType.LD5;
            defaultPortLD5 = 9011;
            defaultPortLD6 = 5601;
            defaultPortLD7 = 9011;
            defaultPortLD7LBand = 9003;
            // All four connections start as client sockets on the same host and differ only by
            // port; the main port equals the LD5 default port.
            ioParam = IOSystemParam.CreateClientSocket("192.168.2.5", 9011);
            ioParamHeading = IOSystemParam.CreateClientSocket("192.168.2.5", 9061);
            ioParamRTCM = IOSystemParam.CreateClientSocket("192.168.2.5", 9001);
            ioParamLBand = IOSystemParam.CreateClientSocket("192.168.2.5", 9003);

            headingInputEnabled = false;
            headingInputType = HeadingType.HDT;
            headingMaxAge = 30.0;
            headingCorrection = 0.0;

            vesselMinSpeed = 0.1;
            vesselMaxSpeed = 1.0;
            bubbleTrailInterval = 5.0;
            bubbleTrailLength = 5;
            inSDMode = OutputSDMode.OneSD;
            outSDMode = OutputSDMode.OneSD;
            isNightMode = false;
            bubbleTrailScaleRadius = 20.0;
        }

        /// <summary>
        /// Writes the current fields to configPath through WriteToXDoc, which also writes the file
        /// itself.
        /// </summary>
        public void Save()
        {
            XDocument doc = WriteToXDoc();

            fileSystem.WriteXMLFile(configPath, doc);
        }

        /// <summary>
        /// Returns true only when every step succeeded and Validate has run. On any exception it
        /// rethrows if throwIfFails is set and otherwise returns false. Fields read before the
        /// failure keep their new values, and Validate is skipped.
        /// </summary>
        public bool ReadContentFrom(XElement element, bool throwIfFails)
        {
            try
            {
                QuickXML rd = QuickXML.Reader(element);

                XElement subElement;
                // The IO sub-elements are looked up with the flag set to true, while scalar values
                // below pass false together with a fallback value.
                subElement = rd.FindSingle(element, "IOParam", true);
                ioParam.ReadFrom(subElement, true);
                subElement = rd.FindSingle(element, "IOParamHeading", true);
                ioParamHeading.ReadFrom(subElement, true);
                subElement = rd.FindSingle(element, "IOParamRTCM", true);
                ioParamRTCM.ReadFrom(subElement, true);
                subElement = rd.FindSingle(element, "IOParamLBand", true);
                ioParamLBand.ReadFrom(subElement, true);

                rd.GetBoolValue(element, "HeadingEnabled", false, out headingInputEnabled, false);
                rd.GetEnumValue<HeadingType>(element, "HeadingType", false, out headingInputType, HeadingType.HDT);
                rd.GetEnumValue<HeadingSourceLocation>(element, "HeadingSourceLD6", false, out headingSource, HeadingSourceLocation.External);
                rd.GetRealValue(element, "HeadingMaxAge", false, out headingMaxAge, 30.0);
                rd.GetRealValue(element, "HeadingCorrection", false, out headingCorrection, 0.0);

                rd.GetEnumValue<OutputSDMode>(element, "InSDMode", false, out inSDMode, OutputSDMode.OneSD);
                rd.GetEnumValue<OutputSDMode>(element, "OutSDMode", false, out outSDMode, OutputSDMode.OneSD);
                rd.GetBoolValue(element, "IsNightMode", false, out isNightMode, false);
                rd.GetRealValue(element, "VesselMinSpeed", false, out vesselMinSpeed, 0.1);
                rd.GetRealValue(element, "VesselMaxSpeed", false, out vesselMaxSpeed, 1.0);
                rd.GetRealValue(element, "BubbleTrailInterval", false, out bubbleTrailInterval, 5.0);
                rd.GetIntValue(element, "BubbleTrailLength", false, out bubbleTrailLength, 5);
                rd.GetRealValue(element, "BubbleTrailScaleRadius", false, out bubbleTrailScaleRadius, 20.0);

                // Unlike the other values, the identifier is read with no fallback argument.
                rd.GetStringValue(element, "Identifier", false, out ident);
                rd.GetEnumValue<ReceiverType>(element, "ReceiverType", false, out rxType, ReceiverType.LD5);
                rd.GetIntValue(element, "DefaultPortLD5", false, out defaultPortLD5, 9011);
                rd.GetIntValue(element, "DefaultPortLD6", false, out defaultPortLD6, 5601);
                rd.GetIntValue(element, "DefaultPortLD7", false, out defaultPortLD7, 9011);
                rd.GetIntValue(element, "DefaultPortLD7LBand", false, out defaultPortLD7LBand, 9003);

                // Clamping runs after every value is in place, so out-of-range numbers in the file
                // are corrected before the caller sees them.
                Validate();
            }
            catch (Exception e)
            {
                if (throwIfFails)
                    throw e;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Brings loaded values into fixed ranges by clamping them, never rejecting them. For
        /// example, a BubbleTrailLength of 150 becomes 100 and a HeadingMaxAge of -5 becomes 0.
        /// headingCorrection, the ports and the enum values are left as read.
        /// </summary>
        void Validate()
        {
            // A 12-character identifier keeps only its first 10 characters; null or empty
            // identifiers are left as they are.
            if (!string.IsNullOrEmpty(ident) && ident.Length > 10)
            {
                ident = ident.Substring(0, 10);
            }

            ValidateReal(0, 1000, ref headingMaxAge);
            ValidateReal(0, 100, ref vesselMinSpeed);
            ValidateReal(0, 200, ref vesselMaxSpeed);
            ValidateReal(0, 60, ref bubbleTrailInterval);
            ValidateReal(0.1, 1000, ref bubbleTrailScaleRadius);

            // Integer counterpart of ValidateReal, keeping the trail length in 0 to 100.
            if (bubbleTrailLength < 0)
                bubbleTrailLength = 0;
            else if (bubbleTrailLength > 100)
                bubbleTrailLength = 100;

            // Each parameter is passed by ref because ValidateIOParam may replace the object
            // instead of changing it.
            ValidateIOParam(ref this.ioParam);
            ValidateIOParam(ref this.ioParamHeading);
            ValidateIOParam(ref this.ioParamLBand);
            ValidateIOParam(ref this.ioParamRTCM);
        }

        /// <summary>
        /// Clamps value into the inclusive range min to max, writing the bound back through ref.
        /// For example, min 0.1 and max 1000 turn 0.05 into 0.1 and 2500 into 1000, while 20 stays
        /// unchanged.
        /// </summary>
        void ValidateReal(double min, double max, ref double value)
        {
            if (value < min)
                value = min;
            else if (value > max)
                value = max;
        }

        void ValidateIOParam(ref IOSystemParam param)
        {
            if (param.Type == IOSystemType.ClientSocket && !string.IsNullOrEmpty(param.SocketHost) && param.SocketHost.ToLower() == "localhost")
                param = IOSystemParam.CreateClientSocket("127.0.0.1", param.SocketPort);
        }

        /// <summary>
        /// Writes one child per setting under element, using the same tag names that
        /// ReadContentFrom looks for. The order is the same in both, although the reader finds
        /// values by name.
        /// </summary>
        public void WriteContentTo(XElement element)
        {
            QuickXML wr = QuickXML.Writer(element);
            XElement subElement;

            subElement = wr.AddTag(element, "IOParam");
            ioParam.WriteTo(subElement);
            subElement = wr.AddTag(element, "IOParamHeading");
            ioParamHeading.WriteTo(subElement);
            subElement = wr.AddTag(element, "IOParamRTCM");
            ioParamRTCM.WriteTo(subElement);
            subElement = wr.AddTag(element, "IOParamLBand");
            ioParamLBand.WriteTo(subElement);

            wr.AddBoolTag(element, "HeadingEnabled", headingInputEnabled);
            wr.AddEnumTag<HeadingType>(element, "HeadingType", headingInputType);
            wr.AddEnumTag<HeadingSourceLocation>(element, "HeadingSourceLD6", headingSource);
            wr.AddRealTag(element, "HeadingMaxAge", headingMaxAge);
            wr.AddRealTag(element, "HeadingCorrection", headingCorrection);

            wr.AddEnumTag<OutputSDMode>(element, "InSDMode", inSDMode);
            wr.AddEnumTag<OutputSDMode>(element, "OutSDMode", outSDMode);
            wr.AddBoolTag(element, "IsNightMode", isNightMode);
            wr.AddRealTag(element, "VesselMinSpeed", vesselMinSpeed);
            wr.AddRealTag(element, "VesselMaxSpeed", vesselMaxSpeed);
            wr.AddRealTag(element, "BubbleTrailInterval", bubbleTrailInterval);
            wr.AddIntTag(element, "BubbleTrailLength", bubbleTrailLength);
            wr.AddRealTag(element, "BubbleTrailScaleRadius", bubbleTrailScaleRadius);

            wr.AddStringTag(element, "Identifier", ident);
            wr.AddEnumTag<ReceiverType>(element, "ReceiverType", rxType);
            wr.AddIntTag(element, "DefaultPortLD5", defaultPortLD5);
            wr.AddIntTag(element, "DefaultPortLD6", defaultPortLD6);
            wr.AddIntTag(element, "DefaultPortLD7", defaultPortLD7);
            wr.AddIntTag(element, "DefaultPortLD7LBand", defaultPortLD7LBand);
        }

        /// <summary>
        /// Plain setters: replacing an IO parameter here skips the localhost rewrite, which only
        /// runs during a file read.
        /// </summary>
        public IOSystemParam IOParam { get { return ioParam; } set { ioParam = value; } }
        public IOSystemParam IOParamHeading { get { return ioParamHeading; } set { ioParamHeading = value; } }
        public IOSystemParam IOParamRTCM { get { return ioParamRTCM; } set { ioParamRTCM = value; } }

        public bool HeadingInputEnabled { get { return headingInputEnabled; } set { headingInputEnabled = value; } }
        public HeadingType HeadingInputType { get { return headingInputType; } set { headingInputType = value; } }
        public HeadingSourceLocation HeadingSourceLD6 { get { return headingSource; } set { headingSource = value; } }
        public double HeadingInputMaxAge { get { return headingMaxAge; } set { headingMaxAge = value; } }
        public double HeadingCorrection { get { return headingCorrection; } set { headingCorrection = value; } }

        public OutputSDMode OutSDMode { get { return outSDMode; } set { outSDMode = value; } }
        public OutputSDMode InSDMode { get { return inSDMode; } set { inSDMode = value; } }
        public bool IsNightMode { get { return isNightMode; } set { isNightMode = value; } }
        public IOSystemParam IOParamLBand { get { return ioParamLBand; } set { ioParamLBand = value; } }

        public double VesselMinSpeed { get { return vesselMinSpeed; } set { vesselMinSpeed = value; } }
        public double VesselMaxSpeed { get { return vesselMaxSpeed; } set { vesselMaxSpeed = value; } }
        public double BubbleTrailInterval { get { return bubbleTrailInterval; } set { bubbleTrailInterval = value; } }
        public int BubbleTrailLength { get { return bubbleTrailLength; } set { bubbleTrailLength = value; } }

        public double BubbleTrailScaleRadius { get { return bubbleTrailScaleRadius; } set { bubbleTrailScaleRadius = value; } }

        public string Identifier { get { return ident; } set { ident = value; } }

        /// <summary>
        /// Only this setter does more than store a value: a change of receiver type also resets the
        /// connection ports.
        /// </summary>
        public ReceiverType ReceiverType { get { return rxType; } set { SetRxType(value); } }

        void SetRxType(ReceiverType value)
        {
            if (rxType == value)
                return;

            rxType = value;

            if (rxType == ReceiverType.LD5)
            {
                ioParam = IOSystemParam.CreateClientSocket(ioParam.SocketHost, defaultPortLD5);
            }
            else if (rxType == ReceiverType.LD6)
            {
                ioParam = IOSystemParam.CreateClientSocket(ioParam.SocketHost, defaultPortLD6);
            }
            else if (rxType == ReceiverType.LD7)
            {
                ioParam = IOSystemParam.CreateClientSocket(ioParam.SocketHost, defaultPortLD7);
                ioParamLBand = IOSystemParam.CreateClientSocket(ioParamLBand.SocketHost, defaultPortLD7LBand);
            }
        }

        /// <summary>
        /// Changing a default port does not touch the current IO parameters; it takes effect the
        /// next time ReceiverType changes to that receiver.
        /// </summary>
        public int DefaultPortLD5 { get { return defaultPortLD5; } set { defaultPortLD5 = value; } }
        public int DefaultPortLD6 { get { return defaultPortLD6; } set { defaultPortLD6 = value; } }
        public int DefaultPortLD7 { get { return defaultPortLD7; } set { defaultPortLD7 = value; } }
        public int DefaultPortLD7LBand { get { return defaultPortLD7LBand; } set { defaultPortLD7LBand = value; } }

        /// <summary>
        /// Name of the root element in the saved document, shared by all instances.
        /// </summary>
        static string rootName = "UserConfig";

        /// <summary>
        /// Created by Reset or taken from Copy; ReadContentFrom expects all four to be non-null,
        /// since it reads into them in place.
        /// </summary>
        IOSystemParam ioParam;
        IOSystemParam ioParamHeading;
        IOSystemParam ioParamRTCM;
        IOSystemParam ioParamLBand;

        bool headingInputEnabled;
        HeadingType headingInputType;
        HeadingSourceLocation headingSource;
        double headingMaxAge;
        double headingCorrection;

        OutputSDMode outSDMode;
        OutputSDMode inSDMode;
        bool isNightMode;

        double vesselMinSpeed;
        double vesselMaxSpeed;
        double bubbleTrailInterval;
        int bubbleTrailLength;
        double bubbleTrailScaleRadius;
        string ident;
        ReceiverType rxType;
        int defaultPortLD5;
        int defaultPortLD6;
        int defaultPortLD7;
        int defaultPortLD7LBand;
        string configPath;
        IFileSystem fileSystem;
    }

    /// <summary>
    /// Vessel dimensions with an integer identifier, serialized as three child tags.
    /// </summary>
    public class VesselShapeConfig : IVesselShapeConfig, IQuickXML
    {
        /// <summary>
        /// Length and width start at 10 while ident stays 0; a missing tag during a read falls back
        /// to 0.0 instead of these values.
        /// </summary>
        public VesselShapeConfig()
        {
            length = 10.0;
            width = 10.0;
        }

        public VesselShapeConfig(IVesselShapeConfig cfg)
        {
            Copy(cfg);
        }

        public void Copy(IVesselShapeConfig cfg)
        {
            ident = cfg.Ident;
            length = cfg.Length;
            width = cfg.Width;
        }

        public int Ident { get { return ident; } set { ident = value; } }
        public double Width { get { return width; } set { width = value; } }
        public double Length { get { return length; } set { length = value; } }

        /// <summary>
        /// Returns false, or rethrows when throwIfFails is set, if reading fails; values read
        /// before the failure stay assigned. The values are not range-checked.
        /// </summary>
        public bool ReadContentFrom(XElement element, bool throwIfFails)
        {
            try
            {
                QuickXML rd = QuickXML.Reader(element);

                rd.GetIntValue(element, "Ident", false, out ident, 0);
                rd.GetRealValue(element, "Length", false, out length, 0.0);
                rd.GetRealValue(element, "Width", false, out width, 0.0);
            }
            catch (Exception e)
            {
                if (throwIfFails)
                    throw e;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the tags that ReadContentFrom reads, under the same names.
        /// </summary>
        public void WriteContentTo(XElement element)
        {
            QuickXML wr = QuickXML.Writer(element);

            wr.AddIntTag(element, "Ident", ident);
            wr.AddRealTag(element, "Length", length);
            wr.AddRealTag(element, "Width", width);
        }

        int ident;
        double width;
        double length;
    }

    /// <summary>
    /// One target entry: an identifier, a name, a state and a latitude/longitude pair, with no
    /// range checks on any of them.
    /// </summary>
    public class TargetConfig : ITargetConfig, IQuickXML
    {
        /// <summary>
        /// Starts as a Blank target with an empty name at 0,0; ident is left at 0.
        /// </summary>
        public TargetConfig()
        {
            name = "";
            status = TargetState.Blank;
            latitude = 0.0;
            longitude =0.0;
        }

        public TargetConfig(ITargetConfig cfg)
        {
            Copy(cfg);
        }

        /// <summary>
        /// Copies every field from cfg, so a new TargetConfig built from another ends up with the
        /// same values.
        /// </summary>
        public void Copy(ITargetConfig cfg)
        {
            ident = cfg.Ident;
            name = cfg.Name;
            status = cfg.Status;
            latitude = cfg.Latitude;
            longitude = cfg.Longitude;
        }

        public int Ident { get { return ident; } set { ident = value; } }
        public string Name { get { return name; } set { name = value; } }
        public TargetState Status { get { return status; } set { status = value; } }
        public double Latitude { get { return latitude; } set { latitude = value; } }
        public double Longitude { get { return longitude; } set { longitude = value; } }

        /// <summary>
        /// Each missing tag falls back to the same value the default constructor uses. Any
        /// exception is rethrown when throwIfFails is set and otherwise yields false, leaving
        /// fields read so far changed.
        /// </summary>
        public bool ReadContentFrom(XElement element, bool throwIfFails)
        {
            try
            {
                QuickXML rd = QuickXML.Reader(element);

                rd.GetIntValue(element, "Ident", false, out ident, 0);
                rd.GetStringValue(element, "Name", false, out name, "");
                rd.GetEnumValue<TargetState>(element, "Status", false, out status, TargetState.Blank);
                rd.GetRealValue(element, "Latitude", false, out latitude, 0.0);
                rd.GetRealValue(element, "Longitude", false, out longitude, 0.0);
            }
            catch (Exception e)
            {
                if (throwIfFails)
                    throw e;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the five fields under the tag names that ReadContentFrom reads.
        /// </summary>
        public void WriteContentTo(XElement element)
        {
            QuickXML wr = QuickXML.Writer(element);

            wr.AddIntTag(element, "Ident", ident);
            wr.AddStringTag(element, "Name", name);
            wr.AddEnumTag<TargetState>(element, "Status", status);
            wr.AddRealTag(element, "Latitude", latitude);
            wr.AddRealTag(element, "Longitude", longitude);
        }

        int ident;
        string name;
        TargetState status;
        double latitude;
        double longitude;
    }
}
