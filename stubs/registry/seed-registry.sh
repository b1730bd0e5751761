#!/usr/bin/env bash
# Stand-in for the host: a fresh Windows registry already has the keys below, which the code opens
# with OpenSubKey(..., true) and expects to find. Mono emulates the registry in folders (one folder
# a key, names in lower case): HKCU under $HOME/.mono/registry, HKLM under $MONO_REGISTRY_PATH
# (default /etc/mono/registry). This creates those keys in both, for the HOME and
# MONO_REGISTRY_PATH of the caller. Runs and tests point both at folders of their own.
set -eu
: "${MONO_REGISTRY_PATH:?set MONO_REGISTRY_PATH to a folder of the run, never the machine registry}"
keys=(
  'Software\Classes'
  'Software\RegisteredApplications'
  'Software\Clients\Mail'
  'Software\Clients\Media'
  'Software\Clients\News'
  'Software\Clients\Calendar'
  'Software\Clients\Contacts'
  'Software\Clients\IM'
  'Software\Clients\StartMenuInternet'
  'Software\Microsoft\Windows\CurrentVersion\App Paths'
  'Software\Microsoft\Windows\CurrentVersion\Run'
)
for root in "$HOME/.mono/registry/CurrentUser" "$MONO_REGISTRY_PATH/LocalMachine"; do
  for key in "${keys[@]}"; do
    mkdir -p "$root/$(printf '%s' "$key" | tr 'A-Z\\' 'a-z/')"
  done
done
