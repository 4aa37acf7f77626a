using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Design;
using System.IO;
using System.Reflection;
using System.Configuration;
using System.Runtime.InteropServices;

namespace IXMETRA
{
   #region SettingsBase
   /// <summary>
   /// SettingsBase - A merge between base config - FileSettings.cs and Config
   /// 
   /// Attempts to load any declared settings in derived class from the config file
   /// If there are ANY are missing the file is re-saved, so it reverts to default
   /// This solves the problem of adding new settings to the program
   /// </summary>
   public class SettingsBase
   {
       static Configuration SysConfig = null;
       static string TheInstallDir = null;

      /// <summary>
      /// Constructor with default filename = assembly name
      /// </summary>
      public SettingsBase()
      {
          // SysConfig is static, so the first constructor to run picks the file for every later
          // instance; a later filename argument is then ignored.
          if (SysConfig == null)
          {
              //If no configuration file with this name then create the file and populate with defaults
              String ConfigPath = System.Reflection.Assembly.GetEntryAssembly().Location;
              SysConfig = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigPath);
          }

         // Initialise runs before LoadAll so defaults are in place; entries found in the file then
         // overwrite them, and missing ones keep the defaults that Save then writes out.
         Initialise();

         //If any setting are missing revert to defaults
         if (!LoadAll())
            Save();
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="filename">Filename of the executable whose configuration is used, without extension</param>
      public SettingsBase(string filename)
      {
          if (SysConfig == null)
          {
              //If no configuration file with this name then create the file and populate with defaults
              string folder = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
              // OpenExeConfiguration takes the executable path and works out the matching .config
              // file from it, so ".exe" is appended to the bare filename.
              string path = Path.Combine(folder, filename + ".exe");
              SysConfig = System.Configuration.ConfigurationManager.OpenExeConfiguration(path);
          }

         Initialise();

			//If any setting are missing revert to defaults
         if (!LoadAll())
            Save();
      }

      //**************************************
      //***** UPDATEABLE MEMBERS AND METHODS *
      //**************************************

      /// <summary>
      /// Update to set any defaults before values are loaded or saved
      /// </summary>
      public virtual void Initialise()
      {
      }

      /// <summary>
      /// For each property in the derived class, find the setting of the same name in the config, then 
      /// set the value of the property. If any properties not loaded from config, then return false, 
      /// that will cause defaults to be saved.
      /// 
      /// To add a new item, simply declare a new public property in the derived class
      /// </summary>
      public bool LoadAll()
      {
         Type type = GetType();
         System.Reflection.BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
         PropertyInfo[] properties = type.GetProperties(flags);

			int cnt = 0;	//count number loaded ok
         foreach (PropertyInfo info in properties)
         {
				// remove any camelcase between text, replace with underscore
				String settingName = IXMETRA.Utility.RemoveCamelCase(info.Name,'_');

            // Property names map to keys through RemoveCamelCase with '_' and Save uses the same
            // mapping, so both must stay in step or keys written by Save will never be found here.
            if (SysConfig.AppSettings.Settings[settingName] != null)
            {
					string value = SysConfig.AppSettings.Settings[settingName].Value;
               if (info.PropertyType == typeof(string))
               {
                  info.SetValue(this, value, null);
						cnt++;
					}
               else if (info.PropertyType == typeof(int))
               {
                  int i;
                  if (Int32.TryParse(value, out i))
                  {
                     info.SetValue(this, i, null);
							cnt++;
						}
					}
               else if (info.PropertyType == typeof(double))
               {
                  double d;
                  if (Double.TryParse(value, out d))
                  {
                     info.SetValue(this, d, null);
							cnt++;
                  }
					}
					else if (info.PropertyType == typeof(bool))
               {
                  bool b;
						if (Boolean.TryParse(value, out b))
                  {
							info.SetValue(this, b, null);
							cnt++;
                  }
					}
					else if (info.PropertyType.BaseType == typeof(Enum))
					{
						try
						{
							object e = Enum.Parse(info.PropertyType, value, true);
							info.SetValue(this, e, null);
							cnt++;
						}
						catch (Exception)
						{
						}
					}
				}
			}
          // Only string, int, double, bool and enum properties that parse add to cnt, so true
          // needs every public instance property to have a key with a parsable value; otherwise
          // the constructor calls Save and rewrites the file.
          return (cnt == properties.Length);
      }


