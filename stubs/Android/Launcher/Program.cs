// Stand-in for Android's launcher tapping the app's icon, and for the user at the device: starts
// MainActivity through the Android stand-in, prints the screen once the first page shows, then reads
// the user's input from standard input, one command a line, and prints the screen once the app has
// settled after each:
//   tap TEXT | tap N:TEXT   a finger on what shows TEXT (see AndroidHost.Tap)
//   type TEXT = VALUE       the keyboard into the text field named or preceded by TEXT, then enter
//   open URL                a link to URL inside the page of the web view on screen
//   script TEXT             TEXT as a script line of the page of the web view on screen
//   rotate landscape | rotate portrait
//   back | screen | quit    (the end of input quits too)
// The app's data folder: MIVOVAN_DATA_DIR (else ~/.mivovan-android).
using System;
using Android.Content.Res;
using Mivovan.Droid;
using Mivovan.Stubs.Android;

namespace Mivovan.Launcher
{
    public static class Program
    {
        public static int Main()
        {
            AndroidHost host;
            try
            {
                host = AndroidHost.Launch<MainActivity>();
            }
            catch (Exception)
            {
                // The crash is already in the log.
                return 1;
            }

            using (host)
            {
                host.Settle();
                Console.WriteLine(host.Screen());
                string line;
                while (!host.IsFinished && (line = Console.ReadLine()) != null)
                {
                    var command = line.Trim();
                    var space = command.IndexOf(' ');
                    var verb = space < 0 ? command : command.Substring(0, space);
                    var argument = space < 0 ? "" : command.Substring(space + 1).Trim();
                    if (verb == "quit")
                        break;
                    try
                    {
                        if (!Run(host, verb, argument))
                        {
                            Console.WriteLine("commands: tap TEXT, tap N:TEXT, type TEXT = VALUE, open URL, script TEXT, rotate landscape|portrait, back, screen, quit");
                            continue;
                        }
                    }
                    catch (ArgumentException ex)
                    {
                        Console.WriteLine(ex.Message);
                        continue;
                    }
                    host.Settle();
                    if (!host.IsFinished)
                        Console.WriteLine(host.Screen());
                }
            }
            return host.Crash == null ? 0 : 1;
        }

        /// <summary>Passes one command on to the device; false when it is none of the commands.</summary>
        private static bool Run(AndroidHost host, string verb, string argument)
        {
            switch (verb)
            {
                case "tap" when argument != "":
                    if (!host.Tap(argument))
                        Console.WriteLine("Nothing there takes a tap.");
                    return true;
                case "type" when argument.Contains(" ="):
                    // "type TEXT =" leaves the field empty.
                    var eq = argument.IndexOf(" =", StringComparison.Ordinal);
                    host.Type(argument.Substring(0, eq).Trim(), argument.Substring(eq + 2).TrimStart());
                    return true;
                case "open" when argument != "":
                    host.Open(argument);
                    return true;
                case "script" when argument != "":
                    host.Script(argument);
                    return true;
                case "rotate" when argument == "landscape" || argument == "portrait":
                    host.Rotate(argument == "landscape" ? Orientation.Landscape : Orientation.Portrait);
                    return true;
                case "back":
                    host.Back();
                    return true;
                case "screen":
                    return true;
            }
            return false;
        }
    }
}
