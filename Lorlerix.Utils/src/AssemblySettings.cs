using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Lorlerix.Utils
{
    /// <summary>
    /// The appSettings of an assembly's own configuration file. With no path it is the calling
    /// assembly's "&lt;assembly&gt;.config". A missing file reads as empty and is created by Save.
    /// </summary>
    public class AssemblySettings
    {
        private readonly Configuration config;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AssemblySettings()
            : this(Assembly.GetCallingAssembly().Location + ".config")
        {
        }

        public AssemblySettings(string path)
        {
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            map.ExeConfigFilename = path;
            config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
        }

        /// <summary>
        /// The value for key, or null when the key is not set. Setting a value adds the key.
        /// </summary>
        public string this[string key]
        {
            get
            {
                KeyValueConfigurationElement element = config.AppSettings.Settings[key];
                return element == null ? null : element.Value;
            }
            set
            {
                KeyValueConfigurationElement element = config.AppSettings.Settings[key];
                if (element == null)
                    config.AppSettings.Settings.Add(key, value);
                else
                    element.Value = value;
            }
        }

        public string Read(string key, string defaultValue)
        {
            string value = this[key];
            return value ?? defaultValue;
        }

        /// <summary>
        /// The keys that are set.
        /// </summary>
        public ICollection<string> Settings
        {
            get { return new List<string>(config.AppSettings.Settings.AllKeys); }
        }

        public void Save()
        {
            config.Save(ConfigurationSaveMode.Modified);
        }
    }
}
