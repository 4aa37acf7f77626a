#region ============================================================================================ //

using System;

namespace DemodulatorDevice
{
    /// <summary>
    /// Description of IDemodulatorController.
    /// </summary>
    public interface IDemodulatorController : IDemodulator
    {
        #region interface

        /// <summary>
        /// Changes the beam.
        /// </summary>
        /// <param name="channel"></param>
        void SetBeam(int channel);

        /// <summary>
        /// Stations can be enabled / disabled. 
        /// </summary>
        /// <param name="ident"></param>
        /// <param name="enabled"></param>
        void SetStationStatus(int ident, bool enabled);

        /// <summary>
        /// Gets the unit code.
        /// </summary>
        string UnitCode { get; }

        /// <summary>
        /// Gets the event while unit code has changed.
        /// </summary>
        event EventHandler UnitCodeChanged;

        /// <summary>
        /// Used to unlock the unit code.
        /// </summary>
        /// <param name="code"></param>
        void SetAccessCode(string code);

        /// <summary>
        /// Gets the event while receiving messages.
        /// </summary>
        event MessageHandler MessageReceived;

        /// <summary>
        /// Sends a message to the unit.
        /// </summary>
        /// <param name="message"></param>
        void SendMessage(IMessage message);
        #endregion ++=======================
    }
}
#endregion ======================================================================================= //
