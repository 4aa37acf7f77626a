# Writes the receiver stand-in's files for the VeltaVel service run: OEM6-style binary logs
# (sync AA 44 12, 28-byte header, CRC-32 reflected 0xEDB88320, init 0) in the layouts the
# driver's decoder reads, and the reply table for the ASCII commands the driver sends at start.
import struct, os

WEEK, MS = 2100, 345600000

def crc32(data):
    crc = 0
    for b in data:
        crc ^= b
        for _ in range(8):
            crc = (crc >> 1) ^ 0xEDB88320 if crc & 1 else crc >> 1
    return crc

def frame(msg_id, body, bad_crc=False):
    hdr = bytes([0xAA, 0x44, 0x12, 28]) + struct.pack('<HBBHHBBHIIHH', msg_id, 0, 0x20, len(body), 0, 0, 180, WEEK, MS, 0, 0, 0)
    crc = crc32(hdr + body)
    if bad_crc:
        crc ^= 0xFF
    return hdr + body + struct.pack('<I', crc)

X, Y, Z = 3978711.0, -20103.0, 4968317.0
bestxyz = struct.pack('<II3d3fII3d3f4sfff8B', 0, 16, X, Y, Z, 1.5, 1.2, 2.0, 0, 0, 0.01, 0.02, 0.0, 0.1, 0.1, 0.1,
                      b'0\0\0\0', 0.0, 0.0, 0.0, 9, 8, 8, 0, 0, 0, 0, 0x01)
psrpos = struct.pack('<II3dff3fIff8B', 0, 16, 51.47, -0.29, 45.0, 47.0, 61.0, 1.2, 1.0, 2.0, 0, 0.0, 0.0,
                     9, 8, 0, 0, 0, 0, 0, 0x01)
# tracking status: bit 27 primary L1 channel, bits 16-18 system (1 GLONASS), bits 21-25 signal
def obs(prn, psr, cno, status):
    return struct.pack('<hhdfdffffI', prn, 0, psr, 0.05, -psr / 0.19, 0.01, -1200.0, cno, 300.0, status)
rng = struct.pack('<I', 5) + obs(5, 21000123.5, 45.0, 0x08000000) + obs(5, 21000125.0, 38.0, 9 << 21) + \
      obs(12, 22500456.25, 41.0, 0x08000000) + obs(38, 19800321.0, 44.0, 0x08010000) + obs(38, 19800323.0, 36.0, 0x00010000 | 5 << 21)
gpsephem = struct.pack('<IHBBhBBBBHBBBBfIfffffdfdfdIfdfdfdffHH', MS // 1000, WEEK, 5, 0, WEEK, 1, 0, 0, 0, 33, 33, 33, 0, 0,
                       0.0, 388800, 0.0, 0.0, 1.0e-5, 10.0, 4.5e-9, 0.5, 1.0e-6, 0.01, 1.0e-6, 5153.7, 388800,
                       1.0e-7, 1.2, 1.0e-7, 0.96, 200.0, 0.8, -8.0e-9, 1.0e-10, WEEK, WEEK)
ionutc = struct.pack('<8dII2dIIii', 1.1e-8, 0.0, -6.0e-8, 0.0, 90112.0, 0.0, -196608.0, 0.0, WEEK, 405504,
                     0.0, 0.0, WEEK, 7, 18, 18)
def text(s, n):
    return s.encode().ljust(n, b'\0')
version = struct.pack('<II', 1, 1) + text('VELTAVEL', 16) + text('VV0012345', 16) + text('HW-1.02', 16) + \
          text('OEM060710RN0000', 16) + text('OEM060200RB0000', 16) + text('2026/Dec/01', 12) + text('12:00:00', 12)

here = os.path.dirname(os.path.abspath(__file__))
with open(os.path.join(here, 'oem6-logs.bin'), 'wb') as f:
    f.write(frame(241, bestxyz) + frame(47, psrpos) + frame(241, bestxyz, bad_crc=True) + frame(43, rng) +
            frame(7, gpsephem) + frame(8, ionutc))
ACK = '\\r\\n\\r\\n<OK\\r\\n[COM1]'
with open(os.path.join(here, 'oem6-version.bin'), 'wb') as f:
    f.write(b'LOG VERSIONB\r\n\r\n<OK\r\n[COM1]' + frame(37, version))
commands = ['LOG COM2 BESTXYZB ONTIME 1', 'LOG COM2 PSRDOP2B ONCHANGED', 'LOG NMEAFORMATB', 'LOG ELEVATIONCUTOFFB',
            'LOG PSRELEVMASKB', 'LOG PPPELEVMASKB', 'LOG PPSCONTROLB', 'LOG SBASCONTROLB', 'LOG GGAQUALITYB',
            'LOG PPPSOURCEB', 'ECHO ON', 'SAVECONFIG']
with open(os.path.join(here, 'oem6-replies.txt'), 'w') as f:
    f.write('# request<TAB>reply: the receiver echoes each command and answers <OK\n')
    f.write('LOG VERSIONB\t@oem6-version.bin\n')
    for c in commands:
        f.write(c + '\t' + c + ACK + '\n')
