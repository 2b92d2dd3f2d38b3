#!/usr/bin/env python3
"""Stand-in for a SelroTra TRL8080 board's serial data port, reached through a pseudo-terminal.

LINK is made a link to the pty's far end; under Mono the TRL8080 dialog lists /dev/ttyS*,
/dev/ttyUSB* and /dev/ttyACM*, so a link such as /dev/ttyUSB9 is found when it scans. Frames
are the ones SelrotraIO sends: command, length (the bytes before the checksum), payload, and the
sum of the preceding bytes modulo 256. The mapping table lives in memory for as long as the
stand-in runs, seeded with a few entries so that a backup has data.

    trl8080_board.py LINK
"""
import os
import select
import sys
import tty

MAX_ENTRIES = 1408
SEEDED = [(101, 2001), (102, 2002), (205, 3017)]  # (EN, FA)


def frame(cmd, payload):
    data = bytes([cmd, len(payload) + 2]) + payload
    return data + bytes([sum(data) & 0xFF])


def triple(v):
    return v.to_bytes(3, 'big')


def answer(table, cmd, payload):
    if cmd == 0x30:  # gateway configuration, sent on connect
        return frame(0x30, b'\x01')
    if cmd == 0xF0 and len(payload) == 2:  # read entry by index: EN, FA; zeros past the end
        index = int.from_bytes(payload, 'little')
        en, fa = table[index] if index < len(table) else (0, 0)
        return frame(0xF0, triple(en) + triple(fa))
    if cmd == 0xF1 and len(payload) == 6:  # store EN, FA; nonzero status when stored
        stored = len(table) < MAX_ENTRIES
        if stored:
            table.append((int.from_bytes(payload[:3], 'big'), int.from_bytes(payload[3:], 'big')))
        return frame(0xF1, bytes([1 if stored else 0]))
    return None


def serve(fd, table):
    buf = b''
    while True:
        select.select([fd], [], [])
        buf += os.read(fd, 4096)
        while len(buf) >= 2 and len(buf) > buf[1]:
            n = buf[1]
            data, check, buf = buf[:n], buf[n], buf[n + 1:]
            if n >= 2 and sum(data) & 0xFF == check:
                reply = answer(table, data[0], data[2:])
                if reply:
                    os.write(fd, reply)


def main():
    link = sys.argv[1]
    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    serve(master, list(SEEDED))


if __name__ == '__main__':
    main()
