/*
 * Represents a developer as an integer ident plus a display name. Equality and hashing use only
 * the ident. GenerateID packs that ident, a date offset and a day value into one integer.
 */
using System;

using System.Windows.Forms;


using IXMETRA;

namespace IXMETRA
{
	public class Developer
	{
		int ident;
		string name;
		public Developer(int _ident,string _name)
		{
			ident=_ident;
			name=_name;
		}

		public override string ToString()
		{
			return name;
		}

		/// <summary>
		/// The reference check runs first, so two nulls are equal and one null against an object is
		/// unequal. Otherwise only the idents are compared, and names are ignored.
		/// </summary>
		public static bool operator ==(Developer developer1,Developer developer2)
		{
			if(Object.ReferenceEquals(developer1,developer2))return true;
			if(Object.ReferenceEquals(developer1,null)||Object.ReferenceEquals(developer2,null))return false;
			return developer1.IsTheSame(developer2);
		}

		public static bool operator !=(Developer developer1,Developer developer2)
		{
			return !(developer1==developer2);
		}

		public override bool Equals(object obj)
		{
			Developer developer=obj as Developer;
			if(developer==null)
			{
				return false;
			}
			return IsTheSame(developer);
		}

		public override int GetHashCode()
		{
			return ident;
		}

		public bool IsTheSame(Developer developer)
		{
			return ident == developer.ident;
		}

		public int GetIdent()
		{
			return ident;
		}

		public string GetName()
		{
			return name;
		}


		//human id
		public static Developer Stan=new Developer(1,"Avery");
		public static Developer Sean=new Developer(2,"Blake");
		public static Developer Chris=new Developer(3,"Casey");
		public static Developer Bob=new Developer(4,"Drew");
		public static Developer GMan=new Developer(5,"Emery");

		/// <summary>
		/// Packs four parts into one int, one byte each while upper and today stay below 256.
		/// Example: ident 2 and elapsed 300 give upper 1 and lower 44; with today 5 the result is
		/// ((512+1)*256+44)*256+5 = 33631237.
		/// </summary>
		public int GenerateID(Date when,int today)
		{
			int elapsed=when-Date.Acclaimed;
			int upper=elapsed/256,lower=elapsed%256;

			return ((ident*256+upper)*256+lower)*256+today;
		}

		public static int GenerateID(Developer who,Date date,int today)
		{
			return who.GenerateID(date,today);
		}
		
	}
}
