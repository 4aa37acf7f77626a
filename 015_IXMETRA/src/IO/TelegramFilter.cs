/*
 * Matches telegrams on their first one, two or three header levels and builds new telegrams that
 * share those levels. Set records how many levels count, and Matches compares only that many. The
 * default struct value has zero levels and matches nothing.
 */
namespace IXMETRA.IO
{
	public struct TelegramFilter
	{
		private Telegram.Header header;
		private int length;

		public TelegramFilter(int one) { length = 0; header = new Telegram.Header(); Set(one); }
		public TelegramFilter(int one, int two) { length = 0; header = new Telegram.Header(); Set(one, two); }
		public TelegramFilter(int one, int two, int three) { length = 0; header = new Telegram.Header(); Set(one, two, three); }

		public void Set(int one) {                             length = 1; header.Set(one); }
		public void Set(int one, int two) {                    length = 2; header.Set(one, two); }
		public void Set(int one, int two, int three) {         length = 3; header.Set(one, two, three); }

		public bool Matches(Telegram telegram)
		{
			switch(length)
			{
				case 1:  return telegram.Head.one==header.one;
				case 2:  return telegram.Head.one==header.one && telegram.Head.two==header.two;
				case 3:  return telegram.Head.IsTheSameAs(header);
				default: return false;
			}
		}

		public Telegram Create()
		{
			return new Telegram(header.one, header.two, header.three);
		}
		
		/// <summary>
		/// The argument fills the first level the filter does not fix; filters of other depths
		/// return null.
		/// </summary>
		public Telegram Create(int alpha)
		{
			switch(length)
			{
				case 1:  return new Telegram(header.one, alpha, 0);
				case 2:  return new Telegram(header.one, header.two, alpha);
				default: return null;
			}
		}

		/// <summary>
		/// Only a one-level filter takes two extra levels; others return null.
		/// </summary>
		public Telegram Create(int alpha, int beta)
		{
			switch(length)
			{
				case 1:  return new Telegram(header.one, alpha, beta);
				default: return null;
			}
		}

		public int OneID { get { return header.one; } }
		public int TwoID { get { return header.two; } }
		public int ThreeID { get { return header.three; } }
	}
}
