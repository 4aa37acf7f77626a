using System.Collections.Generic;

namespace Lorlerix.LD6.StateMachine.FactoryReset
{
	/// <summary>
	/// Holds the factory, live and backup configuration paths for a factory reset, plus a list of
	/// user-modifiable file names.
	/// </summary>
	class ResetConfiguration
	{
		public string factoryConfigPath;
		public string liveConfigPath;
		public string backupPath;
		private List<string> userModifiable = new List<string>();

		public ResetConfiguration(string factory, string live, string backup)
		{
			factoryConfigPath = factory;
			liveConfigPath = live;
			backupPath = backup;
			userModifiable = new List<string>();
		}

		public string DravonixConfigPath
		{
			get
			{
				return @"c:\Documents and Settings\All Users\Application Data\Lorlerix\Dravonix";
			}
		}

		public IEnumerable<string> UserModifiableFiles
		{
			get
			{
				return this.userModifiable; 
			}
			// Each name is trimmed and lower-cased with the invariant culture, so " Foo.INI" is
			// stored as "foo.ini"; the setter replaces the list rather than adding to it.
			set
			{
				this.userModifiable = new List<string>();
				foreach (string s in value)
					this.userModifiable.Add(s.Trim().ToLowerInvariant());
			}
		}
	}
}
