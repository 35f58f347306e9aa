/*
 * Stand-in for Eloqua: starts the in-memory REST replacement on 127.0.0.1.
 * Usage: EloquaStandIn.exe PORT COMPANY USER PASSWORD
 */
using System;
using System.Threading;

namespace EloquaStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 4 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("Usage: EloquaStandIn.exe PORT COMPANY USER PASSWORD");
                return 2;
            }
            new EloquaServer(port, args[1], args[2], args[3]).Start();
            Console.WriteLine($"Eloqua stand-in listening on http://127.0.0.1:{port}/ for {args[1]}\\{args[2]}");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
