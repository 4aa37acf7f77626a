/*
 * Holds the target list, the vessel shape list and the vessel geometry settings, and keeps them in
 * an XML file through an injected file system. The path constructor loads defaults with Reset,
 * then overwrites them from the file, or writes the defaults out when the file is missing, corrupt
 * or unreadable as content. ReadContentFrom and WriteContentTo give the same tag layout, so what
 * Save writes can be read back. The copy constructor and Copy build fresh item objects from
 * another config's lists, so the two instances do not share target or vessel shape entries.
 */
using System;
using IXMETRA;
using System.Xml.Linq;

namespace Dravonix.Work
{
    public class TargetsConfig : ITargetsConfig, IQuickXML
    {
        /// <summary>
        /// Reset creates this many targets, with Ident values 1 to 6.
        /// </summary>
        private const int NmrTargets = 6;                    //Number of targets
        /// <summary>
        /// Reset creates this many vessel shapes, with Ident values 0 and 1.
        /// </summary>
        private const int NmrVesselShapes = 2;        //Number of vessel shapes

        private VesselScaleMode vesselScaleMode;
        private VesselRefPoint vesselRefPoint;            //Ref point on vessel (for rel position calculations)
        private double antOffsetForward;
        private double antOffsetRight;
        private double vesselLength;
        private double vesselWidth;
        private int rangeBearingBufferLength;

        /// <summary>
        /// Concrete target list, shared with iTargets, which wraps it for the Targets property;
        /// both must be built before Reset or Copy fills the list.
        /// </summary>
        private ArrayList<TargetConfig> targets;
        private InterfaceArray<ITargetConfig, TargetConfig> iTargets;
        private int selectedVesselShape;
        /// <summary>
        /// Concrete vessel shape list, wrapped by iVesselShapes in the same way as targets.
        /// </summary>
        private ArrayList<VesselShapeConfig> vesselShapes;
        private InterfaceArray<IVesselShapeConfig, VesselShapeConfig> iVesselShapes;

        /// <summary>
        /// Only the path constructor sets these two fields; Save and WriteToXDoc write through
        /// them.
        /// </summary>
        private IFileSystem fileSystem;
        private string configPath;

        //Tag names for attributes/elements
        const string RANGE_BEARING_BUFFER_LENGTH = "RangeBearingBufferLength";

        /// <summary>
        /// Builds an in-memory config holding the defaults from Reset, with no file attached.
        /// </summary>
        public TargetsConfig()
        {
            targets = new ArrayList<TargetConfig>();
            iTargets = new InterfaceArray<ITargetConfig, TargetConfig>(targets);
            vesselShapes = new ArrayList<VesselShapeConfig>();
            iVesselShapes = new InterfaceArray<IVesselShapeConfig, VesselShapeConfig>(vesselShapes);
            Reset();
        }

        /// <summary>
        /// Loads the config from configPath and falls back to the defaults from Reset when the file
        /// cannot be used.
        /// </summary>
        public TargetsConfig(string configPath, IFileSystem fileSystem)
        {
            this.configPath = configPath;
            this.fileSystem = fileSystem;

            targets = new ArrayList<TargetConfig>();
            iTargets = new InterfaceArray<ITargetConfig, TargetConfig>(targets);
            vesselShapes = new ArrayList<VesselShapeConfig>();
            iVesselShapes = new InterfaceArray<IVesselShapeConfig, VesselShapeConfig>(vesselShapes);

            XDocument doc;
            OpenResult result = fileSystem.OpenXMLFile(this.configPath, out doc);
            // Reset runs before the result is checked, so every branch starts from defaults and a
            // successful read only overwrites them.
            Reset();

            if (result == OpenResult.Success)
            {
                // A failed read can leave the lists and fields partly filled, so Reset runs again
                // before the defaults are written back.
                if (!ReadContentFrom(doc.Root, false))
                {
                    Reset();
                    XDocument defaultDoc = WriteToXDoc();
                    fileSystem.WriteXMLFile(this.configPath, defaultDoc);
                }
            }
            else if (result == OpenResult.NotFound)
            {
                XDocument defaultDoc = WriteToXDoc();
                fileSystem.WriteXMLFile(this.configPath, defaultDoc);
            }
            else if (result == OpenResult.NoPermission)
            { }
            else if (result == OpenResult.Corrupt)
            {
                XDocument defaultDoc = WriteToXDoc();
                fileSystem.WriteXMLFile(this.configPath, defaultDoc);
            }
        }

