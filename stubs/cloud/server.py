#!/usr/bin/env python3
"""Stand-in for the cloud service of ranked profiles, a server that can't be had here.

Serves on 127.0.0.1 (the port is the first argument, 0 for any free one; it prints
"listening on PORT"): PUT /ranked-profiles stores the profile in its body under its
PluginIdentifier, GET /ranked-profiles?identifier=… returns the one stored for that plugin, or 404.
It keeps what it is given, less the row ids of the database it came from.
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlparse

LOCAL_IDS = ("Id", "RankedProfileId")
profiles = {}


def without_local_ids(value):
    if isinstance(value, dict):
        return {k: without_local_ids(v) for k, v in value.items() if k not in LOCAL_IDS}
    if isinstance(value, list):
        return [without_local_ids(v) for v in value]
    return value


class Handler(BaseHTTPRequestHandler):
    def do_PUT(self):
        if urlparse(self.path).path != "/ranked-profiles":
            self.send_error(404)
            return
        profile = json.loads(self.rfile.read(int(self.headers["Content-Length"])))
        if not profile.get("PluginIdentifier"):
            self.send_error(400, "PluginIdentifier is missing")
            return
        profiles[profile["PluginIdentifier"]] = without_local_ids(profile)
        self.send_response(204)
        self.end_headers()

    def do_GET(self):
        url = urlparse(self.path)
        identifier = parse_qs(url.query).get("identifier", [None])[0]
        if url.path != "/ranked-profiles" or identifier not in profiles:
            self.send_error(404)
            return
        body = json.dumps(profiles[identifier]).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, format, *args):
        sys.stderr.write(format % args + "\n")


if __name__ == "__main__":
    server = HTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 0), Handler)
    print(f"listening on {server.server_port}", flush=True)
    server.serve_forever()
