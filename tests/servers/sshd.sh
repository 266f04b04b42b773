#!/usr/bin/env bash
# The SSH/SFTP test server: OpenSSH's sshd on 127.0.0.1:SshPort, configured from
# tests/servers/sshd.conf, with its host keys, config and pid file under $(setting BaseDir)/sshd.
set -e
DIR="$(setting BaseDir)/sshd"
case "$1" in
start)
	mkdir -p "$DIR" /run/sshd
	[ -f "$DIR/ssh_host_rsa_key" ] || ssh-keygen -q -t rsa -b 2048 -N "" -f "$DIR/ssh_host_rsa_key"
	[ -f "$DIR/ssh_host_dsa_key" ] || ssh-keygen -q -t dsa -N "" -f "$DIR/ssh_host_dsa_key"
	sed -e "s:@PORT@:$(setting SshPort):" -e "s:@DIR@:$DIR:" tests/servers/sshd.conf > "$DIR/sshd_config"
	/usr/sbin/sshd -f "$DIR/sshd_config"
	for i in $(seq 50); do [ -s "$DIR/sshd.pid" ] && break; sleep 0.1; done
	;;
stop)
	[ -s "$DIR/sshd.pid" ] && kill "$(cat "$DIR/sshd.pid")" && rm -f "$DIR/sshd.pid"
	;;
esac
