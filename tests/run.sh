#!/usr/bin/env bash
# Runs the built program (src/bin/Release/net48) under Mono in throwaway folders of drawings.
set -u
BUILD="$(cd "$(dirname "$0")/.." && pwd)/src/bin/Release/net48"
TMP=$(mktemp -d)
trap 'find "$TMP" -type f -name "*.svg" -delete; sleep 2; rm -rf "$TMP"' EXIT
passed=0; failed=0; errors=""

lay() { mkdir -p "$1/bin" && cp -r "$BUILD"/. "$1/bin"; }
svg() { echo "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"$3\" height=\"$4\"><rect width=\"$3\" height=\"$4\" fill=\"red\"/></svg>" > "$1/$2.svg"; }
size() { local b=($(od -An -tu1 -j16 -N8 "$1")); echo $(( b[2]*256 + b[3] ))x$(( b[6]*256 + b[7] )); }
check() { [ "$2" = "$3" ] || errors+="  $1: got '$2', want '$3'"$'\n'; }
waitfor() { for _ in $(seq 120); do eval "$1" && return 0; sleep 0.5; done; return 1; }

test_conversion() {
    local d="$TMP/bin/art.svg"; lay "$d"; lay "$TMP/empty"
    svg "$d" a 40 30; svg "$d" b 25 60; svg "$d" c 10 10; echo keep > "$d/c.png"
    out=$(cd / && timeout 60 mono "$d/bin/Program.exe"); check "exit code" "$?" 0
    check "OK for a" "$(grep -c "CONVERTENDO a (DIR: $d/a.svg) ... OK" <<< "$out")" 1
    check "OKs" "$(grep -c "OK" <<< "$out")" 2
    check "a.png size" "$(size "$d/a.png")" 40x30
    check "b.png size" "$(size "$d/b.png")" 25x60
    check "c.png kept" "$(cat "$d/c.png")" keep
    check "no drawing" "$(timeout 60 mono "$TMP/empty/bin/Program.exe")" "NADA A CONVERTER"
}

test_retry() {
    local d="$TMP/retry" log="$TMP/retry.log"; lay "$d"
    echo "no svg" > "$d/bad.svg"; svg "$d" good 20 20
    (cd / && mono "$d/bin/Program.exe" >> "$log" 2>&1 &)
    waitfor "grep -q 'bad .* ERRO' '$log'" || errors+="  no ERRO for bad.svg"$'\n'
    svg "$d" bad 12 34
    waitfor "grep -q 'CONVERTENDO bad (DIR: $d/bad.svg) ... OK' '$log'" || errors+="  no OK for bad.svg"$'\n'
    check "bad.png size" "$(size "$d/bad.png")" 12x34
    check "good converted" "$(grep -c 'good .* OK' "$log")" 1
}

for t in test_conversion test_retry; do
    errors=""; $t
    if [ -z "$errors" ]; then passed=$((passed + 1)); echo "PASS $t"
    else failed=$((failed + 1)); echo "FAIL $t"; printf '%s' "$errors"; fi
done
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
