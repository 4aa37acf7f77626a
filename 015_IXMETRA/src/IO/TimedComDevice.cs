/*
 * Drives a serial port named COM plus the port number. Opening and each write run on thread-pool
 * threads, while received data is timestamped on the port's event thread. Cycle, called repeatedly
 * by the owner, advances the open-state machine, which goes Waiting, Opening, CompletedOpen, then
 * Open or Suspended. Once the port is open, Cycle moves queued input under a lock into local for
 * ReceiveInput, then flushes bytes queued while a send was in progress.
 */
#region Using directives

using System;
using System.Threading;
using System.IO.Ports;
#endregion

namespace IXMETRA.IO
{
  /// <summary>
  /// A Device that reads and writes a physical COM port port.
  /// It handles threaded transmit/receive.
  /// </summary>
  public class TimedComDevice : Device
  {
    protected Bytes recvBuffer = new Bytes();
    protected int portNo;
    protected SerialPort port;
    protected bool isOpen;
    public ComOpenState openState = ComOpenState.Waiting;
    protected double msSuspend;

    protected Bytes sendBuffer = new Bytes();
    protected bool  isSending = false;
    /// <summary>
    /// input is filled by the port's event thread and locked on. local is used only by the Cycle
    /// thread, so ReceiveInput runs without holding the lock.
    /// </summary>
    protected TimedInput input = new TimedInput(), local = new TimedInput();

    public TimedComDevice(int _portNo, int baud)
    {
      Init(_portNo, baud, 8, Parity.None, StopBits.One);
    }
    
    public TimedComDevice(int _portNo, int baud, int databits, Parity parity, StopBits stopBits)
    {
      Init(_portNo, baud, databits, parity, stopBits);
    }
    
    ~TimedComDevice()
    {
      Close();
    }
    
    private void Init(int _portNo, int baud, int databits, Parity parity, StopBits stopBits)
    {
      portNo = _portNo;
      isOpen = false;
      recvBuffer.Capacity = 1024;
      sendBuffer.Capacity = 1024;
      isSending = false;
      string name = @"COM" + portNo.ToString();
      port = new SerialPort(name, baud, parity, databits, stopBits);
      port.DataReceived += new SerialDataReceivedEventHandler(DataReceived);
      openState = ComOpenState.Waiting;
    }
    
    private void PinChanged(object sender, SerialPinChangedEventArgs e)
    {
      double time = Timer.AgeMS;
      switch (e.EventType)
      {
        case SerialPinChange.CtsChanged:
        break;
        case SerialPinChange.DsrChanged:
        break;
      }
    }
    
    private void DataReceived(object sender, SerialDataReceivedEventArgs e)
    {// Here whenever the upper layers get bytes from the port.
      TimedInput ti = new TimedInput();
      try
      {
        int cycle = 0;
        int available = port.BytesToRead;

        // Up to 10 reads are made per event. Each read first sizes the buffer to the bytes
        // available, then trims it to the count actually read. For example, with 40 available and
        // 32 returned, the length becomes orig plus 32.
        while (++cycle <= 10 && available > 0)
        {
          double t = Timer.AgeMS;
          recvBuffer.Empty();
          int orig = recvBuffer.Length;
          recvBuffer.Length = available;
          byte[] data = recvBuffer.Data;
          int read = port.Read(data, 0, available);
          if (read <= available)
          {
            recvBuffer.SetLength(orig + read);
          }
          if (read > 0)
          {
            ti.Add(t, recvBuffer);
          }
          available = port.BytesToRead;
        }
      }
      catch (Exception ex)
      {
      }
      // Input collected before an exception is still queued, and an event that read nothing adds
      // nothing.
      if (!ti.IsEmpty)
      {
        lock (input)
        {
          input.Add(ti);
        }
      }
    }
    
    private void ProcessInputs()
    {// Here when we process latest port inputs, if any.
      lock (input)
      {
        // Only the transfer runs under the lock, which keeps the event thread's wait short.
        local.Transfer(input);
      }
      if (!local.IsEmpty)
      {
        OnTimedInput();
        local.Clear();
      }
    }
    
