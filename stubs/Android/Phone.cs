// Stands in for Android: the phone's side of the platform. What a phone shows or does for the app (toasts,
// dialogs, notifications, opened links, sent SMS, sound) goes to the host through Elronia.Stubs.PhoneHost
// (stubs/Plugins), the one hook of the plug-in stand-ins; the phone book is here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Android
{
    public static class Phone
    {
        /// <summary>The app's private files folder (Android's files dir; Xamarin's Personal folder).</summary>
        internal static string DataDirectory => Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        /// <summary>The phone book: each contact's name, phone numbers and e-mail addresses (the host fills it).</summary>
        public static List<(string Name, string[] Phones, string[] Emails)> Contacts { get; } = new List<(string, string[], string[])>();

        internal static SynchronizationContext UiContext;

        /// <summary>Runs an action on the UI thread (the SynchronizationContext current at Forms.Init).</summary>
        internal static void Post(Action action)
        {
            var ctx = UiContext;
            if (ctx == null) ThreadPool.QueueUserWorkItem(_ => action());
            else ctx.Post(_ => action(), null);
        }

        internal static void Notify(string kind, string text) => Elronia.Stubs.PhoneHost.Notify(kind, text);
    }
}
