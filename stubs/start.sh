#!/usr/bin/env bash
# Starts the launcher here as a player would: it builds the launcher into stubs/run/client, the
# game-client and user32 stand-ins, serves the update-server stand-in (stubs/feed) on 127.0.0.1,
# runs the launcher in the foreground and stops the feed server when the launcher exits.
# FEED_PORT sets the feed's port (8480); BASE_URL sets launcher.ini's BaseUrl (the feed), so a
# closed port there shows the launcher falling back to the mirror, FallbackBaseUrl (the feed).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
client=$here/run/client
feed=$here/run/feed
port=${FEED_PORT:-8480}
mirror=http://127.0.0.1:$port/

dotnet build "$here/../src" -nologo -v q -o "$client"
printf 'BaseUrl=%s\nFallbackBaseUrl=%s\n' "${BASE_URL:-$mirror}" "$mirror" > "$client/launcher.ini"

# user32 stand-in, mapped for Mono beside the generated startup element
gcc -shared -fPIC -o "$client/libuser32.so" "$here/user32/user32.c"
config=$client/DravaViaLauncher.exe.config
grep -q dllmap "$config" ||
    sed -i "s|</configuration>|  <dllmap dll=\"user32.dll\" target=\"$client/libuser32.so\" />\n</configuration>|" "$config"

# the feed: its files with the game-client stand-in, and a manifest computed from them
rm -rf "$feed"
cp -r "$here/feed" "$feed"
mcs -nologo -out:"$feed/files/Main.exe" "$here/game/Main.cs"
cd "$feed"
entries=""
while IFS= read -r file; do
    entries+="${entries:+, }{\"p\": \"${file#files/}\", \"s\": $(stat -c %s "$file"), \"h\": \"$(sha256sum "$file" | cut -d' ' -f1)\"}"
done < <(find files -type f | sort)
sed -e "s|@FILES@|[$entries]|" -e "s|@BASE@|$mirror|g" manifest.template.json > manifest.json

python3 -m http.server "$port" --bind 127.0.0.1 > "$here/run/feed.log" 2>&1 &
server=$!
trap 'kill $server' EXIT
for _ in $(seq 50); do
    python3 -c "import socket; socket.create_connection(('127.0.0.1', $port))" 2>/dev/null && break
    sleep 0.1
done

cd "$client"
mono DravaViaLauncher.exe
