"""Stand-in for the ad service at http://services.example, which cannot be had here.

Serves the ad list (ads.xml beside this file) at /ads/freeMedicalSpellChecker and the images it
names from images/, and answers 404 to anything else. It takes requests in proxy form
(GET http://services.example/... HTTP/1.1), so http_proxy=http://127.0.0.1:PORT points the
program at it. Usage: python3 stubs/ad_service.py PORT
"""
import http.server
import os
import sys
import urllib.parse

HERE = os.path.dirname(os.path.abspath(__file__))
FILES = {"/ads/freeMedicalSpellChecker": ("ads.xml", "application/xml")}
for name in os.listdir(os.path.join(HERE, "images")):
    FILES["/ads/images/" + name] = (os.path.join("images", name), "image/png")


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        found = FILES.get(url.path) if url.hostname in (None, "services.example") else None
        if found is None:
            self.send_error(404)
            return
        with open(os.path.join(HERE, found[0]), "rb") as f:
            body = f.read()
        self.send_response(200)
        self.send_header("Content-Type", found[1])
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
