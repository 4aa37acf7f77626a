/*
 * Pairs a thermal item name with an integer reading. The name is fixed at construction, while
 * Value can be overwritten.
 */
namespace Lorlerix.Device.TTP.Code
{
    public class ThermalItem
    {
        private string item;
        private int val;

        public ThermalItem (string _item, int _val)
        {
            item = _item;
            val = _val;
        }

        public string Item
        {
            get { return item; }
        }

        public int Value
        {
            get { return val; }
            set { val = value; }
        }
    }
}
