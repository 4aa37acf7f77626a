using System;
using IXMETRA.IO;
using IXMETRA.IO.RTCM;

namespace IXMETRA.AppDefn.IO
{
   /// <summary>
   /// Decodes RTCM v2: bytes arriving on BytesIO go through an RTCM Parser, and each message
   /// goes out on MessageOut and the RTCMMessage event. A source IOComponent given to it (or to
   /// InitShared) is connected to BytesIO and cycled with this component.
   /// </summary>
   public class RTCMComponent : Component
   {
      public delegate void RTCMMessageHandler(RTCMComponent component, Message message);

      private readonly IXMETRA.IO.RTCM.Parser parser;
      private readonly Node<Bytes> bytesIO;
      private readonly Node<Message> messageOut;
      private IOComponent source;

      public event RTCMMessageHandler RTCMMessage;

      public RTCMComponent(int threadID)
         : base(threadID)
      {
         parser = new IXMETRA.IO.RTCM.Parser();
         bytesIO = AddIONode<Bytes>();
         bytesIO.SetReceiveAction(new Callback<Bytes>(parser.Parse));
         messageOut = AddOutputNode<Message>();
         parser.MessageOut += OnMessage;
      }

      public RTCMComponent(int threadID, IOComponent _source)
         : this(threadID)
      {
         InitShared(_source);
      }

      public IXMETRA.IO.RTCM.Parser Parser { get { return parser; } }
      public Node<Bytes> BytesIO { get { return bytesIO; } }
      public Node<Message> MessageOut { get { return messageOut; } }
      public IOComponent Source { get { return source; } }

      /// <summary>
      /// Reads the bytes of an IOComponent that may also serve others.
      /// </summary>
      public void InitShared(IOComponent io)
      {
         if (source != null)
            source.BytesIO.Disconnect(bytesIO);
         source = io;
         if (source != null)
            source.BytesIO.SendsTo(bytesIO);
      }

      public override void Cycle()
      {
         if (source != null)
            source.Cycle();
      }

      void OnMessage(object message)
      {
         Message rtcm = message as Message;
         if (rtcm == null)
            return;
         RTCMMessageHandler handler = RTCMMessage;
         if (handler != null) handler(this, rtcm);
         messageOut.Send(rtcm);
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing && source != null)
            source.BytesIO.Disconnect(bytesIO);
         base.Dispose(disposing);
      }
   }
}
