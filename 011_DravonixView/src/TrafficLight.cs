/*
 * Displays one of six coloured button controls inside buttonViewBox, chosen by the Status
 * dependency property. Every change to Status goes through the registered change callback to
 * AssertColour, which swaps the box's child. The six buttons are created once in the constructor
 * and reused on each swap. Title and TitleForeground pass straight through to the title element.
 */
namespace Dravonix.View {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using Dravonix.Model;

    /// <summary>
    /// Interaction logic for TrafficLight.xaml
    /// </summary>
    public partial class TrafficLight : UserControl {
		/// <summary>
		/// One instance per colour is kept for the control's lifetime, so a status change swaps an
		/// existing button in and does not create a new one.
		/// </summary>
		private GreenButton   greenButton;
		private RedButton      redButton;
		private OrangeButton orangeButton;
		private BlueButton     blueButton;
		private BlackButton   blackButton;
		private GreyButton     greyButton;

		#region Status Dependency Property
        /// <summary>
        /// The callback runs only when the value actually changes, so setting the default OK again
        /// does nothing.
        /// </summary>
        public static readonly DependencyProperty StatusProperty = DependencyProperty.Register(
			"Status", typeof(TrafficLightStatus), typeof(TrafficLight),
            new FrameworkPropertyMetadata(
				TrafficLightStatus.OK,
				new PropertyChangedCallback(PropertyChangedCallback)
				)
        );
		#endregion

        public TrafficLight() {
            this.InitializeComponent();

            // The buttons must exist before AssertColour first runs, or it would place a null
            // child in the box.
            this.greenButton  = new GreenButton();
            this.redButton    = new RedButton();
            this.orangeButton = new OrangeButton();
            this.blueButton   = new BlueButton();
            this.blackButton  = new BlackButton();
            this.greyButton   = new GreyButton();

            // OK is already the default, so this set raises no change callback. The explicit
            // call below is what replaces the placeholder button from the XAML.
            this.Status = TrafficLightStatus.OK;
            this.AssertColour();
        }

        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			// The callback is static and shared by all instances, so d identifies which
			// TrafficLight changed.
			TrafficLight trafficLight = d as TrafficLight;
            trafficLight.AssertColour();
        }

        /// <summary>
        /// NOTSET, and any value outside the named cases, shows the grey button.
        /// </summary>
        private void AssertColour() {
            // For example, setting Status to Warning places orangeButton in the view box and
            // removes whatever button was shown before.
            switch (this.Status) {
                case TrafficLightStatus.OK:      this.buttonViewBox.Child = this.greenButton;  break;
                case TrafficLightStatus.Initialising:       this.buttonViewBox.Child = this.blueButton;   break;
                case TrafficLightStatus.Warning:     this.buttonViewBox.Child = this.orangeButton; break;
                case TrafficLightStatus.Alarm:        this.buttonViewBox.Child = this.redButton;    break;
                case TrafficLightStatus.Unknown:      this.buttonViewBox.Child = this.blackButton;  break;
                case TrafficLightStatus.NOTSET:
                default:                            this.buttonViewBox.Child = this.greyButton;   break;
            }
        }

        /// <summary>
        /// WPF bindings and styles call SetValue directly and skip this setter, so the display
        /// logic belongs in the change callback.
        /// </summary>
        public TrafficLightStatus Status {
            get { return (TrafficLightStatus)this.GetValue(StatusProperty); }
            set { this.SetValue(StatusProperty, value); }
        }

        /// <summary>
        /// This is a plain CLR property rather than a dependency property, so it cannot be the
        /// target of a binding.
        /// </summary>
        public string Title {
            get { return this.title.Text; }
            set { this.title.Text = value; }
        }

        public System.Windows.Media.Brush TitleForeground {
            get { return this.title.Foreground; }
            set { this.title.Foreground = value; }
        }
    }
}
