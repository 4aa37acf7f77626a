/*
 * Represents a satellite number from 1 to 32 in one byte, with 0 meaning no satellite. The
 * constructor and the Value setter both pass through Set, which maps 0 to 32 and any other
 * out-of-range value to 0. Comparison, equality and all the operators rest on Compare, which is
 * the difference of the two stored bytes. ReadFrom and WriteTo move that single byte through a
 * binary stream, and the static constructor fills All with the 32 valid numbers in ascending
 * order.
 */
using System;
using System.Collections.Generic;

namespace IXMETRA.GNSS
{
   public struct PRN : IComparable<PRN>, IEquatable<PRN>
   {
      /// <summary>
      /// Min and Max are initialised before the static constructor body runs, so the loop that
      /// fills allPRNS sees 1 and 32.
      /// </summary>
      static int Min = 1;
      static int Max = 32;
      
      /// <summary>
      /// The default struct holds 0, so Null reports IsNull and compares below every valid number.
      /// </summary>
      public static PRN Null = new PRN();
      private static List<PRN> allPRNS = new List<PRN>();

      byte prn;
      
      public PRN(int _prn)
      {
         prn = 0;
         Set(_prn);
      }
      
      public static bool operator ==(PRN prn, PRN prn2) 
      {
         return prn.Compare(prn2) == 0;
      }
      
      public static bool operator !=(PRN prn, PRN prn2) 
      {
         return !(prn == prn2);
      }

      public static bool operator <=(PRN prn, PRN prn2) 
      {
         return prn.Compare(prn2) <= 0;
      }

      public static bool operator <(PRN prn, PRN prn2) 
      {
         return prn.Compare(prn2) < 0;
      }

      public static bool operator >=(PRN prn, PRN prn2) 
      {
         return prn.Compare(prn2) >= 0;
      }
      
      public static bool operator >(PRN prn, PRN prn2) 
      {
         return prn.Compare(prn2) > 0;
      }
      
      public override bool Equals(object obj) 
      {
         // A null obj or one that is not a boxed PRN returns false.
         return obj is PRN && Compare((PRN)obj) == 0;
      }
      
      public override int GetHashCode()
      {
         return base.GetHashCode();
      }
      
      public int Compare(PRN toCompare)
      {
         // Both bytes widen to int before subtracting, so the difference cannot overflow; for
         // example, 3 against 17 gives -14.
         return prn - toCompare.prn;
      }
      
      int IComparable<PRN>.CompareTo(PRN test)
      {
         return Compare(test);
      }
      
      bool IEquatable<PRN>.Equals(PRN test)
      {
         return Compare(test) == 0;
      }
      
      #region Properties
      private void Reset() { prn = 0; }
      
      private void Set(int _prn)
      {
         // Zero is taken as 32, the mirror of FiveBit, which writes 32 as 0; any other value
         // outside 1..32, such as 40 or -1, becomes the null value 0.
         if (_prn == 0) { prn = 32; return; }
         if (_prn < Min || _prn > Max) { prn = 0; return; }
         prn = (byte)_prn;
      }
      
      private void SetFrom5Bit(int _prn)
      {
         int fivebits = _prn & 31;
         prn = (byte)(fivebits == 0 ? 32 : fivebits);
      }
      
      public int Value { get { return prn; } set { Set(value); } }
      public bool IsNull { get { return prn == 0; } }
      public bool IsValid { get { return prn != 0; } }
      public int FiveBit { get { return prn == 32? 0: prn; } }
      
      #endregion

      #region  File Handlers
      public bool ReadFrom(System.IO.BinaryReader reader)
      {
         try
         {
            prn = reader.ReadByte();
            // A byte above 32 is read as null, yet the call still returns true; false comes only
            // when reading throws, for example at the end of the stream.
            if (prn > Max) Reset();
            return true;
         }
         catch (Exception)
         {
            return false;
         }
      }
      
      public void WriteTo(System.IO.BinaryWriter writer)
      {
         writer.Write(prn);
      }
      #endregion

      #region Conversion
      
      public override string ToString()
      {
         return Print();
      }
      
      public string Print( )
      {
         // Always two digits: 5 prints as "05", and null prints as "00".
         return string.Format("{0:00}", (int)prn);
      }
      #endregion
      
      public static IEnumerable<PRN> All
      {
         get { return allPRNS; }
      }
      static PRN()
      {
         for (int i = Min; i <= Max; i++)
            allPRNS.Add( new PRN(i) );
      }
   }   
}
