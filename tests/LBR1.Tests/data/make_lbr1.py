# Makes the LBR1 stand-in's data: status.sbf (SBF blocks 4200 LBandReceiverStatus, 4201 LBandTrackerStatus,
# 4202 LorlerixDecoderStatus, as Lorlerix.Device.SeptentrioLBR1 reads them) and rtcm.bin (one RTCM 3 message
# 1005 frame for the RTCM stream ports). Run: python3 make_lbr1.py
import struct

def crc16(data):
    crc = 0
    for b in data:
        crc ^= b << 8
        for _ in range(8):
            crc = ((crc << 1) ^ 0x1021) & 0xffff if crc & 0x8000 else (crc << 1) & 0xffff
    return crc

def block(num, body, tow=345600000, wnc=2400):
    length = 14 + len(body)
    pad = (-length) % 4
    body += b'\0' * pad
    rest = struct.pack('<HHIH', num, length + pad, tow, wnc) + body
    return b'$@' + struct.pack('<H', crc16(rest)) + rest

receiver = block(4200, struct.pack('<BBIII', 12, 0, 86400, 0, 0))
# one tracker: 1545.905 MHz, 1200 baud, service 2, offset 12.5 Hz, C/N0 45.12 dB-Hz, status 3 (frame synch)
tracker = block(4201, struct.pack('<BB', 1, 20) + struct.pack('<IHHfHhBBBB', 1545905000, 1200, 2, 12.5, 4512, -310, 40, 1, 3, 0))
# signal lock 2, access enabled, geo-gating offshore / offshore-is-offshore, no alarm flags
decoder = block(4202, struct.pack('<hBBBBI', 0, 2, 1, 2, 0x21, 0))
open('status.sbf', 'wb').write(receiver + tracker + decoder)

def crc24q(data):
    crc = 0
    for b in data:
        crc ^= b << 16
        for _ in range(8):
            crc <<= 1
            if crc & 0x1000000:
                crc ^= 0x1864CFB
    return crc & 0xffffff

def bits(fields):
    v, n = 0, 0
    for value, width in fields:
        v = (v << width) | (value & ((1 << width) - 1)); n += width
    pad = (-n) % 8
    return (v << pad).to_bytes((n + pad) // 8, 'big')

# 1005: station 101, GPS, ECEF of a point near Aberdeen (0.1 mm units)
payload = bits([(1005, 12), (101, 12), (0, 6), (1, 1), (0, 1), (0, 1), (0, 1), (34386000000, 38), (0, 1), (0, 1),
                (-1259000000, 38), (0, 2), (53477000000, 38)])
frame = bytes([0xD3, 0, len(payload)]) + payload
frame += crc24q(frame).to_bytes(3, 'big')
open('rtcm.bin', 'wb').write(frame)
