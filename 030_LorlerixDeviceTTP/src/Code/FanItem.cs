/*
 * Named fan entry: the item name is fixed at construction, while its value stays unparsed text
 * that can be replaced in place.
 */
using static IXMETRA.Timer;

namespace Lorlerix.Device.TTP.Code
{
		public class FanItem
		{
			private string item;
			private string val;
					
			public FanItem(string _item, string _val)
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
            public string Value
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
