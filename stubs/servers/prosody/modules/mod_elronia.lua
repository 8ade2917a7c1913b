-- Replaces the app's own services of its original chat server (not to be had): what the client in
-- 001_ElroniaDroid/src/DependencyServices/XMPPHelper_Droid*.cs asks of chat-server.example beside standard XMPP.
-- Loaded on the VirtualHost. Each answer is computed from what this server holds:
--   verifyemail@          e-mail verification codes sent through the local SMTP server and checked; the user's
--                         confirmed addresses; the users with a verified address in given domains
--   recommendedfriends@   friends of friends (rosters) and neighbours (saved addresses); people nearby (the
--                         positions users share) by distance; sharing and clearing one's position
--   messagepeoplenearby@  relays a chat message to the users sharing a position near the sender's
--   groupchatprofiles@    names and avatars (vCards) of a room's members (MUC affiliations and occupants)
--   syncwithspread@       the newsletter list: verified addresses added and removed
--   qrlogin@              records the desktop login that the user approved by scanning its QR code
--   addresses@            the user's saved addresses
--   mucarchive@           the group chat messages that the rooms broadcast, recorded here
--   elroNia:iq:rooms, elroNia:iq:username, elroNia:roster, elroNia:iq:loginlogouttime, elroNia:pushName,
--   urn:xmpp:archive retrieve (with RSM), push registration and the pushes of chat messages to users with no open
--   session (handed to the FCM stand-in, the AppServer), and <serverreceipt msgid='...'/> for each chat message accepted.
-- And the official account's side: the account and its feed node (made when missing), and the operator's two admin
-- shell commands, `elronia publish` (a feed item) and `elronia campaign` (a newsletter): see stubs/servers/prosody/official.
local st = require "util.stanza";
local jid_lib = require "util.jid";
local usermanager = require "core.usermanager";
local rostermanager = require "core.rostermanager";
local datetime = require "util.datetime";
local filters = require "util.filters";
local base64 = require "util.encodings".base64;
local random = require "util.random";
local now = require "util.time".now;
local http = require "net.http";
local json = require "util.json";
local new_id = require "util.id".medium;

local host = module.host;
local muc_host = module:get_option_string("elronia_muc_host", "muc."..host);
local smtp_server = module:get_option_string("elronia_smtp_server", "127.0.0.1");
local smtp_port = module:get_option_number("elronia_smtp_port", 25);
local mail_from = module:get_option_string("elronia_mail_from", "noreply@"..host);
local nearby_radius = module:get_option_number("elronia_nearby_radius", 5000); -- metres
local neighbour_radius = module:get_option_number("elronia_neighbour_radius", 1500); -- metres
local qr_prefix = "QR_LOGIN_HASH";
local fcm_url = module:get_option_string("elronia_fcm_url", "http://127.0.0.1/fcm/send"); -- the FCM stand-in (AppServer)

local ns_ext = "http://"..host.."/extensions/";
local xmlns_verifyemail = ns_ext.."verifyemail";
local xmlns_recommended = ns_ext.."recommendedfriends";
local xmlns_profiles = ns_ext.."groupchatprofiles";
local xmlns_spread = ns_ext.."syncwithspread";
local xmlns_push = ns_ext.."push";
local xmlns_mucarchive = "http://chat.example/extensions/mucarchive";
local xmlns_archive = "urn:xmpp:archive";
local xmlns_rsm = "http://jabber.org/protocol/rsm";
local nearby_jid = "messagepeoplenearby@"..host;

local emails = module:open_store("elronia_emails");       -- user -> { [address] = { verified = bool, code = n } }
local positions = module:open_store("elronia_positions"); -- user -> { lat, lng, when }
local addresses = module:open_store("elronia_addresses"); -- user -> { { lat, lng, type, desc, servicedesc } }
local spread = module:open_store("elronia_spread", "map"); -- address -> subscribing user's bare JID
local qrlogins = module:open_store("elronia_qrlogin", "map"); -- QR hash -> { jid, when }
local logins = module:open_store("elronia_logins");       -- user -> { last_login, last_logout } (UTC date strings)
local pushes = module:open_store("elronia_push");         -- user -> { provider, token, name }
local archive = module:open_store("elronia_archive", "archive"); -- user -> the 1:1 messages, as reply entries
local mucarchive = module:open_store("elronia_mucarchive", "archive"); -- room JID -> its messages
local vcards = module:open_store("vcard");                -- mod_vcard's store

-- Helpers

local function child_text(el, name) -- by local name: the client's children carry no namespace of their own
	for _, child in ipairs(el.tags) do
		if child.name == name then return child:get_text(); end
	end
end

