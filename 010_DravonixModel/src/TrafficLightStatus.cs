/*
 * Declares six status states, with NOTSET as the default zero value.
 */
namespace Dravonix.Model
{
	public enum TrafficLightStatus
	{
		NOTSET, OK, Warning, Alarm, Initialising, Unknown
	}
}
