#!/usr/bin/env python3
"""Stand-in for the vendor's licence and update server; the real one is the vendor's and is not rebuilt.

It knows no account, so every activation, move to this machine and renewal is refused (401, wrong e-mail
or password). It serves the update feed at /backupusb/appcast.xml: stubs/appcast.xml, or the file that the
variable BACKUPUSB_APPCAST names. It listens on 127.0.0.1 only, on the port given as the first argument or
in BACKUPUSB_PORT (default 8765).

    python3 stubs/server.py 8765      # then start the program with BACKUPUSB_SERVER=http://127.0.0.1:8765
"""
import json
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

FEED = os.environ.get("BACKUPUSB_APPCAST") or os.path.join(os.path.dirname(os.path.abspath(__file__)), "appcast.xml")
PORT = int(sys.argv[1] if len(sys.argv) > 1 else os.environ.get("BACKUPUSB_PORT", "8765"))


class Handler(BaseHTTPRequestHandler):
    def answer(self, code, body, content_type):
        self.send_response(code)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        if self.path != "/backupusb/appcast.xml":
            return self.answer(404, b"not found", "text/plain")
        with open(FEED, "rb") as feed:
            self.answer(200, feed.read(), "application/rss+xml")

    def do_POST(self):
        self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if self.path not in ("/backupusb/activate", "/backupusb/swap", "/backupusb/renew"):
            return self.answer(404, b"not found", "text/plain")
        self.answer(401, json.dumps({"error": "unknown account"}).encode(), "application/json")


if __name__ == "__main__":
    print(f"stand-in licence and update server on http://127.0.0.1:{PORT}", flush=True)
    ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
