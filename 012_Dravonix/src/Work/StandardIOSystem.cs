using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using IXMETRA;
using IXMETRA.IO;

namespace Dravonix.Work
{
  /// <summary>
  /// Implementation of <see cref="IIOSystem"/> based on <see href="StandardIO"/> devices.
  /// </summary>
  public class StandardIOSystem : IIOSystem
  {
    /// <summary>
    /// A flag that indicates whether a socket port device should produce unchecked warnings.
    /// This is specifically designed to support drawing devices.
    /// </summary>
    public static bool UseUncheckedClientSockets = false; //Clients are checked by default.

    /// <summary>
    /// A dictionary to find devices by their name.
    /// </summary>
    private Dictionary<string, DeviceHolder> deviceLookup;
    /// <summary>
    /// A collection holding all the devices.
    /// </summary>
    private ArrayList<DeviceHolder> devices;
    /// <summary>
    /// A read only interface containing all the devices.
    /// </summary>
    private InterfaceArray<IIOSystemDevice, DeviceHolder> iDevices;

    /// <summary>
    /// Initializes a new instance of the <see cref="StandardIOSystem"/> class.
    /// </summary>
    public StandardIOSystem()
    {
      deviceLookup = new Dictionary<string, DeviceHolder>();
      devices = new ArrayList<DeviceHolder>();
      iDevices = new InterfaceArray<IIOSystemDevice, DeviceHolder>(devices);
    }

    /// <summary>
    /// Shuts down and clears all devices.
    /// </summary>
    public void Shutdown()
    {
      //Unsubscripe from all device events.
      foreach (DeviceHolder device in devices)
      {
        // Unsubscribing first keeps the closing of each device from raising change events for a
        // system being cleared.
        device.ConnectionStateChanged -= OnConnectionStateChanged;
        // Setting no parameters closes the underlying device.
        device.SetParam(IOSystemParam.None);
      }

      //Clear lookup and devices
      deviceLookup.Clear();
      devices.Clear();
      // A null holder sends plain EventArgs, meaning the device set itself has changed.
      FireChanged(null);
    }

    /// <summary>
    /// Gets the port list.
    /// </summary>
    /// <returns>A collection of available serial ports.</returns>
    IArray<IOSystemPortInfo> IIOSystem.GetPortList()
    {
      return StandardIOSystem.GetPortList();
    }

    /// <summary>
    /// Gets the port list.
    /// </summary>
    /// <returns>A collection of available serial ports.</returns>
    public static IArray<IOSystemPortInfo> GetPortList()
    {
      //Create an array list to hold the port info objects
      ArrayList<IOSystemPortInfo> portInfos = new ArrayList<IOSystemPortInfo>();

      //Iterate through every port returned by the COM port info object
      ComPort.PortInfo ports = ComPort.Ports;
      // Each port is opened briefly at 9600 baud to test whether it can be used; ports in use or
      // blocked by the system report false.
      for (int i = 0; i < ports.Count; i++)
      {
        ComPort.PortInfo.Port port = ports[i];
        bool conStatus = false;
        try
        {
          //Open and close port to check accessability
          using (SerialPort testPort = new SerialPort(port.Name, 9600))
          {
            testPort.Open();
            conStatus = true;
            testPort.Close();
          }
        }
        catch (Exception)
        {
        }

        //Add info to collection
        portInfos.Add(new IOSystemPortInfo(port.PortNo, port.Name, conStatus));
      }
      return portInfos;
    }

    /// <summary>
    /// Gets the devices.
    /// </summary>
    /// <value>A collection of devices.</value>
    public IArray<IIOSystemDevice> Devices
    {
      get
      {
        return iDevices;
      }
    }

    /// <summary>
    /// Finds a device by name.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>A device with the given name if found; otherwise null.</returns>
    public IIOSystemDevice FindDevice(string name)
    {
      DeviceHolder holder;
      if (deviceLookup.TryGetValue(name, out holder))
      {
        return holder;
      }
      return null;
    }

    /// <summary>
    /// Obtains a device by name, creating it using the directed parameters if not found.
    /// </summary>
    /// <param name="name">The name of the device to obtain</param>
    /// <param name="param">The parameters of the device to create if it is not found.</param>
    /// <returns>A device with the given name.</returns>
    public IIOSystemDevice ObtainDevice(string name, IOSystemParam param)
    {
      //Check for existing device
      DeviceHolder holder;
      // An existing device is returned unchanged, and the given parameters are ignored.
      if (deviceLookup.TryGetValue(name, out holder))
      {
        return holder;
      }

      //Create device holder with specified parameters and add it to collections.
      holder = new DeviceHolder(name, param);
      holder.ConnectionStateChanged += OnConnectionStateChanged;
      deviceLookup.Add(name, holder);
      devices.Add(holder);

      //Notify all listeners
      FireChanged(null);
      return holder;
    }

