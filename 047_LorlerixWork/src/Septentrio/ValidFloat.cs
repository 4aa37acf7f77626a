/*
 * Wraps a float whose IsValid is false only when it exactly equals the static Invalid that
 * Decoder's static constructor sets. Reset stores 0.0f, and op_Assign returns the instance for
 * chaining.
 */
namespace Lorlerix.Work.Septentrio
{
	public class ValidFloat
	{
		public ValidFloat()
		{
            Reset();
		}

		public ValidFloat(float t)
		{
            Set(t);
		}

        public static float Invalid;

		public static implicit operator float (ValidFloat dd)
		{
            return dd.type;
		}

        public ValidFloat op_Assign(float t)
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
            type = 0.0f;
		}

        public void Set(float t)
		{
            type = t;
		}
		
		private float type;
	}
}
