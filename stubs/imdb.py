# Stand-in for the OMDb service (IMDb ratings), which can't be reached here.
# python3 imdb.py PORT: answers ?t=TITLE&y=YEAR in OMDb's XML form from ratings.tsv
# beside it, and serves any other path as a file from the folder it was started in.
import http.server, os, sys, urllib.parse
from xml.sax.saxutils import quoteattr

rows = [l.rstrip('\n').split('\t') for l in open(os.path.join(os.path.dirname(__file__), 'ratings.tsv'))]


class Handler(http.server.SimpleHTTPRequestHandler):
    def do_GET(self):
        q = urllib.parse.parse_qs(urllib.parse.urlparse(self.path).query)
        if 't' not in q:
            return super().do_GET()
        y = q.get('y', [''])[0]
        found = [r for r in rows if r[0].lower() == q['t'][0].lower() and y in ('', r[1])]
        if found:
            t, y, rating, votes = found[0]
            body = '<root response="True"><movie title=%s year="%s" imdbRating="%s" imdbVotes="%s"/></root>' % (quoteattr(t), y, rating, votes)
        else:
            body = '<root response="False"><error>Movie not found!</error></root>'
        self.send_response(200)
        self.send_header('Content-Type', 'text/xml')
        self.end_headers()
        self.wfile.write(body.encode())


http.server.HTTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()
