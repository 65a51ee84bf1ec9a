#!/usr/bin/env python3
"""Stand-in for an ACS reader with a SAM in it; no such device can be had here.

It connects to one slot of pcscd's vsmartcard-vpcd driver on this machine and becomes the card
in that reader ("Virtual PCD 00 00" on port 35963, "Virtual PCD 00 01" on 35964). It answers the
SAM's GET DATA for CPLC and the application label, and the reader's pseudo-APDUs of class FF
(firmware version, guard time, buzzer), keeping the guard time and buzzer it is set to.
Anything else gets 6D 00.

vpcd frames: a 2-byte big-endian length, then the payload. A 1-byte payload is a control
(0 power off, 1 power on, 2 reset, 4 send the ATR; only the last is answered); a longer one is
a command APDU, answered with the response APDU.

Usage: acs_reader.py SERIAL LABEL [PORT]   (SERIAL as an integer, 0x for hex)
"""
import socket
import sys
import time

ATR = bytes.fromhex("3B800181")  # T=1, no historical bytes
VERSION = b"STAND-IN 1.00"
OK = b"\x90\x00"


def answer(apdu, serial, label, settings):
    if len(apdu) < 4:
        return b"\x6D\x00"
    cla, ins, p1, p2 = apdu[:4]
    if cla == 0xFF and ins == 0x00:
        if p1 == 0x48:
            return VERSION + OK
        if p1 in settings:  # 4A guard time, 4C buzzer
            return bytes([settings[p1]]) + OK
        if p1 - 1 in settings:  # 4B sets the guard time, 4D the buzzer
            settings[p1 - 1] = p2
            return OK
    if apdu[:4] == b"\x80\xCA\x9F\x7F":
        cplc = bytes(12) + serial.to_bytes(4, "big") + bytes(26)
        return b"\x9F\x7F" + bytes([len(cplc)]) + cplc + OK
    if apdu[:4] == b"\x00\xCA\x00\x50":
        return label + OK
    return b"\x6D\x00"


def receive(sock, count):
    data = b""
    while len(data) < count:
        chunk = sock.recv(count - len(data))
        if not chunk:
            sys.exit(0)  # vpcd went away
        data += chunk
    return data


def send(sock, payload):
    sock.sendall(len(payload).to_bytes(2, "big") + payload)


def main():
    serial, label = int(sys.argv[1], 0), sys.argv[2].encode("ascii")
    port = int(sys.argv[3]) if len(sys.argv) > 3 else 35963
    settings = {0x4A: 0x00, 0x4C: 0x01}
    # pcscd may still be starting: try for ten seconds.
    for _ in range(50):
        try:
            sock = socket.create_connection(("localhost", port))
            break
        except OSError:
            time.sleep(0.2)
    else:
        sys.exit("no vpcd on port %d" % port)
    print("connected to vpcd port %d" % port, flush=True)
    while True:
        payload = receive(sock, int.from_bytes(receive(sock, 2), "big"))
        if len(payload) == 1:
            if payload[0] == 4:
                send(sock, ATR)
        else:
            send(sock, answer(payload, serial, label, settings))


if __name__ == "__main__":
    main()
