#!/usr/bin/env python3
"""Stand-in for the update server that AutoUpdateService asks (not the real one): version.php lists
the builds found in a folder as JSON, download.php?file= sends one of them.

A build is a file named <name>-<version>.exe (the program) or .msi (its installer), optionally
-x64 or -x86 before the extension; without either it serves both architectures.

    python3 update_server.py FOLDER [PORT]      # then http://127.0.0.1:PORT/ is the base address
"""
import json
import os
import re
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

BUILD = re.compile(r"-(\d+(?:\.\d+){1,3})(?:-(x64|x86))?\.(exe|msi)$", re.IGNORECASE)


def versions(folder):
    entries = {}
    for name in sorted(os.listdir(folder)):
        match = BUILD.search(name)
        if not match:
            continue
        version, arch, ext = match.groups()
        entry = entries.setdefault(version, {"version": version, "enabled": True})
        kind = "filename" if ext.lower() == "exe" else "installer"
        for each in [arch.lower()] if arch else ["x64", "x86"]:
            entry[f"{kind}_{each}"] = name
    return list(entries.values())


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlparse(self.path)
        folder = self.server.folder
        if url.path == "/version.php":
            body, kind = json.dumps(versions(folder)).encode(), "application/json"
        elif url.path == "/download.php":
            name = os.path.basename(parse_qs(url.query).get("file", [""])[0])
            path = os.path.join(folder, name)
            if not name or not os.path.isfile(path):
                return self.send_error(404)
            with open(path, "rb") as file:
                body, kind = file.read(), "application/octet-stream"
        else:
            return self.send_error(404)
        self.send_response(200)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[2]) if len(sys.argv) > 2 else 8080), Handler)
    server.folder = sys.argv[1]
    print(f"serving {server.folder} on http://127.0.0.1:{server.server_port}/", flush=True)
    server.serve_forever()
