// Stands in for Xamarin.Auth's account store: AccountStore saves, finds and deletes accounts (a user name and its
// properties, per service) in accounts.json in the app's data folder (Environment.SpecialFolder.Personal).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Xamarin.Auth
{
    public class Account
    {
        public string Username { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }

    public class AccountStore
    {
        static readonly object _lock = new object();

        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "accounts.json");

        class Entry
        {
            public string ServiceId { get; set; }
            public Account Account { get; set; }
        }

        public static AccountStore Create() => new AccountStore();

        public IEnumerable<Account> FindAccountsForService(string serviceId) =>
            Read().Where(e => e.ServiceId == serviceId).Select(e => e.Account).ToList();

        /// <summary>Saves the account for the service, in place of a saved account of the same user name.</summary>
        public void Save(Account account, string serviceId)
        {
            lock (_lock)
            {
                var entries = Read();
                entries.RemoveAll(e => e.ServiceId == serviceId && e.Account.Username == account.Username);
                entries.Add(new Entry { ServiceId = serviceId, Account = account });
                Write(entries);
            }
        }

        public void Delete(Account account, string serviceId)
        {
            lock (_lock)
            {
                var entries = Read();
                entries.RemoveAll(e => e.ServiceId == serviceId && e.Account.Username == account.Username);
                Write(entries);
            }
        }

        static List<Entry> Read()
        {
            lock (_lock)
            {
                return File.Exists(FilePath)
                    ? JsonSerializer.Deserialize<List<Entry>>(File.ReadAllText(FilePath))
                    : new List<Entry>();
            }
        }

        static void Write(List<Entry> entries)
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(entries));
        }
    }
}
