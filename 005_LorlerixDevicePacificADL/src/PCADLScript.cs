using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Lorlerix.API.Device;
using IXMETRA.IO;
using PadScriptProgressHandler = Lorlerix.Device.PacificADL.PCADLScript.CommandProgressHandler;

namespace Lorlerix.Device.PacificADL
{
	/// <summary>
	/// A PCADL command script: a string of sequentially to be processed commands.
	/// 
	/// Configurable for:
	///  - expiryAge timeout: the maximum age of the script to be sent, with respect to its creation time.
	/// Expiry age of 0 means no timeouts.
	/// 
	///  - persists: persists after the sub commands are exhausted.
	///  
	///  - AutoScripting: break before and program command after
	///  scripts are executed. Default true.
	/// 
	///  - CancelCommand() can be called from outside to cancel and remove a command,
	///  e.g. the validator.
	/// 
	/// </summary>
	internal class PCADLScript : IDeviceCommand
	{
		/// <summary>
		/// Maximum number of commands per message.
		/// </summary>
		private const int cMaxCommandsPerMessage = 12;
		/// <summary>
		/// Maximum bytes per message.
		/// </summary>
		private const int cMaxBytesPerMessage = 128;

        /// <summary>
        /// Raised from Matches with executed true when a matched sub command is removed from the
        /// script.
        /// </summary>
        public delegate void CommandProgressHandler(PCADLScript script, IDeviceCommand command, bool executed);

		/// <summary>
		/// Behaviour of the script regarding deletion of matched sub commands.
		/// </summary>
		public enum SubComandDeletion
		{
			/// <summary>
			/// Always delete matched sub commands.
			/// </summary>
			YES = 0,
			/// <summary>
			/// Never delete matched sub commands.
			/// </summary>
			NO = 1,
			/// <summary>
			/// Ask the matched sub command whether it can be deleted.
			/// </summary>
			CHECK = 2,
		}

		# region Events

		/// <summary>
		/// Event of a break having been sent, allowing runtime behaviour.
		/// </summary>
		static private event EventHandler breakSentHandler;

		/// <summary>
		/// Dispatches /SoftBreakSent/ events to listeners.
		/// </summary>
		public static event EventHandler BreakSent
		{
			// Synchronized on a static accessor locks the type, so handlers added from different
			// scripts do not interleave.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { breakSentHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { breakSentHandler -= value; }
		}

		/// <summary>
		/// Event of progress during execution.
		/// </summary>
		private event PadScriptProgressHandler scriptProgressHandler;

		/// <summary>
		/// Dispatches /ScriptProgress/ events to listeners.
		/// </summary>
		public event PadScriptProgressHandler ScriptProgress
		{
			// On instance accessors, Synchronized locks this script.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { scriptProgressHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { scriptProgressHandler -= value; }
		}

		#endregion

		/// <summary>
		/// Shared soft break message.
		/// </summary>
		private static AsciiMessage softBreak = null;

		/// <summary>
		/// Shared PROGRAM command.
		/// </summary>
		private static PCADLCommand program = null;

		/// <summary>
		/// Age after which I feel I have expired.
		/// </summary>
		private TimeSpan expiryAge = TimeSpan.FromSeconds(30);

		/// <summary>
		/// List the commands I hold.
		/// </summary>
		private List<IDeviceCommand> commands = new List<IDeviceCommand>();

		/// <summary>
		/// True if the script requires a prefix break, which occurs upon receiver reset.
		/// False otherwise.
		/// </summary>
		private bool needSoftBreak = true;

		/// <summary>
		/// Cached full command message.
		/// </summary>
		private StdMessage fullCommand;

		/// <summary>
		/// True if the script is an update script.
		/// </summary>
		private bool isUpdateScript;

		/// <summary>
		/// Time the script was (re)started.
		/// </summary>
		private DateTime birth;

