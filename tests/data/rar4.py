#!/usr/bin/env python3
"""Writes ornek.rar, the tests' archive: RAR 4 with stored (uncompressed) entries, as a Windows
program makes them (backslash paths): a folder `a`, `a\\b.txt`, `top.txt` and `version.txt`.
No RAR program is needed; the layout is the documented RAR 4 block format."""
import struct
import zlib

DOS_TIME = (46 << 25) | (1 << 21) | (1 << 16)  # 2026-01-01 00:00:00


def block(head_type, flags, body):
    head = struct.pack("<BHH", head_type, flags, 7 + len(body)) + body
    return struct.pack("<H", zlib.crc32(head) & 0xFFFF) + head


def entry(name, data=None):
    folder = data is None
    data = data or b""
    raw = name.encode("ascii")
    body = struct.pack("<IIBIIBBHI", len(data), len(data), 2, 0 if folder else zlib.crc32(data),
                       DOS_TIME, 20, 0x30, len(raw), 0x10 if folder else 0x20) + raw
    return block(0x74, 0x8000 | (0x00E0 if folder else 0), body) + data


def main():
    out = b"Rar!\x1a\x07\x00" + block(0x73, 0, b"\0" * 6)
    out += entry("a")
    out += entry("a\\b.txt", b"b dosyasi\r\n")
    out += entry("top.txt", b"ust dosya " * 300)
    out += entry("version.txt", b"ver 3.20\r\n")
    out += block(0x7B, 0x4000, b"")
    with open("ornek.rar", "wb") as f:
        f.write(out)


if __name__ == "__main__":
    main()
