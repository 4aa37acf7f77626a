/*
 * Wraps one device command and passes every member straight to it, so a subclass overrides only
 * what it changes, as CountedCommand and MinimumIntervalCommand do. Matches is the one member that
 * does more than forward: it returns the wrapper itself.
 */
using System;
using IXMETRA.IO;
using Lorlerix.API.Device;

namespace Lorlerix.API.Tools.Commands
{
    /// <summary>
    /// Passes every command member on to a wrapped command; subclasses change what they need.
    /// </summary>
    public class CommandWrapper : IDeviceCommand
    {
        protected readonly IDeviceCommand command;

        public CommandWrapper(IDeviceCommand command)
        {
            // Rejecting null here lets every forwarding member use command without checks.
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            this.command = command;
        }

        public IDeviceCommand WrappedCommand
        {
            get { return command; }
        }

        public virtual void Send(DeviceCommandSender receiver)
        {
            command.Send(receiver);
        }

        public virtual void Restart()
        {
            command.Restart();
        }

        public virtual IMessage CommandMessage
        {
            get { return command.CommandMessage; }
        }

        public virtual TimeSpan CurrentAge
        {
            get { return command.CurrentAge; }
        }

        public virtual IDeviceCommand Matches(Bytes responseMessage)
        {
            // The wrapped command decides the match, but the wrapper is returned, so a caller that
            // compares the result with the command it queued sees the wrapper it added.
            return command.Matches(responseMessage) != null ? this : null;
        }

        public virtual bool CompletionCriteriaMet
        {
            get { return command.CompletionCriteriaMet; }
        }

        public virtual bool CanDeleteWhenMatched
        {
            get { return command.CanDeleteWhenMatched; }
        }

        public virtual bool HasExpired
        {
            get { return command.HasExpired; }
        }

        public virtual bool IsCancelled
        {
            get { return command.IsCancelled; }
        }

        public override string ToString()
        {
            return command.ToString();
        }
    }
}
