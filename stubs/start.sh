#!/usr/bin/env bash
# The start command: builds what it needs (build.sh), lays out the game folder out/game with the old
# game 1.00 and the updater in out/game/Updater (the player's Config.txt stays), puts a patch to 1.01
# on the stand-in patch site (site.py) and runs the updater from its folder as the player does, with
# this command's arguments (none, a game exe path, or --config). While an updater runs, it only starts
# another one, which brings the first forward and exits.
. "$(dirname "$0")/build.sh"
port=${PORT:-8080}
if ! pgrep -f "mono Updater.exe" >/dev/null; then
    mkdir -p out/game
    find out/game -mindepth 1 -maxdepth 1 ! -name Config.txt -exec rm -rf {} +
    cp out/game1.00/RefRain.exe out/game/
    cp -r out/app out/game/Updater
    site=out/site/products/RefRain/patches
    rm -rf out/site
    mkdir -p $site/patch/data
    cp out/game1.01/RefRain.exe $site/patch/
    echo "stage 2" >$site/patch/data/stage2.txt
    (cd $site/patch && python3 -m zipfile -c ../patch101.zip RefRain.exe data)
    echo 1.01 >$site/version.txt
    printf '# version\turl\tsize\n1.01\thttp://www.daldalix.example/products/RefRain/patches/patch101.zip\t%s\n' \
        "$(stat -c %s $site/patch101.zip)" >$site/versions.txt
    python3 stubs/site.py $port out/site &
    trap "kill $!" EXIT
fi
cd out/game/Updater
export http_proxy=http://127.0.0.1:$port
if [ -n "$DISPLAY" ]; then mono Updater.exe "$@"; else xvfb-run -a mono Updater.exe "$@"; fi
