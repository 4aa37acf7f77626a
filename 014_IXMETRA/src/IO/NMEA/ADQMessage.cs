/*
 * Models a sentence carrying a talker, a query-or-answer flag and one integer, and converts it to
 * and from a Telegram. SetRequest and SetResponse are the only ways to mark a message valid.
 * CreateTelegram writes the flag as field 0 ("Q" or "S") and the integer as field 1. The nested
 * Builder keeps one reusable message, refills it from each incoming telegram and hands out a
 * clone, so callers never hold the builder's own instance. Equality compares talker, validity,
 * request flag and value.
 */
using System;

namespace IXMETRA.IO.NMEA
{
   public class ADQMessage : IMessage
   {
      string talker;
      bool isValid;
      bool isRequest;
      int quizValue;

      public ADQMessage()
      {
         Reset();
      }

      public ADQMessage(ADQMessage message)
      {
         Talker = message.Talker;
         isValid = message.IsValid;
         isRequest = message.IsRequest;
         quizValue = message.Value;
      }

      public static bool operator ==(ADQMessage msg1, ADQMessage msg2)
      {
         // The reference check also makes two nulls equal; after it, a single null makes the pair
         // unequal.
         if (object.ReferenceEquals(msg1, msg2)) return true;
         if (object.ReferenceEquals(msg1, null) || object.ReferenceEquals(msg2, null)) return false;
         if (msg1.Talker != msg2.Talker ) return false;
         if (msg1.IsValid != msg2.IsValid ) return false;
         if (msg1.IsRequest != msg2.IsRequest ) return false;
         if (msg1.Value != msg2.Value ) return false;
         return true;
      }

      public static bool operator !=(ADQMessage msg1, ADQMessage msg2)
      {
         if (object.ReferenceEquals(msg1, msg2)) return false;
         if (object.ReferenceEquals(msg1, null) || object.ReferenceEquals(msg2, null)) return true;
         if (msg1.Talker != msg2.Talker ) return true;
         if (msg1.IsValid != msg2.IsValid ) return true;
         if (msg1.IsRequest != msg2.IsRequest ) return true;
         if (msg1.Value != msg2.Value ) return true;
         return false;
      }

      public override bool Equals(object obj)
      {
         if (object.ReferenceEquals(obj, this)) return true;

         var message = obj as ADQMessage;
         if (object.ReferenceEquals(message, null)) return false;

         return message == this;
      }

      public override int GetHashCode()
      {
         // Only talker and value feed the hash, and messages equal under == agree on both, so
         // equal messages hash alike.
         return talker.GetHashCode() ^ quizValue.GetHashCode();
      }

      public ADQMessage Clone()
      {
         return new ADQMessage(this);
      }
      
      public void Reset()
      {
         Talker = string.Empty;
         quizValue = 0;
         isValid = isRequest = false;
      }

      public virtual string Talker
      {
         get { return talker; }
         set { talker = value; }
      }
      
      public int Value
      {
         get { return quizValue; }
         set { quizValue = value; }
      }
      
      public void SetRequest(int value) { quizValue = value; isRequest = true; isValid = true; }
      public void SetResponse(int value) { quizValue = value; isRequest = false; isValid = true; }

      public bool IsRequest { get { return isRequest; } }
      public bool IsValid { get { return isValid; } }
      
      public static string Name = "ADQ";

      public virtual string Type
      {
         get { return Name; }
      }
      
      public virtual Telegram CreateTelegram()
      {
         var telegram = new Telegram(Type, Talker, string.Empty);
         
         // A message never set through SetRequest has isRequest false and is therefore written as
         // "S".
         string request = isRequest ? "Q" : "S";
         telegram.AddItem( request );
         telegram.AddItem( quizValue.ToString() );
         return telegram;
      }

      public class Builder : IMessageBuilder
      {
         #region
         
         ADQMessage message;

         public Builder()
         {
            message = new ADQMessage();
            Reset();
         }
         
         /// <summary>
         /// Clears the shared message and returns null, so Construct can reject a telegram with a
         /// single "return Reset()".
         /// </summary>
         public IMessage Reset()
         {
            message.Reset();
            return null;
         }
         
         public virtual bool Accepts(string type)
         {
            return 0 == string.Compare(type, ADQMessage.Name, true);
         }
         
         public virtual IMessage Construct(Telegram telegram)
         {
            try
            {
               message.Reset();
               message.Talker = telegram.Talker;
               
               // Field 1 must parse as an integer and field 0 must be text. "Q" makes a request
               // and "S" a response; for example, fields Q,5 give a request of 5. Any other text
               // in field 0 yields null.
               if ( telegram.OKForInteger(1) )
               {
                  int number = telegram.GetInteger(1);
                  if ( telegram.OKForText(0) )
                  {
                     var query = telegram.GetText(0);
                     if ( "Q" == query )
                        message.SetRequest(number);
                     else if ( "S" == query )
                        message.SetResponse(number);
                     else
                        return Reset();
                     
                     // A clone is returned because the builder's message is reset and refilled on
                     // the next call.
                     return message.Clone();
                  }
               }
            }
            catch (Exception)
            {
            }
            // Reached when either field check fails or a telegram accessor throws; the exception
            // is swallowed and null is returned.
            return Reset();
         }
         #endregion

      }
      
   }
   
}
