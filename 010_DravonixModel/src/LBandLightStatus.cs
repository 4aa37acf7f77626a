/*
 * Declares four lock-quality levels, ordered from NoLock (zero) up to Good.
 */
namespace Dravonix.Model
{
	public enum LBandLightStatus
	{
		NoLock, Poor, Medium, Good
	}
}
