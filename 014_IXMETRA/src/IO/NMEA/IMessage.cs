using System;

namespace IXMETRA.IO.NMEA
{
   /// <summary>
   /// A decoded NMEA sentence. CreateTelegram writes it back as the fields of a sentence.
   /// </summary>
   public interface IMessage
   {
      string Type { get; }
      string Talker { get; }
      Telegram CreateTelegram();
   }

   /// <summary>
   /// Turns the telegram of one sentence type into its message; Construct gives null when the
   /// fields do not fit.
   /// </summary>
   public interface IMessageBuilder
   {
      bool Accepts(string type);
      IMessage Construct(Telegram telegram);
   }

   public delegate void MessageCallback(IMessage message);

   /// <summary>
   /// A sentence of a type no builder of the parser knows; it keeps the telegram as received.
   /// </summary>
   public class Message : IMessage
   {
      Telegram telegram;

      public Message(Telegram _telegram)
      {
         telegram = _telegram;
      }

      public Telegram TheTelegram
      {
         get { return telegram; }
      }

      public virtual string Type
      {
         get { return telegram.Type; }
      }

      public virtual string Talker
      {
         get { return telegram.Talker; }
      }

      public virtual Telegram CreateTelegram()
      {
         return telegram.Clone();
      }

      public override string ToString()
      {
         return telegram.ToString();
      }
   }
}
