/*
 * Holds display settings and red/amber status thresholds and stores them as an XML document
 * through an injected file system. The constructor that takes a path first resets every field to
 * built-in defaults and then tries to open the file. A good read keeps the loaded values. A failed
 * read, a missing file or a corrupt file falls back to defaults and writes a fresh document back.
 * Each read ends in Validate, which clamps numeric fields into fixed ranges instead of rejecting
 * them. Copy and the properties exchange values through ILorlerixConfig, and WriteContentTo writes
 * the same tag names that ReadContentFrom reads.
 */
using System;
using System.Xml.Linq;
using System.IO;
using IXMETRA;

namespace Dravonix.Work
{
    /// <summary>
    /// Implements ILorlerixConfig for value access and IQuickXML so the object can read and write
    /// itself as an XML element.
    /// </summary>
    public class LorlerixConfig : ILorlerixConfig, IQuickXML
    {
        /// <summary>
        /// Reset sets this to 5 and Validate clamps it to 0.1..100.
        /// </summary>
        double timeOut;
        /// <summary>
        /// Stays false after Reset; when a fresh file is written it comes from the marker-file
        /// check in GetIsLD6State, otherwise it comes from the IsLD6 tag.
        /// </summary>
        bool isLD6;
        WindowMode windowMode;
        UpdateMode updateMode;
        /// <summary>
        /// Validate clamps this to 0.01..600.
        /// </summary>
        double updateIntervalSeconds;
        ///<summary>Time, in miliseconds, to add to the update timer, for systems that don't update in time with their clocks</summary>
        int updateSyncDelay;
        /// <summary>
        /// Each CalcLimits holds three values, StandAlone, Differential and Precise; Validate only
        /// raises negative ones to 0 and sets no upper bound.
        /// </summary>
        CalcLimits latencyGraphScale;
        CalcLimits horizontalErrorGraphScale;
        ///<summary>Anything over this, shows red. ie for age, this is over x seconds, anything less than this is amber, ie we want less than...</summary>
        CalcLimits ageStatusToRed;
        ///<summary>Anything over this shows amber and anything less than this is green for eg age status</summary>
        CalcLimits ageStatusToAmber;
        /// <summary>
        /// Defaults are 6 for red and 4 for amber; both are clamped to 0..100 separately, and
        /// nothing keeps amber below red.
        /// </summary>
        double pdopStatusToRed;
        double pdopStatusToAmber;
        CalcLimits error2DToRed;
        CalcLimits error2DToAmber;
        /// <summary>
        /// Both default to 30 and are clamped to 0..1000 by the MaxHeadingError constant in
        /// Validate.
        /// </summary>
        double headingToRed;
        double headingToAmber;
        /// <summary>
        /// Both are clamped to 0..100; defaults are 0.3 and 20.
        /// </summary>
        double vesselMinSpeedMax;
        double vesselMaxSpeedMax;
        double lbandSignalToRed;
        double lbandSignalToAmber;
        /// <summary>
        /// These constants feed Reset and also act as the fallback values when the LBand tags are
        /// absent from the file.
        /// </summary>
        const double lbandSignalToRedDefault = 32.5;
        const double lbandSignalToAmberDefault = 36.5;
        /// <summary>
        /// Validate clamps this to 0..30.
        /// </summary>
        int vtgBufferLength;
        /// <summary>
        /// Validate clamps this to 1..10000; default 1000.
        /// </summary>
        double trackPlotMaxScaleRadius;
        bool useFallbackHeading; // VeriRDTK config includes this too, VV version not currently implemented
        bool disableSVRotation; // VeriRDTK config includes this too, VV version not currently implemented
        /// <summary>
        /// Defaults are 500 for the centre limit and 1000 for the outer limit; they are clamped to
        /// 1..1000 and 100..10000 respectively.
        /// </summary>
        double targetRangeDisplayCentreLimit; // keep in step with VeriRDTK
        double targetRangeDisplayOuterLimit; // keep in step with VeriRDTK
        bool useTargetMapAnimations;
        /// <summary>
        /// Also used as read fallbacks when the port tags are missing.
        /// </summary>
        const int defaultPortHeadingExternalDefault = 9061; // keep in step with VeriRDTK, but there is no editing capability and no XML load/save for these, as unlikely to be user-customized
        const int defaultPortHeadingInternalDefault = 9011; // keep in step with VeriRDTK
        /// <summary>
        /// Both ports are clamped to 0..20000 on read.
        /// </summary>
        int defaultPortHeadingExternal;
        int defaultPortHeadingInternal;
        /// <summary>
        /// Clamped to 10..200, 0..150 and 0..5 respectively, and exposed only through getters.
        /// </summary>
        double targetMapInnerRadiusPx; // keep in step with VeriRDTK, but there is no editing capability, and no XML load/save for these, as unlikely to be user-customized
        double targetMapOuterMarginPx; // keep in step with VeriRDTK
        double targetMapAnimationDuration; // keep in step with VeriRDTK

