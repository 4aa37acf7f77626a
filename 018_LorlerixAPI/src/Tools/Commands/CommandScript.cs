using System;
using System.Collections.Generic;
using IXMETRA.IO;
using Lorlerix.API.Device;

namespace Lorlerix.API.Tools.Commands
{
    /// <summary>
    /// A list of commands run in order as one queued command. Each command is sent once the one
    /// before it has completed, been cancelled or expired; ScriptProgress reports every step. An
    /// expired command added with fail set ends the script (Fatal); any other just fails.
    /// </summary>
    public class CommandScript : IDeviceCommand
    {
        public enum ProgressState
        {
            Successful,
            Failed,
            Fatal,
            Completed = Successful,
        }

        public delegate void CommandProgressHandler(CommandScript script, IDeviceCommand command, ProgressState status);

        public event CommandProgressHandler ScriptProgress;

        private class Step
        {
            public IDeviceCommand Command;
            public bool Fail;
        }

        private readonly List<Step> steps = new List<Step>();
        private bool currentSent;
        private bool fatal;
        private bool cancelled;
        private DateTime birth = DateTime.Now;

        public CommandScript()
        {
            Description = "Command script";
        }

        public string Description { get; set; }

        public int Count
        {
            get { return steps.Count; }
        }

        /// <summary>
        /// Set when the current command moved on and its successor waits to be sent.
        /// </summary>
        internal bool SendPending { get; private set; }

        public void AddCommand(IDeviceCommand command)
        {
            AddCommand(command, false);
        }

        public void AddCommand(IDeviceCommand command, bool fail)
        {
            if (command == null)
            {
                return;
            }
            steps.Add(new Step { Command = command, Fail = fail });
        }

        /// <summary>
        /// Adds a text command completed by a reply that matches responsePattern; a null command is skipped.
        /// </summary>
        public void AddCommand(string command, string responsePattern)
        {
            if (command == null)
            {
                return;
            }
            AddCommand(new StdDeviceCommand(command, responsePattern));
        }

        /// <summary>
        /// Adds the steps of another script after this one's.
        /// </summary>
        public void AppendScript(CommandScript script)
        {
            if (script == null)
            {
                return;
            }
            steps.AddRange(script.steps);
        }

        public void FlushScript()
        {
            steps.Clear();
            currentSent = false;
            SendPending = false;
        }

        public void CancelScript()
        {
            cancelled = true;
        }

        public void Send(DeviceCommandSender receiver)
        {
            Update();
            if (steps.Count == 0 || fatal)
            {
                return;
            }
            IDeviceCommand current = steps[0].Command;
            if (!currentSent)
            {
                current.Restart();
                currentSent = true;
            }
            SendPending = false;
            current.Send(receiver);
        }

        public void Restart()
        {
            birth = DateTime.Now;
        }

        public IMessage CommandMessage
        {
            get { return steps.Count > 0 ? steps[0].Command.CommandMessage : null; }
        }

        public TimeSpan CurrentAge
        {
            get { return DateTime.Now - birth; }
        }

        /// <summary>
        /// Offers a response to the command being run; the command it answers is returned.
        /// </summary>
        public IDeviceCommand Matches(Bytes responseMessage)
        {
            if (steps.Count == 0 || !currentSent)
            {
                return null;
            }
            IDeviceCommand current = steps[0].Command;
            IDeviceCommand matched = current.Matches(responseMessage);
            if (matched != null && current.CanDeleteWhenMatched)
            {
                Advance(ProgressState.Successful);
            }
            return matched;
        }

        public bool CompletionCriteriaMet
        {
            get
            {
                Update();
                return steps.Count == 0 && !fatal;
            }
        }

        public bool CanDeleteWhenMatched
        {
            get { return steps.Count == 0; }
        }

        public bool HasExpired
        {
            get
            {
                Update();
                return fatal;
            }
        }

        public bool IsCancelled
        {
            get { return cancelled; }
        }

        /// <summary>
        /// Moves past every sent command that has finished.
        /// </summary>
        private void Update()
        {
            while (steps.Count > 0 && currentSent && !fatal)
            {
                Step step = steps[0];
                IDeviceCommand current = step.Command;
                if (current.CompletionCriteriaMet)
                {
                    Advance(ProgressState.Successful);
                }
                else if (current.IsCancelled || current.HasExpired)
                {
                    if (step.Fail)
                    {
                        fatal = true;
                        Report(current, ProgressState.Fatal);
                    }
                    else
                    {
                        Advance(ProgressState.Failed);
                    }
                }
                else
                {
                    break;
                }
            }
        }

        private void Advance(ProgressState state)
        {
            IDeviceCommand done = steps[0].Command;
            steps.RemoveAt(0);
            currentSent = false;
            SendPending = steps.Count > 0;
            Report(done, state);
        }

        private void Report(IDeviceCommand command, ProgressState state)
        {
            CommandProgressHandler handler = ScriptProgress;
            if (handler != null)
            {
                handler(this, command, state);
            }
        }

        public override string ToString()
        {
            return Description + ", " + steps.Count + " commands";
        }
    }
}
