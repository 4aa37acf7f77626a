/*
 * Tests of the command queue and of command scripts, run either against a loopback device from
 * Loopback.cs or against a list that records what the send delegate is given. The socket tests
 * move everything forward from the test thread: Loopback.CycleUntil calls Cycle on the device
 * server, on the client and on an IXMETRA timer, so nothing happens between cycles. The queue
 * learns of replies only through CheckResponse, which the tests either wire to the client's
 * incoming bytes or call directly. The script tests drive a Commissioner built over the same kind
 * of link, with its timer registered for the test thread for the length of each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using IXMETRA.IO;
using Lorlerix.API.Device;
using Lorlerix.API.Tools;
using Lorlerix.API.Tools.Commands;
using Xunit;

namespace Lorlerix.API.Commands.Tests
{
    public class CommandQueueTests
    {
        [Fact]
        public void QueueSendsMatchesTheReplyResendsAndExpires()
        {
            int port = Loopback.FreePort();
            // The device answers only "$PQRY,1"; "$PQRY,2" never gets a reply, so that command has
            // to be resent until it expires.
            LineDevice device = new LineDevice(port, line => line == "$PQRY,1" ? "$PRSP,1,OK" : null);
            SocketDirect link = new SocketDirect(port);
            IXMETRA.Timer timer = new IXMETRA.Timer();
            CommandQueue queue = new CommandQueue(new DeviceCommandSender(link.SendMessage), TimeSpan.FromMilliseconds(250));
            // The short checking interval and a resend timer that this thread cycles let the
            // queue's checks run inside the cycle loop below.
            queue.CheckingInterval = TimeSpan.FromMilliseconds(20);
            queue.ResendTimer = timer;
            // Replies reach the queue only through this handler; without it every command would go
            // unanswered and expire.
            link.Client.OnBytes += b => queue.CheckResponse(b);
            List<string> completed = new List<string>();
            List<string> expired = new List<string>();
            queue.OnCommandCompleted += (q, c) => completed.Add(c.CommandMessage.Description);
            queue.OnCommandExpired += (q, c) => expired.Add(c.CommandMessage.Description);
            // One cycle services the device socket, the client socket and then the timer;
            // CycleUntil repeats it with a 10 ms sleep between passes.
            Action cycle = () => { device.Server.Cycle(); link.Client.Cycle(); timer.Cycle(); };
            try
            {
                Assert.True(Loopback.CycleUntil(() => link.Client.IsOpen && device.Server.IsOpen, 8000, cycle), "no connection");
                // The queue is started only once both ends report open.
                queue.Start();

                queue.AddCommand(new StdDeviceCommand("$PQRY,1\r\n", @"^\$PRSP,1,OK"));
                StdDeviceCommand unanswered = new StdDeviceCommand("$PQRY,2\r\n", @"^\$PRSP,2");
                // With no reply and a 900 ms expiry age, the test expects at least three sends of
                // "$PQRY,2" before it is dropped.
                unanswered.ExpiryAge = TimeSpan.FromMilliseconds(900);
                queue.AddCommand(unanswered);

                Assert.True(Loopback.CycleUntil(() => expired.Count == 1, 8000, cycle), "unanswered command never expired");
                Assert.Equal(new[] { "$PQRY,1" }, completed);
                Assert.Equal(new[] { "$PQRY,2" }, expired);
                // The answered command must be sent exactly once, so a matching reply has to stop
                // any further resends.
                Assert.Equal(1, device.Received.Count(l => l == "$PQRY,1"));
                Assert.True(device.Received.Count(l => l == "$PQRY,2") >= 3, "resent " + device.Received.Count(l => l == "$PQRY,2") + " times");
                // Both the completed command and the expired one must have left the queue.
                Assert.Equal(0, queue.Count);

                // A counted command with no reply is sent its count of times and then completes.
                int before = device.Received.Count;
                // The wrapped command has no response pattern and a count of 3, so it is expected
                // to go out three times and then complete without a reply.
                queue.AddCommand(new CountedCommand(new StdDeviceCommand("$PPING\r\n"), 3));
                Assert.True(Loopback.CycleUntil(() => completed.Count == 2, 8000, cycle), "counted command never completed");
                // Another 400 ms of cycling after completion gives any fourth send time to arrive
                // before the sends are counted.
                Loopback.CycleUntil(() => false, 400, cycle);
                // Skip(before) counts only lines received after the first part of the test.
                Assert.Equal(3, device.Received.Skip(before).Count(l => l == "$PPING"));
            }
            finally
            {
                // Stopping the queue and closing both sockets in finally keeps a failed assertion
                // from leaving them running for the next test.
                queue.Stop();
                link.Client.Close();
                device.Server.Close();
            }
        }

        [Fact]
        public void NothingIsSentWhileResendingIsOffUntilResendNow()
        {
            List<string> sent = new List<string>();
            // The send delegate records the trimmed message text, so this test needs no socket or
            // timer.
            CommandQueue queue = new CommandQueue(m => sent.Add(m.Content.DirectString().Trim()));
            // With resending off, AddCommand alone sends nothing; the command goes out only when
            // ResendNow is called.
            queue.ResendEnabled = false;
            queue.Start();
            queue.AddCommand(new StdDeviceCommand("A", "^a$"));
            Assert.Empty(sent);
            queue.ResendNow();
            Assert.Equal(new[] { "A" }, sent);
            // "b" does not match "^a$", so CheckResponse returns null; "a" matches, returns
            // non-null and removes the command, leaving the queue empty.
            Assert.Null(queue.CheckResponse(new Bytes("b")));
            Assert.NotNull(queue.CheckResponse(new Bytes("a")));
            Assert.Equal(0, queue.Count);
            queue.Stop();
        }
    }

    public class CommandScriptTests
    {
        /// <summary>
        /// Three commands, each with its expected reply; the device set up in WithCommissioner
        /// answers "$PA" with "A-OK", and likewise for B and C.
        /// </summary>
        const string Script =
            "<script timeout=\"2000\">" +
            "<command><message>$PA</message><response>A-OK</response></command>" +
            "<command><message>$PB</message><response>B-OK</response></command>" +
            "<command><message>$PC</message><response>C-OK</response></command>" +
            "</script>";

        /// <summary>
        /// Runs the test against a commissioner over a loopback link to a device that answers
        /// "$PX" with "X-OK", with the timer cycled on this thread.
        /// </summary>
        private static void WithCommissioner(Action<Commissioner, LineDevice, Action> test)
        {
            int port = Loopback.FreePort();
            // The responder drops the "$P" prefix and appends "-OK", so "$PB" gets "B-OK"; lines
            // without the prefix get no answer.
            LineDevice device = new LineDevice(port, line => line.StartsWith("$P") ? line.Substring(2) + "-OK" : null);
            SocketDirect link = new SocketDirect(port);
            IXMETRA.Timer timer = new IXMETRA.Timer();
            // The timer is registered for the thread that cycles it, and the finally block removes
            // it even when the test fails, so the next test on this thread starts with no timer
            // registered.
            IXMETRA.Timer.Register(Thread.CurrentThread, timer);
            Action cycle = () => { device.Server.Cycle(); link.Client.Cycle(); timer.Cycle(); };
            try
            {
                Assert.True(Loopback.CycleUntil(() => link.Client.IsOpen && device.Server.IsOpen, 8000, cycle), "no connection");
                // The Commissioner is built only after the link reports open.
                Commissioner commissioner = new Commissioner(link, "test");
                commissioner.CommandQueue.CheckingInterval = TimeSpan.FromMilliseconds(20);
                test(commissioner, device, cycle);
            }
            finally
            {
                IXMETRA.Timer.Remove(Thread.CurrentThread);
                link.Client.Close();
                device.Server.Close();
            }
        }

        [Fact]
        public void CommissionerRunsALoadedScriptInOrderAndReportsProgressToCompletion()
        {
            WithCommissioner((commissioner, device, cycle) =>
            {
                CommandScript script = new NMEACommissioningScript().LoadFromXML(new MemoryStream(Encoding.UTF8.GetBytes(Script)));
                List<string> progress = new List<string>();
                bool started = false, complete = false;
                commissioner.CommissioningStarting += (s, e) => started = true;
                commissioner.CommissioningComplete += (s, e) => complete = true;
                commissioner.ScriptProgress += (c, m, ok) => progress.Add(m.Content.DirectString().Trim() + (ok ? " ok" : " failed"));

                // started is checked before any cycle runs, so CommissioningStarting must be
                // raised inside StartScript itself.
                commissioner.StartScript(script);
                Assert.True(started);
                Assert.True(Loopback.CycleUntil(() => complete, 8000, cycle), "script never completed");
                // Each command has to be answered in the order the script lists it, and each one
                // is reported as ok.
                Assert.Equal(new[] { "$PA ok", "$PB ok", "$PC ok" }, progress);
                Assert.Equal(new[] { "$PA", "$PB", "$PC" }, device.Received);
                Assert.Equal(3, commissioner.OriginalCommandCount);
                Assert.Equal(3, commissioner.ExecutedCommandCount);
            });
        }

        [Fact]
        public void CommissionerRunsASecondScriptAfterTheFirstHasCompleted()
        {
            WithCommissioner((commissioner, device, cycle) =>
            {
                int complete = 0;
                commissioner.CommissioningComplete += (s, e) => complete++;

                commissioner.StartScript(new NMEACommissioningScript().LoadFromXML(new MemoryStream(Encoding.UTF8.GetBytes(Script))));
                Assert.True(Loopback.CycleUntil(() => complete == 1, 8000, cycle), "first script never completed");

                // The second script starts only after the first raised CommissioningComplete; the
                // limit is longer because two full runs have to pass.
                commissioner.StartScript(new NMEACommissioningScript().LoadFromXML(new MemoryStream(Encoding.UTF8.GetBytes(Script))));
                Assert.True(Loopback.CycleUntil(() => complete == 2, 15000, cycle), "second script never completed");
                Assert.Equal(new[] { "$PA", "$PB", "$PC", "$PA", "$PB", "$PC" }, device.Received);
                // After the second run ExecutedCommandCount is still 3, so the test expects the
                // count to cover the latest script, not both runs.
                Assert.Equal(3, commissioner.ExecutedCommandCount);
            });
        }

        [Fact]
        public void AFailedOptionalCommandIsSkippedButAFailedFatalOneEndsTheScript()
        {
            List<string> sent = new List<string>();
            CommandQueue queue = new CommandQueue(m => sent.Add(m.Content.DirectString().Trim()));
            CommandScript script = new CommandScript();
            List<string> progress = new List<string>();
            script.ScriptProgress += (s, c, state) => progress.Add(c.CommandMessage.Content.DirectString().Trim() + " " + state);
            // Nothing ever answers "x", so each command fails once its timeout passes; "one" is
            // added as a plain command and its failure is reported as "Failed".
            script.AddCommand(new StdDeviceCommand("one", "x", TimeSpan.FromMilliseconds(1)));
            // Adding with true makes this command's failure end the script, which shows up as "two
            // Fatal".
            script.AddCommand(new StdDeviceCommand("two", "x", TimeSpan.FromMilliseconds(1)), true);
            script.AddCommand(new StdDeviceCommand("three", "x", TimeSpan.Zero));
            List<IDeviceCommand> expired = new List<IDeviceCommand>();
            queue.OnCommandExpired += (q, c) => expired.Add(c);
            queue.Start();
            queue.AddCommand(script);
            // Up to 20 passes of a 5 ms sleep and a ResendNow, so about 100 ms at most, ending as
            // soon as anything expires.
            for (int i = 0; i < 20 && expired.Count == 0; i++)
            {
                Thread.Sleep(5);
                queue.ResendNow();
            }
            Assert.Equal(new[] { "one Failed", "two Fatal" }, progress);
            // It is the script itself that expires from the queue, not its inner command, and
            // "three" is never sent.
            Assert.Same(script, expired.Single());
            Assert.DoesNotContain("three", sent);
            queue.Stop();
        }
    }
}
