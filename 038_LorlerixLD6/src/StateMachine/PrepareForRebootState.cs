/*
 * Keeps a count of consecutive recovery reboots in a one-line text file. The file goes on D when
 * HaveD is set; otherwise it goes on C, where on XP Embedded the write filter is disabled around
 * the write. RecordSuccessfulReboot deletes the count files, so the next failure counts from one
 * again.
 */
using System;
using System.IO;
using System.Threading;
using static IXMETRA.Timer;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Device.Generic.UI;
using Lorlerix.LD6.StateMachine.FactoryReset;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Utils;
using Page = Lorlerix.Device.Generic.UI.DialogPage;

namespace Lorlerix.LD6.StateMachine
{
	/// <summary>
	/// Increments the count of reboots, then reboots the unit.
	///
	/// Once the count exceeds maxReboots, the user is asked whether to
	/// archive logs to a USB drive before the unit is shut down.
	/// </summary>
	public class PrepareForRebootState : LD6State
	{
		private static PrepareForRebootState instance = new PrepareForRebootState();
		public static PrepareForRebootState Instance { get { return instance; } }

		private const int maxReboots = 5; // maximum number of reboots for auto recovery

		private const string dErrorFile = "d:\\Lorlerix\\mmi\\rebooting.txt";
		private const string cErrorFile = "c:\\Lorlerix\\mmi\\rebooting.txt";

		private const string rebootMessage = "The system cannot continue.\r\n\r\nRebooting to attempt recovery - please wait.";
		private const string fatalMessage = "Cannot attempt further recovery. Please contact Lorlerix Support for further assistance.\r\n\r\nTo archive logs, press Yes, then insert USB drive. Press No to shutdown unit.";
        private const string filterMessage = "Enabling write filter.\r\n\r\nPlease wait as this may take some time";

        private PrepareForRebootState() : base("Preparing To Reboot") { }

        protected override void OnLD6Prepare()
        {
			Thresholds.Update(120.0, 300.0, 600.0);
        }

		protected override void OnExecute(Machine stateMachine)
		{
			// A file holding 5 gives 6, which exceeds maxReboots and shows the fatal dialog.
			int count = IncrementRebootCount();
            if (count > maxReboots)
            {
				Page fatal = new Page("Fatal System State", fatalMessage);
				// allow the user to respond to fatal message
				fatal.Topmost = true;
				fatal.ShowDialog();
                // Only a Yes (true) result archives logs. No, or a dialog closed without a result,
                // goes straight to the reboot.
                if (fatal.DialogResult.GetValueOrDefault() && fatal.DialogResult.HasValue)
                {
					ld6.ReportDetailTimed("Insert USB drive to archive logs", TimeSpan.Zero);
                    
                    // NextState is set before the change, so ProcessUSBState carries on to the
                    // reboot when it finishes.
                    ProcessUSBState.Instance.NextState = RebootLD6State.Instance;
                    ld6.ChangeStateAsync(ProcessUSBState.Instance);
                    return;
				}
			}
			ld6.ChangeStateAsync(RebootLD6State.Instance);
		}
		private int IncrementRebootCount()
		{
			int count = 0;
			bool filter = false;
			string path = null;
			if (HaveD)
			{
				path = dErrorFile;
			}
			else
			{
				path = cErrorFile;
				if (WriteFilterManager.IsXPEmbedded)
				{
					ld6.Log(this, "Disabling system write filter", EventType.Info);
					Page page = new Page("Resetting filter", filterMessage, false);
					page.Topmost = true;
					page.Show();
					// Only a successful Disable(true) sets filter. The filter is re-enabled after
					// writing only in that case; after the Disable(false) fallback it is not.
					if (WriteFilterManager.Disable(true))
					{
						filter = true;
					}
					else if (WriteFilterManager.Disable(false))
					{
						filter = false;
					}
					else
					{
						ld6.Log(this, "Error disabling write filter", EventType.Warning);
					}
					// The notice stays on screen for at least five seconds.
					Thread.Sleep(5000);
					page.Close();
					page = null;
				}
			}
			// A missing file, an empty file or an unparsable first line all leave count at 0,
			// because TryParse sets it to 0 on failure, so 1 is written.
			if (File.Exists(path))
			{
				string[] lines = File.ReadAllLines(path);
				if (lines.Length > 0)
				{
					int.TryParse(lines[0], out count);
				}
				else
				{
					ld6.Log(this, "Reboot file format incorrect", EventType.Debug);
				}
			}
			count++;
			// CreateDirectory does nothing if the directory already exists.
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			StreamWriter writer = new StreamWriter(File.OpenWrite(path));
			writer.WriteLine(count.ToString());
			writer.Flush();
			writer.Dispose();
			writer = null;
			if (filter)
			{
				if (!WriteFilterManager.Enable())
				{
					ld6.Log(this, "Error re-enabling write filter", EventType.Warning);
				}
			}
			return count;
		}
		internal void RecordSuccessfulReboot()
		{
			RemoveCountFiles();
		}
		private void RemoveCountFiles()
		{
			// The D file is removed only when HaveD. The C file is removed with the filter
			// disabled around the delete on XP Embedded.
			if (HaveD && File.Exists(dErrorFile))
			{
				File.Delete(dErrorFile);
			}
			if (File.Exists(cErrorFile))
			{
				if (WriteFilterManager.IsXPEmbedded)
				{
					WriteFilterManager.Disable(true);
				}
				File.Delete(cErrorFile);
				if (WriteFilterManager.IsXPEmbedded)
				{
					WriteFilterManager.Enable();
				}
			}
		}
	}
}
