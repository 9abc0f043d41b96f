#!/usr/bin/env python3
"""Stand-in for SQL Server (which can't be had on a build machine) for the program's Sp queries.

Speaks the part of the TDS protocol that the SqlClient uses for them: pre-login (no encryption),
login (any user and database), a SQL batch answered with text columns and rows, or an error that
makes the client throw SqlException. Batches run on an SQLite database made from seed.sql beside
it; SQL Server's `SELECT TOP n ...` becomes SQLite's `... LIMIT n`, nothing else is translated.

    python3 tds.py [--host 127.0.0.1] [--port 1433] [--seed seed.sql]
"""
import argparse
import os
import re
import socketserver
import sqlite3
import struct
import sys
import threading

PRELOGIN, LOGIN7, SQL_BATCH, REPLY = 0x12, 0x10, 0x01, 0x04
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # Latin1_General_CI_AS


def b_varchar(text):
    return bytes([len(text)]) + text.encode("utf-16-le")


def us_varchar(text):
    return struct.pack("<H", len(text)) + text.encode("utf-16-le")


def env_change(kind, new, old=b""):
    body = bytes([kind]) + new + old
    return b"\xE3" + struct.pack("<H", len(body)) + body


def done(status, rows=0, cmd=0):
    return b"\xFD" + struct.pack("<HHQ", status, cmd, rows)


def error(message, number=208):
    body = struct.pack("<iBB", number, 1, 16) + us_varchar(message) + b_varchar("sqlserver-stand-in") \
        + b_varchar("") + struct.pack("<i", 1)
    return b"\xAA" + struct.pack("<H", len(body)) + body


def result(columns, rows):
    out = b"\x81" + struct.pack("<H", len(columns))
    for name in columns:
        out += struct.pack("<IH", 0, 0x0001) + b"\xE7" + struct.pack("<H", 8000) + COLLATION + b_varchar(name)
    for row in rows:
        out += b"\xD1"
        for value in row:
            if value is None:
                out += b"\xFF\xFF"
            else:
                data = str(value).encode("utf-16-le")
                out += struct.pack("<H", len(data)) + data
    return out + done(0x0010, len(rows), 0xC1)


def prelogin_reply():
    options = [(0x00, bytes([11, 0, 0x0C, 0x38, 0, 0])), (0x01, b"\x02"), (0x02, b"\x00"), (0x03, b""), (0x04, b"\x00")]
    offset = len(options) * 5 + 1
    table, data = b"", b""
    for token, value in options:
        table += struct.pack(">BHH", token, offset + len(data), len(value))
        data += value
    return table + b"\xFF" + data


def login_reply(database):
    name = "Microsoft SQL Server"
    ack = struct.pack("<B", 1) + bytes([0x74, 0x00, 0x00, 0x04]) + b_varchar(name) + bytes([11, 0, 0x0C, 0x38])
    return env_change(1, b_varchar(database), b_varchar("master")) \
        + env_change(7, bytes([len(COLLATION)]) + COLLATION, b"\x00") \
        + b"\xAD" + struct.pack("<H", len(ack)) + ack \
        + env_change(4, b_varchar("4096"), b_varchar("4096")) \
        + done(0)


def login_database(payload):
    offset, length = struct.unpack_from("<HH", payload, 36 + 4 * 8)
    return payload[offset:offset + 2 * length].decode("utf-16-le") or "master"


def to_sqlite(sql):
    sql = sql.strip().rstrip(";")
    m = re.match(r"(?is)^\s*SELECT\s+TOP\s+(\d+)\s+(.*)$", sql)
    return "SELECT %s LIMIT %s" % (m.group(2), m.group(1)) if m else sql


class Handler(socketserver.BaseRequestHandler):
    def read_message(self):
        kind, payload = None, b""
        while True:
            header = self.read(8)
            if header is None:
                return None, None
            kind, status, length = struct.unpack(">BBH", header[:4])
            payload += self.read(length - 8) or b""
            if status & 0x01:
                return kind, payload

    def read(self, n):
        data = b""
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk:
                return None
            data += chunk
        return data

    def send(self, payload):
        size = 4096 - 8
        parts = [payload[i:i + size] for i in range(0, len(payload), size)] or [b""]
        for i, part in enumerate(parts):
            status = 0x01 if i == len(parts) - 1 else 0x00
            self.request.sendall(struct.pack(">BBHHBB", REPLY, status, len(part) + 8, 0, (i + 1) & 0xFF, 0) + part)

    def handle(self):
        while True:
            kind, payload = self.read_message()
            if kind is None:
                return
            if kind == PRELOGIN:
                self.send(prelogin_reply())
            elif kind == LOGIN7:
                self.send(login_reply(login_database(payload)))
            elif kind == SQL_BATCH:
                headers = struct.unpack_from("<I", payload)[0]
                self.send(self.server.run(payload[headers:].decode("utf-16-le")))
            else:
                self.send(error("unsupported request %d" % kind, 40000) + done(0x0002))


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True

    def __init__(self, address, seed):
        super().__init__(address, Handler)
        self.lock = threading.Lock()
        self.db = sqlite3.connect(":memory:", check_same_thread=False)
        with open(seed, encoding="utf-8") as f:
            self.db.executescript(f.read())

    def run(self, sql):
        with self.lock:
            try:
                cursor = self.db.execute(to_sqlite(sql))
                if cursor.description is None:
                    self.db.commit()
                    return done(0x0010, max(cursor.rowcount, 0))
                return result([d[0] for d in cursor.description], cursor.fetchall())
            except sqlite3.Error as e:
                return error(str(e)) + done(0x0002)


def main():
    here = os.path.dirname(os.path.abspath(__file__))
    ap = argparse.ArgumentParser()
    ap.add_argument("--host", default="127.0.0.1")
    ap.add_argument("--port", type=int, default=1433)
    ap.add_argument("--seed", default=os.path.join(here, "seed.sql"))
    args = ap.parse_args()
    server = Server((args.host, args.port), args.seed)
    print("listening", flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        sys.exit(0)


if __name__ == "__main__":
    main()
