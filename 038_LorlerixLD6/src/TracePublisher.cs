/*
 * Sends trace output to DebugChannel on the given port. Each message is prefixed with a
 * millisecond timestamp and its category, or "--" when none is given.
 */
using System;
using System.Diagnostics;
using IXMETRA.IO;

namespace Lorlerix.LD6
{
	class TracePublisher : TraceListener
	{
		private int outputPort = 9404;

		public TracePublisher(int outputPort)
		{
			this.outputPort = outputPort;
		}
		public override void Write(string message)
		{
			Write(message, "--");
		}
		public override void Write(string message, string category)
		{
			DebugChannel.Send(outputPort, DateTime.Now.ToString("HH:mm:ss.fff") + " " + category + ": " + message);
		}
		public override void WriteLine(string message)
		{
			WriteLine(message, "--");
		}
		public override void WriteLine(string message, string category)
		{
			// WriteLine appends a newline and goes through Write, so it gets the same prefix.
			Write(message + Environment.NewLine, category);
		}
	}
}
