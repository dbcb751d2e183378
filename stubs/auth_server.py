#!/usr/bin/env python3
"""Stand-in for the auth and licence service (queryAuth, the authpage list, dealCardOnLine).

It always refuses: every POST gets {"code": 4030, "msg": "...refused...", "data": {"method": path,
"params": what it received}}, every GET {"content": []}. Listens on localhost:23490 (or argv[1]).
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer


class Handler(BaseHTTPRequestHandler):
    def reply(self, body):
        data = json.dumps(body, ensure_ascii=False).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        self.reply({"content": []})

    def do_POST(self):
        raw = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8")
        try:
            params = json.loads(raw) if raw else None
        except ValueError:
            params = raw
        self.reply({"code": 4030, "msg": "authorization refused by the stand-in service",
                    "data": {"method": self.path, "params": params}})


if __name__ == "__main__":
    HTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 23490), Handler).serve_forever()
