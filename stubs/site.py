# Stand-in for the game's patch site: serves a folder on 127.0.0.1 by the request's path. The updater
# reaches it as its proxy (http_proxy), so a request line holds the whole URL and only its path counts.
# Usage: python3 site.py PORT FOLDER
import functools
import http.server
import sys
import urllib.parse


class Handler(http.server.SimpleHTTPRequestHandler):
    def translate_path(self, path):
        return super().translate_path(urllib.parse.urlsplit(path).path)


http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])),
                                functools.partial(Handler, directory=sys.argv[2])).serve_forever()