local function has_child(el, name)
	for _, child in ipairs(el.tags) do
		if child.name == name then return true; end
	end
	return false;
end

local function number(text) -- the client writes numbers in its culture: "31,23" or "31.23"
	return text and tonumber((text:gsub(",", ".")));
end

local function ms(seconds) return string.format("%d", math.floor(seconds * 1000)); end

local function seconds(text) -- a time as the client sends it: milliseconds (or seconds) since 1970, or XEP-0082
	if not text or text == "" then return nil; end
	if text:match("^%d+$") then
		local n = tonumber(text);
		return #text > 11 and n / 1000 or n;
	end
	return datetime.parse(text);
end

local function distance(lat1, lng1, lat2, lng2) -- metres on the sphere
	local r, rad = 6371000, math.pi / 180;
	local dlat, dlng = (lat2 - lat1) * rad, (lng2 - lng1) * rad;
	local a = math.sin(dlat / 2)^2 + math.cos(lat1 * rad) * math.cos(lat2 * rad) * math.sin(dlng / 2)^2;
	return 2 * r * math.asin(math.min(1, math.sqrt(a)));
end

local function local_user(jid)
	local node, jhost = jid_lib.split(jid_lib.bare(jid or ""));
	if node and jhost == host and usermanager.user_exists(node, host) then return node; end
end

local function profile(username) -- name and avatar from the user's vCard
	local stored = vcards:get(username);
	if not stored then return nil, nil; end
	local vcard = st.deserialize(stored);
	local name = child_text(vcard, "NICKNAME") or child_text(vcard, "FN");
	if name == "" then name = nil; end
	local avatar = child_text(vcard, "avatarurl");
	if avatar == "" then avatar = nil; end
	return name, avatar;
end

local function friends_of(username) -- the bare JIDs in the user's roster that the app counts as contacts
	local roster = rostermanager.load_roster(username, host) or {};
	local list = {};
	for contact, item in pairs(roster) do
		if type(contact) == "string" and contact ~= username.."@"..host
			and (item.subscription == "to" or item.subscription == "both") then list[contact] = true; end
	end
	return list;
end

local function muc_module()
	local muc = prosody.hosts[muc_host];
	return muc and muc.modules.muc;
end

-- Registers a service answered at <node>@host: iq/bare/<xmlns>:<name>.
local function service(node, xmlns, name, handler)
	local service_jid = node.."@"..host;
	module:hook("iq/bare/"..xmlns..":"..name, function (event)
		local to = event.stanza.attr.to;
		if not to or jid_lib.prep(to) ~= service_jid then return; end
		return handler(event.origin, event.stanza);
	end);
end

local function reply_with(stanza, element) return st.reply(stanza):add_child(element); end

-- E-mail verification (verifyemail@)

local function send_code(address, code)
	local smtp = require "socket.smtp";
	smtp.TIMEOUT = 10;
	return smtp.send {
		from = "<"..mail_from..">";
		rcpt = "<"..address..">";
		server = smtp_server;
		port = smtp_port;
		source = smtp.message {
			headers = {
				from = mail_from;
				to = address;
				subject = "Your verification code";
				["content-type"] = "text/plain; charset=utf-8";
				date = os.date("!%a, %d %b %Y %H:%M:%S +0000");
			};
			body = "Your e-mail verification code is "..code..".\r\nEnter it in the app to verify "..address..".\r\n";
		};
	};
end

local function users_in_domains(requester, domains)
	local wanted = {};
	for domain in domains:gmatch("[^,%s]+") do wanted[domain:lower()] = true; end
	local list = {};
	for username in usermanager.users(host) do
		if username ~= requester then
			for address, record in pairs(emails:get(username) or {}) do
				if record.verified and wanted[address:match("@(.+)$") or ""] then
					local name, avatar = profile(username);
					table.insert(list, { jid = username.."@"..host, name = name or username, avatarurl = avatar, email = address });
				end
			end
		end
	end
	return list;
end