    /// <summary>
    /// Adds a device with specific name and parameters.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="param">The parameters.</param>
    /// <returns>The resultant holder for specified device.</returns>
    /// <remarks>This method is designed to support reconnection of devices using recently
    /// discovered connection information.</remarks>
    public IIOSystemDevice AddDevice(string name, IOSystemParam param)
    {
      //Check for existing device
      DeviceHolder holder;
      if (deviceLookup.TryGetValue(name, out holder))
      {
        // SetParam returns false when nothing changed, so listeners are told only about real
        // changes.
        if (holder.SetParam(param))
        {
          FireChanged(holder);
        }
      }
      else
      {
        //Create device holder with specified parameters and add it to collections.
        holder = new DeviceHolder(name, param);
        holder.ConnectionStateChanged += OnConnectionStateChanged;
        deviceLookup.Add(name, holder);
        devices.Add(holder);

        //Notify all listeners
        FireChanged(null);
      }
      return holder;
    }

    /// <summary>
    /// Called when a device changes it connection state.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void OnConnectionStateChanged(object sender, EventArgs e)
    {
      DeviceHolder holder = sender as DeviceHolder;
      if (holder == null) { return; }

      //Notify all listeners of the connection state change
      FireChanged(holder);
    }

    /// <summary>
    /// Updates a device with the given parameters.
    /// </summary>
    /// <param name="name">The name of the device to update</param>
    /// <param name="param">The parameters to update with</param>
    /// <returns>An indication of whether the update was successful.</returns>
    public bool UpdateDevice(string name, IOSystemParam param)
    {
      //Find device and try to change param
      DeviceHolder holder;
      if (!deviceLookup.TryGetValue(name, out holder)) { return false; }
      // Unchanged parameters count as failure, and no event is raised.
      if (!holder.SetParam(param)) { return false; }

      //Notify update
      this.FireChanged(holder);
      return true;
    }

    /// <summary>
    /// Removes a device by its name.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>An indication of whether the operation is successful.</returns>
    public bool RemoveDevice(string name)
    {
      //Find device and remove
      DeviceHolder holder;
      if (!deviceLookup.TryGetValue(name, out holder)) { return false; }
      // Removed from both collections before closing, so the closing state change is not reported
      // for a device that has gone.
      deviceLookup.Remove(name);
      devices.List.Remove(holder);

      //Unsubscribe and close
      holder.ConnectionStateChanged -= OnConnectionStateChanged;
      holder.SetParam(IOSystemParam.None);

      //Notify all listeners
      FireChanged(null);
      return true;
    }

    /// <summary>
    /// Reconnects the device. 
    /// </summary>
    /// <param name="deviceName">The name of the device to reconnect.</param>
    public void ReconnectDevice(string deviceName)
    {
      //Check for device
      DeviceHolder holder;
      if (!deviceLookup.TryGetValue(deviceName, out holder))
      {
        return;
      }

      //Close and re-open device.
      IOSystemParam param = holder.Param;
      holder.SetParam(IOSystemParam.None);
      holder.SetParam(param);
    }

    /// <summary>
    /// Wrapper of the cycle method, meant to handle cycle events occurring within the entire system.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The <see cref="EventArgs"/> instance containing the event data.</param>
    public void OnCycle(object sender, EventArgs args)
    {
      Cycle();
    }

    /// <summary>
    /// Cycles this instance.
    /// </summary>
    public void Cycle()
    {
      //Cycle all devices 
      foreach (DeviceHolder device in devices)
      {
        device.Cycle();
      }
    }

    /// <summary>
    /// A change event for the entire system.
    /// </summary>
    public event EventHandler Changed;

    /// <summary>
    /// Fires the changed event.
    /// </summary>
    /// <param name="holder">If not null, will be used as the event argument</param>
    private void FireChanged(DeviceHolder holder)
    {
      // The handler is copied first so an unsubscribe on another thread between the check and the
      // call cannot cause a null call.
      var scr = this.Changed;
      if (scr == null) { return; }
      if (holder == null)
      {
        scr(this, EventArgs.Empty);
      }
      else
      {
        // A device argument tells listeners which single device changed.
        scr(this, new ValueArgs<IIOSystemDevice>(holder));
      }
    }

    /// <summary>
    /// Holds a StandardIO device plus convenience data.
    /// </summary>
    private class DeviceHolder : IIOSystemDevice
    {
      /// <summary>
      /// The name of this device
      /// </summary>
      private string name;
      /// <summary>
      /// The StandardIO device object this holds.
      /// </summary>
      private StandardDevice device;
      /// <summary>
      /// The parameters for the device.
      /// </summary>
      private IOSystemParam param;
      /// <summary>
      /// A flag that indicates whether this device should create unchecked sockets.
      /// </summary>
      private bool uncheckedSockets;
      /// <summary>
      /// The current connection state.
      /// </summary>
      private IOSystemConnectionState connectionState;

