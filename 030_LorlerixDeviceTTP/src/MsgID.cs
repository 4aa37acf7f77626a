using System;

using Lorlerix.API.Device;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.TTP
{
	/// <summary>
	/// Each member's numeric value is its parameter number, so inserting or reordering members
	/// shifts every later number.
	/// </summary>
	public enum MsgID
	{
        /// <summary>
        /// Placeholder definition
        /// </summary>
        Unknown,              // is parameter 0

        /// <summary>
        /// Host controls Serial lines <see cref="SerialLines"/>
        /// </summary>
        SerialLine,           // is parameter 1

		/// <summary>
		/// Attributes of External Serial line per port <see cref="SerialDevice"/>
		/// </summary>
		SerialExt,            // is parameter 2

        /// <summary>
        /// Internal serial link to renderer. 
        /// </summary>
        SerialInt,            // is parameter 3

        /// <summary>
        /// Host switches of antenna bias per LD6 per port <see cref="AntennaControl"/>
        /// </summary>
		AntennaBias,          // is parameter 4

        /// <summary>
        /// Host uses this to instruct the Modules to reset
        /// </summary>
		ModuleReset,          // is parameter 5

		/// <summary>
		/// Object created by this wrapper to hold collections of SerialDevice Attributes
		/// not part of the API
		/// </summary>
		SerialMapping,		  // is parameter 6

        /// <summary>
        /// Host requests InfoModule's ConfigAccess, as used by CommissioningMonitor and DeviceManager
        /// <see cref="ConfigAccess"/>
        /// </summary>
		ConfigAccess,		  // is parameter 7

        /// <summary>
        /// Host requests InfoModule's iterable Version info 
        /// <see cref="Versions"/>
        /// </summary>
        Version,              // is parameter 8

        /// <summary>
        /// Host flags properties as changed by reset or other events <see cref="Modules"/>
        /// represents 1 slot, 6 slots for LD6TTP device
        /// </summary>
        Modules,              // is parameter 9

        /// <summary>
        /// Host collects Thermal info to be available for external modules.
        /// <see cref="TemperatureMonitor"/>
        /// </summary>
		Thermal,              // is parameter 10

		/// <summary>
		/// TTP controlled Display brightness indicator <see cref="DisplayBacklightControl"/>
		/// </summary>
		BacklightBoost,       // is parameter 11
		
		/// <summary>
        /// TTP controlled TCP bridge to LD6 modules
        /// <see cref="TCPBridge"/>
        /// </summary>
        TCPBridge,            // is parameter 12
		
		/// <summary>
		/// TTP is able to switch on or off power to LD6 modules, <see cref="ModulePowerControl"/>
		/// </summary>
		ModulePower,          // is parameter 13
					
		/// <summary>
		/// Internal IP communication to Host routing table, 
		/// which is used by IP ports to communicate to Modules <see cref="DirectCommunicationControl"/>
		/// </summary>
		Routing               // is parameter 14
	}
}
