using System.Collections.Generic;
using System.ComponentModel;

namespace Lorlerix.Device.Algorithms
{
    /// <summary>
    /// Holds the NMEA output setup for one algorithm: the correction service name, the algorithm
    /// number and the sentences sent.
    /// </summary>
    public class NMEASetup : INotifyPropertyChanged
    {
        /// <summary>
        /// Setup defaults
        /// </summary>
        public NMEASetup()
        {
            // set attributes to default
            SetToDefault();
        }

        /// <summary>
        /// Sets the attributes to their default values
        /// </summary>
        public void SetToDefault()
        {
            // initialize attributes
            ServiceName = "";
            // Zero lies outside the 1 to 3 range that AlgorithmsPageView accepts, so a default
            // setup is shown as algorithm 1.
            AlgorithmNumber = 0;
        }

        /// <summary>
        /// Old values, for detecting changes
        /// </summary>
        public NMEASetup OldSetup { get; set; }

        /// <summary>
        /// A list that stores nmea message sentences.
        /// </summary>
        public List<string> NMEAStrings = new List<string>();

        public string ServiceName { get; set; }

        public int AlgorithmNumber { get; set; }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // fire event, if there are any listeners
            PropertyChangedEventHandler handlers = this.PropertyChanged;
            // The handler list is copied to a local first, so a listener removed between the null
            // check and the call cannot cause a null reference.
            if (handlers != null)
            {
                handlers(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
