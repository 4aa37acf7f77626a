using System;
using System.Globalization;

namespace IXMETRA
{
   /// <summary>
   /// Reads signs, numbers and marker characters from the front of a text, left to right, as the
   /// angle parsers need ("12° 30' 15.5\" W").
   /// </summary>
   public class StringParser
   {
      private readonly string text;
      private int pos;
      private bool good;

      public StringParser(string _text)
      {
         text = _text ?? string.Empty;
         pos = 0;
         good = true;
      }

      /// <summary>No characters left.</summary>
      public bool IsEOF
      {
         get { return pos >= text.Length; }
      }

      /// <summary>False once a read has failed.</summary>
      public bool IsGood
      {
         get { return good; }
      }

      /// <summary>True while there is a character left to read.</summary>
      public bool IsGetValid()
      {
         return good && !IsEOF;
      }

      /// <summary>Whether the next character after any white space is a digit.</summary>
      public bool IsPeekDigit
      {
         get
         {
            int i = pos;
            while (i < text.Length && char.IsWhiteSpace(text[i])) i++;
            return i < text.Length && char.IsDigit(text[i]);
         }
      }

      public void SkipWhiteSpace()
      {
         while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
      }

      /// <summary>
      /// Skips white space and then the marker, if the text continues with it; otherwise only the
      /// white space is skipped.
      /// </summary>
      public void SkipCharacter(string marker)
      {
         SkipWhiteSpace();
         if (!string.IsNullOrEmpty(marker) && string.CompareOrdinal(text, pos, marker, 0, marker.Length) == 0)
         {
            pos += marker.Length;
         }
      }

      /// <summary>
      /// Reads an optional sign character (letters match in either case) after white space. On a
      /// sign, isPositive and gotSign are set. False only when the text is used up.
      /// </summary>
      public bool GetSign(ref bool isPositive, ref bool gotSign, char plus, char minus)
      {
         SkipWhiteSpace();
         if (IsEOF) return false;
         char c = char.ToUpperInvariant(text[pos]);
         if (c == char.ToUpperInvariant(plus))
         {
            isPositive = true;
            gotSign = true;
            pos++;
         }
         else if (c == char.ToUpperInvariant(minus))
         {
            isPositive = false;
            gotSign = true;
            pos++;
         }
         return true;
      }

      /// <summary>Reads an optional '+' or '-', giving sign 1 or -1. False when the text is used up.</summary>
      public bool GetSignInt(ref int sign)
      {
         bool isPositive = true;
         bool gotSign = false;
         if (!GetSign(ref isPositive, ref gotSign, '+', '-')) return false;
         sign = isPositive ? 1 : -1;
         return true;
      }

      /// <summary>
      /// Reads an unsigned number: whole gets the integer part and fraction the rest, so their
      /// sum is the value. decimalOrSci tells whether a decimal point or an exponent was read.
      /// False (and the parser no longer good) when no digits are found.
      /// </summary>
      public bool GetValue(ref int whole, ref double fraction, ref bool decimalOrSci)
      {
         int start = pos;
         int i = pos;
         bool sawDigit = false;
         bool sawPoint = false;
         bool sawExp = false;
         while (i < text.Length && char.IsDigit(text[i])) { i++; sawDigit = true; }
         if (i < text.Length && text[i] == '.')
         {
            sawPoint = true;
            i++;
            while (i < text.Length && char.IsDigit(text[i])) { i++; sawDigit = true; }
         }
         if (!sawDigit)
         {
            good = false;
            return false;
         }
         if (i < text.Length && (text[i] == 'e' || text[i] == 'E'))
         {
            int j = i + 1;
            if (j < text.Length && (text[j] == '+' || text[j] == '-')) j++;
            if (j < text.Length && char.IsDigit(text[j]))
            {
               while (j < text.Length && char.IsDigit(text[j])) j++;
               i = j;
               sawExp = true;
            }
         }
         double value;
         if (!double.TryParse(text.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture, out value)
             || value > int.MaxValue)
         {
            good = false;
            return false;
         }
         pos = i;
         whole = (int)Math.Truncate(value);
         fraction = value - whole;
         decimalOrSci = sawPoint || sawExp;
         return true;
      }
   }
}