        private static string RootName = "TargetsConfig";

        /// <summary>
        /// Restores the factory state: 6 targets, 2 vessel shapes, a 15 by 5 vessel, zero antenna
        /// offsets, a buffer length of 10, shape 0, the Antenna reference point and Auto scaling.
        /// </summary>
        private void Reset()
        {
            targets.Clear();
            AddDefaultTargets();
            vesselShapes.Clear();
            AddDefaultVesselShapes();
            antOffsetForward = 0;
            antOffsetRight = 0;
            vesselLength = 15;
            vesselWidth = 5;
            rangeBearingBufferLength = 10;
            selectedVesselShape = 0;
            vesselRefPoint = VesselRefPoint.Antenna;
            vesselScaleMode = VesselScaleMode.Auto;
        }

        //Add default vessel shapes
        private void AddDefaultVesselShapes()
        {
            for (int i = 0; i < NmrVesselShapes; i++)
            {
                vesselShapes.Add(new VesselShapeConfig() { Ident = i });
            }
        }

        //Add default targets
        private void AddDefaultTargets()
        {
            for (int i = 0; i < NmrTargets; i++)
            {
                targets.Add(new TargetConfig() { Ident = i + 1 });
            }
        }

        // construct a new Targets config as a copy of an existing one
        public TargetsConfig(ITargetsConfig cfg)
        {
            targets = new ArrayList<TargetConfig>();
            iTargets = new InterfaceArray<ITargetConfig, TargetConfig>(targets);
            vesselShapes = new ArrayList<VesselShapeConfig>();
            iVesselShapes = new InterfaceArray<IVesselShapeConfig, VesselShapeConfig>(vesselShapes);
            Copy(cfg);
        }

        // copy the configuration fields from the supplied one - this is called by the copy constructor
        public void Copy(ITargetsConfig cfg)
        {
            targets.Clear();
            foreach (ITargetConfig target in cfg.Targets)
            {
                AddTarget(target);
            }

            vesselShapes.Clear();
            foreach (IVesselShapeConfig vShape in cfg.VesselShapes)
            {
                AddVesselShape(vShape);
            }

            antOffsetForward = cfg.AntOffsetForward;
            antOffsetRight = cfg.AntOffsetRight;
            vesselLength = cfg.VesselLength;
            vesselWidth = cfg.VesselWidth;
            selectedVesselShape = cfg.SelectedVesselShape;
            vesselScaleMode = cfg.VesselScaleMode;
            vesselRefPoint = cfg.VesselRefPoint;
            rangeBearingBufferLength = cfg.RangeBearingBufferLength;
        }
        
        // save the config
        public void Save()
        {
            XDocument doc = WriteToXDoc();
            fileSystem.WriteXMLFile(configPath, doc);
        }

