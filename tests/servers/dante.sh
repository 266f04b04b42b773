#!/usr/bin/env bash
# SOCKS4 and SOCKS5 proxies (dante-server's danted) on 127.0.0.1: one instance without
# authentication on SocksPort (SOCKS4 and SOCKS5), one with username/password (the system account
# of tests/settings.xml) on SocksAuthPort. Both connect to 127.0.0.1 destinations only.
# Called by tests/run.sh as: bash dante.sh start|stop (with the function setting exported).
set -e
DIR="$(setting BaseDir)/dante"
HOST=$(setting Host)
case "$1" in
start)
	mkdir -p "$DIR"; rm -f "$DIR"/*.log
	for m in none username; do
		port=$(setting SocksPort); [ $m = none ] || port=$(setting SocksAuthPort)
		cat > "$DIR/$m.conf" <<CONF
logoutput: $DIR/$m.log
internal: $HOST port = $port
external: $HOST
clientmethod: none
socksmethod: $m
user.privileged: root
user.unprivileged: nobody
client pass { from: $HOST/32 to: $HOST/32 }
socks pass { from: $HOST/32 to: $HOST/32 command: connect }
CONF
		danted -D -f "$DIR/$m.conf" -p "$DIR/$m.pid" || { cat "$DIR/$m.log" >&2; exit 1; }
	done
	for i in $(seq 50); do
		(exec 3<>/dev/tcp/$HOST/$(setting SocksPort) && exec 4<>/dev/tcp/$HOST/$(setting SocksAuthPort)) \
			2>/dev/null && exit 0
		sleep 0.1
	done
	echo "danted did not start" >&2; cat "$DIR"/*.log >&2; exit 1
	;;
stop)
	for m in none username; do
		[ -f "$DIR/$m.pid" ] && kill "$(cat "$DIR/$m.pid")" 2>/dev/null || true
		rm -f "$DIR/$m.pid"
	done
	;;
esac
