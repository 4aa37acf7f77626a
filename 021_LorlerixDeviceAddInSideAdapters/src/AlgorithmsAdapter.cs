/*
 * Exposes an AlgorithmsAddInView through IAlgorithmsContract by forwarding each member in this
 * class straight to the view, with no logic, caching or checks of its own. The same view object
 * goes to the DeviceAdapter base constructor and into algoView, so the inherited members and these
 * ones start out acting on one instance.
 */
using System;
using System.AddIn.Pipeline;
using System.AddIn.Contract;
using System.Collections.Generic;

using Lorlerix.Device.AddInViews;
using Lorlerix.Device.Contracts;
using Lorlerix.API;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.AddInSideAdapters
{
    /// <summary>
    /// Adapts the specific IDevice to IDeviceContract 
    ///  it enables communication between IDeviceView and the AddIn
    /// </summary>
    [AddInAdapter]
    public class AlgorithmsAdapter : DeviceAdapter, IAlgorithmsContract
    {
        /// <summary>
        /// Public and writable, so assigning it later redirects every forwarding member below,
        /// while the base constructor only ever received the original argument.
        /// </summary>
        public AlgorithmsAddInView algoView;

        // constructor
        public AlgorithmsAdapter(AlgorithmsAddInView algoView)
            : base(algoView)
        {
            this.algoView = algoView;
        }

        #region IAlgorithmsContract Members

        public System.DateTime UTCTime
        {
            get { return algoView.UTCTime; }
        }

        public PositionMode PositionMode
        {
            get { return algoView.PositionMode; }
        }

        public PositionService PrimaryService
        {
            get { return algoView.PrimaryService; }
        }

        public string PrimaryServiceDescription
        {
            get { return algoView.PrimaryServiceDescription; }
        }

        public bool HasHF
        {
            get { return algoView.HasHF; }
        }

        public bool HasIniFile
        {
            get { return algoView.HasIniFile; }
        }

        /// <summary>
        /// All three arguments reach the view unchanged; how number and restartAlgorithms are used
        /// is decided entirely by the view.
        /// </summary>
        public void SetExternalInput(int number, bool enable, bool restartAlgorithms)
        {
            algoView.SetExternalInput(number, enable, restartAlgorithms);
        }

        public System.Collections.Generic.List<string> GetOutput(int number)
        {
            return algoView.GetOutput(number);
        }

        public string GetAlgorithmsOutput(int number)
        {
            return algoView.GetAlgorithmsOutput(number);
        }

        public System.Collections.Generic.List<string> TheOutputList
        {
            get { return algoView.TheOutputList; }
        }

        /// <summary>
        /// The list reference is handed to the view as received.
        /// </summary>
        public void SetRTCMMessageTypes(System.Collections.Generic.List<int> types)
        {
            algoView.SetRTCMMessageTypes(types);
        }

        #endregion
    }
}
