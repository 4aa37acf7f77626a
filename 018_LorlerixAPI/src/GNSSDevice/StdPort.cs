/*
 * Holds fifteen message entries for one port, identified by an ident string, and exposes them
 * through a config interface and a read-only IPort view. The constructor fills two parallel lists
 * with the same objects, so named properties, indexers, enumerators and Find all reach the same
 * entries by position or by name. An enabled toggle on any listed entry is relayed through
 * OnChanged to listeners of Changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.Sharp;

namespace Lorlerix.API.GNSSDevice {

	/// <summary>
	/// Standard port that incorporates the NMEA messages recognized
	/// by Lorlerix
	/// </summary>
	public class StdPort : IPortConfig {

		string									ident;
		/// <summary>
		/// ports and readPorts hold the same objects in the same order, typed for the config and
		/// read-only interfaces; each accessor picks one list or the other.
		/// </summary>
		List<IMessageSupportConfig>				ports;
		List<IMessageSupport>					readPorts;
		string									interval;

		/// <summary>
		/// Invocation list raised by OnChanged whenever a listed entry's enabled state changes.
		/// </summary>
		EventHandler							changed;
		
		public StdPort(string _ident) {
			// Array order fixes the indexes used by every named property below: GGA is 0, GGADP is
			// 4 and unsupported, HDT is 14. Inserting or moving an entry shifts them all.
			IMessageSupportConfig[] nmeaPorts = {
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
				new MessageSupport("ALM"),
				new MessageSupport("HDT"),
			};

			ident = _ident;

			int ct = nmeaPorts.Length;
			ports = new List<IMessageSupportConfig>(ct);
			readPorts = new List<IMessageSupport>(ct);
			for(int i=0; i<ct; i++) {
				ports.Add(nmeaPorts[i]);
				readPorts.Add(nmeaPorts[i]);
				// Subscribing here makes this port forward each entry's enable toggles through its
				// own Changed event.
				ports[i].IsEnabledChanged += OnChanged;
			} // for
		} // constructor
	
		public IMessageSupportConfig GGA {
			get { return ports[0]; }
		} // GGA
	
		public IMessageSupportConfig GLL {
			get { return ports[1]; }
		} // GLL
	
		public IMessageSupportConfig VTG {
			get { return ports[2]; }
		} // VTG 
	
		public IMessageSupportConfig SVG {
			get { return ports[3]; }
		} // SVG
	
		public IMessageSupportConfig GGADP {
			get { return ports[4]; }
		} // GGADP
	
		public IMessageSupportConfig GNS {
			get { return ports[5]; }
		} // GNS
	
		public IMessageSupportConfig GRS {
			get { return ports[6]; }
		} // GRS
	
		public IMessageSupportConfig GSA {
			get { return ports[7]; }
		} // GSA
	
		public IMessageSupportConfig GST {
			get { return ports[8]; }
		} // GST
	
		public IMessageSupportConfig GSV {
			get { return ports[9]; }
		} // GSV
	
		public IMessageSupportConfig MSS {
			get { return ports[10]; }
		} // MSS
	
		public IMessageSupportConfig RMC {
			get { return ports[11]; }
		} // RMC
	
		public IMessageSupportConfig ZDA {
			get { return ports[12];}
		} // ZDA

		public IMessageSupportConfig ALM {
			get { return ports[13];}
		} // ALM

		public IMessageSupportConfig HDT {
			get { return ports[14]; }
		} // HDT	

		IMessageSupport IPort.GGA {
			get { return ports[0]; }
		} // GGA
	
		IMessageSupport IPort.GLL {
			get { return ports[1]; }
		} // GLL
	
		IMessageSupport IPort.VTG {
			get { return ports[2]; }
		} // VTG 
	
		IMessageSupport IPort.SVG {
			get { return ports[3]; }
		} // SVG
	
		IMessageSupport IPort.GGADP {
			get { return ports[4]; }
		} // GGADP
	
		IMessageSupport IPort.GNS {
			get { return ports[5]; }
		} // GNS
	
		IMessageSupport IPort.GRS {
			get { return ports[6]; }
		} // GRS
	
		IMessageSupport IPort.GSA {
			get { return ports[7]; }
		} // GSA
	
		IMessageSupport IPort.GST {
			get { return ports[8]; }
		} // GST
	
		IMessageSupport IPort.GSV {
			get { return ports[9]; }
		} // GSV
	
		IMessageSupport IPort.MSS {
			get { return ports[10]; }
		} // MSS
	
		IMessageSupport IPort.RMC {
			get { return ports[11]; }
		} // RMC
	
		IMessageSupport IPort.ZDA {
			get { return ports[12];}
		} // ZDA

		IMessageSupport IPort.HDT {
			get { return ports[14]; }
		} // HDT	

		/// <summary>
		/// This port has no HRP output; the entry stays unsupported and outside the list.
		/// </summary>
		public IMessageSupportConfig HRP {
			get { return hrp; }
		} // HRP

		IMessageSupport IPort.HRP {
			get { return hrp; }
		} // HRP

		/// <summary>
		/// Because this entry never joins ports, Count stays 15, and neither enumeration nor Find
		/// returns it.
		/// </summary>
		private readonly IMessageSupportConfig hrp = new MessageNotSupported("HRP");
				
		public int Count {
			get { return ports.Count; }
		} // Count

		public IMessageSupportConfig this[int index] {
			get { return ports[index]; }
		}

		/// <summary>
		/// Returns the same object as this[index], since both lists were filled together.
		/// </summary>
		IMessageSupport IPort.this[int index] {
			get { return readPorts[index]; }
		} // [index]


		public string Ident {
			get { return ident; }
		} // Ident

		public event EventHandler Changed {
			add    { changed += value; }
			remove { changed -= value; }
		} // Changed

		public void OnChanged(object sender, EventArgs args) {
			// as yields null when the sender is not a MessageSupport, and that null is then
			// carried in the event argument.
			MessageSupport port = sender as MessageSupport;
			if(changed != null) {
				changed(this, new ValueArgs<IMessageSupport>(port));
			} // if
		} // OnChanged

		/// <summary>
		/// Exact, case-sensitive match on Name; the first hit wins, null when none matches. The
		/// foreach cast to the config type succeeds because readPorts holds the same objects as
		/// ports.
		/// </summary>
		public IMessageSupportConfig Find(string name) {
			foreach(IMessageSupportConfig port in readPorts) {
				if(port.Name == name)
					return port;
			}
			return null;
		} // Find

		IMessageSupport IPort.Find(string name) {
			foreach(IMessageSupport port in ports) {
				if(port.Name == name)
					return port;
			}
			return null;
		} // Find

		public IEnumerator<IMessageSupportConfig> GetEnumerator() {
			return ports.GetEnumerator();
		} // GetEnumerator

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return ports.GetEnumerator();
		} // 

		IEnumerator<IMessageSupport> IEnumerable<IMessageSupport>.GetEnumerator() {
			return readPorts.GetEnumerator();
		} // GetEnumerator

		public IEnumerable<IMessageSupportConfig> Configs {
			get { return ports; }
		} // Configs

		/// <summary>
		/// Plain stored string; setting it raises no Changed event.
		/// </summary>
		public string Interval {
			get { return interval; } set { interval = value; }
		} // Interval

	} // StdPort
	
} // namespace Lorlerix.API.GNSSDevice
