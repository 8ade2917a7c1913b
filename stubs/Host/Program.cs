// The stand-in host that plays Android (stubs/Host): the program that starts the app. Android cannot run here, so this
// program does Android's part and no more: it keeps the app's data in one folder (default ~/.elronia; `--data DIR`
// for a second user, a second phone) with the phone book in it (contacts.txt, see AndroidHost.Start), is the phone
// that `--device "MAKER MODEL"` names (default "Google Pixel 4a"), creates the app's MainActivity and runs its
// lifecycle on one UI thread, and after each command prints the visible screen as text. Commands come from stdin, one
// a line, so that a script can pipe them:
//   tap TEXT        a button, toolbar item, tab, list or table row, or a label, image or frame that takes taps
//   hold TEXT       a long press on a label, image, frame or button that takes one, or a list row with a menu; on a
//                   row of the e-mail accounts' drop-down, its button (remove the account; on the last row, add one)
//   type N TEXT     the Nth entry, editor or search bar (text-changed, then completed)
//   pick N ROW      row ROW (its number or its text) of the Nth picker or list
//   toggle N        the Nth switch or check box
//   back            the hardware back button
//   answer TEXT     a dialog's or action sheet's button, a prompt's text, a permission (allow/deny), a picked file's path
//   sleep, resume   the app goes to the background / comes back (OnSleep / OnResume)
//   wait SECONDS    lets the app work for a while
//   show            prints the screen again
//   quit            ends the program
//   gps LAT LNG     the phone's position
//   scan TEXT       the QR code that the open scanner sees
// The screens go to stdout; what the app itself writes to the console (its log, as a phone's logcat) goes to stderr.
using System;
using System.IO;

namespace Elronia.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var data = AndroidHost.DefaultDataDirectory;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else if (args[i] == "--device" && i + 1 < args.Length)
                {
                    var device = args[++i].Trim().Split(' ', 2);
                    Android.OS.Build.Manufacturer = device[0];
                    Android.OS.Build.Model = device[device.Length - 1];
                }
                else
                {
                    Console.Error.WriteLine("usage: dotnet run --project stubs/Host [--data DIR] [--device \"MAKER MODEL\"]");
                    return 2;
                }
            }
            var screen = Console.Out;
            Console.SetOut(Console.Error);
            screen.WriteLine($"Elronia on the stand-in phone; data in {Path.GetFullPath(data)}");
            AndroidHost host;
            try
            {
                host = AndroidHost.Start(data);
            }
            catch (InvalidOperationException e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            screen.Write(host.Show());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                screen.WriteLine("> " + line.Trim());
                var result = host.Run(line);
                if (result != null) screen.WriteLine(result);
                if (result == "quit") break;
                screen.Write(host.Show());
                if (host.IsFinished)
                {
                    screen.WriteLine("the app finished");
                    break;
                }
            }
            // The app's own threads (connections, timers) end with the process, as when Android ends the app.
            screen.Flush();
            Environment.Exit(0);
            return 0;
        }
    }
}
