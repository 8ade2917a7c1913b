// Replacement for the app's HTTP API server: the JSON service http://servicetig.chat-server.example/EvriRia.svc/<Method>
// (POST, a body wrapped in one key named after the parameter, a reply wrapped as {"<Method>Result": ...}, as
// 002_Elronia/src/ElroniaAPI.cs calls it) and its file hosting (GET and HEAD of the relative paths that the uploads
// answer). Sign-in by SMS code is a plain stand-in: the code is written to the log for the person running the app.
// Also the stand-in for Firebase Cloud Messaging (FCM): /fcm/send takes a push for a phone's token, as the chat server
// sends it, and keeps it until that phone's Firebase stand-in (stubs/Android) takes it with /fcm/receive.
// Listens on http://127.0.0.1:80 (APPSERVER_URL); data in APPSERVER_DATA (default /var/lib/elronia-appserver).
using System.Collections.Concurrent;
using System.Text;
using System.Text.RegularExpressions;
using AppServer;
using Microsoft.AspNetCore.StaticFiles;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

var store = new Store(Environment.GetEnvironmentVariable("APPSERVER_DATA") ?? "/var/lib/elronia-appserver");
var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
builder.WebHost.UseUrls(Environment.GetEnvironmentVariable("APPSERVER_URL") ?? "http://127.0.0.1:80");
builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = null);
var app = builder.Build();

void Log(string line) => Console.WriteLine($"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}Z {line}");
bool KeyOk(JToken d) => (string)d?["apikey"] == Store.ApiKey;
string Clean(string s) => Regex.Replace(s ?? "", "[^A-Za-z0-9@._-]", "");
string CleanName(string s) => Regex.Replace(Path.GetFileName(s ?? ""), "[^\\p{L}\\p{N}._-]", "_").TrimStart('.');
string Reply(string method, object value) => JsonConvert.SerializeObject(new Dictionary<string, object> { [method + "Result"] = value });
string Bare(string jid) => (jid ?? "").Split('/')[0];
string PhoneOf(string jid) => Bare(jid).Split('@')[0];

// A relative path that the client builds into http://servicetig.chat-server.example/<path> maps to a file here.
string FileOf(string relative)
{
    relative = Uri.UnescapeDataString((relative ?? "").Replace("http://servicetig." + Store.Domain + "/", "").TrimStart('/'));
    var full = Path.GetFullPath(Path.Combine(store.FilesRoot, relative));
    return full.StartsWith(store.FilesRoot + Path.DirectorySeparatorChar) ? full : null;
}

string Save(string relative, byte[] bytes)
{
    var path = FileOf(relative);
    Directory.CreateDirectory(Path.GetDirectoryName(path));
    File.WriteAllBytes(path, bytes);
    Log($"stored {relative} ({bytes.Length} bytes)");
    return relative;
}

// A store of the chat server (prosody, internal storage): <data>/<host>/<store>/<user>.dat, names %-encoded.
string ProsodyFile(string host, string kind, string user)
{
    string Enc(string s) => Regex.Replace(s, "[^A-Za-z0-9]", m => "%" + ((int)m.Value[0]).ToString("x2"));
    var file = Path.Combine(Environment.GetEnvironmentVariable("APPSERVER_PROSODY_DATA") ?? "/var/lib/prosody", Enc(host), kind, Enc(user) + ".dat");
    return File.Exists(file) ? File.ReadAllText(file) : "";
}

// The text of a Lua string literal's body as prosody stores it: a byte above 127 or a control is written as \ddd (decimal).
string Lua(string s) => Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(Regex.Replace(s, "\\\\(\\d{1,3}|[\\s\\S])",
    m => char.IsDigit(m.Groups[1].Value[0]) ? ((char)int.Parse(m.Groups[1].Value)).ToString() : m.Groups[1].Value switch { "n" => "\n", "t" => "\t", "r" => "\r", var c => c })));

