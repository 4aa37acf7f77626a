/*
 * Collects bytes under a start age in milliseconds, plus blocks that each mark the byte offset
 * where a later arrival begins and its delay from that start age. Adds must come in non-decreasing
 * age order. The blocks let a merged buffer be split again by age, or asked for the age of any
 * byte.
 */
using System;
using System.Collections.Generic;

namespace IXMETRA.IO
{
	public class TimedInput
	{
		public TimedInput()
		{
			msAge = 0.0;
			bytes = new Bytes();
		}
		public TimedInput(double _msAge, Bytes _bytes)
		{
			msAge = _msAge;
			// This constructor clones the bytes, while AssignDirect keeps the caller's object and
			// drops any blocks.
			bytes = _bytes.Clone();
		}
		public TimedInput(TimedInput input)
		{
			msAge = 0.0;
			bytes = new Bytes();
			bytes.Capacity = input.Bytes.Length;
			Copy(input);
		}
		public void AssignDirect( double _msAge, Bytes _bytes )
		{
			msAge = _msAge;
			bytes = _bytes;
			blocks = null;
		}

		public TimedInput Clone()
		{
			return new TimedInput(this);
		}

		public bool IsEmpty { get { return bytes.IsEmpty; } }
		public double AgeMS { get { return msAge; } }
		public Bytes Bytes { get { return bytes; } }
		public double DurationMS
		{
			get
			{
				if( blocks == null || blocks.Count == 0 )
				{
					return 0.0;
				}
				// Blocks are appended in non-decreasing delay, so the last one holds the largest
				// delay.
				return blocks[blocks.Count-1].DelayMS;
			}
		}

		public void Clear()
		{
			msAge = 0.0;
			bytes.Empty();
			if( blocks != null )
			{
				blocks.Clear();
			}
		}

		public void Add( TimedInput input )
		{
			if( input == null || input.IsEmpty )
			{
				return;
			}
			// Without blocks, the whole input shares one age. Otherwise it is cut at each block
			// offset, and each piece is added again with input.AgeMS plus the delay of the block
			// that starts it.
			if( input.DurationMS == 0.0 )
			{
				Add(input.AgeMS,input.Bytes);
				return;
			}
			int start = 0;
			double startAge = input.AgeMS;
			foreach (Block block in input.blocks)
			{
				int end = block.Offset;
				Bytes content = input.Bytes.SubBytes(start, end-start);
				Add(startAge, content);
				startAge = input.AgeMS + block.DelayMS;
				start = end;
			}
			if( start < input.Bytes.Length )
			{
				Bytes content = input.Bytes.SubBytes(start);
				Add(startAge, content);
			}
		}
		public void Add( double _msAge, Bytes _bytes)
		{
			if (_bytes == null || _bytes.Length == 0)
			{
				return;
			}

			if (IsEmpty)
			{
				msAge = _msAge;
				bytes.Add(_bytes);
				return;
			}

			// The delay stored for the new block is taken from _msAge,
			// relative to the current start age.
			double addedEnd = _msAge;
			// Example: with start age 100, an add at age 130 records a block at the current length
			// with delay 30. An add at age 100 appends without a block and merges with the
			// previous piece, and an age below 100 throws.
			double addedDelay = addedEnd - msAge;
			if (addedDelay < 0)
			{
				throw new ArgumentException(string.Format("input age must be in sequence, Age({0}), Duration({1}), End({2})", msAge, DurationMS, addedEnd));
			}
			int offset = bytes.Length;

			bytes.Add(_bytes);
			if (addedDelay > 0.0)
			{
				if (blocks == null)
				{
					blocks = new List<Block>();
				}
				blocks.Add(new Block(offset, addedDelay));
			}
		}
		public void Add( double _msAge, byte[] data)
		{
			if (data == null || data.Length == 0)
			{
				return;
			}

			if (IsEmpty)
			{
				msAge = _msAge;
				bytes.Add(data);
				return;
			}

			double addedEnd = _msAge;
			double addedDelay = addedEnd - msAge;
			if (addedDelay < 0)
			{
				throw new ArgumentException(string.Format("input age must be in sequence, Age({0}), Duration({1}), End({2})", msAge, DurationMS, addedEnd));
			}
			int offset = bytes.Length;

			bytes.Add(data);
			if (addedDelay > 0.0)
			{
				if (blocks == null)
				{
					blocks = new List<Block>();
				}
				blocks.Add(new Block(offset, addedDelay));
			}
		}
		public void Copy( TimedInput input )
		{
			msAge = input.msAge;
			bytes.Copy(input.Bytes);
			if ( input.DurationMS > 0.0 )
			{
				if( blocks == null )
				{
					blocks = new List<Block>();
				}
				blocks.Clear();
				// Block is a struct, so AddRange copies its values and the two lists stay
				// independent.
				blocks.AddRange(input.blocks);
			}
			else if( blocks != null )
			{
				blocks.Clear();
			}
		}
		public void Transfer( TimedInput input )
		{
			Copy(input);
			input.Clear();
		}

		// given a byte index, find the Age
		public double GetByteAge( int index )
		{
			// Returns msAge plus the delay of the last block whose offset is at or below index.
			// With blocks (10, 5) and (20, 12), index 3 adds 0, index 15 adds 5 and index 25 adds
			// 12.
			if( blocks == null )
			{
				return msAge;
			}
			double offset = 0.0;
			foreach (Block block in blocks)
			{
				if( index < block.Offset )
				{
					return msAge + offset;
				}
				offset = block.DelayMS;
			}
			return msAge + offset;
		}

		//very inefficient - could have bigger blocks, easier to debug
		public struct Block
		{
			public Block( int _offset, double _msDelay )
			{
				offset = _offset;
				msDelay = _msDelay;
			}

			public int Offset { get { return offset; } }
			public double DelayMS { get { return msDelay; } }

			private int offset;
			private double msDelay;
		}

		private double msAge;
		private Bytes bytes;
		private List<Block> blocks;
	}
}
