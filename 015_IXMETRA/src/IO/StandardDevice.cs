/*
 * Wraps one swappable low-level device behind a single front end that is configured from a
 * StandardParam. Each SetX method builds the matching concrete device unless edit-only mode is on,
 * then records the settings in the held param and raises ParamChanged. ConnectDevice does the
 * swap: it unhooks and closes the old device, hooks the new one's input and open-state events, and
 * mirrors its open state into IsOpen. Entering edit-only mode drops the device but keeps the
 * param, and leaving it rebuilds the device from that param through ApplyParam.
 */
using System;

using System.IO.Ports;

using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace IXMETRA.IO
{
    public class StandardDevice : Device, IStandardDevice
    {
        // Use with particular USB-Serial Adapters - fewer transmission errors
        public static bool UseTimedCom = false;

        // To speed up socket reconnection with the Mechatronic.exe application
        public static bool UseUncheckedSockets = false;

        /// <summary>
        /// The current concrete device, or null when unplugged; it is replaced only through
        /// ConnectDevice, which also closes the previous one.
        /// </summary>
        private Device device;

        /// <summary>
        /// Settings describing the IO mode; kept while edit-only so IO can be rebuilt from them
        /// later.
        /// </summary>
        private StandardParam param;
        private EventHandler paramChanged;

        /// <summary>
        /// Mirror of the device's open state, written only by SetIsOpen so IsOpenChanged fires on
        /// real changes.
        /// </summary>
        private bool isOpen;
        /// <summary>
        /// When true, the Set methods only record settings and no device is created.
        /// </summary>
        private bool isEditOnly;

        public StandardDevice()
        {
            param = new StandardParam();
        }

        public virtual bool IsLive
        {
            get
            {
                return !IsEditOnly;
            }
        }
        
        //implementation of IDevice.IsOpen interface method
        public override bool IsOpen
        {
            get
            {
                return isOpen;
            }
        }

        //override to add close down code...
        public override void Close()
        {
            // SetNull clears the param to None and unplugs the device before the base close runs.
            SetNull();

            //for the benefit of root class
            base.Close();
        }

        //implementation of IDevice.Send interface method 
        public override void SendBytes(Bytes bytes)
        {
            // Null bytes are dropped with no echo.
            if (bytes == null)
            {
                return;
            }

            //as a low-level device - sends and allocates its own Bytes instance
            //on internal receipts
            //sends then echoes the Bytes back to upper layers (excpet TelegramDevice)
            if (device != null)
            {
                device.SendBytes(bytes);
            }

            // Echoed even when no device is attached, so logging of attempted sends continues
            // while IO is unplugged.
            EchoSendBytes(bytes);
        }

        public void SetNull()
        {
            // Order: the param is cleared, then the device is closed, then one ParamChanged event
            // is raised.
            param.SetNone();

            SetNullDevice();
            
            OnParamChanged();
        }

        public void SetClientSocket(string host, int port)
        {
            if (!isEditOnly)
            {
                // A new device instance is built on every call, so calling again with the same
                // host and port still closes and reconnects.
                ConnectDevice(new CheckedClientSocketDevice(host, port));
            }

            param.SetClientSocket(host, port);
            
            OnParamChanged();
        }

        /// <summary>
        /// Same as SetClientSocket but builds a ClientSocketDevice; both record the same
        /// ClientSocket param, so the checked or unchecked choice is not kept in it and is taken
        /// from UseUncheckedSockets again when ApplyParam rebuilds.
        /// </summary>
        public void SetUnCheckedClientSocket(string host, int port)
        {
            if (!isEditOnly)
            {
                ConnectDevice(new ClientSocketDevice(host, port));
            }

            param.SetClientSocket(host, port);
            
            OnParamChanged();
        }

        public void SetDatagramSocket(string host, int port)
        {
            if (!isEditOnly)
            {
                ConnectDevice(new DatagramSocketDevice(host, port));
            }

            param.SetDatagramSocket(host, port);
            
            OnParamChanged();
        }

        public void SetServerSocket(int port)
        {
            if (!isEditOnly)
            {
                ConnectDevice(new ServerSocketDevice(port));
            }

            param.SetServerSocket(port);
            
            OnParamChanged();
        }

        /// <summary>
        /// Set up for connection to a serial port
        /// </summary>
        /// <param name="portNo">The specific serial port (USB-Serial adapter supported)</param>
        /// <param name="baud">The baud rate (e.g. B57600 or Baud.BaudRates.B57600).</param>
        /// <param name="dataBits">The number of data bits e.g. DataBits.B8</param>
        /// <param name="parity">The parity setting e.g. Parity.None</param>
        /// <param name="stopBits">The number of stop bits e.g. StopBits.One</param>
        public void SetCommPort(int portNo, StandardParam.BaudRates baud, StandardParam.DataBits dataBits, Parity parity, StopBits stopBits)
        {
            // A negative port number returns at once, leaving device, settings and events
            // untouched; the string overload passes FindPortNumber's result straight through to
            // here.
            if (portNo < 0)
            {
                return;
            }

            if (!isEditOnly)
            {
                //the 'timed' version of the comms port is recommended for USB to Serial
                //adapters - you will see fewer 'corruption' errors in communication
                //however, the basic comms port works fine with other serial lines e.g.
                //PC built in serial ports
                if (UseTimedCom)
                {
                    // The static UseTimedCom flag is read at connection time, so changing it
                    // affects only later connections.
                    ConnectDevice(new TimedComDevice(portNo, (int) baud, (int) dataBits, parity, stopBits));
                }
                else
                {
                    ConnectDevice(new ComDevice(portNo, (int) baud, (int) dataBits, parity, stopBits));
                }
            }

            param.SetSerialPort(portNo, baud, dataBits, parity, stopBits);
            
            OnParamChanged();
        }
        
        public void SetCommPort(string portName, StandardParam.BaudRates baud, StandardParam.DataBits dataBits, Parity parity, StopBits stopBits)
        {
            SetCommPort(ComPort.Ports.FindPortNumber(portName), baud, dataBits, parity, stopBits);
        }

        public void SetFileReader(string path)
        {
            // Uses 30 for bytesPerSec and 10 for minRead.
            SetFileReader(path, 30, 10);
        }

        public void SetFileReader(string path, int bytesPerSec, int minRead)
        {
            if (!isEditOnly)
            {
                ConnectDevice(new FileReaderDevice(path, bytesPerSec, minRead));
            }

            param.SetFileReader(path);
            
            OnParamChanged();
        }

        public void SetFileWriter(string path)
        {
            if (!isEditOnly)
            {
                ConnectDevice(new FileWriterDevice(path));
            }
            
            param.SetFileWriter(path);

            OnParamChanged();
        }

        public void SetALFReader(string path, int handle)
        {
            if (!isEditOnly)
            {
                ConnectDevice(new ALFDevice(path, handle, 128));
            }

            param.SetALFReader(path, handle);
            
            OnParamChanged();
        }

        /// <summary>
        /// Attach to an externally managed Device.
        /// </summary>
        /// <param name="externalDevice">The external device, probably a shared one.</param>
        public void SetExternal(Device externalDevice)
        {
            if (!isEditOnly)
            {
                // The external device is closed like any other when it is later replaced or
                // cleared through ConnectDevice.
                ConnectDevice(externalDevice);
            }

            // Nothing about the device itself reaches the param, so ApplyParam has no device to
            // rebuild from it.
            param.SetExternal();
            
            OnParamChanged();
        }

        public void Set(StandardParam inParam)
        {
            // When inParam compares equal to the held param under StandardParam's ==, nothing
            // happens and no event is raised.
            if (param == inParam)
            {
                return;
            }

            if (isEditOnly)
            {
                // Edit-only: a new StandardParam is built from inParam and no IO is touched.
                param = new StandardParam(inParam);
            }
            else
            {
                // Live: the matching SetX method rebuilds the device and updates the held param,
                // and that method raises ParamChanged itself before the call below raises it
                // again.
                ApplyParam(inParam);
            }
            
            OnParamChanged();
        }

        public virtual StandardParam Param
        {
            get
            {
                // Returns a new StandardParam built from the held one, not the held instance, so
                // changes have to go through Set.
                return new StandardParam(param);
            }

            set
            {
                Set(value);
            }
        }
        
        public Device TheDevice
        {
            get
            {
                return device;
            }
        }

        public virtual event EventHandler ParamChanged
        {
            add
            {
                paramChanged += value;
            }

            remove
            {
                paramChanged -= value;
            }
        }

        protected virtual void OnParamChanged()
        {
            // Copied to a local so the null check and the call use the same delegate.
            EventHandler handler = paramChanged;
            
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public IBytesServer BytesServer
        {
            get
            {
                // Null when no device is attached or the device does not implement IBytesServer.
                return device as IBytesServer;
            }
        }

        protected void HandleDeviceIsOpenChanged(object sender, EventArgs args)
        {
            // Reads the currently attached device; ConnectDevice unhooks this handler from a
            // device before replacing it.
            bool isDeviceOpen = device.IsOpen;
            SetIsOpen(isDeviceOpen);
        }

        protected void SetIsOpen(bool newIsOpen)
        {
            // The guard keeps IsOpenChanged to real transitions only.
            if (isOpen == newIsOpen)
            {
                return;
            }

            isOpen = newIsOpen;

            OnIsOpenChanged();
        }

        public override void Cycle()
        {
            // Polls the attached device; with none attached this does nothing.
            if (device != null)
            {
                device.Cycle();
            }
        }

        //hook for dialogue idle event
        public void Cycle (object sender, EventArgs args)
        {
            Cycle();    
        }

        /// <summary>
        /// Determines edit-only (i.e. no IO) or full IO device.
        /// </summary>
        public bool IsEditOnly
        {
            get
            {
                return isEditOnly;
            }
            
            set
            {
                // Assigning the current value again neither unplugs nor rebuilds the device.
                if (isEditOnly == value)
                {
                    return;
                }

                isEditOnly = value;

                // Going edit-only unplugs the device but keeps the param; going live rebuilds from
                // that kept param, e.g. a ServerSocket param on port 5000 creates a new
                // ServerSocketDevice on 5000.
                if (isEditOnly)
                {
                    //cancel the IO
                    SetNullDevice();
                }
                else
                {
                    //turn on IO
                    ApplyParam(param);
                }
            }
        }

        private void ApplyParam(StandardParam inParam)
        {
            // Dispatches on IoType to the matching SetX method, which creates the device and
            // rewrites the held param; unknown types fall to SetNull.
            switch (inParam.IoType)
            {
                case StandardParam.IOType.None:
                    SetNull();
                    break;

                case StandardParam.IOType.SerialPort:
                    // A negative ComPort makes SetCommPort return early, so the previous device
                    // stays in place.
                    SetCommPort(inParam.ComPort, inParam.Baud, inParam.TheDataBits, inParam.Parity, inParam.StopBits);
                    break;

                case StandardParam.IOType.ClientSocket:
                    // This is the only place UseUncheckedSockets is read.
                    if (UseUncheckedSockets)
                    {
                        SetUnCheckedClientSocket(inParam.Host, inParam.Port);
                    }
                    else
                    {
                        SetClientSocket(inParam.Host, inParam.Port);
                    }

                    break;
                
                case StandardParam.IOType.DatagramSocket:
                    SetDatagramSocket(inParam.Host, inParam.Port);
                    break;

                case StandardParam.IOType.ServerSocket:
                    SetServerSocket(inParam.Port);
                    break;

                case StandardParam.IOType.FileReader:
                    SetFileReader(inParam.FilePath);
                    break;

                case StandardParam.IOType.FileWriter:
                    SetFileWriter(inParam.FilePath);
                    break;
                
                case StandardParam.IOType.ALFReader:
                    SetALFReader(inParam.FilePath, inParam.ALFHandle);
                    break;
                
                default:
                    SetNull();
                    break;
            }
        }

        /// <summary>
        /// Allow IO to be unplugged--causing all sends to be blocked,
        /// leaving the logging - echo mechanism intact
        /// </summary>
        private void SetNullDevice()
        {
            // Sends made after this are still echoed by SendBytes, so logging continues.
            ConnectDevice(null);
        }

        private void ConnectDevice(Device toSet)
        {
            // The same instance, including null twice, is a no-op, so the open state is not reset.
            if (toSet == device)
            {
                return;
            }

            if (device != null)
            {
                // Unhooked before Close so events raised by the closing device do not reach this
                // wrapper.
                device.TimedInputReceived -= ReceiveInput;
                device.IsOpenChanged -= HandleDeviceIsOpenChanged;

                device.Close();

                device = null;
            }

            device = toSet;

            if (device != null)
            {
                // The open state is read before events are hooked, so a device that is already
                // open reports open at once.
                SetIsOpen(device.IsOpen);
                device.TimedInputReceived += ReceiveInput;
                device.IsOpenChanged += HandleDeviceIsOpenChanged;
            }
            else
            {
                // Unplugging always reports closed.
                SetIsOpen(false);
            }
        }
    }
}
