using System;

namespace Lorlerix.API
{
	/// <summary>
	/// Utility class for handling a collection of PositionService enumerations with a string encoded mapping
	/// </summary>
	public class AccessCodeMapping
	{
		/// <summary>
		/// Default class constructor
		/// </summary>
		/// <remarks>Only required for XML serialisation, do not use otherwise</remarks>
		public AccessCodeMapping()
		{
			// XmlSerializer needs a parameterless constructor and fills Services by adding to this
			// list, so it must exist before deserialisation.
			Services = new System.Collections.Generic.List<PositionService>();
		}

		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="code"></param>
		/// <param name="services"></param>
		public AccessCodeMapping(string code, params PositionService[] services)
		{
			Code = code;
			// The params array is copied, so later changes to the caller's array do not reach the
			// mapping.
			Services = new System.Collections.Generic.List<PositionService>(services);
		}

		/// <summary>
		/// The string for which the mapping is required
		/// </summary>
		public string Code { get; set; }

		/// <summary>
		/// The collection of Services associated with Code
		/// </summary>
		public System.Collections.Generic.List<PositionService> Services { get; set; }
	}

	/// <summary>
	/// Utility class for an assorted selection of string to PositionService mappings
	/// </summary>
	public static class AccessCodes
	{

		/// <summary>
		/// The collection of Codes and Services mappings
		/// </summary>
		private static System.Collections.Generic.List<AccessCodeMapping> codeMappings = null;

		/// <summary>
		/// An empty collection of services
		/// </summary>
		private static PositionService[] noServices = new PositionService[0];

		/// <summary>
		/// Path to the xml file of mappings
		/// </summary>
		private static string filePath = null;

		/// <summary>
		/// Static class constructor, locates the mappings file beside the entry assembly
		/// </summary>
		static AccessCodes()
		{
			// Throws if there is no managed entry assembly, since GetEntryAssembly then returns
			// null.
			string entryLocation = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
			// Setting through the property rather than the field also runs BuildFilter, so
			// ServiceFilter is never null after type initialisation.
			FilePath = System.IO.Path.Combine(entryLocation, "AccessCodeMappings.xml");
		}

		/// <summary>
		/// Get or Set the path to the xml file of mappings
		/// </summary>
		/// <remarks>When setting, this will call BuildFilter()</remarks>
		public static string FilePath
		{
			get
			{
				return filePath;
			}
			set
			{
				filePath = value;
				// The filter is rebuilt from the new directory, but mappings already loaded are
				// not reloaded from the new path.
				BuildFilter();
			}
		}

		/// <summary>
		/// Get/Set the filter applied to the services
		/// </summary>
		/// <remarks>Typically built by BuildFilter()</remarks>
		public static System.Collections.Generic.List<PositionService> ServiceFilter { get; set; }

		/// <summary>
		/// Get the mapped Services associated by a character 'code'
		/// </summary>
		/// <param name="code">The code for which services are required</param>
		/// <returns>Returns a list of associated services or an empty collection if not found</returns>
		public static System.Collections.Generic.ICollection<PositionService> LookupServices(char code)
		{
			// Only the first character of a code is ever compared, so the char overload is
			// equivalent to a one-character string.
			return LookupServices(new string(code, 1));
		}

		/// <summary>
		/// Get the mapped Services associated by a string 'code'
		/// </summary>
		/// <param name="code">The code for which services are required</param>
		/// <returns>Returns a list of associated services or an empty collection if not found</returns>
		public static System.Collections.Generic.ICollection<PositionService> LookupServices(string code)
		{
			// Null or empty input returns the shared empty array, which callers must not try to
			// modify.
			if (code == null || code.Length == 0)
			{
				return noServices;
			}
			if (codeMappings == null)
			{
				// Mappings are loaded lazily on the first real lookup, not at type initialisation.
				RunOnce();
			}
			System.Collections.Generic.ICollection<PositionService> services = noServices;
			foreach (AccessCodeMapping mapping in codeMappings)
			{
				// Only first characters are compared, and the first matching entry wins, so for a
				// duplicate leading character in the file the later entry is never used.
				if (mapping.Code[0] == code[0])
				{
					// A fresh copy is filtered so the stored mapping keeps its full service list.
					// For example, code "l" without the PPP file gives TerraPOS1, TerraPOS2.
					services = new System.Collections.Generic.List<PositionService>(mapping.Services);
					foreach (PositionService service in ServiceFilter)
					{
						services.Remove(service);
					}
					// The match stops at the first entry; a code with no entry returns the empty
					// array.
					break;
				}
			}
			return services;
		}

