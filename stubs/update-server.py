#!/usr/bin/env python3
"""Stand-in for TiVo Reader's update server (updates.example), which can't be had here.

Answers each GET on 127.0.0.1 with the file under the served folder (stubs/updates, or the
folder given) that the request's path names, whatever host the request names, so it also
works as the HTTP proxy that Mono takes from http_proxy:

    python3 stubs/update-server.py 8765 [folder]
    http_proxy=http://127.0.0.1:8765 no_proxy=127.0.0.1,localhost stubs/run-tivoreader
"""
import http.server
import os
import sys
import urllib.parse

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 8765
ROOT = os.path.abspath(sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(__file__), 'updates'))


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        path = os.path.normpath(os.path.join(ROOT, urllib.parse.urlsplit(self.path).path.lstrip('/')))
        if not path.startswith(ROOT + os.sep) or not os.path.isfile(path):
            self.send_error(404)
            return
        with open(path, 'rb') as f:
            data = f.read()
        self.send_response(200)
        self.send_header('Content-Type', 'text/xml')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)


print('serving %s on 127.0.0.1:%d' % (ROOT, PORT), flush=True)
http.server.ThreadingHTTPServer(('127.0.0.1', PORT), Handler).serve_forever()
