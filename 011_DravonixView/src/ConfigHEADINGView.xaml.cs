/*
 * Configuration panel for a heading input: it fills three combo boxes with display labels paired
 * with enum values for the I/O link type, heading type and heading source. It also registers the
 * two offset text boxes with a TextTracker and forwards the available port list to the embedded
 * port parameter control.
 */
using System.Windows;
using System.Windows.Controls;
using IXMETRA;

using Dravonix.Model;
using Dravonix.Work;



namespace Dravonix.View
{
    public partial class ConfigHEADINGView : UserControl
    {
        
        #region member variables
        private TextTracker textTracker;

        #endregion

        #region Constructors
        public ConfigHEADINGView()
        {
            InitializeComponent();

            // The three fill calls run before the SelectedIndex assignment below so the type box
            // already holds its two entries when the first one is selected.
            InitTypes();
            InitHeadingTypes();
            InitHeadingSources();


           
            comboBoxType.SelectedIndex = 0;

            // Both offset boxes go to one TextTracker whose MSBeforeChange is set to 100 before
            // either box is added.
            textTracker = new TextTracker();
            textTracker.MSBeforeChange = 100;

            textTracker.AddBox(this.textBoxOffset);
            textTracker.AddBox(this.textBoxOffset1);
        }

        private void InitHeadingSources()
        {
            SelectionHolder.AddSelector(comboBoxHeadingSource, "External", HeadingSourceLocation.External);
            SelectionHolder.AddSelector(comboBoxHeadingSource, "Internal", HeadingSourceLocation.Internal);
            
        }

        private void InitHeadingTypes()
        {
            SelectionHolder.AddSelector(comboBoxHeadingType, "HDT", HeadingType.HDT);
            SelectionHolder.AddSelector(comboBoxHeadingType, "THS", HeadingType.THS);

        }
        #endregion

        #region Model Accessor Methods
        private void InitTypes()
        {

            SelectionHolder.AddSelector(comboBoxType, "Serial Port", IOSystemType.SerialPort);
            SelectionHolder.AddSelector(comboBoxType, "TCP/IP", IOSystemType.ClientSocket);

        }
        /// <summary>
        /// Only passes the list through to comPortParamControl; this view keeps no copy of the
        /// ports.
        /// </summary>
        public void SetPorts(IArray<IOSystemPortInfo> commPorts)
        {
            comPortParamControl.SetPorts(commPorts);
        }
        #endregion

    }
}
