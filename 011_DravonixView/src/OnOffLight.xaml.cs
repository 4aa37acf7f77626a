using System.Windows;
using System.Windows.Controls;
using Dravonix.Model;

namespace Dravonix.View
{
	public partial class OnOffLight : UserControl
	{
		#region Dependency Property Code

		public static readonly DependencyProperty OnOffStatusProperty = DependencyProperty.Register("OnOffStatus", typeof(OnOffLightStatus), typeof(OnOffLight), new FrameworkPropertyMetadata(OnOffLightStatus.Unavalible, new PropertyChangedCallback(PropertyChangedCallback)));

		public OnOffLightStatus OnOffStatus
		{
			get
			{
				return (OnOffLightStatus)GetValue(OnOffStatusProperty);
			}

			set
			{
				SetValue(OnOffStatusProperty, value);
			}
		} // OnOffStatus

		#endregion

		#region Private Data

		private GreenButton			greenButton;
		private RedButton				redButton;
		private GreyButton			greyButton;

		#endregion

		/// <summary>
		/// Runs on every status change, including one from a binding, so the lamp follows the bound
		/// value.
		/// </summary>
		private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var lite = d as OnOffLight;
			lite.AssertColour();
		} // PropertyChangedCallback

		public OnOffLight()
		{
			InitializeComponent();
			// Each lamp face is built once and swapped into the view box, not recreated per
			// change.
			greenButton = new GreenButton();
			greyButton = new GreyButton();
			redButton = new RedButton();
			OnOffStatus = OnOffLightStatus.Unavalible;
			// Unavalible equals the registered default, so setting it raises no change callback; this
			// call shows the first face.
			AssertColour();
		} // OnOffLight

		private void AssertColour()
		{
			// Any status other than InUse shows the grey face.
			if (OnOffStatus == OnOffLightStatus.InUse)
				buttonViewBox.Child = greenButton;
			else if (OnOffStatus == OnOffLightStatus.Unavalible)
				buttonViewBox.Child = greyButton;
			else buttonViewBox.Child = greyButton;
		} // AssertColour
	}
}
