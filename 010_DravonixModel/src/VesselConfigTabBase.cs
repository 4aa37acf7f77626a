/*
 * Holds the bindable state of a vessel configuration tab. It has four text-entry models for the
 * antenna offsets and vessel size, commands for four shape choices plus apply and revert,
 * visibilities for the disabled look of apply and revert, and coordinates and sizes for the
 * antenna and vessel symbols. It also holds a selected shape index and a reference point. The
 * constructor creates every text model and command, so none of those properties is null unless a
 * caller assigns null. The commands come from the parameterless ActionCommand constructor, and the
 * public setters let another object swap in commands bound to actions.
 */
namespace Dravonix.Model
{
    using System.Windows;
    using System.Windows.Input;
    using IXMETRA;
    using IXMETRA.Coord;

    public class VesselConfigTabBase : BaseViewModel
    {
        /// <summary>
        /// These are TextBoxModel instances so their text can be checked with
        /// TextBoxModel.ValidateTextBoxNumeric, which parses the text against a min/max range and
        /// sets HasError.
        /// </summary>
        private TextBoxModel antOffsetRight;
        private TextBoxModel antOffsetForward;
        private TextBoxModel vesselWidth;
        private TextBoxModel vesselLength;

        /// <summary>
        /// The shape commands are numbered 0 to 3, while selectedVesselIndex is a separate int with
        /// no link to them here.
        /// </summary>
        private ICommand selectShape0;
        private ICommand selectShape1;
        private ICommand selectShape2;
        private ICommand selectShape3;
        private ICommand apply;
        private ICommand revert;

        /// <summary>
        /// Both start Hidden in the constructor.
        /// </summary>
        private Visibility applyDisabledVisibility;
        private Visibility revertDisabledVisibility;
        
        /// <summary>
        /// The symbol coordinates and sizes all start at 0.0 and are never computed here.
        /// </summary>
        private double antSymbolLocationX;
        private double antSymbolLocationY;

        private double vesselSymbolLocationX;
        private double vesselSymbolLocationY;
        private double vesselSymbolWidth;
        private double vesselSymbolHeight;

        private int selectedVesselIndex;

        /// <summary>
        /// The type is qualified with Work, matching the Dravonix.Work namespace; it defaults to
        /// Antenna.
        /// </summary>
        private Work.VesselRefPoint vesselRefPoint;
        
        public VesselConfigTabBase()
            : base()
        {
            antOffsetRight = new TextBoxModel();
            antOffsetForward = new TextBoxModel();

            // vesselLength is built before vesselWidth, but each model is independent, so the
            // order has no effect.
            vesselLength = new TextBoxModel();
            vesselWidth = new TextBoxModel();
            
            selectShape0 = new ActionCommand();
            selectShape1 = new ActionCommand();
            selectShape2 = new ActionCommand();
            selectShape3 = new ActionCommand();
            
            apply = new ActionCommand();
            revert = new ActionCommand();

            antSymbolLocationX = 0.0d;
            antSymbolLocationY = 0.0d;

            vesselSymbolLocationX = 0.0d;
            vesselSymbolLocationY = 0.0d;
            vesselSymbolWidth = 0.0d;
            vesselSymbolHeight = 0.0d;

            selectedVesselIndex = 0;

            vesselRefPoint = Work.VesselRefPoint.Antenna;

            applyDisabledVisibility = Visibility.Hidden;
            revertDisabledVisibility = Visibility.Hidden;
        }

        public TextBoxModel AntOffsetRight
        {
            get { return antOffsetRight; }
            set { UpdateNoCheck(ref antOffsetRight, value); }
        }

        public TextBoxModel AntOffsetForward
        {
            get { return antOffsetForward; }
            set { UpdateNoCheck(ref antOffsetForward, value); }
        }

        public TextBoxModel VesselWidth
        {
            get { return vesselWidth; }
            set { UpdateNoCheck(ref vesselWidth, value); }
        }

        public TextBoxModel VesselLength
        {
            get { return vesselLength; }
            set { UpdateNoCheck(ref vesselLength, value); }
        }

        public ICommand SelectShape0
        {
            get { return selectShape0; }
            set { UpdateNoCheck(ref selectShape0, value); }
        }

        public ICommand SelectShape1
        {
            get { return selectShape1; }
            set { UpdateNoCheck(ref selectShape1, value); }
        }

        public ICommand SelectShape2
        {
            get { return selectShape2; }
            set { UpdateNoCheck(ref selectShape2, value); }
        }

        public ICommand SelectShape3
        {
            get { return selectShape3; }
            set { UpdateNoCheck(ref selectShape3, value); }
        }

        public ICommand Apply
        {
            get { return apply; }
            set { UpdateNoCheck(ref apply, value); }
        }

        public ICommand Revert
        {
            get { return revert; }
            set { UpdateNoCheck(ref revert, value); }
        }

        public Visibility ApplyButtonDisabledVisibility
        {
            get { return applyDisabledVisibility; }
            set { UpdateEnum(ref applyDisabledVisibility, value); }
        }

        public Visibility RevertButtonDisabledVisibility
        {
            get { return revertDisabledVisibility; }
            set { UpdateEnum(ref revertDisabledVisibility, value); }
        }

        /// <summary>
        /// The double properties go through UpdateNoCheck like the object-valued ones, whereas the
        /// int index and bool-like values elsewhere use UpdateStruct and the enums use UpdateEnum.
        /// </summary>
        public double AntSymbolLocationX
        {
            get { return antSymbolLocationX; }
            set { UpdateNoCheck(ref antSymbolLocationX, value); }
        }
        public double AntSymbolLocationY
        {
            get { return antSymbolLocationY; }
            set { UpdateNoCheck(ref antSymbolLocationY, value); }
        }

        public double VesselSymbolLocationX
        {
            get { return vesselSymbolLocationX; }
            set { UpdateNoCheck(ref vesselSymbolLocationX, value); }
        }
        public double VesselSymbolLocationY
        {
            get { return vesselSymbolLocationY; }
            set { UpdateNoCheck(ref vesselSymbolLocationY, value); }
        }
        public double VesselSymbolWidth
        {
            get { return vesselSymbolWidth; }
            set { UpdateNoCheck(ref vesselSymbolWidth, value); }
        }
        public double VesselSymbolHeight
        {
            get { return vesselSymbolHeight; }
            set { UpdateNoCheck(ref vesselSymbolHeight, value); }
        }
        /// <summary>
        /// Starts at 0; this setter does no bounds check against the four shape commands, so any
        /// int is stored.
        /// </summary>
        public int SelectedVesselIndex
        {
            get { return selectedVesselIndex; }
            set { UpdateStruct(ref selectedVesselIndex, value); }
        }

        /// <summary>
        /// Starts as Antenna; it changes only through this setter.
        /// </summary>
        public Work.VesselRefPoint VesselRefPoint
        {
            get { return vesselRefPoint; }
            set { UpdateEnum(ref vesselRefPoint, value); }
        }
    }
}