      /// <summary>
      /// Initializes a new instance of the <see cref="DeviceHolder"/> class.
      /// </summary>
      /// <param name="name">The name of this device.</param>
      /// <param name="param">The initial parameters for the device.</param>
      public DeviceHolder(string name, IOSystemParam param)
      {
        // The static setting is captured per device so SetParam can detect when it has since
        // changed.
        uncheckedSockets = UseUncheckedClientSockets;
        this.name = name;
        this.device = new StandardDevice();
        device.ParamChanged += OnParamChanged;
        device.IsOpenChanged += OnIsOpenChanged;
        this.param = param;

        //Handle the directive for unchecked client sockets
        if (uncheckedSockets && param.Type == IOSystemType.ClientSocket)
        {
          device.SetUnCheckedClientSocket(param.SocketHost, param.SocketPort);
        }
        else
        {
          device.Param = IOParamConverter.GetStandardParam(param);
        }

      }

      /// <summary>
      /// Called when one of this device's parameters change.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
      private void OnParamChanged(object sender, EventArgs e)
      {
        // A parameter change resets the state to the not-yet-open state for its type: ComPort
        // starts as unable to open, ClientSocket as not connected.
        var current = IOSystemConnectionState.None;
        if (device.Param.IoType == StandardParam.IOType.SerialPort)
        {
          current = IOSystemConnectionState.UnableToOpenHandle;
        }
        else if (device.Param.IoType == StandardParam.IOType.ClientSocket)
        {
          current = IOSystemConnectionState.NotConnected;
        }
        this.SetConnectionState(current);
      }

      private void OnIsOpenChanged(object sender, EventArgs args)
      {
        // Every closed state maps to NotConnected whatever the device type.
        if (device.IsOpen)
        {
          SetConnectionState(IOSystemConnectionState.Working);
          return;
        }
        if (device.Param.IoType == StandardParam.IOType.SerialPort)
        {
          SetConnectionState(IOSystemConnectionState.NotConnected);
          return;
        }
        if (device.Param.IoType == StandardParam.IOType.ClientSocket)
        {
          SetConnectionState(IOSystemConnectionState.NotConnected);
          return;
        }
        SetConnectionState(IOSystemConnectionState.NotConnected);
      }

      /// <summary>
      /// Occurs when [connection state changed].
      /// </summary>
      public event EventHandler ConnectionStateChanged;


      /// <summary>
      /// Gets the underlying StandardIO device.
      /// </summary>
      /// <value>The device.</value>
      public IDevice Device
      {
        get { return device; }
      }

      /// <summary>
      /// Gets the parameters for the device holder.
      /// </summary>
      /// <value>The parameters.</value>
      public IOSystemParam Param
      {
        get { return param; }
      }

      /// <summary>
      /// Gets the name of this device.
      /// </summary>
      /// <value>The name.</value>
      public string Name
      {
        get { return name; }
      }

      /// <summary>
      /// Gets the current connection state.
      /// </summary>
      /// <value>>An enumeration representing the connection state.</value>
      public IOSystemConnectionState ConnectionState
      {
        get
        {
          return connectionState;
        }
      }

      /// <summary>
      /// Sets the connection state, notifying listeners when it changes.
      /// </summary>
      /// <param name="state">The new connection state.</param>
      private void SetConnectionState(IOSystemConnectionState state)
      {
        // Repeated states raise no event, so listeners see only real transitions.
        if (this.connectionState == state) { return; }
        this.connectionState = state;
        Utility.FireHandler(this.ConnectionStateChanged, this);
      }

      /// <summary>
      /// Sets the parameter for the device by name.
      /// </summary>
      /// <param name="toSet">To set.</param>
      /// <returns>An indication of whether the update is successful.</returns>
      public bool SetParam(IOSystemParam toSet)
      {
        //Check if params are the same, returning false straight away if so.
        if (param.IsTheSame(toSet) && uncheckedSockets == UseUncheckedClientSockets) { return false; }

        //Update params
        uncheckedSockets = UseUncheckedClientSockets;
        param = toSet;

        //Handle the directive for unchecked client sockets
        if (param.Type == IOSystemType.ClientSocket)
        {
          if (uncheckedSockets)
          {
            device.SetUnCheckedClientSocket(param.SocketHost, param.SocketPort);
          }
          else
          {
            device.SetClientSocket(param.SocketHost, param.SocketPort);
          }
        }
        else
        {
          device.Param = IOParamConverter.GetStandardParam(param);
        }

        return true;
      }

      public void Cycle()
      {
        device.Cycle();
      }

    }
  }
}
