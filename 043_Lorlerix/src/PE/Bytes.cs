/*
 * A byte list used for telegram headers and bodies; the copy constructors and Clone copy the
 * contents, and Data returns a new array each call.
 */
using System.Collections.Generic;

namespace Lorlerix.PE {
  /// <summary>
  /// The Lorlerix Bytes class.
  /// </summary>
  public class Bytes : List<byte> {
    public Bytes() {
    }

    public Bytes(Bytes other) {
      InsertRange(0, other);
    }

    public Bytes(byte[] other) {
      InsertRange(0, other);
    }

    public Bytes Clone() {
      return new Bytes(this);
    }

    public byte[] Data {
      get {
        return ToArray();
      }
    }
  }
}
