namespace Lorlerix.Device.Generic.UI
{
    using System.Windows;
	using System.Windows.Markup;

	public partial class DeviceDataTemplate : ResourceDictionary
	{
	}
}
