// Stand-in for the game's server: command-line start (not the real server).
using System;
using System.Threading;

namespace GameServerStandIn
{
    public static class Program
    {
        public const int DefaultPort = 5080;

        // Usage: GameServer [--port N] [--resources DIR]; or GAMESERVER_PORT / GAMESERVER_RESOURCES.
        public static int Main(string[] args)
        {
            string portText = Environment.GetEnvironmentVariable("GAMESERVER_PORT");
            string resources = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") portText = args[i + 1];
                if (args[i] == "--resources") resources = args[i + 1];
            }
            int port = DefaultPort;
            if (!string.IsNullOrEmpty(portText) && !int.TryParse(portText, out port))
            {
                Console.Error.WriteLine("Bad port: " + portText);
                return 2;
            }

            string url = GameServerHost.Start(port, resources);
            Console.WriteLine("Game server stand-in listening on " + url);

            var quit = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => quit.Set();
            quit.WaitOne();
            GameServerHost.Stop();
            return 0;
        }
    }
}
