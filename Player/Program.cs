// The start: `dotnet run --project Player -- [SCENE]` (default Menu), with the server stand-in running.
// Reads one command a line from standard input (see README) and prints what it shows.
using System;
using System.IO;

namespace ShowroomPlayer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var screen = Console.Out;   // what the Player shows; the app's own log (Debug and Console) goes to the log
            UnityEngine.Debug.Out = Environment.GetEnvironmentVariable("PLAYER_LOG") == "1" ? Console.Error : TextWriter.Null;
            Console.SetOut(UnityEngine.Debug.Out);
            var host = new Host();
            host.Load(args.Length > 0 ? args[0] : "Menu");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                try { screen.Write(host.Run(line)); }
                catch (Exception e) { screen.WriteLine("error: " + e.Message); }
                screen.Flush();
            }
            return 0;
        }
    }
}
