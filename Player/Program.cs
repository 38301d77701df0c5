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
            UnityEngine.Debug.Out = Environment.GetEnvironmentVariable("PLAYER_LOG") == "1" ? Console.Error : TextWriter.Null;
            var host = new Host();
            host.Load(args.Length > 0 ? args[0] : "Menu");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                try { Console.Write(host.Run(line)); }
                catch (Exception e) { Console.WriteLine("error: " + e.Message); }
            }
            return 0;
        }
    }
}
