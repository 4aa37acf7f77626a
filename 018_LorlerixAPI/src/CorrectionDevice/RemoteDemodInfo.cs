/*
 * Holds a demodulator's serial number and its decoder, firmware and bootloader version strings as
 * a message that can be encoded to bytes and decoded back. The strings can be set only through a
 * constructor or by decoding. The base message writes its header first. It then calls the Subclass
 * overrides, which size, write and read the four strings in one fixed order.
 */
using System.IO ;

using Lorlerix.API.Device;
using IXMETRA;

#pragma warning disable CS0169
#pragma warning disable CS0219
#pragma warning disable CS0414

namespace Lorlerix.API.CorrectionDevice
{
	internal class RemoteDemodInfo : RemoteLBandMessage, ILBandDemodInfo
	{
		/// <summary>
		/// Each string starts empty rather than null, so an instance from the parameterless
		/// constructor still has four values to size and write.
		/// </summary>
		private string serialNumber = "";
		private string decoderVersion = "" ;
		private string bootloaderVersion = "" ;
		private string firmwareVersion = "" ;

		public RemoteDemodInfo()
		{
		}

		/// <summary>
		/// The parameters follow the wire order (serial, decoder, firmware, bootloader), not the
		/// order of the fields above.
		/// </summary>
		public RemoteDemodInfo(string _serialNumber, string _decoderVersion, 
							string _firmwareVersion, string _bootloaderVersion) : this()
		{
			serialNumber = _serialNumber;
			decoderVersion = _decoderVersion;
			firmwareVersion = _firmwareVersion;
			bootloaderVersion = _bootloaderVersion;
		}

		public RemoteDemodInfo(ILBandDemodInfo info) : base(info)
		{
			serialNumber = info.SerialNumber;
			decoderVersion = info.DecoderVersion;
			firmwareVersion = info.FirmwareVersion;
			bootloaderVersion = info.BootloaderVersion;
		}

		#region ILBandDemodInfo members

		public string SerialNumber
		{
			get { return serialNumber; }
		}

		public string DecoderVersion
		{
			get { return decoderVersion; }
		}

		public string FirmwareVersion
		{
			get { return firmwareVersion; }
		}

		public string BootloaderVersion
		{
			get { return bootloaderVersion; }
		}

		#endregion

		protected override int SubclassBytesRequired
		{
			get
			{
				int bytesRequired = 0;
				bytesRequired += Flattenable.BytesRequired(serialNumber);
				bytesRequired += Flattenable.BytesRequired(decoderVersion);
				bytesRequired += Flattenable.BytesRequired(firmwareVersion);
				bytesRequired += Flattenable.BytesRequired(bootloaderVersion);
				return bytesRequired;
			}
		}
		/// <summary>
		/// Reads in the same order that SubclassWriteTo writes. Swapping any two reads would mix up
		/// the version strings without the read failing.
		/// </summary>
		protected override bool SubclassReadFrom(BinaryReader reader)
		{
			serialNumber = reader.ReadString() ;
			decoderVersion = reader.ReadString() ;
			firmwareVersion = reader.ReadString() ;
			bootloaderVersion = reader.ReadString() ;

			return true;
		}
		protected override void SubclassWriteTo(BinaryWriter writer)
		{
			writer.Write(serialNumber);
			writer.Write(decoderVersion);
			writer.Write(firmwareVersion);
			writer.Write(bootloaderVersion);
		}
	}

}
