#!/usr/bin/env bash
# Builds sealClient and starts it under Mono: "./start.sh" starts the program (with the auth
# stand-in), "./start.sh test" runs every test instead. See README.md.
set -e
cd "$(dirname "$0")"
dotnet build tests/sealClient.Tests.csproj -c Release -nologo -v q
out=src/bin/Release/net48

# As netsh binds the certificate on Windows: Mono's HttpListener reads <port>.cer and <port>.pvk.
listener=~/.config/.mono/httplistener
mkdir -p "$listener"
openssl pkcs12 -in $out/cert/server.pfx -passin pass:123456 -nokeys -clcerts | openssl x509 -outform DER -out "$listener/23443.cer"
openssl pkcs12 -in $out/cert/server.pfx -passin pass:123456 -nocerts -nodes | openssl rsa -outform PVK -pvk-none -out "$listener/23443.pvk" 2>/dev/null

export MONO_IOMAP=all
run=(mono)
[ -n "$DISPLAY" ] || run=(xvfb-run -a -s "-screen 0 1280x800x24" mono)
if [ "$1" = test ]; then
  cd tests/bin/Release/net48
  exec "${run[@]}" xunit.console.exe sealClient.Tests.dll -parallel none
fi
python3 stubs/auth_server.py &
exec "${run[@]}" $out/sealClient.exe
