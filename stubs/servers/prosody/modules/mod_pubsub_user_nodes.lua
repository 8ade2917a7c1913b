-- Lets the users of the main host create nodes on this pubsub component. Prosody's mod_pubsub lets only server
-- admins create nodes, but the app has each user create its own node ("<user>-subscription-node"), of which the
-- user then is the owner. Loaded on the pubsub component, beside mod_pubsub.
local jid_host = require "util.jid".host;

local pubsub = module:depends("pubsub");
local service = pubsub.get_service();
local users_host = module:get_option_string("pubsub_user_host", (module.host:gsub("^[^.]+%.", "")));

-- A service-wide affiliation that the host's users get when they create a node: what "none" may do, and create.
local capabilities = {};
for affiliation, caps in pairs(service.config.capabilities) do capabilities[affiliation] = caps; end
local user_caps = {};
for capability, allowed in pairs(capabilities.none) do user_caps[capability] = allowed; end
user_caps.create = true;
capabilities.local_user = user_caps;
service.config.capabilities = capabilities;

local get_affiliation = service.config.get_affiliation;
service.config.get_affiliation = function (jid, node, action)
	local affiliation = get_affiliation(jid, node, action);
	if affiliation == nil and action == "create" and jid_host(jid) == users_host then return "local_user"; end
	return affiliation;
end