service("verifyemail", xmlns_verifyemail, "emailverification", function (origin, stanza)
	local query, username = stanza.tags[1], origin.username;
	local a = query.attr;
	local address = a.email and a.email:lower();
	local records = emails:get(username) or {};
	local result = st.stanza("emailverification", { xmlns = xmlns_verifyemail });
	if stanza.attr.type == "get" and a.domain then
		for _, user in ipairs(users_in_domains(username, a.domain)) do result:tag("user", user):up(); end
	elseif not address or not address:match("^[^@%s]+@[^@%s]+$") then
		origin.send(st.error_reply(stanza, "modify", "bad-request", "An e-mail address is needed"));
		return true;
	elseif stanza.attr.type == "get" and a.code then
		local record = records[address];
		local matched = record and record.code and record.code == tonumber(a.code);
		if matched then
			record.verified, record.code = true, nil;
			emails:set(username, records);
		end
		result:tag("r", { response = matched and "1" or "0" }):up();
	elseif stanza.attr.type == "get" and a.checkifisverified then
		result:tag("r", { isverified = (records[address] and records[address].verified) and "true" or "false" }):up();
	elseif stanza.attr.type == "set" and a.setisverified then
		local verified = a.setisverified == "true";
		records[address] = records[address] or {};
		records[address].verified = verified;
		emails:set(username, records);
		result:tag("r", { response = verified and "3" or "4" }):up();
	elseif stanza.attr.type == "set" and a.verified == "true" then
		-- The user logged in to this mailbox with its password: the address is theirs.
		records[address] = records[address] or {};
		records[address].verified, records[address].code = true, nil;
		emails:set(username, records);
		result:tag("r", { response = "1" }):up();
	elseif stanza.attr.type == "set" and a.verified == "false" then
		local code = 100000 + (string.unpack(">I4", random.bytes(4)) % 900000);
		local sent, err = send_code(address, code);
		if not sent then
			module:log("error", "Could not send the verification code to %s through %s:%d: %s", address, smtp_server, smtp_port, err);
			origin.send(st.error_reply(stanza, "wait", "remote-server-timeout", "The verification e-mail could not be sent"));
			return true;
		end
		records[address] = records[address] or {};
		records[address].code = code;
		emails:set(username, records);
		module:log("info", "Sent an e-mail verification code to %s for %s", address, username);
		result:tag("r", { response = "1" }):up();
	else
		origin.send(st.error_reply(stanza, "modify", "bad-request"));
		return true;
	end
	origin.send(reply_with(stanza, result));
	return true;
end);

-- Recommended friends and people nearby (recommendedfriends@)

local function neighbours(username) -- users with a saved address near one of the user's: jid -> "Type;my address"
	local mine = addresses:get(username) or {};
	local found, order = {}, {};
	if #mine == 0 then return found, order; end
	for other in addresses:users() do
		if other ~= username then
			local best, best_distance;
			for _, theirs in ipairs(addresses:get(other) or {}) do
				for _, my in ipairs(mine) do
					local d = distance(my.lat, my.lng, theirs.lat, theirs.lng);
					if d <= neighbour_radius and (not best_distance or d < best_distance) then
						best, best_distance = theirs.type..";"..(my.desc or ""), d;
					end
				end
			end
			if best then
				found[other] = best;
				table.insert(order, { user = other, distance = best_distance });
			end
		end
	end
	table.sort(order, function (x, y) return x.distance < y.distance; end);
	return found, order;
end

local function people_near(username, lat, lng) -- users sharing a position within the radius, nearest first
	local list = {};
	for other in positions:users() do
		local position = other ~= username and positions:get(other);
		if position then
			local d = distance(lat, lng, position.lat, position.lng);
			if d <= nearby_radius then table.insert(list, { user = other, distance = d }); end
		end
	end
	table.sort(list, function (x, y) return x.distance < y.distance; end);
	return list;
end

local function entry(username, attrs)
	local name, avatar = profile(username);
	attrs.recommendedFriendPhone, attrs.name, attrs.avatarurl = username, name, avatar;
	return attrs;
end

service("recommendedfriends", xmlns_recommended, "query", function (origin, stanza)
	local query, username = stanza.tags[1], origin.username;
	local lat, lng = number(child_text(query, "lat")), number(child_text(query, "lng"));
	if stanza.attr.type == "set" then
		if has_child(query, "clear") then
			positions:set(username, nil);
		elseif lat and lng then
			positions:set(username, { lat = lat, lng = lng, when = now() });
		else
			origin.send(st.error_reply(stanza, "modify", "bad-request", "Send lat and lng, or clear"));
			return true;
		end
		origin.send(st.reply(stanza));
		return true;
	end

	local result = st.stanza("query", { xmlns = xmlns_recommended });
	if #query.tags == 0 then
		-- Recommended friends: the friends of one's friends, then one's neighbours, who are not friends yet.
		local mine, seen = friends_of(username), { [username] = true };
		for friend in pairs(mine) do
			local friend_user = local_user(friend);
			if friend_user then
				for candidate in pairs(friends_of(friend_user)) do
					local candidate_user = local_user(candidate);
					if candidate_user and not seen[candidate_user] and not mine[candidate] then
						seen[candidate_user] = true;
						result:tag("item", entry(candidate_user, { mutualFriendPhone = friend_user })):up();
					end
				end
			end
		end
		local near, order = neighbours(username);
		for _, n in ipairs(order) do
			if not seen[n.user] and not mine[n.user.."@"..host] then
				seen[n.user] = true;
				result:tag("item", entry(n.user, { location = near[n.user] })):up();
			end
		end
	else
		if has_child(query, "peoplenearby") and lat and lng then
			-- Looking for people nearby shares one's own position with them (until cleared).
			positions:set(username, { lat = lat, lng = lng, when = now() });
			for _, p in ipairs(people_near(username, lat, lng)) do
				result:tag("item", entry(p.user, { location = string.format("%d", math.floor(p.distance + 0.5)) })):up();
			end
		end
		if has_child(query, "neighbors") then
			local near, order = neighbours(username);
			for _, n in ipairs(order) do
				result:tag("item", entry(n.user, { location = near[n.user] })):up();
			end
		end
	end
	origin.send(reply_with(stanza, result));
	return true;
end);

