// Command line of the stand-in for the social network's REST API (see TwitterApiServer.cs):
//     TwitterApi.exe <port> <consumer key> <consumer secret>
using System;
using System.Threading;

namespace TwitterApi
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: TwitterApi.exe <port> <consumer key> <consumer secret>");
                return 2;
            }
            var server = new TwitterApiServer(port, args[1], args[2]);
            server.Start();
            Console.WriteLine($"Listening on http://127.0.0.1:{port}/ (Ctrl+C stops)");

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