        /// <summary>
        /// Only the path-taking constructor sets configPath and fileSystem, and WriteToXDoc is only
        /// called from that constructor.
        /// </summary>
        string configPath;
        IFileSystem fileSystem;
        /// <summary>
        /// This is the root element name for newly created documents; ReadContentFrom does not
        /// check the root name of a loaded document.
        /// </summary>
        const string RootName = "LorlerixConfig";
        /// <summary>
        /// Only whether a file exists at this path matters; its contents are never read.
        /// </summary>
        const string LD6FilePath = @"C:\LD6NI";

        /// <summary>
        /// Gives pure defaults with no file access and isLD6 false.
        /// </summary>
        public LorlerixConfig() // default for in-house tests (new config objects and log scenarios)
        {
            Reset();
        }
        public LorlerixConfig(string configPath, IFileSystem fileSystem)
        {
            this.configPath = configPath;
            this.fileSystem = fileSystem;
            // Reset runs before the open so the NoPermission path keeps defaults. It also creates
            // the CalcLimits objects that ReadContentFrom fills in place.
            this.Reset();
            XDocument xDoc;
            OpenResult result = fileSystem.OpenXMLFile(configPath, out xDoc);
            switch (result)
            {
                case OpenResult.Success:
                    // Passing false makes a bad document return false instead of throwing. Fields
                    // read before the failure may already be overwritten, hence the second Reset.
                    if (!this.ReadContentFrom(xDoc.Root, false))
                    {
                        Reset();
                        // isLD6 is taken from the marker file so the rewritten document records
                        // the machine's state instead of the default false.
                        isLD6 = GetIsLD6State();
                        // WriteToXDoc writes the document to configPath itself, and the next line
                        // writes the same document to the same path again.
                        XDocument newXDoc = this.WriteToXDoc();
                        fileSystem.WriteXMLFile(configPath, newXDoc);
                        break;
                    }
                    break;
                // A missing file leaves the Reset defaults in place, and a new file is created
                // from them.
                case OpenResult.NotFound:
                    isLD6 = GetIsLD6State();
                    XDocument newXDoc2 = this.WriteToXDoc();
                    fileSystem.WriteXMLFile(configPath, newXDoc2);
                    break;
                // Nothing is written, and isLD6 stays false because GetIsLD6State is not
                // consulted.
                case OpenResult.NoPermission:
                    // Can't do anything, if we can't read the file. Pick Reasonable default values in getters
                    break;
                // Handled the same way as NotFound: defaults plus the marker check are written
                // over the unreadable file. Any result value without a case keeps the Reset
                // defaults.
                case OpenResult.Corrupt:
                    isLD6 = GetIsLD6State();
                    XDocument newXDoc3 = this.WriteToXDoc();
                    fileSystem.WriteXMLFile(configPath, newXDoc3);
                    break;
            }
        }

