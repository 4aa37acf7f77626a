using System;
using System.Text;
using System.Text.RegularExpressions;
using IXMETRA.IO;
using Lorlerix.API.Device;

namespace Lorlerix.API.Tools.Commands
{
    /// <summary>
    /// A command given as text or bytes. It is answered by a response that matches its response
    /// pattern, or completes when its completion check returns true; with neither it only ends by
    /// expiring. An ExpiryAge of zero never expires.
    /// </summary>
    public class StdDeviceCommand : IDeviceCommand
    {
        private readonly StdMessage message;
        private readonly Regex response;
        private readonly DeviceCommandCompletion completion;
        private DateTime referenceTime = DateTime.Now;
        private TimeSpan expiryAge = TimeSpan.FromSeconds(15);

        public StdDeviceCommand(byte[] command)
        {
            message = new StdMessage("Device command", command);
        }

        public StdDeviceCommand(string command)
        {
            message = new StdMessage(command.Trim(), Encoding.ASCII.GetBytes(command));
        }

        public StdDeviceCommand(string command, DeviceCommandCompletion completion)
            : this(command)
        {
            this.completion = completion;
        }

        /// <summary>
        /// A text command answered by a line matching the pattern; a command given without a line
        /// end is sent with "\r\n".
        /// </summary>
        public StdDeviceCommand(string command, string responsePattern)
            : this(command.EndsWith("\n") || command.EndsWith("\r") ? command : command + "\r\n")
        {
            if (responsePattern != null)
            {
                response = new Regex(responsePattern);
            }
        }

        public StdDeviceCommand(string command, string responsePattern, TimeSpan timeout)
            : this(command, responsePattern)
        {
            expiryAge = timeout;
        }

        public TimeSpan ExpiryAge
        {
            get { return expiryAge; }
            set { expiryAge = value; }
        }

        public virtual void Send(DeviceCommandSender receiver)
        {
            receiver(message);
        }

        public void Restart()
        {
            referenceTime = DateTime.Now;
        }

        public IMessage CommandMessage
        {
            get { return message; }
        }

        public TimeSpan CurrentAge
        {
            get { return DateTime.Now - referenceTime; }
        }

        public IDeviceCommand Matches(Bytes responseMessage)
        {
            if (response == null || responseMessage == null)
            {
                return null;
            }
            return response.IsMatch(responseMessage.DirectString()) ? this : null;
        }

        public bool CompletionCriteriaMet
        {
            get { return completion != null && completion(); }
        }

        public bool CanDeleteWhenMatched
        {
            get { return true; }
        }

        public bool HasExpired
        {
            get { return expiryAge != TimeSpan.Zero && CurrentAge > expiryAge; }
        }

        public bool IsCancelled
        {
            get { return false; }
        }

        public override string ToString()
        {
            return message.Description;
        }
    }
}