// The room's name on the chat server is "<name>;<picture's relative URL>" (XMPPHelper_Droid MUC_UpdateRoomName); the
// chat server keeps it in its room configuration store.
string RoomFace(string roomJid)
{
    var parts = Bare(roomJid).Split('@');
    if (parts.Length != 2)
        return "";
    var m = Regex.Match(ProsodyFile(parts[1], "config", parts[0]), "(?:\\[\"name\"\\]|\\bname)\\s*=\\s*\"((?:\\\\.|[^\"\\\\])*)\"");
    var name = Lua(m.Groups[1].Value);
    int sep = name.IndexOf(';');
    return sep < 0 ? "" : name.Substring(sep + 1);
}

// The user's e-mail address is the one in the profile (vCard) on the chat server, once the user has one there.
string MailOf(string phone, Account a, System.Xml.Linq.XElement card = null)
{
    card ??= Xmpp.GetVCards(phone, a.Password, new[] { phone + "@" + Store.Domain })?.Values.First();
    return card?.Descendants().FirstOrDefault(e => e.Name.LocalName is "USERID" or "EMAIL" && !e.HasElements)?.Value ?? "";
}

// Phones with the nickname of each one's profile, from the chat server's vCard store (mod_vcard), whoever asks: an
// element is stored as { "<text>"; ["name"] = "<tag>"; ["attr"] = {...}; }.
List<object> WithNicknames(List<string> phones)
{
    string Field(string card, string tag) => Lua(Regex.Match(card, "\\{\\s*\"((?:\\\\[\\s\\S]|[^\"\\\\])*)\";\\s*(?:\\[\"attr\"\\]\\s*=\\s*\\{[^{}]*\\};\\s*)?\\[\"name\"\\]\\s*=\\s*\"" + tag + "\";").Groups[1].Value);
    string Nick(string p) { var c = ProsodyFile(Store.Domain, "vcard", p); var n = Field(c, "NICKNAME"); return n != "" ? n : Field(c, "FN"); }
    return phones.Select(p => (object)new { phone = p, nickname = Nick(p) }).ToList();
}

object ClientUser(string phone, Account a) => new { errcode = "1", isactive = "1", mail = MailOf(phone, a), password = Store.DesEncrypt(a.Password, Store.DesKey), phone };

