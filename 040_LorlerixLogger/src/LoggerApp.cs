/*
 * Drives logging from calls made by its owner. The constructor sets up one ALFWriter from the
 * settings and opens a socket per input. OnTick cycles every socket, and OnClose detaches from the
 * config and shuts everything down. Open and Close share the sockets list and the writer, which is
 * reused across reopenings rather than rebuilt.
 */
using System;
using System.Collections.Generic;
using IXMETRA.IO;

namespace Lorlerix.Logger
{
    /// <summary>
    /// Connects to every configured input and records its bytes as one ALF stream per input in
    /// files under Settings.LoggingPath. A config change reopens the inputs into a new file.
    /// </summary>
    public class LoggerApp
    {
        private Config config;
        private Settings settings;
        private ALFWriter writer;
        private List<ClientSocketDevice> sockets = new List<ClientSocketDevice>();

        public LoggerApp(Config _config, Settings _settings, bool isService)
        {
            config = _config;
            settings = _settings;
            writer = new ALFWriter(DiskSpace.FromGB(settings.ReserveDiskSpaceGB), TimeSpan.FromSeconds(settings.WriteEverySeconds));
            writer.SetIntervalBasedLogging(TimeSpan.FromMinutes(settings.LoggingIntervalMinutes), TimeSpan.FromDays(settings.RollingIntervalDays));
            Open();
            config.Changed += new EventHandler(ConfigChanged);
        }

        public void OnTick()
        {
            foreach (ClientSocketDevice socket in sockets)
            {
                socket.Cycle();
            }
        }

        public void OnClose()
        {
            // A new delegate for the same instance method compares equal to the one added in the
            // constructor, so this removal detaches it.
            config.Changed -= new EventHandler(ConfigChanged);
            Close();
        }

        private void ConfigChanged(object sender, EventArgs args)
        {
            Close();
            Open();
        }

        private void Open()
        {
            // Path is set before streams are added, and TryStartLogging runs only after every
            // input has its stream, so a reopen writes under the current LoggingPath.
            writer.Path = settings.LoggingPath;
            foreach (InputConfig input in config)
            {
                ClientSocketDevice socket = new ClientSocketDevice(input.Host, input.Port);
                socket.OnBytes += writer.AddIOStream(input.Name, input.Index);
                sockets.Add(socket);
            }
            writer.TryStartLogging();
        }

        private void Close()
        {
            foreach (ClientSocketDevice socket in sockets)
            {
                socket.Close();
            }
            // Clearing the list after closing each socket lets the next Open start with no
            // leftover sockets, before the writer is stopped and reset.
            sockets.Clear();
            writer.StopLogging();
            writer.Reset();
        }
    }
}
