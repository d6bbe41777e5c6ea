#!/usr/bin/env bash
# Builds MachineConfigSetup and runs the real exe under Mono, as the README starts it,
# on copies of stubs/Windows in a temporary folder; the files are checked with grep.
set -u
cd "$(dirname "$0")/.."
tmp=$(mktemp -d); trap 'rm -rf "$tmp"' EXIT
dotnet build -c Release -nologo >"$tmp/build.log" 2>&1 || { cat "$tmp/build.log"; echo "0 passed, 1 failed"; exit 1; }
exe=$PWD/bin/Release/net48/MachineConfigSetup.exe
# The expected entry is made from the values that the source sets.
value() { sed -n "s/.*GetNamedItem(\"$1\").Value = \"\(.*\)\";/\1/p" src/MachineConfigProviderInstaller.cs; }
inv="invariant=\"$(value invariant)\""
entry="<add name=\"$(value name)\" $inv description=\"$(value description)\" type=\"$(value type)\" />"
other='invariant="System.Data.Odbc"'
pass=0; fail=0
check() { local what=$1; shift; if "$@"; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $what"; fi; }
fresh() {
    dir=$(mktemp -d -p "$tmp"); cp -r stubs/Windows/. "$dir"
    f32=$dir/Microsoft.NET/Framework/v2.0.50727/CONFIG/machine.config
    f64=$dir/Microsoft.NET/Framework64/v2.0.50727/CONFIG/machine.config
}
run() { WinDir="$dir" MONO_IOMAP=all mono "$exe" "$@"; }
occurs() { [ "$(grep -oF "$2" "$3" | wc -l)" -eq "$1" ]; }
installed() { occurs 1 "$entry" "$1" && occurs 1 "$inv" "$1"; }
removed() { occurs 0 "$inv" "$f32" && occurs 0 "$inv" "$f64" && grep -qF "$other" "$f32"; }

# install
fresh; run
check "install adds the entry to the Framework file" installed "$f32"
check "install adds the entry to the Framework64 file" installed "$f64"
check "install keeps the other provider" grep -qF "$other" "$f32"
check "install creates system.data and DbProviderFactories" \
    grep -qF "<system.data><DbProviderFactories>$entry</DbProviderFactories></system.data></configuration>" "$f64"
run
check "a second install leaves one entry in each file" eval 'installed "$f32" && installed "$f64"'

# remove, in either form and any case
for switch in /remove -REMOVE; do
    fresh; run
    sed -i "s|</DbProviderFactories>|<remove $inv /></DbProviderFactories>|" "$f32" "$f64"
    run "$switch"
    check "$switch clears both files and keeps the other provider" removed
done

# any other argument does nothing
fresh; run /install
check "another argument leaves both files as they were" diff -r stubs/Windows "$dir"

# one bad file does not stop the other, and is not written
fresh; rm "$f64"; run
check "a missing Framework64 file does not stop the Framework install" installed "$f32"
fresh; sed -i 's/configuration>/settings>/g' "$f64"; cp "$f64" "$dir/before"; run
check "a file whose root is not configuration is left unchanged" cmp -s "$f64" "$dir/before"

echo "$pass passed, $fail failed"
[ "$fail" -eq 0 ]
