using System.Windows;
using System.Windows.Controls;
using Dravonix.Model;

namespace Dravonix.View
{
    public partial class OnOffLight_Dark : UserControl
    {
        /// <summary>
        /// One instance of each colour is created once and swapped into the viewbox as needed.
        /// </summary>
        GreenButtonDark greenButton;
        RedButton redButton;
        GrayButton_Dark greyButton;
        /// <summary>
        /// Defaults to Unavalible. Every change runs AssertColour, so bindings update the shown light.
        /// </summary>
        public static readonly DependencyProperty OnOffStatusProperty = DependencyProperty.Register(
          "OnOffStatus", typeof(OnOffLightStatus), typeof(OnOffLight_Dark), new FrameworkPropertyMetadata(OnOffLightStatus.Unavalible, new PropertyChangedCallback(PropertyChangedCallback)));

        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as OnOffLight_Dark;
            control.AssertColour();
        }

        /// <summary>
        /// The lights must exist before OnOffStatus is set, because the change callback uses them.
        /// </summary>
        public OnOffLight_Dark()
        {
            InitializeComponent();
            greenButton = new GreenButtonDark();
            greyButton = new GrayButton_Dark();
            redButton = new RedButton();

            // Unavalible equals the registered default, so no change callback fires here. That is why
            // AssertColour is called explicitly next.
            OnOffStatus = OnOffLightStatus.Unavalible;
            AssertColour();
        }

        /// <summary>
        /// Any status other than InUse, including Unavalible, shows the grey light.
        /// </summary>
        private void AssertColour()
        {
            if (OnOffStatus == OnOffLightStatus.InUse)
            {
                buttonViewBox.Child = greenButton;
            }
            else if (OnOffStatus == OnOffLightStatus.Unavalible)
            {
                buttonViewBox.Child = greyButton;
            }
            else
            {
                buttonViewBox.Child = greyButton;
            }
        }

        public OnOffLightStatus OnOffStatus
        {
            get { return (OnOffLightStatus)GetValue(OnOffStatusProperty); }
            set { SetValue(OnOffStatusProperty, value); }
        }

    }
}
