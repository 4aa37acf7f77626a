/*
 * Parses a satellite status message into a list of SV entries. SetFrom splits the message content
 * on commas and reads the satellite count from the third token. It then regroups the tokens that
 * follow into one comma-joined substring per satellite: 7 fields for GPS, 8 otherwise. Each
 * substring goes to SV.SetFrom, which delegates to SubBlock to strip braces and parse integers,
 * setting any unparseable field to 0. Any exception clears the list and marks the status invalid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorlerix.Utils;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.Device.AddInViews;

namespace Lorlerix.Device.Topcon112T
{
	public class GNSSStatus
	{
		// thanks to http://en.wiktionary.org/wiki/Appendix:NMEA_talker_IDs
		public const string ID_GS = "GS";//GPS
		public const string ID_NS = "NS";//GLONASS

		int noSat=0;
		public List<SV> sv;
		public bool isGPS;
		bool isValid=false;

		public GNSSStatus()
		{
			sv = new List<SV>();
			Zero();
		}
		public GNSSStatus(Lorlerix.Device.Topcon112T.Message msg,bool _isGPS)
		{
			sv = new List<SV>();
			SetFrom(msg,_isGPS);
		}

		public int NmrSV
		{
			get { return sv.Count; }
		}
		/// <summary>
		/// Indexes the parsed list directly, so an index outside 0 to NmrSV-1 throws.
		/// </summary>
		public SV this[int i]
		{
			get
			{
				return sv[i];
			}
		}
		public void Zero()
		{
			isValid = false;
			sv.Clear();
		}

		public bool SetFrom(Lorlerix.Device.Topcon112T.Message message, bool _isGPS)
		{
			string messageContent;
			string[] tokens;
			int n,i,j;
			string[] subBlockStrings;
			int fieldsInBlock;
			Zero();
			isValid = true;

			try
			{

				messageContent = message.Content.DirectString();

				// first token is ID        ID, content

				tokens = messageContent.Split(',');

				// second token is ignored -- must be placeholder

				// third tokenis Number of SVs
				if (!int.TryParse(tokens[2], out n))
				{
					// An unparseable count yields no satellites, yet the status stays valid.
					n = 0;
				}

				// Create an array of n elements to hold the Satellite 
				// substrings

				subBlockStrings = new String[n];

				// Form the sub strings
				fieldsInBlock = _isGPS ? 7 : 8;
				for (i = 0; i < n; i++)
				{
					subBlockStrings[i] = "";
					for (j = 0; j < fieldsInBlock; j++)
					{
						// Satellite i, field j reads token 3 + j + i*fieldsInBlock; for GPS,
						// satellite 1 field 0 is token 10. Too few tokens throws, and the catch
						// clears everything.
						subBlockStrings[i] += tokens[3 + j + i * fieldsInBlock] + ",";
					}
					// get rid of the last "," and create a list of
					subBlockStrings[i] = subBlockStrings[i].Substring(0, subBlockStrings[i].Length - 1);
					//  SV objects from the string

				}

				for (int k = 0; k < n; k++)
				{
					SV svNew = new SV();

					// A satellite whose block fails to parse is skipped; the rest are still kept.
					if (svNew.SetFrom(subBlockStrings[k],_isGPS))
					{
						sv.Add(svNew);
					}
				}
			}
			catch (System.Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.Message);
				isValid = false;
			}
			if (!isValid)
			{
				// Clearing here discards any satellites added before the exception.
				Zero();
			}
			return isValid;
		}

		// +++++++++++++++++
		//  Classes
		//

		public class SubBlock
		{
			public PRN prn;
			public int slotno,
				elevation,
				azimuth,
				cn0,
				cn0_P1,
				cn0_P2,
				status;

			public SubBlock()
			{
				prn = new PRN();
				Reset();
			}
			public void Reset()
			{
				prn.Set(0);
				slotno = 0;
				elevation = 0;
				azimuth = 0;
				cn0 = 0;
				cn0_P1 = 0;
				cn0_P2 = 0;
				status = 0;
			}

			public bool SetFrom(string text,bool isGPS)
			{
				string subBlockContent;

				string[] tokens;

				Reset();

				int _prn;
				try
				{
					// Get rid of the {}
					subBlockContent = RemoveBrackets(text);
					
					tokens = subBlockContent.Split(',');

					if (isGPS) //GPS SBlock 7 params
					{
						_prn = 0;
						if (!int.TryParse(tokens[0], out _prn))
						{
							prn.Set(0);
						}
						else
						{
							prn.Set(_prn);
						}
						if (!int.TryParse(tokens[1], out elevation))
						{
							elevation = 0;
						}
						if (!int.TryParse(tokens[2], out azimuth))
						{
							azimuth = 0;
						}
						if (!int.TryParse(tokens[3], out cn0))
						{
							cn0 = 0;
						}
						if (!int.TryParse(tokens[4], out cn0_P1))
						{
							cn0_P1 = 0;
						}
						if (!int.TryParse(tokens[5], out cn0_P2))
						{
							cn0_P2 = 0;
						}
						if (!int.TryParse(tokens[6], out  status))
						{
							status = 0;
						}
					}
					else
					{
						// In the non-GPS layout, token 0 is the slot number and token 1 is
						// skipped, so fields shift by one; the PRN is left at 0 from Reset.
						if (!int.TryParse(tokens[0], out slotno))
						{
							slotno = 0;
						}
						if (!int.TryParse(tokens[2], out elevation))
						{
							elevation = 0;
						}
						if (!int.TryParse(tokens[3], out azimuth))
						{
							azimuth = 0;
						}
						if (!int.TryParse(tokens[4], out cn0))
						{
							cn0 = 0;
						}
						if (!int.TryParse(tokens[5], out cn0_P1))
						{
							cn0_P1 = 0;
						}
						if (!int.TryParse(tokens[6], out cn0_P2))
						{
							cn0_P2 = 0;
						}
						if (!int.TryParse(tokens[7], out status))
						{
							status = 0;
						}
					}

					// True means only that no exception occurred; bad numbers were already set to
					// 0.
					return true;
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.WriteLine(ex.Message);
				}
				return false;
			}

			/// <summary>
			/// Strips an outer leading "{" and trailing "}", then removes the first remaining "{"
			/// and the first "}". For example, "{3,{1},40}" becomes "3,{1},40", then "3,1},40",
			/// then "3,1,40". Text without an inner pair makes IndexOf return -1 and Substring
			/// throw, which SubBlock.SetFrom catches and reports as false.
			/// </summary>
			private string RemoveBrackets(string text)
			{
				string outP = text;
				int index;

				if (String.Compare(text[0].ToString(), "{") == 0)
				{
					outP = text.Substring(1, text.Length - 1);
				}
				if (String.Compare(outP[outP.Length - 1].ToString(), "}") == 0)
				{
					outP = outP.Substring(0, outP.Length - 1);
				}
				index = outP.IndexOf("{");
				outP = outP.Substring(0, index) + outP.Substring(index + 1, outP.Length - 1 - index);
				index = outP.IndexOf("}");
				outP = outP.Substring(0, index) + outP.Substring(index + 1, outP.Length - 1 - index);
				return outP;
			}
		}

		public class SV
		{
			public SubBlock sub;
			public bool IsGPS;

			public SV()
			{
				sub = new SubBlock();
			}

			void Reset()
			{
				sub.Reset();
			}

			public bool SetFrom(string text,bool isGPS)
			{

				Reset();

				try
				{
					if (!sub.SetFrom(text,isGPS))
					{
						return false;
					}
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.WriteLine(ex.Message);
					return false;
				}
				// IsGPS is set only after a successful parse, so a failed SV keeps its previous
				// flag.
				IsGPS = isGPS;
				return true;
			}
		}

	}
}
