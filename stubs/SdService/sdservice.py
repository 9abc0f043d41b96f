#!/usr/bin/env python3
"""Stand-in for the update web service and its file folder (the maker's server can't be had here).

Answers the SOAP 1.1 calls (basicHttpBinding) of the program's SdService client at
/Service/SdService.svc from the data file beside it, and serves the files of a folder at
/Service/Files/. Device records added or changed by the calls live as long as the process.

    python3 sdservice.py --port 18083 [--host 127.0.0.1] [--data data.json] [--files FOLDER]

Each version's SERVER1 and SERVER2 links point at this server's own /Service/Files/sd.rar.
"""
import argparse
import json
import os
import sys
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape

SOAP = "http://schemas.xmlsoap.org/soap/envelope/"
TEMPURI = "http://tempuri.org/"
DC = "http://schemas.datacontract.org/2004/07/SdService"
ARRAYS = "http://schemas.microsoft.com/2003/10/Serialization/Arrays"
XSI = "http://www.w3.org/2001/XMLSchema-instance"


class Data:
    def __init__(self, path, base):
        with open(path, encoding="utf-8") as f:
            d = json.load(f)
        self.versions = d["versiyonlar"]
        self.overwrite = d.get("overwrite", {})
        self.folders = d.get("silinecekKlasorler", [])
        self.devices = d.get("cihazlar", [])
        self.base = base

    def version(self, v):
        if v is None:
            return None
        return {"ID": v["ID"], "SERVER1": self.base % "127.0.0.1", "SERVER2": self.base % "localhost",
                "VERSIYON1": v["VERSIYON1"]}

    def newest(self, similator, released_only):
        found = [v for v in self.versions
                 if v["similator"] == similator and (v["yayinda"] or not released_only)]
        return self.version(max(found, key=lambda v: v["ID"])) if found else None

    def version_id(self, text):
        return next((v["ID"] for v in self.versions if v["VERSIYON1"] == text), -1)

    def device(self, cihaz_id):
        return next((c for c in self.devices if c["CIHAZ_ID"] == cihaz_id), None)

    def device_record(self, cihaz_id):
        c = self.device(cihaz_id)
        if c is None:
            return None
        v = next((v for v in self.versions if v["ID"] == c["VERSIYON_ID"]), None)
        return dict(c, VERSIYON=self.version(v))


def text(el, name):
    child = el.find("{%s}%s" % (DC, name))
    return None if child is None or child.get("{%s}nil" % XSI) == "true" else (child.text or "")


def read_device(el):
    return {"CIHAZ_ID": text(el, "CIHAZ_ID"), "GUNCELLEME_AKTIF": text(el, "GUNCELLEME_AKTIF") == "true",
            "ID": int(text(el, "ID") or 0), "VERSIYON_ID": int(text(el, "VERSIYON_ID") or 0)}


def members(obj, order):
    out = []
    for name in order:
        value = obj[name]
        if value is None:
            out.append('<a:%s i:nil="true"/>' % name)
        elif isinstance(value, dict):
            out.append("<a:%s>%s</a:%s>" % (name, members(value, ["ID", "SERVER1", "SERVER2", "VERSIYON1"]), name))
        elif isinstance(value, bool):
            out.append("<a:%s>%s</a:%s>" % (name, "true" if value else "false", name))
        else:
            out.append("<a:%s>%s</a:%s>" % (name, escape(str(value)), name))
    return "".join(out)


