"""Stand-in for the launcher's update server and the image server: serves FOLDER on 127.0.0.1:PORT.
GET /launcher/index.php answers the JSON list of the files in FOLDER/launcher with their MD5;
any other path is a file of FOLDER (/launcher/<fichier>, /logo.png).
Usage: python3 stubs/serveur.py PORT FOLDER"""
import functools, hashlib, http.server, json, os, sys

class Gestionnaire(http.server.SimpleHTTPRequestHandler):
    def do_GET(self):
        if self.path != "/launcher/index.php":
            return super().do_GET()
        dossier = os.path.join(self.directory, "launcher")
        liste = []
        for nom in sorted(os.listdir(dossier)):
            with open(os.path.join(dossier, nom), "rb") as f:
                liste.append({"fichier": nom, "md5": hashlib.md5(f.read()).hexdigest()})
        corps = json.dumps(liste).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(corps)))
        self.end_headers()
        self.wfile.write(corps)

port, dossier = int(sys.argv[1]), sys.argv[2]
http.server.ThreadingHTTPServer(("127.0.0.1", port), functools.partial(Gestionnaire, directory=dossier)).serve_forever()
