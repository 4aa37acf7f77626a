/*
 * Shows a software version on load. It uses the version stored in Settings.App when that matches
 * this assembly's version in three- or four-part form, and otherwise the assembly's own four-part
 * version.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Lorlerix.API.Logging;
using System.Reflection;
using Lorlerix.LD6.Infrastructure;


namespace Lorlerix.Device.LD6
{
	public partial class ReadVersionPage : Page
	{
        /// <summary>
        /// Read through reflection each time it is used, and Page_Loaded reads it up to three
        /// times.
        /// </summary>
        public string Version
        {
            get
            {
                Assembly currAsm = Assembly.GetExecutingAssembly();
                System.Reflection.AssemblyName assemblyName = currAsm.GetName();
                // "3" for Major.Minor.Build or "4" for Major.Minor.Build.Revision
                return assemblyName.Version.ToString(4);
            }
        }
        
		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
            try
            {
                InitializeComponent();
                string ld6SettingsVersion = Settings.App.SoftwareVersion;

                if (ld6SettingsVersion == Version.Substring(0, Version.LastIndexOf('.')))
                {
                    lbl_ld6settings_version.Content = ld6SettingsVersion;
                }
                else if (ld6SettingsVersion == Version)
                {
                    lbl_ld6settings_version.Content = ld6SettingsVersion;
                }
                else
                {
                    // Neither form matched, so the assembly's four-part version is shown.
                    lbl_ld6settings_version.Content = Version;
                }
            }
            catch (Exception ex)
            {
                EventReport eventReport = new EventReport("Caught Exception", EventType.Error, "System", ex.Message);
                EventLogger.TheEventLog.Add(eventReport);
            }
		}

        private void Page_Unloaded(object sender, RoutedEventArgs e)
		{
		}
    }

}
