#!/usr/bin/env bash
# Stand-in for the game's install folder, the host these machines lack. It is not the game: it only
# makes the files that BotErsetzen.Change reads and writes, filled with made-up content.
# Usage: stubs/game.sh FOLDER
set -eu
Ordner=$1
mkdir -p "$Ordner/Modfiles"
# The exe: filler bytes that Change overwrites at the listed positions.
head -c 4096 /dev/zero | tr '\0' 'x' > "$Ordner/Stronghold Crusader.exe"
for N in 1 2 3; do
    mkdir -p "$Ordner/Modfiles/Positions/$N"
    for k in 0 1 2 3 4; do echo $((N * 1000 + k * 100)); done > "$Ordner/Modfiles/Positions/$N/SoundPosition$N.txt"
    for k in 0 1 2 3 4; do echo $((N * 1000 + 500 + k * 100)); done > "$Ordner/Modfiles/Positions/$N/AIVPosition$N.txt"
done
# The text list: 40 header lines, then a ">" marker every 41 lines; every fifth marker from the third
# on is an empty entry (two empty lines). No marker or empty line falls in the lines Change replaces.
awk 'BEGIN {
    for (i = 0; i < 3940; i++) {
        j = i - 40
        if (i < 40) print "Header " i
        else if (j % 41 == 0) { print ">" j / 41; if (j / 41 % 5 == 2) { print ""; print ""; i += 2 } }
        else print "Text " i
    }
}' > "$Ordner/Modfiles/Crusader2.txt"
for Bot in Wolf Schlange; do
    mkdir -p "$Ordner/Modfiles/$Bot"
    for k in $(seq 0 54); do echo "$Bot line $k"; done > "$Ordner/Modfiles/$Bot/${Bot}Lines.txt"
done
