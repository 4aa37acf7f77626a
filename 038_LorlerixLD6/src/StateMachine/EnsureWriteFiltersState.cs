/*
 * On an XP Embedded system whose write filter is off, turns the filter on and goes to the reboot
 * preparation state; otherwise, or when a developer declines the prompt, it continues to drive
 * detection.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Utils;

namespace Lorlerix.LD6.StateMachine
{
	public class EnsureWriteFiltersState : LD6State
	{
		private static EnsureWriteFiltersState instance = new EnsureWriteFiltersState();

		private EnsureWriteFiltersState() : base("Ensuring Write Filters On") { }

		public static EnsureWriteFiltersState Instance
		{
			get { return EnsureWriteFiltersState.instance; }
		}

		protected override void OnExecute(Machine stateMachine)
		{
			if(WriteFilterManager.IsXPEmbedded && !WriteFilterManager.IsEnabled)
			{
				stateMachine.Log(this, "Write filter was disabled on startup", EventType.Information);

				bool proceed = true;
				// The prompt only appears when this developer marker file exists; without it the
				// filter is enabled with no question.
				if(File.Exists(@"c:\Lorlerix.dev"))
				{
					if(MessageBox.Show("Write filters not enabled - proceed with enabling and reboot?",
						"Dev mode override",
						MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
					{
						proceed = false;
						ld6.Log(this, "Overriding write-filter enabling and reboot", EventType.Debug);
						ld6.ReportDetail(this.Name + ": Overriding write-filter enabling and reboot");
					}
				}

				if(proceed)
				{
					// A failed enable is only reported; the reboot path is still taken.
					if(!WriteFilterManager.Enable())
						ld6.ReportDetail(this.Name + ": Error occurred enabling write filter");
					ld6.ChangeStateAsync(PrepareForRebootState.Instance);
					return;
				}
			}

			ld6.ChangeStateAsync(DriveDetectionState.Instance);
		}
	}
}
