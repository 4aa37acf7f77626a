/*
 * Turns one unit of received receiver data into a typed message, and builds outgoing commands.
 * SetFromDecoder splits comma-separated text into a type and its parameters, or, when the type
 * starts with "$@", parses the bytes as a run of SBF binary blocks. SetFromXML loads an XML reply
 * instead. Both begin with Reset, so a single instance can be reused for each message. The type is
 * matched against a static list of suffixes that Register fills, so registration must happen
 * before parsing. IsValid then combines the resulting ident, XML document and SBF blocks.
 */
namespace Dravonix.LBandDecoder {
  using System;
  using System.Collections.Generic;
  using System.Text;
  using System.Text.RegularExpressions;
  using System.Xml;

  using IXMETRA.IO;

  /// <summary>
  /// Short for Message, this is a container (and modifier) of any message from the Decoder.
  /// </summary>
  public class Message : ILBandMessage {

    #region Nested Types...

    /// <summary>
    /// Reads fields one after another from the start of the given bytes through an
    /// OrderedBinaryReader, so callers must read in the block's layout order. Dispose closes the
    /// reader, and calling it again does nothing.
    /// </summary>
    public class SBFReader : IDisposable {

      public SBFReader(Bytes buffer) {
        reader = new OrderedBinaryReader(new BytesReader(buffer));
      }

      public SBFReader(SBFBlock sbf) {
        reader = new OrderedBinaryReader(new BytesReader(sbf.Data));
      }

      public byte ReadByte() {
        return reader.ReadByte();
      }

      private OrderedBinaryReader reader;

      public ushort ReadUShort() {
        return reader.ReadUShort();
      }

      public ushort ReadUInt16() {
        return reader.ReadUInt16();
      }

      public uint ReadULong() {
        return reader.ReadULong();
      }

      public float ReadFloat() {
        return reader.ReadSingle();
      }

      public short ReadShort() {
        return reader.ReadInt16();
      }

      /// <summary>
      /// Dispose of me.
      /// </summary>
      public void Dispose() {
        if (reader == null) {
          return;
        }
        this.reader.Close();
        this.reader = null;
      }
    }

    /// <summary>
    /// Parses one SBF block from the front of a buffer. The header is two synch bytes (36, 64),
    /// crc, an id word, length, tow and wnc. The id word splits into a 13-bit block number and a
    /// 3-bit revision: 0x306A gives block 4202, revision 1.
    /// </summary>
    public class SBFBlock {
      private ushort crc;
      private int blockNumber;
      private int blockRevision;
      private int length;
      private uint tow;
      private int wnc;
      private Bytes data;
      private bool crcOK;
      private bool isValid;

      public SBFBlock(Bytes buffer) {
        this.crcOK = false;
        this.isValid = false;
        try {
          this.BytesConsumed = 0;
          SBFReader reader = new SBFReader(buffer);
          int bufferLength = buffer.Length;
          // An empty buffer leaves the block invalid with BytesConsumed at 0, which ends the
          // parsing loop in SetFromDecoder.
          if (bufferLength < 1) {
            return;
          }
          if (reader.ReadByte() != 36 || reader.ReadByte() != 64) {
            return;
          }
          this.crc = reader.ReadUShort();
          uint word = reader.ReadUInt16();
          this.blockNumber = (int)word & 0x1fff;
          this.blockRevision = (int)((word >> 13) & 0x7);
          this.length = reader.ReadUInt16();
          this.tow = reader.ReadULong();
          this.wnc = reader.ReadUShort();
          // Data keeps the whole block from the synch bytes onward, so the length field counts the
          // header too, and readers built on Data have to skip the header first.
          this.data = buffer.SubBytes(0, this.length);
          this.BytesConsumed += this.length;
          this.crcOK = this.ChecksumOK();
          this.isValid = this.crcOK;
        }
        catch (Exception e) {
          System.Diagnostics.Trace.WriteLine("LBR1 CTRL - error decoding SBF: " + e.Message);
        }
      }

