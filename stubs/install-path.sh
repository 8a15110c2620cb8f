#!/usr/bin/env bash
# Stand-in for the Windows installer's registry step: writes InstallPath under
# HKLM\SOFTWARE\Fahras into Mono's registry (the folder MONO_REGISTRY_PATH names, else Mono's
# own), pointing at the build output with its trailing separator.
set -eu
out="$(cd "$(dirname "$0")/../src/bin/Debug/net48" && pwd)/"
key="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/software/fahras"
mkdir -p "$key"
printf '<values>\n<value name="InstallPath"\ntype="string">%s</value>\n</values>\n' "$out" > "$key/values.xml"