       /// <summary>
       /// Save all
       /// </summary>
       public void Save()
       {
           try
           {
               Type type = GetType();
               System.Reflection.BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
               PropertyInfo[] properties = type.GetProperties(flags);

               foreach (PropertyInfo info in properties)
               {
                   string settingName = Utility.RemoveCamelCase(info.Name, '_');
                   object obj = info.GetValue(this, null);
                   // ToString output has to be readable again by the matching TryParse or
                   // Enum.Parse in LoadAll. A null property value throws here, the catch below
                   // takes it, and nothing at all is saved.
                   string value = obj.ToString();
                   if (SysConfig.AppSettings.Settings[settingName] == null)
                       SysConfig.AppSettings.Settings.Add(settingName, value);
                   else
                       SysConfig.AppSettings.Settings[settingName].Value = value;
               }
               // Writes the file once, after every key is added or updated.
               SysConfig.Save();
           }
           catch (Exception)
           {
           }
       }

       /// <summary>
       /// Install Directory Plus : Returns the actual if not null or empty, or else the defValue combined with the install directory
       /// </summary>
       /// <param name="actual"></param>
       /// <param name="defValue"></param>
        public static string InstallPlus(string actual, string defValue)
		{
			if (String.IsNullOrEmpty(actual))
            {
				// A leading backslash in defValue is kept as is, so the result never gets a
				// doubled separator.
				if ((defValue.Length > 0) && (defValue[0] == '\\'))
					return InstallDir + defValue;
				else
					return InstallDir + '\\' + defValue;
			}
			else
				return actual;
		}

      public static string SwitchFile(string path, string file)
      {
         if (String.IsNullOrEmpty(path))
            return path;

         // Keeps everything up to and including the last backslash: "C:\a\b.txt" with "c.ini"
         // gives "C:\a\c.ini"; a path with no backslash gives just file.
         int pos = path.LastIndexOf('\\');
         if (pos < 0)
            return file;
         else
            return path.Substring(0, pos + 1) + file;
      }

      /// <summary>
      /// Works out the existing installation directory
      /// </summary>
      public static string InstallDir
      {
			get
			{
            // The install directory is cached after the first call.
            if (String.IsNullOrEmpty(TheInstallDir))
					TheInstallDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
				return TheInstallDir;
			}
		}

      /// <summary>
      /// Get int param of 'index', where 'index' is zero based. Parameters are comma separated.
      /// </summary>
      public static int GetIntParam(string _params, int index)
      {
         // Split always returns at least one item, so maxParams is never zero; an index past the
         // end falls back to the last item, and a value that does not parse gives 0.
         String[] items = _params.Split(new Char[] { ',' });

         int p = -1;
         int maxParams = items.Length;
         if (maxParams > 0)
         {
            if (index >= maxParams) index = maxParams - 1;

            Int32.TryParse(items[index], out p);
         }
         return p;
      }

      public static string GetStringParam(string _params, int index)
      {
         String[] items = _params.Split(new Char[] { ',' });
         int maxParams = items.Length;
         if (maxParams > 0)
         {
            if (index >= maxParams) index = maxParams - 1;
         }
         else
            return String.Empty;

         return items[index];
      }

      /// <summary>
      /// Get 'bool' param of 'index', where 'index' is zero based. Parameters are comma separated.
      /// </summary>
      public static Boolean GetBoolParam(string _params, int index)
      {
         String[] items = _params.Split(new Char[] { ',' });

         int maxParams = items.Length;
         if (maxParams > 0)
         {
            if (index >= maxParams) index = maxParams - 1;
         }
         else
            return false;

         // The comparison ignores case, so "true" and "True" both count; anything else is false.
         return (items[index].ToUpper() == "TRUE");
      }
   }
   #endregion

