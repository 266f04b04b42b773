#!/usr/bin/env bash
# IMAP (STARTTLS) and IMAPS, POP3 (STLS) and POP3S on 127.0.0.1 for the e-mail tests: dovecot with its
# own configuration, the settings' account in a passwd-file (plain password, so CRAM-MD5 and APOP work)
# and its mail under $(setting BaseDir)/dovecot. Called by tests/run.sh as "bash dovecot.sh start|stop".
set -e
DIR="$(setting BaseDir)/dovecot"
case "$1" in
start)
	USER_NAME=$(setting Username)
	rm -rf "$DIR"; mkdir -p "$DIR/run" "$DIR/state" "$DIR/mail/$USER_NAME"/{cur,new,tmp}
	chown -R "$USER_NAME:" "$DIR/mail"
	echo "$USER_NAME:{PLAIN}$(setting Password):$(id -u "$USER_NAME"):$(id -g "$USER_NAME")::$DIR/mail/$USER_NAME" > "$DIR/users"
	cat > "$DIR/dovecot.conf" <<CONF
protocols = imap pop3
listen = 127.0.0.1
base_dir = $DIR/run
state_dir = $DIR/state
log_path = $DIR/dovecot.log
ssl = yes
ssl_cert = <$(setting BaseDir)/tls/server.crt
ssl_key = <$(setting BaseDir)/tls/server.key
disable_plaintext_auth = no
auth_failure_delay = 0
auth_mechanisms = plain login cram-md5 apop
passdb {
  driver = passwd-file
  args = $DIR/users
}
userdb {
  driver = passwd-file
  args = $DIR/users
}
mail_location = maildir:~
pop3_uidl_format = %08Xu%08Xv
service imap-login {
  inet_listener imap {
    port = $(setting ImapPort)
  }
  inet_listener imaps {
    port = $(setting ImapsPort)
    ssl = yes
  }
}
service pop3-login {
  inet_listener pop3 {
    port = $(setting PopPort)
  }
  inet_listener pop3s {
    port = $(setting PopsPort)
    ssl = yes
  }
}
CONF
	dovecot -c "$DIR/dovecot.conf"
	for i in $(seq 50); do
		(exec 3<>/dev/tcp/127.0.0.1/$(setting PopsPort)) 2>/dev/null && break
		sleep 0.2
	done
	;;
stop)
	[ -f "$DIR/run/master.pid" ] && kill "$(cat "$DIR/run/master.pid")" || true
	;;
esac
