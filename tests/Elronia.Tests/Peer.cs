using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using System.Threading;
using Elronia.Stubs;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xunit;

namespace Elronia.Tests
{
    /// <summary>
    /// One phone for the tests that talk to the chat server: the app's assemblies loaded in their own
    /// AssemblyLoadContext (the app keeps its state in statics), with a user of the given type (ChatUser or one
    /// derived from it) made in it. The test calls the user's methods by name, with plain values.
    /// </summary>
    sealed class Peer
    {
        sealed class UserContext : AssemblyLoadContext
        {
            public UserContext(string name) : base(name) { }

            protected override Assembly Load(AssemblyName name)
            {
                var path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }

        readonly object _user;

        public Peer(string name, Type userType = null)
        {
            userType ??= typeof(ChatUser);
            var assembly = new UserContext(name).LoadFromAssemblyPath(userType.Assembly.Location);
            _user = Activator.CreateInstance(assembly.GetType(userType.FullName));
        }

        public object Call(string method, params object[] args) => _user.GetType().GetMethod(method).Invoke(_user, args);

        public string Text(string method, params object[] args) => (string)Call(method, args);

        public void WaitFor(string method, params object[] args)
        {
            for (var end = DateTime.UtcNow.AddSeconds(20); DateTime.UtcNow < end; Thread.Sleep(100))
                if ((bool)Call(method, args)) return;
            Assert.Fail(method + "(" + string.Join(", ", args) + ") stayed false");
        }
    }

    /// <summary>
    /// The phone's screen for the tests that run the app's pages and managers without the host: a navigation page as
    /// the main page, whose pages appear as they are pushed (the scanner starts scanning then); Forms' alerts are
    /// accepted, action sheets and the phone's requests (permission, scan, picked photo) answered from Answers; the
    /// toasts, notifications and action sheets shown are kept as notices. Its state is static: one screen per
    /// AssemblyLoadContext (per Peer).
    /// </summary>
    static class Screen
    {
        public static readonly Dictionary<string, string> Answers = new Dictionary<string, string> { ["permission"] = "allow" };
        static readonly List<string> _notices = new List<string>();
        static bool _listening;

        public static void Show()
        {
            CrossCurrentActivity.Current.Init(new Android.App.Activity(), null);
            var page = new NavigationPage(new ContentPage()) { IsPlatformEnabled = true };
            page.Pushed += (s, e) => { e.Page.IsPlatformEnabled = true; e.Page.SendAppearing(); };
            page.Popped += (s, e) => e.Page.SendDisappearing();
            // The app as Forms knows it, with its resource dictionary (its styles and colours), but without App's own start:
            // the test sets up the user, the database and the helpers itself.
            var app = (Application)RuntimeHelpers.GetUninitializedObject(typeof(App));
            typeof(Application).GetConstructor(Type.EmptyTypes).Invoke(app, null);
            typeof(App).GetMethod("InitializeResourceDictionary", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(app, null);
            app.MainPage = page;
            if (_listening) return;
            _listening = true;
            MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.AlertArguments>(_notices, Page.AlertSignalName, (p, a) => a.SetResult(true));
            MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.ActionSheetArguments>(_notices, Page.ActionSheetSignalName, (p, a) =>
            {
                lock (_notices) _notices.Add("action sheet: " + a.Title);
                a.SetResult(Answers.GetValueOrDefault("action sheet", a.Cancel));
            });
            PhoneHost.Opened += r => { if (Answers.TryGetValue(r.Kind, out var answer)) r.Answer(answer); };
            PhoneHost.Notified += (kind, text) => { lock (_notices) _notices.Add(kind + ": " + text); };
        }

        public static bool HasNotice(string text) => Count(text) > 0;

        /// <summary>How many toasts, notifications and action sheets shown so far had this text.</summary>
        public static int Count(string text)
        {
            lock (_notices) return _notices.Count(n => n.Contains(text));
        }
    }

    /// <summary>The AppServer's log (stubs/servers/log/appserver.log, or APPSERVER_LOG): the SMS it sends, the feedback it
    /// gets, the desktop logins it allows.</summary>
    static class AppServerLog
    {
        static string Path()
        {
            string log = Environment.GetEnvironmentVariable("APPSERVER_LOG");
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); log == null && dir != null; dir = dir.Parent)
                if (Directory.Exists(System.IO.Path.Combine(dir.FullName, "stubs", "servers")))
                    log = System.IO.Path.Combine(dir.FullName, "stubs", "servers", "log", "appserver.log");
            return log;
        }

        public static string Text()
        {
            using var stream = new FileStream(Path(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return new StreamReader(stream).ReadToEnd();
        }

        public static string SmsCodeSentTo(string phone)
        {
            var codes = Regex.Matches(Text(), "SMS code for " + phone + ": (\\d+)");
            Assert.NotEmpty(codes);
            return codes.Last().Groups[1].Value;
        }
    }
}
