/*
 * Code-behind for the TargetStatus user control, which listens for property-change notifications
 * from whatever object becomes its DataContext. Each DataContext change subscribes
 * changer_PropertyChanged to the new context's PropertyChanged event when that context implements
 * INotifyPropertyChanged, and the handler then checks for the Targets property name.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Dravonix.Model;
 

namespace Dravonix.View
{
    public partial class TargetStatus : UserControl
    {
        public TargetStatus()
        {
            InitializeComponent();
            InitTargets();
            /// <summary>
            /// Register for DataContextChanged event
            /// </summary>
            this.DataContextChanged += TargetMapView_DataContextChanged;

        }

        void TargetMapView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null context is skipped, as when the control is cleared or detached.
            if (this.DataContext != null)
            {
                // The as-cast yields null for contexts that do not implement
                // INotifyPropertyChanged, and those are then left unsubscribed.
                INotifyPropertyChanged changer =  this.DataContext as INotifyPropertyChanged;
                if (changer != null)
                {
                    changer.PropertyChanged += changer_PropertyChanged;
                }

            }
        }

        void changer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The match is exact and case-sensitive, and a null or empty name, which by convention
            // means all properties changed, does not match.
            if (e.PropertyName == "Targets")
            {

            }
        }

        private void SetGPSSV(Dravonix.Model.TargetMapSymbolBase target)
        {
        }

        private void InitTargets()
        {
        }

        private void AddTarget(Dravonix.Model.TargetMapSymbolBase mtb)
        {
        }

    }

}