      public int BlockNumber {
        get { return blockNumber; }
      }

      public int BlockRevision {
        get { return blockRevision; }
      }

      public Bytes Data {
        get { return data; }
      }

      public bool IsValid {
        get { return isValid; }
      }

      public int BytesConsumed { get; private set; }

      private bool ChecksumOK() {
        try {
          System.Diagnostics.Trace.WriteLine(CRC.StdCCITTNonReverse.Calculate(data, 4, -1).ToString() + Environment.NewLine);
          // The CRC covers Data from offset 4, which skips the synch bytes and the crc field
          // itself, up to the declared length. Any exception counts as a mismatch.
          return CRC.StdCCITTNonReverse.Calculate(data, 4, this.length) == this.crc;
        }
        catch (Exception) {
          }
        return false;
      }

    }


    /// <summary>
    /// Reads attribute values by slash-separated path. When the root element declares a default
    /// xmlns, that namespace is registered under the prefix NS, because XPath cannot match
    /// namespaced elements without a prefix.
    /// </summary>
    internal class XmlDecoder {
      private XmlElement xml;
      private XmlNode ns;
      private XmlNamespaceManager nsmgr;

      public XmlDecoder(XmlDocument _xml) {
        this.xml = _xml.DocumentElement;
        this.nsmgr = new XmlNamespaceManager(_xml.NameTable);

        this.ns = this.xml.Attributes.GetNamedItem("xmlns");
        if (this.ns != null) {
          this.nsmgr.AddNamespace("NS", this.ns.InnerText);
        }

        }

      /// <summary>
      /// For "a/b/c" the node path is "/a/b" and the attribute is "c". With a namespace the node
      /// path becomes "/NS:a/NS:b". An empty path, a single-segment path, or a missing node or
      /// attribute all end in the catch and return an empty string.
      /// </summary>
      public string GetAttributeValue(string path) {
        try {
          if (path[0] != '/') {
            path = "/" + path;
          }
          int lastSlashAt = path.LastIndexOf('/');
          string xmlNodePath = path.Substring(0, lastSlashAt);
          string attributeTag = path.Substring(lastSlashAt + 1);
          if (this.ns != null) {
            xmlNodePath = xmlNodePath.Replace("/", "/NS:");
          }
          XmlNode xmlNode = this.xml.SelectSingleNode(xmlNodePath, nsmgr);
          XmlNode attributeNode = xmlNode.Attributes.GetNamedItem(attributeTag);
          return attributeNode.InnerText;
        }
        catch (Exception) {
          }
        return string.Empty;
      }
    }

    /// <summary>
    /// Pairs a registered ident with its type suffix, which Register stores in upper case.
    /// </summary>
    public class MessageIdent {
      public MessageIdent(int _ident, string _type) {
        this.ident = _ident;
        this.type = _type;
        }

      public int Ident {
        get { return ident; }
      }

      public string Type {
        get { return type; }
      }

      private int ident;
      private string type;
    }

    #endregion Nested Types...

    #region Static content...

    static Message() {
      // The pattern matches types that begin with "--" (optionally after one "$") or with "$L"
      // followed by ';', ':' or '?'. GetIdent uses it only for types that match no registered
      // suffix.
      reInvalid = new Regex("^\\${0,1}--|^\\$L(;|:|\\?)");

      XMLHeader = "<?xml";
      SBFSynch  = "$@";
      MessageIdents = new List<Message.MessageIdent>();
    }

    public static string XMLHeader;
    public static string SBFSynch;

    public static void Register(int ident, string type) {
      // Storing the suffix in upper case, as GetIdent does with the type, makes matching
      // case-insensitive. Duplicates are appended, and the first match wins.
      MessageIdents.Add(new Message.MessageIdent(ident, type.ToUpper()));
      }

