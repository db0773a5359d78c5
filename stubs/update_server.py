#!/usr/bin/env python3
"""Stand-in for the two outside servers of TwoDnsClient, which cannot be reached from here: the
IP lookup server and the dynamic-DNS update server. Both are served on 127.0.0.1.

Usage: python3 stubs/update_server.py PORT HOSTNAME:USERNAME:PASSWORD [...]

GET /update?hostname=H&ip=A, with HTTP Basic authentication, registers A for H; any other GET
answers the caller's address as {"IP": "..."}.
"""
import base64
import http.server
import json
import sys
import urllib.parse

port = int(sys.argv[1])
accounts = set(tuple(arg.split(":", 2)) for arg in sys.argv[2:])    # (hostname, username, password)
records = {}                                                       # hostname -> registered address


class Handler(http.server.BaseHTTPRequestHandler):
    def answer(self, status, text, headers=()):
        body = text.encode("utf-8")
        self.send_response(status)
        for name, value in headers:
            self.send_header(name, value)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        if url.path != "/update":
            self.answer(200, json.dumps({"IP": self.client_address[0]}), [("Content-Type", "application/json")])
            return
        auth = self.headers.get("Authorization", "")
        username, password = None, None
        if auth.startswith("Basic "):
            username, _, password = base64.b64decode(auth[6:]).decode("utf-8").partition(":")
        if not any(user == username and pw == password for _, user, pw in accounts):
            self.answer(401, "badauth", [("WWW-Authenticate", 'Basic realm="update"')])
            return
        query = urllib.parse.parse_qs(url.query)
        hostname = query.get("hostname", [""])[0]
        address = query.get("ip", [""])[0]
        if (hostname, username, password) not in accounts:
            self.answer(200, "nohost")
            return
        records[hostname] = address
        print("update: %s -> %s (%s)" % (hostname, address, username), flush=True)
        self.answer(200, "good " + address)

    def log_message(self, format, *args):
        pass


http.server.HTTPServer(("127.0.0.1", port), Handler).serve_forever()
