/*
 * Shows the contents of a binary log file as plain text lines painted in a Windows Forms control.
 * Setting Path calls ReadFile, which scans the file message by message with ALFMessage and turns
 * each header and body into text lines in the contents list. Control messages are decoded by the
 * Read* helpers according to their type, and other messages are shown as their first bytes.
 * OnPaint then draws those lines and resizes the control to fit them, so a scrolling parent can
 * show the whole text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using IXMETRA;
using IXMETRA.IO;
using System.IO;
using System.Drawing;

namespace Lorlerix.Logger
{
    /// <summary>
    /// The winform control used to view error logger messages
    /// </summary>
    public partial class LogFileControl : Control
    {
        /// <summary>
        /// The raw path as last set, returned by Path even when the file could not be read.
        /// </summary>
        private string path;
        /// <summary>
        /// The text lines to draw, rebuilt by each ReadFile; null until the first path is set.
        /// </summary>
        private List<string> contents;

        /// <summary>
        /// Constructor
        /// </summary>
        public LogFileControl()
        {
            InitializeComponent();
            path = string.Empty;
        }

        /// <summary>
        /// Redraw the log files when paint event occurs.
        /// </summary>
        /// <param name="pe"></param>
        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
            // Nothing has been read yet, so only the background is painted.
            if (contents == null) return;
            Graphics g = pe.Graphics;
            // Lines are stacked one font height apart, starting at the top-left corner.
            int lineSkip = this.Font.Height;
            int xPos = 0;
            int yPos = 0;
            int totalLines = contents.Count;
            // Drawing stops at 5000 lines; for example, 5200 lines draw 5000 and then a note "And
            // another 200 lines of this...".
            if (totalLines > 5000) totalLines = 5000;
            for (int i = 0; i < totalLines; i++)
            {
                string s = contents[i];
                g.DrawString(s, this.Font, Brushes.Black, xPos, yPos);
                yPos += lineSkip;
            }
            if (totalLines < contents.Count)
            {
                g.DrawString(string.Format("    And another {0} lines of this...", contents.Count - totalLines), this.Font, Brushes.Black, xPos, yPos);
                yPos += lineSkip;
            }
            // Height becomes the total drawn height, e.g. 10 lines at font height 13 gives 130,
            // and the width is kept, so a parent with AutoScroll gets a matching scroll range.
            Size = new Size(Width, yPos);
        }

        /// <summary>
        /// The path of the log file to view.
        /// </summary>
        public string Path
        {
            get { return path; }
            // Assigning the property rereads the file immediately.
            set { SetPath(value); }
        }

        /// <summary>
        /// Set the log file path and redraw results.
        /// </summary>
        /// <param name="value"></param>
        public void SetPath(string value)
        {
            path = value;
            // Both exits of ReadFile return true, so the control repaints after every read,
            // including one that stopped on an error whose text is now in contents.
            if (!ReadFile(Path)) return;
            this.Invalidate();
        }

        /// <summary>
        /// Read a logger file and format the output.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool ReadFile(string path)
        {
            // Each read starts a fresh list with three title lines, so earlier output is
            // discarded.
            contents = new List<string>();
            contents.Add("Log File Contents");
            contents.Add(path);
            contents.Add(string.Empty);
            FileStream stream = null;
            try
            {
                // FileShare.Read lets other readers open the file too; if another handle is
                // writing, opening throws and the catch below records the message.
                stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                // The length is taken once, so bytes appended during the scan are not read.
                long available = stream.Length;

                // Loops message by message until the position reaches the length captured at open.
                while (stream.Position < available)
                {
                    ALFMessage.HeaderInfo info = new ALFMessage.HeaderInfo();
                    if (!ALFMessage.ReadHeader(stream, ref info))
                    {
                        // A header that does not parse is skipped by stepping one byte past
                        // wherever the failed read left the stream, scanning forward until a
                        // header is found.
                        stream.Position++;
                        continue;
                    }

                    // Calculate the timestamp of this message
                    DateTime timestamp = info.CalcTime(DateTime.Now);
                    contents.Add("**Header**");
                    // The stream position after the header, which is the offset where the body
                    // starts.
                    contents.Add("Byte Count = " + stream.Position);
                    contents.Add("Time Stamp = " + timestamp.TimeOfDay.ToString());
                    contents.Add("Handle = " + info.Handle);
                    contents.Add("Length = " + info.Length);

                    ALFMessage message = new ALFMessage();
                    // If the body cannot be read, only the header lines and the separator are
                    // written for this message.
                    if (message.ReadBody(stream, info))
                    {
                        contents.Add("**Body**");
                        contents.Add("Byte Count = " + stream.Position);
                        contents.Add("Body");

                        BytesReader mstream = new BytesReader(message.Data);
                        // The body bytes are decoded in PC byte order by the helpers below.
                        OrderedBinaryReader reader = new OrderedBinaryReader(mstream, ByteOrder.PC);

                        // Control message?
                        if (info.Handle == ALFMessage.ControlID)
                        {
                            // Read the control message id
                            try
                            {
                                // The first Int16 of a control body selects its type; the rest of
                                // the body is passed to the matching helper.
                                ALFHeader.ControlType id = (ALFHeader.ControlType)reader.ReadInt16();
                                contents.Add("\tID = " + id + " (" + (int)id + ")");

                                // Look on table for the next action
                                switch (id)
                                {
                                    case ALFHeader.ControlType.State:
                                        ReadState(reader);
                                        break;
                                    case ALFHeader.ControlType.Name:
                                        ReadName(reader);
                                        break;
                                    case ALFHeader.ControlType.Change:
                                        ReadChange(reader);
                                        break;
                                    case ALFHeader.ControlType.Size:
                                        ReadSize(reader);
                                        break;
                                    case ALFHeader.ControlType.Version:
                                        ReadVersion(reader);
                                        break;
                                    // These control types add no lines beyond their ID.
                                    case ALFHeader.ControlType.Unknown:
                                        break;
                                    case ALFHeader.ControlType.Demo:
                                        break;
                                    case ALFHeader.ControlType.Ping:
                                        break;
                                    default:
                                        // Values that match none of the named control types.
                                        contents.Add("\tError Unknown ID");
                                        break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception from a helper, such as a failed stream set read,
                                // ends only this message's decoding; the scan continues with the
                                // next message.
                                contents.Add("Error Parsing Body");
                                contents.Add(ex.Message);
                            }
                        }
                        else
                        {
                            // Save the start of the message
                            StringBuilder line1 = new StringBuilder();
                            StringBuilder line2 = new StringBuilder();

                            // Read the data array
                            int narray = message.Data.Length;
                            // Only the first 20 bytes are shown, on one line as decimal values and
                            // on the next as characters, e.g. bytes 72, 105 give "72, 105" and
                            // "Hi".
                            if (narray > 20) narray = 20;
                            for (int i = 0; i < narray; i++)
                            {
                                byte item = reader.ReadByte();
                                line1.Append((int)item);
                                line1.Append(", ");
                                line2.Append((char)item);
                            }
                            // This drops the trailing ", ". A record of zero bytes gives an empty line.
                            contents.Add("\t" + line1.ToString().Substring(0, Math.Max(0, line1.Length - 2)));
                            contents.Add("\t" + line2.ToString());
                        }
                    }
                    contents.Add(string.Empty);
                    contents.Add("_____________________________________________");
                    contents.Add(string.Empty);
                }
            }
            catch (Exception ex)
            {
                // Any other exception ends the scan; the lines gathered so far stay in contents,
                // followed by the error text.
                contents.Add("Error Parsing File");
                contents.Add(ex.Message);
                return true;
            }
            finally
            {
                // Runs on both normal and error exits, so the file handle is released either way.
                if (stream != null) stream.Close();
            }
            return true;
        }

        /// <summary>
        /// Read and format the state record
        /// </summary>
        /// <param name="reader"></param>
        private void ReadState(BinaryReader reader)
        {
            // The first Int32 of a state record is read and discarded to reach the time field.
            reader.ReadInt32();
            double local = reader.ReadDouble();
            ALFStreamSet set = new ALFStreamSet();
            // A failed read throws so that ReadFile's inner catch records "Error Parsing Body".
            if (!set.ReadFrom(reader))
                throw new Exception("Unable to Read Stream Set");

            int mult = set.Count;
            // The double is taken as seconds, e.g. 3661.5 prints as 01:01:01.5000000.
            contents.Add("\t" + TimeSpan.FromSeconds(local).ToString());
            contents.Add("\tNmr Stream = " + mult);

            for (int i = 0; i < mult; i++)
            {
                ALFStream stream = set[i];
                contents.Add("\t\tHandle = " + stream.Handle);
                contents.Add("\t\tData Type = " + stream.DataType.Name);
                contents.Add("\t\tComp Type = " + stream.CompType.Name);
                contents.Add("\t\tData Ident = " + stream.DataType.Ident);
                contents.Add("\t\tComp Ident = " + stream.CompType.Ident);
                contents.Add("\t\tIndex = " + stream.CompIndex.Print());
                contents.Add("\t\tName = " + stream.CompName);
                contents.Add(string.Empty);
            }
        }

        /// <summary>
        /// Read and format the name record
        /// </summary>
        /// <param name="reader"></param>
        private void ReadName(BinaryReader reader)
        {
            string name = reader.ReadString();
            name = name.Trim();
            // After trimming, one leading backslash is dropped, e.g. " \abc " becomes "abc"; the
            // length check keeps an empty name from being indexed.
            if (name.Length > 0 && name[0] == '\\')
                name = name.Substring(1);

            contents.Add("\t" + name);
        }

        /// <summary>
        /// Read and format the version record
        /// </summary>
        /// <param name="reader"></param>
        private void ReadVersion(BinaryReader reader)
        {
            ALFVersion version = new ALFVersion();
            // If the version cannot be read, no lines are added for it.
            if (!version.ReadFrom(reader)) return;

            contents.Add("\tName = " + version.Name);
            contents.Add("\tVersion = " + version.Version);
            contents.Add("\tType = " + version.Type);
            contents.Add("\tBuild = " + version.Build);
            contents.Add("\tInternal = " + version.InternalID);
            contents.Add("\tDate = " + version.BuildDate.Print());
        }

        /// <summary>
        /// Read and format the size record
        /// </summary>
        /// <param name="reader"></param>
        private void ReadSize(BinaryReader reader)
        {
            int nmr = reader.ReadInt32();
            int end = reader.ReadInt32();
            double time = reader.ReadDouble();
            // The end value is turned into a Date for printing; the double is printed as a time of
            // seconds.
            Date etime = new Date(end);
            contents.Add("\tNmr Record = " + nmr);
            contents.Add("\tEndTime = " + etime.Print() + " " + TimeSpan.FromSeconds(time).ToString());
        }

        /// <summary>
        /// Read and format the change record
        /// </summary>
        /// <param name="reader"></param>
        private void ReadChange(BinaryReader reader)
        {
            int offset = reader.ReadInt32();
            contents.Add("\tOffset = " + offset);
        }
    }
}
