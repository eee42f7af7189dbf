// Stand-in for Android's launcher tapping the app's icon: starts MainActivity through the Android
// stand-in, prints the screen once the first page shows, then runs the app. Commands on standard
// input: "back" presses the back button (the screen is printed again while the app runs), "quit" or
// the end of input closes the app. The app's data folder: MIVOVAN_DATA_DIR (else ~/.mivovan-android).
using System;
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
                host.WaitForIdle();
                Console.WriteLine(host.Screen());
                string line;
                while (!host.IsFinished && (line = Console.ReadLine()) != null)
                {
                    var command = line.Trim();
                    if (command == "quit")
                        break;
                    if (command != "back")
                    {
                        Console.WriteLine("commands: back, quit");
                        continue;
                    }
                    host.Back();
                    host.WaitForIdle();
                    if (!host.IsFinished)
                        Console.WriteLine(host.Screen());
                }
            }
            return host.Crash == null ? 0 : 1;
        }
    }
}