		/// <summary>
		/// Gets a console formatted string describing the names of the services associated with this code
		/// </summary>
		public static string GetServicesDescription(string code)
		{
			System.Collections.Generic.ICollection<PositionService> services = LookupServices(code);
			if (services.Count == 0)
			{
				// An unknown code and a code whose services are all filtered out both give an
				// empty string.
				return "";
			}
			System.Collections.Generic.List<String> temp = new System.Collections.Generic.List<string>();
			foreach (PositionService service in services)
			{
				// Services with no directory entry are skipped rather than shown as blank names.
				IServiceDesc serviceInfo = ServiceDirectory.GetDesc(service, default(PositionConstellation));
				if (serviceInfo != null)
				{
					temp.Add(serviceInfo.Name);
				}
			}
			return string.Join(", ", temp.ToArray());
		}

		/// <summary>
		/// Setup the various string to service mappings
		/// </summary>
		private static void RunOnce()
		{
			// The empty list is set first, so a failed read leaves no mappings and every lookup
			// returns empty, without retrying the file.
			codeMappings = new System.Collections.Generic.List<AccessCodeMapping>();
			if (System.IO.File.Exists(FilePath))
			{
				System.Xml.Serialization.XmlSerializer decoder = new System.Xml.Serialization.XmlSerializer(typeof(System.Collections.Generic.List<AccessCodeMapping>));
				System.IO.FileStream read = null;
				try
				{
					read = System.IO.File.OpenRead(FilePath);
					// On a parse failure codeMappings stays the empty list created above.
					codeMappings = (System.Collections.Generic.List<AccessCodeMapping>)decoder.Deserialize(read);
				}
				catch (Exception ex)
				{
					Logging.EventLogger.TheEventLog.Add(new Logging.EventReport("Access File Mappings", Logging.EventType.Error, "System", "Error reading access code mappings from " + FilePath + ": " + ex.Message));
					System.Diagnostics.Trace.Write("Error reading access code mappings from " + FilePath + ": " + ex.Message + "\n" + ex.StackTrace);
				}
				finally
				{
					if (read != null)
					{
						read.Close();
					}
				}
			}
			else
			{
				// generate a default file
				codeMappings.Add(new AccessCodeMapping("a", PositionService.GPSOnly, PositionService.TerraStar));
				codeMappings.Add(new AccessCodeMapping("i", PositionService.GPSOnly, PositionService.TerraPOS1, PositionService.TerraPOS2));
				codeMappings.Add(new AccessCodeMapping("l", PositionService.TerraPOS1, PositionService.TerraPOS3, PositionService.TerraPOS2));
				codeMappings.Add(new AccessCodeMapping("m", PositionService.GPSOnly, PositionService.TerraPOS1, PositionService.TerraPOS3, PositionService.TerraPOS2));
				codeMappings.Add(new AccessCodeMapping("n", PositionService.TerraPOS2, PositionService.TerraPOS1, PositionService.TerraPOS3, PositionService.GlideSlope));
				codeMappings.Add(new AccessCodeMapping("o", PositionService.GPSOnly, PositionService.TerraPOS2, PositionService.TerraPOS1, PositionService.TerraPOS3, PositionService.GlideSlope));
				codeMappings.Add(new AccessCodeMapping("q", PositionService.GPSOnly, PositionService.TerraPOS1));
				codeMappings.Add(new AccessCodeMapping("A", PositionService.TerraPOS1));
				codeMappings.Add(new AccessCodeMapping("B", PositionService.TerraPOS1, PositionService.TerraPOS3, PositionService.SLC2, PositionService.IHR));
				codeMappings.Add(new AccessCodeMapping("D", PositionService.GPSOnly, PositionService.TerraPOS1, PositionService.TerraPOS3, PositionService.SLC2, PositionService.IHR));
				codeMappings.Add(new AccessCodeMapping("E", PositionService.TerraPOS1, PositionService.TerraPOS3, PositionService.TerraPOS2, PositionService.GlideSlope, PositionService.HighSpeed));
				codeMappings.Add(new AccessCodeMapping("F", PositionService.GPSOnly, PositionService.TerraPOS1, PositionService.TerraPOS3, PositionService.TerraPOS2, PositionService.GlideSlope, PositionService.HighSpeed));
				codeMappings.Add(new AccessCodeMapping("G", PositionService.TerraPOS2, PositionService.TerraPOS1));
				codeMappings.Add(new AccessCodeMapping("H", PositionService.TerraPOS1, PositionService.TerraPOS3, PositionService.SLC2));
				codeMappings.Add(new AccessCodeMapping("I", PositionService.GPSOnly, PositionService.TerraPOS1, PositionService.TerraPOS3, PositionService.SLC2));
				codeMappings.Add(new AccessCodeMapping("J", PositionService.GPSOnly, PositionService.TerraPOS1, PositionService.TerraPOS3));
				codeMappings.Add(new AccessCodeMapping("K", PositionService.TerraPOS1, PositionService.TerraPOS3, PositionService.TerraPOS2, PositionService.SLC2));
				codeMappings.Add(new AccessCodeMapping("L", PositionService.GPSOnly, PositionService.TerraPOS1, PositionService.TerraPOS3, PositionService.TerraPOS2, PositionService.SLC2));
				codeMappings.Add(new AccessCodeMapping("M", PositionService.TerraPOS1, PositionService.TerraPOS3));
				codeMappings.Add(new AccessCodeMapping("N", PositionService.TerraPOS1, PositionService.TerraPOS3, PositionService.TerraPOS2, PositionService.SLC2, PositionService.InertiaPlusGPS, PositionService.IHR, PositionService.EHR));
				codeMappings.Add(new AccessCodeMapping("O", PositionService.GPSOnly, PositionService.TerraPOS1, PositionService.TerraPOS3, PositionService.TerraPOS2, PositionService.SLC2, PositionService.InertiaPlusGPS, PositionService.IHR, PositionService.EHR));
				codeMappings.Add(new AccessCodeMapping("P", PositionService.TerraPOS1, PositionService.TerraPOS3, PositionService.GlideSlope));
				codeMappings.Add(new AccessCodeMapping("Q", PositionService.TerraPOS1, PositionService.TerraPOS3, PositionService.TerraPOS2, PositionService.SLC2, PositionService.InertiaPlusGPS));
				codeMappings.Add(new AccessCodeMapping("R", PositionService.GPSOnly, PositionService.TerraPOS1, PositionService.TerraPOS3, PositionService.TerraPOS2, PositionService.SLC2, PositionService.InertiaPlusGPS));
				codeMappings.Add(new AccessCodeMapping("S", PositionService.GPSOnly, PositionService.TerraPOS1, PositionService.TerraPOS3, PositionService.GlideSlope));
				codeMappings.Add(new AccessCodeMapping("T", PositionService.TerraStar));
				codeMappings.Add(new AccessCodeMapping("2", PositionService.TerraPOS1, PositionService.TerraPOS3, PositionService.GlideSlope, PositionService.SLC2));
				codeMappings.Add(new AccessCodeMapping("3", PositionService.GPSOnly, PositionService.TerraPOS1, PositionService.TerraPOS3, PositionService.GlideSlope, PositionService.SLC2));
				codeMappings.Add(new AccessCodeMapping("4", PositionService.TerraPOS1, PositionService.TerraPOS3, PositionService.TerraPOS2, PositionService.GlideSlope, PositionService.SLC2));
				codeMappings.Add(new AccessCodeMapping("5", PositionService.GPSOnly, PositionService.TerraPOS1, PositionService.TerraPOS3, PositionService.TerraPOS2, PositionService.GlideSlope, PositionService.SLC2));
				codeMappings.Add(new AccessCodeMapping("6", PositionService.TerraPOS1, PositionService.TerraPOS3, PositionService.TerraPOS2, PositionService.GlideSlope, PositionService.HighSpeed, PositionService.SLC2, PositionService.InertiaPlusGPS));
				codeMappings.Add(new AccessCodeMapping("7", PositionService.GPSOnly, PositionService.TerraPOS1, PositionService.TerraPOS3, PositionService.TerraPOS2, PositionService.GlideSlope, PositionService.HighSpeed, PositionService.SLC2, PositionService.InertiaPlusGPS));

				// write it to a file
				System.Xml.Serialization.XmlSerializer encoder = new System.Xml.Serialization.XmlSerializer(typeof(System.Collections.Generic.List<AccessCodeMapping>));
				System.IO.FileStream write = null;
				try
				{
					// OpenOrCreate does not truncate, though this branch only runs when the file
					// did not exist.
					write = new System.IO.FileStream(FilePath, System.IO.FileMode.OpenOrCreate);
					encoder.Serialize(write, codeMappings);
				}
				catch (Exception ex)
				{
					Logging.EventLogger.TheEventLog.Add(new Logging.EventReport("Access File Mappings", Logging.EventType.Error, "System", "Error writing access code mappings to " + FilePath + ": " + ex.Message));
					System.Diagnostics.Trace.Write("Error reading access code mappings from " + FilePath + ": " + ex.Message + "\n" + ex.StackTrace);
				}
				finally
				{
					if (write != null)
					{
						write.Close();
					}
				}
			}
		}

		/// <summary>
		/// Build an applicable filter based upon the location of the xml code file.
		/// </summary>
		/// <remarks>TerraPOS3 is filtered out unless a PPP file is present beside the xml code file</remarks>
		private static void BuildFilter()
		{
			string filterLocation = System.IO.Path.GetDirectoryName(FilePath);
			ServiceFilter = new System.Collections.Generic.List<PositionService>();
			// The PPP file is looked for in the same directory as the mappings file.
			if (!System.IO.File.Exists(System.IO.Path.Combine(filterLocation, "Lorlerix.PPP")))
			{
				ServiceFilter.Add(PositionService.TerraPOS3);
			}
		}
	}
}