   /// <summary>
   /// Median
   /// </summary>
   public class Median
   {
      //////////////////////////////////////
      // NON-UPDATEABLE MEMBERS AND METHODS
      //////////////////////////////////////
      private ArrayList<double> values;
      private double median;

      //////////////////////////////////////
      // UPDATEABLE MEMBERS AND METHODS
      //////////////////////////////////////
      public Median()
      {
         values = new ArrayList<double>();
      }

      public int Count
      {
         get { return values.Count; }
      }

      public IArray<double> Values
      {
         get { return values; }
      }

      public double TheMedian
      {
         get { return median; }
      }

      public void Zero()
      {
         values.Clear();
         median = 0.0;
      }

      public double Add(double value)
      {
         int n = values.Count;
         // values stays sorted ascending; an equal value goes after the existing equals because
         // the test is strict less-than.
         for (int i = 0; i < n; i++)
         {
            if (value < values[i])
            {
               values.Insert(i, value);
               return CalcMedian();
            }
         }

         values.Add(value);
         return CalcMedian();
      }

      private double CalcMedian()
      {
         int count = values.Count;
         // With 3 sorted values the median is values[1]; with 4 such as 1, 3, 5, 7 it is (3 + 5) /
         // 2 = 4.
         if ((count % 2) == 1)
         {
            median = values[((count + 1) / 2) - 1];
         }
         else
         {
            int half = count / 2;
            median = (values[half - 1] + values[half]) / 2.0;
         }
         return median;
      }
   }

   /// <summary>
   /// Stats2D
   /// </summary>
   public class Stats2D
   {
      //////////////////////////////////////
      // NON-UPDATEABLE MEMBERS AND METHODS
      //////////////////////////////////////
      private Stats xStats;
      private Stats yStats;
      private double sigmaXY;
      private double correlation;
      private Ellipse ellipse;

      //////////////////////////////////////
      // UPDATEABLE MEMBERS AND METHODS
      //////////////////////////////////////

      public Stats2D()
      {
         xStats = new Stats();
         yStats = new Stats();
         ellipse = new Ellipse();
         Zero();
      }

      public Stats2D(Stats2D stats)
      {
         xStats = new Stats();
         yStats = new Stats();
         ellipse = new Ellipse();
         // Fresh inner objects are created and filled by Copy, so the clone does not share state
         // with the source.
         Copy(stats);
      }

      public Stats2D Clone()
      {
         return new Stats2D(this);
      }

      public int Ident
      {
         get { return xStats.Ident; }
         // Both axes carry the same Ident so they stay tagged as one slot.
         set { xStats.Ident = value; yStats.Ident = value; }
      }

      public void Zero()
      {
         xStats.Zero();
         yStats.Zero();
         sigmaXY = 0.0;
			ellipse.Reset();
      }

      public void Copy(Stats2D stats)
      {
         xStats.Copy(stats.xStats);
         yStats.Copy(stats.yStats);
         sigmaXY = stats.sigmaXY;
			correlation = stats.correlation;
			ellipse.Copy(stats.ellipse);
      }

      public void Update(double x, double y)
      {
         xStats.Update(x);
         yStats.Update(y);

         double xSigma = xStats.Sigma;
         double ySigma = yStats.Sigma;

         // Products of deviations from each axis's Reference value are summed; CalcSampleCovar
         // combines them with the sums and count.
         sigmaXY += (x - xStats.Reference) * (y - yStats.Reference);
         double covar = Number.CalcSampleCovar(xStats.Count, xSigma, ySigma, sigmaXY);

         correlation = Number.CalcCorrelation(covar, xStats.SD, yStats.SD);

			// Ellipse is rebuilt from the current variances and covariance on each sample, at the
			// 95% level.
			ellipse.SetFrom(xStats.Variance, yStats.Variance, covar, Ellipse.Percent.P95);
      }