// Each method gets the wrapped parameter (the value of the body's one key) and answers its result value.
var methods = new Dictionary<string, Func<JToken, object>>(StringComparer.OrdinalIgnoreCase)
{
    // Sign-in by SMS code (SendSms, Active, UserIsReg, ClientUser in EvriRiaAppServer/Reference.cs).
    ["SendSmsCode"] = d =>
    {
        var phone = Clean((string)d["phone"]);
        if (!KeyOk(d) || phone.Length == 0)
            return "0";
        Log($"SMS code for {phone}: {store.NewCode(phone)}");
        return "1";
    },
    ["UserIsReg"] = d => KeyOk(d) && store.Find(Clean((string)d["phone"])) != null ? "1" : "0",
    ["CheckCode"] = d => CheckCode(d),
    ["ActiveUser"] = d => JsonConvert.SerializeObject(CheckCode(d)),

    ["Upload"] = d =>
    {
        var user = Clean((string)d["username"]);
        var name = CleanName((string)d["filename"]);
        byte[] bytes;
        try { bytes = Convert.FromBase64String((string)d["base64Content"] ?? ""); } catch (FormatException) { return ""; }
        if (user.Length == 0 || name.Length == 0 || bytes.Length == 0)
            return "";
        // Images (AppFileTypes.Image = 0) are kept as a large and a small copy; the client asks for the
        // SmallImage path and makes the large one by replacing "SmallImage" with "Image".
        if ((int?)d["type"] == 0)
        {
            if (Path.GetExtension(name) == "")
                name += ".jpg";
            Save($"Upload/Image/{user}/{name}", bytes);
            return Save($"Upload/SmallImage/{user}/{name}", bytes);
        }
        // Other files come without their extension (UploadFile2 drops it): it follows from the type (AppFileTypes order).
        var extensions = new[] { "", ".pdf", ".mp4", ".mp3", ".ppt", ".zip", ".rar", ".xls", ".xlsx", ".doc", ".docx", ".txt" };
        int type = (int?)d["type"] ?? -1;
        if (Path.GetExtension(name) == "" && type > 0 && type < extensions.Length)
            name += extensions[type];
        return Save($"Upload/File/{user}/{name}", bytes);
    },
    ["SendFeedback"] = d =>
    {
        if (!KeyOk(d))
            return new { code = 0, msg = "wrong api key" };
        File.AppendAllText(store.FeedbackFile, JsonConvert.SerializeObject(new { time = DateTime.UtcNow, phone = (string)d["phone"], message = (string)d["message"], data = (string)d["data"] }) + "\n");
        Log($"feedback from {d["phone"]}: {d["message"]}");
        return new { code = 1, msg = "" };   // AppSendFeedbackResponseTypes.Success
    },
    ["AddContact"] = d =>
    {
        var account = store.Find(Clean((string)d["myphone"]));
        if (account == null)
            return 0;
        var phones = ((string)d["phonelist"] ?? "").Split('|').Select(Clean).Where(p => p.Length > 0);
        return store.Locked(s => { var added = phones.Except(account.Contacts).Distinct().ToList(); account.Contacts.AddRange(added); return added.Count; }, save: true);
    },
    ["GetUserCountry"] = d =>
    {
        if (!KeyOk(d))
            return new { country = "", region = "", city = "" };
        // The client is on this machine, so its place is the machine's time zone: zone.tab names the country.
        var zone = TimeZoneInfo.Local.Id;
        var country = File.Exists("/usr/share/zoneinfo/zone.tab")
            ? File.ReadLines("/usr/share/zoneinfo/zone.tab").Select(l => l.Split('\t')).FirstOrDefault(f => f.Length > 2 && f[2] == zone)?[0] ?? "" : "";
        var parts = zone.StartsWith("Etc/") ? new string[0] : zone.Split('/');
        return new { country, region = parts.Length > 1 ? parts[0] : "", city = parts.Length > 1 ? parts[^1].Replace('_', ' ') : "" };
    },
    ["GetBingMapsImage"] = d => new { code = 0, msg = "no map imagery on this server", mapurl = "", metadata = "" },

    // Friends: the caller signs with its phone and password.
    ["GetMyFriends"] = d =>
    {
        var phone = Clean((string)d["phone"]);
        var account = KeyOk(d) ? store.Authenticate(phone, (string)d["password"]) : null;
        if (account == null)
            return new { friends = new List<object>(), code = 0, msg = "not signed in" };
        return new { friends = WithNicknames(store.Locked(s => account.Friends.ToList())), code = 1, msg = "" };
    },
    ["AddFriends"] = d => ChangeFriends(d, add: true),
    ["DeleteFriends"] = d => ChangeFriends(d, add: false),
    ["CheckForElroNiaUsers"] = d =>
    {
        var phone = Clean((string)d["phone"]);
        var account = KeyOk(d) ? store.Authenticate(phone, (string)d["password"]) : null;
        if (account == null)
            return new { friends = new List<object>(), code = 0, msg = "not signed in" };
        var users = (d["phones"] as JArray ?? new JArray()).Select(p => Clean((string)p)).Where(p => store.Find(p) != null).Distinct().ToList();
        return new { friends = WithNicknames(users), code = 1, msg = "" };
    },

    // Invitations by SMS (smsinvitation, smsinvitationresult): like the sign-in codes, written to the log.
    ["SendInvitationSMS"] = d => Invite(d),
    ["InviteBySms"] = d => Invite(d),

    // Deletes the attachment of the caller's own message: both copies of an image.
    ["DeleteChatMessage"] = d =>
    {
        var phone = Clean((string)d["phone"]);
        if (!KeyOk(d) || store.Authenticate(phone, (string)d["password"]) == null)
            return new { code = 0, msg = "not signed in", deletedfilecount = 0 };
        var paths = new[] { (string)d["chatfileurl"], (string)d["messagebody"] }
            .Select(FileOf).Where(p => p != null && p.Contains(Path.DirectorySeparatorChar + phone + Path.DirectorySeparatorChar)
                && p.StartsWith(Path.Combine(store.FilesRoot, "Upload") + Path.DirectorySeparatorChar))
            .SelectMany(p => new[] { p, p.Replace("/Upload/SmallImage/", "/Upload/Image/"), p.Replace("/Upload/Image/", "/Upload/SmallImage/") })
            .Distinct().Where(File.Exists).ToList();
        paths.ForEach(File.Delete);
        Log($"{phone} deleted message {d["chatmessageid"]} to {d["recipientjid"]}: {paths.Count} file(s)");
        return new { code = 1, msg = "", deletedfilecount = paths.Count };
    },

    // Rooms.
    ["JoinOneRoom"] = d =>
    {
        var phone = Clean((string)d["phonenumber"]);
        var room = Bare((string)d["roomjidstr"]).ToLowerInvariant();
        if (!KeyOk(d) || store.Find(phone) == null || !room.Contains('@'))
            return "0";
        store.Locked(s => { var m = s.Rooms.TryGetValue(room, out var l) ? l : s.Rooms[room] = new List<string>(); if (!m.Contains(phone)) m.Add(phone); return m; }, save: true);
        return "1";
    },
    ["GetRoomFaceurl"] = d =>
    {
        if (!KeyOk(d))
            return new { faceurl = "", state = "0" };
        var face = RoomFace((string)d["roomjidstr"]);
        return new { faceurl = face, state = face == "" ? "0" : "1" };
    },

    // Desktop login by QR code: the desktop shows "token: <anonymous_id>", a signed-in phone allows it, and the
    // desktop's CheckLogin then gets that phone's account.
    ["GetUWPLoginBarcode"] = d =>
    {
        if (!KeyOk(d))
            return null;
        var login = store.NewQrLogin(out var id);
        return new { anonymous_id = id, user_id = "", password = login.Secret, expireTime = login.ExpiresUtc.ToLocalTime().ToBinary() };
    },
    ["AllowUWPLogin"] = d =>
    {
        var login = KeyOk(d) ? store.FindQrLogin((string)d["anonymous_id"]) : null;
        var phone = PhoneOf((string)d["user_id"]);
        if (login == null || store.Find(phone) == null)
            return "Expired";
        login.AllowedBy = phone;
        Log($"{phone} allowed desktop login {d["anonymous_id"]}");
        return "UWPLogin";   // Strings.ElroNiaUWPSuccessLogin
    },
    ["CheckLogin"] = d =>
    {
        var id = (string)d["anonymous_id"];
        var login = store.FindQrLogin(id);
        if (login == null || login.Secret != (string)d["password"])
            return new { errcode = "2", isactive = "0", mail = "", password = "", phone = "" };
        if (login.AllowedBy == null)
            return new { errcode = "0", isactive = "0", mail = "", password = "", phone = "" };
        store.EndQrLogin(id);
        return ClientUser(login.AllowedBy, store.Find(login.AllowedBy));
    },
    ["GetUserProfile"] = d =>
    {
        var phone = PhoneOf((string)d["jid"]);
        var account = KeyOk(d) ? store.Authenticate(phone, (string)d["password"]) : null;
        var card = account == null ? null : Xmpp.GetVCards(phone, account.Password, new[] { Bare((string)d["jid"]) })?.Values.First();
        if (card == null)
            return null;
        var name = Xmpp.Field(card, "NICKNAME");
        return new { avatarurl = Xmpp.Field(card, "avatarurl"), lastavatarsaveutc = Xmpp.Field(card, "lastavatarsaveutc"), bio = Xmpp.Field(card, "bio"), name = name != "" ? name : Xmpp.Field(card, "FN"), email = MailOf(phone, account, card) };
    },
};

