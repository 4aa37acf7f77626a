using System;
using System.Collections.Generic;
using IXMETRA.IO;
using Lorlerix.API.Device;

namespace Lorlerix.API.Tools.Commands
{
    /// <summary>
    /// Sends queued device commands through a DeviceCommandSender. Each command is sent when it is
    /// added, re-sent every ResendInterval while it stays in the queue, and taken off once it
    /// completes, is cancelled or expires. CheckResponse offers a response to the sent commands in
    /// queue order; the first that matches takes it.
    /// </summary>
    public class CommandQueue
    {
        /// <summary>
        /// Raised when a command leaves the queue.
        /// </summary>
        public delegate void CommandQueueHandler(CommandQueue sender, IDeviceCommand command);

        public event CommandQueueHandler OnCommandCompleted;
        public event CommandQueueHandler OnCommandCancelled;
        public event CommandQueueHandler OnCommandExpired;

        private readonly DeviceCommandSender sender;
        private readonly List<IDeviceCommand> commands = new List<IDeviceCommand>();
        private readonly object sync = new object();
        private TimeSpan resendInterval = TimeSpan.FromSeconds(10);
        private TimeSpan checkingInterval = TimeSpan.FromMilliseconds(500);
        private IXMETRA.Timer resendTimer;
        private IXMETRA.Timer activeTimer;
        private bool running;
        private readonly Dictionary<IDeviceCommand, DateTime> lastSent = new Dictionary<IDeviceCommand, DateTime>();

        public CommandQueue(DeviceCommandSender sender)
        {
            if (sender == null)
            {
                throw new ArgumentNullException("sender");
            }
            this.sender = sender;
            ResendEnabled = true;
            Description = "Command queue";
        }

        public CommandQueue(DeviceCommandSender sender, TimeSpan resendInterval)
            : this(sender)
        {
            this.resendInterval = resendInterval;
        }

        public string Description { get; set; }

        /// <summary>
        /// When false nothing is sent by the queue on its own; ResendNow still sends.
        /// </summary>
        public bool ResendEnabled { get; set; }

        public TimeSpan ResendInterval
        {
            get { return resendInterval; }
            set { resendInterval = value; }
        }

        /// <summary>
        /// How often the queue checks its head for completion, expiry and resending.
        /// </summary>
        public TimeSpan CheckingInterval
        {
            get { return checkingInterval; }
            set
            {
                checkingInterval = value;
                if (running)
                {
                    Unschedule();
                    Schedule();
                }
            }
        }

        /// <summary>
        /// The timer that drives the checks; the thread's current timer is taken at Start when
        /// none is set.
        /// </summary>
        public IXMETRA.Timer ResendTimer
        {
            get { return resendTimer; }
            set
            {
                resendTimer = value;
                if (running)
                {
                    Unschedule();
                    Schedule();
                }
            }
        }

        public int Count
        {
            get { lock (sync) { return commands.Count; } }
        }

        public bool IsRunning
        {
            get { return running; }
        }

        public void Start()
        {
            if (running)
            {
                return;
            }
            running = true;
            Schedule();
            Service(false);
        }

        public void Stop()
        {
            running = false;
            Unschedule();
        }

        public void AddCommand(IDeviceCommand command)
        {
            if (command == null)
            {
                return;
            }
            lock (sync)
            {
                commands.Add(command);
            }
            Service(false);
        }

        /// <summary>
        /// Drops every queued command without raising any event.
        /// </summary>
        public void FlushQueue()
        {
            lock (sync)
            {
                commands.Clear();
                lastSent.Clear();
            }
        }

        /// <summary>
        /// Sends every queued command at once, whether or not resending is enabled.
        /// </summary>
        public void ResendNow()
        {
            Service(true);
        }

        public IDeviceCommand CheckResponse(IMessage message)
        {
            if (message == null || message.Content == null)
            {
                return null;
            }
            return CheckResponse(message.Content);
        }

        /// <summary>
        /// Offers a response to the sent commands; returns the command it answers, or null.
        /// </summary>
        public IDeviceCommand CheckResponse(Bytes response)
        {
            if (response == null)
            {
                return null;
            }
            IDeviceCommand matched = null;
            lock (sync)
            {
                foreach (IDeviceCommand command in commands.ToArray())
                {
                    if (!lastSent.ContainsKey(command))
                    {
                        continue;
                    }
                    matched = command.Matches(response);
                    if (matched == null)
                    {
                        continue;
                    }
                    if (command.CanDeleteWhenMatched && commands.Contains(command))
                    {
                        Remove(command, OnCommandCompleted);
                    }
                    break;
                }
            }
            if (matched != null)
            {
                Service(false);
            }
            return matched;
        }

        private void Schedule()
        {
            activeTimer = resendTimer ?? IXMETRA.Timer.Current;
            if (activeTimer != null)
            {
                activeTimer.AddRepeat(Math.Max(1, (int)checkingInterval.TotalMilliseconds), OnTick);
            }
        }

        private void Unschedule()
        {
            if (activeTimer != null)
            {
                activeTimer.Remove(OnTick);
                activeTimer = null;
            }
        }

        private void OnTick(object source, EventArgs args)
        {
            Service(false);
        }

        private void Remove(IDeviceCommand command, CommandQueueHandler handler)
        {
            commands.Remove(command);
            lastSent.Remove(command);
            if (handler != null)
            {
                handler(this, command);
            }
        }

        /// <summary>
        /// Retires the finished sent commands and sends those that are due.
        /// </summary>
        private void Service(bool force)
        {
            lock (sync)
            {
                foreach (IDeviceCommand command in commands.ToArray())
                {
                    if (!commands.Contains(command))
                    {
                        continue;
                    }
                    DateTime sentAt;
                    bool sent = lastSent.TryGetValue(command, out sentAt);
                    if (sent && Retire(command))
                    {
                        continue;
                    }

                    bool due;
                    if (force)
                    {
                        due = true;
                    }
                    else if (!running || !ResendEnabled)
                    {
                        due = false;
                    }
                    else if (!sent)
                    {
                        due = true;
                    }
                    else
                    {
                        CommandScript script = command as CommandScript;
                        due = (DateTime.Now - sentAt) >= resendInterval || (script != null && script.SendPending);
                    }
                    if (!due)
                    {
                        continue;
                    }

                    if (!sent)
                    {
                        command.Restart();
                    }
                    lastSent[command] = DateTime.Now;
                    command.Send(sender);
                    if (commands.Contains(command))
                    {
                        Retire(command);
                    }
                }
            }
        }

        /// <summary>
        /// Takes a sent command off the queue once it has completed, been cancelled or expired.
        /// </summary>
        private bool Retire(IDeviceCommand command)
        {
            if (command.CompletionCriteriaMet)
            {
                if (commands.Contains(command)) Remove(command, OnCommandCompleted);
                return true;
            }
            if (command.IsCancelled)
            {
                if (commands.Contains(command)) Remove(command, OnCommandCancelled);
                return true;
            }
            if (command.HasExpired)
            {
                if (commands.Contains(command)) Remove(command, OnCommandExpired);
                return true;
            }
            return !commands.Contains(command);
        }

        public override string ToString()
        {
            return Description + " (" + Count + " commands)";
        }
    }
}
