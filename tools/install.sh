#!/usr/bin/env bash
# Installs what a new machine lacks to build and run the program: Mono, Xvfb, xauth, libgdiplus
# (and curl, which the scripts use to wait for the hub stand-in).
set -euo pipefail
missing=()
for package in mono-complete xvfb xauth libgdiplus curl; do
  dpkg -s "$package" >/dev/null 2>&1 || missing+=("$package")
done
if ((${#missing[@]})); then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${missing[@]}"
fi
