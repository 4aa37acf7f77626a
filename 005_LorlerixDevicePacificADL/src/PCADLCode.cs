using Lorlerix.API.Device;
using Lorlerix.API.Tools.Commands;
using System.Collections.Generic;
using System;

namespace Lorlerix.Device.PacificADL
{
	/// <summary>
	/// Pacific Crest command codes.
	/// </summary>
	public enum CommandCode : byte
	{
		// Getters
		/// <summary>
		/// Get the current channel.
		/// </summary>
		GETCHAN = 0x04,
		/// <summary>
		/// Get the current link speed.
		/// </summary>
		GETLINK = 0x06,
		/// <summary>
		/// Get the squelch level.
		/// </summary>
		GETSQLCH = 0x2A,
		/// <summary>
		/// Get the current modulation setting.
		/// </summary>
		GETMOD = 0x2C,
		/// <summary>
		/// Get the current protocol setting.
		/// </summary>
		GETPROT = 0x08,
		/// <summary>
		/// Get the current forward error correction setting.
		/// </summary>
		GETFEC = 0x0A,
		/// <summary>
		/// Get the radio firmware version.
		/// </summary>
		GETFWVER = 0x33,
		/// <summary>
		/// Get the wireless modem IDs.
		/// </summary>
		GETMODELID = 0x34,
		/// <summary>
		/// Get the rf/modem channelspacing setting.
		/// </summary>
		GETCHSP = 0x36,
		/// <summary>
		/// Get the receive frequency by channel number.
		/// </summary>
		GETRXFREQBYCHNUM = 0x3A,
		/// <summary>
		/// Get the channel count.
		/// </summary>
		GETCHCOUNT = 0x3D,
		/// <summary>
		/// Get the owner.
		/// </summary>
		GETOWNER = 0x41,
		/// <summary>
		/// Get the serial number.
		/// </summary>
		GETSN = 0x45,
		/// <summary>
		/// Get the Receive Signal Strength Indication.
		/// </summary>
		GETRSSICURRENT = 0x46,

		// Setters
		/// <summary>
		/// Set the current channel.
		/// </summary>
		SETCHAN = 0x03,
		/// <summary>
		/// Sets the link speed.
		/// </summary>
		SETLINK = 0x05,
		/// <summary>
		/// Set the squelch level.
		/// </summary>
		SETSQLCH = 0x29,
		/// <summary>
		/// Set the current modulation setting.
		/// </summary>
		SETMOD = 0x2B,
		/// <summary>
		/// Set the current protocol setting.
		/// </summary>
		SETPROT = 0x07,
		/// <summary>
		/// Set the current forward error correction setting.
		/// </summary>
		SETFEC = 0x09,
		/// <summary>
		/// Set the radio frequency using channel number setting.
		/// </summary>
		SETRXFREQBYCHNUM = 0x39,
		/// <summary>
		/// Set the owner.
		/// </summary>
		SETOWNER = 0x40,
		/// <summary>
		/// Set the access level.
		/// </summary>
		SETACCESS = 0x44,

		// Other commands
		/// <summary>
		/// reset the remote modem.
		/// </summary>
		RESET = 0x1D,
		/// <summary>
		/// program the remote modem.
		/// </summary>
		PROGRAM = 0x1E,
		/// <summary>
		/// channel table operations
		/// </summary>
		CHANNELTABLE = 0x70,
		/// <summary>
		/// product serial, a sub command of CHANNELTABLE
		/// </summary>
		PRODUCTSERIAL = SubCommandCodes.GETPRODUCTSERIAL
	}

	/// <summary>
	/// I am a reset type.
	/// </summary>
	public enum PCADLReset : byte
	{
		/// <summary>
		/// I am a normal reset.
		/// </summary>
		Cold = 0,
		/// <summary>
		/// I am a special reset
		/// </summary>
		Warm = 1,
		/// <summary>
		/// I am a hard reset
		/// </summary>
		Hard = 2
	}