object CheckCode(JToken d)
{
    var phone = Clean((string)d["phone"]);
    var account = KeyOk(d) ? store.CheckCode(phone, (string)d["smscode"]) : null;
    Log($"code check for {phone}: {(account == null ? "refused" : "accepted")}");
    return account == null ? new { errcode = "0", isactive = "0", mail = "", password = "", phone } : ClientUser(phone, account);
}

object Invite(JToken d)
{
    var from = Clean((string)d["myphone"]);
    if (!KeyOk(d) || store.Find(from) == null)
        return new { count = 0, responsecode = 0 };
    var to = (d["userarr"] as JArray ?? new JArray()).Select(u => Clean((string)u["phone"])).Where(p => p.Length > 0).Distinct().ToList();
    foreach (var phone in to)
        Log($"SMS to {phone}: {d["myname"]} ({from}) invites you to chat with them ({d["language"]})");
    return new { count = to.Count, responsecode = 1 };
}

object ChangeFriends(JToken d, bool add)
{
    var account = KeyOk(d) ? store.Authenticate(Clean((string)d["phone"]), (string)d["password"]) : null;
    if (account == null)
        return new { code = 0, msg = "not signed in", count = 0 };
    var phones = (d["phones"] as JArray ?? new JArray()).Select(p => Clean((string)p)).Where(p => p.Length > 0).Distinct().ToList();
    int count = store.Locked(s => add
        ? phones.Where(p => s.Accounts.ContainsKey(p) && !account.Friends.Contains(p)).Select(p => { account.Friends.Add(p); return p; }).Count()
        : account.Friends.RemoveAll(phones.Contains), save: true);
    return new { code = 1, msg = "", count };
}

