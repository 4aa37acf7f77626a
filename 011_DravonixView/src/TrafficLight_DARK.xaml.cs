/*
 * User control that shows one of six prebuilt button faces in buttonViewBox, chosen by its Status
 * dependency property. The constructor builds every face once. After that, each change of Status
 * runs through the static change callback to AssertColour, which swaps the viewbox child. Title
 * and TitleForeground are plain properties that read and write the title text element directly, so
 * they cannot be binding targets.
 */
using System.Windows;
using System.Windows.Controls;
using Dravonix.Model;

namespace Dravonix.View
{
	public partial class TrafficLight_DARK : UserControl
	{
		#region Dependency Property Code

		public static readonly DependencyProperty StatusProperty = DependencyProperty.Register("Status", typeof(TrafficLightStatus), typeof(TrafficLight_DARK), new FrameworkPropertyMetadata(TrafficLightStatus.OK, new PropertyChangedCallback(PropertyChangedCallback)));

		public TrafficLightStatus Status
		{
			get
			{
				return (TrafficLightStatus)GetValue(StatusProperty);
			}

			set
			{
				SetValue(StatusProperty, value);
			}
		} // Status

		#endregion
		#region Other DPs

		public string Title
		{
			get { return title.Text; }
			set { title.Text = value; }
		} // Title

		public System.Windows.Media.Brush TitleForeground
		{
			get { return title.Foreground; }
			set { title.Foreground = value; }
		} // TitleForeground

		#endregion

		#region Private Data

		private GreenButtonDark greenButton;
		private RedButton	redButton;
		private OrangeButton_DARK orangeButton;
		private BlueButton		blueButton;
		private BlackButton		blackButton;
		private GrayButton_Dark		greyButton;

		#endregion

		/// <summary>
		/// The cast relies on the property being set on a TrafficLight_DARK instance.
		/// </summary>
		private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var lite = d as TrafficLight_DARK;
			lite.AssertColour();
		} // PropertyChangedCallback

		public TrafficLight_DARK()
		{
			InitializeComponent();
			// Each face is built once here and reused on every status switch rather than
			// recreated.
			greenButton = new GreenButtonDark();
			redButton = new RedButton();
			orangeButton = new OrangeButton_DARK();
			blueButton = new BlueButton();
			blackButton = new BlackButton();
			greyButton = new GrayButton_Dark();
			Status = TrafficLightStatus.OK;
			// OK equals the registered default, so setting it raises no change callback; this
			// call shows the first face.
			AssertColour();
		} // TrafficLight_DARK

		private void AssertColour()
		{
			switch(Status)
			{
			case TrafficLightStatus.OK:
				buttonViewBox.Child = greenButton;
				break;
			case TrafficLightStatus.Initialising:
				buttonViewBox.Child = blueButton;
				break;
			case TrafficLightStatus.Warning:
				buttonViewBox.Child = orangeButton;
				break;
			case TrafficLightStatus.Alarm:
				buttonViewBox.Child = redButton;
				break;
			case TrafficLightStatus.Unknown:
				buttonViewBox.Child = blackButton;
				break;
			// Any status without a case above, including a value outside the enum's named members,
			// shows the grey face.
			default:
				buttonViewBox.Child = greyButton;
				break;
			}
		} // AssertColour
	}
}
