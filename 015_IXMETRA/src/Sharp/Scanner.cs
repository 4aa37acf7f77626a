/*
 * A cursor-based parser over one string. Skip methods move index past whatever they match and
 * leave it in place when nothing matches, while Test methods never move it. Scan methods can
 * consume whitespace and a sign before failing. Mark, Revert and Continue keep a stack of saved
 * positions so callers can back out of a failed attempt: Mark pushes the index, Revert pops and
 * restores it, and Continue pops and keeps the current position. Number parsing builds values
 * digit by digit from SkipDigit.
 */
using System;
using System.Collections.Generic;

namespace IXMETRA.Sharp
{
	/// <summary>
	/// Summary description for Scanner.
	/// </summary>
	public class Scanner
	{
		private string text;
		/// <summary>
		/// Position of the next read; IsDone becomes true once it reaches text.Length.
		/// </summary>
		private int index;

		/// <summary>
		/// topLevel is the capacity the mark list has been grown for; level is the number of saved
		/// positions in use.
		/// </summary>
		private int topLevel;
		private int level;
		private List<int> mark;


		public Scanner( string _text )
		{
			text  = _text;
			index = 0;  // where with next read
			level = 0;
			topLevel = 0;  
			mark  = new List<int>();
		}

		public Scanner( string _text, int _index )
		{
			text  = _text;
			index = _index; 
			level = 0;
			topLevel = 0;  
			mark  = new List<int>();
		}

		////////////////////////////////////////
		//// Mark Info
		////////////////////////

		public void Mark()
		{
			// copy mark array if we need to get more space
			if ( level >= topLevel - 1 )
			{
				// Example: on the first Mark, level 0 passes the test against topLevel 0, so
				// topLevel becomes 5 and five zeros are appended before mark[0] is written.
				int newTopLevel = level + 5;

				int[] newMark = new int[ newTopLevel ];
				for ( int i = 0; i < level; i++ )
					newMark[ i ] = mark[ i ];

				topLevel = newTopLevel;

				// Appending keeps the list at least topLevel long, which the indexed write below
				// depends on.
				for ( int i = 0; i < newMark.Length; i++ )
					mark.Add( newMark[ i ] );
			}

			// do mark
			mark[ level++ ] = index;
		}

		public void Revert()
		{
			// With nothing marked, Revert leaves index unchanged.
			if ( level < 1 )
				return;

			// Pops the newest mark, so nested Marks are undone innermost first.
			index = mark[ --level ];
		}

		public void Continue()
		{
			// Pops without touching index, keeping everything scanned since the matching Mark.
			if ( level > 0 )
				level--;
		}

		public int Offset
		{
			get { return index; }
		}

		public bool IsDone
		{
			get { return index >= text.Length; }
		}

		////////////////////////////////////////
		//// Real Scanning
		////////////////////////

		public bool ScanReal( out double r )
		{
			// A lead of -1 means any number of integer digits.
			return ScanReal( out r, -1 );
		}

		public bool ScanReal( out double r, int lead )
		{
			double	v = 0.0;
			r = 0.0;

			// Whitespace and a sign stay consumed even if no digits follow; SkipOneOfChar returns
			// 1 only for '-'.
			SkipWS();

			// read sign.
			bool	isNeg = (SkipOneOfChar( "+-" ) == 1);

			// read digits.
			if ( !ScanRealDigits( out v, lead ) )
				return false;

			// finally processs sign.
			if ( isNeg )
				v *= -1.0;

			r = v;
			return true;
		}

		////////////////////////////////////////
		//// Integer Scanning
		////////////////////////

		// read an integer from our scan string, returns false on failure

		public bool ScanInt( out int z )
		{
			int	v = 0;
			z = 0;

			SkipWS();

			// read sign.
			bool isNeg = (SkipOneOfChar( "+-" ) == 1);

			// read digits.
			if ( !ScanDigits( out v ) )
				return false;

			// The ordinal suffix must fit the value, e.g. 21 accepts "st". Its result is ignored,
			// so a bare number still succeeds.
			SkipNth( v );

			// finally processs sign.
			if ( isNeg )
				v *= -1;

			z = v;
			return true;
		}

		public bool ScanDigits( out int z )
		{
			int v = 0;
			int digits = 0;
			z = 0;

			int digit = SkipDigit();
			while ( digit >= 0 )
			{
				digits++;

				// Example: "42" gives 0*10+4 = 4, then 4*10+2 = 42.
				v = v * 10 + digit;

				digit = SkipDigit();
			}

			if ( digits == 0 )
				return false;

			z = v;
			return true;
		}