    private bool HasSBFSynch() {
      int typeLength = type.Length;
      int len = SBFSynch.Length;
      if (typeLength < len) {
        return false;
        }

      return type.Substring(0, SBFSynch.Length) == SBFSynch;
      }

    /// <summary>
    /// Returns the ident of the first registered suffix the upper-cased type ends with. If that
    /// type also contains "$L", it returns cMessageStart (-2) instead. Example: with (12, "GETX")
    /// registered, "$R: getx" gives 12 and "$L: getx" gives -2. An unmatched type gives -1 when
    /// reInvalid matches and 0 otherwise, and 0 still counts as valid.
    /// </summary>
    private static int GetIdent(string type) {
      int messageIdentCount = MessageIdents.Count;
      string typeToCheck = type.ToUpper();

      int id;
      for (id = 0; id < messageIdentCount; id++) {
        if (typeToCheck.EndsWith(MessageIdents[id].Type)) {
          if (typeToCheck.Contains("$L")) {
            return Message.cMessageStart;
          }
          return MessageIdents[id].Ident;
        }
      }
      Match m = reInvalid.Match(type);
      if (m.Success) {
        return -1;
      }

      return 0;
      }

    /// <summary>
    /// Joins every digit in the text: "abc123" gives 123 and "a1b2" gives 12. With no digits, or
    /// digits too large for an int, TryParse fails and sets the result to 0.
    /// </summary>
    private static int GetEmbeddedInt(string value) {
      StringBuilder digits = new StringBuilder();
      int valueLength = value.Length;
      for (int i = 0; i < valueLength; i++) {
        char c = value[i];
        if ((c >= '0') && (c <= '9')) {
          digits.Append(c);
        }
      }
      int produce = -1;
      int.TryParse(digits.ToString(), out produce);
      return produce;
      }

    private static List<MessageIdent> MessageIdents;
    private static Regex reInvalid;

    private List<SBFBlock> sbf = new List<SBFBlock>();

    #endregion Static content...

    /// <summary>
    /// Construct me.
    /// </summary>
    public Message() {
      this.param = new List<string>();

      Reset(); 
    }

    /// <summary>
    /// Construct a typed message
    /// Used to create query messages.
    /// </summary>
    public Message(string _type, bool _isQuery) {
      // Unlike the parameterless constructor, this one does not call Reset, so ResponseInfo stays
      // null and TimeStamp keeps its default.
      this.type = _type;
      this.param = new List<string>();
      this.isQuery = _isQuery;

      this.ident = Message.GetIdent(this.type);

      this.fullContent = new Bytes();
    }

    /// <summary>
    /// True if we asked with a '?'.
    /// </summary>
    public bool IsQuery {
      get { return isQuery; }
    }

    /// <summary>
    /// An internal identity.
    /// </summary>
    public int Ident {
      get { return ident; }
    }

    /// <summary>
    /// The number of parameters.
    /// </summary>
    public int Count {
      get { return param.Count; }
    }

    /// <summary>
    /// An indexed parameter.
    /// </summary>
    public string this[int i] {
      get { return param[i]; }
    }

    /// <summary>
    /// Make me white again.
    /// </summary>
    public void Reset() {
      type = string.Empty;
      xml = null;
      xmlDecoder = null;
      this.sbf = new List<SBFBlock>();
      isQuery = false;
      // An ident of -1 keeps IsValid false until a type is set or XML or SBF data is loaded.
      ident = -1;
      fullContent = new Bytes();

      ResetParam();
      }

    /// <summary>
    /// Construct me from XML text.
    /// </summary>
    /// <param name="msg">the text holding the XML.</param>
    public void SetFromXML(string msg) {
      Reset();

      if (string.IsNullOrEmpty(msg)) {
        return;
        }

      // The raw text goes into the content before parsing. A parse failure then resets everything,
      // so the content is empty again and IsValid is false.
      try {
        fullContent.Add(msg);
        xml = new XmlDocument();
        xml.LoadXml(msg);
        }

      catch (Exception) {
        Reset();
        }

      }

