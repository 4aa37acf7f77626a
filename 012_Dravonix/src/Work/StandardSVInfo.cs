namespace Dravonix.Work {
  using IXMETRA;

  /// <summary>
  /// Assists in the creation of suitable ISVInfo objects.
  /// </summary>
  public class StandardSVInfo : ISVInfo {
    /// <summary>
    /// Sets data in the object.
    /// </summary>
    /// <param name="ident">an internal identity code for the SV</param>
    /// <param name="elev">the elevation of this SV</param>
    /// <param name="azi">the azimuth of this SV</param>
    /// <param name="isUsed">Is this SV used in the current solution</param>
    public StandardSVInfo(int ident, Degree elev, Heading azi, bool isUsed) {
      this.ident = ident;
      this.elev = elev;
      this.azi = azi;
      this.hasPosition = true;
      this.mode = isUsed ? SVStatusMode.Used : SVStatusMode.NotUsed;
      this.isRising = null;
      }

    /// <summary>
    /// Sets data in the object.
    /// </summary>
    /// <param name="ident">an internal identity code for the SV</param>
    /// <param name="elev">the elevation of this SV</param>
    /// <param name="azi">the azimuth of this SV</param>
    public StandardSVInfo(int ident, Degree elev, Heading azi) {
      this.ident = ident;
      this.elev = elev;
      this.azi = azi;
      this.hasPosition = true;
      this.mode = SVStatusMode.Unknown;
      this.isRising = null;
      }

    /// <summary>
    /// Sets data in the object.
    /// </summary>
    /// <param name="ident">an internal identity code for the SV</param>
    /// <param name="isUsed">Is this SV used in the current solution</param>
    public StandardSVInfo(int ident, bool isUsed) {
      this.ident = ident;
      this.hasPosition = false;
      this.mode = isUsed ? SVStatusMode.Used : SVStatusMode.NotUsed;
      this.isRising = null;
      }

    /// <summary>
    /// Creates a copy of the SVInfo provided
    /// </summary>
    /// <param name="sv">the info to copy</param>
    public StandardSVInfo(ISVInfo sv) {
      this.ident = sv.Ident;
      this.elev = sv.Elevation;
      this.azi = sv.Azimuth;
      this.mode = sv.Mode;
      this.hasPosition = sv.HasPosition;
      this.isRising = sv.IsRising;
      }

    /// <summary>
    /// Updates the position of this object.
    /// </summary>
    /// <param name="elev">the elevation of this SV</param>
    /// <param name="azi">the azimuth of this SV</param>
    public void GSVUpdate(Degree elev, Heading azi) {
      // Direction changes only when the elevation has changed, so repeated equal reports keep the
      // last known rising or setting state.
      bool needUpdate = false;
      if (this.elev != elev) {
        needUpdate = true;
        }
      // Without an earlier position there is nothing to compare against, so isRising is left
      // unchanged.
      if (this.hasPosition) {
        if (needUpdate) {
          this.UpdateDirection(elev);
          }
        }
      this.elev = elev;
      this.azi = azi;
      this.hasPosition = true;
      }

    private void UpdateDirection(Degree elev) {
      if (elev.Value > this.elev.Value) {
        this.isRising = true;
        }
      else if (elev.Value < this.elev.Value) {
        this.isRising = false;
        }
      else {
        this.isRising = null;
        }
      }

    /// <summary>
    /// Updates the used or not used status of this SV
    /// </summary>
    /// <param name="isUsed">is it used or not.</param>
    public void StatsUpdate(bool isUsed) {
      this.mode = isUsed ? SVStatusMode.Used : SVStatusMode.NotUsed;
      }

    /// <summary>
    /// Comparers to SVInfo objects for equality
    /// </summary>
    /// <param name="info1">The first SVInfo object</param>
    /// <param name="info2">The second SVInfo object</param>
    public static bool AreEqual(ISVInfo info1, ISVInfo info2) {
      if (info1 == null) {
        return false;
        }
      if (info2 == null) {
        return false;
        }
      if (info1.Ident != info2.Ident) {
        return false;
        }
      if (info1.Mode != info2.Mode) {
        return false;
        }
      if (info1.HasPosition != info2.HasPosition) {
        return false;
        }
      if (info1.Azimuth != info2.Azimuth) {
        return false;
        }
      if (info1.Elevation != info2.Elevation) {
        return false;
        }
      // Nullable comparison, so null and a known direction count as different.
      if ((info1.IsRising != info2.IsRising)) {
        return false;
        }
      return true;
      }

    /// <summary>
    /// True is this sv has position information.
    /// </summary>
    public bool HasPosition {
      get { return this.hasPosition; }
      }

    /// <summary>
    /// The elevation may be read from the GSV or calculated by the receiver.
    /// </summary>
    public Degree Elevation {
      get { return elev; }
      }

    /// <summary>
    /// The azimuth,  may be read from the GSV or calculated by the receiver.
    /// </summary>
    public Heading Azimuth {
      get {return azi;}
      }

    /// <summary>
    /// An identity of this SV
    /// </summary>
    public int Ident {
      get {return ident;}
      }

    /// <summary>
    /// The status of this SV
    /// </summary>
    public SVStatusMode Mode {
      get {return this.mode;}
      }

    /// <summary>
    /// Is this satellite rising or setting. Null if we don't know.
    /// </summary>
    public bool? IsRising {
      get {
        return this.isRising;
        }
      }

    private int ident;
    private bool hasPosition;
    private Degree elev;
    private Heading azi;
    private SVStatusMode mode;
    private bool? isRising;
    }
  }
