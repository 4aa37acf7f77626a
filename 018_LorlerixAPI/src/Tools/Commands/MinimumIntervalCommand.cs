/*
 * Delays a wrapped command's sends so each comes at least interval after the last send, or after
 * creation or Restart if none has gone yet. A send that is too early is stored with its receiver
 * and scheduled on IXMETRA.Timer.Current; SendHeld later sends it unless the command is by then
 * cancelled, expired or complete.
 */
using System;
using Lorlerix.API.Device;

namespace Lorlerix.API.Tools.Commands
{
    /// <summary>
    /// Holds the wrapped command back until the interval has passed since it became due
    /// (Restart) and since its last send; a held send goes out later on the thread's timer.
    /// </summary>
    public class MinimumIntervalCommand : CommandWrapper
    {
        private readonly TimeSpan interval;
        private DateTime activated = DateTime.Now;
        private DateTime? lastSent;
        private DeviceCommandSender pending;

        public MinimumIntervalCommand(TimeSpan interval, IDeviceCommand command)
            : base(command)
        {
            this.interval = interval;
        }

        public override void Restart()
        {
            activated = DateTime.Now;
            base.Restart();
        }

        public override void Send(DeviceCommandSender receiver)
        {
            DateTime now = DateTime.Now;
            // Example: interval 2s, Restart at t=0, Send at t=0.5 gives due t=2, so the timer is
            // set for 1.5s; after a send at t=2 the next is due at t=4.
            DateTime due = (lastSent.HasValue ? lastSent.Value : activated) + interval;
            if (now >= due)
            {
                // Clearing pending stops an already scheduled timer firing from sending a second
                // time.
                pending = null;
                lastSent = now;
                base.Send(receiver);
                return;
            }
            IXMETRA.Timer timer = IXMETRA.Timer.Current;
            // When Timer.Current is null, an early send does nothing.
            if (timer != null)
            {
                pending = receiver;
                timer.SetToFireAfter(SendHeld, due - now);
            }
        }

        private void SendHeld(object sender, EventArgs args)
        {
            DeviceCommandSender receiver = pending;
            // Clearing pending before sending means that when several early Sends each set a
            // timer, only the first firing sends.
            pending = null;
            if (receiver == null || IsCancelled || HasExpired || CompletionCriteriaMet)
            {
                return;
            }
            lastSent = DateTime.Now;
            base.Send(receiver);
        }
    }
}
