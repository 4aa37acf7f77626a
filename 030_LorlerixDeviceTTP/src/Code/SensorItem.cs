/*
 * Named sensor reading: the item name is fixed at construction, while the integer value can be
 * overwritten, so one instance is updated across readings.
 */
using static IXMETRA.Timer;

namespace Lorlerix.Device.TTP.Code
{
		public class SensorItem
		{
			private string item;
			private int val;
					
			public SensorItem(string _item, int _val)
			{
				item = _item;
				val = _val;
			}
			
			#region Properties
            public string Item
			{
				get
				{
					return item;
				}
			}
            public int Value
            {
                get
                {
                    return val;
                }
                set
                {
                    val = value;
                }
            }
			#endregion
		}
}
