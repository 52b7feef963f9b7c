# Stand-in for the IP lookup service (ip.guide): an HTTP server that answers every GET with
# {"ip": "<the caller's address as this server sees it>"}.
# Start: python3 stubs/ip_lookup.py HOST PORT   (HOST may be IPv4 or IPv6, such as ::1)
import json
import socket
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        body = json.dumps({"ip": self.client_address[0]}).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


class Server(HTTPServer):
    address_family = socket.AF_INET6 if ":" in sys.argv[1] else socket.AF_INET


Server((sys.argv[1], int(sys.argv[2])), Handler).serve_forever()
