#!/usr/bin/env python3
"""Stand-in for TiVo Reader's update server (updates.example), which can't be had here.

Works as the HTTP proxy that Mono takes from http_proxy: each CONNECT, whatever host it names,
is answered over TLS with a certificate for updates.example, and each GET inside it with the
file under the served folder (stubs/updates, or the folder given) that the path names. Plain
GETs are refused, as the program asks for its update file over https only. On its first start
it makes the certificate with openssl (kept in ~/.cache/tivoreader-update-server) and adds it
to the user's Mono trust store with cert-sync:

    python3 stubs/update-server.py 8765 [folder]
    http_proxy=http://127.0.0.1:8765 no_proxy=127.0.0.1,localhost stubs/run-tivoreader
"""
import http.server
import os
import ssl
import subprocess
import sys
import urllib.parse

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 8765
ROOT = os.path.abspath(sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(__file__), 'updates'))
KEYS = os.path.join(os.path.expanduser('~'), '.cache', 'tivoreader-update-server')
CERT, KEY = os.path.join(KEYS, 'cert.pem'), os.path.join(KEYS, 'key.pem')

if not os.path.isfile(CERT):
    os.makedirs(KEYS, exist_ok=True)
    subprocess.run(['openssl', 'req', '-x509', '-newkey', 'rsa:2048', '-nodes', '-days', '3650', '-keyout', KEY, '-out', CERT,
                    '-subj', '/CN=updates.example', '-addext', 'subjectAltName=DNS:updates.example'], check=True, capture_output=True)
subprocess.run(['cert-sync', '--quiet', '--user', CERT], check=True, capture_output=True)
CONTEXT = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
CONTEXT.load_cert_chain(CERT, KEY)


class Handler(http.server.BaseHTTPRequestHandler):
    def do_CONNECT(self):
        self.send_response(200, 'Connection established')
        self.end_headers()
        self.close_connection = True
        Handler(CONTEXT.wrap_socket(self.connection, server_side=True), self.client_address, self.server)

    def do_GET(self):
        path = os.path.normpath(os.path.join(ROOT, urllib.parse.urlsplit(self.path).path.lstrip('/')))
        if not isinstance(self.connection, ssl.SSLSocket):
            self.send_error(403, 'https only')
            return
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