-- The people-nearby relay (messagepeoplenearby@): a chat message to it goes to the users near the sender.

module:hook("message/bare", function (event)
	local origin, stanza = event.origin, event.stanza;
	if not stanza.attr.to or jid_lib.prep(stanza.attr.to) ~= nearby_jid then return; end
	if origin.type ~= "c2s" or stanza.attr.type == "error" or not stanza:get_child_text("body") then return true; end
	local sender = origin.username;
	local position = positions:get(sender);
	if not position then return true; end
	local name, avatar = profile(sender);
	for _, p in ipairs(people_near(sender, position.lat, position.lng)) do
		local to = p.user.."@"..host;
		if prosody.bare_sessions[to] then
			local relayed = st.message({ from = nearby_jid, to = to, type = "chat", id = stanza.attr.id });
			for _, tag in ipairs({ "subject", "body", "time", "thread" }) do
				local text = stanza:get_child_text(tag);
				if text then relayed:text_tag(tag, text); end
			end
			relayed:text_tag("avatarurl", avatar or ""):text_tag("jid", sender.."@"..host):text_tag("nick", name or sender);
			module:send(relayed);
		end
	end
	return true;
end, 10);

-- Group chat profiles (groupchatprofiles@)

service("groupchatprofiles", xmlns_profiles, "groupchat", function (origin, stanza)
	local room_jid = jid_lib.prep(stanza.tags[1].attr.jid or "");
	local muc = muc_module();
	local room = room_jid and muc and muc.get_room_from_jid(room_jid);
	if not room then
		origin.send(st.error_reply(stanza, "cancel", "item-not-found", "No such room"));
		return true;
	end
	local members = {};
	for member, affiliation in room:each_affiliation() do
		if affiliation ~= "outcast" then members[member] = true; end
	end
	for _, occupant in room:each_occupant() do members[occupant.bare_jid] = true; end
	local result = st.stanza("groupchat", { xmlns = xmlns_profiles, jid = room_jid });
	for member in pairs(members) do
		local username = local_user(member);
		if username then
			local name, avatar = profile(username);
			result:tag("profile", { jid = member, name = name or username, avatarurl = avatar }):up();
		end
	end
	origin.send(reply_with(stanza, result));
	return true;
end);

-- Newsletter list (syncwithspread@)

service("syncwithspread", xmlns_spread, "spreadsync", function (origin, stanza)
	local a, username = stanza.tags[1].attr, origin.username;
	local address = a.email and a.email:lower();
	local success = false;
	if address and a.action == "add" then
		local record = (emails:get(username) or {})[address];
		if record and record.verified then success = spread:set(nil, address, username.."@"..host) and true; end
	elseif address and a.action == "delete" then
		if spread:get(nil, address) == username.."@"..host then spread:set(nil, address, nil); end
		success = true;
	end
	origin.send(reply_with(stanza, st.stanza("spreadsync", { xmlns = xmlns_spread, email = a.email, action = a.action, success = tostring(success) })));
	return true;
end);

-- Desktop QR login (qrlogin@): the phone approves the login shown as a QR code on the desktop.

