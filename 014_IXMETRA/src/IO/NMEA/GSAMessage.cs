/*
 * Holds the fields of an NMEA GSA sentence and converts it both ways with a Telegram. The nested
 * Builder validates a parsed Telegram item by item and fills a new message through its setters,
 * returning null at the first bad item. CreateTelegram writes the same fixed layout back out. The
 * layout is selection mode, fix mode, twelve satellite slots, then PDOP, HDOP and VDOP. Two pieces
 * of state are derived rather than stored directly: the DOP presence flags, which the DOP setters
 * raise, and the constellation mode, which AddSV works out from each satellite id it is given.
 */
namespace IXMETRA.IO.NMEA
{
	using System;

	public class GSAMessage : IMessage
	{
		public static string Name = "GSA";

		private string talker;
		private GSASelectionMode selectionMode;
		private GSAFixMode fixMode;
		/// <summary>
		/// Satellite ids in the order they were added; CreateTelegram writes them out in that
		/// order.
		/// </summary>
		private IXMETRA.ArrayList<int> svs;
		/// <summary>
		/// Bit flags marking which of pdop, hdop and vdop hold a value; an unflagged DOP is written
		/// as an empty field and ignored by IsTheSameAs.
		/// </summary>
		private GSADOP dopState;
		/// <summary>
		/// Number of decimal places used when writing the DOP values back into a telegram.
		/// </summary>
		private int dopDP;
		private double pdop;
		private double hdop;
		private double vdop;
		/// <summary>
		/// Derived from the ids passed to AddSV; it is only reset by ClearSVs or Reset.
		/// </summary>
		private ConstellationMode mode;

		public class Builder : IMessageBuilder
		{
			public Builder()
			{
			}

			public IMessage Reset()
			{
				return null;
			}

			public virtual bool Accepts(string type)
			{
				// Matching ignores case, so "gsa" is also accepted.
				return (string.Compare(type, GSAMessage.Name, true) == 0);
			}

			/// <summary>
			/// Needs at least 17 items: two modes, twelve satellite slots and three DOPs; items
			/// after index 16 are ignored. Each mode may be empty or one of the allowed characters,
			/// and the character or digit is cast straight to its enum. Any other value, or a bad
			/// number in a slot, rejects the whole sentence with null.
			/// </summary>
			public virtual IMessage Construct(Telegram telegram)
			{
				// enough items?
				if (telegram.NmrItem < 17)
					return null;

				GSAMessage gsa = new GSAMessage();
				gsa.Talker = telegram.Talker;

				// SelectionMode
				if (telegram.OKForChar(0, "AM"))
					gsa.SelectionMode = (GSASelectionMode)telegram[0].Char;
				else if (telegram.IsEmpty(0))
					gsa.SelectionMode = GSASelectionMode.NotPresent;
				else
					return null;

				// FixMode
				if (telegram.OKForChar(1, "123"))
					gsa.FixMode = (GSAFixMode)telegram[1].Integer;
				else if (telegram.IsEmpty(1))
					gsa.FixMode = GSAFixMode.NotPresent;
				else
					return null;

				// calculate nmr svs
				int nmrsvs = telegram.NmrItem;
				// There are always 12 satellite slots after the two modes, followed by the three DOPs;
				// any later item, such as a system identifier, is ignored.
				int nmr = 12;

				// SVs
				gsa.ClearSVs();
				int i, j;
				for (i = 0; i < nmr; i++)
				{
					// Slot i sits at item 2 + i, so the satellites come from items 2 through 13.
					j = 2 + i;
					// Empty slots are skipped, so gaps close up: slots "05", "", "12" give a list
					// of two ids.
					if (telegram.IsEmpty(j) == false)
					{
						if (telegram.OKForInteger(j) == false)
							return null;
						gsa.AddSV(telegram[j].Integer);
					}
				}

				// pdop, hdop, vdop last items. point to first and check for decimals
				i = (nmr + 2);
				// Keeps the largest decimal count among the DOP items, so that rewriting keeps
				// their precision; for example "1.5", "0.92" and "2" give 2.
				int dp = 0;
				// Clears the flags first, so that only the DOPs present in this telegram become
				// flagged through the setters below.
				gsa.ResetDOP();
				if (telegram.IsEmpty(i) == false)
				{
					if (telegram.OKForNumber(i) == false)
						return null;
					gsa.PDOP = telegram[i].Number;
					if (telegram[i].DP > dp)
						dp = telegram[i].DP;
				}

				i++;
				if (telegram.IsEmpty(i) == false)
				{
					if (telegram.OKForNumber(i) == false)
						return null;
					gsa.HDOP = telegram[i].Number;
					if (telegram[i].DP > dp)
						dp = telegram[i].DP;
				}

				i++;
				if (telegram.IsEmpty(i) == false)
				{
					if (telegram.OKForNumber(i) == false)
						return null;
					gsa.VDOP = telegram[i].Number;
					if (telegram[i].DP > dp)
						dp = telegram[i].DP;
				}

				// If all three DOP items are empty this stays 0.
				gsa.DOPDP = dp;

				return gsa;
			}
		}

