#!/usr/bin/env python3
# Stand-in for the maker's web service, which can't be had here. It listens on loopback only.
# GET /version answers the newest version and its download page (two lines) given below;
# GET /connectionhelp?app=..&port=.. serves a plain help page naming that app and port;
# POST /report saves each posted problem report to a file in the report folder.
# Usage: python3 stubs/webservice.py PORT NEWEST_VERSION DOWNLOAD_URL REPORT_FOLDER
import html
import os
import sys
import time
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlparse

port, newest_version, download_url, report_folder = sys.argv[1:5]


class Handler(BaseHTTPRequestHandler):
    def answer(self, body, content_type="text/plain; charset=utf-8"):
        data = body.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        url = urlparse(self.path)
        if url.path == "/version":
            self.answer(newest_version + "\n" + download_url + "\n")
        elif url.path == "/connectionhelp":
            query = parse_qs(url.query)
            app = html.escape(query.get("app", [""])[0])
            app_port = html.escape(query.get("port", [""])[0])
            self.answer("<html><body><h1>Connecting to %s</h1><p>Let the remote reach this computer on "
                        "TCP port %s: allow that port in the firewall and keep the phone on the same "
                        "network.</p></body></html>" % (app, app_port), "text/html; charset=utf-8")
        else:
            self.send_error(404)

    def do_POST(self):
        if urlparse(self.path).path != "/report":
            self.send_error(404)
            return
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        os.makedirs(report_folder, exist_ok=True)
        name = os.path.join(report_folder, "report-%d.txt" % time.time_ns())
        with open(name, "wb") as report:
            report.write(body)
        self.answer("saved\n")


HTTPServer(("127.0.0.1", int(port)), Handler).serve_forever()
