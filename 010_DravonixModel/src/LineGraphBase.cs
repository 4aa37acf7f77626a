namespace Dravonix.Model
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;
    using IXMETRA;

    /// <summary>
    /// Operates as the base for the Line Graph.
    /// </summary>
    public class LineGraphBase : BaseViewModel
    {
        #region Private Fields

        /// <summary>
        /// List of the line in the Graph.
        /// </summary>
        private ArrayList<StandardGraphLine> lines;

        /// <summary>
        /// Scaled vertical height of the Graph as a string.
        /// </summary>
        private string maxValueStr;

        /// <summary>
        /// Represents the left side (or starting value) of the time scale of the Graph.
        /// </summary>
        private string zeroTimeStr;

        /// <summary>
        /// Represents the right side (or ending value) of the time scale of the Graph.
        /// </summary>
        private string maxTimeStr;

        /// <summary>
        /// String containing the title of the Graph.
        /// </summary>
        private string title;

        /// <summary>
        /// Visibility of the line graph on the tab.
        /// </summary>
        private Visibility visibility;

        #endregion

        #region Public Construction

        /// <summary>
        /// Initializes a new instance of the LineGraphBase class.
        /// </summary>
        public LineGraphBase()
            : base()
        {
            // One list is created here and reused for the life of the graph. Lines hands out this
            // same instance, so whoever holds it sees every clear and add.
            lines = new ArrayList<StandardGraphLine>();
            // The graph is visible by default. The label and title strings stay null until first
            // set.
            visibility = Visibility.Visible;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Invoked once at the start of the data edit process.
        /// </summary>
        public void StartEdit()
        {
            // Refill protocol: StartEdit, then AddLine once per line, then EndEdit. Until EndEdit
            // runs the list may be partly filled, and bindings have not yet been told of the
            // change.
            lines.Clear();
        }

        /// <summary>
        /// Invoked one time for each line that needs to be on the display.
        /// </summary>
        /// <param name="gLine">The graph line to add.</param>
        public void AddLine(StandardGraphLine gLine)
        {
            // Lines are kept in the order added. Null and repeated lines are not filtered out.
            lines.Add(gLine);
        }

        /// <summary>
        /// Invoked once at the end of the data edit process.
        /// </summary>
        public void EndEdit()
        {
            // Raises one change for the whole refill. The name must stay equal to the Lines
            // property name, or bound views will not refresh.
            FireChange("Lines");
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets vertical height of the Graph as a string.
        /// </summary>
        public string MaxValueStr
        {
            get { return maxValueStr; }
            set { UpdateString(ref maxValueStr, value); }
        }

        /// <summary>
        /// Gets or sets the left side (or starting value) of the time scale of the Graph.
        /// </summary>
        public string ZeroTimeStr
        {
            get { return zeroTimeStr; }
            set { UpdateString(ref zeroTimeStr, value); }
        }

        /// <summary>
        /// Gets or sets the right side (or ending value) of the time scale of the Graph.
        /// </summary>
        public string MaxTimeStr
        {
            get { return maxTimeStr; }
            set { UpdateString(ref maxTimeStr, value); }
        }

        /// <summary>
        /// Gets or sets the title of the Graph.
        /// </summary>
        public string Title
        {
            get { return title; }
            set { UpdateString(ref title, value); }
        }

        /// <summary>
        /// Gets the list of the line in the Graph.
        /// </summary>
        public IArray<StandardGraphLine> Lines
        {
            // Returns the live list, not a copy.
            get { return lines; ; }
        }

        /// <summary>
        /// Gets or sets visibility of the line graph on the tab.
        /// </summary>
        public Visibility Visibility
        {
            get { return visibility; }
            set { UpdateEnum(ref visibility, value); }
        }

        #endregion
    }

    /// <summary>
    /// Operates as the base for an individual line on the Line Graph.
    /// </summary>
    public class LineGraphLineBase : BaseViewModel
    {
        #region Private Fields

        /// <summary>
        /// Identification value of an individual line in the Graph.
        /// </summary>
        private int ident;

        /// <summary>
        /// Graphable geometry of the line.
        /// </summary>
        private PathGeometry pathGeometry;

        /// <summary>
        /// Graphable geometry of the line as a shadow effect under the line.
        /// </summary>
        private StreamGeometry streamGeometry;

        #endregion

        #region Public Construction

        /// <summary>
        /// Initializes a new instance of a LineGraphLineBase class.
        /// </summary>
        /// <param name="ident">Unique identifier of the Graph line.</param>
        public LineGraphLineBase(int ident)
        {
            // The identifier is fixed here and has no setter. Both geometries start empty rather
            // than null.
            this.ident = ident;
            pathGeometry = new PathGeometry();
            streamGeometry = new StreamGeometry();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets identification value of an individual line in the Graph.
        /// </summary>
        public int Ident
        {
            get { return ident; ; }
        }

        /// <summary>
        /// Gets or sets graphable geometry of the line.
        /// </summary>
        public PathGeometry PathGeometry
        {
            get { return pathGeometry; }
            set { UpdateNoCheck(ref pathGeometry, value); }
        }

        /// <summary>
        /// Gets or sets graphable geometry of the line as a shadow effect under the line.
        /// </summary>
        public StreamGeometry StreamGeometry
        {
            get { return streamGeometry; }
            set { UpdateNoCheck(ref streamGeometry, value); }
        }

        #endregion
    }
}
