// Stand-in for the welding power source: the console program.
// Usage: PowerSource [port] [data file]; defaults 4321 and machine.json beside the program.
using System;
using System.IO;
using System.Threading;

namespace PowerSource
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 4321;
            string file = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "machine.json");
            using (PowerSourceServer server = new PowerSourceServer(Machine.Load(file)).Start(port))
            using (server.StartDiscovery())
            {
                Console.WriteLine("Power source stand-in on 127.0.0.1:{0} (TCP and UDP), data {1}. Ctrl+C stops it.", server.Port, file);
                Console.WriteLine("Discovery on UDP 4320, robot search on UDP 60007, board scanner at {0}/boards.", server.BoardScannerUrl);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
