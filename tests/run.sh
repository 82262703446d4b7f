#!/bin/bash
# Builds MovieSieve, starts the IMDb stand-in and checks each job; the last line counts.
cd "$(dirname "$0")"
T=$(mktemp -d)
dotnet build ../src -o "$T/bin" -v q -nologo >&2 || exit 1
cp "$T/bin/MovieSieve.dll.config" "$T/base.config"
python3 ../stubs/imdb.py 8088 2>/dev/null &
S=$!
trap 'kill $S; rm -rf "$T"' EXIT
sleep 1
P=0 F=0
t() { if "${@:2}"; then P=$((P+1)); else F=$((F+1)); echo "FAIL: $1"; fi; }
cfg() { sed "$@" "$T/base.config" > "$T/bin/MovieSieve.dll.config"; }
run() { (cd "$T" && timeout 5 dotnet bin/MovieSieve.dll "$@" </dev/null > out 2>&1); }
has() { grep -qF -- "$1" "$T/out"; }
lacks() { ! has "$1"; }
FEED=http://127.0.0.1:8088/feed.xml

run
t usage has "Usage: MovieSieve %feedURL%"

cfg '/save-path/d'
run $FEED
t "missing save-path" has "Is it there??"
cfg '/min-votes/s/1000/many/'
run $FEED
t "min-votes no number" has "Check the min-votes key!!"

cfg ''
run $FEED
t "good movie saved" cmp -s movie.torrent "$T/torrents/The Matrix.torrent"
t "only the good one" [ "$(ls "$T/torrents")" = "The Matrix.torrent" ]
t "unwanted release" has "Nice Film 2012 CAM XviD: not a release we want"
t "unknown movie" has "Unknown Flick: not rated"
run $FEED
t "nothing new" lacks Saved

mkdir "$T/got"
cfg -e "s|\"args\" value=\"\"|\"args\" value=\"{torrent} $T/got\"|" -e '/torrentProgramPath/s/""/"cp"/'
rm -r "$T/torrents"
run $FEED
t "handed on" [ -f "$T/got/The Matrix.torrent" ]
cfg '/"args"/s/""/"cp"/'
run $FEED
t "args lack {torrent} ends" [ $? = 0 ]
t "args lack {torrent}" has "don't contain the {torrent} variable!"

echo "$P passed, $F failed"
[ $F = 0 ]
