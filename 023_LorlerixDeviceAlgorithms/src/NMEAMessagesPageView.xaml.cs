using System;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.Device.Algorithms
{
    /// <summary>
    /// Interaction logic for NMEAMessagesPageView.xaml
    /// </summary>
    public partial class NMEAMessagesPageView : UserControl
    {
        /// <summary>
        ///  View model for our element
        /// </summary>
        private NMEAMessagesPageViewModel model;

        /// <summary>
        ///  Constructor to our NMEAMessagesPageView class.
        /// </summary>
        public NMEAMessagesPageView()
        {
            InitializeComponent();
        }

        /// <summary>
        ///  Method that is called when the user control has been loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // references our view model
            model = this.DataContext as NMEAMessagesPageViewModel;
            // This subscription is removed on Unload, so a view that is loaded again does not get
            // a second handler.
            model.ModelChanged += new EventHandler(model_ModelChanged);

            UpdateButtonStates();
        }


        /// <summary>
        /// Method that is called when the user control is unloaded.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate for the same target and method counts as equal, so this removes the
            // handler added on Load.
            model.ModelChanged -= new EventHandler(model_ModelChanged);
            model = null;
        }

        /// <summary>
        /// Method that acts when the user selects an item in the output list.
        /// </summary>
        /// <remarks>
        /// Updates the enabled state of the buttons for the new selection.
        /// </remarks>
        private void output_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateButtonStates();
        }

        /// <summary>
        /// Method that acts when the view model has changed.
        /// </summary>
        private void model_ModelChanged(object sender, EventArgs e)
        {
            UpdateButtonStates();
        }

        /// <summary>
        /// Updates the buttons state
        /// </summary>
        private void UpdateButtonStates()
        {
            NMEAMessagesPageViewModel mvm = DataContext as NMEAMessagesPageViewModel;

            // With no selection, the single Enable and Disable buttons keep their previous state.
            if (mvm.Output.SelectedItem != null)
            {
                bool selected = mvm.Output.SelectedItem.IsSelectedItem;
                btnEnable.IsEnabled = !selected;
                btnDisable.IsEnabled = selected;
            }

            // Both flags start true. With an empty item list both stay true, so both All buttons
            // are disabled.
            bool allenabled = true;
            bool alldisabled = true;
            foreach (TextWheelItem item in mvm.Output.ItemList)
            {
                if (item.IsSelectedItem)
                    alldisabled = false;
                else
                    allenabled = false;
            }

            // For example, with two of three items on, both All buttons are enabled. With all
            // three on, only Disable All is enabled.
            btnEnableAll.IsEnabled = !allenabled;
            btnDisableAll.IsEnabled = !alldisabled;

            // Hidden keeps the warning's layout space, so the buttons do not move when it appears.
            warningMessage.Visibility = mvm.DisplayWarning ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
