using System;
using System.Collections.Generic;
using IXMETRA;
using TDriver = System.Timers.Timer;
using System.ServiceProcess;
using System.Net;

using Lorlerix.LD6.Infrastructure;
using System.Diagnostics;

namespace Lorlerix.Device.TTP.Code
{
    /// <summary>
    /// Sends commands to the TTP and polls its status while the routing service runs
    /// </summary>
    public class TTPDriver
    {
        /// <summary>
        /// TTP COM Port for communication with devices and master
        /// </summary>
        TTPComponent ttp;
        /// <summary>
        /// Controls the Windows service named "LD6 Routing Service" on the local machine; its status
        /// gates every poll in OnTick.
        /// </summary>
        private ServiceController routingController;
     
        /// <summary>
        /// TTP DRIVER constructor
        /// </summary>
        /// <param name="_ttp">the TTP component</param>
        public TTPDriver(TTPComponent _ttp)
        {
            ttp = _ttp;

            string hostname = "localhost";

            // The hostname lookup overwrites the "localhost" default, so the controller targets
            // the local machine name rather than the literal "localhost".
            hostname = Dns.GetHostName();  // get hostname               

            // setup the service for the routing service
            routingController = new ServiceController("LD6 Routing Service", hostname);
        }

        /// <summary>
        /// TTP initialized
        /// </summary>
        public bool IsInitialized { get { return !(ttp == null); } }

        /// <summary>
        /// Cycle the TTP component
        /// </summary>
        public void CycleComponent()
        {
            ttp.Cycle();
        }


        /// <summary>
        /// Send one message.
        /// </summary>
        /// <param name="msg">the message to be sent</param>
        public void SendMessage(Message msg)
        {
            ttp.SendMessage(msg);
        }

