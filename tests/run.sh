#!/bin/bash
# Builds the program and runs every test against the device stand-ins in stubs/, under a virtual
# X display, with a home folder and a registry of its own so that no real settings are touched.
set -e
cd "$(dirname "$0")/.."
mkdir -p stubs/run
gcc -shared -fPIC -O2 -o stubs/run/ioctl_shim.so stubs/ioctl_shim.c -ldl
dotnet build tests/AldaRia.Tests -nologo -v q
scratch=$(mktemp -d)
trap 'rm -rf "$scratch"' EXIT
export DOTNET_CLI_HOME=$HOME HOME=$scratch MONO_REGISTRY_PATH=$scratch/registry
export LANG=en_US.ISO-8859-1 MONO_IOMAP=all MONO_VISUAL_STYLES=gtkplus
export LD_PRELOAD=$PWD/stubs/run/ioctl_shim.so PATH=$PWD/stubs/bin:$PATH
xvfb-run -a dotnet test tests/AldaRia.Tests --no-build "$@"