		public bool ScanNDigits( int nDigit, out int z )
		{
			z = 0;

			if ( nDigit < 1 )
				return false;

			// Fails without moving when fewer than nDigit characters remain.
			if ( index + nDigit > text.Length )
				return false;

			int v = 0;
			for ( int i = 0; i < nDigit; i++ )
			{
				char ch = text[ index + i ];
				// A non-digit anywhere in the run fails the whole read with index unchanged, since
				// index only moves after the loop.
				if ( !Char.IsDigit( ch ) )
					return false;

				int digit = ch - '0';
				v = v * 10 + digit;
			}

			// commit changes
			index += nDigit;

			z = v;
			return true;
		}

		////////////////////////////////////////
		//// Read Real digits
		////////////////////////


		public bool ScanRealDigits( out double r )
		{
			return ScanRealDigits( out r, -1 );
		}

		public bool ScanRealDigits( out double r, int lead )
		{
			int		digits = 0;
			int		digit;
			double	v = 0.0;

			r = 0.0;

			// read lead no part if specified
			if ( lead >= 0 ) 
			{
				int leadInt = 0;

				// With lead 0 no integer digits are read, so the text must begin with a decimal
				// point and at least one fraction digit, or digits stays 0 and the scan fails.
				if ( lead > 0) 
				{
					// Exactly lead digits are taken: lead 2 on "1234.5" yields 12 and leaves
					// "34.5" unread, since no point follows.
					if ( !ScanNDigits( lead, out leadInt ) )
						return false;
				}

				v = leadInt;
				digits = lead; 
			}
			else
			{
				// read no lead part
				digit = SkipDigit();
				while ( digit >= 0 )
				{
					digits++;

					v = v * 10.0 + digit;
				
					digit = SkipDigit(); 
				}
			}

			// now look for decimal place
			if ( SkipFixedChar( '.' ) )
			{
				// Example: for "3.25" the integer part gives 3, the fraction digits make v 325 and
				// divide 100, so r is 3.25.
				double	divide = 1.0;

				digit = SkipDigit();
				while ( digit >= 0 )
				{
					digits++;

					v = v * 10.0 + digit;
					divide *= 10.0;
					
					digit = SkipDigit(); 
				}

				v /= divide;
			}

			// A lone "." yields no digits and fails, though the point has already been consumed.
			if ( digits == 0 )
				return false;

			r = v;
			return true;
		}

		////////////////////////////////////////
		//// Skipping
		////////////////////////
		
		public int SkipWS()
		{
			int skipped = 0;

			while ( !IsDone && Char.IsWhiteSpace( text[index] ) )
			{
				index += 1;
				skipped += 1;
			}

			return skipped;
		}

		public bool SkipSeparatorChar( bool allowJustWS, string _fixed )
		{
			return SkipSeparatorChar( allowJustWS, _fixed, true );
		}

		public bool SkipSeparatorChar( bool allowJustWS, string _fixed,
			bool withCase )
		{
			char sep = ' ';
			// The separator goes by ref into a throwaway local, so these overloads report only
			// success.
			return SkipSeparatorChar( ref sep, allowJustWS, _fixed, withCase );
		}

		public bool SkipSeparatorChar( char separator,
			bool allowJustWS, string _fixed )
		{
			return SkipSeparatorChar( ref separator, allowJustWS, _fixed, true );
		}

		public bool SkipSeparatorChar( ref char separator, bool allowJustWS,
			string _fixed, bool withCase )
		{
			// Whitespace alone counts as a separator only when allowJustWS is set; "a b" then
			// succeeds on the space and reports ' '.
			int	wsLen = SkipWS();

			// This local index is the position of the matched character in _fixed, not the scan
			// position.
			int index = SkipOneOfChar( _fixed, withCase );
			if (index < 0)
			{
				if (!allowJustWS || wsLen == 0)
					return false;

				// Assume space
				separator = ' ';
			} 
			else 
				separator = _fixed[index];

			return true;
		}

		public bool SkipFixedChar( char ch )
		{
			return SkipFixedChar( ch, true );
		}

		public bool SkipFixedChar( char ch, bool withCase )
		{
			if ( IsDone ) return false;	// past end

			if ( withCase )
			{
				if ( ch != text[index] )
					return false;		// not matched
			}
			else if ( Char.ToUpper( ch ) != Char.ToUpper( text[ index ] ) )
				return false;			// not matched

			// advance index
			index += 1;
			return true;
		}

