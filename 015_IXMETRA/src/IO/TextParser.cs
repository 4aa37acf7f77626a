/*
 * Line decoder for printable ASCII. Bytes before a start byte are tagged Searching; from the start
 * byte on, accepted characters collect in a StringBuilder and are tagged Unknown until a line feed
 * ends the line. At the line feed, ValidateText decides whether the line becomes a Message block
 * plus a MessageOut object from GetMessage, or a Bad byte. Subclasses change what counts as a
 * start byte, an accepted byte or a valid line, and what object is sent, through the virtual
 * hooks. Reset after each line empties the builder through the Clear override.
 */
using System;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

namespace IXMETRA.IO
{
   //----------------------------------------------------------------------------------
   //  TextParser
   //----------------------------------------------------------------------------------
   public class TextParser : Parser
   {
      /// <summary>
      /// maxLen limits the characters held per line, start byte included; msStart holds the age of
      /// the current line's start byte.
      /// </summary>
      int maxLen;
      double msStart;
      StringBuilder builder;

      public TextParser() : 
            base()
      {
         maxLen = 200;
         builder = new StringBuilder(maxLen);
      }

      public TextParser(int _maxLen) : 
            base()
      {
         maxLen = _maxLen;
         builder = new StringBuilder(maxLen);
      }

      protected override void Clear()
      {
         builder.Length = 0;
      }

      public void ParseLine(string text)
      {
         Bytes bytes = new Bytes(text + "\r\n");
         Parse(bytes);
      }

      public override void Parse(Bytes bytes)
      {
         // Wraps the chunk with the current Timer.AgeMS reading; StartMS is later read from it for
         // the start byte.
         TimedInput input = new TimedInput( Timer.AgeMS, bytes);
         Parse(input);
      }
      
      public void Parse(TimedInput input)
      {
         int n = input.Bytes.Length;
         for (int i = 0; i < n; i++)
         {
            byte _byte = input.Bytes[i];

            // Trace of "AB\r\n": A starts the line and is Unknown, B is Unknown, \r is Unknown but
            // kept out of the text, and \n becomes Good with a Message block for "AB".
            if (this.IsSearching())
            {
               if (IsStartByte(_byte))
               {
                  msStart = input.GetByteAge(i);
                  builder.Append((char)_byte);
                  AddUnknown(_byte);
               }
               else
               {
                  AddSearching(_byte);
               }
            }
            else if (IsOKByte(_byte))
            {
               // With maxLen 3, "ABCD" keeps A, B and C, then marks D Bad and drops the line; the
               // bytes that follow are Searching again.
               if (builder.Length < maxLen)
               {
                  builder.Append((char)_byte);
                  AddUnknown(_byte);
               }
               else
               {
                  AddBad(_byte);
                  Reset();
               }
            }
            else if (_byte == '\r')
            {
               AddUnknown(_byte);
            }
            else if (_byte == '\n')
            {
               if (ValidateText())
               {
                  string desc = GetMessageDesc();
                  object message = GetMessage();
                  // GetMessage runs before Reset, since Reset empties the builder it reads. The
                  // Message block goes out before the MessageOut object.
                  AddMessage(_byte, desc);
                  SendMessage(message);
               }
               else
               {
                  AddBad(_byte);
               }
               Reset();
            }
            else
            {
               // Any other control byte aborts the line being built.
               AddBad(_byte);
               Reset();
            }
         }
         Flush();
      }

      public virtual string GetMessageDesc() { return "Decoded Text"; }
      public virtual object GetMessage() { return this.Text; }
      public virtual bool IsStartByte(byte _byte)
      {
         return IsText(_byte);
      }
      public virtual bool IsOKByte(byte _byte)
      {
         return IsText(_byte);
      }

      public virtual bool ValidateText()
      {
         return true;
      }

      public bool IsText(byte _byte)
      {
         // Printable ASCII from space to tilde; tab and bytes above 126 do not count.
         return (_byte >= 32) && (_byte <= 126);
      }

      public int MaxLen 
      {
         get 
         { 
            return maxLen; 
         }

         set 
         { 
            SetMaxLen( value );
         }
      }
      
      private void SetMaxLen( int value )
      {
         if (maxLen != value)
         {
            maxLen = value;
            // Setting a StringBuilder's Capacity below its current Length throws
            // ArgumentOutOfRangeException, so shrinking MaxLen during a longer line fails.
            builder.Capacity = maxLen;
         }
      }

      public string Text { get { return builder.ToString(); } }

      public double StartMS { get { return msStart; } }

      /// <summary>
      /// Replaces the line's content so that a subclass can change what Text and GetMessage return.
      /// </summary>
      protected void ForceText(string text)
      {
         builder.Length = 0;
         builder.Append(text);
      }

      public class Factory : Parser.Factory
      {
         public Factory()
            : base("Text", "Parses into text lines.")
         {
         }

         public override Type GetType() { return typeof(TextParser); }

         public override Parser CreateParser() { return new TextParser(); }
      }
   }
}
