/*
 * Describes a phone-keypad button by its label and the characters it can produce in turn. The
 * label is stored as entry 0, ahead of the extra characters.
 */
namespace Dravonix.Work
{
	/*========================================================================*/

	public struct PhoneKeyPadKey
	{
		private string key;
		private string[] entries;

		/*======================================================================*/

		public PhoneKeyPadKey(string key, params string[] entries)
		{
			this.key = key;

			if (entries == null)
			{
				this.entries = null;
				return;
			}

			int l = entries.Length;
			// One slot is added for the label. For example, key "2" with entries "a", "b", "c"
			// gives the array "2", "a", "b", "c" and a Length of 4.
			this.entries = new string[l + 1];

			this.entries[0] = key;

			for (int i = 0; i < l; i++)
				this.entries[i + 1] = entries[i];
		}

		/*======================================================================*/

		public string Key
		{
			get { return this.key; }
		}

		/*======================================================================*/

		public string this[int i]
		{
			get
			{
				// Returns null when the entries array is null, which happens only if null was
				// passed explicitly. An out-of-range index still throws.
				if (this.entries != null)
					return this.entries[i];
				else
					return null;
			}
		}

		/*======================================================================*/

		public int Length
		{
			get
			{
				if (this.entries != null)
					return this.entries.Length;
				else
					return 0;
			}
		}

		/*======================================================================*/

	}
}