	/// <summary>
	/// Protocol codes of SETPROT/GETPROT.
	/// </summary>
	public enum PCADLProtocol : byte
	{
		/// <summary>
		/// These explicit values are the bytes SETPROT sends and GETPROT returns. The codes skip
		/// 0x03 and 0x04, so every member must keep its initialiser.
		/// </summary>
		T_T_O = 0x00,
		T_TERM = 0x01,
		PACKET = 0x02,
		TrimMarkII = 0x05,
		TrimTalk450S = 0x06,
		SATEL = 0x07,
		TT450S = 0x08,
		TrimMark3 = 0x09
	}

	/// <summary>
	/// Modulation codes of SETMOD/GETMOD.
	/// </summary>
	public enum PCADLModulation : byte
	{
		/// <summary>
		/// The explicit byte values are what SETMOD sends and GETMOD returns. Keep them when adding
		/// members.
		/// </summary>
		GMSK = 0x00,
		FOURFSK = 0x01
	}

	/// <summary>
	/// Forward error correction codes of SETFEC/GETFEC.
	/// </summary>
	public enum PCADLFEC : byte
	{
		OFF = 0x00,
		ON = 0x01
	}

	/// <summary>
	/// Link speed codes of SETLINK/GETLINK.
	/// </summary>
	public enum PCADLLinkSpeed : byte
	{
		/// <summary>
		/// T9600 and SPEED9600 are separate codes, 0x00 and 0x03. Select by member, not by the
		/// number in the name.
		/// </summary>
		T9600 = 0x00,
		T1200 = 0x01,
		SPEED4800 = 0x02,
		SPEED9600 = 0x03,
		SPEED19200 = 0x04,
		SPEED8000 = 0x05,
		SPEED16000 = 0x06
	}

    /// <summary>
    /// Support for Pacific Crest serial control code.
    /// </summary>
	public static class PCADLCode
	{
		/// <summary>
		/// Code of every OK!
		/// </summary>
		public const byte OK = 0x00;

		/// <summary>
		/// Code of every failure!
		/// </summary>
		public const byte FAIL = 0x01;

		/// <summary>
		/// Datagram code.
		/// </summary>
		public const byte DATACode = 0x00;

		/// <summary>
		/// Maximum size of a DataPacket payload.
		/// </summary>
		public const int MaxDataPacketPayload = 1024*10;

		// map command to expected response size
		private static Dictionary<int, int> payloadSizes = new Dictionary<int, int>();
		// map to indicate if a command has a sub command byte
		private static Dictionary<int, bool> subcommands = new Dictionary<int, bool>();

		/// <summary>
		/// Breaks the connection.
		/// </summary>
		public static IDeviceCommand BREAK
		{
			// A new wrapped command is built on every read, so no two callers share one. The three
			// bytes carry no SOH or checksum and are not looked up in the payload table. The
			// wrapper holds 100 ms of quiet on either side of them.
			get
			{
				// Step 1: Create the core command object
				IDeviceCommand core = new CountedCommand(new StdDeviceCommand(new byte[] { 0x2b, 0x2b, 0x2b }), 1);
				// Step 2: Wrap the core command to delay before sending 
				IDeviceCommand result = new SendDelayCommand(TimeSpan.FromMilliseconds(100), TimeSpan.FromMilliseconds(100), core);
				// Done: Return to sender
				return result;
			}
		}

		/// <summary>
		/// Puts the remote modem in programming mode.
		/// </summary>
		public static IDeviceCommand PROGRAM
		{
			get
			{
				// Frame without arguments: SOH, 0x1E, checksum. A new instance is returned on each
				// read.
				return PCADLCommand.Create(CommandCode.PROGRAM);
			}
		}

