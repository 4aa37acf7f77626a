using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using IXMETRA;
using System.Xml.Serialization;

namespace Lorlerix.API.Tools
{
  /// <summary>
  /// Wraps the concept of an application setting object that is saved when the settings are changed, and may be loaded
  /// from a file or from an in-memory object.
  /// 
  /// Provides a mechanism for a 'last resort' source for settings - i.e., we check a file for settings first, but if the
  /// file doesn't exist, we ask the client to give us a settings source.
  /// </summary>
  public class LiveSettings
  {
    /// <summary>
    /// Notification that a setting has changed
    /// </summary>
    public event EventHandler SettingsChanged;

    /// <summary>
    /// Save immediately on change?
    /// </summary>
    [XmlIgnore]
    public bool AutomaticSave { get; set; }

    string settingsPath = DefaultSettingsPath;

    public LiveSettings()
    {
      AutomaticSave = false;
    }

    /// <summary>
    /// Check that the settings are sane - can be overloaded
    /// </summary>
    public virtual void Validate()
    {
    }

    /// <summary>
    /// Save the configuration to its SettingsPath
    /// </summary>
    public void Save()
    {
      IXMETRA.Utility.WriteToXML(SettingsPath, this);
    }

    /// <summary>
    /// Path to our settings
    /// </summary>
    protected string SettingsPath
    {
      get
      {
        return settingsPath;
      }
      set
      {
        bool changed = settingsPath != value;
        settingsPath = value;
        if (changed)
        {
          Save();
        }
      }
    }

    /// <summary>
    /// Client tells us that the properties are updated, we'll check for save.
    /// </summary>
    protected void PropertyUpdated()
    {
      if (AutomaticSave)
      {
        Save();
      }
      EventHandler handler = SettingsChanged;
      if (handler != null)
      {
        handler(this, EventArgs.Empty);
      }
    }


    /// <summary>
    /// Default settings path - same as application w/.cfg appended.
    /// </summary>
    public static string DefaultSettingsPath
    {
      get
      {
        return Assembly.GetEntryAssembly().Location + ".cfg";
      }
    }

    /// <summary>
    /// Construct static LiveSettings config object suitably initialised.
    /// 
    /// See Construct(ILiveSettingsLocation) below for details.
    /// </summary>
    /// <typeparam name="LiveSettingsType"></typeparam>
    /// <returns></returns>
    public static LiveSettingsType Construct<LiveSettingsType>() where LiveSettingsType : LiveSettings, new()
    {
      return Construct<LiveSettingsType>(new BasicSettings());
    }

    /// <summary>
    /// Construct static LiveSettings config object suitably initialised.
    /// 
    /// Settings are taken from a settings path provided by the location provider, which may itself retrieve this
    /// from the application settings.
    /// 
    /// If that isn't found, the settings are retrieved from the providing object and an initial save is written for
    /// later re-use.
    /// 
    /// Future changes will cause saves to occur at that location.
    /// </summary>
    /// <typeparam name="LiveSettingsType">Strongly typed settings object</typeparam>
    /// <param name="locationProvider">Provided of path and settings</param>
    /// <returns></returns>
    public static LiveSettingsType Construct<LiveSettingsType>(ILiveSettingsLocation locationProvider) where LiveSettingsType : LiveSettings, new()
    {
      LiveSettingsType settings = default(LiveSettingsType);
      if (File.Exists(locationProvider.LiveSettingsPath))
      {
        settings = LoadConfigurationFromFile<LiveSettingsType>(locationProvider.LiveSettingsPath);
      }

      if (settings == null)
      {
        settings = LoadConfigurationFromProvider<LiveSettingsType>(locationProvider);
      }
      if (settings == null)
      {
        throw new ArgumentException("Couldn't construct settings object", "locationProvider"); 
      }
      settings.Validate();
      settings.SettingsPath = locationProvider.LiveSettingsPath;
      settings.Save();
      settings.AutomaticSave = true;
      return settings;
    }

    private class BasicSettings:SettingsBase, ILiveSettingsLocation
    {
      public string LiveSettingsPath
      {
        get
        {
          return settingsPath;
        }
        set
        {
          settingsPath = value;
        }
      }

      string settingsPath = Assembly.GetEntryAssembly().Location + ".cfg";
    }

    static LiveSettingsType LoadConfigurationFromFile<LiveSettingsType>(string path)
    {
      return Utility.LoadFromXML<LiveSettingsType>(path);
    }

    static LiveSettingsType LoadConfigurationFromProvider<LiveSettingsType>(object provider) where LiveSettingsType : LiveSettings, new()
    {
      LiveSettingsType settings = new LiveSettingsType();

      // we're going to set the properties of the settingsobject to the properties of provider
      PropertyInfo[] providerProperties = provider.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
      Dictionary<string, PropertyInfo> providerInfo = new Dictionary<string, PropertyInfo>();
      foreach (PropertyInfo info in providerProperties)
      {
        providerInfo[info.Name] = info;
      }
      
      PropertyInfo[] settingsProperties = typeof(LiveSettingsType).GetProperties(BindingFlags.Instance | BindingFlags.Public);
      foreach (PropertyInfo info in settingsProperties)
      {
        if (providerInfo.ContainsKey(info.Name))
        {
          PropertyInfo providerInfoForProperty = providerInfo[info.Name];
          if (providerInfoForProperty.PropertyType == info.PropertyType)
          {
            info.SetValue(settings, providerInfoForProperty.GetValue(provider, null), null);
          }
        }
      }

      return settings;
    }


  }
}
