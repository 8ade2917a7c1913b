// Replacement for the data side of the app's HTTP API server (EvriRia.svc at servicetig.chat-server.example):
// the accounts made by sign-in with an SMS code (a plain stand-in for an SMS sign-in service: the code goes to the
// log, not to a phone), their friends and contacts, the rooms they joined, the desktop QR logins waiting for a
// phone, and the password encryption that the app undoes with its DES key. Kept in one JSON file in the data folder.
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace AppServer
{
    public class Account
    {
        public string Password { get; set; }
        public List<string> Friends { get; set; } = new List<string>();
        public List<string> Contacts { get; set; } = new List<string>();
    }

    public class QrLogin
    {
        public string Secret { get; set; }
        public DateTime ExpiresUtc { get; set; }
        public string AllowedBy { get; set; }
    }

    public class State
    {
        public Dictionary<string, Account> Accounts { get; set; } = new Dictionary<string, Account>();
        /// <summary>The last code sent to each phone; only that one is accepted.</summary>
        public Dictionary<string, string> Codes { get; set; } = new Dictionary<string, string>();
        /// <summary>Room JID to the phones that joined it through JoinOneRoom.</summary>
        public Dictionary<string, List<string>> Rooms { get; set; } = new Dictionary<string, List<string>>();
    }

    public class Store
    {
        // The app's own constants (002_Elronia/src/Strings.cs: ElroNiaApiKey, ElroNiaPasswordDesKey, ElroniaDomainName).
        public const string ApiKey = "<API_KEY>";
        public const string DesKey = "<PASSWORD_DES_KEY>";
        public const string Domain = "chat-server.example";

        readonly string _file;
        readonly object _lock = new object();
        readonly State _state;
        readonly Dictionary<string, QrLogin> _qrLogins = new Dictionary<string, QrLogin>();

        public string FilesRoot { get; }
        public string FeedbackFile { get; }

        public Store(string dataDir)
        {
            Directory.CreateDirectory(dataDir);
            FilesRoot = Path.Combine(dataDir, "files");
            Directory.CreateDirectory(FilesRoot);
            FeedbackFile = Path.Combine(dataDir, "feedback.jsonl");
            _file = Path.Combine(dataDir, "state.json");
            _state = File.Exists(_file) ? JsonConvert.DeserializeObject<State>(File.ReadAllText(_file)) : new State();
        }

        public T Locked<T>(Func<State, T> work, bool save = false)
        {
            lock (_lock)
            {
                var result = work(_state);
                if (save)
                {
                    File.WriteAllText(_file + ".tmp", JsonConvert.SerializeObject(_state, Formatting.Indented));
                    File.Move(_file + ".tmp", _file, true);
                }
                return result;
            }
        }

        /// <summary>Makes a new six-digit code for the phone; it replaces any earlier one.</summary>
        public string NewCode(string phone)
        {
            var code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            Locked(s => s.Codes[phone] = code, save: true);
            return code;
        }

        /// <summary>
        /// Accepts only the last code sent to the phone. On success the phone's account is made (with a random
        /// password) when it has none, and returned.
        /// </summary>
        public Account CheckCode(string phone, string code)
        {
            return Locked(s =>
            {
                if (string.IsNullOrEmpty(code) || !s.Codes.TryGetValue(phone, out var sent) || sent != code.Trim())
                    return null;
                if (!s.Accounts.TryGetValue(phone, out var account))
                    s.Accounts[phone] = account = new Account { Password = RandomSecret(16) };
                return account;
            }, save: true);
        }

        public Account Find(string phone) => phone == null ? null : Locked(s => s.Accounts.GetValueOrDefault(phone));

        /// <summary>The account of phone when password is its password, else null.</summary>
        public Account Authenticate(string phone, string password)
        {
            var account = Find(phone);
            return account != null && account.Password == password ? account : null;
        }

        public QrLogin NewQrLogin(out string anonymousId)
        {
            var login = new QrLogin { Secret = RandomSecret(24), ExpiresUtc = DateTime.UtcNow.AddMinutes(2) };
            anonymousId = RandomSecret(20);
            var id = anonymousId;
            lock (_lock)
            {
                foreach (var old in _qrLogins.Where(p => p.Value.ExpiresUtc < DateTime.UtcNow).Select(p => p.Key).ToList())
                    _qrLogins.Remove(old);
                _qrLogins[id] = login;
            }
            return login;
        }

        public QrLogin FindQrLogin(string anonymousId)
        {
            lock (_lock)
                return anonymousId != null && _qrLogins.TryGetValue(anonymousId, out var l) && l.ExpiresUtc >= DateTime.UtcNow ? l : null;
        }

        public void EndQrLogin(string anonymousId)
        {
            lock (_lock)
                _qrLogins.Remove(anonymousId);
        }

        /// <summary>Letters and digits only, so that it survives the client's "jid:domain:pw:apikey" header.</summary>
        public static string RandomSecret(int length)
        {
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789";
            return new string(Enumerable.Range(0, length).Select(_ => chars[RandomNumberGenerator.GetInt32(chars.Length)]).ToArray());
        }

        /// <summary>
        /// The password in the form the app stores it: DES (CBC, PKCS7) with the first 8 bytes of the key's UTF-8
        /// text as both key and IV, in base64. ICryptoHelper.DesDecrypt with Strings.ElroNiaPasswordDesKey undoes it.
        /// </summary>
        public static string DesEncrypt(string plain, string key)
        {
            var k = new byte[8];
            Array.Copy(Encoding.UTF8.GetBytes(key), k, Math.Min(8, Encoding.UTF8.GetByteCount(key)));
            using var des = DES.Create();
            des.Key = k;
            return Convert.ToBase64String(des.EncryptCbc(Encoding.UTF8.GetBytes(plain), k, PaddingMode.PKCS7));
        }
    }
}
