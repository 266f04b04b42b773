#!/usr/bin/env bash
# Builds the library, the key-generation program and the tests, starts the test servers
# (tests/servers/*.sh, each on 127.0.0.1 with the ports of tests/settings.xml), runs every
# test under Mono and stops the servers. The last line is "N passed, N failed".
set -e
SERVERS=${SERVERS:-}
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build -v q -nologo tests/Veltario.Tests.csproj
for p in tools/*/*.csproj; do [ -f "$p" ] && dotnet build -v q -nologo "$p"; done

setting() { sed -n "s:.*<$1>\(.*\)</$1>.*:\1:p" tests/settings.xml; }
export -f setting
BASE=$(setting BaseDir)
mkdir -p "$BASE"
# The account the servers log in as: a system user with the settings' password.
id "$(setting Username)" >/dev/null 2>&1 || useradd -m -s /bin/bash "$(setting Username)"
echo "$(setting Username):$(setting Password)" | chpasswd

# A test CA (made once on a machine, so the trust stores hold one) and a server certificate for
# CommonName localhost, trusted as a user would trust them: the system store, then Mono's.
CA=/var/lib/veltario-test-ca; TLS="$BASE/tls"; mkdir -p "$CA" "$TLS"
if [ ! -f "$CA/ca.key" ]; then
	openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Veltario Test CA" \
		-keyout "$CA/ca.key" -out "$CA/ca.crt" 2>/dev/null
fi
cp "$CA/ca.crt" "$TLS/ca.crt"
openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" -keyout "$TLS/server.key" -out "$TLS/server.csr" 2>/dev/null
printf "subjectAltName=DNS:localhost,IP:127.0.0.1\n" > "$TLS/ext.cnf"
openssl x509 -req -in "$TLS/server.csr" -CA "$CA/ca.crt" -CAkey "$CA/ca.key" -CAcreateserial \
	-days 2 -extfile "$TLS/ext.cnf" -out "$TLS/server.crt" 2>/dev/null
chmod 644 "$TLS"/*
if ! cmp -s "$CA/ca.crt" /usr/local/share/ca-certificates/veltario-test-ca.crt; then
	cp "$CA/ca.crt" /usr/local/share/ca-certificates/veltario-test-ca.crt
	update-ca-certificates >/dev/null 2>&1
	cert-sync --quiet /etc/ssl/certs/ca-certificates.crt >/dev/null
fi

started=()
stop_servers() { for s in "${started[@]}"; do bash "$s" stop || true; done; }
trap stop_servers EXIT
# SERVERS="name ..." starts only those of tests/servers (for a run of a few tests).
for s in tests/servers/*.sh; do
	[ -f "$s" ] || continue
	[ -z "$SERVERS" ] || [[ " $SERVERS " == *" $(basename "$s" .sh) "* ]] || continue
	bash "$s" start
	started+=("$s")
done

set +e
LOG=$(mktemp)
xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe \
	tests/bin/Debug/net48/Veltario.Tests.dll -noshadow "$@" | tee "$LOG"
rc=${PIPESTATUS[0]}
set -e
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$LOG" |
	awk '{ t += $1; e += $2; f += $3; s += $4 } END { printf "%d passed, %d failed, %d skipped\n", t - e - f - s, e + f, s }'
rm -f "$LOG"
exit $rc
