using System;
using System.Collections.Generic;

namespace IXMETRA.IO.NMEA
{
   /// <summary>
   /// Cuts NMEA sentences out of a byte stream. A sentence whose checksum fails is dropped; a good
   /// one goes out (MessageOut and MessageDecoded) as the message of the first builder that
   /// accepts its type, or else as a plain Message holding the telegram.
   /// </summary>
   public class NMEAParser : TextParser
   {
      List<IMessageBuilder> builders;
      Telegram telegram;
      MessageCallback messageDecoded;

      public NMEAParser()
         : base(200)
      {
         builders = new List<IMessageBuilder>();
         builders.Add(new GGAMessage.Builder());
         builders.Add(new GSVMessage.Builder());
         builders.Add(new VTGMessage.Builder());
         builders.Add(new HDTMessage.Builder());
         builders.Add(new GLLMessage.Builder());
         MessageOut += OnMessageOut;
      }

      public event MessageCallback MessageDecoded
      {
         add { messageDecoded += value; }
         remove { messageDecoded -= value; }
      }

      /// <summary>
      /// A builder added later is asked before those already held.
      /// </summary>
      public void AddBuilder(IMessageBuilder builder)
      {
         builders.Insert(0, builder);
      }

      public override bool IsStartByte(byte _byte)
      {
         return _byte == '$' || _byte == '!';
      }

      public override bool ValidateText()
      {
         return Telegram.TryParse(Text, out telegram);
      }

      public override string GetMessageDesc()
      {
         return "NMEA " + telegram.Talker + telegram.Type;
      }

      public override object GetMessage()
      {
         foreach (IMessageBuilder builder in builders)
         {
            if (builder.Accepts(telegram.Type))
            {
               IMessage message = builder.Construct(telegram);
               if (message != null)
                  return message;
               break;
            }
         }
         return new Message(telegram);
      }

      void OnMessageOut(object message)
      {
         MessageCallback handler = messageDecoded;
         if (handler != null)
            handler(message as IMessage);
      }

      public new class Factory : Parser.Factory
      {
         public Factory()
            : base("NMEA", "Parses NMEA 0183 sentences.")
         {
         }

         public override Type GetType() { return typeof(NMEAParser); }

         public override Parser CreateParser() { return new NMEAParser(); }
      }
   }
}
