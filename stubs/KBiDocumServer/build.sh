#!/usr/bin/env bash
# Builds the stand-in server into stubs/KBiDocumServer/bin/KBiDocumServer.exe.
set -e
cd "$(dirname "$0")"
mkdir -p bin
mcs -nologo -out:bin/KBiDocumServer.exe -r:System.ServiceModel -r:System.Runtime.Serialization -r:System.Data -r:Mono.Data.Sqlite \
    KBiDocumServer.cs ../../src/ServiceReference/IKBiDocumWCF.cs
