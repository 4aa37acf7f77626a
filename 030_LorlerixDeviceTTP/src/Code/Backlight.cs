/*
 * Tracks a backlight's on/off state taken from a text value, together with a flag that records
 * whether such a value has arrived yet.
 */
using System;
using static IXMETRA.Timer;

namespace Lorlerix.Device.TTP.Code
{
		public class Backlight
		{
			private bool lightState;
            private bool isInitialised;
					
			public Backlight()
			{
                isInitialised = false;
            }

            public void SetLightState(string str)
            {
                // Only the exact, case-sensitive text "on" yields true, so "On", "ON" or null all
                // read as off.
                lightState = (System.String.Compare(str, "on") == 0);
                // Set whether the value was on or off. Assigning LightState directly leaves this
                // flag unchanged.
                isInitialised = true;
            }

        #region Properties
            public bool LightState
			{
				get
				{
					return lightState;
				}
                set
                {
                    lightState = value;
                }
            }
            public bool IsInitialised
            {
                get
                {
                    return isInitialised;
                }
                set
                {
                    isInitialised = value;
                }
            }
        #endregion
    }
}