		public bool SkipFixed( string _fixed )
		{
			return SkipFixed( _fixed, true );
		}

		public bool SkipFixed( string _fixed, bool withCase )
		{
			// TestFixed matches without moving, so a failed SkipFixed leaves index unchanged.
			if ( !TestFixed( _fixed, withCase ) )
				return false;			// not matched
			
			// advance index
			index += _fixed.Length;
			return true;
		}
		
		public int SkipOneOfChar( string list )
		{
			return SkipOneOfChar( list, true );
		}

		public int SkipOneOfChar( string list, bool withCase )
		{
			if ( IsDone )
				return -1;		// past end

			char ch = text[ index ];
			// Returns the first position in list; SkipOneOfChar("+-") gives 0 for '+' and 1 for
			// '-'.
			int listIndex = list.IndexOf( ch );

			if ( listIndex < 0 )
			{
				if ( !withCase )
				{
					// try once with opposite case
					char upper = Char.ToUpper( ch );
					char lower = Char.ToLower( ch );

					// no use trying if case matches
					if ( upper != lower )
					{
						// The character's other case is tried once, so 'A' in the text matches 'a'
						// in the list.
						char toCheck = (ch == upper) ? lower : upper;
						listIndex = list.IndexOf( toCheck );
					}
				}

				// to check first
				if ( listIndex < 0 )
					return -1;
			}

			// move index
			index += 1;
			return listIndex;
		}

		public int SkipDigit()
		{
			if ( IsDone )
				return -1;

			char	ch = text[index];
			if ( !Char.IsDigit( ch ) )
				return -1;

			index += 1;
			// Example: '7' gives '7' - '0' = 7.
			return ch - '0';
		}

		public bool SkipNth( int value )
		{
			// Allow for +/- value
			if ( value < 0 ) 
				value = -value;

			// Skip Nth part if fitting pattern
			int code = value % 10;
			// The teens all take "th": 11, 12 and 13 have (value % 100) / 10 equal to 1, so code
			// becomes 0, while 21 keeps code 1 and takes "st".
			if ( (value % 100) / 10 == 1 )
				code = 0;

			switch ( code )
			{
				case 1:
					// Matching ignores case, so "ST" is accepted too.
					return SkipFixed( "st", false );
				case 2:
					return SkipFixed( "nd", false );
				case 3:
					return SkipFixed( "rd", false );
				default:
					return SkipFixed( "th", false );
			}
		}

		////////////////////////////////////////
		//// Testing
		////////////////////////

		public bool TestFixedChar( char ch )
		{
			return TestFixedChar( ch, true );
		}

		public bool TestFixedChar( char ch, bool withCase )
		{
			if ( IsDone ) return false;	// past end

			if ( withCase )
				return (ch == text[index]);

			return (Char.ToUpper( ch ) == Char.ToUpper( text[index] ));
		}

		public bool TestFixed( string _fixed )
		{
			return TestFixed( _fixed, true );
		}

		public bool TestFixed( string _fixed, bool withCase )
		{
			int len = _fixed.Length;
			// Fails when the text ends before the whole pattern fits.
			if ( index + len > text.Length )
				return false;			// not enough to match

			//  Compare rest of string as do not have Compare start expression.
			string comp = text.Substring( index, len );
			// The third argument is ignoreCase, so with withCase false "ABC" matches "abc".
			if ( String.Compare( comp, _fixed, !withCase ) != 0 )
				return false;			// not matched

			return true;
		}

		// return total number of chars matched
		public int TestFixedPartial( string _fixed )
		{
			return TestFixedPartial( _fixed, true );
		}

		// return total number of chars matched
		public int TestFixedPartial( string _fixed, bool withCase )
		{
			int start = index;
			int end = index + _fixed.Length;
			// The range is clipped to the end of the text: "endl" against a remaining "end"
			// returns 3.
			if ( end > text.Length )
				end = text.Length;

			int matched = 0;
			for ( int pos = start; pos < end; pos++ )
			{
				int fixedPos = pos - start;
				char textChar = withCase ? text[pos] : Char.ToUpper( text[pos] );
				char fixedChar = withCase ? _fixed[fixedPos] : Char.ToUpper( _fixed[fixedPos] );

				// Stops at the first mismatch and returns the prefix length so far; index never
				// moves.
				if ( textChar != fixedChar )
					return matched;

				matched++;
			}

			return matched;
		}
   }
}
