namespace Lorlerix {
  /// <summary>
  /// 32-bit CRC, bit-reflected (least significant bit first), computed bit by bit.
  /// </summary>
  public static class Crc32 {
    /// <summary>
    /// Standard CRC-32 (polynomial 0xEDB88320 reflected, initial value 0xFFFFFFFF, final inversion) of
    /// the first count bytes of buf. Used for telegram bodies.
    /// </summary>
    public static uint Compute(byte[] buf, int count) {
      return ~Update(0xEDB88320, 0xFFFFFFFF, buf, count);
    }

    /// <summary>
    /// Raw CRC register after all of data, starting from init, with no final inversion; run over a frame
    /// followed by its own little-endian CRC (init 0) it gives 0.
    /// </summary>
    public static uint Compute(uint poly, uint init, byte[] data) {
      return Update(poly, init, data, data.Length);
    }

    private static uint Update(uint poly, uint crc, byte[] buf, int count) {
      for(int i = 0; i < count; ++i) {
        crc ^= buf[i];
        for(int bit = 0; bit < 8; ++bit)
          crc = (crc & 1) != 0 ? (crc >> 1) ^ poly : crc >> 1;
      }
      return crc;
    }
  }
}