    private void OnTimedInput()
    {
      ReceiveInput(local);
    }

    public override void Close()
    { // The serial port is closed.
      // The base class is closed even when the port was never opened.
      base.Close();
      if (!isOpen)
      {
        return;
      }
      port.Close();
      isOpen = false;
      openState = ComOpenState.Waiting;
      OnIsOpenChanged();
    }
    
    public bool Open()
    { // A serial port identified in this instance is opened in the background.
      switch (openState)
      {
        case ComOpenState.Waiting:
          openState = ComOpenState.Opening;
          // Opening may block, so it runs on the thread pool. Open returns false until a later
          // Cycle sees CompletedOpen.
          ThreadPool.QueueUserWorkItem(new WaitCallback(PerformOpen));
        return false;

        case ComOpenState.Opening:
        return false;

        case ComOpenState.CompletedOpen:
          if (isOpen)
          {
            openState = ComOpenState.Open;
            OnIsOpenChanged();
          }
          else
          {
            // A failed open suspends retries. Once Timer.AgeMS has advanced by more than 10000
            // from this point, the state returns to Waiting and the next call starts a new
            // attempt.
            openState = ComOpenState.Suspended;
            msSuspend = Timer.AgeMS;
          }
        return isOpen;
        
        case ComOpenState.Open:
        return true;

        case ComOpenState.Suspended:
          double elapsed = Timer.AgeMS - msSuspend;
          if (elapsed > 10000)
          {
            openState = ComOpenState.Waiting;
          }
        return false;

        default:
        return isOpen;
      }
    }

    public void PerformOpen(object obj)
    {
      try
      {
        port.Open();
        isOpen = port.IsOpen;
      }
      catch (System.UnauthorizedAccessException ex)
      { // Already open.
        isOpen = port.IsOpen;
      }
      catch (Exception ex)
      {
      }
      // Every outcome ends in CompletedOpen. The next Open call then chooses Open or Suspended
      // from isOpen.
      openState = ComOpenState.CompletedOpen;
    }

    public override bool IsOpen
    {
      get
      {
        return isOpen;
      }
    }

    public override void SendBytes(Bytes bytes)
    {// Outgoing bytes are transmitted on the port by another thread.
      if (!isOpen || bytes == null)
      {
        return;
      }
      // While a write is in flight or bytes are already queued, new bytes are appended, so they go
      // out in call order.
      if (isSending || sendBuffer.Length > 0)
      {
        sendBuffer.Add(bytes);
      }
      else
      {
        isSending = true;
        ThreadPool.QueueUserWorkItem(PerformSendBytes, bytes);
      }
      EchoSendBytes(bytes);
    }
    
    public void PerformSendBytes(object obj)
    {// This operates on a background thread.
      Bytes bytes = obj as Bytes;
      if (bytes == null)
      {
        return;
      }
      int timeout = 0;
      try
      {
        // Write timeout in milliseconds grows with the block size. For example, 100 bytes gives
        // 300 + 1000 = 1300.
        timeout = 300 + 10 * bytes.Length;
        port.WriteTimeout = timeout;
        port.Write(bytes.Data, 0, bytes.Length);
      }
      catch (Exception ex)
      {
      }
      // Cleared even when the write fails, so ProcessSendBuffer can start the next write.
      isSending = false;
    }
    
    private void ProcessSendBuffer()
    {// Here to send whatever has accumulated in view of our sending being still in progress.
      if (isSending || sendBuffer.Length == 0)
      {// Can't send more so far.
        return;
      }
      // The queue is cloned and then emptied, so bytes sent during this write gather in sendBuffer
      // for the following Cycle.
      Bytes b = sendBuffer.Clone();
      sendBuffer.Empty();
      isSending = true;
      ThreadPool.QueueUserWorkItem(PerformSendBytes, b);
    }
    
    public override void Cycle()
    {
      if (Open())
      {
        ProcessInputs();
        ProcessSendBuffer();
      }
    }
  }
}
