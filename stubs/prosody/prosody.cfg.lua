-- Jabber server for Simplicity2 and its transporter stand-ins: Debian's prosody on this machine,
-- plain password logins without TLS, data under $SIMPLICITY_RUN (set by with-standins.sh).
local run = os.getenv("SIMPLICITY_RUN") or "/tmp/simplicity2"
run_as_root = true
pidfile = run .. "/prosody.pid"
data_path = run .. "/prosody"
interfaces = { "127.0.0.1" }
c2s_ports = { 5222 }
s2s_ports = { }
modules_enabled = { "roster", "saslauth", "disco", "presence", "message", "iq" }
modules_disabled = { "s2s", "tls" }
authentication = "internal_plain"
c2s_require_encryption = false
allow_unencrypted_plain_auth = true
certificates = run .. "/certs"
log = { warn = run .. "/prosody.log" }
VirtualHost "chat.example"
