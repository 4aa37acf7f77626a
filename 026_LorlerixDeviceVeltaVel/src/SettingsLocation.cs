/*
 * Holds a live-settings path given at construction and returns it unchanged.
 */
using Lorlerix.API;
using Lorlerix.API.Tools;

namespace Lorlerix.Device.VeltaVel
{
	public class SettingsLocation : ILiveSettingsLocation
	{
		private string liveSettingsPath;
		public SettingsLocation(string path)
		{
			this.liveSettingsPath = path;
		}
		
		public string LiveSettingsPath{
			get{
				return liveSettingsPath;
			}
		}
	}
}