      public Stats X
      {
         get { return xStats; }
      }

      public Stats Y
      {
         get { return yStats; }
      }

      public int Count
      {
         get { return xStats.Count; }
      }

      public double Correlation
      {
         get { return correlation; }
      }

      public Ellipse Ellipse
      {
         get { return ellipse; }
      }

		public override String ToString()
      {
         return String.Format("{0} {1:f3} {2:f3} ({3}) {4:f3}", Count, xStats.Mean, yStats.Mean, ellipse, correlation);
      }
   }

   /// <summary>
   /// StatsHistory
   /// </summary>
   public class StatsHistory
   {
      //////////////////////////////////////
      // NON-UPDATEABLE MEMBERS AND METHODS
      //////////////////////////////////////
      private Stats overall;
      private Stats fiveMins;
      private Stats hour;
      private Stats day;
      private int count;
      private DateTime start;
      private DateTime end;
      private ArrayList<Stats> today;
      private ArrayList<Stats> allDays;

      //////////////////////////////////////
      // UPDATEABLE MEMBERS AND METHODS
      //////////////////////////////////////
      public StatsHistory()
      {
         overall = new Stats();
         fiveMins = new Stats();
         hour = new Stats();
         day = new Stats();
         today = new ArrayList<Stats>();
         allDays = new ArrayList<Stats>();
      }

      public void Zero()
      {
         count = 0;
         overall.Zero();
         fiveMins.Zero();
         hour.Zero();
         day.Zero();
         fiveMins.Ident = -1;
         hour.Ident = -1;
         day.Ident = -1;
         today.List.Clear();
         allDays.List.Clear();
      }

      public void Update(DateTime time, double x)
      {
         //This will clear all of todays 5 minutes at the end of a day
         if (count == 0)
            start = time;

         count++;
         end = time;

         // Five-minute slot of the day, 0 to 287; at 13:47 it is 47 / 5 + 12 * 13 = 9 + 156 = 165.
         int fiveMin = (time.Minute / 5) + (12 * time.Hour);
         int hourMin = time.Hour;
         // Whole 24-hour periods since the first sample, not calendar days: starting at 09:00, a
         // sample at 08:59 the next morning still gives 0.
         int dayMin = (time - start).Days;

			// New hour and new five-minute slots are forced on a new day as well, so a slot with
			// the same number on the next day still starts afresh.
			bool startingNewDay = (dayMin != day.Ident);
			bool startingNewFiveMins = (startingNewDay || fiveMin != fiveMins.Ident);
			bool startingNewHour = (startingNewDay || hourMin != hour.Ident);

			if (startingNewFiveMins)
         {
            if (fiveMins.Count > 0)
            {
					if (!startingNewDay ||		//may not start new day
						 dayMin == (day.Ident + 1))	//may start new day
						today.List.Add(fiveMins.Clone());
            }
            fiveMins.Zero();
            fiveMins.Ident = fiveMin;
         }

         if (startingNewHour)
         {
            hour.Zero();
            hour.Ident = hourMin;
         }

         if (startingNewDay)
         {
            //Save day average
            if (day.Count > 0)
               allDays.List.Add(day.Clone());
            // Raised after the finished day is stored in allDays but before today and day are
            // cleared, so handlers still see the finished day's five-minute slots and totals.
            CompleteDay();

            today.List.Clear();
            day.Zero();
            day.Ident = dayMin;
         }

         //Update the stats
         fiveMins.Update(x);
         hour.Update(x);
         day.Update(x);
         overall.Update(x);
      }

      //Delegate used to notify owners that the day has completed
      public event EventHandler EndOfDay;
      protected void CompleteDay()
      {
         // The handler is copied to a local first so an unsubscribe between the null test and the
         // call cannot leave a null delegate.
         EventHandler handler = EndOfDay;
         if (handler != null)
            handler(this, EventArgs.Empty);
      }

