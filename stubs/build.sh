# Sourced by start.sh and by the README's test command: builds the updater (out/app), the stand-in game
# at its old and new version (out/game1.00, out/game1.01) and at 1.9 for the tests, the Windows API stand-in
# (out/lib/libuser32.so), and sets what Mono needs to find that library.
set -e
cd "$(dirname "${BASH_SOURCE[0]}")/.."
dotnet build Updater.csproj -o out/app -v q -nologo
for version in 1.00 1.01 1.9; do
    dotnet build stubs/RefRain -p:InformationalVersion=$version -o out/game$version -v q -nologo
done
mkdir -p out/lib
gcc -shared -fPIC -o out/lib/libuser32.so stubs/win32.c
export LD_PRELOAD=$PWD/out/lib/libuser32.so LD_LIBRARY_PATH=$PWD/out/lib
