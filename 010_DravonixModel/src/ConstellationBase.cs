namespace Dravonix.Model
{
    using System.Collections.Generic;
    using IXMETRA;

    /// <summary>
    /// Operates as the base for the satellite constellation panel of the application.
    /// </summary>
    public class ConstellationBase : BaseViewModel
    {
        #region Private Fields

        /// <summary>
        /// Number of GPS satellites being used in the solution.
        /// </summary>
        private string nmrGPS;

        /// <summary>
        /// Number of GLONASS satellites being used in the solution.
        /// </summary>
        private string nmrGlo;

        /// <summary>
        /// HDOP of the solution.
        /// </summary>
        private string hdop;

        /// <summary>
        /// PDOP of the solution.
        /// </summary>
        private string pdop;

        /// <summary>
        /// List of visualizations of GPS satellites.
        /// </summary>
        private ArrayList<SVBase> gps;
        
        /// <summary>
        /// List of visualizations of GLONASS satellites.
        /// </summary>
        private ArrayList<SVBase> glo;

        #endregion

        #region Public Construction

        /// <summary>
        /// Initializes a new instance of the ConstellationBase class.
        /// </summary>
        public ConstellationBase()
            : base()
        {
            // Each count and DOP field shows "-" until real values arrive. All four are display
            // strings, not numbers.
            nmrGPS = "-";
            nmrGlo = "-";
            hdop = "-";
            pdop = "-";

            // Both lists are created once and reused. GPS and Glonass return these same instances,
            // so whoever holds them sees each clear and add.
            gps = new ArrayList<SVBase>();
            glo = new ArrayList<SVBase>();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets number of GPS satellites being used in the solution.
        /// </summary>
        public string NmrGPS
        {
            get { return nmrGPS; }
            set { UpdateString(ref nmrGPS, value); }
        }

        /// <summary>
        /// Gets or sets number of GLONASS satellites being used in the solution.
        /// </summary>
        public string NmrGlo
        {
            get { return nmrGlo; }
            set { UpdateString(ref nmrGlo, value); }
        }

        /// <summary>
        /// Gets or sets HDOP of the solution.
        /// </summary>
        public string HDOP
        {
            get { return hdop; }
            set { UpdateString(ref hdop, value); }
        }

        /// <summary>
        /// Gets or sets PDOP of the solution.
        /// </summary>
        public string PDOP
        {
            get { return pdop; }
            set { UpdateString(ref pdop, value); }
        }

        /// <summary>
        /// Invoked once at the start of the data edit process.
        /// </summary>
        public void StartEditSVs()
        {
            // Refill protocol: StartEditSVs, then AddGPS or AddGlonass once per satellite, then
            // EndEditSVs. Both lists are emptied together, so every refill must add the satellites
            // of both systems again.
            gps.Clear();
            glo.Clear();
        }

        /// <summary>
        /// Invoked one time for each GPS satellite that needs to be on the display.
        /// </summary>
        /// <param name="gpsSV">Satellite to add to the display.</param>
        public void AddGPS(SVBase gpsSV)
        {
            gps.Add(gpsSV);
        }

        /// <summary>
        /// Invoked on time for each GLONASS satellite that needs to be on the display.
        /// </summary>
        /// <param name="glonassSV">Satellite to add to the display.</param>
        public void AddGlonass(SVBase glonassSV)
        {
            glo.Add(glonassSV);
        }

        /// <summary>
        /// Invoked once at the end of the data edit process.
        /// </summary>
        public void EndEditSVs()
        {
            // These names must match the GPS and Glonass property names. The GLONASS field is
            // named glo but notifies as "Glonass".
            FireChange("GPS");
            FireChange("Glonass");
        }

        /// <summary>
        /// Gets list of visualizations of GPS satellites.
        /// </summary>
        public IArray<SVBase> GPS
        {
            get { return gps; }
        }

        /// <summary>
        /// Gets list of visualizations of GLONASS satellites.
        /// </summary>
        public IArray<SVBase> Glonass
        {
            get { return glo; }
        }

        #endregion
    }
}