app.MapPost("/EvriRia.svc/{method}", async (HttpContext http, string method) =>
{
    if (method.Equals("UploadFileStream", StringComparison.OrdinalIgnoreCase))
        return await UploadFileStream(http);
    if (!methods.TryGetValue(method, out var work))
        return Results.NotFound();
    string text = await new StreamReader(http.Request.Body, Encoding.UTF8).ReadToEndAsync();
    JToken param;
    try { param = (JObject.Parse(text).Properties().FirstOrDefault()?.Value as JObject) ?? new JObject(); }
    catch (JsonException) { return Results.BadRequest(); }
    return Results.Text(Reply(method == "Upload" ? "UploadFile" : method, work(param)), "application/json; charset=utf-8");
});

// The raw file bytes, with "Authorization: Basic base64(jid:domain:password:apikey)"; answered unwrapped.
async Task<IResult> UploadFileStream(HttpContext http)
{
    string[] auth = { };
    var header = http.Request.Headers.Authorization.ToString();
    if (header.StartsWith("Basic "))
        try { auth = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(':'); } catch (FormatException) { }
    var phone = auth.Length == 4 ? Clean(auth[0]) : "";
    if (auth.Length != 4 || auth[1] != Store.Domain || auth[3] != Store.ApiKey || store.Authenticate(phone, auth[2]) == null)
        return Results.Json(new { code = 0, msg = "not signed in", fileurl = "" }, statusCode: 401);
    var name = CleanName(http.Request.Query["filename"]);
    if (name.Length == 0)
        return Results.Json(new { code = 0, msg = "no file name", fileurl = "" });
    using var body = new MemoryStream();
    await http.Request.Body.CopyToAsync(body);
    var fileurl = Save($"Upload/File/{phone}/{DateTime.UtcNow:yyyyMMddHHmmssfff}_{name}", body.ToArray());
    return Results.Json(new { code = 1, msg = "", fileurl });
}

// FCM: a push is {"to": token, "data": {key: text}} (FCM's legacy HTTP API); each phone takes the data of its own.
var pushes = new ConcurrentDictionary<string, ConcurrentQueue<Dictionary<string, string>>>();
app.MapPost("/fcm/send", async (HttpContext http) =>
{
    JObject push;
    try { push = JObject.Parse(await new StreamReader(http.Request.Body, Encoding.UTF8).ReadToEndAsync()); }
    catch (JsonException) { return Results.BadRequest(); }
    var token = (string)push["to"];
    if (string.IsNullOrEmpty(token) || push["data"] is not JObject data)
        return Results.BadRequest();
    pushes.GetOrAdd(token, _ => new ConcurrentQueue<Dictionary<string, string>>()).Enqueue(data.ToObject<Dictionary<string, string>>());
    return Results.Json(new { success = 1, failure = 0 });
});
app.MapGet("/fcm/receive", (string token) =>
{
    var taken = new List<Dictionary<string, string>>();
    if (pushes.TryGetValue(token, out var queue))
        while (queue.TryDequeue(out var data))
            taken.Add(data);
    return Results.Json(taken);
});

var types = new FileExtensionContentTypeProvider();
app.MapMethods("/{**path}", new[] { "GET", "HEAD" }, (string path) =>
{
    var file = FileOf(path);
    if (file == null || !File.Exists(file))
        return Results.NotFound();
    return Results.File(file, types.TryGetContentType(file, out var type) ? type : "application/octet-stream", enableRangeProcessing: true);
});

Log("app server listening");
app.Run();