		public GSAMessage()
		{
			svs = new IXMETRA.ArrayList<int>();
			Reset();
		}

		/// <summary>
		/// The list must exist before Copy, which clears it and then appends to it.
		/// </summary>
		public GSAMessage(GSAMessage message)
		{
			svs = new IXMETRA.ArrayList<int>();
			Copy(message);
		}

		public GSAMessage Clone()
		{
			return new GSAMessage(this);
		}

		public void Reset()
		{
			talker = String.Empty;
			this.selectionMode = GSASelectionMode.NotPresent;
			this.fixMode = GSAFixMode.NotPresent;
			svs.Clear();
			mode = ConstellationMode.Empty;
			dopState = GSADOP.None;
			// Default precision of one decimal place for DOP output.
			dopDP = 1;
			pdop = 0;
			hdop = 0;
			vdop = 0;
		}

		public void Copy(GSAMessage gsa)
		{
			talker = gsa.talker;
			selectionMode = gsa.selectionMode;
			fixMode = gsa.fixMode;
			svs.Clear();
			// Copies the ids into this message's own list rather than sharing the source list.
			svs.List.AddRange(gsa.svs);
			mode = gsa.mode;
			dopState = gsa.dopState;
			dopDP = gsa.dopDP;
			pdop = gsa.pdop;
			hdop = gsa.hdop;
			vdop = gsa.vdop;
		}

		/// <summary>
		/// Satellites are compared by count and membership, so order is ignored. A DOP value is
		/// compared only when its flag is set, and the flags themselves must match first.
		/// </summary>
		public bool IsTheSameAs(GSAMessage gsa)
		{
			if (IXMETRA.Utility.Compare(talker, gsa.talker) != 0)
				return false;
			if (selectionMode != gsa.selectionMode)
				return false;
			if (fixMode != gsa.fixMode)
				return false;
			if (svs.Count != gsa.svs.Count)
				return false;
			foreach (int sv in svs)
			{
				if (gsa.ContainsSV(sv) == false)
					return false;
			}
			if (mode != gsa.mode)
				return false;
			if (dopState != gsa.dopState)
				return false;
			if ((dopState & GSADOP.PDOP) == GSADOP.PDOP)
			{
				if (pdop != gsa.pdop)
					return false;
			}
			if ((dopState & GSADOP.HDOP) == GSADOP.HDOP)
			{
				if (hdop != gsa.hdop)
					return false;
			}
			if ((dopState & GSADOP.VDOP) == GSADOP.VDOP)
			{
				if (vdop != gsa.vdop)
					return false;
			}
			return true;
		}

		public virtual string Talker
		{
			get { return talker; }
			set { talker = value; }
		}

		public virtual string Type
		{
			get { return Name; }
		}

