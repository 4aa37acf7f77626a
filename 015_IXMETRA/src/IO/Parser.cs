/*
 * Base for byte-stream decoders. A device feeds byte chunks to Parse, and the subclass classifies
 * each byte through AddSearching, AddGood, AddBad or AddUnknown. Runs of consecutive bytes with
 * the same Mode collect in one buffer and go out as a ParserBlock on BlockOut whenever the mode
 * changes or Flush is called, while decoded objects go separately to MessageOut. The nested
 * Factory describes and creates one kind of parser, and Industry collects factories, loads them by
 * reflection from assemblies, and falls back to the first one registered.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Serialization;
using IXMETRA;

namespace IXMETRA.IO
{
   //----------------------------------------------------------------------------------
   //  Parser ... an object which parses a stream of bytes in ParserBlocks
   //----------------------------------------------------------------------------------
   public abstract class Parser
   {
      /// <summary>
      /// Subscribers receive blocks synchronously on whatever thread calls Parse or EchoOutput.
      /// </summary>
      private ParserBlockHandler blockOut;

      public event ParserBlockHandler BlockOut
      {
         add { blockOut += value; }
         remove { blockOut -= value; }
      }

      public delegate void OnMessage(object message);
      private OnMessage messageOut;

      public event OnMessage MessageOut
      {
         add { messageOut += value; }
         remove { messageOut -= value; }
      }

      private int maxCapacity;
      private Mode mode;
      private List<byte> buffer;

      public Parser() :
            base()
      {
         mode = Mode.Searching;
         buffer = new List<byte>();
         buffer.Capacity = 200;
         maxCapacity = 3400;
      }

      /// <summary>
      /// Flushing first emits pending bytes in their current mode before the mode returns to
      /// Searching; Clear then lets subclasses drop their own state.
      /// </summary>
      public void Reset()
      {
         Flush();
         mode = Mode.Searching;
         Clear();
      }

      /// <summary>
      /// Calling this twice subscribes twice. RemoveFrom can detach with new delegates because
      /// delegates to the same method on the same instance compare equal.
      /// </summary>
      public void ConnectTo(IDevice device)
      {
         device.OnBytes += new BytesHandler(this.Parse);
         device.OnSendBytes += new BytesHandler(this.EchoOutput);
      }
      public void RemoveFrom(IDevice device)
      {
         device.OnBytes -= new BytesHandler(this.Parse);
         device.OnSendBytes -= new BytesHandler(this.EchoOutput);
      }
      /// <summary>
      /// Flushing first puts any pending incoming bytes ahead of the Output block, so block order
      /// follows traffic order. With no subscriber, or bytes not valid, nothing happens and pending
      /// input stays buffered.
      /// </summary>
      public void EchoOutput(Bytes bytes)
      {
         if (blockOut != null && bytes.IsValid)
         {
            Flush();
            ParserBlock block = new ParserBlock(Mode.Output, bytes);
            blockOut(block);
         }
      }

      public int BufferLength { get { return buffer.Count; } }

      public abstract void Parse(Bytes bytes);

      protected virtual void Clear()
      {
      }

      protected void SendMessage(object message)
      {
         if (messageOut != null)
         {
            messageOut(message);
         }
      }

      protected bool IsSearching() { return mode == Mode.Searching; }

      protected void AddSearching(byte _byte) { AddByte(Mode.Searching, _byte); }
      protected void AddGood(byte _byte) { AddByte(Mode.Good, _byte); }
      protected void AddBad(byte _byte) { AddByte(Mode.Bad, _byte); }
      protected void AddUnknown(byte _byte) { AddByte(Mode.Unknown, _byte); }

      protected void AddMessage(byte _byte)
      {
         //No message string, all handled at higher level
         AddGood(_byte);
      }
      /// <summary>
      /// The byte joins the Good run and is flushed, so the Message block directly follows the
      /// block that ends with that byte. It carries message plus CRLF; an empty message emits no
      /// Message block.
      /// </summary>
      protected void AddMessage(byte _byte, string message)
      {
         AddGood(_byte);

         Flush();
         if (blockOut != null && message.Length > 0)
         {
            Bytes bytes = new Bytes();
            bytes.Add(message);
            bytes.Add("\r\n");
            ParserBlock block = new ParserBlock(Mode.Message, bytes);
            blockOut(block);
         }
      }

      protected void AddByte(Mode newMode, byte _byte)
      {
         if (mode != newMode)
         {
            Flush();
         }
         // Capacity doubling stops only after it passes maxCapacity: 200, 400, 800, 1600, 3200,
         // then 6400. Beyond that List grows on its own, so buffer length has no cap.
         int cap = buffer.Capacity;
         if (cap < maxCapacity)
         {
            if (buffer.Count == cap)
            {
               buffer.Capacity = cap * 2;
            }
         }
         mode = newMode;
         buffer.Add(_byte);
      }

      /// <summary>
      /// The buffer is cleared even when no one subscribes, so bytes parsed while nothing listens
      /// are dropped.
      /// </summary>
      protected void Flush()
      {
         if (buffer.Count > 0)
         {
            if (blockOut != null)
            {
               Bytes bytes = new Bytes();
               bytes.Add(buffer);
               ParserBlock block = new ParserBlock(mode, bytes);
               blockOut(block);
            }
            buffer.Clear();
         }
      }


      public abstract class Factory
      {
         string name;
         string desc;
         Activity.Group activity;

         /// <summary>
         /// Returns the type of parser this factory builds, not the factory's own type; Industry's
         /// Find and Create compare against it.
         /// </summary>
         public abstract Type GetType();

         public string Name { get { return name; } }
         public string Description { get { return desc; } }
         public override string ToString() { return name; }

         public abstract Parser CreateParser();


         public Factory(string _name, string _desc)
         {
            name = _name;
            desc = _desc;
            activity = new Activity.Group();
         }

         public void AddActivity(Activity _activity)
         {
            activity.Add(_activity);
         }
         public ToolStripMenuItem CreateMenu(string title, Activity.Group.Link link)
         {
            return activity.CreateMenu(title, link);
         }
      }
      // Factory

      public class Industry
      {
         List<Parser.Factory> factory;

         public Industry()
         {
            factory = new List<Factory>();
         }

         public void Add(Parser.Factory _factory)
         {
            factory.Add(_factory);
         }

         /// <summary>
         /// First tries LoadFile for a full path, then Load for an assembly name, swallowing each
         /// failure. Every exported class deriving from Parser.Factory that has a public
         /// parameterless constructor is instantiated and added. A type whose construction throws,
         /// such as an abstract one, is skipped.
         /// </summary>
         public void LoadFrom(string assemblyPath)
         {
            System.Reflection.Assembly assembly = null;

            try
            {
               // Absolute path?
               assembly = System.Reflection.Assembly.LoadFile(assemblyPath);
            }
            catch (System.Exception)
            {
               // Relative path?
            }

            if (assembly == null)
            {
               try
               {
                  assembly = System.Reflection.Assembly.Load(assemblyPath);
               }
               catch (System.Exception)
               { }
            }

            if (assembly != null)
            {
               Type[] types = assembly.GetExportedTypes();

               foreach (Type factoryType in types)
               {
                  if (factoryType.IsClass)
                  {
                     if (factoryType.IsSubclassOf(typeof(Parser.Factory)))
                     {
                        try
                        {
                           System.Reflection.ConstructorInfo constructor = factoryType.GetConstructor(Type.EmptyTypes);
                           if (constructor != null)
                           {
                              Object[] args = new Object[0];
                              Object obj = constructor.Invoke(args);
                              if (obj != null)
                              {
                                 Parser.Factory factoryObj = (Parser.Factory)obj; ;
                                 Add(factoryObj);
                              }
                           }
                        }
                        catch (System.Exception)
                        {
                        }
                     }
                  }
               }
            }
         }

         public int Count { get { return factory.Count; } }

         /// <summary>
         /// This is the first factory added; reading it while the list is empty throws from the
         /// List indexer.
         /// </summary>
         public Parser.Factory DefaultParser { get { return factory[0]; } }

         public Parser.Factory this[int i] { get { return factory[i]; } }

         /// <summary>
         /// Returns the first match in the order factories were added, or null for a null or
         /// unknown parser.
         /// </summary>
         public Parser.Factory Find(Parser parser)
         {
            if (parser != null)
            {
               Type type = parser.GetType();
               foreach (Parser.Factory f in factory)
               {
                  if (f.GetType() == type)
                  {
                     return f;
                  }
               }
            }
            return null;
         }

         /// <summary>
         /// The GUID compared is that of the parser type from GetType. A malformed string is caught
         /// inside, so it yields null.
         /// </summary>
         public Parser.Factory Find(string guid)
         {
            try
            {
               Guid gd = new Guid(guid);
               foreach (Parser.Factory f in factory)
               {
                  if (f.GetType().GUID == gd)
                  {
                     return f;
                  }
               }
            }
            catch (System.Exception)
            { }

            return null;
         }

         /// <summary>
         /// An unmatched type falls back to the first factory, so null comes back only when none
         /// are registered.
         /// </summary>
         public Parser Create(Type type)
         {
            foreach (Parser.Factory f in factory)
            {
               if (f.GetType() == type)
               {
                  return f.CreateParser();
               }
            }
            if (factory.Count > 0)
            {
               return factory[0].CreateParser();
            }

            // Unlikely!
            return null;
         }

         /// <summary>
         /// A malformed or unmatched GUID falls back to the first factory, just as Create(Type)
         /// does.
         /// </summary>
         public Parser Create(string guid)
         {
            try
            {
               Guid gd = new Guid(guid);
               foreach (Parser.Factory f in factory)
               {
                  if (f.GetType().GUID == gd)
                  {
                     return f.CreateParser();
                  }
               }
            }
            catch (System.Exception)
            { }

            if (factory.Count > 0)
            {
               return factory[0].CreateParser();
            }

            // Unlikely!
            return null;
         }
      }
      // Industry

      public enum Mode
      {
         /// <summary>
         /// The first four modes label bytes passed through AddByte; Message and Output are set
         /// only by AddMessage and EchoOutput.
         /// </summary>
         Searching
         , Good
         , Bad
         , Unknown
         , Message
         , Output
         , Text
      }
   }
}
