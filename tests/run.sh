#!/usr/bin/env bash
# Runs the built launchers under mono as a user would, each case in its own temp HOME, and reads
# what they leave behind. A running copy of the app is a copy of /bin/sleep under the app's name,
# since the managed stand-in shows as mono-sgen, which GetProcessesByName does not find.
set -u
cd "$(dirname "$0")/.."
build=$PWD/build
bundled=$(cat stubs/app.env)
edited="API_URL=http://localhost:9090"
passed=0 failed=0 fails=0

ok() { "$@" || { echo "  not true: $*"; fails=$((fails + 1)); }; }

# Prints line N of the stand-in app's log, waiting for the app that a launcher started to write it.
app_line() {
  local line
  for _ in $(seq 100); do
    line=$(sed -n "$1p" "$TMPDIR/axevpn-app.log" 2>/dev/null)
    [ -n "$line" ] && break
    sleep 0.1
  done
  echo "$line"
}

# A first run unpacks the bundle into the target folder, starts the app from there and logs OK.
first_run() { # EXE TARGET LOG WORD
  mono "$1"; ok [ $? = 0 ]
  ok grep -q "^$4 $2 " "$3"
  ok diff -r "$build/app" "$2"
  ok [ "$(app_line 1)" = "APP_STARTED $2/ $bundled" ]
}

# A rerun keeps the edited settings, restores a changed bundled file and stops a running copy.
rerun() { # EXE TARGET
  mono "$1"; app_line 1 > /dev/null
  echo "$edited" > "$2/data/flutter_assets/.env"
  cp --remove-destination /bin/sleep "$2/axe_vpn.exe"
  "$2/axe_vpn.exe" 60 & local pid=$!
  mono "$1"; ok [ $? = 0 ]
  # 137 is SIGKILL from the launcher; one still running is ended by this kill instead (143).
  kill $pid 2> /dev/null; wait $pid; ok [ $? = 137 ]
  ok cmp -s "$build/app/axe_vpn.exe" "$2/axe_vpn.exe"
  ok [ "$(app_line 2)" = "APP_STARTED $2/ $edited" ]
}

# A plain file where the target folder should be fails the run with exit 1 and the FAIL word.
failure() { # EXE TARGET LOG WORD
  touch "$2"
  mono "$1"; ok [ $? = 1 ]
  ok grep -q "^$4 " "$3"
}

portable_rerun() { # a copy started from a sibling folder, AxeVPN2, keeps running
  mkdir "$HOME/p/AxeVPN2"
  cp /bin/sleep "$HOME/p/AxeVPN2/axe_vpn.exe"
  "$HOME/p/AxeVPN2/axe_vpn.exe" 60 & local other=$!
  port rerun
  kill $other; wait $other; ok [ $? = 143 ]
}

inst() { "$1" "$build/Installer.exe" "$XDG_DATA_HOME/AxeVPN" "$TMPDIR/axevpn-install.log" "${2:-}"; }
port() { "$1" "$HOME/p/portable.exe" "$HOME/p/AxeVPN" "$TMPDIR/axevpn-portable.log" "${2:-}"; }

root=$(mktemp -d)
trap 'rm -rf "$root"' EXIT
run() { # NAME COMMAND...
  export HOME=$(mktemp -d -p "$root")
  export XDG_DATA_HOME=$HOME/share TMPDIR=$HOME/tmp
  mkdir -p "$XDG_DATA_HOME" "$TMPDIR" "$HOME/p"
  cp "$build/portable.exe" "$HOME/p/"
  fails=0
  "${@:2}"
  if [ $fails = 0 ]; then passed=$((passed + 1)); echo "ok   $1"; else failed=$((failed + 1)); echo "FAIL $1"; fi
}

run "installer: fresh install" inst first_run INSTALL_OK
run "installer: reinstall" inst rerun
run "installer: failure" inst failure INSTALL_FAIL
run "portable: first run" port first_run PORTABLE_OK
run "portable: rerun" portable_rerun
run "portable: failure" port failure PORTABLE_FAIL
echo "$passed passed, $failed failed"
[ $failed = 0 ]
