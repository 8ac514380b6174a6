#!/usr/bin/env python3
"""Stand-in for the update server: a small DNS server answering TXT questions from a zone file.

Each zone file line is "NAME TXT TEXT"; other names get NXDOMAIN. Usage:
    dns_server.py ZONEFILE [ADDRESS] [PORT]        (default 127.0.0.1 53)
"""
import socket
import struct
import sys


def read_zone(path):
    zone = {}
    with open(path) as f:
        for line in f:
            parts = line.split(None, 2)
            if len(parts) == 3 and parts[1].upper() == 'TXT':
                zone.setdefault(parts[0].lower().rstrip('.'), []).append(parts[2].strip().encode())
    return zone


def read_name(packet, offset):
    labels = []
    while packet[offset]:
        length = packet[offset]
        labels.append(packet[offset + 1:offset + 1 + length].decode('ascii', 'replace'))
        offset += 1 + length
    return '.'.join(labels).lower(), offset + 1


def answer(packet, zone):
    ident, flags, qdcount = struct.unpack('>HHH', packet[:6])
    name, end = read_name(packet, 12)
    qtype, qclass = struct.unpack('>HH', packet[end:end + 4])
    question = packet[12:end + 4]
    texts = zone.get(name) if qdcount == 1 else None
    records = b''
    if texts and qtype == 16:
        for text in texts:
            data = bytes([len(text)]) + text
            # The name points back at the question (offset 12).
            records += struct.pack('>HHHIH', 0xC00C, 16, qclass, 60, len(data)) + data
    # QR, AA, RD as asked, RA; RCODE 3 (NXDOMAIN) for unknown names.
    rflags = 0x8000 | 0x0400 | (flags & 0x0100) | 0x0080 | (0 if texts else 3)
    count = len(texts) if texts and qtype == 16 else 0
    return struct.pack('>HHHHHH', ident, rflags, 1, count, 0, 0) + question + records


def main():
    zone = read_zone(sys.argv[1])
    address = sys.argv[2] if len(sys.argv) > 2 else '127.0.0.1'
    port = int(sys.argv[3]) if len(sys.argv) > 3 else 53
    sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    sock.bind((address, port))
    print('listening', flush=True)
    while True:
        packet, peer = sock.recvfrom(512)
        try:
            sock.sendto(answer(packet, zone), peer)
        except (IndexError, struct.error):
            pass


if __name__ == '__main__':
    main()
