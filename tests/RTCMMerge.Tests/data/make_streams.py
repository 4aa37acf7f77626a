# Makes the RTCM v2 streams the RTCM switch service reads in a run (LBAND, XRTCM1, XRTCM2, MF, UHF), one file a
# stream, one 7-word message (two header words, five data words) every second of the stream's span. The Z-counts start
# DELAY seconds from now, so the service (which opens its inputs after its 60 s start delay) finds them fresh; a
# stream that ends stops there, as a feed that goes silent.
# Run: python3 make_streams.py OUTDIR [DELAY]   (default DELAY 60)
import os, sys, time

OUT = sys.argv[1]
DELAY = float(sys.argv[2]) if len(sys.argv) > 2 else 60.0
GPS_EPOCH = 315964800  # 1980-01-06 in Unix seconds
LEAP = 18

BITS = [[1, 2, 3, 5, 6, 10, 11, 12, 13, 14, 17, 18, 20, 23],
        [2, 3, 4, 6, 7, 11, 12, 13, 14, 15, 18, 19, 21, 24],
        [1, 3, 4, 5, 7, 8, 12, 13, 14, 15, 16, 19, 20, 22],
        [2, 4, 5, 6, 8, 9, 13, 14, 15, 16, 17, 20, 21, 23],
        [1, 3, 5, 6, 7, 9, 10, 14, 15, 16, 17, 18, 21, 22, 24],
        [3, 5, 6, 8, 9, 10, 11, 13, 15, 19, 22, 23, 24]]
USES29 = [True, False, True, False, False, True]


def parity(data, d29, d30):
    p = 0
    for k in range(6):
        bit = 1 if (d29 if USES29[k] else d30) else 0
        for d in BITS[k]:
            bit ^= (data >> (24 - d)) & 1
        p = (p << 1) | bit
    return p


def rev6(v):
    return int('{:06b}'.format(v)[::-1], 2)


class Stream:
    def __init__(self):
        self.d29 = self.d30 = False
        self.out = bytearray()

    def word(self, data):
        p = parity(data, self.d29, self.d30)
        sent = (~data & 0xFFFFFF) if self.d30 else data
        w = (sent << 6) | p
        for i in range(5):
            self.out.append(0x40 | rev6((w >> (24 - 6 * i)) & 0x3F))
        self.d29, self.d30 = bool(p & 2), bool(p & 1)

    def message(self, mtype, station, zcount_s, seq, words):
        z = int(round(zcount_s / 0.6)) % 6000
        self.word((0x66 << 16) | ((mtype & 0x3F) << 10) | (station & 0x3FF))
        self.word(((z & 0x1FFF) << 11) | ((seq & 7) << 8) | ((len(words) & 0x1F) << 3))
        for w in words:
            self.word(w & 0xFFFFFF)


def make(name, station, seconds, types=(1,)):
    s = Stream()
    start = time.time() - GPS_EPOCH + LEAP + DELAY
    for i in range(seconds):
        mtype = types[i % len(types)]
        s.message(mtype, station, (start + i) % 3600, 7, [0x123456, 0x654321, 0x0F0F0F, 0xF0F0F0, 0x5A5A5A])
    open(os.path.join(OUT, name), 'wb').write(bytes(s.out))


# The Lorlerix streams (LBAND: types 1, 3 and the rejected 16) go silent after 30 s; MF and UHF last 10 minutes.
make('lband.rtcm', 1, 30, (1, 3, 16))
make('xrtcm1.rtcm', 11, 30)
make('xrtcm2.rtcm', 12, 30)
make('mf.rtcm', 2, 600)
make('uhf.rtcm', 3, 600)
