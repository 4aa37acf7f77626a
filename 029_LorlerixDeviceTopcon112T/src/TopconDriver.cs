/*
 * Thin command layer over a TopconComponent. Each method builds a receiver command string and
 * sends it directly, except SetNMEAOutput, which queues a disable-then-enable script on the shared
 * command queue. Replies are handled by TopconComponent, which recognises some of them by their
 * text.
 */
using System;
using System.Collections.Generic;
using IXMETRA.IO;
using IXMETRA.IO.NMEA;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.API.Tools.Commands;

namespace Lorlerix.Device.Topcon112T
{
    public class TopconDriver
    {
        private TopconComponent top;

        public TopconDriver(TopconComponent _top)
        {
            top = _top;
        }

        /// <summary>
        /// True once a component was given; the other methods use the component without checking
        /// it.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return (top == null ? false : true);
            }
        }

        public void CycleComponent()
        {
            top.Cycle();
        }

        public void SendMessage(String msg)
        {
            top.SendMessage(msg);
        }

        #region Commands
        public void GetSerialNumber()
        {
            String command = "print,/par/rcv/sn:on";
            SendMessage(command);
        }

        public void GetFirmwareVersion()
        {
            String command = "print,/par/rcv/ver/main:on";
            SendMessage(command);
        }

        /// <summary>
        /// Sends two print commands in turn, one for each antenna parameter path.
        /// </summary>
        public void GetAntennaBias()
        {
            String command = "print,/par/ant/inp:on";
            SendMessage(command);
            String cmd = "print,/par/ant/dc:on";
            SendMessage(cmd);
        }

        public void SetAntennaBias(Boolean state)
        {
            String command = "set,/par/ant/inp";
            // true selects "ext" and false selects "int".
            command += state ? ",ext" : ",int";
            SendMessage(command);
        }

        public void GetElevationMask()
        {
            String command = "print,/par/pos/elm:on";
            SendMessage(command);
        }

        public void SetElevationMask(int angle)
        {
            String command = "set,/par/pos/elm,";
            command += angle.ToString();
            SendMessage(command);
        }

        public void GetDOP()
        {
            String command = "print,/par/pos/pdop:on";
            SendMessage(command);
        }

        public void SetDOP(int dop)
        {
            String command = "set,/par/pos/pdop,";
            command += dop.ToString();
            SendMessage(command);
        }

        /// <summary>
        /// Paths are concatenated with no separator. Example: ["GGA","VTG"] builds
        /// "em,,/msg/nmea/gga/msg/nmea/vtg". Each command carries a response pattern made of the
        /// command text between optional whitespace, with that text inserted into the pattern as
        /// is.
        /// </summary>
        public void SetNMEAOutput(List<string> messageTypes)
        {
            CommandScript script = new CommandScript();

            // The disable command lists every type from Topcon112T.ListOfNMEAStrings and is added
            // before the enable command in the same script.
            String disableCommand = "dm,,";
            for (int i = 0; i < Topcon112T.ListOfNMEAStrings.Count; i++)
            {
                disableCommand += "/msg/nmea/" + Topcon112T.ListOfNMEAStrings[i].ToLower();
            }

            script.AddCommand(new StdDeviceCommand(disableCommand, @"\s*dm\s*" + disableCommand + @"\s*"));

            String command = "em,,";
            for (int i = 0; i < messageTypes.Count; i++)
            {
                command += "/msg/nmea/" + messageTypes[i].ToLower();
            }
            
            script.AddCommand(new StdDeviceCommand(command, @"\s*em\s*" + command + @"\s*"));
            System.Diagnostics.Trace.WriteLine("Topecon - setnmeaoutput: " + command);
            Topcon112T.Instance.CommandQueue.AddCommand(script);
        }

        public void GetPulsePerSecond()
        {
            String command = "print,/par/dev/pps/a/out:on";
            SendMessage(command);
        }

        public void SetPulsePerSecond(Boolean state)
        {
            String command = "set,/par/dev/pps/a/out,";
            command += state ? "on" : "off";
            SendMessage(command);
        }

        public void GetEventEnableState()
        {
            String command = "print,/par/dev/event/a/in:on";
            SendMessage(command);
        }

        public void GetEventMarker()
        {
            String command = "print,/par/dev/event/a/edge:on";
            SendMessage(command);
        }

        public void SetEventMarker(Polarity pol)
        {
            String command = "set,/par/dev/event/a/edge,";
            // Any polarity other than Low2High is sent as "fall".
            command += (pol == Polarity.Low2High) ? "rise" : "fall";
            SendMessage(command);
        }
        #endregion
    }
}
