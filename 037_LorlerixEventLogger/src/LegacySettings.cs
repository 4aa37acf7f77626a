/*
 * Keeps a live settings path and a config file path, and Initialise fills both with fixed
 * defaults.
 */
using System.Windows.Forms;
using Lorlerix.API.Tools;
using IXMETRA;

namespace Lorlerix.EventLogger
{
	public class LegacySettings : SettingsBase, ILiveSettingsLocation
	{
		private string configPath;

		public LegacySettings()
		{
		}

		/// <summary>
		/// Overwrites both paths, discarding any values already set through the properties, so
		/// custom paths must be assigned after this call.
		/// </summary>
		public override void Initialise()
		{
			LiveSettingsPath = Lorlerix.API.Tools.LiveSettings.DefaultSettingsPath;
			configPath = @"C:\Lorlerix\EventLogging\EventLogger.cfg";
		}

		public void Validate()
		{
		}

		public string LiveSettingsPath { get; set; }
		public string ConfigPath { get { return configPath; } set { configPath = value; } }
	}
}
