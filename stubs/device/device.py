#!/usr/bin/env python3
"""Stand-in for the device on the serial port (the hardware can't be had on a build machine).

Plays the device on a pseudo-terminal, following shared device-protocol: frames are `p` + upper-case
hex + `\\r`. The SD card is a folder on this machine; the serial number is given.

    python3 device.py --card DIR --serial N --link PATH [--log FILE]

PATH becomes a symbolic link to the terminal: it is the port name the program opens. Every frame
received is appended to FILE when given. Mono's SerialPort needs ptyshim.c (LD_PRELOAD) to open it.
"""
import argparse
import os
import shutil
import signal
import sys
import tty


def checksum(hexpart):
    return "%02X" % (sum(bytes.fromhex(hexpart)) & 0xFF)


def frame(hexpart):
    return "p" + hexpart + checksum(hexpart)


class Device:
    def __init__(self, card, serial, log):
        self.card = os.path.abspath(card)
        self.serial = serial
        self.log = log
        self.open_file = None

    def local(self, path):
        parts = [p for p in path.replace("/", "\\").split("\\") if p]
        return os.path.join(self.card, *parts)

    def version(self):
        try:
            with open(os.path.join(self.card, "version.txt"), "rb") as f:
                line = f.readline().rstrip(b"\r\n")
        except OSError:
            line = b""
        return line[:11].ljust(11, b"\0")

    def files(self, below):
        root = self.local(below)
        out = []
        for folder, dirs, names in os.walk(root):
            dirs.sort()
            for name in sorted(names):
                rel = os.path.relpath(os.path.join(folder, name), self.card)
                out.append("\\" + rel.replace(os.sep, "\\"))
        return out

    def answer(self, text):
        """Replies to one frame, as a list of frames."""
        if self.log:
            with open(self.log, "a") as f:
                f.write(text + "\n")
        h = text[1:].upper()
        if not text.startswith("p") or len(h) < 6:
            return [frame("0107000001")]
        if h.startswith("01070402"):
            return [frame("01070404" + "%08X" % self.serial)]
        if h.startswith("0107040410"):
            return [frame("01070404" + self.version().hex().upper())]
        if h in ("01079F", "010704FC"):
            return []
        if h.startswith("0107CC13"):
            for name in os.listdir(self.card):
                p = os.path.join(self.card, name)
                shutil.rmtree(p) if os.path.isdir(p) else os.remove(p)
            return [frame("0107CC1300")]
        if h.startswith("010777E1") or h.startswith("010777E0"):
            return [frame("0107" + h[4:8] + "00")]
        group = h[4:8]
        if group == "CD07":
            if self.open_file:
                self.open_file.close()
                self.open_file = None
            return [frame("0107CD0700")]
        if group == "CDFE":
            if not self.open_file:
                return [frame("0107CDFE01")]
            number, length = int(h[8:12], 16), int(h[12:16], 16)
            self.open_file.seek(number * 2048)
            self.open_file.write(bytes.fromhex(h[16:16 + 2 * length]))
            self.open_file.flush()
            return [frame("0107CDFE00")]
        if group in ("CD11", "CD08", "CD09", "CD01"):
            path = bytes.fromhex(h[8:-4]).decode("latin-1")
            local = self.local(path)
            if group == "CD11":
                return [frame("0107CD1100" + f.encode("latin-1").hex().upper()) for f in self.files(path)] \
                    + [frame("0107CD1100")]
            if group == "CD08":
                if not os.path.isfile(local):
                    return [frame("0107CD0804")]
                os.remove(local)
                return [frame("0107CD0800")]
            if os.path.exists(local):
                return [frame("0107" + group + "08")]
            if not os.path.isdir(os.path.dirname(local)):
                return [frame("0107" + group + "06")]
            if group == "CD09":
                os.mkdir(local)
            else:
                if self.open_file:
                    self.open_file.close()
                self.open_file = open(local, "w+b")
            return [frame("0107" + group + "00")]
        return [frame("0107" + group + "01")]


def main():
    ap = argparse.ArgumentParser()
    ap.add_argument("--card", required=True)
    ap.add_argument("--serial", required=True, type=int)
    ap.add_argument("--link", required=True)
    ap.add_argument("--log")
    args = ap.parse_args()

    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.lexists(args.link):
        os.remove(args.link)
    os.symlink(os.ttyname(slave), args.link)

    def stop(*_):
        if os.path.lexists(args.link):
            os.remove(args.link)
        sys.exit(0)

    signal.signal(signal.SIGTERM, stop)
    signal.signal(signal.SIGINT, stop)

    device = Device(args.card, args.serial, args.log)
    print("listening", flush=True)
    buffer = b""
    while True:
        try:
            data = os.read(master, 65536)
        except OSError:
            continue
        buffer += data
        while b"\r" in buffer:
            line, buffer = buffer.split(b"\r", 1)
            text = line.decode("latin-1").strip("\n\0")
            if not text:
                continue
            for reply in device.answer(text):
                os.write(master, (reply + "\r").encode("latin-1"))


if __name__ == "__main__":
    main()
