namespace Dravonix.LBandDecoder {
  using System;
  using System.Text;

  using IXMETRA.IO;

  /// <summary>
  /// Builds messages one byte at a time. Messages end at CRLF, at an SBF block's length, or at the
  /// prompt terminator in XML and beam table modes.
  /// </summary>
  public class Decoder {

    public enum Status {
      Searching,
      Reading,
      Corrupt,
      NewMessage,
      XMLMessage,
      MessageStart
      };

    public Decoder() {
      messageData = new Bytes();
      messageData.Capacity = 300;
      message = new Message();
      Reset();
      }

    public void Reset() {
      message.Reset();
      this.Clear();
      }

    public void Clear() {
      // The finished bytes are kept for GetData before the buffer is emptied.
      oldData = this.messageData.Clone();
      messageData.Empty();
      terminatorCount = 0;
      messageLength = null;
      mode = Mode.Normal;
      }

    private Status NewMessage() {
      message.SetFromDecoder(messageData);
      // Returns before Clear so the XML text stays in messageData and keeps growing until the
      // prompt ends it.
      if (message.IsXML) {
        return Status.XMLMessage;
      }
      this.Clear();
      if (this.message.IsMessageStart) {
        return Status.MessageStart;
      }
      if (message.IsValid == false) {
        return Status.Corrupt;
        }
      return Status.NewMessage;
      }

    private Status NewXMLMessage() {
      message.SetFromXML(messageData.DirectString());
      this.Clear();
      if (message.IsValid == false) {
        return Status.Corrupt;
        }
      return Status.NewMessage;
      }

    private int headerLength = 8;

    public Status AddByte(byte b) {
      messageData.Add(b);

      char c = (char)b;

      // Matches the prompt "SER1>" one character at a time. Index 3 accepts any digit, so "SER2>"
      // and others match as well.
      if ((terminatorCount == 3 && c >= '0' && c <= '9') || c == Terminator[terminatorCount]) {
        int terminatorLength = Terminator.Length;
        if (++terminatorCount == terminatorLength) {

          if (mode == Mode.XML) {
            // The prompt is cut off so only the XML or beam table text is parsed.
            messageData.ShortenBy(terminatorLength);
            return NewXMLMessage();
            }

          if (mode == Mode.Normal &&  this.gettingBeamTable) {
            messageData.ShortenBy(terminatorLength);
            this.gettingBeamTable = false;
            return this.NewMessage();
          }

          // A prompt outside XML or beam table mode ends no message, so the bytes are dropped.
          Clear();
          return Status.Searching;
          }

        // here when we have found the terminater with more bytes to come.
        return Status.Reading;
        }

      // it's the wrong character so reset the terminatorCount accordingly.
      terminatorCount = 0;

      // Always true, so this test never blocks the CRLF check below.
      bool isInternalTerminator = true;

      if (mode == Mode.Normal && this.gettingBeamTable == false && messageData.Length > 2) {
        // CRLF ends a text line. The beam table spans many lines, so while gettingBeamTable is
        // set, lines are collected until the prompt.
        if (isInternalTerminator && c == '\n' && messageData[this.messageData.Length-2] == 13) {
          String msg = this.messageData.DirectString().ToLower();
          if (msg.Contains("lstlbandbeams")) {
            // the beginning of the beam table
            this.aboutToGetBeamTable = true;
            // The listing header line is thrown away. The table itself starts with the next
            // "lbandbeams" line.
            this.Clear();
          }
          else if (msg.Contains("lbandbeams") && this.aboutToGetBeamTable) {
            // here the beginning of the beam table when we are positioned or no fixed position is shown.
            // this is actually the beginning of the first message of the table.
            this.aboutToGetBeamTable = false;
            this.gettingBeamTable = true;
          }
          else {
            Status stat = NewMessage();
            if (stat == Status.XMLMessage) {
              mode = Mode.XML;
              }
            else {
              return stat;
              }
          }
          return Status.Reading;
        }
        string message = this.messageData.DirectString();
        // SBF blocks have no CRLF framing, so a block is cut once the header's length has arrived.
        int synchAt = message.IndexOf("$@");
        if (synchAt > -1) { // found SBF synch
          if (this.messageData.Length > this.headerLength) {
            if (synchAt > 0) {
              this.messageData.RemoveFront(synchAt);
              }
            // The length is read once per block and kept until the whole block is in, then reset
            // to null for the next one.
            if (this.messageLength.HasValue == false && this.messageData.Length >= this.headerLength) {
              using (Message.SBFReader reader = new Message.SBFReader(this.messageData)) {
                this.messageLength = this.GetLengthFromHeader(reader);
                }
              }

            if (this.messageLength.HasValue && this.messageData.Length >= this.messageLength.Value) {
              Status stat = NewMessage();
              this.messageLength = null;
              if (stat == Status.XMLMessage) {
                mode = Mode.XML;
                }
              else {
                return stat;
                }
              }
            }
          }
        }

      return Status.Reading;
      }

    /// <summary>
    /// Expects to find: synch (2byte), crc, id, length - after synch
    /// </summary>
    private int? GetLengthFromHeader(Message.SBFReader reader) {
      // Returns null when the header is not all present yet. The read then throws and the catch
      // leaves produce unset.
      int? produce = null;
      try {
        bool foundSynch = false;
        while (foundSynch == false) {
          byte s1 = reader.ReadByte();
          if (s1 == 36) {
            s1 = reader.ReadByte();
            if (s1 == 64) {
              foundSynch = true;
              }
            }
          }
        if (foundSynch == true) {
          reader.ReadUShort(); // crc
          reader.ReadUInt16(); // id
          produce = reader.ReadUInt16(); // length
          }
        }
      catch (Exception) {
        }
      return produce;
      }

    /// <summary>
    /// The new message decoded.
    /// </summary>
    /// <returns>The current Message</returns>
    public Message GetMessage() {
      return message;
      }

    /// <summary>
    /// The most recent data retrieved delmited by message markers.
    /// </summary>
    /// <returns>Data as received.</returns>
    public Bytes GetData() {
      return this.oldData;
      }

    #region Private...

    static Decoder() {
      // The receiver prompt. Index 3 is matched as any digit in AddByte.
      Terminator = new char[]{'S','E','R','1','>' };
      }

    private enum Mode {Normal, XML};

    private int? messageLength;

    bool aboutToGetBeamTable;
    bool gettingBeamTable;

    // Bytes received going into the decoder.
    private Bytes messageData;

    // When a message is complete we move it to the message for processing.
   private Message message;

    private int terminatorCount = 0;
    private Mode mode;
    private static char[] Terminator;

    private Bytes oldData;

    #endregion Private...
    }
}
