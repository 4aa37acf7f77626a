/*
 * Read-only value pairing a port number with a display name and a flag saying whether that port
 * can be used. All three are fixed when it is constructed.
 */
namespace Dravonix.Work
{
	/*========================================================================*/

	public struct IOSystemPortInfo
	{
		private int portNo;
		private string name;
		private bool isAvailable;

		/*======================================================================*/

		public IOSystemPortInfo(int portNo, string name, bool isAvailable)
		{
			this.portNo = portNo;
			this.name = name;
			this.isAvailable = isAvailable;
		}

		public int PortNo { get => this.portNo; }

		public string Name { get => this.name; }

		public bool IsAvailable { get => this.isAvailable; }

		/*======================================================================*/

	}
}