        /// <summary>
        /// Reads the Targets and VesselShapes children and the scalar tags from element, then
        /// clamps the scalar values with Validate; returns true on success, and on any exception
        /// either rethrows or returns false, depending on throwIfFails.
        /// </summary>
        public bool ReadContentFrom(XElement element, bool throwIfFails)
        {
            try
            {
                QuickXML xml = QuickXML.Reader(element);

                //Targets
                targets.Clear();
                XElement targetsElement = xml.FindSingle(element, "Targets", true);
                System.Collections.Generic.IEnumerable<XElement> targetElements = xml.FindAll(targetsElement, "Target");
                foreach (XElement target in targetElements)
                {
                    TargetConfig targetConfig = new TargetConfig();
                    // A Target element that fails its own read is skipped rather than failing the
                    // whole load, so the list can end up shorter than the file's entry count.
                    if (targetConfig.ReadContentFrom(target, false))
                    {
                        targets.Add(targetConfig);
                    }
                }

                vesselShapes.Clear();
                XElement vesselShapesElement = xml.FindSingle(element, "VesselShapes", true);
                System.Collections.Generic.IEnumerable<XElement> vesselShapeElements = xml.FindAll(vesselShapesElement, "VesselShape");
                foreach (XElement vesselShape in vesselShapeElements)
                {
                    VesselShapeConfig vesselShapeConfig = new VesselShapeConfig();
                    if (vesselShapeConfig.ReadContentFrom(vesselShape, false))
                    {
                        vesselShapes.Add(vesselShapeConfig);
                    }
                }

                // The last argument of each Get call is passed as the default value for that tag.
                xml.GetIntValue(element, "SelectedVesselShape", false, out selectedVesselShape, 0);
                xml.GetEnumValue<VesselScaleMode>(element, "VesselScaleMode", false, out vesselScaleMode, VesselScaleMode.Auto);
                xml.GetEnumValue<VesselRefPoint>(element, "VesselRefPoint", false, out vesselRefPoint, VesselRefPoint.Centre);

                xml.GetRealValue(element, "AntOffsetForward", true, out antOffsetForward, 0);
                xml.GetRealValue(element, "AntOffsetRight", true, out antOffsetRight, 0);
                xml.GetRealValue(element, "VesselLength", true, out vesselLength, 0);
                xml.GetRealValue(element, "VesselWidth", true, out vesselWidth, 0);
                xml.GetIntValue(element, RANGE_BEARING_BUFFER_LENGTH, true, out rangeBearingBufferLength, 10);
                // Clamping runs only after every tag has been read, so out-of-range file values
                // are corrected rather than rejected.
                Validate();
            }
            catch (Exception ex)
            {
                if (throwIfFails) throw ex;
                return false;
            }
            return true;
        }

        //Validate reading of files
        private void Validate()
        {
            ValidateInt(ref rangeBearingBufferLength, 0, 20);
            ValidateInt(ref selectedVesselShape, 0, 3);
            ValidateReal(ref antOffsetForward, -1000, 1000);
            ValidateReal(ref antOffsetRight, -1000, 1000);
            ValidateReal(ref vesselLength, -1000, 1000);
            ValidateReal(ref vesselWidth, -1000, 1000);
        }

        // ensure an int value is between min and max
        private void ValidateInt(ref int value, int min, int max)
        {
            if (value < min)
                value = min;
            else if (value > max)
                value = max;
        }

        // ensure a real value is between min and max
        private void ValidateReal(ref double value, double min, double max)
        {
            if (value < min)
                value = min;
            else if (value > max)
                value = max;
        }

        /// <summary>
        /// Writes tags in the same names and nesting that ReadContentFrom expects: a Targets
        /// element with one Target child per entry, a VesselShapes element with one VesselShape
        /// child per entry, then the scalar values.
        /// </summary>
        public void WriteContentTo(XElement element)
        {
            QuickXML xml = QuickXML.Writer(element);
            XElement targetsElement = xml.AddTag(element, "Targets");
            foreach (TargetConfig target in targets)
            {
                XElement targetElement = xml.AddTag(targetsElement, "Target");
                target.WriteContentTo(targetElement);
            }

            XElement vesselShapesElement = xml.AddTag(element, "VesselShapes");
            foreach (VesselShapeConfig vesselShape in vesselShapes)
            {
                XElement vesselShapeElement = xml.AddTag(vesselShapesElement, "VesselShape");
                vesselShape.WriteContentTo(vesselShapeElement);
            }

            xml.AddIntTag(element, "SelectedVesselShape", selectedVesselShape);
            xml.AddEnumTag<VesselScaleMode>(element, "VesselScaleMode", vesselScaleMode);
            xml.AddEnumTag<VesselRefPoint>(element, "VesselRefPoint", vesselRefPoint);

            xml.AddRealTag(element, "AntOffsetForward", antOffsetForward);
            xml.AddRealTag(element, "AntOffsetRight", antOffsetRight);
            xml.AddRealTag(element, "VesselLength", vesselLength);
            xml.AddRealTag(element, "VesselWidth", vesselWidth);
            xml.AddIntTag(element, RANGE_BEARING_BUFFER_LENGTH, rangeBearingBufferLength);
        }

