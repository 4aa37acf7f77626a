/*
 * Keeps track of the current file for a document-style application: its path, display name and
 * window title, a most-recently-used list and an auto-start flag. The MRU list and the flag are
 * loaded from the current user's registry when the object is constructed, and they are written
 * back whenever either one changes. Menu commands and dialog results are turned into calls to the
 * Activity callback with a Mode and a path. The host does the actual clearing, loading and saving
 * in that callback. When the host gets MenuChange, it should rebuild the menu with CreateMenu,
 * because each menu reflects the state at the time it was built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using Microsoft.Win32;

namespace IXMETRA.AppDefn
{
	public class FileManager
	{
		/// <summary>
		/// Largest number of MRU entries kept in memory and in the registry's File0..File9 slots;
		/// it is also the modulus for the menu accelerator digits.
		/// </summary>
		public const int MRULimit = 10;

		//
		//	Events
		//

		public enum Mode { Clear, Save, Load, MenuChange, Exit }
		
		/// <summary>
		/// Receives every activity. The path is the file to load or save for Load and Save, and it
		/// is empty for the other modes.
		/// </summary>
		public delegate void Callback(Mode mode, string path);

		//
		//	Variables
		//

		public bool AppNameFirstInTitle = true;
		/// <summary>
		/// When true, CreateMenu adds a Launch item. That item gets no click handler here.
		/// </summary>
		public bool LaunchInMenu = false;

		/// <summary>
		/// Raised through OnActivity. It may be null.
		/// </summary>
		public Callback Activity;

		/// <summary>
		/// Opened by Initialise when auto-start is off and the MRU list is not empty.
		/// </summary>
		public string DefaultPath;

		private string appName;
		private string extn;
		private string filter;
		private string appExtra;
		
		private string path;
		private string name;

		/// <summary>
		/// Defaults to true until ReadRegistry finds a stored value that parses.
		/// </summary>
		private bool isAutoStart = true;

		/// <summary>
		/// Newest entry first. While a file is named, entry 0 is normally that file, which is why
		/// CreateMenu and AddToMRU treat index 0 specially.
		/// </summary>
		private List<string> mostRecentlyUsed;
		
		//
		//	Constructor
		//

		public FileManager(string _appName, string _extn)
		{
			appName = _appName;
			extn = _extn;

			// Builds a two-entry dialog filter. For example, appName "Rig" and extn "ixm" give
			// "Rig (*.ixm)|*.ixm|All Files (*.*)|*.*".
			filter = appName + " (*." + extn + ")|*." + extn + "|All Files (*.*)|*.*";

			path = String.Empty;
			name = String.Empty;

			mostRecentlyUsed = new List<string>();
			
			// Done last, so the empty MRU list already exists when ReadRegistry refills it.
			ReadRegistry();
		}
		
		//
		//	Properties
		//

		public bool IsUnNamed
		{
			get { return string.IsNullOrEmpty(path); }
		}

		public string Path
		{
			get { return path; }
			set { SetPath(value); }
		}

		public string Name
		{
			get { return name; }
		}

		public string AppTitle
		{
			// For appName "Rig", name "Bench" and appExtra "v2", this gives "Rig : Bench    v2",
			// or "Bench : Rig    v2" when AppNameFirstInTitle is false. With no name, the result
			// is just "Rig" plus any extra.
			get
			{
				string title;

				if (String.IsNullOrEmpty(name))
				{
					title =  appName;
				}
				else if (AppNameFirstInTitle)
				{
					title =  appName + " : " + name;
				}
				else
				{
					title =  name + " : " + appName;
				}

				if (!string.IsNullOrEmpty(appExtra))
				{
					title += "    " + appExtra;
				}

				return title;
			}
		}

		public string AppExtra
		{
			get { return appExtra; }
			set { appExtra = value; }
		}

		//
		//	Menu operations
		//

		public void Initialise()
		{
			// With auto-start on, the most recent file is reopened. Otherwise DefaultPath is used,
			// but only when the MRU list has at least one entry. If neither applies, the host gets
			// Clear.
			if (isAutoStart && mostRecentlyUsed.Count > 0)
			{
				OnOpenRecent(mostRecentlyUsed[0]);
			}
			else if (mostRecentlyUsed.Count > 0 && !string.IsNullOrEmpty(DefaultPath))
			{
				OnOpenRecent(DefaultPath);
			}
			else
			{
				OnNew();
			}
			
		}

		public void SetPath(string newPath)
		{
			// Setting the same path again does nothing, so the MRU order and the registry are not
			// touched and no MenuChange is raised.
			if (path != newPath)
			{
				// The MRU list is updated before path changes, so AddToMRU still sees the old
				// IsUnNamed state.
				AddToMRU(newPath, false);
				
				path = newPath;

				name = ExtractNameFromPath(path, extn);

				OnActivity(Mode.MenuChange, String.Empty);
			}
		}

		public void OnNew()
		{
			path = String.Empty;
			name = String.Empty;

			// Clear comes before MenuChange, so the host empties its document before it redraws
			// the menu for the now unnamed file.
			OnActivity(Mode.Clear, String.Empty);
			OnActivity(Mode.MenuChange, String.Empty);
		}

		public void OnOpen()
		{
			System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();

			dialog.Title = "Open " + appName;
			
			// The chosen file does not have to exist. The host's Load handler has to cope with a
			// missing file.
			dialog.CheckFileExists = false;
			dialog.FileName = path;
			dialog.Filter = filter;
								
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				// The path is taken before Load is raised, so the callback receives the new path
				// and Name is already updated.
				SetPath(dialog.FileName);

				OnActivity(Mode.Load, path);
			}
		}
		
		public void OnArchive()
		{
			System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
			
			dialog.Title = "Archive " + appName;
									
			dialog.AddExtension = true;
			dialog.CheckFileExists = false;
			dialog.CheckPathExists = true;
			dialog.DefaultExt = extn;	
			dialog.FileName = path;
			dialog.Filter = filter;

			if (dialog.ShowDialog() == DialogResult.OK)
			{
				// The file is saved under the chosen name, but the current path is left unchanged,
				// so work continues under the existing name.
				OnActivity(Mode.Save, dialog.FileName);

				// The archive is inserted just below the current file. For example, with MRU [A,
				// B], current file A, archiving to C gives [A, C, B].
				AddToMRU(dialog.FileName, true);
			}
		}
		
		public void OnRename()
		{
			System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
			
			dialog.Title = "Rename " + appName;
									
			dialog.AddExtension = true;
			dialog.CheckFileExists = false;
			dialog.CheckPathExists = true;
			dialog.DefaultExt = extn;	
			dialog.FileName = path;
			dialog.Filter = filter;

			if (dialog.ShowDialog() == DialogResult.OK)
			{
				// The file is renamed first and then saved under the new path, so the host writes
				// the document to the new file.
				SetPath(dialog.FileName);

				OnActivity(Mode.Save, path);
			}
		}
		
		public void OnToggleAutoStart()
		{
			isAutoStart = !isAutoStart;

			WriteRegistry();
			
			OnActivity(Mode.MenuChange, String.Empty);
		}
		
		public void OnOpenRecent(string recentPath)
		{
			SetPath(recentPath);

			OnActivity(Mode.Load, path);
		}
		
		public void OnExit()
		{
			OnActivity(Mode.Exit, String.Empty);
		}
		
		//
		//	Activity (overridable)
		//

		public virtual void OnActivity(Mode mode, string path)
		{
			// The delegate is copied to a local first, so an unsubscribe between the null check
			// and the call cannot leave a null to invoke.
			Callback h = Activity;

			if (h != null)
			{
				h(mode, path);
			}
		}

		//
		//	Helpers
		//

		static public string ChangeExtension(string path, string extn)
		{
			// Uses the last dot anywhere in the path. Examples: ("a.txt", "cfg") gives "a.cfg",
			// ("a.txt", ".cfg") gives "a.cfg", ("a.txt", "") gives "a", and ("a", "cfg") gives
			// "a.cfg".
			int dot = path.LastIndexOf('.');

			if (dot < 0)
			{
				//
				//	No extension to start with

				if (String.IsNullOrEmpty(extn)) return path;

				if (extn[0] == '.') return path + extn;

				return path + "." + extn;
			}
			else if (String.IsNullOrEmpty(extn))
			{
				return path.Substring(0, dot);
			}
			else if (extn[0] == '.')
			{
				return path.Substring(0, dot) + extn;
			}
			else
			{
				// The old dot is kept and only the text after it is replaced.
				return path.Substring(0, dot+1) + extn;
			}
		}

		public ToolStripMenuItem CreateMenu()
		{
			ToolStripMenuItem menu = new ToolStripMenuItem("&File");

			ToolStripMenuItem item;

			item = (ToolStripMenuItem)menu.DropDownItems.Add("&New");

			item.Click += Action.CreateHandler(OnNew);
			item.ToolTipText = "Clear the current configuration ready to start building up another one.";

			item = (ToolStripMenuItem)menu.DropDownItems.Add("&Open...");
			
			item.Click += Action.CreateHandler(OnOpen);
			item.ToolTipText = "Open a new configuration from a file.";
			
			menu.DropDownItems.Add(new ToolStripSeparator());

			item = (ToolStripMenuItem)menu.DropDownItems.Add("&Archive...");
			
			item.Click += Action.CreateHandler(OnArchive);
			item.ToolTipText = "Save this configuration to file under a different name, and continue with the existing name.";
			
			item = (ToolStripMenuItem)menu.DropDownItems.Add("&Rename...");
			
			item.Click += Action.CreateHandler(OnRename);
			item.ToolTipText = "Change the name of this configuration by saving it to a file.";

			
			menu.DropDownItems.Add(new ToolStripSeparator());


			item = (ToolStripMenuItem)menu.DropDownItems.Add("Auto-&Start");
			
			item.Click += Action.CreateHandler(OnToggleAutoStart);
			// The check mark is fixed when the menu is built. Toggling raises MenuChange so the
			// host can rebuild the menu with the new state.
			item.Checked = isAutoStart;
			item.ToolTipText = "When checked the curent configuration will automatically be loaded on start up.";

			int count = mostRecentlyUsed.Count;

			// While a file is named, MRU entry 0 is the open file, so it is left out of the
			// recent-file items.
			int skip = this.IsUnNamed ? 0 : 1;

			if (count > skip)
			{
				//	Most recently used files

				menu.DropDownItems.Add(new ToolStripSeparator());
				
				int sequence = 1;

				for (int i=skip; i<count; i++)
				{
					string mruPath = mostRecentlyUsed[i];
					string mruName = ExtractNameFromPath(mruPath, extn);

					// Accelerators count 1 to 9 and then wrap. The tenth listed item, possible
					// only when nothing is named, gets "&0".
					string text = "&" + (sequence % MRULimit).ToString() + " " + mruName;
					
					sequence++;

					item = (ToolStripMenuItem)menu.DropDownItems.Add(text);
					
					// Each item captures its own mruPath, so a click reopens the path that was
					// listed when the menu was built.
					item.Click += Action.CreateHandler<string>(OnOpenRecent, mruPath);
					item.ToolTipText = "Open the configuration '" + mruPath + "'.";
				}
			}

			//	Launch (if in the menu)

			if (LaunchInMenu)
			{
				menu.DropDownItems.Add(new ToolStripSeparator());
				
				ToolStripMenuItem launch = (ToolStripMenuItem)menu.DropDownItems.Add("&Launch");
				
				// Launch is disabled when no recent file other than the current one is listed.
				if (count <= skip) launch.Enabled = false;
			}

			menu.DropDownItems.Add(new ToolStripSeparator());

			item = (ToolStripMenuItem)menu.DropDownItems.Add("E&xit");
			
			item.Click += Action.CreateHandler(OnExit);
			item.ToolTipText = "Exit the application.";

			return menu;
		}
		
		static private string ExtractNameFromPath(string path, string extn)
		{
			int slash = path.LastIndexOf('\\');
			
			// Takes the text after the last backslash. For "C:\cfg\rig.ixm" with extn "ixm", this
			// gives "rig.ixm" here and "rig" after the check below.
			string name = (slash > 0) ? path.Substring(slash + 1) : path;

			int dot = name.LastIndexOf('.');
			
			// The extension is removed only when it matches extn exactly, with case counting. A
			// name that starts with its only dot, such as ".ixm", is kept whole.
			if (dot > 0)
			{
				string ext = name.Substring(dot + 1);
				
				if (ext == extn)
				{
					name = name.Substring(0, dot);
				}
			}

			return name;
		}

		private void WriteRegistry()
		{
			RegistryKey appskey = null;
			RegistryKey mrukey = null;

			try
			{
				string configPath = "Software\\Sample Vendor\\" + appName;
				
				// Uses a per-user key named after appName. CreateSubKey opens the key if it
				// already exists.
				appskey = Registry.CurrentUser.CreateSubKey(configPath);
			
				if (appskey == null) return;

				appskey.SetValue("AutoStart", isAutoStart);
				
				mrukey = appskey.CreateSubKey("MRU");

				if (mrukey == null)
				{
					appskey.Close();

					return;
				}

				int count = mostRecentlyUsed.Count;
				
				for (int i=0; i<count; i++)
				{
					mrukey.SetValue("File" + i.ToString(), mostRecentlyUsed[i]);
				}

				// Slots beyond the current count are deleted, so a shorter list does not leave old
				// entries that ReadRegistry would read back.
				for (int i=count; i<MRULimit; i++)
				{
					mrukey.DeleteValue("File" + i.ToString());
				}
			
			}
			catch (Exception)
			{
			}
			finally
			{
				if (mrukey != null) mrukey.Close();
				if (appskey != null) appskey.Close();
			}
		}

		private void ReadRegistry()
		{
			//	The constructor does this on creation

			RegistryKey appskey = null;
			RegistryKey mrukey = null;

			try
			{
				string configPath = "Software\\Sample Vendor\\" + appName;
				
				appskey = Registry.CurrentUser.OpenSubKey(configPath);
			
				if (appskey == null) return;

				// The flag is read back as text and parsed. If the text does not parse,
				// isAutoStart keeps its current value.
				string str = appskey.GetValue("AutoStart", isAutoStart.ToString()) as string;
				
				bool boo;

				if (Boolean.TryParse(str, out boo))
				{
					isAutoStart = boo;
				}

				mrukey = appskey.OpenSubKey("MRU");

				if (mrukey == null) return;
				
				// The list is cleared only once the MRU subkey exists. Without that subkey, the
				// list stays as the constructor left it.
				mostRecentlyUsed.Clear();

				for (int i=0; i<MRULimit; i++)
				{
					string mruPath = mrukey.GetValue("File" + i.ToString(), String.Empty) as string;

					// Reading stops at the first empty or missing slot, so no later slots are
					// read.
					if (String.IsNullOrEmpty(mruPath)) return;
					
					// Files that no longer exist are dropped. The next WriteRegistry closes the
					// gaps in the slot numbering.
					if (File.Exists(mruPath))
					{
						mostRecentlyUsed.Add(mruPath);
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				if (mrukey != null) mrukey.Close();
				if (appskey != null) appskey.Close();
			}
		}
		
		//
		//	Most Recently Used management
		//

		private void AddToMRU(string newPath, bool asArchive)
		{
			int length = mostRecentlyUsed.Count;
			
			// Runs backwards so that RemoveAt does not shift entries that have not been checked
			// yet. Every copy of newPath is removed.
			for (int i=length-1; i>=0; i--)
			{
				if (mostRecentlyUsed[i] == newPath)
				{
					mostRecentlyUsed.RemoveAt(i);
				}
			}

			if (asArchive)
			{
				// An archive goes in at position 1 while a file is named, so the current file
				// stays at position 0.
				int pos = IsUnNamed ? 0 : 1;
				
				mostRecentlyUsed.Insert(pos, newPath);
			}
			else
			{
				mostRecentlyUsed.Insert(0, newPath);
			}

			
			length = mostRecentlyUsed.Count;

			if (length > MRULimit)
			{
				// Trims the oldest entries so no more than MRULimit remain.
				mostRecentlyUsed.RemoveRange(MRULimit, length - MRULimit);
			}

			// Every MRU change is saved straight away, including the one made by SetPath.
			WriteRegistry();
		}

	}
}
