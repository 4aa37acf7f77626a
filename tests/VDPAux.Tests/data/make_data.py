#!/usr/bin/env python3
"""Makes the files the device stand-in plays for VDPAux (run in this folder).

dm-solutions.bin  DM frames as the correction processor sends them on 5000: 0x5A 0x5A, 16-byte header
                  (body length, MID, RID, body CRC), body, CR LF. One epoch: solution 1 of 2 (Standard, active)
                  and 2 of 2 (Apex), each 16 SV slots of 48 bytes and 8 station slots of 16 bytes, then one
                  GPS almanac record (MID 2).
gga-lorlerix.nmea GGA on 5600: ten seconds of quality 2, then ten of quality 1 (play with --chunk 77);
gga-q1.nmea       one GGA of quality 1.
nmea-lorlerix.nmea / nmea-asterx.nmea  sentences on 19116-19118/5611 and on 9011 (GP vs GN talker).
"""
import struct

def x25(data):
    crc = 0xFFFF
    for b in data:
        crc ^= b
        for _ in range(8):
            crc = (crc >> 1) ^ 0x8408 if crc & 1 else crc >> 1
    return crc ^ 0xFFFF

def frame(mid, rid, body):
    head = struct.pack('<2sHiiH', b'\x5a\x5a', len(body), mid, rid, x25(body))
    head += struct.pack('<H', x25(head))
    return head + body + b'\r\n'

def solution(sol_id, sol_class, xsol, nsol, rid, svs, stations):
    b = struct.pack('<18h', sol_class, sol_id, 0, 1, 0, 0, 0, 0, nsol, xsol, 2, 3, 0, 4, len(svs), 2 * len(svs),
                    len(stations), 0)
    b += struct.pack('<I', rid)
    b += struct.pack('<4hd', 2400, 1, 18, 0, 302400.0)                      # week, seq, DTLS, spare, TOW
    b += struct.pack('<4h8f', len(svs), 0, 2 * len(svs), 0, 0.9, 1.0, 7.5, 0.35, 0.0, 4.5, 0.0, 0.0)
    b += struct.pack('<6d', 0.04, 0.001, 0.002, 0.05, 0.003, 0.12)          # N, EN, NH, E, EH, H
    b += struct.pack('<4f', 0.30, 0.20, 45.0, 0.0)                          # error ellipse
    b += struct.pack('<5f2h', 1.8, 1.6, 0.9, 1.3, 0.8, 0, 0)                # G/P/H/V/T DOP
    b += struct.pack('<4d', -2.1, 57.15, 55.0, 3.0)                         # lon, lat, ell, msl (degrees, m)
    b += struct.pack('<4f', -1.0, 1.0, 0.0, 0.0)                            # v south, east, up, md
    b += struct.pack('<4d', 3467000.0, -126900.0, 5337000.0, 0.0)           # ECEF position
    b += struct.pack('<4d', 1.0, 0.5, 0.0, 0.0)                             # ECEF velocity
    for prn, ss, az, el in svs:
        b += struct.pack('<4h2i2d2f4h', prn, prn, ss, 0, 100, 50, 0.3, 0.4, az, el, 45, 40, 0, 0)
    b += b'\0' * 48 * (16 - len(svs))
    for stn, rng in stations:
        b += struct.pack('<hBBBBhff', stn, len(svs), 1, 0, 0, rng, 3.5, 0.0)
    b += b'\0' * 16 * (8 - len(stations))
    return b

def almanac(prn):
    head = struct.pack('<4Hi2H', 2400, 0, 0, 0, 302400000, 7, 0)
    return head + struct.pack('<4HI2H9d', 0, prn, prn, 0, 319488, 2400, 0, 0.0, 0.0, 0.01, 0.0, 0.0, 5153.6, 1.0, 0.5, 0.2)

svs = [(5, 1, 45.0, 60.0), (12, 2, 120.0, 35.0), (17, 9, 200.0, 25.0), (24, 13, 300.0, 50.0),
       (25, 4, 80.0, 10.0), (40, 16, 150.0, 40.0)]
stations = [(701, 320), (702, 540)]
with open('dm-solutions.bin', 'wb') as f:
    f.write(frame(1, 100, solution(1, 0, 1, 2, 100, svs, stations)))
    f.write(frame(1, 101, solution(5, 5, 2, 2, 101, svs, stations)))
    f.write(frame(2, 102, almanac(5)))

def nmea(body):
    cs = 0
    for c in body.encode():
        cs ^= c
    return '$%s*%02X\r\n' % (body, cs)

def gga(talker, t, q):
    return nmea('%sGGA,%s.00,5709.0000,N,00206.0000,W,%d,12,0.9,52.0,M,3.0,M,4.5,0701' % (talker, t, q))

with open('gga-lorlerix.nmea', 'w', newline='') as f:
    for i in range(20):
        f.write(gga('GP', '1200%02d' % i, 2 if i < 10 else 1))
with open('nmea-lorlerix.nmea', 'w', newline='') as f:
    f.write(gga('GP', '120000', 2) + nmea('GPVTG,45.0,T,,M,2.8,N,5.2,K,D'))
with open('nmea-asterx.nmea', 'w', newline='') as f:
    f.write(gga('GN', '120000', 2) + nmea('GNVTG,45.0,T,,M,2.8,N,5.2,K,D'))
with open('gga-q1.nmea', 'w', newline='') as f:
    f.write(gga('GP', '120000', 1))
