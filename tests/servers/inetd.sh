#!/usr/bin/env bash
# Telnet (inetutils-telnetd), rlogin and rexec (rsh-server's in.rlogind, in.rexecd) under
# openbsd-inetd with its own configuration, on 127.0.0.1 and the ports of tests/settings.xml.
# Called by tests/run.sh as: bash inetd.sh start|stop (with the function setting exported).
set -e
DIR="$(setting BaseDir)/inetd"
HOST=$(setting Host)
case "$1" in
start)
	mkdir -p "$DIR"
	cat > "$DIR/inetd.conf" <<CONF
$HOST:$(setting TelnetPort) stream tcp nowait root /usr/sbin/telnetd telnetd
$HOST:$(setting RloginPort) stream tcp nowait root /usr/sbin/in.rlogind in.rlogind
$HOST:$(setting RexecPort) stream tcp nowait root /usr/sbin/in.rexecd in.rexecd
CONF
	/usr/sbin/inetd -i "$DIR/inetd.conf" >"$DIR/inetd.log" 2>&1 &
	echo $! > "$DIR/inetd.pid"
	for i in $(seq 50); do
		(exec 3<>/dev/tcp/$HOST/$(setting RexecPort)) 2>/dev/null && exit 0
		sleep 0.1
	done
	echo "inetd did not start" >&2; cat "$DIR/inetd.log" >&2; exit 1
	;;
stop)
	[ -f "$DIR/inetd.pid" ] && kill "$(cat "$DIR/inetd.pid")" 2>/dev/null || true
	rm -f "$DIR/inetd.pid"
	;;
esac