        /// <summary>
        /// Uses System.IO.File directly rather than the injected fileSystem, so IFileSystem test
        /// doubles do not affect the answer. File.Exists gives false for a directory or an
        /// inaccessible path.
        /// </summary>
        private static bool GetIsLD6State()
        {
            if (File.Exists(LD6FilePath))
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Replaces every field, including new CalcLimits instances, so references handed out
        /// earlier through the CalcLimits properties no longer belong to this object.
        /// </summary>
        private void Reset()
        {
            this.timeOut = 5;
            this.isLD6 = false;
            this.windowMode = WindowMode.NoBorder;
            this.updateMode = UpdateMode.Reactive;
            this.updateIntervalSeconds = 1;
            this.updateSyncDelay = 100;
            // Each limit is built from three literal numbers passed to the CalcLimits constructor.
            this.latencyGraphScale = new CalcLimits(360, 120, 120);
            this.horizontalErrorGraphScale = new CalcLimits(0.3d, 1d, 5d);
            this.ageStatusToRed = new CalcLimits(360, 120, 0);
            this.ageStatusToAmber = new CalcLimits(100, 60, 0);
            this.pdopStatusToRed = 6;
            this.pdopStatusToAmber = 4;
            this.error2DToRed = new CalcLimits(0.5, 1.5, 1.5);
            this.error2DToAmber = new CalcLimits(0.3, 1, 1);
            this.headingToRed = 30;
            this.headingToAmber = 30;
            this.lbandSignalToRed = lbandSignalToRedDefault;
            this.lbandSignalToAmber = lbandSignalToAmberDefault;
            this.vesselMinSpeedMax = 0.3; // Keep in step with VeriRDTK
            this.vesselMaxSpeedMax = 20; // Keep in step with VeriRDTK
            this.vtgBufferLength = 10;
            this.trackPlotMaxScaleRadius = 1000;
            this.useFallbackHeading = false;
            this.disableSVRotation = false;
            this.targetRangeDisplayCentreLimit = 500;
            this.targetRangeDisplayOuterLimit = 1000;
            this.useTargetMapAnimations = true;
            this.targetMapInnerRadiusPx = 60;
            this.targetMapOuterMarginPx = 15;
            this.targetMapAnimationDuration = 0.5;

            // Port defaults are assigned from the constants so Reset and the read fallbacks agree.
            this.defaultPortHeadingExternal = defaultPortHeadingExternalDefault;
            this.defaultPortHeadingInternal = defaultPortHeadingInternalDefault;
        }

        /// <summary>
        /// Takes every value from another config without validating it. configPath and fileSystem
        /// are not copied, so the copy keeps its own file binding.
        /// </summary>
        public void Copy(ILorlerixConfig cfg)
        {
            this.timeOut = cfg.TimeOut;
            this.isLD6 = cfg.IsLD6;
            this.windowMode = cfg.WindowMode;
            this.updateMode = cfg.UpdateMode;
            this.updateIntervalSeconds = cfg.UpdateIntervalSeconds;
            this.updateSyncDelay = cfg.UpdateSyncDelayMS;
            // Builds new CalcLimits from the source's limits so the two configs do not share
            // mutable limit objects; the remaining fields are plain values.
            this.latencyGraphScale = new CalcLimits(cfg.LatencyGraphScale);
            this.horizontalErrorGraphScale = new CalcLimits(cfg.HorizontalErrorGraphScale);
            this.ageStatusToRed = new CalcLimits(cfg.AgeStatusToRed);
            this.ageStatusToAmber = new CalcLimits(cfg.AgeStatusToAmber);
            this.pdopStatusToRed =cfg.PDOPStatusToRed;
            this.pdopStatusToAmber = cfg.PDOPStatusToAmber;
            this.error2DToRed = new CalcLimits(cfg.Error2DToRed);
            this.error2DToAmber = new CalcLimits(cfg.Error2DToAmber);
            this.headingToAmber = cfg.HeadingToAmber;
            this.headingToRed = cfg.HeadingToRed;
            this.lbandSignalToRed = cfg.LBandSignalToRed;
            this.lbandSignalToAmber = cfg.LBandSignalToAmber;
            this.vesselMinSpeedMax = cfg.VesselMinSpeedMax;
            this.vesselMaxSpeedMax = cfg.VesselMaxSpeedMax;
            this.vtgBufferLength = cfg.VTGBufferLength;
            this.trackPlotMaxScaleRadius = cfg.TrackPlotMaxScaleRadius;
            this.useFallbackHeading = cfg.UseFallbackHeading;
            this.disableSVRotation = cfg.DisableSVRotation;
            this.targetRangeDisplayCentreLimit = cfg.TargetRangeDisplayCentreLimit;
            this.targetRangeDisplayOuterLimit = cfg.TargetRangeDisplayOuterLimit;
            this.useTargetMapAnimations = cfg.UseTargetMapAnimations;
            this.targetMapInnerRadiusPx = cfg.TargetMapInnerRadiusPx;
            this.targetMapOuterMarginPx = cfg.TargetMapOuterMarginPx;
            this.targetMapAnimationDuration = cfg.TargetMapAnimationDuration;
            this.defaultPortHeadingExternal = cfg.DefaultPortHeadingExternal;
            this.defaultPortHeadingInternal = cfg.DefaultPortHeadingInternal;
        }

        // Keep in step with VeriRDTK, for some fields
        public bool ReadContentFrom(XElement element, bool throwIfFails)
        {
            try
            {
                // In each getter below, the boolean after the tag name marks the tag as required.
                // Calls passing false also give the value to use when the tag is absent.
                QuickXML q = QuickXML.Reader(element);

                // Values are written straight into the fields through out parameters, so a failure
                // partway leaves earlier fields already changed.
                q.GetRealValue(element, "TimeOut", true, out this.timeOut);
                q.GetBoolValue(element, "IsLD6", true, out this.isLD6);
                q.GetEnumValue<WindowMode>(element, "WindowMode", true, out this.windowMode);
                q.GetEnumValue<UpdateMode>(element, "UpdateMode", true, out this.updateMode);
                q.GetRealValue(element, "UpdateIntervalSeconds", true, out this.updateIntervalSeconds);
                q.GetIntValue(element, "UpdateSyncDelayMS", true, out this.updateSyncDelay);

                // FindSingle locates the named child, and CalcLimits.ReadContentFrom fills the
                // existing object in place. This relies on Reset having created the objects.
                XElement child = q.FindSingle(element, "LatencyGraphScale", true);
                latencyGraphScale.ReadContentFrom(child, true);
                child = q.FindSingle(element, "HorizontalErrorGraphScale", true);
                horizontalErrorGraphScale.ReadContentFrom(child, true);
                child = q.FindSingle(element, "AgeStatusToRed", true);
                ageStatusToRed.ReadContentFrom(child, true);
                child = q.FindSingle(element, "AgeStatusToAmber", true);
                ageStatusToAmber.ReadContentFrom(child, true);
                q.GetRealValue(element, "PDOPStatusToRed", true, out this.pdopStatusToRed);
                q.GetRealValue(element, "PDOPStatusToAmber", true, out this.pdopStatusToAmber);
                child = q.FindSingle(element, "Error2DToRed", true);
                error2DToRed.ReadContentFrom(child, true);
                child = q.FindSingle(element, "Error2DToAmber", true);
                error2DToAmber.ReadContentFrom(child, true);
                q.GetRealValue(element, "HeadingToRed", true, out this.headingToRed);
                q.GetRealValue(element, "HeadingToAmber", true, out this.headingToAmber);

                // Files written before these tags existed still load, taking the 32.5 and 36.5
                // defaults.
                q.GetRealValue(element, "LBandSignalToRed", false, out this.lbandSignalToRed, defValue: lbandSignalToRedDefault); //"NotRequired" is for backward compatability
                q.GetRealValue(element, "LBandSignalToAmber", false, out this.lbandSignalToAmber, defValue: lbandSignalToAmberDefault); //"NotRequired" is for backward compatability

                q.GetIntValue(element, "VTGBufferLength", true, out this.vtgBufferLength);
                q.GetRealValue(element, "TrackPlotMaxScaleRadius", true, out this.trackPlotMaxScaleRadius);

                q.GetRealValue(element, "VesselMinSpeedMax", true, out this.vesselMinSpeedMax);
                q.GetRealValue(element, "VesselMaxSpeedMax", true, out this.vesselMaxSpeedMax);
                q.GetBoolValue(element, "UseFallbackHeading", true, out this.useFallbackHeading);
                q.GetBoolValue(element, "DisableSVRotation", true, out this.disableSVRotation);
                q.GetRealValue(element, "TargetRangeDisplayCentreLimit", true, out this.targetRangeDisplayCentreLimit);
                q.GetRealValue(element, "TargetRangeDisplayOuterLimit", true, out this.targetRangeDisplayOuterLimit);
                q.GetBoolValue(element, "UseTargetMapAnimations", true, out this.useTargetMapAnimations);
                q.GetRealValue(element, "TargetMapInnerRadiusPx", true, out this.targetMapInnerRadiusPx);
                q.GetRealValue(element, "TargetMapOuterMarginPx", true, out this.targetMapOuterMarginPx);
                q.GetRealValue(element, "TargetMapAnimationDuration", true, out this.targetMapAnimationDuration);

                // Optional like the LBand tags; a missing tag gives 9061 or 9011.
                q.GetIntValue(element, "DefaultPortHeadingExternal", false, out this.defaultPortHeadingExternal, defaultPortHeadingExternalDefault);
                q.GetIntValue(element, "DefaultPortHeadingInternal", false, out this.defaultPortHeadingInternal, defaultPortHeadingInternalDefault);

                // Runs only after every tag has been read, so out-of-range values are corrected
                // rather than causing the read to fail.
                this.Validate();
            }
            catch (Exception e)
            {
                // With throwIfFails true the exception reaches the caller; otherwise the method
                // reports failure with false and leaves partially read fields for the caller to
                // reset.
                if (throwIfFails)
                    throw e;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clamps each setting into its range; for example, an UpdateIntervalSeconds of 0 becomes
        /// 0.01 and a VTGBufferLength of 45 becomes 30. The property setters do not call this, so
        /// only values read from XML are corrected.
        /// </summary>
        private void Validate()
        {
            ValidateReal(0.01, 600, ref updateIntervalSeconds);
            // The int is routed through ValidateReal as a double and cast back. The bounds are
            // whole numbers, so 750 becomes 500 and -20 becomes 0 with no rounding effect.
            double syncDouble = this.updateSyncDelay;
            ValidateReal(0, 500, ref syncDouble);
            this.updateSyncDelay = (int)syncDouble;

            // Same clamping pattern written inline for the int buffer length.
            if (vtgBufferLength > 30)
                vtgBufferLength = 30;
            else if (vtgBufferLength < 0)
                vtgBufferLength = 0;

            ValidateReal(0.1, 100, ref timeOut);

            ValidateReal(0, 100, ref pdopStatusToAmber);
            ValidateReal(0, 100, ref pdopStatusToRed);

            const double MaxHeadingError = 1000;
            ValidateReal(0, MaxHeadingError, ref headingToAmber);
            ValidateReal(0, MaxHeadingError, ref headingToRed);

            ValidateReal(0, 100, ref lbandSignalToRed);
            ValidateReal(0, 100, ref lbandSignalToAmber);

            ValidateReal(0, 100, ref vesselMinSpeedMax);
            ValidateReal(0, 100, ref vesselMaxSpeedMax);
            ValidateReal(1, 10000, ref trackPlotMaxScaleRadius);

            // in case any of the values are negative, force them to be positive, some sensible number:
            ValidateCalcLimit(ref latencyGraphScale, 0);
            // A minimum of 0 only lifts negatives; for example, a StandAlone of -2 becomes 0,
            // while a very large Precise is kept.
            ValidateCalcLimit(ref horizontalErrorGraphScale, 0);
            ValidateCalcLimit(ref ageStatusToRed, 0);
            ValidateCalcLimit(ref ageStatusToAmber, 0);
            ValidateCalcLimit(ref error2DToRed, 0);
            ValidateCalcLimit(ref error2DToAmber, 0);

            // The inner and outer range limits are clamped separately, so a centre limit above the
            // outer limit is not corrected.
            ValidateReal(1, 1000, ref targetRangeDisplayCentreLimit);
            ValidateReal(100, 10000, ref targetRangeDisplayOuterLimit);
            ValidateReal(10, 200, ref targetMapInnerRadiusPx);
            ValidateReal(0, 150, ref targetMapOuterMarginPx);
            ValidateReal(0, 5, ref targetMapAnimationDuration);

            // Both ports are clamped to 0..20000.
            ValidateInt(0, 20000, ref defaultPortHeadingExternal);
            ValidateInt(0, 20000, ref defaultPortHeadingInternal);
        }

        /// <summary>
        /// Raises each of the three members to min in turn. Because the members are assigned on the
        /// existing object, the change is seen by anyone holding the same CalcLimits.
        /// </summary>
        private void ValidateCalcLimit(ref CalcLimits limits, double min)
        {
            if (limits.StandAlone < min)
                limits.StandAlone = min;
            if (limits.Differential < min)
                limits.Differential = min;
            if (limits.Precise < min)
                limits.Precise = min;
        }

        /// <summary>
        /// A value below min becomes min, one above max becomes max, and anything else is
        /// untouched; for example, 0.005 with bounds 0.01..600 gives 0.01. A NaN compares false
        /// both ways and passes through unchanged.
        /// </summary>
        private void ValidateReal(double min, double max, ref double value)
        {
            if (value < min)
                value = min;
            else if (value > max)
                value = max;
        }
        /// <summary>
        /// Integer version of the same clamp, used for the two ports.
        /// </summary>
        private void ValidateInt(int min, int max, ref int value)
        {
            if (value < min)
                value = min;
            else if (value > max)
                value = max;
        }

        /// <summary>
        /// Creates a document whose root is RootName, fills it through WriteContentTo, saves it to
        /// configPath and returns it. It needs the fields set by the path-taking constructor.
        /// </summary>
        private XDocument WriteToXDoc()
        {
            XDocument xdoc = QuickXML.CreateDocument(RootName);
            this.WriteContentTo(xdoc.Root);
            fileSystem.WriteXMLFile(configPath, xdoc);
            return xdoc;
        }

        // Keep in step with VeriRDTK
        public void WriteContentTo(XElement element)
        {
            QuickXML q = QuickXML.Writer(element);

            // Writes the values as stored, without running Validate first.
            q.AddRealTag(element, "TimeOut", this.timeOut);
            q.AddBoolTag(element, "IsLD6", this.isLD6);
            q.AddEnumTag<WindowMode>(element, "WindowMode", this.windowMode);
            q.AddEnumTag<UpdateMode>(element, "UpdateMode", this.updateMode);
            q.AddRealTag(element, "UpdateIntervalSeconds", this.updateIntervalSeconds);
            q.AddIntTag(element, "UpdateSyncDelayMS", this.updateSyncDelay);
            // AddTag returns the new child, and each CalcLimits writes its own content into it,
            // which is the shape FindSingle expects on read.
            XElement child = q.AddTag(element, "LatencyGraphScale");
            latencyGraphScale.WriteContentTo(child);
            child = q.AddTag(element, "HorizontalErrorGraphScale");
            horizontalErrorGraphScale.WriteContentTo(child);
            child = q.AddTag(element, "AgeStatusToRed");
            ageStatusToRed.WriteContentTo(child);
            child = q.AddTag(element, "AgeStatusToAmber");
            ageStatusToAmber.WriteContentTo(child);
            q.AddRealTag(element, "PDOPStatusToRed", this.pdopStatusToRed);
            q.AddRealTag(element, "PDOPStatusToAmber", this.pdopStatusToAmber);
            child = q.AddTag(element, "Error2DToRed");
            error2DToRed.WriteContentTo(child);
            child = q.AddTag(element, "Error2DToAmber");
            error2DToAmber.WriteContentTo(child);
            q.AddRealTag(element, "HeadingToRed", headingToRed);
            q.AddRealTag(element, "HeadingToAmber", headingToAmber);
            // The LBand and port tags are always written even though ReadContentFrom treats them
            // as optional, so a rewritten file always contains them.
            q.AddRealTag(element, "LBandSignalToRed", lbandSignalToRed);
            q.AddRealTag(element, "LBandSignalToAmber", lbandSignalToAmber);
            q.AddIntTag(element, "VTGBufferLength", vtgBufferLength);
            q.AddRealTag(element, "TrackPlotMaxScaleRadius", trackPlotMaxScaleRadius);
            q.AddRealTag(element, "VesselMinSpeedMax", vesselMinSpeedMax);
            q.AddRealTag(element, "VesselMaxSpeedMax", vesselMaxSpeedMax);
            q.AddBoolTag(element, "UseFallbackHeading", useFallbackHeading);
            q.AddBoolTag(element, "DisableSVRotation", disableSVRotation);
            q.AddRealTag(element, "TargetRangeDisplayCentreLimit", targetRangeDisplayCentreLimit);
            q.AddRealTag(element, "TargetRangeDisplayOuterLimit", targetRangeDisplayOuterLimit);
            q.AddBoolTag(element, "UseTargetMapAnimations", useTargetMapAnimations);
            q.AddRealTag(element, "TargetMapInnerRadiusPx", targetMapInnerRadiusPx);
            q.AddRealTag(element, "TargetMapOuterMarginPx", targetMapOuterMarginPx);
            q.AddRealTag(element, "TargetMapAnimationDuration", targetMapAnimationDuration);
            q.AddIntTag(element, "DefaultPortHeadingExternal", this.defaultPortHeadingExternal);
            // Reads through the property rather than the field, but both give the same value.
            q.AddIntTag(element, "DefaultPortHeadingInternal", this.DefaultPortHeadingInternal);
        }

        /// <summary>
        /// These explicit interface members return the stored CalcLimits object itself as
        /// ICalcLimits, so changes made through it alter this config. Callers typed as
        /// LorlerixConfig see the CalcLimits properties below instead.
        /// </summary>
        ICalcLimits ILorlerixConfig.LatencyGraphScale
        { get { return this.latencyGraphScale; } }
        ICalcLimits ILorlerixConfig.HorizontalErrorGraphScale
        { get { return this.horizontalErrorGraphScale; } }
        ICalcLimits ILorlerixConfig.AgeStatusToRed
        { get { return this.ageStatusToRed; } }
        ICalcLimits ILorlerixConfig.AgeStatusToAmber
        { get { return this.ageStatusToAmber; } }
        ICalcLimits ILorlerixConfig.Error2DToRed
        { get { return this.error2DToRed; } }
        ICalcLimits ILorlerixConfig.Error2DToAmber
        { get { return this.error2DToAmber; } }

        // LorleRixConfig-specific - keep in sync with VeriRDTK
        public double TimeOut { get { return timeOut; } set { timeOut = value; } }
        /// <summary>
        /// None of these setters validate; a value set here is only clamped if it is later written
        /// out and read back through ReadContentFrom.
        /// </summary>
        public bool IsLD6 { get { return isLD6; } set { isLD6 = value; } }
        public WindowMode WindowMode { get { return windowMode; } set { windowMode = value; } }
        public UpdateMode UpdateMode { get { return updateMode; } set { updateMode = value; } }
        public double UpdateIntervalSeconds { get { return updateIntervalSeconds; } set { updateIntervalSeconds = value; } }
        public int UpdateSyncDelayMS { get { return updateSyncDelay; } set { updateSyncDelay = value; } }
        /// <summary>
        /// Assigning replaces the stored object reference, so later changes to the assigned
        /// CalcLimits also show in this config.
        /// </summary>
        public CalcLimits LatencyGraphScale { get { return latencyGraphScale; } set { latencyGraphScale = value; } }
        public CalcLimits HorizontalErrorGraphScale { get { return horizontalErrorGraphScale; } set { horizontalErrorGraphScale = value; } }
        public CalcLimits AgeStatusToRed { get { return ageStatusToRed; } set { ageStatusToRed = value; } }
        public CalcLimits AgeStatusToAmber { get { return ageStatusToAmber; } set { ageStatusToAmber = value; } }
        public double PDOPStatusToRed { get { return pdopStatusToRed; } set { pdopStatusToRed = value; } }
        public double PDOPStatusToAmber { get { return pdopStatusToAmber; } set { pdopStatusToAmber = value; } }
        public CalcLimits Error2DToRed { get { return error2DToRed; } set { error2DToRed = value; } }
        public CalcLimits Error2DToAmber { get { return error2DToAmber; } set { error2DToAmber = value; } }
        public double HeadingToRed { get { return headingToRed; } set { headingToRed = value; } }
        public double HeadingToAmber { get { return headingToAmber; } set { headingToAmber = value; } }
        public double LBandSignalToRed { get { return lbandSignalToRed; } set { lbandSignalToRed = value; } }
        public double LBandSignalToAmber { get { return lbandSignalToAmber; } set { lbandSignalToAmber = value; } }
        public double VesselMinSpeedMax { get { return vesselMinSpeedMax; } set { vesselMinSpeedMax = value; } }
        public double VesselMaxSpeedMax { get { return vesselMaxSpeedMax; } set { vesselMaxSpeedMax = value; } }
        public double TrackPlotMaxScaleRadius { get { return trackPlotMaxScaleRadius; } set { trackPlotMaxScaleRadius = value; } }
        public int VTGBufferLength { get { return vtgBufferLength; } set { vtgBufferLength = value; } }
        public bool UseFallbackHeading { get { return useFallbackHeading; } set { useFallbackHeading = value; } }
        public bool DisableSVRotation { get { return disableSVRotation; } set { disableSVRotation = value; } }
        public double TargetRangeDisplayCentreLimit { get { return targetRangeDisplayCentreLimit; } set { targetRangeDisplayCentreLimit = value; } }
        public double TargetRangeDisplayOuterLimit { get { return targetRangeDisplayOuterLimit; } set { targetRangeDisplayOuterLimit = value; } }
        public bool UseTargetMapAnimations { get { return useTargetMapAnimations; } set { useTargetMapAnimations = value; } }
        /// <summary>
        /// These three are read-only, so they change only through Reset, Copy or ReadContentFrom.
        /// </summary>
        public double TargetMapInnerRadiusPx { get { return targetMapInnerRadiusPx; } }
        public double TargetMapOuterMarginPx { get { return targetMapOuterMarginPx; } }
        public double TargetMapAnimationDuration { get { return targetMapAnimationDuration; } }
        /// <summary>
        /// Port values set here are written by WriteContentTo and clamped to 0..20000 on the next
        /// read.
        /// </summary>
        public int DefaultPortHeadingExternal { get { return defaultPortHeadingExternal; } set { defaultPortHeadingExternal = value; } }
        public int DefaultPortHeadingInternal { get { return defaultPortHeadingInternal; } set { defaultPortHeadingInternal = value; } }
    }
}
