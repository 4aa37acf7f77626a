/*
 * Models a heading sentence: a talker and one heading, written to a Telegram as the heading value
 * followed by a fixed "T" field. The nested Builder parses field 0 as a number into a shared
 * message and returns a clone of it. It returns null when the field is not numeric or when a
 * telegram accessor throws. Equality and hashing use both the talker and the heading.
 */
using System;
using IXMETRA.Coord;

namespace IXMETRA.IO.NMEA
{
   public class HDTMessage : IMessage
   {
      string talker;
      IXMETRA.Heading heading;

      public HDTMessage()
      {
         Reset();
      }

      public HDTMessage(HDTMessage message)
      {
         Talker = message.Talker;
         Heading = message.Heading;
      }

      public static bool operator ==(HDTMessage msg1, HDTMessage msg2)
      {
         // Identity covers two nulls; a single null is unequal; otherwise talker and heading must
         // both match.
         if (object.ReferenceEquals(msg1, msg2)) return true;
         if (object.ReferenceEquals(msg1, null) || object.ReferenceEquals(msg2, null)) return false;
         if (msg1.Talker != msg2.Talker ) return false;
         if (msg1.Heading != msg2.Heading ) return false;
         return true;
      }

      public static bool operator !=(HDTMessage msg1, HDTMessage msg2)
      {
         if (object.ReferenceEquals(msg1, msg2)) return false;
         if (object.ReferenceEquals(msg1, null) || object.ReferenceEquals(msg2, null)) return true;
         if (msg1.Talker != msg2.Talker ) return true;
         if (msg1.Heading != msg2.Heading ) return true;
         return false;
      }

      public override bool Equals(object obj)
      {
         if (object.ReferenceEquals(obj, this)) return true;

         var message = obj as HDTMessage;
         if (object.ReferenceEquals(message, null)) return false;

         return message == this;
      }

      public override int GetHashCode()
      {
         return talker.GetHashCode() ^ heading.GetHashCode();
      }

      public HDTMessage Clone()
      {
         return new HDTMessage(this);
      }
      
      public void Reset()
      {
         Talker = string.Empty;
         // A reset message faces North, which is also the heading a fresh builder starts from.
         Heading = IXMETRA.Heading.North;
      }

      public virtual string Talker
      {
         get { return talker; }
         set { talker = value; }
      }
      
      public IXMETRA.Heading Heading
      {
         get { return heading; }
         set { heading = value; }
      }
      
      public static string Name = "HDT";

      public virtual string Type
      {
         get { return Name; }
      }
      
      public virtual Telegram CreateTelegram()
      {
         var telegram = new Telegram(Type, Talker, string.Empty);
         
         // The heading is written with its own "rf2" format specifier, and the second field is the
         // constant "T".
         telegram.AddItem( string.Format("{0:rf2}", Heading));
         telegram.AddItem("T");
         
         return telegram;
      }

      public class Builder : IMessageBuilder
      {
         #region class

         HDTMessage message;

         public Builder()
         {
            message = new HDTMessage();
            Reset();
         }
         
         /// <summary>
         /// Clears the shared message and returns null, so a rejected telegram can end with "return
         /// Reset()".
         /// </summary>
         public IMessage Reset()
         {
            message.Reset();
            return null;
         }
         
         public virtual bool Accepts(string type)
         {
            return 0 == string.Compare(type, HDTMessage.Name, true);
         }
         
         public virtual IMessage Construct(Telegram telegram)
         {
            try
            {
               // The builder's message is not reset here; a sentence whose field 0 is not a
               // number is rejected.
               message.Talker = telegram.Talker;
               if (telegram.OKForNumber(0))
                  message.Heading = new IXMETRA.Heading(telegram.GetNumber(0));
               else
                  return Reset();
               
               // A clone is handed out because the next call changes the same message, so results
               // already returned are not altered by later telegrams.
               return message.Clone();
            }
            catch (Exception)
            {
               return Reset();
            }
         }
         #endregion

      }
      
   }
   
}
