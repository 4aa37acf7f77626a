using System;
using IXMETRA.IO;

namespace IXMETRA.AppDefn.IO
{
   /// <summary>
   /// A component around a StandardDevice: bytes read from the device go out on BytesIO (and the
   /// Receive event); bytes arriving on BytesIO are sent to the device. Cycle drives the device.
   /// </summary>
   public class IOComponent : Component
   {
      private readonly StandardDevice device;
      private readonly Node<Bytes> bytesIO;

      /// <summary>Bytes read from the device.</summary>
      public event BytesHandler Receive;

      /// <summary>Raised when the device opens or closes.</summary>
      public event EventHandler IsOpenChanged;

      public IOComponent(int threadID)
         : base(threadID)
      {
         device = new StandardDevice();
         device.OnBytes += OnDeviceBytes;
         device.IsOpenChanged += OnDeviceOpenChanged;
         bytesIO = AddIONode<Bytes>();
         bytesIO.SetReceiveAction(new Callback<Bytes>(SendBytes));
      }

      public StandardDevice Device { get { return device; } }

      public Node<Bytes> BytesIO { get { return bytesIO; } }

      /// <summary>The connection settings; setting them (re)makes the device.</summary>
      public StandardParam Param
      {
         get { return device.Param; }
         set { device.Set(value); }
      }

      public bool IsOpen { get { return device.IsOpen; } }

      public void SendBytes(Bytes bytes)
      {
         device.SendBytes(bytes);
      }

      public override void Cycle()
      {
         device.Cycle();
      }

      void OnDeviceBytes(Bytes bytes)
      {
         BytesHandler handler = Receive;
         if (handler != null) handler(bytes);
         bytesIO.Send(bytes);
      }

      void OnDeviceOpenChanged(object sender, EventArgs args)
      {
         EventHandler handler = IsOpenChanged;
         if (handler != null) handler(this, args);
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing) device.Close();
         base.Dispose(disposing);
      }
   }
}
