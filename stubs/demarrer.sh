#!/usr/bin/env bash
# Starts SolvaTra against the stand-ins: builds it and the stand-in launcher, lays a folder for
# stubs/serveur.py (launcher/Lanceur.exe, launcher/donnees.txt, logo.png), starts that server on 127.0.0.1,
# points a copy of the starter's config at it and runs the starter. Usage: bash stubs/demarrer.sh [PORT]
set -e
cd "$(dirname "$0")/.."
port=${1:-8765}
dir=$(mktemp -d)
dotnet build src -nologo -v q -o "$dir/starter"
dotnet build stubs/Lanceur -nologo -v q -o "$dir/lanceur"
mkdir -p "$dir/www/launcher"
cp "$dir/lanceur/Lanceur.exe" "$dir/www/launcher/"
echo "donnees du launcher" > "$dir/www/launcher/donnees.txt"
cp src/Resources/glorious_ultralight.png "$dir/www/logo.png"
sed -i "s#https://www\.rp-[a-z]*\.example/#http://127.0.0.1:$port/#" "$dir/starter/SolvaTra.exe.config"
# As on Windows, the browser emulation key exists already (Mono keeps its registry in files)
[ "$(id -u)" = 0 ] && mkdir -p "/etc/mono/registry/LocalMachine/software/microsoft/internet explorer/main/featurecontrol/feature_browser_emulation"
python3 stubs/serveur.py "$port" "$dir/www" &
trap 'kill $!; rm -rf "$dir"' EXIT
until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.1; done
if [ -n "$DISPLAY" ]; then mono "$dir/starter/SolvaTra.exe"; else xvfb-run -a mono "$dir/starter/SolvaTra.exe"; fi
sleep 1
