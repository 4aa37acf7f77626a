using System.Linq;

namespace Dravonix.Model
{
    /// <summary>
    /// ViewModel for Bulk Download in the config Operator menu
    /// </summary>
    /// <remarks>original logic taken from ConfigModel</remarks>
    public class ShutDownModel : BaseViewModel
    {
        /// <summary>
        /// Time remaining before complete shut down while Bulk Downloading.
        /// </summary>
        string shutdownTime;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ShutDownModel()
        {
            ShutdownTime = "";
        }

        #region // Public properties

        /// <summary>
        /// Gets time remaining before complete shut down while Bulk Downloading.
        /// </summary>
        public string ShutdownTime
        {
            get
            {
                return shutdownTime;
            }
            set
            {
                UpdateString( ref shutdownTime, value, "ShutdownTime" );
            }
        }
        #endregion // Public properties
    }
}
