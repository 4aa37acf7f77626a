/*
 * Holds an identifying number and a type text for an L-band item, records its creation time from
 * IXMETRA.Timer.Now, and keeps byte content that starts empty and is replaced through Clone on
 * every assignment. The type text also serves as the description.
 */
namespace Dravonix.LBandDecoder {

  using System;

  using IXMETRA.IO;

  public class LBandInfo : ILBandMessage {

    public LBandInfo(int _ident, string _type) {
      this.ident = _ident;
      this.type = _type;

      this.TimeStamp = IXMETRA.Timer.Now;
      this.content = new Bytes();
      }

    public int InfoID {
      get {return ident;}
      }

    public string InfoType {
      get {return type;}
      }

    #region ILBandMessage Members

    public string Description {
      get  { return type; }
      }

    public Bytes Content {
      get {
        return content;
        }
      set {
        content = value.Clone();
      }
    }

    /// <summary>
    /// When this message was last in touch with the receiver.
    /// </summary>
    public DateTime TimeStamp { get; set; }

    #endregion

    private int ident;
    private string type;
    private Bytes content;
    }
}
