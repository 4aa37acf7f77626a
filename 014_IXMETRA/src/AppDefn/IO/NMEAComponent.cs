using System;
using IXMETRA.IO;
using IXMETRA.IO.NMEA;

namespace IXMETRA.AppDefn.IO
{
   /// <summary>
   /// Decodes NMEA: bytes arriving on BytesIO go through an NMEAParser, and each sentence goes
   /// out on MessageOut (and the NMEAMessage event). Messages arriving on MessageIn are written
   /// out on BytesIO as sentences.
   /// </summary>
   public class NMEAComponent : Component
   {
      private readonly NMEAParser parser;
      private readonly Node<Bytes> bytesIO;
      private readonly Node<IMessage> messageOut;
      private readonly Node<IMessage> messageIn;

      public event MessageCallback NMEAMessage;

      public NMEAComponent(int threadID)
         : base(threadID)
      {
         parser = new NMEAParser();
         bytesIO = AddIONode<Bytes>();
         bytesIO.SetReceiveAction(new Callback<Bytes>(parser.Parse));
         messageOut = AddOutputNode<IMessage>();
         messageIn = AddInputNode<IMessage>();
         messageIn.SetReceiveAction(new Callback<IMessage>(SendMessage));
         parser.MessageDecoded += OnMessage;
      }

      public NMEAParser Parser { get { return parser; } }
      public Node<Bytes> BytesIO { get { return bytesIO; } }
      public Node<IMessage> MessageOut { get { return messageOut; } }
      public Node<IMessage> MessageIn { get { return messageIn; } }

      public void SendMessage(IMessage message)
      {
         bytesIO.Send(message.CreateTelegram().Encode());
      }

      void OnMessage(IMessage message)
      {
         MessageCallback handler = NMEAMessage;
         if (handler != null) handler(message);
         messageOut.Send(message);
      }
   }
}