        /// <summary>
        /// Builds a new document with the TargetsConfig root element, fills it with WriteContentTo
        /// and also writes it to configPath before returning it.
        /// </summary>
        private XDocument WriteToXDoc()
        {
            XDocument doc = QuickXML.CreateDocument(RootName);
            WriteContentTo(doc.Root);
            fileSystem.WriteXMLFile(configPath, doc);
            return doc;
        }

        // how should we scale the vessel draw?
        public VesselScaleMode VesselScaleMode
        {
            get
            {
                return vesselScaleMode;
            }
            set
            {
                vesselScaleMode = value;
            }
        }

        // Vessel Reference point
        public VesselRefPoint VesselRefPoint
        {
            get
            {
                return vesselRefPoint;
            }
            set
            {
                vesselRefPoint = value;
            }
        }

        //Selected Vessel Shape
        public int SelectedVesselShape
        {
            get
            {
                return selectedVesselShape;
            }
            set
            {
                selectedVesselShape = value;
            }
        }

        // forward antenna offset
        public double AntOffsetForward
        {
            get
            {
                return antOffsetForward;
            }
            set
            {
                antOffsetForward = value;
            }
        }

        // right antenna offset
        public double AntOffsetRight
        {
            get
            {
                return antOffsetRight;
            }
            set
            {
                antOffsetRight = value;
            }
        }

        // vessel length
        public double VesselLength
        {
            get
            {
                return vesselLength;
            }
            set
            {
                vesselLength = value;
            }
        }

        // vessel width
        public double VesselWidth
        {
            get
            {
                return vesselWidth;
            }
            set
            {
                vesselWidth = value;
            }
        }

        // the range and bearing buffer length
        public int RangeBearingBufferLength
        {
            get
            {
                return rangeBearingBufferLength;
            }
            set
            {
                rangeBearingBufferLength = value;
            }
        }

        // return an array of targets
        public IArray<ITargetConfig> Targets
        {
            get
            {
                return iTargets;
            }
        }

        // return an array of vessel shapes
        public IArray<IVesselShapeConfig> VesselShapes
        {
            get
            {
                return iVesselShapes;
            }
        }

        // add a copy of the supplied target config
        public void AddTarget(ITargetConfig cfg)
        {
            targets.Add(new TargetConfig(cfg));
        }

        // Remove the target at the given index
        public void RemoveTarget(int index)
        {
            targets.List.RemoveAt(index);
        }

        // replace the config for all targets that match with the ident of the supplied config
        public void UpdateTarget(ITargetConfig cfg)
        {
            foreach (TargetConfig target in targets)
            {
                if (target.Ident == cfg.Ident)
                {
                    target.Copy(cfg);
                }
            }
        }

        // add a copy of the supplied vessel shape config
        private void AddVesselShape(IVesselShapeConfig cfg)
        {
            vesselShapes.Add(new VesselShapeConfig(cfg));
        }

        // replace the config for all vessel shapes that match with the ident of the supplied config
        public void UpdateVesselShape(IVesselShapeConfig cfg)
        {
            foreach (VesselShapeConfig vShape in vesselShapes)
            {
                if (vShape.Ident == cfg.Ident)
                {
                    vShape.Copy(cfg);
                }
            }
        }
    }
}
