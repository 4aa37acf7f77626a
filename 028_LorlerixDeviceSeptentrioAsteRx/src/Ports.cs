/*
 * Describes the receiver's NMEA output configuration. Each AsteRxPort holds a fixed, ordered set
 * of sixteen sentence entries that can be enabled or disabled. AsteRxPorts holds a fixed number of
 * such ports plus a current selection. Enable changes on any entry surface as the port's Changed
 * event, and changing the current port raises CurrentChanged. AsteRxPorts serialises the enable
 * flags in ByteOrder.PC binary and reads them back onto its existing ports by sentence name, so
 * its slots must be filled with SetPort before encoding or decoding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IXMETRA;
using Lorlerix.API.GNSSDevice;

namespace Lorlerix.Device.SeptentrioAsteRx
{
	public class AsteRxPort : IPortConfig
	{
		public AsteRxPort(string _ident) : this(_ident, "") { }
		public AsteRxPort(string _ident, string streamID)
		{
			// The order of this array fixes the index each named property below reads, so
			// inserting or reordering entries shifts them; GGADP is created as not supported.
			IMessageSupportConfig[] msgs = new IMessageSupportConfig[] 
			{
				new MessageSupport("GGA"),
				new MessageSupport("GLL"),
				new MessageSupport("VTG"),
                new MessageSupport("SVG"),
				new MessageNotSupported("GGADP"),
				new MessageSupport("GNS"),
				new MessageSupport("GRS"),
				new MessageSupport("GSA"),
				new MessageSupport("GST"),
				new MessageSupport("GSV"),
				new MessageSupport("MSS"),
				new MessageSupport("RMC"),
				new MessageSupport("ZDA"),
				new MessageSupport("HDT"),
                new MessageSupport("HRP"),
				new MessageSupport("ALM")
			};
			ident = _ident;
			int n = msgs.Length;
			ports = new List<IMessageSupportConfig>(n);
			readPorts = new List<IMessageSupport>(n);
			// Both lists hold the same objects, and every entry's IsEnabledChanged is routed to
			// OnChanged.
			for (int i = 0; i < n; i++) { ports.Add(msgs[i]); readPorts.Add(msgs[i]); ports[i].IsEnabledChanged += OnChanged; }
			StreamID = streamID;
		}
		public string StreamID { get; set; }
		/// <summary>
		/// UpdatePort sends NMEA output at sec1.
		/// </summary>
		public string Interval { get; set; } = "sec1";
		public IMessageSupportConfig GGA { get { return ports[0]; } }
		public IMessageSupportConfig GLL { get { return ports[1]; } }
		public IMessageSupportConfig VTG { get { return ports[2]; } }
		public IMessageSupportConfig SVG { get { return ports[3]; } }
		public IMessageSupportConfig GGADP { get { return ports[4]; } }
		public IMessageSupportConfig GNS { get { return ports[5]; } }
		public IMessageSupportConfig GRS { get { return ports[6]; } }
		public IMessageSupportConfig GSA { get { return ports[7]; } }
		public IMessageSupportConfig GST { get { return ports[8]; } }
		public IMessageSupportConfig GSV { get { return ports[9]; } }
		public IMessageSupportConfig MSS { get { return ports[10]; } }
		public IMessageSupportConfig RMC { get { return ports[11]; } }
		public IMessageSupportConfig ZDA { get { return ports[12]; } }
		public IMessageSupportConfig HDT { get { return ports[13]; } }
		public IMessageSupportConfig HRP { get { return ports[14]; } }
		public IMessageSupportConfig ALM { get { return ports[15]; } }
		IMessageSupport IPort.GGA { get { return ports[0]; } }
		IMessageSupport IPort.GLL { get { return ports[1]; } }
		IMessageSupport IPort.VTG { get { return ports[2]; } }
		IMessageSupport IPort.SVG { get { return ports[3]; } }
		IMessageSupport IPort.GGADP { get { return ports[4]; } }
		IMessageSupport IPort.GNS { get { return ports[5]; } }
		IMessageSupport IPort.GRS { get { return ports[6]; } }
		IMessageSupport IPort.GSA { get { return ports[7]; } }
		IMessageSupport IPort.GST { get { return ports[8]; } }
		IMessageSupport IPort.GSV { get { return ports[9]; } }
		IMessageSupport IPort.MSS { get { return ports[10]; } }
		IMessageSupport IPort.RMC { get { return ports[11]; } }
		IMessageSupport IPort.ZDA { get { return ports[12]; } }
		IMessageSupport IPort.HDT { get { return ports[13]; } }
		IMessageSupport IPort.HRP { get { return ports[14]; } }
		public int Count { get { return ports.Count; } }
		public IMessageSupportConfig this[int index] { get { return ports[index]; } }
		IMessageSupport IPort.this[int index] { get { return readPorts[index]; } }
		public string Ident { get { return ident; } }
		public event EventHandler Changed { add { changed += value; } remove { changed -= value; } }
		/// <summary>
		/// Forwards an entry change as the port's Changed event with the entry in ValueArgs; a
		/// sender that is not a MessageSupport is passed as null, and the handler is copied first
		/// so a concurrent unsubscribe cannot null it mid-call.
		/// </summary>
		public void OnChanged(object sender, EventArgs args) { MessageSupport port = sender as MessageSupport; EventHandler handler = changed; if (handler != null) { handler(this, new ValueArgs<IMessageSupport>(port)); } }
		/// <summary>
		/// Exact, case-sensitive match on Name; returns null when no entry matches.
		/// </summary>
		public IMessageSupportConfig Find(string name) { foreach (IMessageSupportConfig port in readPorts) { if (port.Name == name) { return port; } } return null; }
		IMessageSupport IPort.Find(string name) { foreach (IMessageSupport port in ports) { if (port.Name == name) { return port; } } return null; }
		public IEnumerator<IMessageSupportConfig> GetEnumerator() { return ports.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return ports.GetEnumerator(); }
		IEnumerator<IMessageSupport> System.Collections.Generic.IEnumerable<IMessageSupport>.GetEnumerator() { return readPorts.GetEnumerator(); }
		public IEnumerable<IMessageSupportConfig> Configs { get { return ports; } }
		private string ident;
		private List<IMessageSupportConfig> ports;
		private List<IMessageSupport> readPorts;
		private EventHandler changed;
	}

	public class AsteRxPorts : IPortsConfig
	{
		public AsteRxPorts(int _nPort)
		{
			currentIndex = -1;
			nPort = _nPort;
			ports = new List<IPortConfig>(nPort);
			readPorts = new List<IPort>(nPort);
			AsteRxPort dummy = null;
			// Slots start as null and must be filled by SetPort, because BytesRequired, WriteTo
			// and ReadFrom dereference every slot.
			for (int i = 0; i < nPort; i++) { ports.Add(dummy); readPorts.Add(dummy); }
		}
		/// <summary>
		/// 8 bytes for the current index and port count, then per port 4 bytes for its entry count
		/// plus each entry's size; e.g. one port of 16 entries of k bytes each needs 12 + 16k.
		/// </summary>
		public int BytesRequired { get { int nBytes = 8; foreach (IPortConfig port in ports) { nBytes += 4; foreach (IMessageSupportConfig msg in port.Configs) { nBytes += msg.BytesRequired; } } return nBytes; } }
		public bool Decode(IXMETRA.IO.Bytes bytes) { Stream stream = new IXMETRA.IO.BytesReader(bytes); IXMETRA.IO.OrderedBinaryReader reader = new IXMETRA.IO.OrderedBinaryReader(stream, ByteOrder.PC); return ReadFrom(reader); }
		/// <summary>
		/// Capacity is preset to BytesRequired so the writer need not grow the buffer.
		/// </summary>
		public IXMETRA.IO.Bytes Encode() { IXMETRA.IO.Bytes bytes = new IXMETRA.IO.Bytes(); bytes.Capacity = BytesRequired; Stream stream = new IXMETRA.IO.BytesWriter(bytes); IXMETRA.IO.OrderedBinaryWriter writer = new IXMETRA.IO.OrderedBinaryWriter(stream, ByteOrder.PC); WriteTo(writer); return bytes; }
		public bool ReadFrom(BinaryReader reader)
		{
			try
			{
				// Reads the same layout WriteTo produces; the current index is taken directly, and
				// each decoded message's enabled flag is applied to the message of the same name on
				// this object's port.
				currentIndex = reader.ReadInt32();
				// stop is the port count in the stream; index i addresses this object's own slot,
				// so a stream with more ports than slots throws and returns false.
				int stop = reader.ReadInt32();
				AsteRxPorts wrkPorts = new AsteRxPorts(stop);
				for (int i = 0; i < stop; i++)
				{
					AsteRxPort newPort = new AsteRxPort("");
					int stop2 = reader.ReadInt32();
					for (int j = 0; j < stop2; j++)
					{
						MessageSupport newSupport = new MessageSupport("");
						newSupport.ReadFrom(reader);
						// If the slot's Find returns null for the name, setting IsEnabled throws;
						// any exception returns false with currentIndex and earlier flags already
						// changed.
						ports[i].Find(newSupport.Name).IsEnabled = newSupport.IsEnabled;
					}
				}
				return true;
			}
			catch (Exception) { return false; }
		}
		public void WriteTo(BinaryWriter writer)
		{
			// Layout: current index, port count, then for each port its entry count followed by
			// each entry's own serialised form.
			writer.Write(currentIndex);
			writer.Write(ports.Count);
			foreach (IPortConfig port in ports) { writer.Write(((IPort)port).Count); foreach (IMessageSupportConfig support in port.Configs) { support.WriteTo(writer); } }
		}
		public void SetPort(int index, IPortConfig port) { ports[index] = port; readPorts[index] = port; }
		public int Length { get { return nPort; } }
		int IPorts.Length { get { return nPort; } }
		public IPortConfig this[int index] { get { return ports[index]; } }
		IPort IPorts.this[int index] { get { return ports[index]; } }
		public IEnumerator<IPortConfig> GetEnumerator() { return ports.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return ports.GetEnumerator(); }
		IEnumerator<IPort> System.Collections.Generic.IEnumerable<IPort>.GetEnumerator() { return readPorts.GetEnumerator(); }
		private int nPort;
		private List<IPortConfig> ports;
		private List<IPort> readPorts;
		private int currentIndex;
		private EventHandler onCurrentChanged;
		/// <summary>
		/// String.Compare here is culture-sensitive and case-sensitive; the first match wins, and
		/// null is returned if none matches.
		/// </summary>
		public IPortConfig Find(string name) { foreach (IPortConfig port in ports) { if (String.Compare(((IPort)port).Ident, name) == 0) { return port; } } return null; }
		IPort IPorts.Find(string name) { foreach (IPort port in readPorts) { if (String.Compare(port.Ident, name) == 0) { return port; } } return null; }
		/// <summary>
		/// Out-of-range indexes, including -1, read as no current port; setting uses the port's
		/// Ident, so an unknown ident clears the selection.
		/// </summary>
		public IPort Current { get { if (currentIndex < 0) { return null; } if (currentIndex >= ports.Count) { return null; } return ports[currentIndex]; } set { SetCurrent(value.Ident); } }
		/// <summary>
		/// CurrentChanged fires only when the resolved index actually differs from before.
		/// </summary>
		private void SetCurrent(string ident) { int wasIndex = currentIndex; IPortConfig port = Find(ident); if (port == null) { currentIndex = -1; if (wasIndex != currentIndex) OnCurrentChanged(); return; } currentIndex = ports.IndexOf(port); if (wasIndex != currentIndex) OnCurrentChanged(); }
		/// <summary>
		/// Add and remove are synchronized so subscription changes from several threads do not
		/// race.
		/// </summary>
		public event EventHandler CurrentChanged { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]add { onCurrentChanged += value; } [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]remove { onCurrentChanged -= value; } }
		protected void OnCurrentChanged() { EventHandler handler = onCurrentChanged;	if (handler != null) { handler(this, EventArgs.Empty); } }
		public IEnumerable<IPortConfig> Configs { get { return ports; } }
	}
}