		/// <summary>
		/// Mirrors the layout that Builder.Construct reads, so a parsed message can be written back
		/// out.
		/// </summary>
		public virtual Telegram CreateTelegram()
		{
			Telegram telegram = new Telegram(Type, Talker, String.Empty);

			// selection mode
			if (selectionMode == GSASelectionMode.NotPresent)
				telegram.AddEmptyItem();
			else
				telegram.AddItem(((char)selectionMode).ToString());

			// fix mode
			if (fixMode == GSAFixMode.NotPresent)
				telegram.AddEmptyItem();
			else
				telegram.AddItem(((int)fixMode).ToString());

			int nmrSVs = svs.Count;
			int i;
			// Always emits twelve slots; ids beyond the twelfth are not written. Each id is
			// zero-padded to two digits, so 7 becomes "07".
			for (i = 0; i < 12; i++)
			{
				if (i < nmrSVs)
					telegram.AddItem(string.Format("{0:00}", svs[i]));
				else
					telegram.AddEmptyItem();

			}
			// An unflagged DOP still takes an empty field, which keeps the field positions fixed.
			if ((dopState & GSADOP.PDOP) == GSADOP.PDOP)
				telegram.AddItem(IXMETRA.Utility.CreateFormatString(0, 1, dopDP), pdop);
			else
				telegram.AddEmptyItem();
			if ((dopState & GSADOP.HDOP) == GSADOP.HDOP)
				telegram.AddItem(IXMETRA.Utility.CreateFormatString(0, 1, dopDP), hdop);
			else
				telegram.AddEmptyItem();
			if ((dopState & GSADOP.VDOP) == GSADOP.VDOP)
				telegram.AddItem(IXMETRA.Utility.CreateFormatString(0, 1, dopDP), vdop);
			else
				telegram.AddEmptyItem();

			return telegram;
		}

		public GSASelectionMode SelectionMode
		{
			get { return selectionMode; }
			set { selectionMode = value; }
		}

		public GSAFixMode FixMode
		{
			get { return fixMode; }
			set { fixMode = value; }
		}

		public IXMETRA.IArray<int> SVs
		{
			get { return svs; }
		}

		/// <summary>
		/// Mode is derived from the ids, so it is cleared together with them.
		/// </summary>
		public void ClearSVs()
		{
			svs.Clear();
			mode = ConstellationMode.Empty;
		}

		/// <summary>
		/// Mode only widens: Empty becomes GPS or Glo, and either becomes GPSGlo when the other
		/// range appears. For example, adding 12 and then 70 gives GPS and then GPSGlo. Ids outside
		/// 1–32 and 64–87 are stored but leave mode unchanged.
		/// </summary>
		public void AddSV(int ident)
		{
			svs.Add(ident);
			// find out if multiple constellations involved
			if ((ident > 63) && (ident < 88))
			{
				if (mode == ConstellationMode.Empty)
					mode = ConstellationMode.Glo;
				else if (mode == ConstellationMode.GPS)
					mode = ConstellationMode.GPSGlo;
			}
			else if ((ident > 0) && (ident < 33))
			{
				if (mode == ConstellationMode.Empty)
					mode = ConstellationMode.GPS;
				else if (mode == ConstellationMode.Glo)
					mode = ConstellationMode.GPSGlo;
			}
		}

		public bool ContainsSV(int ident)
		{
			foreach (int sv in svs)
			{
				if (sv == ident)
					return true;
			}
			return false;
		}

		public GSADOP DOPState
		{
			get { return dopState; }
		}

		/// <summary>
		/// Leaves dopDP unchanged.
		/// </summary>
		public void ResetDOP()
		{
			dopState = GSADOP.None;
			pdop = 0;
			hdop = 0;
			vdop = 0;
		}

		public int DOPDP
		{
			get { return dopDP; }
			set { dopDP = value; }
		}

		public double PDOP
		{
			get { return pdop; }
			// Assigning a value also marks this DOP as present; only ResetDOP or Reset clears the
			// flag again.
			set { pdop = value; dopState |= GSADOP.PDOP; }
		}

		public double HDOP
		{
			get { return hdop; }
			set { hdop = value; dopState |= GSADOP.HDOP; }
		}

		public double VDOP
		{
			get { return vdop; }
			set { vdop = value; dopState |= GSADOP.VDOP; }
		}

		public ConstellationMode Mode
		{
			get { return mode; }
		}
	}
}