		/// <summary>
		/// True if the script was cancelled.
		/// </summary>
		private bool cancelled;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="needSoftBreak">True if the script needs a soft break.</param>
		/// <param name="isUpdateScript">True if the script is an UpdateScript, false otherwise.</param>
		public PCADLScript(bool needSoftBreak, bool isUpdateScript)
		{
			// Step 1: Remember my intent
			this.needSoftBreak = needSoftBreak;
			// Only affects whether CommandMessage appends the PROGRAM frame, and only while
			// AutoScripting is true.
			this.isUpdateScript = isUpdateScript;

			// Step 2: Default to remove sub commands from the script after a successful
			// send...
			RemoveCommandsWhenMatched = SubComandDeletion.YES;

			// Step 3: Default to scripts vanishing after command queue exhaustion
			Persists = false;

			// Part 0: Shortcuts...
			if (softBreak == null)
			{
				// Created by the first constructed script and shared by every script. Matches uses
				// program without a null check, which holds because any instance has run this
				// code.
				softBreak = new AsciiMessage ("PCADL soft break", "+++");
				// This PROGRAM frame is SOH, 0x1E, checksum. Unlike PCADLCode.PROGRAM, it is a
				// single shared instance.
				program = new PCADLCommand (CommandCode.PROGRAM);
				program.AddChecksum ();
			}

			// Step 4: Default to setting the AutoScripting flag, bahaviour can still be
			// tweaked by setting the various properties.
			AutoScripting = true;

			// Step 4: Reset the script default to not sending resets
			SendReset = false;

			// Step 5: Reset creation time
			Restart();
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="command">Command of choice.</param>
		public PCADLScript(PCADLCommand command, bool needSoftBreak, bool isUpdateScript)
			: this(needSoftBreak, isUpdateScript)
		{
			// Goes through AddCommand so the cached message is cleared.
			AddCommand(command);
		}

		/// <summary>
		/// Indicates if the script sends a RESET command.
		/// </summary>
		public bool SendReset
		{
			get; set;
		}

		/// <summary>
		/// Allows the AutoScripting IConversation to remotely cancel a command, 
		/// e.g. becasue a command has expired.
		/// </summary>
		public void  CancelCommand()
		{
			// Nothing resets this flag, and Restart() leaves it set.
			cancelled = true;
		}

		/// <summary>
		/// Equivalent of ICollection.Count.
		/// </summary>
		public int Count
		{
			get { return commands.Count; }
		}

		/// <summary>
		/// Age after which I want to expire.
		/// </summary>
		public TimeSpan ExpiryAge
		{
			get { return expiryAge; }
			set { expiryAge = value; }
		}

		/// <summary>
		/// Indicates script is kept alive after the sub commands are exhausted.
		/// </summary>
		public bool Persists
		{
			// When true, CanDeleteWhenMatched is false and HasExpired never fires.
			get; set;
		}

		/// <summary>
		/// Indicates automatic scripting (break and program command) is active.
		/// This overrides the needSoftBreak setting.
		/// </summary>
		public bool AutoScripting
		{
			// Gates both the soft break in Send and the trailing PROGRAM in CommandMessage. With
			// it false, neither is sent whatever the constructor flags.
			get; set;
		}

		/// <summary>
		/// Describes the behaviour of the script related to deletion
		/// of subcommands upon succes match.
		/// </summary>
		public SubComandDeletion RemoveCommandsWhenMatched
		{
			get; set;
		}

		/// <summary>
		/// Adds a command to the script.
		/// </summary>
		/// <param name="command">Command to be added.</param>
		public void AddCommand(IDeviceCommand command)
		{
			// Flush
			fullCommand = null;

			// Do the work
			commands.Add(command);
		}

		/// <summary>
		/// Inserts a command at the specified position to the script.
		/// </summary>
		/// <param name="command">Command to be inserted.</param>
		public void InsertCommand(int index, IDeviceCommand command)
		{
			// Flush
			fullCommand = null;

			// Do the work
			commands.Insert(index, command);
		}

		/// <summary>
		/// Empties the sub commands.
		/// </summary>
		public void FlushScript()
		{
			// Flush
			fullCommand = null;

			// Do the work
			commands.Clear();
		}

		#region ICheckedCommand Implementation

		/// <summary>
		/// Sends the script in receiver delegate to the modem.
		/// </summary>
		/// <param name="receiver">Message receiver.</param>
		public void Send(DeviceCommandSender receiver)
		{
			// Interrogate command script for break...
			if (needSoftBreak && AutoScripting)
			{
				// Step 1: Guard the script
				System.Threading.Thread.Sleep(100);
                // Step 2: Break
				receiver(softBreak);
				// Step 3: Guard the script
				System.Threading.Thread.Sleep(100);

				// Remember when it happens...
                EventHandler eh = breakSentHandler;
				// The handler is copied to a local so an unsubscribe between the check and the
				// call cannot null it. The event fires after both 100 ms pauses.
				if (eh != null) eh(this, EventArgs.Empty);
			}

			// Step 3: Assemble the command message and let the IDeviceEngine (message receiver) deal
            // with output on the output stream.
			receiver(CommandMessage);
		}

		/// <summary>
		/// Restarts the age-measurement.
		/// </summary>
		public void Restart()
		{
			// Age is measured from here; the cancel flag and the command list are untouched.
			birth = DateTime.Now;
		}

		/// <summary>
		/// Returns the command from which the commands derives its integrity:
		/// either the command itself or a dedicated full integrated command.
		/// </summary>
		public IMessage CommandMessage
		{
			// The message is cached until AddCommand, InsertCommand, FlushScript or a removal in
			// Matches clears it. At most 12 commands and 128 bytes go in one message, and the rest
			// stay listed for later sends. The PROGRAM frame is appended after the size check and
			// is not counted against the 128 bytes. An empty script returns null with nothing
			// cached.
			get
			{
				// Step 1: Return cached representation.
				if (null != fullCommand)
					return fullCommand;

				// Step 2: Check if we have commands to create one
				if (commands.Count == 0) return null;

				// Step 3: Create standard message to store the full command
				fullCommand = new StdMessage("PCADL command sequence");

				// Step 4: Put bytes of individual command messages to the full command
				for (int i = 0; i < commands.Count; i++)
				{
					// Step 4a: Break on max-per
					if (i >= cMaxCommandsPerMessage)
						break;

					// Step 4b: Lookup string...
					IDeviceCommand pc = commands[i];

					// Step 4c: Break when max is reached
					if (null != pc.CommandMessage
						&& fullCommand.Content.Length + pc.CommandMessage.Content.Length > cMaxBytesPerMessage)
						break;

					// Step 4d: Skip commands without a message
					if (null != pc.CommandMessage)
						fullCommand.Add(pc.CommandMessage.Content);
				}

				// Step 5: Append the PROGRAM command to update scripts when called for
				if (AutoScripting && isUpdateScript)
                    fullCommand.Add(program.Content);

				// Step 6: Return command
				return fullCommand;
			}
		}

		/// <summary>
		/// Returns the current age of the command, i.e. the difference between
		/// DateTime.Now and the last momement the command was restarted.
		/// </summary>
		public TimeSpan CurrentAge
		{
			// Counts from construction or the last Restart(), not from the last send.
			get { return DateTime.Now - birth; }
		}

		/// <summary>
		/// Pass the message on to subcommands and inspect if a response is in the returning
		/// regard to one of the subcommands.
		/// </summary>
        /// <param name="responseMessage">Supposed response.</param>
		/// <returns>Self reference, or null if not relevant response was found.</returns>
		public IDeviceCommand Matches(Bytes responseMessage)
		{
			// Step 1: Pass message to commands in the subscript, 
			// with match we use the command...
			IDeviceCommand matchedCommand = null;
			// Sub commands are asked in list order and the first match wins, so at most one is
			// removed per response. A PROGRAM response is only considered when no sub command
			// matched.
			foreach (IDeviceCommand pc in commands)
			{
				// Step 1a: Interrogate command
				IDeviceCommand mc = pc.Matches(responseMessage);
				// Step 1b: Stop if found...
				if (null != mc)
				{
					// Keeps whatever the sub command returned, which for a nested script is its
					// inner command, not the nested script.
					matchedCommand = mc;
					break;
				}
			}

			// Step 2: previous match regarded as low priority,
			//			so interrogate for PROGRAM response
			if ((null == matchedCommand)
				&& (null != program.Matches(responseMessage)))
				return program;

			// Step 3: If a pass is found, test against behaviour settings  
			if (null != matchedCommand)
			{
				// Step 3a: Remove the matched command when allowed
				if ((RemoveCommandsWhenMatched == SubComandDeletion.YES)
					|| (RemoveCommandsWhenMatched == SubComandDeletion.CHECK && matchedCommand.CanDeleteWhenMatched))
				{
					// Flush rebuilt copy on next send...
					fullCommand = null;

					// And delete the command this goes with
					commands.Remove(matchedCommand);

					// Step 3b: Dispatch progress event
					PadScriptProgressHandler scriptEventHandler = scriptProgressHandler;
					// Fires only when the command was removed. With NO, or CHECK refused, no
					// progress event is raised.
					if (null != scriptEventHandler)
						scriptEventHandler(this, matchedCommand, true); // executed...
				}
			}

			// Step 4: Discard sub scripts that can be deleted
			List<IDeviceCommand> toRemove = new List<IDeviceCommand> ();
			// Empty, non-persistent nested scripts are dropped on every call, whether or not this
			// response matched.
			foreach (IDeviceCommand pc in commands)
			{
				PCADLScript s = pc as PCADLScript;
				if (s != null && s.CanDeleteWhenMatched) toRemove.Add(pc);
			}
			// Removed in a second pass because modifying the list inside its own foreach throws
			// InvalidOperationException.
			foreach (IDeviceCommand pc in toRemove)
				commands.Remove(pc);

			// Step 5: Return the matched command, not ourselves, so the command
			// can be discarded.
			return matchedCommand;
		}

		/// <summary>
		/// Determines whether the command is complete and can be deleted immediately
		/// because either no response is expected, just does not exist, or the response
		/// is not expected to be available offhand (e.g. answer from command queue).
		/// </summary>
		public bool CompletionCriteriaMet
		{
			get
			{
				// Always false; the script only leaves through matching, expiry or cancel.
				return false;
			}
		}

		/// <summary>
		/// True if the command can be deleted safely when matched.
		/// </summary>
		public bool CanDeleteWhenMatched
		{
			// An empty, non-persistent script reports deletable, which is how a parent script's
			// Matches drops it.
			get { return !Persists && (commands.Count == 0); }
		}

		/// <summary>
		/// Indicates if the command is expired, when appropriate.
		/// </summary>
		public bool HasExpired
		{
			get
			{
				// An ExpiryAge of zero disables expiry.
				if (expiryAge == TimeSpan.Zero)
					return false;

				// Persistent scripts never expire. Others expire strictly after ExpiryAge, which
				// defaults to 30 seconds.
				return !Persists && (CurrentAge > expiryAge);
			}
		}

		/// <summary>
		/// Indicates if the command is cancelled, which it is after
        /// CancelCommand() was called.
		/// </summary>
		public bool IsCancelled
		{
			get { return cancelled; }
		}

		#endregion

		#region Object Override Implementation

		/// <summary>
		/// Convenience.
		/// </summary>
		public override string ToString()
		{
			// Step 1: Create core string
			string str = ("PCADL script, len " + commands.Count + " -" );

			// Step 2: Add commands
			foreach (IDeviceCommand command in commands)
			{
				// Lists every command, including those beyond the 12-command or 128-byte limit of
				// one message.
				str += " " + command.ToString();
			}

			// Done.
			return str;
		}

		#endregion
	}
}
