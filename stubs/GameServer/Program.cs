// Stand-in for the game's server, so the game's code has a server to talk to here.
// Runs the server on 127.0.0.1 until Ctrl+C. Port: first argument, or --port N, or the
// GAME_SERVER_PORT environment variable, else 8095.
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public const int DefaultPort = 8095;

        public static int Main(string[] args)
        {
            int port = ReadPort(args);
            StandInServer server = new StandInServer();
            server.Start(port);
            Console.WriteLine("Game server stand-in listening on " + server.BaseUrl + " (Ctrl+C stops it)");

            ManualResetEventSlim stop = new ManualResetEventSlim(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
            server.Stop();
            return 0;
        }

        /// <summary>
        /// The port from the arguments ("8095" or "--port 8095"), else from GAME_SERVER_PORT, else DefaultPort.
        /// </summary>
        public static int ReadPort(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                string value = args[i] == "--port" && i + 1 < args.Length ? args[i + 1] : args[i];
                if (int.TryParse(value, out int port))
                {
                    return port;
                }
            }
            if (int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT"), out int envPort))
            {
                return envPort;
            }
            return DefaultPort;
        }
    }
}
