using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.Device.Algorithms
{
    /// <summary>
    /// Interaction logic for AlgorithmsPageView.xaml
    /// </summary>
    public partial class AlgorithmsPageView : UserControl
    {
        /// <summary>
        /// View model for our element
        /// </summary>
        private AlgorithmsPageViewModel model;

        /// <summary>
        ///  Constructor to our AlgorithmsPageView class.
        /// </summary>
        public AlgorithmsPageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Method that is called when the user control has been loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            model = DataContext as AlgorithmsPageViewModel;

            ShowNMEASetup(model.NMEASetup.AlgorithmNumber);
        }

        /// <summary>
        /// Method to show available settings of the NMEA setup page
        /// </summary>
        private void ShowNMEASetup(int number)
        {
            // Any number outside 1 to 3 is shown as algorithm 1, including the default 0.
            if (number < 1 || number > 3)
                number = 1;

            // request solution
            solutionLabel.Content = number.ToString();

            // request service
            serviceLabel.Content = model.DisplayFriendlyName(Algorithms.Instance.GetAlgorithmsOutput(number));

            List<string> output = Algorithms.Instance.GetOutput(number);

            // set output
            string messages = "";
            // Sentences go two per line. For A, B, C, D the text is "A, B,\nC, D": odd indexes get
            // ", " and even indexes other than 0 get ",\n".
            for (int n = 0; n < output.Count; ++n)
            {
                if (n > 0 && n%2 == 1)
                    messages += ", ";
                else if (n > 0)
                    messages += ",\n";

                messages += output[n];
            }

            messagesLabel.Content = messages;

        }

        /// <summary>
        /// Method that acts when the user selects an item in the algorithm list.
        /// </summary>
        /// <remarks>
        /// Calls the get NMEA settings method as well as the method that displays the setup.
        /// </remarks>
        private void algorithm_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The settings are reloaded first so AlgorithmNumber matches the newly selected item
            // before the labels are redrawn.
            model.GetNMEASettings();
            ShowNMEASetup(model.NMEASetup.AlgorithmNumber);
        }
    }

    
}