    public void SetFromDecoder(String msg) {
      SetFromDecoder(new Bytes(msg));
      }

    /// <summary>
    /// Construct me from a decoder message.
    /// </summary>
    /// <param name="msg">The Receiver Message. An ASCII Terminated Header is assumed. With Binary messages, this is the hex params.</param>
    public void SetFromDecoder(Bytes msg) {
      Reset();
      if (msg == null || msg.Length == 0) {
        return;
      }

      String smsg = msg.DirectString();
      string[] parts = smsg.Split(',');
      int len = parts.Length;

      // Only the first comma-separated part, trimmed, becomes the type. For SBF data the remaining
      // parts are ignored because the bytes are parsed directly.
      this.SetType(parts[0].Trim());
      if (this.IsValid == false) {
        return;
        }

      if (this.HasSBFSynch()) {
        // The index is taken from the untrimmed first part, so it is above zero only when
        // something such as leading whitespace precedes "$@". Those leading bytes are dropped
        // before block parsing.
        int synchAt = parts[0].IndexOf(SBFSynch);
        if (synchAt > 0) {
          msg = msg.SubBytes(synchAt);
        }
        SBFBlock sbfBlock = null;
        // Each pass parses a block at the front and drops the bytes it consumed. The loop stops at
        // the first invalid block, whether from a bad synch, a short buffer or a CRC mismatch.
        // Example: two good blocks followed by one stray byte add two blocks, and the third pass
        // fails.
        do {
          sbfBlock = new SBFBlock(msg);
          msg = msg.SubBytes(sbfBlock.BytesConsumed);
          if (sbfBlock.IsValid) {
            this.sbf.Add(sbfBlock);
          }
        }
        while (sbfBlock.IsValid == true);
        }

      else {
        // Only text messages fill the content here, so an SBF message's Content stays empty.
        fullContent.Add(smsg);
        for (int i = 1; i < len; i++) { // skip type
          param.Add(parts[i].Trim().Trim(new char[]{'"' })); // no whitespace and no quotes
          }
        }
      }

    /// <summary>
    /// Construct with just a type and no parameters. Used by Application.
    /// </summary>
    /// <param name="type">the desired message</param>
    public void SetType(string _type, bool _isQuery) {
      // Reset also clears the parameters, so SetType has to come before any AddParam. A null or
      // empty type leaves the ident at -1.
      Reset();
      if (string.IsNullOrEmpty(_type)) {
        return;
        }

      this.type = _type;
      this.ResponseInfo = this.type;
      this.isQuery = _isQuery;
      ident = GetIdent(type);
      }

    public void SetType(string type) {
      this.SetType(type, false);
      }

    /// <summary>
    /// "baud50" loses its prefix and gives 50, and "abc123" gives 123 through GetEmbeddedInt. An
    /// index past Count throws from the list indexer.
    /// </summary>
    public int GetIntParam(int i) {
      int produce = 0;
      String value = param[i];
      // Some Receiver messages report the baud as baud50 instead of 50.
      if (value.StartsWith("baud", StringComparison.InvariantCultureIgnoreCase)) {
        value = value.Remove(0, 4);
        }
      if (int.TryParse(value, out produce) == false) {
        // Try to find embedded digits - e.g. abc123.
        return GetEmbeddedInt(value);
        }

      return produce;
    }

    public int GetHexParam(int i) {
      int val = 0;
      // HexNumber takes plain hex digits only: "1F" gives 31, while "0x1F" fails and gives -1.
      // "FFFFFFFF" parses to -1 as well.
      if (int.TryParse(param[i], System.Globalization.NumberStyles.HexNumber, null, out val) == false) {
        return -1;
        }
      return val;
    }

