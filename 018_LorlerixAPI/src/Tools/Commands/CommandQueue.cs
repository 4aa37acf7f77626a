using System;
using System.Collections.Generic;
using IXMETRA.IO;
using Lorlerix.API.Device;

namespace Lorlerix.API.Tools.Commands
{
    /// <summary>
    /// Sends queued device commands one at a time through a DeviceCommandSender. The head command
    /// is sent when it reaches the front, re-sent every ResendInterval while unanswered, and taken
    /// off the queue once it completes, is cancelled or expires. Responses are matched through
    /// CheckResponse.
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
        private bool headSent;
        private DateTime lastSent;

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
        /// When false nothing is sent by the queue on its own; ResendNow still sends the head.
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
                headSent = false;
            }
        }

        /// <summary>
        /// Sends the head command at once, whether or not resending is enabled.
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
        /// Offers a response to the command that was sent; returns the command it answers, or
        /// null.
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
                if (commands.Count == 0 || !headSent)
                {
                    return null;
                }
                IDeviceCommand head = commands[0];
                matched = head.Matches(response);
                if (matched != null && head.CanDeleteWhenMatched && commands.Count > 0 && commands[0] == head)
                {
                    Remove(head, OnCommandCompleted);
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
            headSent = false;
            if (handler != null)
            {
                handler(this, command);
            }
        }

        /// <summary>
        /// Retires a finished head and sends the next one while sending is due.
        /// </summary>
        private void Service(bool force)
        {
            lock (sync)
            {
                IDeviceCommand justSent = null;
                while (commands.Count > 0)
                {
                    IDeviceCommand head = commands[0];
                    if (headSent)
                    {
                        if (head.CompletionCriteriaMet)
                        {
                            if (commands.Count > 0 && commands[0] == head) Remove(head, OnCommandCompleted);
                            continue;
                        }
                        if (head.IsCancelled)
                        {
                            if (commands.Count > 0 && commands[0] == head) Remove(head, OnCommandCancelled);
                            continue;
                        }
                        if (head.HasExpired)
                        {
                            if (commands.Count > 0 && commands[0] == head) Remove(head, OnCommandExpired);
                            continue;
                        }
                        if (commands.Count == 0 || commands[0] != head)
                        {
                            continue;
                        }
                    }

                    bool due;
                    if (head == justSent)
                    {
                        due = false;
                    }
                    else if (force)
                    {
                        due = true;
                    }
                    else if (!running || !ResendEnabled)
                    {
                        due = false;
                    }
                    else if (!headSent)
                    {
                        due = true;
                    }
                    else
                    {
                        CommandScript script = head as CommandScript;
                        due = (DateTime.Now - lastSent) >= resendInterval || (script != null && script.SendPending);
                    }
                    if (!due)
                    {
                        return;
                    }

                    force = false;
                    if (!headSent)
                    {
                        head.Restart();
                    }
                    headSent = true;
                    lastSent = DateTime.Now;
                    justSent = head;
                    head.Send(sender);
                }
            }
        }

        public override string ToString()
        {
            return Description + " (" + Count + " commands)";
        }
    }
}
