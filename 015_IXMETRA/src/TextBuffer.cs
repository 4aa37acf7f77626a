/*
 * Keeps a rolling list of text lines, at most maxLine long, shared by ident through the static
 * Obtain registry. Add splits text on line feeds, drops a carriage return before each, and appends
 * to the last line while it is still open, so partial writes join into one line. Trim drops the
 * oldest lines past the limit. Write dumps the lines to a file, by default from a thread-pool
 * copy, filling a time-stamped name into a path that contains a brace. Fire and HasTriggered give
 * a countdown that callers poll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace IXMETRA
{
   public class TextBuffer
   {
      /// <summary>
      /// Obtain searches this list, and no code removes buffers from it.
      /// </summary>
      static ArrayList<TextBuffer> buffers = new ArrayList<TextBuffer>();

      int ident;
      int maxLine;
      ArrayList<string> buffer;
      /// <summary>
      /// True means the next text starts a new line; false means the last line is still open for
      /// appending.
      /// </summary>
      bool newLine;
      /// <summary>
      /// Zero means idle; Fire sets it above 1000, and HasTriggered counts it down.
      /// </summary>
      int trigger;

      public TextBuffer(int _ident, int _maxLine)
      {
         ident = _ident;
         maxLine = _maxLine;
         buffer = new ArrayList<string>();
         buffer.List.Capacity = maxLine + 5;
         newLine = true;
         trigger = 0;
      }

      public int Ident { get { return ident; } }

      public void Clear()
      {
         buffer.Clear();
         newLine = true;
         trigger = 0;
      }

      /// <summary>
      /// Walks from the outermost frame down to frame 1, leaving out frame 0, which is this method.
      /// A run of System, Microsoft or unnamed frames collapses. A run of four shows its first
      /// frame bracketed, then "...", then its last frame bracketed, before the next frame. A run
      /// of two shows first and last, and a run of one only its first. A run at the very end shows
      /// only its first.
      /// </summary>
      public void AddStackTrace()
      {
         System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace(false);

         int skipCount = 0;
         string firstLine = String.Empty;

         int frames = trace.FrameCount;
         for(int i = frames-1 ; i>=1  ; i--)
         { 
            System.Diagnostics.StackFrame frame = trace.GetFrame(i);
            System.Reflection.MethodBase method = frame.GetMethod();
            string name = string.Empty;
            string desc = string.Empty;
            bool isSys = true;
            if (method != null)
            {
               Type declType = method.DeclaringType;
               if (declType != null)
               {
                  name = declType.FullName;
               }
               desc = method.ToString();
               if (!string.IsNullOrEmpty(name))
               {
                  int idot = name.IndexOf('.');
                  string topName = (idot < 0) ? name : name.Substring(0, idot);
                  // The top namespace is compared without regard to case.
                  isSys = (string.Compare(topName, "system", true) == 0) || (string.Compare(topName, "microsoft", true) == 0);
               }
            }

            if (isSys)
            {
               firstLine = string.Format("\t[{0,-40} {1}]", name, desc); 
               if (skipCount == 0)
               {
                  AddLine(firstLine);
               }
               skipCount++;
            }
            else
            {
               if (skipCount >= 3)
               {
               AddLine("\t ...");
               }

               if (skipCount >= 2)
               {
                  AddLine(firstLine);
               }
               skipCount = 0;
               AddFormatLine("\t {0,-40} {1}", name, desc);
            }
         }
      }

      public void AddFormat(string format, params object[] data)
      {
         Add(string.Format(format, data));
      }

      public void AddFormatLine(string format, params object[] data)
      {
         AddLine(string.Format(format, data));
      }

      /// <summary>
      /// With a new line pending, Add("ab\r\ncd") stores "ab" and "cd" and leaves "cd" open; a
      /// later Add("ef\n") turns it into "cdef" and closes it.
      /// </summary>
      public void Add(string text)
      {
         int j = 0;
         int i = text.IndexOf('\n');
         while( i >= 0 )
         {
            int k = i-j;
            if (k > 0 && text[i-1] == '\r')
            {
               k--;
            }
            string s = (k > 0) ? text.Substring(j, k) : string.Empty;
            if (newLine)
            {
               buffer.Add(s);
            }
            else
            {
               buffer.Last += s;
            }
            newLine = true;
            j = i + 1;
            i = text.IndexOf('\n', j);
         }

         if (text.Length-j > 0)
         {
            string s = text.Substring(j);
            if (newLine)
            {
               buffer.Add(s);
            }
            else
            {
               buffer.Last += s;
            }
            newLine = false;
         }
         Trim();
      }

      public void AddLine(string text)
      {
         Add(text);
         AddLine();
      }

      /// <summary>
      /// An open line is just closed; otherwise an empty line is added.
      /// </summary>
      public void AddLine()
      {
         if (newLine)
         {
            buffer.Add(string.Empty);
         }
         newLine = true;
         Trim();
      }

      public void Write(string path)
      {
         Write(path, true);
      }

      /// <summary>
      /// A path with '{' is used as a format string whose {0} is the day-time name, so
      /// "log_{0}.txt" becomes "log_" + DayTimeFileNameNow + ".txt". A brace that is not a valid
      /// format item makes string.Format throw FormatException.
      /// </summary>
      public void Write(string path, bool inThreadPool)
      {
         int k = path.IndexOf('{');
         if (k >= 0)
         {
            path = string.Format(path, DayTimeFileNameNow);
         }

         if (inThreadPool)
         {
            // The copy shields the write from later Adds. The path rides as the last element
            // because QueueUserWorkItem passes a single state object.
            List<string> objects = new List<string>(buffer);
            objects.Add(path);
            System.Threading.ThreadPool.QueueUserWorkItem(WriteFile, objects);
         }
         else
         {
            foreach (string line in buffer)
            {
               QuickFile.WriteLine(path, line, false);
            }
            QuickFile.Close(path);
         }
      }

      /// <summary>
      /// Takes the path off the end of the list. Fewer than two entries means no lines, so an empty
      /// buffer writes nothing on this path.
      /// </summary>
      private static void WriteFile(object obj)
      {
         List<string> objects = obj as List<string>;
         if (objects == null)
         {
            return;
         }
         int n = objects.Count;
         if (n < 2)
         {
            return;
         }

         string path = objects[n - 1];
         objects.RemoveAt(n - 1);
         foreach (string line in objects)
         {
            QuickFile.WriteLine(path, line, false);
         }
         QuickFile.Close(path);
      }

      public static string DayTimeFileNameNow { get { return DayTimeFileName(DateTime.Now); } }
      /// <summary>
      /// The day is padded to three digits and the time is written as HHMMSS: day 45 at 13:05:09
      /// gives "045_130509".
      /// </summary>
      public static string DayTimeFileName(DateTime time)
      {
         Date now = new Date(time);
         return string.Format("{0:000}_{1:00}{2:00}{3:00}", now.GetDayOfYear(), time.Hour, time.Minute, time.Second );
      }

      /// <summary>
      /// A negative maxLine disables the limit, and zero keeps no lines. The oldest lines go first.
      /// </summary>
      void Trim()
      {
         while(maxLine >= 0 && buffer.Count > maxLine)
         {
            buffer.List.RemoveAt(0);
         }   
      }

      /// <summary>
      /// With waitCount 2, HasTriggered reads false and then true. With 0 or 1 it is true on the
      /// first read, and after it fires it reads false until Fire is called again.
      /// </summary>
      public void Fire( int waitCount )
      {
         trigger = 1000+waitCount;
      }

      public bool HasTriggered
      {
         get
         {
            if (trigger == 0)
               return false;
            if (--trigger>1000)
               return false;
            trigger = 0;
            return true;
         }
      }

      public IArray<string> Text {get{return buffer;}}

      /// <summary>
      /// Returns an existing buffer with that ident whatever maxLine is passed, so the first
      /// caller's limit stands; otherwise it creates a buffer and registers it.
      /// </summary>
      public static TextBuffer Obtain(int ident, int maxLine)
      {
         foreach (TextBuffer t in buffers)
         {
            if (t.Ident == ident)
            {
               return t;
            }
         }
         return buffers.Add(new TextBuffer(ident, maxLine));
      }
   }
}