service("qrlogin", "jabber:client", "qrhash", function (origin, stanza)
	local hash = stanza.tags[1]:get_text();
	local decoded = hash and base64.decode(hash);
	if not decoded or decoded:sub(1, #qr_prefix) ~= qr_prefix then
		origin.send(st.error_reply(stanza, "modify", "bad-request", "Not a login QR code"));
		return true;
	end
	qrlogins:set(nil, hash, { jid = origin.username.."@"..host, when = now() });
	module:log("info", "%s approved a desktop login", origin.username);
	origin.send(st.reply(stanza));
	return true;
end);

-- Saved addresses (addresses@)

local function same_place(x, lat, lng, type_name)
	return string.format("%.5f", x.lat) == string.format("%.5f", lat) and string.format("%.5f", x.lng) == string.format("%.5f", lng)
		and x.type == type_name;
end

local function list_addresses(origin, stanza)
	local result = st.stanza("addresses");
	for _, a in ipairs(addresses:get(origin.username) or {}) do
		result:tag("address")
			:text_tag("lat", string.format("%.5f", a.lat)):text_tag("lng", string.format("%.5f", a.lng))
			:text_tag("type", a.type):text_tag("desc", a.desc or ""):text_tag("servicedesc", a.servicedesc or ""):up();
	end
	origin.send(reply_with(stanza, result));
	return true;
end

local function change_addresses(origin, stanza)
	local el, username = stanza.tags[1], origin.username;
	local lat, lng, type_name = number(child_text(el, "lat")), number(child_text(el, "lng")), child_text(el, "type");
	if stanza.attr.type ~= "set" or not (lat and lng and type_name and type_name ~= "") then
		origin.send(st.error_reply(stanza, "modify", "bad-request", "lat, lng and type are needed"));
		return true;
	end
	local list, kept = addresses:get(username) or {}, {};
	for _, a in ipairs(list) do
		if not same_place(a, lat, lng, type_name) then table.insert(kept, a); end
	end
	if el.name == "add" then
		table.insert(kept, { lat = lat, lng = lng, type = type_name, desc = child_text(el, "desc"), servicedesc = child_text(el, "servicedesc") });
	elseif #kept == #list then
		origin.send(st.error_reply(stanza, "cancel", "item-not-found", "No such address"));
		return true;
	end
	addresses:set(username, #kept > 0 and kept or nil);
	origin.send(st.reply(stanza));
	return true;
end

service("addresses", "jabber:client", "add", change_addresses);
service("addresses", "jabber:client", "remove", change_addresses);

-- Archives: 1:1 messages recorded per user, group chat messages per room.

local function entry_of(name, stanza, when)
	return st.stanza(name, { id = stanza.attr.id })
		:text_tag("subject", stanza:get_child_text("subject") or "")
		:text_tag("body", stanza:get_child_text("body") or "")
		:text_tag("time", stanza:get_child_text("time") or ms(when));
end

local function rsm_query(set, query)
	local max = set and tonumber(child_text(set, "max"));
	query.limit = max and max >= 0 and max or nil;
	local before, after = set and child_text(set, "before"), set and child_text(set, "after");
	if set and has_child(set, "before") then
		query.reverse = true; -- the last page, or the page before the given item
		if before and before ~= "" then query.before = before; end
	elseif after and after ~= "" then
		query.after = after;
	end
	query.total = true;
	return query;
end

-- Runs the query and adds the items (made by build(key, item, with)) and the RSM answer to result.
local function add_page(store, owner, query, result, build)
	local iter, total = store:find(owner, query);
	if not iter then return nil, total; end
	local items = {};
	for key, item, _, with in iter do table.insert(items, { key = key, item = item, with = with }); end
	if query.reverse then
		local n = #items;
		for i = 1, math.floor(n / 2) do items[i], items[n - i + 1] = items[n - i + 1], items[i]; end
	end
	for _, it in ipairs(items) do
		local built = build(it.key, it.item, it.with);
		if built then result:add_child(built); end
	end
	result:tag("set", { xmlns = xmlns_rsm });
	if #items > 0 then result:text_tag("first", items[1].key):text_tag("last", items[#items].key); end
	if total then result:text_tag("count", tostring(total)); end
	result:up();
	return true;
end

module:hook("iq/self/"..xmlns_archive..":retrieve", function (event)
	local origin, stanza = event.origin, event.stanza;
	local retrieve = stanza.tags[1];
	local with = retrieve.attr.with and jid_lib.prep(jid_lib.bare(retrieve.attr.with));
	local query = rsm_query(retrieve:get_child("set", xmlns_rsm),
		{ with = with, start = seconds(retrieve.attr.start), ["end"] = seconds(retrieve.attr["end"]) });
	local result = st.stanza("chat", { xmlns = xmlns_archive, with = with });
	local ok, err = add_page(archive, origin.username, query, result, function (_, item, item_with)
		if not with then item.attr.with = item_with; end
		return item;
	end);
	if not ok then
		origin.send(st.error_reply(stanza, "cancel", err == "item-not-found" and "item-not-found" or "internal-server-error"));
		return true;
	end
	origin.send(reply_with(stanza, result));
	return true;
end);

local function muc_archive(origin, stanza)
	local retrieve = stanza:get_child("retrieve", xmlns_mucarchive);
	local room_jid = retrieve and retrieve.attr.with and jid_lib.prep(jid_lib.bare(retrieve.attr.with));
	if not room_jid then
		origin.send(st.error_reply(stanza, "modify", "bad-request", "Which room?"));
		return true;
	end
	local start = seconds(retrieve.attr.start);
	local latest = seconds(child_text(stanza, "time")); -- the newest message the client has: send what came after it
	if latest then start = start and math.max(start, math.floor(latest)) or math.floor(latest); end
	local query = rsm_query(retrieve:get_child("set", xmlns_rsm), { start = start, ["end"] = seconds(retrieve.attr["end"]) });
	local result = st.stanza("retrieve", { xmlns = xmlns_mucarchive, with = room_jid });
	local ok, err = add_page(mucarchive, room_jid, query, result, function (_, item)
		if latest and (seconds(item:get_child_text("time")) or 0) <= latest then return nil; end
		return st.stanza("forwarded", { xmlns = "urn:xmpp:forward:0" }):add_child(item);
	end);
	if not ok then
		origin.send(st.error_reply(stanza, "cancel", err == "item-not-found" and "item-not-found" or "internal-server-error"));
		return true;
	end
	origin.send(reply_with(stanza, result));
	return true;
end
service("mucarchive", xmlns_mucarchive, "retrieve", muc_archive);

local function record_muc_message(event)
	local room, stanza = event.room, event.stanza;
	if not stanza:get_child_text("body") then return; end
	local occupant = room:get_occupant_by_nick(stanza.attr.from);
	local sender = occupant and occupant.bare_jid or stanza.attr.from;
	local when = now();
	local item = entry_of("message", stanza, when);
	when = math.floor(when); -- the store keeps whole seconds
	item.attr.from = sender;
	mucarchive:append(room.jid, nil, item, when, sender);
end

local function watch_muc_host()
	module:context(muc_host):hook("muc-broadcast-message", record_muc_message);
end
if prosody.hosts[muc_host] and prosody.hosts[muc_host].events then
	watch_muc_host();
else
	module:hook_global("host-activated", function (activated)
		if activated == muc_host then watch_muc_host(); end
	end);
end

-- Server receipts and the 1:1 archive: each chat message from a user's client to another user of this host.

local function accept_message(event)
	local origin, stanza = event.origin, event.stanza;
	if origin.type ~= "c2s" or stanza.attr.type == "groupchat" or stanza.attr.type == "error" then return; end
	if not stanza:get_child_text("body") then return; end
	local to_bare = jid_lib.prep(jid_lib.bare(stanza.attr.to or ""));
	local recipient = local_user(to_bare);
	if not recipient and to_bare ~= nearby_jid then return; end
	if recipient then
		local when, sender = now(), origin.username;
		local sent, received = entry_of("to", stanza, when), entry_of("from", stanza, when);
		when = math.floor(when); -- the store keeps whole seconds
		archive:append(sender, nil, sent, when, to_bare);
		archive:append(recipient, nil, received, when, sender.."@"..host);
	end
	if stanza.attr.id then origin.send(tostring(st.stanza("serverreceipt", { msgid = stanza.attr.id }))); end -- text, which stream management does not count
end
module:hook("pre-message/bare", accept_message, 5);
module:hook("pre-message/full", accept_message, 5);

-- elroNia:* queries about other users and the user's own rooms

module:hook("iq/self/elroNia:iq:rooms:query", function (event)
	local origin, stanza = event.origin, event.stanza;
	local me = origin.username.."@"..host;
	local result = st.stanza("query", { xmlns = "elroNia:iq:rooms" });
	local muc = muc_module();
	if muc then
		for room in muc.all_rooms() do
			local member = room:get_affiliation(me);
			member = member and member ~= "outcast";
			if not member then
				for _, occupant in room:each_occupant() do
					if occupant.bare_jid == me then member = true; break; end
				end
			end
			if member then result:tag("room", { jid = room.jid, name = room:get_name() or jid_lib.node(room.jid) }):up(); end
		end
	end
	origin.send(reply_with(stanza, result));
	return true;
end);

local function each_item_jid(query)
	return coroutine.wrap(function ()
		for item in query:childtags("item") do
			if item.attr.jid then coroutine.yield(item.attr.jid); end
		end
	end);
end

module:hook("iq/self/elroNia:iq:username:query", function (event)
	local origin, stanza = event.origin, event.stanza;
	local result = st.stanza("query", { xmlns = "elroNia:iq:username" });
	for jid in each_item_jid(stanza.tags[1]) do
		local username = local_user(jid);
		local name = username and profile(username);
		if name then result:tag("item", { jid = jid, name = name }):up(); end
	end
	origin.send(reply_with(stanza, result));
	return true;
end);

module:hook("iq/self/elroNia:roster:query", function (event)
	local origin, stanza = event.origin, event.stanza;
	local result = st.stanza("query", { xmlns = "elroNia:roster" });
	for jid in each_item_jid(stanza.tags[1]) do
		if local_user(jid) then result:tag("item", { jid = jid }):up(); end
	end
	origin.send(reply_with(stanza, result));
	return true;
end);

module:hook("iq/self/elroNia:iq:loginlogouttime:query", function (event)
	local origin, stanza = event.origin, event.stanza;
	local result = st.stanza("query", { xmlns = "elroNia:iq:loginlogouttime" });
	for jid in each_item_jid(stanza.tags[1]) do
		local username = local_user(jid);
		local times = username and logins:get(username);
		-- The client parses both as dates and keeps the later one; a user who never logged out has only a login.
		if times then result:tag("item", { jid = jid, last_login = times.last_login or times.last_logout,
			last_logout = times.last_logout or times.last_login }):up(); end
	end
	origin.send(reply_with(stanza, result));
	return true;
end);

local function stamp(field)
	return function (event)
		local username = event.session.username;
		local times = logins:get(username) or {};
		times[field] = os.date("!%Y-%m-%d %H:%M:%S", math.floor(now()));
		logins:set(username, times);
	end;
end

module:hook("resource-bind", stamp("last_login"));
module:hook("resource-unbind", stamp("last_logout"));

-- One's own vCard comes from one's bare JID (the client drops a reply without a sender); when none is stored yet it is
-- an empty one, as the client expects: it then publishes its profile.
module:hook("iq/bare/vcard-temp:vCard", function (event)
	local origin, stanza = event.origin, event.stanza;
	if not (event.to_self and stanza.attr.type == "get") then return; end
	local stored = vcards:get(origin.username);
	local reply = reply_with(stanza, stored and st.deserialize(stored) or st.stanza("vCard", { xmlns = "vcard-temp" }));
	reply.attr.from = origin.username.."@"..host;
	origin.send(reply);
	return true;
end, 10);

-- Push: the device token (sent to the push component's JID) and the name shown in alerts. Both come without an id.

local function push_settings(origin, stanza)
	local el = stanza.tags[1];
	local settings = pushes:get(origin.username) or {};
	if el.name == "register" then
		settings.provider, settings.token = el.attr.provider, el:get_text();
	else
		settings.name = el:get_text();
	end
	pushes:set(origin.username, settings);
	if stanza.attr.id then origin.send(st.reply(stanza)); end
	return true;
end
module:hook("iq/self/elroNia:pushName:pushName", function (event) return push_settings(event.origin, event.stanza); end);

-- A chat message kept for a user with no open session goes to the phone whose token the user registered, as FCM data:
-- title the sender's push name (or profile name), body the text (none for a photo, file, ...: the app says "New message").
module:hook("message/offline/handle", function (event)
	local stanza = event.stanza;
	local settings, sender = pushes:get(event.username), local_user(stanza.attr.from);
	local body, subject = child_text(stanza, "body"), child_text(stanza, "subject");
	if stanza.attr.type ~= "chat" or not body or subject == "delete" or not (sender and settings and settings.token) then return; end
	local data = { title = (pushes:get(sender) or {}).name or profile(sender) or sender };
	if subject == nil or subject == "chat" then data.body = body; end
	http.request(fcm_url, { method = "POST", headers = { ["Content-Type"] = "application/json" },
		body = json.encode({ to = settings.token, data = data }) }, function (_, code)
		if code ~= 200 then module:log("warn", "FCM stand-in at %s answered %s", fcm_url, tostring(code)); end
	end);
end, 1);

-- The official account (the app's Strings.AdminNumber): it is a user like any other, so messages to it (the support chat)
-- are kept for it; its feed is its node on the pubsub component, open to subscribers; its newsletters come from the
-- e-mail user (Strings.EmailJidUser). The operator works through the admin shell (prosodyctl shell elronia ...).

local official_jid = module:get_option_string("elronia_official_user", "85200000000").."@"..host;
local official_node = jid_lib.node(official_jid).."-subscription-node";
local pubsub_host = module:get_option_string("elronia_pubsub_host", "pubsub."..host);
local email_jid = "email_chat@"..host;
local spread_list = module:open_store("elronia_spread"); -- the whole newsletter list: address -> subscriber

local function feed_service()
	local pubsub = prosody.hosts[pubsub_host];
	return pubsub and pubsub.modules.pubsub and pubsub.modules.pubsub.get_service();
end

local function official_side() -- the account and its node, made when missing
	local user = jid_lib.node(official_jid);
	if not usermanager.user_exists(user, host) then usermanager.create_user(user, base64.encode(random.bytes(18)), host); end
	local ok, err = feed_service():create(official_node, official_jid, { access_model = "open", notification_type = "normal" });
	if not ok and err ~= "conflict" then module:log("error", "Could not make the node %s: %s", official_node, tostring(err)); end
end
if feed_service() then official_side(); else module:hook_global("server-started", official_side); end

local function fields(...) -- the key=value arguments of a shell command
	local f = {};
	for _, arg in ipairs({ ... }) do
		local key, value = tostring(arg):match("^(%w+)=(.*)$");
		if key then f[key:lower()] = value; end
	end
	return f;
end

local item_fields = { "title", "description", "titleen", "descriptionen", "titlehk", "descriptionhk", "titletw", "descriptiontw",
	"contenturl", "imageurl", "type", "time", "jid", "nodename", "nodenameen", "nodenamehk", "nodenametw" };

local shell_env = module:shared("/*/admin_shell/env");
shell_env.elronia = {
	-- elronia publish title=... description=... [contenturl= imageurl= type= time= nodename= and the en/hk/tw forms]
	publish = function (_, ...)
		local f = fields(...);
		if not (f.title and f.description) then return false, "Give at least title=... and description=..."; end
		f.type, f.time, f.jid = f.type or "0", f.time or ms(now()), f.jid or official_jid;
		local id = new_id();
		local item = st.stanza("item", { xmlns = "http://jabber.org/protocol/pubsub", id = id }):tag("item", { xmlns = ns_ext.."subscription", id = id });
		for _, name in ipairs(item_fields) do
			if f[name] then item:text_tag(name, f[name]); end
		end
		local ok, err = feed_service():publish(official_node, official_jid, id, item:up());
		if not ok then return false, "Not published: "..tostring(err); end
		return true, "Published item "..id.." on "..official_node;
	end;
	-- elronia campaign from=... subject=... content=... link=...: one message to each address on the newsletter list
	campaign = function (_, ...)
		local f = fields(...);
		if not (f.from and f.subject and f.content and f.link) then return false, "Give from=... subject=... content=... link=..."; end
		local campaign_id, count = new_id(), 0;
		for address, subscriber in pairs(spread_list:get(nil) or {}) do
			local username = local_user(subscriber);
			if username then
				module:send(st.message({ from = email_jid, to = subscriber, type = "chat", id = new_id() })
					:text_tag("subject", "email")
					:text_tag("body", json.encode({ user_id = username, campaign_id = campaign_id, campaign_from = f.from,
						campaign_subject = f.subject, campaignContent = f.content, subscriber_email = address,
						newsletterLinkUrl = f.link, home_phone = username })));
				count = count + 1;
			end
		end
		return true, "Sent campaign "..campaign_id.." to "..count.." subscriber(s)";
	end;
};

-- Stanzas that prosody's router refuses from clients (an iq without an id, or without exactly one child) but
-- that the app sends: they are answered here, before the router sees them.
local function incoming(stanza, session)
	if session.type ~= "c2s" or session.host ~= host or stanza.name ~= "iq" or stanza.attr.xmlns then return stanza; end
	local iq_type = stanza.attr.type;
	if iq_type ~= "get" and iq_type ~= "set" then return stanza; end
	local to, child = stanza.attr.to and jid_lib.prep(stanza.attr.to), stanza.tags[1];
	local handler;
	if to == "addresses@"..host and #stanza.tags == 0 and iq_type == "get" then
		handler = list_addresses;
	elseif to == "mucarchive@"..host and #stanza.tags > 1 then
		handler = muc_archive;
	elseif #stanza.tags == 1 and ((child.name == "register" and child.attr.xmlns == xmlns_push) -- to the push component: this module
		or (child.name == "pushName" and child.attr.xmlns == "elroNia:pushName" and not stanza.attr.id)) then
		handler = push_settings;
	end
	if not handler or not stanza.attr.id and handler ~= push_settings then return stanza; end
	stanza.attr.from = session.full_jid;
	handler(session, stanza);
	return nil;
end

local function add_filter(session) filters.add_filter(session, "stanzas/in", incoming, 10); end
filters.add_filter_hook(add_filter);
for _, session in pairs(prosody.full_sessions) do add_filter(session); end
function module.unload()
	shell_env.elronia = nil;
	filters.remove_filter_hook(add_filter);
	for _, session in pairs(prosody.full_sessions) do filters.remove_filter(session, "stanzas/in", incoming); end
end