        /// <summary>
        /// Process the tick event
        /// </summary>
        /// <remarks>Update status info from device</remarks>
        protected void OnTick()
        {
            try
            {
                // Polling happens only while the routing service reports Running; on any other
                // status the tick does nothing and the timer keeps firing.
                if (routingController.Status.Equals(ServiceControllerStatus.Running))
                {
                    // The thermal count is read before any query is sent this tick, so the stop
                    // check below uses the value from earlier replies.
                    int count = TTP.TheThermalInfo.Count;
                    if (!TTP.TheBackLight.IsInitialised)
                    {
                        TTP.Instance.GetBacklightBoost();
                    }
                    // COM ports are numbered 1 to 14 here, matching the 14 entries TheComPorts
                    // must reach before the one-time queries below run.
                    for (int i = 1; i <= 14; i++)
                    {
                        TTP.Instance.GetSerialExt((COMPorts)i);
                        TTP.Instance.GetSerialLine((COMPorts)i);
                    }
                    TTP.Instance.GetSerialMapping();
                    // Thermal is queried until three thermal items are known; the same three is
                    // required before the timer is removed.
                    if (count < 3)
                    {
                        TTP.Instance.GetThermal();
                    }
                    int moduleCount = TTP.TheModules.Count;
                    //
                    //  The following are sent only once to save traffic
                    //
                    if (moduleCount != 6)
                    {
                        TTP.Instance.GetModules();
                    }
                    // The one-time queries below wait until all six modules, the backlight state
                    // and all 14 COM ports have been reported.
                    if ((moduleCount == 6) &&
                        TTP.TheBackLight.IsInitialised &&
                        TTP.TheComPorts.Count == 14)
                    {
                        // Antenna bias is queried only while no module has an antenna state; once
                        // any module has one, the query stops.
                        bool bias = true;
                        for (int i = 0; i < TTP.TheModules.Count; i++)
                        {
                            if (TTP.TheModules[i].AntennaState != null)
                            {
                                bias = false;
                            }
                        }
                        if (bias)
                        {
                            TTP.Instance.GetAntennaBias();
                        }

                        // count1 sums the configured port count of each fitted module type;
                        // TheDevices must reach this total before polling stops. For example, an
                        // Lband module with 2 ports and a Gnss1 module with 3 gives 5.
                        int count1 = 0;
                        for (int i = 0; i < TTP.TheModules.Count; i++)
                        {
                            DeviceType moduleType = TTP.TheModules[i].DeviceType;
                            if (moduleType != DeviceType.None)
                            {
                                // Internal serial settings are queried for every fitted module on
                                // each tick until polling stops, not only once.
                                TTP.Instance.GetSerialInt(TTP.TheModules[i].DeviceType);
                                // Module types without a case add no ports, so they do not hold up
                                // the stop condition.
                                switch (moduleType)
                                {
                                    case DeviceType.LBAND:
                                        {
                                            count1 += Settings.App.LbandPortCount;
                                            break;
                                        }
                                    case DeviceType.GNSS1:
                                        {
                                            count1 += Settings.App.Gnss1PortCount;
                                            break;
                                        }
                                    case DeviceType.GNSS2:
                                        {
                                            count1 += Settings.App.Gnss2PortCount;
                                            break;
                                        }
                                    case DeviceType.HF:
                                        {
                                            count1 += Settings.App.HfPortCount;
                                            break;
                                        }
                                    case DeviceType.IALA:
                                        {
                                            count1 += Settings.App.IalaPortCount;
                                            break;
                                        }
                                    case DeviceType.UHF:
                                        {
                                            count1 += Settings.App.UhfPortCount;
                                            break;
                                        }
                                }
                            }
                        }
                        if (TTP.TheDevices.Count >= count1 &&
                            (count == 3))
                        {
                            // Polling stops for good once devices, thermal items, modules,
                            // backlight and ports are all known; it restarts only through
                            // RestartRoutingService.
                            Timer.Current.Remove(new EventHandler(this.OnTick));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
                // Any exception also stops polling, so a failed status read ends the polling until
                // the service is restarted again.
                Timer.Current.Remove(new EventHandler(this.OnTick));
            }
        }

        /// <summary>
        /// Handle the tick event
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="args">not used</param>
        public void OnTick(object sender, EventArgs args)
        {
            OnTick();
        }

        /// <summary>
        /// Restart the routing services
        /// </summary>
        public void RestartRoutingService()
        {
            try
            {
                // The service is started with an empty argument list.
                string[] comparams = new string[0];

                // Stop the service
                while (routingController.Status != ServiceControllerStatus.Stopped)
                {
                    // Stop seems to error with default timeout
                    // so lets use our loop-in-waiting method.
                    if (routingController.Status != ServiceControllerStatus.StopPending)
                        routingController.Stop();

                    // Stop is sent on each pass where the status is not StopPending, until the
                    // status reads Stopped; Refresh is needed because Status is cached between reads.
                    System.Threading.Thread.Sleep(1000);
                    // refresh the status
                    routingController.Refresh();
                }

                // Start the service
                while (!routingController.Status.Equals(ServiceControllerStatus.Running))
                {
                    // This loop has no time limit; if the service never reaches Running, this call
                    // blocks for good.
                    if (routingController.Status == ServiceControllerStatus.Stopped)
                        routingController.Start(comparams);
                    System.Threading.Thread.Sleep(1000);
                    routingController.Refresh();
                }
                // register the timer event to be checked every second
                Timer.Current.FireEvery(TimeSpan.FromSeconds(1), new EventHandler(OnTick));

            }
            catch (Exception e)
            {
                // A failure in stop or start skips registering OnTick, so no polling happens until
                // this method succeeds.
                TTP.Log("Caught exception", "Error restarting router: " + e.Message, Lorlerix.API.Logging.EventType.Critical);
            }
        }

        #region serial command

        /// <summary>
        /// Query the serial port status
        /// </summary>
        /// <param name="comPort">comport id</param>
        public void GetSerialLine(COMPorts comPort)
        {
            Message msg = new Message("get", SerialLine.Type);
            msg.AddParam(comPort.ToString());
            SendMessage(msg);
        }

        /// <summary>
        /// Set the serial port status
        /// </summary>
        /// <param name="comPort">comport id</param>
        /// <param name="comPortState">comport state</param>
        public void SetSerialLine(COMPorts comPort, COMPortState comPortState)
        {
            Message msg = new Message("set", SerialLine.Type);
            msg.AddParam(comPort.ToString());
            msg.AddParam(comPortState.ToString());
            SendMessage(msg);
        }

        /// <summary>
        /// Query the serial port status
        /// </summary>
        /// <param name="comPort">comport id</param>
        public void GetSerialExt(COMPorts comPort)
        {
            Message msg = new Message("get", SerialExt.Type);
            msg.AddParam(comPort.ToString());
            SendMessage(msg);
        }

        /// <summary>
        /// Set the serial port status
        /// </summary>
        /// <param name="comPort">comport id</param>
        /// <param name="baudRate">Baudrate</param>
        /// <param name="dataBits">Data bits</param>
        /// <param name="stopBits">Stop bits</param>
        /// <param name="parity">Parity</param>
        public void SetSerialExt(COMPorts comPort,
            BaudRate baudRate,
            DataBits dataBits,
            StopBits stopBits,
            Parity parity)
        {
            Message msg = new Message("set", SerialExt.Type);
            msg.AddParam(comPort.ToString());
            msg.AddParam(baudRate.ToString());
            msg.AddParam(dataBits.ToString());
            msg.AddParam(stopBits.ToString());
            msg.AddParam(parity.ToString());
            SendMessage(msg);
        }

        /// <summary>
        /// Query the status of internal serial ports
        /// </summary>
        /// <param name="deviceType">Device type</param>
        public void GetSerialInt(DeviceType deviceType)
        {
            Message msg = new Message("get", SerialInt.Type);
            msg.AddParam(deviceType.ToString());
            SendMessage(msg);
        }

        /// <summary>
        /// Set the status of internal serial ports
        /// </summary>
        /// <param name="deviceType">Device type</param>
        public void SetSerialInt(
            DeviceType deviceType,
            DevicePort devicePort,
            BaudRate baudRate,
            DataBits dataBits,
            StopBits stopBits,
            Parity parity
            )
        {
            Message msg = new Message("set", SerialInt.Type);
            msg.AddParam(deviceType.ToString());
            msg.AddParam(devicePort.ToString());
            msg.AddParam(baudRate.ToString());
            msg.AddParam(dataBits.ToString());
            msg.AddParam(stopBits.ToString());
            msg.AddParam(parity.ToString());
            SendMessage(msg);
        }
    
        #endregion

        #region antenna command

        /// <summary>
        /// Query the status of bias voltage of antenna
        /// </summary>
        public void GetAntennaBias()
        {
            SendMessage(AntennaBias.Query);
        }

        /// <summary>
        /// Set the antenna bias voltage
        /// </summary>
        /// <param name="deviceType">Device type</param>
        /// <param name="state">On / off</param>
        public void SetAntennaBias(DeviceType deviceType, bool state)
        {
            Message msg = new Message("set", AntennaBias.Type);
            msg.AddParam(deviceType.ToString());
            msg.AddParam(state ? "on" : "off");
            SendMessage(msg);
        }
        #endregion

        /// <summary>
        /// Query the module status
        /// </summary>
        public void GetModuleReset()
        {
            SendMessage(ModuleReset.Query);
        }

        /// <summary>
        /// Set the module status
        /// </summary>
        /// <param name="deviceType">DeviceType</param>
        /// <param name="state">on / off</param>
        public void SetModuleReset(DeviceType deviceType, bool state)
        {
            Message msg = new Message("set", ModuleReset.Type);
            msg.AddParam(deviceType.ToString());
            msg.AddParam(state ? "on" : "off");
            SendMessage(msg);
        }




        /// <summary>
        /// Query the serial port mapping
        /// </summary>
        public void GetSerialMapping()
        {
            SendMessage(SerialMapping.Query);
        }

        /// <summary>
        /// Set the serial port mapping to TCP
        /// </summary>
        /// <param name="comPort">Comport</param>
        /// <param name="tcpPort">Mapped TCP port</param>
        public void SetSerialMapping(
            COMPorts comPort,
            int tcpPort)
        {
            Message msg = new Message("set", SerialMapping.Type);
            msg.AddParam(comPort.ToString());
            msg.AddParam(tcpPort.ToString());
            SendMessage(msg);
        }

        /// <summary>
        /// Set the serial port map to off
        /// </summary>
        /// <param name="comPort">ComPort</param>
        public void SetSerialMapping(COMPorts comPort)
        {
            Message msg = new Message("set", SerialMapping.Type);
            msg.AddParam(comPort.ToString());
            // The literal "none" in place of a TCP port tells the unit to drop the mapping for
            // this COM port.
            msg.AddParam("none");
            SendMessage(msg);
        }

        /// <summary>
        /// Query the access status of Modules
        /// </summary>
        public void GetConfigAccess()
        {
            SendMessage(ConfigAccess.Query);
        }

        /// <summary>
        /// Set the access status of Module
        /// </summary>
        /// <param name="deviceType">Device Type</param>
        /// <param name="access">true(open) or false(closed)</param>
        public void SetConfigAccess(DeviceType deviceType, bool access)
        {
            Message msg = new Message("set", ConfigAccess.Type);
            msg.AddParam(deviceType.ToString());
            msg.AddParam(access ? "open" : "closed");
            SendMessage(msg);
        }

        /// <summary>
        /// Query the version of TTP and firmware
        /// </summary>
        public void GetVersion()
        {
            SendMessage(Version.Query);
        }

        /// <summary>
        /// Query the infomation of module
        /// </summary>
        public void GetModules()
        {
            SendMessage(Modules.Query);
        }

        /// <summary>
        /// Query the thermal information
        /// </summary>
        public void GetThermal()
        {
            SendMessage(Thermal.Query);
        }
        /// <summary>
        /// Set the thermal control values
        /// </summary>
        /// <param name="setP1">first value</param>
        /// <param name="setP2">second value</param>
        /// <param name="setP3">third value</param>
        public void SetThermal(int setP1, int setP2, int setP3)
        {
            // The thermal control command appends "Control" to the thermal type, so it is not the
            // same command as the thermal query.
            Message msg = new Message("set", Thermal.Type + "Control");
            msg.AddParam(setP1.ToString());
            msg.AddParam(setP2.ToString());
            msg.AddParam(setP3.ToString());
            SendMessage(msg);
        }


        /// <summary>
        /// Query the mode of boost (for backlight)
        /// </summary>
        public void GetBacklightBoost()
        {
            SendMessage(BacklightBoost.Query);
        }

        /// <summary>
        /// Set the state of backlight boost
        /// </summary>
        /// <param name="state">true(on) or false(off)</param>
        public void SetBacklightBoost(bool state)
        {
            Message msg = new Message("set", BacklightBoost.Type);
            msg.AddParam(state ? "on" : "off");
            SendMessage(msg);
        }

        /// <summary>
        /// Query the tcp port to be bridged
        /// </summary>
        public void GetTCPBridge()
        {
            SendMessage(TCPBridge.Query);
        }

        /// <summary>
        /// Set the tcp port to be bridged
        /// </summary>
        /// <param name="tcp1">one tcp port for one tcp port, the other for virtual com port</param>
        /// <param name="tcp2">the other tcp port for the virtual com port</param>
        public void SetTCPBridge(int tcp1, int tcp2)
        {
            Message msg = new Message("set", TCPBridge.Type);
            msg.AddParam(tcp1.ToString());
            msg.AddParam(tcp2.ToString());
            SendMessage(msg);
        }
        /// <summary>
        /// Set the tcp port to be bridged off
        /// </summary>
        /// <param name="tcp1">one tcp port for one tcp port, the other for virtual com port</param>
        /// <param name="tcp2">the other tcp port for the virtual com port</param>
        /// <param name="state">remove from bridge(on)</param>
        public void SetTCPBridge(int tcp1, int tcp2, bool state)
        {
            Message msg = new Message("set", TCPBridge.Type);
            msg.AddParam(tcp1.ToString());
            msg.AddParam(tcp2.ToString());
            // The bridge pair is removed from TheBridge only when it is switched off, and this
            // happens before the command is sent, whatever the unit replies.
            if (!state)
            {
                msg.AddParam("off");
                TTP.TheBridge.Remove(tcp1, tcp2);
            }
            else
            {
                msg.AddParam("on");
            }
            SendMessage(msg);
        }

        #region extra adds
        /// <summary>
        /// Query the module status of power
        /// </summary>
        public void GetModulePower()
        {
            SendMessage(ModulePower.Query);
        }

        /// <summary>
        /// Set the module status of power
        /// </summary>
        /// <param name="deviceType">Devicetype</param>
        /// <param name="state">state of the power</param>
        public void SetModulePower(DeviceType deviceType, bool state)
        {
            Message msg = new Message("set", ModulePower.Type);
            msg.AddParam(deviceType.ToString());
            msg.AddParam(state ? "on" : "off");
            SendMessage(msg);
        }

        /// <summary>
        /// Query the status of routing
        /// </summary>
        public void GetRouting()
        {
            SendMessage(Routing.Query);
        }

        /// <summary>
        /// enable or disable routing
        /// </summary>
        /// <param name="enabled">true(on) or false(off)</param>
        public void EnableRouting(bool enabled)
        {
            // The routing command uses an empty verb and passes false as the third argument,
            // unlike the get/set commands above.
            Message msg = new Message("", Routing.Type, false);
            msg.AddParam(enabled ? "on" : "off");
            SendMessage(msg);
        }

        #endregion

    }
}
