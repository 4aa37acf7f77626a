/*
 * A status light that shows one of four prebuilt coloured button controls inside buttonViewBox,
 * chosen by the Status dependency property. Every change to Status runs the changed callback,
 * which calls AssertColour to swap the viewbox child, while Title and TitleForeground pass
 * straight through to the title element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Dravonix.Model;

namespace Dravonix.View
{
    /// <summary>
    /// Interaction logic for LBandStatusLight.xaml
    /// </summary>
    public partial class LBandStatusLight : UserControl
    {
        /// <summary>
        /// Each button is built once in the constructor and reused, so switching status moves an
        /// existing instance into the viewbox rather than creating a new one.
        /// </summary>
        private GreenButton greenButton;
        private RedButton redButton;
        private OrangeButton orangeButton;
        private GreyButton greyButton;

        public LBandStatusLight()
        {
            // This must run first, because AssertColour reads buttonViewBox, which exists only
            // once the XAML is loaded.
            InitializeComponent();

            greenButton = new GreenButton();
            redButton = new RedButton();
            orangeButton = new OrangeButton();
            greyButton = new GreyButton();

            // NoLock equals the metadata default, so this assignment raises no changed callback.
            // The explicit call below replaces the RedButton declared in XAML with the grey light.
            Status = LBandLightStatus.NoLock;
            AssertColour();
        }

        /// <summary>
        /// WPF calls the callback only when the value actually changes, so setting Status to its
        /// current value does not re-run AssertColour.
        /// </summary>
        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register("Status", typeof(LBandLightStatus), typeof(LBandStatusLight), new FrameworkPropertyMetadata(LBandLightStatus.NoLock, PropertyChangedCallback));

        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var Instance = d as LBandStatusLight;
            Instance.AssertColour();
        }

        private void AssertColour()
        {
            // A Status outside these four cases leaves the current child in place.
            switch (Status) 
            {
                case LBandLightStatus.NoLock:
                    buttonViewBox.Child = greyButton;
                    break;
                case LBandLightStatus.Good:
                    buttonViewBox.Child = greenButton;
                    break;
                case LBandLightStatus.Poor:
                    buttonViewBox.Child = redButton;
                    break;
                case LBandLightStatus.Medium:
                    buttonViewBox.Child = orangeButton;
                    break;               
            }
        }

        public LBandLightStatus Status
        {
            get { return (LBandLightStatus)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        /// <summary>
        /// Title is a plain CLR property rather than a dependency property, so it can be set
        /// directly but cannot be the target of a binding.
        /// </summary>
        public string Title
        {
            get { return title.Text; }
            set { title.Text = value; }
        }

        public Brush TitleForeground
        {
            get { return title.Foreground; }
            set { title.Foreground = value; }
        }


    }
}
