/*
 * Accepts any message without reading it, giving unrecognised message types a loader that always
 * succeeds and holds no data.
 */
using System;

using Lorlerix.API;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// Loader for unknown messages
    /// </summary>
    public class Unknown : GPSInfo, IWelterexInfo
    {
        #region Constants
        /*****************************
        *           CLASS
        *****************************/
        public static string Type = "Unknown";

        /*****************************
        *           CLASS
        *****************************/
        public static int Ident = 0;

        /*****************************
        *           CLASS
        *****************************/
        public static Message Query = new Message(Unknown.Type, true);
        #endregion Constants

        #region  Constructor
        /// <summary>
        ///  Class constructor
        /// </summary>
        public Unknown() : base(Ident, Type, Type)
        {
            // Zero has no state to clear, so this call has no effect.
            Zero();
        }

        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// Clear everything
        /// </summary>
        public void Zero()
        {
        }

        /// <summary>
        /// Set this object
        /// </summary>
        public virtual bool SetFrom(Message message)
        {
            // Succeeds for every message, including queries, because nothing on the message is
            // read; even a null reference returns true.
            return true;
        }
        #endregion PublicMethods
    }
}