def result(op, value):
    """The body of op's response: value is None, a bool, an int, a str, a list of str, or a dict."""
    tag = op + "Result"
    if value is None:
        inner = '<%s i:nil="true" xmlns:i="%s"/>' % (tag, XSI)
    elif isinstance(value, bool):
        inner = "<%s>%s</%s>" % (tag, "true" if value else "false", tag)
    elif isinstance(value, (int, str)):
        inner = "<%s>%s</%s>" % (tag, escape(str(value)), tag)
    elif isinstance(value, list):
        inner = '<%s xmlns:a="%s" xmlns:i="%s">%s</%s>' % (
            tag, ARRAYS, XSI, "".join("<a:string>%s</a:string>" % escape(s) for s in value), tag)
    else:
        order = ["ID", "SERVER1", "SERVER2", "VERSIYON1"] if "VERSIYON1" in value else \
            ["CIHAZ_ID", "GUNCELLEME_AKTIF", "ID", "VERSIYON", "VERSIYON_ID"]
        inner = '<%s xmlns:a="%s" xmlns:i="%s">%s</%s>' % (tag, DC, XSI, members(value, order), tag)
    return '<%sResponse xmlns="%s">%s</%sResponse>' % (op, TEMPURI, inner, op)


def call(data, op, args):
    if op == "ServerKontrol":
        return "OK"
    if op == "SonVersiyon":
        return data.newest(args[0].text == "true", True)
    if op == "SonVersiyonNoCheck":
        return data.newest(args[0].text == "true", False)
    if op == "VersiyonId":
        return data.version_id(args[0].text or "")
    if op == "CihazKayitlimi":
        return data.device(args[0].text) is not None
    if op == "CihazVersiyonu":
        return data.device_record(args[0].text)
    if op == "CihazSdVersiyonEkle":
        new = read_device(args[0])
        if data.device(new["CIHAZ_ID"]) is not None:
            return False
        new["ID"] = max([c["ID"] for c in data.devices] + [0]) + 1
        data.devices.append(new)
        return True
    if op == "CihazSVersiyonGuncelle":
        changed = read_device(args[0])
        c = data.device(changed["CIHAZ_ID"])
        if c is None:
            return False
        c["VERSIYON_ID"] = changed["VERSIYON_ID"]
        c["GUNCELLEME_AKTIF"] = changed["GUNCELLEME_AKTIF"]
        return True
    if op == "OverwriteFiles":
        return data.overwrite.get(args[0].text or "", [])
    if op == "FoldersToBeDeleted":
        return data.folders
    raise KeyError(op)


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def send(self, code, body, content_type):
        self.send_response(code)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(body)

    def do_GET(self):
        prefix = "/Service/Files/"
        name = self.path.split("?")[0][len(prefix):]
        path = os.path.join(self.server.files, name)
        if not self.path.startswith(prefix) or "/" in name or ".." in name or not os.path.isfile(path):
            return self.send(404, b"not found", "text/plain")
        with open(path, "rb") as f:
            self.send(200, f.read(), "application/octet-stream")

    do_HEAD = do_GET

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if self.path.split("?")[0] != "/Service/SdService.svc":
            return self.send(404, b"not found", "text/plain")
        try:
            request = ET.fromstring(body).find("{%s}Body" % SOAP)[0]
            op = request.tag.split("}")[1]
            reply = result(op, call(self.server.data, op, list(request)))
            code = 200
        except Exception as e:  # a SOAP fault, as the client expects it
            reply = '<s:Fault><faultcode>s:Client</faultcode><faultstring>%s</faultstring></s:Fault>' % escape(repr(e))
            code = 500
        envelope = '<s:Envelope xmlns:s="%s"><s:Body>%s</s:Body></s:Envelope>' % (SOAP, reply)
        self.send(code, envelope.encode("utf-8"), "text/xml; charset=utf-8")

    def log_message(self, *args):
        pass


def main():
    here = os.path.dirname(os.path.abspath(__file__))
    ap = argparse.ArgumentParser()
    ap.add_argument("--host", default="127.0.0.1")
    ap.add_argument("--port", type=int, required=True)
    ap.add_argument("--data", default=os.path.join(here, "data.json"))
    ap.add_argument("--files", default=os.getcwd())
    args = ap.parse_args()
    server = ThreadingHTTPServer((args.host, args.port), Handler)
    server.daemon_threads = True
    server.data = Data(args.data, "http://%%s:%d/Service/Files/sd.rar" % args.port)
    server.files = args.files
    print("listening", flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        sys.exit(0)


if __name__ == "__main__":
    main()
