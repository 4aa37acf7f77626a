namespace Lorlerix.Device.Generic.UI 
{ 
    /// <summary>
    /// Event arguments carrying the index of the list whose selection changed
    /// </summary>
    public class LD6LCDExtendedTextWheelSelectionChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Zero-based index of the column whose selection moved.
        /// </summary>
        public int ListIndex
        {
            get;
            set;
        }  
    }
}
