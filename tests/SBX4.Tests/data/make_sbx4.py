# Makes the SBX-4 stand-in's data: sbx4.replies and sbx4-auto.replies (CRMSK/CRMSS answers to the beacon
# queries, as Lorlerix.Device.HemisphereSBX4 reads them), rtcm.bin (one RTCM 2 message 3 frame, 6-of-8 bytes
# with parity, for the MF data port) and gga.nmea (a GGA near station Charlie of stations.dat).
# Run: python3 make_sbx4.py
import struct

def nmea(body):
    sum = 0
    for c in body:
        sum ^= ord(c)
    return '$%s*%02X\\r\\n' % (body, sum)

rules = [
    ('$GPCRQ,MSK', nmea('CRMSK,300.0,M,200,M')),
    ('$GPCRQ,MSS', nmea('CRMSS,52,18,300.0,200')),
]
open('sbx4.replies', 'w').write(''.join('%s\t%s\n' % r for r in rules))
# a receiver in automatic mode whose first reply carries no bit rate
auto = [('$GPCRQ,MSK', nmea('CRMSK,300.0,A,,A')), ('$GPCRQ,MSS', nmea('CRMSS,52,18,300.0,200'))]
open('sbx4-auto.replies', 'w').write(''.join('%s\t%s\n' % r for r in auto))

def word(data, prev):
    # data: 24 bits, d1 first; prev: the last two parity bits (D29*, D30*) of the word before
    d = [0] + [(data >> (23 - i)) & 1 for i in range(24)]
    p29, p30 = prev
    def x(*idx):
        v = 0
        for i in idx:
            v ^= d[i]
        return v
    D25 = p29 ^ x(1, 2, 3, 5, 6, 10, 11, 12, 13, 14, 17, 18, 20, 23)
    D26 = p30 ^ x(2, 3, 4, 6, 7, 11, 12, 13, 14, 15, 18, 19, 21, 24)
    D27 = p29 ^ x(1, 3, 4, 5, 7, 8, 12, 13, 14, 15, 16, 19, 20, 22)
    D28 = p30 ^ x(2, 4, 5, 6, 8, 9, 13, 14, 15, 16, 17, 20, 21, 23)
    D29 = p30 ^ x(1, 3, 5, 6, 7, 9, 10, 14, 15, 16, 17, 18, 21, 22, 24)
    D30 = p29 ^ x(3, 5, 6, 8, 9, 10, 11, 13, 15, 19, 22, 23, 24)
    sent = (data ^ 0xffffff) if p30 else data
    return (sent << 6) | (D25 << 5) | (D26 << 4) | (D27 << 3) | (D28 << 2) | (D29 << 1) | D30, (D29, D30)

def frame(msg_type, station, zcount, seq, health, data_bits, n):
    words = [(0x66 << 16) | (msg_type << 10) | station, (zcount << 11) | (seq << 8) | (n << 3) | health]
    for i in range(n):
        words.append((data_bits >> (24 * (n - 1 - i))) & 0xffffff)
    out, prev = b'', (0, 0)
    for w in words:
        bits, prev = word(w, prev)
        for k in range(5):
            six = (bits >> (24 - 6 * k)) & 0x3f
            rolled = int('{:06b}'.format(six)[::-1], 2)
            out += bytes([0x40 | rolled])
    return out

# message 3: reference station ECEF X, Y, Z in cm (32 bits each)
x, y, z = 385100000, 32000000, 507100000
open('rtcm.bin', 'wb').write(frame(3, 310, 1200, 1, 0, (x << 64) | (y << 32) | z, 4))

gga = nmea('GPGGA,120000.00,5257.000,N,00445.000,E,1,08,1.0,10.0,M,47.0,M,,')
open('gga.nmea', 'w').write(gga.replace('\\r\\n', '\r\n'))