      public Stats Overall
      {
         get { return overall; }
      }

      public Stats FiveMins
      {
         get { return fiveMins; }
      }

      public Stats Hour
      {
         get { return hour; }
      }

      public Stats Day
      {
         get { return day; }
      }

      public IArray<Stats> Today
      {
         get { return today; }
      }

      public IArray<Stats> AllDays
      {
         get { return allDays; }
      }

      public DateTime StartTime
      {
         get { return start; }
      }

      public DateTime EndTime
      {
         get { return end; }
      }

		public override String ToString()
      {
         return overall.ToString();
      }
   }

   /// <summary>
   /// Stats2DHistory
   /// </summary>
   public class Stats2DHistory
   {
      //////////////////////////////////////
      // NON-UPDATEABLE MEMBERS AND METHODS
      //////////////////////////////////////
      private Stats2D overall;
      private Stats2D fiveMins;
      private Stats2D hour;
      private Stats2D day;
      private int count;
      private DateTime start;
      private DateTime end;
      private List<Stats2D> today;
      private List<Stats2D> allDays;

      //////////////////////////////////////
      // UPDATEABLE MEMBERS AND METHODS
      //////////////////////////////////////
      public Stats2DHistory()
      {
         overall = new Stats2D();
         fiveMins = new Stats2D();
         hour = new Stats2D();
         day = new Stats2D();
         today = new List<Stats2D>();
         allDays = new List<Stats2D>();
      }

      public void Zero()
      {
         count = 0;
         overall.Zero();
         fiveMins.Zero();
         hour.Zero();
         day.Zero();
         fiveMins.Ident = -1;
         hour.Ident = -1;
         day.Ident = -1;
         today.Clear();
         allDays.Clear();
      }

      public void Update(DateTime time, double x, double y)
      {
         //This will clear all of today at the start of a day
         if (count == 0)
            start = time;

         count++;
         end = time;

         int fiveMin = (time.Minute / 5) + (12 * time.Hour);
			int hourMin = time.Hour;
         int dayMin = (time - start).Days;

			// Same rollover rules as StatsHistory.Update, applied to paired values.
			bool startingNewDay = (dayMin != day.Ident);
			bool startingNewFiveMins = (startingNewDay || fiveMin != fiveMins.Ident);
			bool startingNewHour = (startingNewDay || hourMin != hour.Ident);

			if (startingNewFiveMins)
         {
            if (fiveMins.Count > 0)
            {
					if (!startingNewDay ||		//may not start new day
						 dayMin == (day.Ident + 1))	//may start new day
						today.Add(fiveMins.Clone());
            }
            fiveMins.Zero();
            fiveMins.Ident = fiveMin;
         }

         if (startingNewHour)
         {
            hour.Zero();
            hour.Ident = hourMin;
         }

         if (startingNewDay)
         {
            //Save day average
            if (day.Count > 0)
               allDays.Add(day.Clone());
            // Raised before today and day are reset, so handlers can read the day that has just
            // ended.
            CompleteDay();

            today.Clear();
            day.Zero();
            day.Ident = dayMin;
         }

         //Update the stats
         fiveMins.Update(x, y);
         hour.Update(x, y);
         day.Update(x, y);
         overall.Update(x, y);
      }

      //Delegate used to notify owners that the day has completed
      public event EventHandler EndOfDay;
      protected void CompleteDay()
      {
         EventHandler handler = EndOfDay;
         if (handler != null)
            handler(this, EventArgs.Empty);
      }

      public Stats2D Overall
      {
         get { return overall; }
      }

      public Stats2D FiveMins
      {
         get { return fiveMins; }
      }

      public Stats2D Hour
      {
         get { return hour; }
      }

      public Stats2D Day
      {
         get { return day; }
      }

      public IEnumerable<Stats2D> Today
      {
         get { return today; }
      }

      public IEnumerable<Stats2D> AllDays
      {
         get { return allDays; }
      }

      public override String ToString()
      {
         return overall.ToString();
      }
   }
}
