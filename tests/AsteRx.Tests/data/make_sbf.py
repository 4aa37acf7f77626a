# Writes the receiver stand-in's files for the AsteRx service run and tests: SBF blocks ("$@", CRC-16
# CCITT non-reflected over ID..end, ID = block | revision << 13, Length counting the 8-byte header,
# padded to 4) in the layouts the driver's decoder reads, the "$R" replies and the reply table.
import struct

WEEK, MS = 2100, 345600000
X, Y, Z = 3978711.0, -20103.0, 4968317.0

def crc16(data):
    crc = 0
    for b in data:
        crc ^= b << 8
        for _ in range(8):
            crc = ((crc << 1) ^ 0x1021) & 0xFFFF if crc & 0x8000 else (crc << 1) & 0xFFFF
    return crc

def block(ident, body, rev=0, bad_crc=False):
    body += b'\0' * (-(len(body) + 8) % 4)
    tail = struct.pack('<HH', ident | rev << 13, len(body) + 8) + body
    crc = crc16(tail) ^ (0xFF if bad_crc else 0)
    return b'$@' + struct.pack('<H', crc) + tail

time_ = struct.pack('<IH7bB', MS, WEEK, 20, 4, 8, 23, 59, 42, 18, 2)
# mode 0x81: 2-D bit set, stand-alone
pvt = lambda mode: struct.pack('<IHBB3df3ffdfBBBBHHIB', MS, WEEK, mode, 0, X, Y, Z, 47.0, 0.1, 0.0, 0.0, 0.0,
                               0.001, 0.0, 0, 0, 9, 0, 0, 0, 3, 0)
dop = struct.pack('<IHBBHHHHff', MS, WEEK, 9, 0, 180, 110, 120, 140, 0.0, 0.0)
covgeo = struct.pack('<IHBB10f', MS, WEEK, 1, 0, 1.0, 1.0, 4.0, 1.0, 0, 0, 0, 0, 0, 0)
end = struct.pack('<IH', MS, WEEK)
# one GPS L1 C/A satellite, PRN 5: code 5 * 2^32 + 123456 mm, C/N0 10 + 0.25 * 140 = 45 dB-Hz
meas = struct.pack('<IHBBBBBB', MS, WEEK, 1, 20, 12, 0, 0, 0) + \
       struct.pack('<BBBBIiHbBHBB', 1, 0, 5, 5, 123456, -12000000, 100, 3, 140, 300, 0, 0)
nav = struct.pack('<IHBBhBBBBHBBBBfIfffffdfdfdIfdfdfdffHH', MS, WEEK, 5, 0, WEEK, 1, 0, 0, 0, 20, 20, 20, 0, 0,
                  0.0, 345600, 0.0, 0.0, 0.0, 10.0, 1e-9, 0.1, 1e-6, 0.01, 1e-6, 5153.7, 345600, 1e-8, 0.2,
                  1e-8, 0.3, 200.0, 0.4, -2.5e-9, 1e-10, WEEK, WEEK)
alm = struct.pack('<IHBBfIffffffffBBBB', MS, WEEK, 5, 0, 0.01, 319488, 0.01, -2.5e-9, 5153.7, 0.2, 0.4, 0.1,
                  0.0, 0.0, WEEK % 256, 0, 0, 0)
utc = struct.pack('<IHBBfdIBbBBb', MS, WEEK, 5, 0, 0.0, 0.0, 319488, WEEK % 256, 18, WEEK % 256, 7, 18)

epoch = (block(5914, time_) + block(4006, pvt(0x81), bad_crc=True) + block(4006, pvt(0x81)) + block(4001, dop)
         + block(5906, covgeo) + block(5921, end) + block(4027, meas) + block(5891, nav) + block(5892, alm)
         + block(5894, utc))
open('sbf-epoch.bin', 'wb').write(epoch)

xml = ('<?xml version="1.0" encoding="ISO-8859-1" ?>\r\n<IdentificationReply xmlns="http://www.septentrio.com/id">'
       '<hwplatform product="AsteRx2eH" serialnr="3021234"/><firmware version="2.3.2"><bootloader version="1.1.0"/>'
       '</firmware></IdentificationReply>\r\n')
open('asterx-id.txt', 'wb').write(b'$R: lstInternalFile,Identification\r\n' + xml.encode() + b'COM1>')
open('asterx-lif-id.txt', 'wb').write(b'$R: lif, Identification\r\n' + xml.encode() + b'COM1>')

rules = [('GetCOMSettings', r'$R: GetCOMSettings\r\n  COMSettings, COM1, baud115200, bits8, No, bit1, none\r\nCOM1>'),
         ('lstInternalFile,Identification', '@asterx-id.txt'),
         ('lif, Identification', '@asterx-lif-id.txt')]
for cmd in ['GetRAIMLevels', 'getPVTMode', 'GetNMEAOutput', 'GetElevationMask', 'GetCN0Mask', 'GetNMEAPrecision',
            'GetPPSParameters', 'lif, Permissions', 'getCOMSettings, COM4', 'getLBAS1PPPConfig',
            'setSBFOutput,Stream7,COM1,PosCovCartesian+DOP+PVTResiduals+RAIMStatistics+EndOfPVT+PVTCartesian,sec1',
            'setSBFOutput,Stream8,COM1,measepoch+measextra,sec1',
            'setSBFOutput,Stream10,COM1,GLOAlm+GPSAlm+GLONav+GPSNav,OnChange',
            'setSBFOutput,Stream9,COM1,+PVTCartesian,sec1', 'sem, PVT,0', 'setElevationMask, Tracking,0',
            'exeCopyConfigFile,Current,Boot']:
    rules.append((cmd, '$R: ' + cmd + r'\r\nCOM1>'))
with open('asterx-replies.txt', 'w') as f:
    f.write('# request<TAB>reply: the receiver echoes each command after "$R: " and ends with its prompt\n')
    for r in rules:
        f.write(r[0] + '\t' + r[1] + '\n')