    public double GetDoubleParam(int i) {
      double d = 0;
      // Invariant culture makes "1.5" read as 1.5 whatever the machine's locale is. Text that does
      // not parse gives -1.
      if (Double.TryParse(param[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) == false) {
        return -1;  
        } 
      return d;
      }

    /// <summary>
    /// The decoder is built on first use and cached until Reset. It needs a document from
    /// SetFromXML, because the XmlDecoder constructor reads DocumentElement from it.
    /// </summary>
    public string GetXMLValue(string path) {
      if (xmlDecoder == null) {
        xmlDecoder = new XmlDecoder(xml);
        }
      return xmlDecoder.GetAttributeValue(path);
      }

    /// <summary>
    /// To be able to modify existing message without creating new messages.
    /// For example zero message.
    /// </summary>
    public void ResetParam() {
      param.Clear();
      }

    /// <summary>
    /// Add a parameter, do not delimit with a comma.
    /// </summary>
    /// <param name="text">the parameter</param>
    public void AddParam(string text) {
      param.Add(text);
      }

    /// <summary>
    /// Create a converted message from the command we ask the Receiver to execute.
    /// </summary>
    /// <returns>The message in text, ready to sent to the Receiver.</returns>
    public string Encode() {
      // With type "SETX" and parameters "1" and "2", this produces "lbr:SETX,1,2\r\n", and that
      // text also replaces the message content.
      StringBuilder sb = new StringBuilder();
      sb.Capacity = 300;
      sb.Append("lbr:");
      sb.Append(this.type);
      int plen = param.Count;
      for (int i = 0; i < plen; i++) {
        sb.Append(",");
        sb.Append(param[i]);
        }
      sb.Append("\r\n");

      this.fullContent.Reset();
      this.fullContent.Add(sb.ToString());

      return sb.ToString();
    }

    public bool IsValid {
      // The message is valid with a non-negative ident (a registered type, or an unmatched one
      // that reInvalid rejects not), a loaded XML document, SBF blocks or a "$@" type, or the
      // message-start ident.
      get { return ident > -1 || xml != null || IsSBF || IsMessageStart; }
    }

    public bool IsMessageStart {
      get { return ident == Message.cMessageStart; }
    }

    public bool IsXML {
      get {
        if (xml != null) {
          return true;
          }
        // A type beginning with "<?xml" counts as XML even before any document is loaded, which
        // lets a caller detect the start of an XML reply from its first line.
        int headerLength = XMLHeader.Length;
        if (this.type.Length < headerLength) {
          return false;
          }
        return this.type.Substring(0, XMLHeader.Length) == XMLHeader;
      }
    }

    public bool IsSBF {
      get {
        if (this.sbf.Count > 0) {
          return true;
        }
        return this.HasSBFSynch();
      }
    }

    public List<SBFBlock> SBF {
      get { return this.sbf; }
      }

    /// <summary>
    /// Get the type of this message.
    /// </summary>
    /// <returns>the message type as text.</returns>
    public String GetMessageType() {
      return type;
      }
    /// <summary>
    /// A simple description of this message.
    /// </summary>
    public string Description {
      get { return string.Format("Septentrio LBR1 '{0}' message", this.type); }
    }

    /// <summary>
    /// The type of message we received as a response to a Query.
    /// </summary>
    public string ResponseInfo {
      get;
      set;
    }

    /// <summary>
    /// The raw data from this message.
    /// </summary>
    public Bytes Content {
      get {
        return fullContent;
        }
      set {
        fullContent = value.Clone();
      }
    }

    /// <summary>
    /// The moment in time this message was created.
    /// </summary>
    public DateTime TimeStamp { get; set; }

    #region Private...

    /// <summary>
    /// Kept apart from -1 so a message start is still valid while an unrecognised invalid type is
    /// not.
    /// </summary>
    private const int cMessageStart = -2;
    private bool isQuery;
    private int ident;
    private string type;
    private List<string> param;
    private Bytes fullContent;
    private XmlDocument xml;
    private XmlDecoder xmlDecoder;

    #endregion Private...
  }
}
