// Stand-in for the Financial Edge NXT (SKY API) web API, written for tests and the example host.
using System;
using System.IO;
using System.Threading;

namespace SkyApiStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: SkyApiServer <port> [data-file]");
                return 2;
            }
            var data_file = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
            using (var server = new SkyApiServer(data_file))
            {
                server.Start(port);
                Console.WriteLine($"listening on http://127.0.0.1:{port}/");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                if (Console.IsInputRedirected)
                {
                    // Stop when standard input closes (the parent process went away or closed the pipe).
                    new Thread(() =>
                    {
                        try { while (Console.In.ReadLine() != null) { } } catch (IOException) { }
                        stop.Set();
                    }) { IsBackground = true }.Start();
                }
                stop.WaitOne();
            }
            return 0;
        }
    }
}
