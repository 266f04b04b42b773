#!/usr/bin/env bash
# Postfix for the SMTP tests: plain + STARTTLS on SmtpPort, implicit TLS on SmtpsPort, both on
# 127.0.0.1 with the test certificate. AUTH (PLAIN/LOGIN, only after TLS) checks the system account
# of settings.xml through a Dovecot instance that serves nothing but SASL (PAM). Mail for the
# account and for alice, bob, carol and dave @localhost goes to one maildir per recipient under
# $BASE/smtpd/mail/NAME; other recipients are refused.
set -e
BASE=$(setting BaseDir); DIR="$BASE/smtpd"; TLS="$BASE/tls"; USER=$(setting Username)
case "$1" in
start)
	rm -rf "$DIR"; mkdir -p "$DIR/conf" "$DIR/mail" "$DIR/queue" "$DIR/data"
	chown "$USER" "$DIR/mail"; chown postfix "$DIR/data"
	for u in alice bob carol dave "$USER"; do echo "$u@localhost $u/"; done > "$DIR/conf/mailboxes"
	cat > "$DIR/conf/main.cf" <<CONF
compatibility_level = 3.6
queue_directory = $DIR/queue
data_directory = $DIR/data
maillog_file = $DIR/postfix.log
maillog_file_prefixes = $DIR
myhostname = localhost
mydestination =
inet_protocols = ipv4
inet_interfaces = 127.0.0.1
alias_maps =
virtual_mailbox_domains = localhost
virtual_mailbox_base = $DIR/mail
virtual_mailbox_maps = texthash:$DIR/conf/mailboxes
virtual_uid_maps = static:$(id -u "$USER")
virtual_gid_maps = static:$(id -g "$USER")
smtpd_tls_cert_file = $TLS/server.crt
smtpd_tls_key_file = $TLS/server.key
smtpd_tls_security_level = may
smtpd_tls_auth_only = yes
smtpd_sasl_auth_enable = yes
smtpd_sasl_type = dovecot
smtpd_sasl_path = private/auth
CONF
	{ echo "127.0.0.1:$(setting SmtpPort) inet n - n - - smtpd"
	  echo "127.0.0.1:$(setting SmtpsPort) inet n - n - - smtpd -o smtpd_tls_wrappermode=yes"
	  awk '/^[a-z]/ && $2 != "inet" && $8 != "pipe" { $5 = "n"; print }' /etc/postfix/master.cf.proto; } > "$DIR/conf/master.cf"
	postfix -c "$DIR/conf" check
	cat > "$DIR/dovecot.conf" <<CONF
base_dir = $DIR/dovecot
state_dir = $DIR/dovecot
log_path = $DIR/dovecot.log
protocols =
ssl = no
auth_mechanisms = plain login
auth_failure_delay = 0
passdb {
  driver = pam
}
userdb {
  driver = passwd
}
service auth {
  unix_listener $DIR/queue/private/auth {
    mode = 0660
    user = postfix
  }
}
CONF
	dovecot -F -c "$DIR/dovecot.conf" >/dev/null 2>&1 &
	echo $! > "$DIR/dovecot.pid"
	postfix -c "$DIR/conf" start
	for i in $(seq 50); do
		(exec 3<>/dev/tcp/127.0.0.1/$(setting SmtpsPort)) 2>/dev/null && [ -S "$DIR/queue/private/auth" ] && exit 0
		sleep 0.2
	done
	cat "$DIR/postfix.log" "$DIR/dovecot.log" >&2; exit 1 ;;
stop)
	postfix -c "$DIR/conf" stop || true
	kill "$(cat "$DIR/dovecot.pid")" ;;
esac
