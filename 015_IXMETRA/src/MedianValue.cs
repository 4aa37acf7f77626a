using System;

namespace IXMETRA
{
	/// <summary>
	/// Stores a median value and data index.
	/// </summary>
	public struct MedianValue
	{
		/// <summary>
		/// Initialize the MedianValue.
		/// </summary>
		public MedianValue(int _index, double _value)
		{
			// The index is the data index that the median value came from.
			index = _index;
			value = _value;
		}


		public int Index { get { return index; } }
		public double Value { get { return value; } }

		private int index;
		private double value;
	}
}
