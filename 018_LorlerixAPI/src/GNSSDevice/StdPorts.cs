using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using IXMETRA.Sharp;

using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.GNSSDevice
{
	/// <summary>
	/// Types of ports - all ports must be the same
	/// </summary>
	public class StdPorts : IPortsConfig
	{
		// Event raised when the ports become current
		EventHandler		onPortsCurrent = null;
		
		int					nPort;						// constant length of the ports
		List<IPortConfig>	ports;
		List<IPort>			readPorts;
		int					currentIndex = -1;			// invalid current

		/// <summary>
		/// create the class firstly
		/// </summary>
		public StdPorts(int _nPort)
		{
			nPort = _nPort;
			ports = new List<IPortConfig>(nPort);
			readPorts = new List<IPort>(nPort);
			StdPort d = null;
			// Every slot starts as null until SetPort fills it; BytesRequired, WriteTo and Find
			// dereference each entry, so all slots must be set first.
			for(int i=0; i<nPort; i++) {
				ports.Add(d);
				readPorts.Add(d);
			} // for
		} // 
		
		public int BytesRequired {
			get {
				// Eight bytes cover the current index and port count, then each port adds four
				// bytes for its entry count plus its entries' own sizes.
				int req = 8;
				foreach(IPortConfig port in ports) {
					req = req + 4;
					foreach(IFlattenable flat in (IEnumerable<IMessageSupportConfig>)port)
						req = req + flat.BytesRequired;
				} // foreach
				return req;
			} // 						
		} // 
		
		public bool Decode(Bytes bytes) {
			Stream stream = new BytesReader(bytes);
			OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);
			return ReadFrom(reader);
		} // 		
		
		public Bytes Encode() {
			Bytes bytes = new Bytes();
			bytes.Capacity = BytesRequired;
			Stream stream = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);
			WriteTo(writer);
			return bytes;
		} //  		
	
		public bool ReadFrom(BinaryReader reader) {
			try {
				// what port is current
				currentIndex = reader.ReadInt32();

				// length of ports						
				int nPort = reader.ReadInt32();
				
				// have to make a dummy port to dimension appropriately
				StdPorts dPort = new StdPorts(nPort);
				
				// read all the ports and put into a port and then set
				for(int i=0; i<nPort; i++) {
					
					// dummy port
					StdPort tPort = new StdPort("");
					
					// readI size of port
					int nPorts = reader.ReadInt32(); 
						
					// read a port size 
					for(int j=0; j<nPorts; j++) {
						
						// dummy message support
						MessageSupport mSupport = new MessageSupport("");
						// Each entry is read into a throwaway object and its enabled flag is
						// applied to the entry of the same name on this object's port.
						mSupport.ReadFrom(reader);				
						ports[i].Find(mSupport.Name).IsEnabled = mSupport.IsEnabled;
					}		
				}
				
				// all read fine
				return true;
				} 
			catch(Exception) {
				// no sync or no set or incorrect cant do anything, must return anyway
				return false;
				} 
		} //         
		
		/// <summary>
		/// Layout: current index, port count, then for each port its entry count followed by each
		/// entry; ReadFrom reads it in the same order.
		/// </summary>
		public void WriteTo(BinaryWriter writer) {
			// what is the current port
			writer.Write(currentIndex);
			
			writer.Write(ports.Count);
			foreach(IPortConfig port in ports) {
				writer.Write(port.Count);
				foreach(IFlattenable flat in (IEnumerable<IMessageSupportConfig>)port) 
					flat.WriteTo(writer);
			} // foreach			
		} // 				
		
		/// <summary>
		/// Where I am going to sync from telegrams, this is how the system works
		/// </summary>
		/// <param name="index"></param>
		/// <param name="port"></param>
		public void SetPort(int index, IPortConfig port) {
			// Both lists are kept in step so the config view and the read view always give the
			// same port at each index.
			ports[index] = port;
			readPorts[index] = port;
		} // 
		
		/// <summary>
		/// Total number of ports
		/// </summary>
		public int Length {
			get { return nPort; }
		} // 
		
		int IPorts.Length {
			get { return nPort; }
		} // 		

		/// <summary>
		/// Our accessor to get single port, 
		/// </summary>
		public IPortConfig this[int index] {
			get { return ports[index]; }
		}

		IPort IPorts.this[int index] {
			get { return ports[index]; }
		}
		
		/// <summary>
		/// Gets the port enumerator
		/// </summary>
		public IEnumerator<IPortConfig> GetEnumerator() {
			return ports.GetEnumerator();
		} 
		
		System.Collections.IEnumerator IEnumerable.GetEnumerator() {
			return ports.GetEnumerator();
		}
		
		IEnumerator<IPort> IEnumerable<IPort>.GetEnumerator() {
			return readPorts.GetEnumerator();
		}			
    
		/// <summary>
		/// Accessor for IPorts to find port based on ident - null if not found
		/// </summary>
		public IPortConfig Find(string name) 
		{
			foreach(IPortConfig port in ports) {
				// Ordinal-style comparison, so ident matching is case-sensitive; the first match
				// wins.
				if(String.Compare(port.Ident, name)==0)
					return port;
			} // foreach
			return null;
		} // 
    
		IPort IPorts.Find(string name) 
		{
			foreach(IPort port in readPorts) {
				if(String.Compare(port.Ident, name)==0)
					return port;
			} // foreach
			return null;
		} // 
   
		/// <summary>
		/// Gets the current port, null if no current
		/// </summary>
		public IPort Current 
		{
			// The current index can come from decoded data, so both bounds are checked rather than
			// trusted.
			get {
					// no current port
					if(currentIndex<0)
						return null;
					
					// no current port. shouldn't ever happen
					if(currentIndex>=ports.Count)
						return null;
					
					// one is valid, return
					return ports[currentIndex];
			} // 
			
			set {
				// Current is chosen by ident, not by reference; passing null here throws, and an
				// unknown ident clears the current port.
				SetCurrent(value.Ident);
			} // set
		} // Current
		
		/// <summary>
		/// Accessor method to set the current port and notify
		/// </summary>
		private void SetCurrent(string ident) {
			int lastCurrentIndex = currentIndex;
			IPortConfig newCurrent = Find(ident);
			if(newCurrent == null) {
				currentIndex = -1;
				if(lastCurrentIndex != currentIndex)
					OnCurrentChanged();
				return;
			} // if
			
			// With duplicate idents, Find returns the first port with that ident, so the index of
			// the first one becomes current.
			currentIndex = ports.IndexOf(newCurrent);
			
			// only notify when the current is changed
			if(lastCurrentIndex != currentIndex)			
				OnCurrentChanged();
		} // SetCurrent
		
		/// <summary>
		/// Event raised when the current port is changed
		/// </summary>
		public event EventHandler CurrentChanged 
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add    { onPortsCurrent += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {onPortsCurrent -= value;}
		}
		
		protected void OnCurrentChanged() 
		{
			// The delegate is copied first so that a handler removed on another thread between the
			// check and the call does not cause a null call.
			EventHandler onPorts = onPortsCurrent;

			if (onPorts != null)
				onPorts(this, EventArgs.Empty);
		} // OnCurrent
		
		/// <summary>
		/// Yield the IPortConfigs
		/// </summary>
		public IEnumerable<IPortConfig> Configs {
			get { return ports; }
		} // 
	} // class StdPorts
}
