#!/bin/bash
# Runs the built Uninstall.exe as its user does: copied into a game folder of its own, under Xvfb,
# with xdotool answering its boxes by their titles. Ends with a line 'N passed, N failed'.
[ "${1:-}" = --in-xvfb ] || exec xvfb-run -a bash "$0" --in-xvfb
cd "$(dirname "$0")/.." || exit 1
export LANG=C.UTF-8
unset LC_ALL LC_MESSAGES XDG_CONFIG_HOME
root=$PWD
exe=$root/bin/Release/net48/Uninstall.exe
# The names that src/Uninstall.cs declares; Mono keeps HKCU keys as lower-cased folders.
declared() { tr -d '\n' < src/Uninstall.cs | grep -o "$1 *= *@\?\"[^\"]*\"" | cut -d'"' -f2; }
link=$(declared LinkName)
menu=$(declared MenuFolder)
key=$(declared UninstallKey | tr '\\A-Z' '/a-z')
title='Bakugan: Battle Brawlers'
base=$(mktemp -d)
trap 'rm -rf "$base"' EXIT

# A fresh HOME, working folder (the Start-menu folder resolves against it) and game folder.
lay_out() {
  t=$(mktemp -d -p "$base")
  game="$t/game 100% ñandú"
  shortcut="$t/home/Desktop/$link"
  regkey="$t/home/.mono/registry/CurrentUser/$key"
  mkdir -p "$game/data" "$t/home/Desktop" "$t/cwd/$menu" "$regkey" "$t/tmp"
  cp "$exe" "$game/"
  echo save > "$game/data/level.bin"
  touch "$shortcut"
}
uninstall() {
  (cd "$t/cwd" && HOME="$t/home" TMPDIR="$t/tmp" PATH="${path:-$root/stubs:$PATH}" \
    timeout 60 mono "$game/Uninstall.exe" "$@")
}
# Finds the box by its title and presses the given keys in it.
answer() {
  local w
  for _ in $(seq 60); do
    w=$(xdotool search --name "^$1\$" | head -1)
    [ -n "$w" ] && break
    sleep 0.25
  done
  [ -n "$w" ] || { echo "  no box '$1'"; bad=1; return; }
  xdotool windowfocus --sync "$w" key "${@:2}"
}
gone() { [ ! -e "$1" ] || { echo "  still there: $1"; bad=1; }; }
kept() { [ -e "$1" ] || { echo "  missing: $1"; bad=1; }; }
# Checks the shortcut, the Start-menu folder and the key with gone or kept.
all_three() { $1 "$shortcut"; $1 "$t/cwd/$menu"; $1 "$regkey"; }
removed_after_exit() {
  for _ in $(seq 40); do [ -e "$game" ] || break; sleep 0.25; done
  gone "$game"
  gone "$t/tmp/"*.cmd
}

test_confirmed() {
  lay_out
  uninstall & pid=$!
  answer "Uninstall $title" Return
  answer "$title" Return
  wait $pid
  all_three gone
  removed_after_exit
}
test_declined() {
  lay_out
  # Switches are case-sensitive: '/s' still asks.
  uninstall /s & pid=$!
  answer "Uninstall $title" Tab Return
  wait $pid
  sleep 4
  all_three kept; kept "$game/data/level.bin"
}
test_silent() {
  for switch in /S --silent; do
    lay_out
    uninstall $switch || { echo "  $switch: exit $?"; bad=1; }
    all_three gone
    removed_after_exit
  done
  # Nothing left to remove but the folder: missing shortcut, menu folder and key are passed over.
  lay_out
  rm -r "$shortcut" "$t/cwd/$menu" "$regkey"
  uninstall /S
  removed_after_exit
}
test_spanish() {
  lay_out
  LANG=es_ES.UTF-8 uninstall & pid=$!
  answer "Desinstalar $title" Tab Return
  wait $pid
}
test_error_without_cmd() {
  lay_out
  path=/usr/bin:/bin uninstall & pid=$!
  answer "Uninstall $title" Return
  answer "$title" Return
  wait $pid
  all_three gone
  sleep 4
  kept "$game/data/level.bin"
}

passed=0 failed=0
for test in test_confirmed test_declined test_silent test_spanish test_error_without_cmd; do
  bad=0
  $test
  if [ $bad = 0 ]; then passed=$((passed + 1)); echo "ok   $test"
  else failed=$((failed + 1)); echo "FAIL $test"; fi
done
echo "$passed passed, $failed failed"
[ $failed = 0 ]
