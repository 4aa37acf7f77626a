/*
 * Defines a user control whose code does nothing but load its XAML layout when it is constructed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Dravonix.View
{
	/// <summary>
	/// Interaction logic for DaySatellite.xaml
	/// </summary>
	public partial class DaySatellite : UserControl
	{
        public DaySatellite()
		{
			this.InitializeComponent();
		}
	}
}
