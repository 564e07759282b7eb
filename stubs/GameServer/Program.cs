// Stand-in for the game's HTTP server: the console start. Usage: GameServer [prefix] [configPath];
// the prefix defaults to env GAME_SERVER_URL or http://localhost:8888/.
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            if (string.IsNullOrEmpty(prefix))
            {
                prefix = "http://localhost:8888/";
            }
            Server server = new Server(args.Length > 1 ? args[1] : null);
            server.Start(prefix);
            Console.WriteLine("Game server stand-in listening on " + server.Prefix + " (Ctrl+C stops it)");

            ManualResetEventSlim stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
            stop.Wait();
            server.Stop();
            return 0;
        }
    }
}
