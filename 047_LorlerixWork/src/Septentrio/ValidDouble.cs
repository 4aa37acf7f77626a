/*
 * Wraps a double whose IsValid is false only when it exactly equals the static Invalid that
 * Decoder's static constructor sets. Reset stores 0.0, and op_Assign returns the instance so calls
 * can chain.
 */
namespace Lorlerix.Work.Septentrio
{
	public class ValidDouble
	{
		public ValidDouble()
		{
            Reset();
		}

		public ValidDouble(double t)
		{
            Set(t);
		}

        public static double Invalid;

		public static implicit operator double (ValidDouble dd)
		{
            return dd.type;
		}

        public ValidDouble op_Assign(double t)
		{
            Set(t);
        	return this;
        }
        
        public bool IsValid
		{
            get
            {
                return (type != Invalid);
            }
		}

		public void Reset()
		{
            type = 0.0;
		}

        public void Set(double t)
		{
            type = t;
		}
		
		private double type;
	}
}