		/// <summary>
		/// Resets the remote modem.
		/// </summary>
		public static IDeviceCommand RESET
		{
			get
			{
				// The argument byte 0x01 has the same value as PCADLReset.Warm. After sending, the
				// thread is blocked for 7 seconds.
				return new SendDelayCommand(TimeSpan.Zero, TimeSpan.FromSeconds(7), PCADLCommand.Create(CommandCode.RESET, (byte)0x01));
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		static PCADLCode()
		{
			// Fill in the maps
			CreateSubCommandMap();
			// The static constructor fills both tables before any static member is used.
			// CreateSubCommandMap only needs Response(), which is pure arithmetic, so the order of
			// these two calls does not matter.
			CreatePayloadSizeMap();
		}

		/// <summary>
		/// Returns the code expected to be used in the response to the 
		/// command.
		/// </summary>
		/// <returns>Receive code of the response.</returns>
		public static byte Response(CommandCode command)
		{
			// The response code is the command code plus 0x80, e.g. GETCHAN 0x04 gives 0x84 and
			// CHANNELTABLE 0x70 gives 0xF0. The byte cast wraps for codes of 0x80 and above, but
			// all defined commands are 0x70 or lower.
			byte responseOffset = 0x80;


			return (byte)(responseOffset + (byte)command);
		}

		/// <summary>
		/// Indicates if the supplied byte value can be used as a command code
		/// or a response code.
		/// </summary>
		/// <param name="code">Message code under consideration.</param>
		/// <returns>True if found in the lookup table, false otherwise.</returns>
		public static bool ValidateResponseCode(byte code)
		{
			// Step 1: Look up the code
			return payloadSizes.ContainsKey(code);
		}

		/// <summary>
		/// Indicates if the supplied command or response code contains
		/// a sub command byte..
		/// </summary>
		/// <param name="code">Message code under consideration.</param>
		/// <returns>True if it does, false otherwise.</returns>
		public static bool HasSubCommand(byte code)
		{
			// Step 1: Look up the code
			return subcommands.ContainsKey(code);
		}

		/// <summary>
		/// Indicates if the supplied byte can be used as a (response) code and
		/// subcode.
		/// </summary>
		/// <param name="code">First code to be examined</param>
		/// <param name="subCode">Second code to be examined</param>
		/// <returns>True if found in the lookup table, false otherwise.</returns>
		public static bool ValidateSubcode(byte code, byte subCode)
		{
			// Step 1: Compose a lookup key
			int key = LookupCode(code, subCode);

			// Step 2: Look up the key
			return payloadSizes.ContainsKey(key);
		}

		/// <summary>
		/// Returns the name of the message type associated with the supplied code.
		/// </summary>
		/// <param name="number">Code under examination.</param>
		/// <returns></returns>
		public static string ByteToCommand(byte number)
		{
			// Step 1: Look up the supplied number
			if (ValidateResponseCode(number))
			{
				// Convert command byte to type
				if (number < 0x80)
					return ((CommandCode)number).ToString();

				// convert response byte to type
				return ((CommandCode)(number - 0x80)).ToString() + " (response)";
			}

			// Done.
			return "unknown!!!";
		}

		/// <summary>
		/// Returns the expected length of the payload of a response.
		/// </summary>
		/// <remarks>
		/// For some commands the size could vary.
		/// </remarks>
		/// <param name="code">Code under consideration.</param>
		/// <returns>Expected size of payload of a response, -1 if size could vary, 0 if not found.</returns>
		public static int PayloadSize(byte code)
		{
			// With subcode 0 the lookup key equals the code itself, e.g. 0x84 maps to key 132.
			return PayloadSize(code, 0x00);
		}

		/// <summary>
		/// Returns the expected length of the payload of a response.
		/// </summary>
		/// <remarks>
		/// For some commands the size could vary.
		/// </remarks>
		/// <param name="code">First code of reference.</param>
		/// <param name="subCode">Second code of reference.</param>
		/// <returns>Expected size of payload of a response, -1 if size could vary, 0 if not found.</returns>
		public static int PayloadSize(byte code, byte subCode)
		{
			// Step 1: Create a helper key
			int key = LookupCode(code, subCode);

			// Step 2: Look up the key
			if (payloadSizes.ContainsKey(key))
			{
				// A stored 0 means "no payload" and is indistinguishable from the not-found
				// result. Use ValidateResponseCode to tell them apart. Code 0x00 alone yields -1.
				return payloadSizes[key];
			}

			// Step 3: Return the not-found value
			return 0;
		}

		/// <summary>
		/// Creates the lookup table used in HasSubCommand().
		/// </summary>
		private static void CreateSubCommandMap()
		{
			// Only the CHANNELTABLE response 0xF0 is marked. The command code 0x70 is not, and
			// only key presence is checked, never the stored value.
			subcommands[Response(CommandCode.CHANNELTABLE)] = true;
		}

		/// <summary>
		/// Creates the lookup table for payload sizes, this is used in PayloadSize().
		/// </summary>
		private static void CreatePayloadSizeMap()
		{
			// Command entries give the number of argument bytes after the code byte, and response
			// entries the number of payload bytes after the response code. Payload reads this many
			// bytes from offset 2.
			payloadSizes[LookupCode(CommandCode.SETCHAN, 0x00)] = 1;
			payloadSizes[LookupCode(CommandCode.GETCHAN, 0x00)] = 0;
			payloadSizes[LookupCode(CommandCode.SETLINK, 0x00)] = 1;
			payloadSizes[LookupCode(CommandCode.GETLINK, 0x00)] = 0;

			payloadSizes[LookupCode(CommandCode.SETPROT, 0x00)] = 1;
			payloadSizes[LookupCode(CommandCode.GETPROT, 0x00)] = 0;
			payloadSizes[LookupCode(CommandCode.SETFEC, 0x00)] = 1;
			payloadSizes[LookupCode(CommandCode.GETFEC, 0x00)] = 0; 

			payloadSizes[LookupCode(CommandCode.RESET, 0x00)] = 1;
			payloadSizes[LookupCode(CommandCode.PROGRAM, 0x00)] = 0;
			
			payloadSizes[LookupCode(CommandCode.SETSQLCH, 0x00)] = 1;
			payloadSizes[LookupCode(CommandCode.GETSQLCH, 0x00)] = 0;
			payloadSizes[LookupCode(CommandCode.SETMOD, 0x00)] = 1;
			payloadSizes[LookupCode(CommandCode.GETMOD, 0x00)] = 0;

			payloadSizes[LookupCode(CommandCode.GETFWVER, 0x00)] = 0;
			payloadSizes[LookupCode(CommandCode.GETMODELID, 0x00)] = 0;

			payloadSizes[LookupCode(CommandCode.GETCHSP, 0x00)] = 0;
			// Setting a frequency sends 5 argument bytes. Reading one sends 1 byte and gets 5
			// back.
			payloadSizes[LookupCode(CommandCode.SETRXFREQBYCHNUM, 0x00)] = 5;
			payloadSizes[LookupCode(CommandCode.GETRXFREQBYCHNUM, 0x00)] = 1;
			payloadSizes[LookupCode(CommandCode.GETCHCOUNT, 0x00)] = 0;
			
			// SETOWNER sends 15 bytes, while the GETOWNER response carries 16.
			payloadSizes[LookupCode(CommandCode.SETOWNER, 0x00)] = 15;
			payloadSizes[LookupCode(CommandCode.GETOWNER, 0x00)] = 0;
			payloadSizes[LookupCode(CommandCode.GETSN, 0x00)] = 0;
			
			payloadSizes[LookupCode(CommandCode.GETRSSICURRENT, 0x00)] = 0;
			payloadSizes[LookupCode(CommandCode.SETACCESS, 0x00)] = 1;

			// CHANNELTABLE entries are keyed per subcode: 0x00 gives key 112, 0x01 gives 1112,
			// 0x12 gives 18112. Because the 0x00 entry shares key 112 with the plain lookup,
			// PayloadSize(0x70) returns 14.
			payloadSizes[LookupCode(CommandCode.CHANNELTABLE, 0x00)] = 14;
			payloadSizes[LookupCode(CommandCode.CHANNELTABLE, 0x01)] = 2;
			payloadSizes[LookupCode(CommandCode.CHANNELTABLE, 0x12)] = 0;


			// Response entries sit at code+0x80, so with subcode 0 they never collide with the
			// command entries above, which are all below 0x80.
			payloadSizes[LookupCode(Response(CommandCode.SETCHAN), 0x00)] = 1;
			payloadSizes[LookupCode(Response(CommandCode.GETCHAN), 0x00)] = 1;
			payloadSizes[LookupCode(Response(CommandCode.SETLINK), 0x00)] = 1;
			payloadSizes[LookupCode(Response(CommandCode.GETLINK), 0x00)] = 1;

			payloadSizes[LookupCode(Response(CommandCode.SETPROT), 0x00)] = 1;
			payloadSizes[LookupCode(Response(CommandCode.GETPROT), 0x00)] = 1;
			payloadSizes[LookupCode(Response(CommandCode.SETFEC), 0x00)] = 1;
			payloadSizes[LookupCode(Response(CommandCode.GETFEC), 0x00)] = 1;

			payloadSizes[LookupCode(Response(CommandCode.RESET), 0x00)] = 1;
			payloadSizes[LookupCode(Response(CommandCode.PROGRAM), 0x00)] = 1;

			payloadSizes[LookupCode(Response(CommandCode.SETSQLCH), 0x00)] = 1;
			payloadSizes[LookupCode(Response(CommandCode.GETSQLCH), 0x00)] = 1;
			payloadSizes[LookupCode(Response(CommandCode.SETMOD), 0x00)] = 1;
			payloadSizes[LookupCode(Response(CommandCode.GETMOD), 0x00)] = 1;

			payloadSizes[LookupCode(Response(CommandCode.GETFWVER), 0x00)] = 6;
			payloadSizes[LookupCode(Response(CommandCode.GETMODELID), 0x00)] = 1;

			payloadSizes[LookupCode(Response(CommandCode.GETCHSP), 0x00)] = 1;
			payloadSizes[LookupCode(Response(CommandCode.SETRXFREQBYCHNUM), 0x00)] = 1;
			payloadSizes[LookupCode(Response(CommandCode.GETRXFREQBYCHNUM), 0x00)] = 5;
			payloadSizes[LookupCode(Response(CommandCode.GETCHCOUNT), 0x00)] = 1;

			payloadSizes[LookupCode(Response(CommandCode.SETOWNER), 0x00)] = 1;
			payloadSizes[LookupCode(Response(CommandCode.GETOWNER), 0x00)] = 16;
			payloadSizes[LookupCode(Response(CommandCode.GETSN), 0x00)] = 7;

			payloadSizes[LookupCode(Response(CommandCode.GETRSSICURRENT), 0x00)] = 2;
			payloadSizes[LookupCode(Response(CommandCode.SETACCESS), 0x00)] = 1;

			payloadSizes[LookupCode(Response(CommandCode.CHANNELTABLE), 0x00)] = 1;
			payloadSizes[LookupCode(Response(CommandCode.CHANNELTABLE), 0x01)] = 1;
			// Key for response 0xF0 with subcode 0x12 is 18000 + 240 = 18240.
			payloadSizes[LookupCode(Response(CommandCode.CHANNELTABLE), 0x12)] = 9;
			// Code 0x00, the same value as DATACode, is marked with -1 to indicate a variable
			// size. This also makes ValidateResponseCode(0x00) return true.
			payloadSizes[LookupCode((byte)0x00, 0x00)] = -1;
		}

		/// <summary>
		/// Converts the speicified enum type and the specified subcommand
		/// to a hashkey suitable for the lookup tables.
		/// </summary>
		/// <param name="code">First code of reference - Command/ResponseCode.</param>
		/// <param name="subCode">Second code of reference - SubCode.</param>
		/// <returns></returns>
		private static int LookupCode(CommandCode code, byte subCode)
		{
			// The enum's underlying type is byte, so the cast loses nothing.
			return LookupCode((byte)code, subCode);
		}

		/// <summary>
		/// Converts the speicified bytecode and the specified subcommand
		/// to a hashkey suitable for the lookup tables.
		/// </summary>
		/// <param name="code">First code of reference - Command/ResponseCode.</param>
		/// <param name="subCode">Second code of reference - SubCode.</param>
		/// <returns></returns>
		private static int LookupCode(byte code, byte subCode)
		{
			// The code is at most 255, which is below 1000, so distinct (code, subCode) pairs
			// never share a key. For example, (0xF0, 0x01) gives 1240, and the largest key,
			// 255255, fits in an int.
			return 1000 * subCode + code;
		}
	}
}
