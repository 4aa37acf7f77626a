/*
 * Declares three availability states, with InUse as the default zero value.
 */
namespace Dravonix.Model
{
	public enum OnOffLightStatus
	{ 
		InUse, Avalible, Unavalible
	}
}
