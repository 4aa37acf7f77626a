using System.IO.Ports;
using IXMETRA.IO;

namespace Dravonix.Work
{
  /// <summary>
  /// Converter class to aid converting IOSystem params to StandardIO params.
  /// </summary>
  public static class IOParamConverter
  {
    /// <summary>
    /// Gets a StandardIO param from a IOSystem param.
    /// </summary>
    /// <param name="param">The param.</param>
    /// <returns>The StandardIO param</returns>
    public static StandardParam GetStandardParam(IOSystemParam param)
    {
      StandardParam standardParam = new StandardParam();
      // Any type not listed leaves the parameter at its default.
      switch (param.Type)
      {
        case IOSystemType.None:
          standardParam.SetNone();
          break;
        case IOSystemType.SerialPort:
          standardParam.SetSerialPort(param.SerialPort, GetStdBaud(param.SerialBaud),
            GetStdDataBits(param.SerialDataBits), GetStdParity(param.SerialParity),
            GetStdStopBits(param.SerialStopBits));
          break;
        case IOSystemType.ClientSocket:
          standardParam.SetClientSocket(param.SocketHost, param.SocketPort);
          break;
      }
      return standardParam;
    }

    /// <summary>
    /// Gets the standard baud parameter.
    /// </summary>
    /// <param name="baud">The baud.</param>
    /// <returns>The corresponding baud rate.</returns>
    private static StandardParam.BaudRates GetStdBaud(IOSystemBaudRates baud)
    {
      switch (baud)
      {
        case IOSystemBaudRates.b4800: return StandardParam.BaudRates.b4800;
        case IOSystemBaudRates.b9600: return StandardParam.BaudRates.b9600;
        case IOSystemBaudRates.b19200: return StandardParam.BaudRates.b19200;
        case IOSystemBaudRates.b38400: return StandardParam.BaudRates.b38400;
        case IOSystemBaudRates.b57600: return StandardParam.BaudRates.b57600;
        case IOSystemBaudRates.b115200: return StandardParam.BaudRates.b115200;
        case IOSystemBaudRates.b230400: return StandardParam.BaudRates.b230400;
        // Unknown baud rates fall back to 9600.
        default: return StandardParam.BaudRates.b9600;
      }
    }

    /// <summary>
    /// Gets the standard parity parameter.
    /// </summary>
    /// <param name="parity">The parity.</param>
    /// <returns>The corresponding parity</returns>
    private static Parity GetStdParity(IOSystemParity parity)
    {
      switch (parity)
      {
        case IOSystemParity.None: return Parity.None;
        case IOSystemParity.Odd: return Parity.Odd;
        case IOSystemParity.Even: return Parity.Even;
        // Unknown parity falls back to none.
        default: return Parity.None;
      }
    }

    /// <summary>
    /// Gets the standard data bits parameter.
    /// </summary>
    /// <param name="dataBits">The data bits.</param>
    /// <returns>The corresponding data bits.</returns>
    private static StandardParam.DataBits GetStdDataBits(IOSystemDataBits dataBits)
    {
      switch (dataBits)
      {
        case IOSystemDataBits.d8: return StandardParam.DataBits.d8;
        case IOSystemDataBits.d7: return StandardParam.DataBits.d7;
        case IOSystemDataBits.d6: return StandardParam.DataBits.d6;
        case IOSystemDataBits.d5: return StandardParam.DataBits.d5;
        // Unknown data bit settings fall back to 8.
        default: return StandardParam.DataBits.d8;
      }
    }

    /// <summary>
    /// Gets the standard stop bits parameter.
    /// </summary>
    /// <param name="stopBits">The stop bits.</param>
    /// <returns>The corresponding stop bits</returns>
    private static StopBits GetStdStopBits(IOSystemStopBits stopBits)
    {
      switch (stopBits)
      {
        case IOSystemStopBits.None: return StopBits.None;
        case IOSystemStopBits.One: return StopBits.One;
        // Only None and One are mapped; any other setting falls back to None.
        default: return StopBits.None;
      }
    }
  }
}
