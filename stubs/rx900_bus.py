#!/usr/bin/env python3
"""Stand-in for an RX900 alarm bus with its wireless muxes, reached through a pseudo-terminal.

The program talks to the bus through a serial port; here a pty takes its place. LINK is made a
link to the pty's far end (for the program, "COM1" in its working folder). Each mux answers the
frames addressed to it the way frmMain speaks: 16 16 address length command... checksum, where
the checksum makes address through checksum add up to 0 modulo 256. Channel registrations live
in memory for as long as the stand-in runs, so a write or a clear changes what a later read
returns.

    rx900_bus.py LINK [--mux ADDRESS,VERSION,SERIAL ...]

Without --mux: a current mux at 5 with three registrations, one with old firmware at 9, and one
at 22 (an address the program never asks).
"""
import argparse
import os
import select
import tty

NUM_DEVICES = 300
EMPTY = bytes([0xFF] * 14)
SEEDED = {  # channel (zero-based): device number, three ID bytes
    0: bytes([3, 0x0A, 0xB3, 0x05]),
    1: bytes([3, 0x12, 0x34, 0x56]),
    39: bytes([1, 0xAB, 0xCD, 0xEF]),
}


class Mux:
    def __init__(self, address, version, serial, seed):
        self.address = address
        self.version = version
        self.serial = serial
        self.channels = [EMPTY] * NUM_DEVICES
        for ch, ident in (SEEDED.items() if seed else ()):
            self.channels[ch] = bytes([1]) + ident + bytes(9)

    def answer(self, data):
        """The reply to one frame's command bytes, or None."""
        if data == b'\x80':
            return b'\x80'
        if data == b'\x89':
            return (b'\x89' + b'AX-WM8'.ljust(15) + self.version.encode().ljust(5)
                    + b' ' * 12 + self.serial.encode() + b' ')
        if len(data) < 4 or data[0] != 0x8A:
            return None
        sub = data[1]
        ch = data[2] << 8 | data[3]
        if sub == 0x10 and ch < NUM_DEVICES:
            return data[:4] + self.channels[ch]
        if sub == 0x11 and ch < NUM_DEVICES and len(data) == 18:
            self.channels[ch] = data[4:]
        elif sub == 0x12 and ch < NUM_DEVICES:
            self.channels[ch] = EMPTY
        elif sub == 0x15 and len(data) == 6:
            self.channels = [EMPTY if rec[1:5] == data[2:6] else rec for rec in self.channels]
        else:
            return None
        return b'\x06'


def frame(address, data):
    body = bytes([address, len(data)]) + data
    return b'\x16\x16' + body + bytes([-sum(body) & 0xFF])


def serve(fd, muxes):
    buf = b''
    while True:
        select.select([fd], [], [])
        buf += os.read(fd, 4096)
        while True:
            start = buf.find(b'\x16\x16')
            if start < 0:
                buf = buf[-1:]
                break
            buf = buf[start:]
            if len(buf) < 4 or len(buf) < 5 + buf[3]:
                break
            body = buf[2:5 + buf[3]]
            if sum(body) & 0xFF:
                buf = buf[1:]
                continue
            buf = buf[5 + buf[3]:]
            mux = muxes.get(body[0])
            reply = mux and mux.answer(body[2:-1])
            if reply:
                os.write(fd, frame(body[0], reply))


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument('link')
    parser.add_argument('--mux', action='append', default=[])
    args = parser.parse_args()
    specs = args.mux or ['5,1.40,00012345', '9,1.20,00067890', '22,1.40,00022222']
    muxes = {}
    for i, spec in enumerate(specs):
        address, version, serial = spec.split(',')
        muxes[int(address)] = Mux(int(address), version, serial, i == 0)

    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.lexists(args.link):
        os.remove(args.link)
    os.symlink(os.ttyname(slave), args.link)
    # The slave end stays open here too, so the pty outlives the program closing its port.
    serve(master, muxes)


if __name__ == '__main__':
    main()
