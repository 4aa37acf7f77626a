/*
 * Holds a slot number from 1 to 24 in one byte, with 0 standing for the null slot. Every
 * assignment passes through Set, including decoding from bytes or a stream, so an out-of-range
 * number becomes 0 rather than raising an error. Equality, ordering and hashing all work on that
 * byte, and the null slot orders before every valid one. A static list of the 24 valid slots is
 * built once in the static constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IXMETRA.IO;

namespace IXMETRA.GNSS {
	public struct Slot : IEquatable<Slot>, IComparable<Slot>, IFlattenable, IRegularClass<Slot>, ICloneable {
		public const int Min = 1;
		public const int Max = 24;

		public static Slot Null;
		private byte slot;

		public Slot(int _slot) {
			// A struct constructor must assign every field before it calls an instance method, so
			// slot is cleared before Set.
			slot = 0;
			Set(_slot);
		}

		// Operators
		public static bool
		operator==(Slot slot1, Slot slot2)
		{
			return slot1.Compare(slot2) == 0;
		}

		public static bool
		operator!=(Slot slot1, Slot slot2)
		{
			return ! (slot1.Compare(slot2) == 0);
		}


		public static bool
		operator<=(Slot slot1, Slot slot2)
		{
			return slot1.Compare(slot2) <= 0;
		}

		public static bool
		operator<(Slot slot1, Slot slot2)
		{
			return slot1.Compare(slot2) < 0;
		}

		public static bool
		operator>=(Slot slot1, Slot slot2)
		{
			return slot1.Compare(slot2) >= 0;
		}

		public static bool
		operator>(Slot slot1, Slot slot2)
		{
			return slot1.Compare(slot2) > 0;
		}



		/// <see cref="System.Object.Equals(Object)"/>
		public override bool Equals(Object obj) {
			if (obj == null || typeof(Slot) != obj.GetType()) {
				return false;
			}

			Slot other = (Slot) obj;
			return slot == other.slot;
		}

		public override int GetHashCode() {
			return slot.GetHashCode();
		}

		// Actions taken upon it
		public int Compare(Slot toCompare) {
			// Both bytes widen to int, so the result lies between -24 and 24 and cannot overflow;
			// slot 3 against slot 10 gives -7.
			return slot - toCompare.slot;
		}

		// Functions
		public void Reset() {
			slot = 0;
		}

		public void Set(int _slot) {
			if ((_slot < Min) || (_slot > Max)) {
				// Out-of-range input maps to null: Set(25) and Set(0) both leave 0, while Set(24)
				// stores 24.
				slot = 0;
			} else {
				slot = (byte) _slot;
			}
		}

		public bool IsNull() {
			return slot == 0;
		}

		public bool IsValid() {
			return slot != 0;
		}

		/// <summary>
		/// Stepping goes through Set, so Prev from 1 and Next from 24 both give the null slot,
		/// while Next from null gives slot 1.
		/// </summary>
		public void Prev() {
			Set(slot - 1);
		}

		public void Next() {
			Set(slot + 1);
		}

		public string Print() {
			int val = slot;
			return string.Format("{0:00}", val);
		}

		#region IFlattenable Members

		public int BytesRequired {
			get { return 1; }
		}

		public int Value {
			get {
				return (int) slot;
			}
		}

		public bool Decode(Bytes bytes) {
			// Only the first byte is read, and Decode returns true even when that byte is out of
			// range, which leaves the slot null.
			if (bytes.Length < 1) {
				return false;
			}
			int val = bytes[0];
			Set(val);
			return true;
		}

		public Bytes Encode() {
			Bytes bytes = new Bytes();
			bytes.Add(slot);
			return bytes;
		}

		#endregion


		#region IFlatFileIO Members

		public bool ReadFrom(BinaryReader reader) {
			try {
				byte val = reader.ReadByte();
				Set(val);
				return true;
			} catch (System.Exception) {
				return false;
			}
		}

		public void WriteTo(BinaryWriter writer) {
			writer.Write(slot);
		}

		#endregion

		public static IEnumerable<Slot> All {
			get {
				return all;
			}
		}

		static Slot() {
			Null = new Slot();
			all = new List<Slot>();
			for (int i = Slot.Min; i <= Slot.Max; i++) {
				all.Add(new Slot(i));
			}
		}

		static List<Slot> all;

		#region IRegularClass Members

		public override String ToString() {
			return String.Format("{0:00}", (int) slot);
		}

		#endregion

		#region IEquatable<Slot> Members
		public bool Equals(Slot other) {
			return Compare(other) == 0;
		}

		#endregion

		#region IComparable<Slot> Members
		int IComparable<Slot>.CompareTo(Slot other) {
			return Compare(other);
		}

		#endregion

		#region IRegularClass<Slot> Members

		public Slot CreateDefault() {
			return new Slot();
		}

		public Slot Clone() {
			return new Slot(slot);
		}

		public void SetToDefault() {
			slot = 0;
		}

		public void Copy(Slot t) {
			slot = t.slot;
		}

		#endregion

		#region ICloneable Members

		object ICloneable.Clone() {
			return Clone();
		}

		#endregion

		#region IEquatable<Slot> Members


		bool IEquatable<Slot>.Equals(Slot other) {
			return Equals(other);
		}

		#endregion
	}
}
