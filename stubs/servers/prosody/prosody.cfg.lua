-- Prosody configuration for Elronia's chat server (XMPP). stubs/servers/prosody/start writes it to
-- /etc/prosody/elronia-prosody.cfg.lua with @HERE@ replaced by this folder, and starts prosody with it.
-- One virtual host, chat-server.example, clients on port 5338 of this machine only, with
-- in-band registration and PLAIN login without TLS (the app and the server share the loopback).

pidfile = "/run/prosody/elronia-prosody.pid"
data_path = "/var/lib/prosody"
certificates = "/etc/prosody/certs"
log = { info = "/var/log/prosody/elronia-prosody.log"; error = "/var/log/prosody/elronia-prosody.err" }

plugin_paths = { "@HERE@/modules" }

interfaces = { "127.0.0.1" }
c2s_ports = { 5338 }
c2s_require_encryption = false
allow_unencrypted_plain_auth = true
authentication = "internal_hashed"
storage = "internal"

allow_registration = true -- loopback is on prosody's registration allowlist: no throttle for local clients

modules_enabled = {
	"roster"; "saslauth"; "disco"; "private"; "register";
	"vcard";    -- vCard-temp stored as sent, so the app's own tags (avatarurl, bio, ...) survive
	"offline";  -- messages to an offline user wait for the next login
	"smacks";   -- stream management (XEP-0198): the app asks <r/> and reads <a h=.../>
	"ping"; "time"; "version"; "uptime"; "posix";
	"admin_shell"; -- prosodyctl shell: the official account's commands (./official)
}
modules_disabled = { "s2s" }

VirtualHost "chat-server.example"
	-- The app's own services (verifyemail@, recommendedfriends@, addresses@, archives, elroNia:* queries,
	-- <serverreceipt/>, ...): modules/mod_elronia.lua. Verification codes go out through the SMTP server here.
	modules_enabled = { "elronia" }
	elronia_smtp_server = "127.0.0.1"
	elronia_smtp_port = 25

Component "muc.chat-server.example" "muc"
	restrict_room_creation = false
	max_history_messages = 50

Component "pubsub.chat-server.example" "pubsub"
	modules_enabled = { "pubsub_user_nodes" } -- users may create their own nodes
