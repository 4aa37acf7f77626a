using System;
using Lorlerix.API.Device;

using IXMETRA.IO;

namespace Lorlerix.Device.PacificADL
{
	/// <summary>
	/// A command, confirmed by optional ACK, understood by Pacific Crest radio modems.
	/// </summary>
	public class PCADLCommand : PCADLMessage, IDeviceCommand
	{
		/// <summary>
		/// Response code that accompanies the command code.
		/// </summary>
		private byte responseCode;

		/// <summary>
		/// Time the command is created.
		/// </summary>
		private DateTime referenceTime;

		/// <summary>
		/// If the command can be deleted when matched...
		/// </summary>
		private bool canDeleteWhenMatched = true;

		/// <summary>
		/// Age after which the command expires.
		/// </summary>
		private TimeSpan expiryAge = TimeSpan.FromSeconds(15);

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="commandCode">Command of choice.</param>
		public PCADLCommand(CommandCode commandCode)
			: base((byte)commandCode, "PCADL command")
		{
			// Step 1: Lookup and store the response code
			responseCode = PCADLCode.Response(commandCode);
			// Step 2: Mark myself as free
			Restart();
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="commandCode">Command of choice.</param>
		public PCADLCommand(CommandCode commandCode, byte subCommand)
			: base((byte)commandCode, "PCADL (sub)command")
		{
			// Step 1: Lookup and store the response code
			responseCode = PCADLCode.Response(commandCode);
			// Step 2: Add the sub command
			AddBytes(subCommand);
			// Step 2: Mark myself as free
			Restart();
		}

		/// <summary>
		/// Copyco.
		/// </summary>
		/// <param name="externalMessage">Message to copy.</param>
		public PCADLCommand(IMessage externalMessage)
			: base(externalMessage)
		{
			// We cannot be sure of the command type, may also be a response, so inspect the command code
			responseCode = PCADLCode.Response((CommandCode)MessageCode);
			// Step 2: Mark myself as free
			Restart();
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="commandCode">Command of choice.</param>
		/// <param name="bytes">Content of the command.</param>
		public PCADLCommand(CommandCode commandCode, Bytes bytes)
			: this(commandCode)
		{
			// Appends after SOH and code with no checksum. Create() adds the checksum once all
			// bytes are in.
			message.Add(bytes);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="commandCode">Command of choice.</param>
		/// <param name="args">Optional arguments.</param>
		public PCADLCommand(CommandCode commandCode, params byte[] args)
			:this(commandCode)
		{
			// The constructors never append a checksum. Call AddChecksum after the last argument
			// byte, as the Create overloads do.
			AddBytes(args);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="commandCode">Command of choice.</param>
		/// <param name="args">Optional arguments.</param>
		public PCADLCommand(CommandCode commandCode, params short[] args)
			:this(commandCode)
		{
			// Each short becomes two big-endian bytes.
			AddShorts(args);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="commandCode">Command of choice.</param>
		/// <param name="args">Optional arguments.</param>
		public PCADLCommand(CommandCode commandCode, params int[] args)
			:this(commandCode)
		{
			// Each int becomes four big-endian bytes.
			AddInts(args);
		}

		/// <summary>
		/// Factory method...
		/// </summary>
		/// <param name="commandCode">Command of choice.</param>
		/// <returns>Finished command..</returns>
		public static PCADLCommand Create(CommandCode commandCode)
		{
			// Create buffer
			PCADLCommand command = new PCADLCommand(commandCode);
			// Add checksum
			command.AddChecksum();
			// Done, return to sender
			return command;
		}

		/// <summary>
		/// Factory method...
		/// </summary>
		/// <param name="commandCode">Command of choice.</param>
		/// <param name="subCommand">Command argument.</param>
		/// <returns>Finished command..</returns>
		public static PCADLCommand Create(CommandCode commandCode, byte subCommand)
		{
			// A single byte argument binds to this overload, not the params byte[] one. The frame
			// bytes are identical; only the description text differs.
			PCADLCommand command = new PCADLCommand(commandCode, subCommand);
			command.AddChecksum();
			return command;
		}

		/// <summary>
		/// Factory method...
		/// </summary>
		/// <param name="commandCode">Command of choice.</param>
		/// <param name="ascii">Command arguments in ASCII.</param>
		/// <returns>Finished command..</returns>
		public static PCADLCommand Create(CommandCode commandCode, string ascii)
		{
			// The string is copied into Bytes first so it lands after the code byte, ahead of the
			// checksum.
			Bytes bytes = new Bytes();
			bytes.Add(ascii);
			PCADLCommand command = new PCADLCommand(commandCode, bytes);
			command.AddChecksum();
			return command;
		}

		/// <summary>
		/// Factory method...
		/// </summary>
		/// <param name="commandCode">Command of choice.</param>
		/// <param name="bytes">Command arguments</param>
		/// <returns>Finished command..</returns>
		public static PCADLCommand Create(CommandCode commandCode, params byte[] bytes)
		{
			// With no bytes the frame is SOH, code, checksum.
			PCADLCommand command = new PCADLCommand(commandCode, bytes);
			command.AddChecksum();
			return command;
		}

		/// <summary>
		/// Factory method...
		/// </summary>
		/// <param name="commandCode">Command of choice.</param>
		/// <param name="shorts">Command arguments</param>
		/// <returns>Finished command..</returns>
		public static PCADLCommand Create(CommandCode commandCode, params short[] shorts)
		{
			PCADLCommand command = new PCADLCommand(commandCode, shorts);
			command.AddChecksum();
			return command;
		}


		/// <summary>
		/// Factory method...
		/// </summary>
		/// <param name="commandCode">Command of choice.</param>
		/// <param name="ints">Command arguments</param>
		/// <returns>Finished command..</returns>
		public static PCADLCommand Create(CommandCode commandCode, params int[] ints)
		{
			PCADLCommand command = new PCADLCommand(commandCode, ints);
			command.AddChecksum();
			return command;
		}

		/// <summary>
		/// Subcommand.
		/// </summary>
		public byte SubCommand
		{
			// Reads Content[2]. On a checksummed frame without arguments this is the checksum
			// byte.
			get { return ByteAt(0); }
		}

		#region ICheckedCommand Implementation

		/// <summary>
		/// Tells the IComEngine (message receiver) to process the command.
		/// </summary>
		/// <param name="receiver">Message receiver.</param>
		public void Send(DeviceCommandSender receiver)
		{
			receiver(CommandMessage);
		}

		/// <summary>
		/// Restarts the age-measurement.
		/// </summary>
		public void Restart()
		{
			// Every constructor calls this, so age counts from creation until the next restart.
			referenceTime = DateTime.Now;
		}

		/// <summary>
		/// Returns the command from which the commands derives its integrity:
		/// either the command itself or a dedicated full integrated command.
		/// </summary>
		public IMessage CommandMessage
		{
			get { return this; }
		}

		/// <summary>
		/// Returns the current age of the command, i.e. the difference between
		/// DateTime.Now and the last momement the command was restarted.
		/// </summary>
		public TimeSpan CurrentAge
		{
			get { return DateTime.Now - referenceTime; }
		}

		/// <summary>
		/// Tests if the command is a likely reply on the current command.
		/// If not, the command should return null, otherwise the command should return 
		/// ICheckedCommand reference to the command it has been matched to to allow
		/// for a return trip before the command is deleted from the buffer.
		/// </summary>
		/// <param name="responseMessage">Supposed response.</param>
		/// <returns>Self reference, or null if not relevant response was found.</returns>
		public IDeviceCommand Matches(Bytes responseMessage)
		{
			// Only interested when the length is OK.
			if ((responseMessage.Length > 1) && (responseMessage[1] == responseCode))
				return this;
			// Only byte 1, the code after SOH, is compared, so any response with this response
			// code matches. The length test guarantees index 1 exists.
			return null;
		}

		/// <summary>
		/// Determines whether the command is complete and can be deleted immediately
		/// because either no response is expected, just does not exist, or the response
		/// is not expected to be available offhand (e.g. answer from command queue).
		/// </summary>
		public bool CompletionCriteriaMet
		{
			// Always false, so the command is never treated as done without a matching response.
			get { return false; }
		}

		/// <summary>
		/// True if the command can be deleted safely when matched.
		/// </summary>
		public bool CanDeleteWhenMatched
		{
			get { return canDeleteWhenMatched; }
		}

		/// <summary>
		/// Allows validation code to change the CanDeleteWhenMatched behaviour of the 
		/// command.
		/// </summary>
		public void SetCanDeleteWhenMatched(bool b)
		{
			canDeleteWhenMatched = b;
		}

		/// <summary>
		/// Indicates if the command is older than its expiry age.
		/// </summary>
		public bool HasExpired
		{
			// Strictly older than ExpiryAge, which defaults to 15 seconds.
			get { return CurrentAge > ExpiryAge; }
		}

		/// <summary>
		/// True if the command is cancelled.
		/// </summary>
		public bool IsCancelled
		{
			// Always false; this class offers no cancel.
			get { return false; }
		}

		#endregion

		#region object Overrides

		/// <summary>
		/// Convenience - message in HEX notation.
		/// </summary>
		public override string ToString()
		{
			// The payload length comes from PCADLCode's table for MessageCode with subcode 0.
			return "PCADL command " + PCADLCode.ByteToCommand(MessageCode) + "(" + Payload + ")";
		}

		#endregion

        /// <summary>
		/// Age after which I feel I have expired. Default 15 seconds.
		/// </summary>
        public TimeSpan ExpiryAge
		{
			get { return expiryAge; }
			set { expiryAge = value; }
		}
	}
}
