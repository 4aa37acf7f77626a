using System;
using System.Threading;
using Lorlerix.API.Device;
using Lorlerix.API.Tools.Commands;

namespace Lorlerix.Device.PacificADL
{
	/// <summary>
	/// A command that inserts delay before and after command execution.
	/// </summary>
	public class SendDelayCommand : CommandWrapper
	{
		/// <summary>
		/// Delay before sending the command.
		/// </summary>
		private TimeSpan preDelay;

		/// <summary>
		/// Delay after sending the command.
		/// </summary>
		private TimeSpan postDelay;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="preDelay">Delay before sending the command.</param>
		/// <param name="postDelay">Delay after sending the command.</param>
		/// <param name="command">Command.</param>
		public SendDelayCommand(TimeSpan preDelay, TimeSpan postDelay, IDeviceCommand command)
			:base(command)
		{
			// Either delay may be zero, which skips that sleep. Nonzero delays block the sending
			// thread; RESET, for example, uses 0 before and 7 seconds after.
			this.preDelay = preDelay;
			this.postDelay = postDelay;
		}

		#region ICheckedCommand implementation

		/// <summary>
		/// Tells the IComEngine (message receiver) to process the command.
		/// </summary>
		/// <param name="receiver">Message receiver.</param>
		public override void Send(DeviceCommandSender receiver)
		{
			// Send initial delay
			if (preDelay != TimeSpan.Zero)
				Thread.Sleep(preDelay);

			// Send command normally
			base.Send(receiver);

			// Wait a little to allow command to complete
			if (postDelay != TimeSpan.Zero)
				Thread.Sleep(postDelay);
		}

		#endregion
	}
}
